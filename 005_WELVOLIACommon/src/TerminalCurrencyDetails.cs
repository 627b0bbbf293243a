/*
 * Thin entry point that asks TerminalCurrencyDetailsInfoDAO for one currency's details in one
 * direction, inside the caller's transaction.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class TerminalCurrencyDetails
  {
    #region Public Method

    /// <summary>
    /// Return the details of a terminal currency for the given direction
    /// </summary>
    public List<TerminalCurrencyDetailsInfo> GetTerminalCurrencyDetailsList(TerminalCurrencyInfo TerminalCurrencyInfo, TerminalCashDirection TerminalCashDirection, SqlTransaction Trx)
    {

      List<TerminalCurrencyDetailsInfo> _terminal_currency_details_info_list = null;

      TerminalCurrencyDetailsInfoDAO _terminalCurrencyDetails = new TerminalCurrencyDetailsInfoDAO();
      // The DAO's true/false result is dropped. A failed query shows up only as a null list, while
      // a currency with no matching rows gives an empty list.
      _terminalCurrencyDetails.DB_GetTerminalCurrencyDetailsList(TerminalCurrencyInfo, TerminalCashDirection, out _terminal_currency_details_info_list, Trx);

      return _terminal_currency_details_info_list;
    }

    #endregion
  }
}
