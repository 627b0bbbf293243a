/*
 * Configuration for all holder levels, plus one shared terminal list string.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System.Collections.Generic;

  public class ReservedTerminalConfiguration
  {
    public string TerminalList { get; set; }

    public List<AccountTimeLevel> TimeLevels { get; set; }
  }
}
