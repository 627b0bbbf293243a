using System;

namespace WELVOLIA.Common
{
  // WARNING: Don't change this class without checking information in Statistics.Save
  internal class StatisticsItem
  {
    /// <summary>
    /// Fixed at four because Save writes exactly indexes 0 to 3 of each array to the sta_*_0 to
    /// sta_*_3 columns and AddSample fills four values.
    /// </summary>
    internal const int MAX_ITEMS = 4;
    internal string m_name;
    internal Int64 m_num_samples;
    internal Int64[] m_sum = new Int64[MAX_ITEMS];
    internal Int64[] m_sum2 = new Int64[MAX_ITEMS];
    internal Int64[] m_min = new Int64[MAX_ITEMS];
    internal Int64[] m_max = new Int64[MAX_ITEMS];

    internal StatisticsItem(String Name)
    {
      m_name = Name;
    }
  }
}
