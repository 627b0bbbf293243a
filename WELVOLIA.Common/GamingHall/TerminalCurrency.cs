/*
 * Thin facade over TerminalCurrencyInfoDAO. Each method creates a new DAO and forwards the call to
 * it on the caller's transaction.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GamingHall
{
  public class TerminalCurrency
  {
    #region "Public methods"

    /// <summary>
    /// Returns null when no currency row matches or the query fails. The DAO's Boolean result is
    /// discarded, and its out value stays null in those cases.
    /// </summary>
    public TerminalCurrencyInfo GetTerminalCurrencyById(Int32 TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, SqlTransaction Trx)
    {
      TerminalCurrencyInfo _terminalCurrencyInfo = null;

      TerminalCurrencyInfoDAO _terminalCurrencyInfoDAO = new TerminalCurrencyInfoDAO();
      _terminalCurrencyInfoDAO.DB_GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, out _terminalCurrencyInfo, Trx);

      return _terminalCurrencyInfo;
    }

    /// <summary>
    /// Returns null when the terminal has no row, when its currency id is NULL, or when the query
    /// fails.
    /// </summary>
    public Int32? GetTerminalCurrencyIdByTerminalId(Int32 TerminalId, SqlTransaction Trx)
    {
      TerminalCurrencyInfoDAO _terminalCurrencyInfo = new TerminalCurrencyInfoDAO();
      return _terminalCurrencyInfo.GetTerminalCurrencyIdByTerminalId(TerminalId, Trx);
    }

    #endregion

  }
}
