/*
 * Wraps TerminalCurrencyDetailsInfoDAO to fetch the detail rows of one terminal currency for one
 * cash direction.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCurrencyDetails
  {
    #region "Public methods"

    /// <summary>
    /// The DAO's Boolean result is ignored. On a query failure the list stays null, so a caller
    /// gets null rather than an empty list.
    /// </summary>
    public List<TerminalCurrencyDetailsInfo> GetTerminalCurrencyDetailsList(TerminalCurrencyInfo TerminalCurrencyInfo, TerminalCashDirection TerminalCashDirection, SqlTransaction Trx)
    {
      List<TerminalCurrencyDetailsInfo> _terminalCurrencyDetailsList= null;

      TerminalCurrencyDetailsInfoDAO _terminalCurrencyDetailsInfo = new TerminalCurrencyDetailsInfoDAO();
      _terminalCurrencyDetailsInfo.DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo, TerminalCashDirection, out _terminalCurrencyDetailsList, Trx);


      return _terminalCurrencyDetailsList;
    }

    #endregion

  }
}
