using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotAwardItemList: the jackpots configured to be awarded from a jackpot viewer.
  public class JackpotAwardItemList
  {
    public List<JackpotAwardItem> Awards { get; set; }

    public JackpotAwardItemList()
    {
      this.Awards = new List<JackpotAwardItem>();
    } // JackpotAwardItemList

    public JackpotAwardItemList Clone()
    {
      JackpotAwardItemList _clone;

      _clone = new JackpotAwardItemList();

      foreach (JackpotAwardItem _award in this.Awards)
      {
        _clone.Awards.Add(_award.Clone());
      }

      return _clone;
    } // Clone
  } // JackpotAwardItemList
}
