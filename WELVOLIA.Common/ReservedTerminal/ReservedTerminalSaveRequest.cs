/*
 * Save input: the levels to insert or update.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System.Collections.Generic;

  public class ReservedTerminalSaveRequest
  {
    public IList<AccountTimeLevel> TimeLevels { get; set; }
  }
}
