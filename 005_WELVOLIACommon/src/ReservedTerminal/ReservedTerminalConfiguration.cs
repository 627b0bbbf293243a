/*
 * Groups a terminal-list string with the time settings for each holder level.
 */
using System.Collections.Generic;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalConfiguration : object
  {
    public string TerminalList { get; set; }
    public IList<AccountTimeLevel> TimeLevels { get; set; }
  }
}
