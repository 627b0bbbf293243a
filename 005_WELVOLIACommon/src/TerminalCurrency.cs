using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Thin wrapper that builds a DAO per call and passes the caller's transaction through.
  /// </summary>
  public class TerminalCurrency
  {
    #region Public Method

    /// <summary>
    /// Return the terminal currency with its details for the given direction
    /// </summary>
    /// <param name="TerminalCurrencyId"></param>
    /// <param name="TerminalCashDirection"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public TerminalCurrencyInfo GetTerminalCurrencyById(int TerminalCurrencyId, TerminalCashDirection TerminalCashDirection, SqlTransaction Trx)
    {
      TerminalCurrencyInfo _TerminalCurrencyInfo = null;

      TerminalCurrencyInfoDAO _terminalCurrency = new TerminalCurrencyInfoDAO();
      // From Database 
      _terminalCurrency.DB_GetTerminalCurrencyById(TerminalCurrencyId, TerminalCashDirection, out _TerminalCurrencyInfo, Trx);

      return _TerminalCurrencyInfo;
    }

    /// <summary>
    /// Null means the terminal row is missing, the query failed, or the terminal's currency column
    /// is empty.
    /// </summary>
    public int? GetTerminalCurrencyIdByTerminalId(int TerminalId, SqlTransaction Trx)
    {
      TerminalCurrencyInfoDAO _terminalCurrency = new TerminalCurrencyInfoDAO();

      return _terminalCurrency.GetTerminalCurrencyIdByTerminalId(TerminalId, Trx);
    }

    #endregion
  }
}
