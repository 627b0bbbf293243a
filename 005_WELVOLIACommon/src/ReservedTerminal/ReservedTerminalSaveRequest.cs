/*
 * Request body carrying the list of time-level settings to save.
 */
using System.Collections.Generic;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalSaveRequest : object
  {
    public IList<AccountTimeLevel> TimeLevels
    {
      get;
      set;
    }
  }
}
