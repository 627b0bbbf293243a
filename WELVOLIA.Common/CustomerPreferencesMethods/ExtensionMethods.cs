/*
 * Two extension helpers for customer preferences. HasEnabledItems tells whether any preference is
 * enabled, has at least one value and is offered at the given place or at SiteAndGcm.
 * PreferenceValues builds an id-to-name dictionary for a preference's values, with key 0 mapped to
 * an empty entry first.
 */
using System;
using System.Collections.Generic;
using Bralavia.Logger;

namespace WELVOLIA.Common.CustomerPreferencesMethods
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// A null list gives false, as does a list where every entry is disabled or has no values.
        /// </summary>
        public static Boolean HasEnabledItems(this List<CustomerPreferences> Preferences, PREF_CUSTOMER_AVAILABLE_IN AvailableIn)
        {
            int _count;
            _count = 0;

            if (Preferences != null)
            {
                foreach (CustomerPreferences _col in Preferences)
                {
                    if (_col.Status && _col.Values.Count > 0)
                    {
                        if (_col.AvailableIn == PREF_CUSTOMER_AVAILABLE_IN.SiteAndGcm
                            || _col.AvailableIn == AvailableIn)
                        {
                            _count++;
                        }
                    }
                }
            }

            return _count > 0;
        }

        public static Dictionary<long, string> PreferenceValues(this CustomerPreferences CustomerPreference)
        {
            Dictionary<long, string> _values = new Dictionary<long, string>();
            try
            {
                // Key 0 is added first as a blank choice, so a catalog item with id 0 or a
                // repeated id throws ArgumentException on Add.
                _values.Add(0, String.Empty);
                foreach (var _item in CustomerPreference.Values)
                {
                    _values.Add(_item.CatalogItemId, _item.Name);
                }
            }
            catch (Exception _ex)
            {
                // After a failed Add the dictionary keeps the items added so far; a null
                // preference yields only the blank entry.
                Log.Exception(_ex);
            }

            return _values;

        }
    }
}
