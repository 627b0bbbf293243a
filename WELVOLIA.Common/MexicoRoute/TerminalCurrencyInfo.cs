/*
 * Plain data holder for a terminal currency: its id, name and list of detail entries.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common.MexicoRoute
{
  public class TerminalCurrencyInfo
  {
    public Int32 Id { get; set; }
    public String Name { get; set; }
    public List<TerminalCurrencyDetailsInfo> TerminalCurrencyDetailsList { get; set; }

  }
}
