/*
 * Terminal currency id and name with its detail rows. The list stays null when the detail query
 * fails.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class TerminalCurrencyInfo
  {
    #region Properties

    public int Id { get; set; }
    public string Name { get; set; }
    public List<TerminalCurrencyDetailsInfo> TerminalCurrencyDetailsList { get; set; }

    #endregion
  }
}
