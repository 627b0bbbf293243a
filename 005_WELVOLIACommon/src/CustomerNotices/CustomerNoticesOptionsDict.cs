using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.CustomerNotices
{
    /// <summary>
    /// A data model for options bundling for the priority notices features
    /// </summary>
    public class CustomerNoticesOptionsDict
    {
        public Dictionary<CustomerNoticesPriorityOptions, Boolean> Dict
        {
            set { m_dict = value; }
            get { return m_dict; }
        }
        private Dictionary<CustomerNoticesPriorityOptions, Boolean> m_dict = new Dictionary<CustomerNoticesPriorityOptions, Boolean>();

        /// <summary>
        /// Adds or updates an option into the dict
        /// </summary>
        /// <param name="OptionKey">Enum key for this option</param>
        /// <param name="OptionValue">Boolean value for the option</param>
        public void SetOption(CustomerNoticesPriorityOptions OptionKey, Boolean OptionValue)
        {
            // Removing and then adding gives the same result as assigning through the indexer.
            // Either way, the last value set for a key wins.
            if (m_dict.ContainsKey(OptionKey))
            {
                m_dict.Remove(OptionKey);
            }

            m_dict.Add(OptionKey, OptionValue);
        }

        /// <summary>
        /// Gets an option from the dict
        /// </summary>
        /// <param name="OptionKey">Enum key to retrieve</param>
        /// <returns>Boolean result</returns>
        public Boolean GetOption(CustomerNoticesPriorityOptions OptionKey)
        {
            // An option that was never set reads as false.
            return  m_dict.ContainsKey(OptionKey) && m_dict[OptionKey];
        }
    }
}
