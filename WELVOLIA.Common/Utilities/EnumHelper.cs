/*
 * Builds lists and dictionaries over an enum's members, pairing each member with the text from
 * GetDescriptionResource. That text falls back to the member's numeric string when the member has
 * no DescriptionResource attribute. The IConvertible constraint does not restrict T to enums, and
 * Enum.GetValues throws ArgumentException for any other type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WELVOLIA.Common.Utilities.Attributes.Enums;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Utilities
{
    public static class EnumHelper 
    {
        /// <summary>
        /// Returns a List of KeyValuePair&lt;Enum, String&gt; typed only as IList, in the order
        /// Enum.GetValues yields the members.
        /// </summary>
        public static IList ToList<T>() where T : IConvertible
        {
            List<KeyValuePair<Enum, String>> _list;
            
            _list = new List<KeyValuePair<Enum, String>>();
            
            foreach (Enum _state in Enum.GetValues(typeof(T)))
            {
                _list.Add(new KeyValuePair<Enum, String>(_state, _state.GetDescriptionResource()));
            }
            
            return _list;
        }

        public static Dictionary<String, Enum> ToDictionary<T>() where T : IConvertible
        {
            Dictionary<String, Enum> _enumDictionaty;
            
            _enumDictionaty = new Dictionary<String, Enum>();
            foreach (Enum _state in Enum.GetValues(typeof(T)))
            {
                // Keys are upper-cased with the invariant culture, so two members whose
                // descriptions differ only in case make Dictionary.Add throw ArgumentException.
                _enumDictionaty.Add(_state.GetDescriptionResource().ToUpperInvariant(), _state);
            }
            
            return _enumDictionaty;
        }

        public static Dictionary<String, Enum> ToDictionary(Type targetType)
        {
            Dictionary<String, Enum> _enumDictionaty;

            _enumDictionaty = new Dictionary<String, Enum>();
            foreach (Enum _state in Enum.GetValues(targetType))
            {
                _enumDictionaty.Add(_state.GetDescriptionResource().ToUpperInvariant(), _state);
            }

            return _enumDictionaty;
        }

        /// <summary>
        /// Maps each member to its description text exactly as returned, without upper-casing.
        /// </summary>
        public static Dictionary<Enum, String> ToDictionary2<T>() where T : IConvertible
        {
            Dictionary<Enum, String> _enumDictionaty;
            
            _enumDictionaty = new Dictionary<Enum, String>();
            foreach (Enum _state in Enum.GetValues(typeof(T)))
            {
                _enumDictionaty.Add(_state, _state.GetDescriptionResource());
            }
            
            return _enumDictionaty;
        }
    }
}
