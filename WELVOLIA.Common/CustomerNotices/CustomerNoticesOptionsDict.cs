/*
 * Keeps an on/off value for each priority option. SetOption replaces any existing entry instead of
 * throwing on a duplicate key. GetOption returns false for options never set, so callers can ask
 * about any option without checking first. The Dict property hands out and replaces the underlying
 * dictionary itself.
 */
using Bralavia.Constants.Legacy.CustomerNotices;
using System.Collections.Generic;

namespace WELVOLIA.Common.CustomerNotices
{
  public class CustomerNoticesOptionsDict
  {
    Dictionary<CustomerNoticesPriorityOptions, bool> m_dict = new Dictionary<CustomerNoticesPriorityOptions, bool>();

    public Dictionary<CustomerNoticesPriorityOptions, bool> Dict
    {
      get 
      {
        return m_dict;
      }
      set 
      {
        m_dict = value;
      }
    }

    public void SetOption(CustomerNoticesPriorityOptions OptionKey, bool OptionValue)
    {
      if (m_dict.ContainsKey(OptionKey))
      {
        m_dict.Remove(OptionKey);
      }

      m_dict.Add(OptionKey, OptionValue);
    }

    public bool GetOption(CustomerNoticesPriorityOptions OptionKey)
    {
      return (m_dict.ContainsKey(OptionKey) && m_dict[OptionKey]);
    }
  }
}
