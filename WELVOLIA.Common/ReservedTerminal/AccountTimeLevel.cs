/*
 * Per-level settings: minutes, an enabled flag, a coin-in amount, and terminals held both as a
 * list string and as integer IDs.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System.Collections.Generic;
  
  public class AccountTimeLevel
  {
    public int LevelId { get; set; }

    public int Minutes { get; set; }

    public string TerminalList { get; set; }

    public IList<int> Terminals { get; set; }

    public bool Enabled { get; set; }

    public decimal CoinIn { get; set; }
  }
}
