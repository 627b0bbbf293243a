/*
 * Settings for one holder level: a minute count, an enabled flag, a coin-in amount, and the
 * terminals held both as raw text and as an int list.
 */
using System.Collections.Generic;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class AccountTimeLevel : object
  {
    public HolderLevelType LevelType { get; set; }
    public int Minutes { get; set; }
    public string TerminalList { get; set; }
    public IList<int> Terminals { get; set; }
    public bool Enabled { get; set; }
    public decimal CoinIn { get; set; }
  }
}
