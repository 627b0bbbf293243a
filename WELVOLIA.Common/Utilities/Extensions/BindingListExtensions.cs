/*
 * Finds the first item in a BindingList whose named property equals a given value. It returns
 * default(T) when the value is null, when the property does not exist, or when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;

namespace WELVOLIA.Common.Utilities.Extensions
{
    public static class BindingListExtensions
    {
        public static T Find<T>(this BindingList<T> List, String PropertyName, Object ValueToFind)
        {
            if (ValueToFind == null)
            {
                return default(T);
            }

            var _listType = typeof(T);
            var _propCol = TypeDescriptor.GetProperties(_listType);

            // The descriptor lookup ignores case, and the exact name it finds is then used for the
            // reflection lookup.
            var _prop = _propCol.Find(PropertyName, true);
            if (_prop == null)
            {
                return default(T);
            }

            var _pinfo = _listType.GetProperty(_prop.Name);

            for (int _index = 0; _index < List.Count; _index++)
            {
                var _elem = List[_index];

                // Equals runs on the boxed search value, so the types must match: an int 5 does
                // not equal a long property holding 5.
                if (ValueToFind.Equals(_pinfo.GetValue(_elem, null)))
                {
                    return _elem;
                }
            }

            return default(T);
        }
    }
}
