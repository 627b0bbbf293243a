/*
 * Thin wrapper over TerminalCurrencyInfoDAO. Each call creates a new DAO and forwards the lookup
 * within the caller's transaction.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.MexicoRoute
{
  public class TerminalCurrency
  {
    public TerminalCurrencyInfo GetTerminalCurrencyById(Int32 TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, SqlTransaction Trx)
    {
      TerminalCurrencyInfo _terminalCurrency_data;
      _terminalCurrency_data = null;

      TerminalCurrencyInfoDAO _terminalCurrency_dao;
      _terminalCurrency_dao = new TerminalCurrencyInfoDAO();
      _terminalCurrency_dao.DB_GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, out _terminalCurrency_data, Trx);
      // Returns whatever the DAO wrote to the out value, which may be null.
      return _terminalCurrency_data;
    }

    /// <summary>
    /// Forwards the DAO's nullable result unchanged; null stays null.
    /// </summary>
    public Int32? GetTerminalCurrencyIdByTerminalId(Int32 TerminalId, SqlTransaction Trx)
    {
      TerminalCurrencyInfoDAO _terminalCurrency_dao;
      _terminalCurrency_dao = new TerminalCurrencyInfoDAO();
      return _terminalCurrency_dao.GetTerminalCurrencyIdByTerminalId(TerminalId, Trx);
    }
  }
}
