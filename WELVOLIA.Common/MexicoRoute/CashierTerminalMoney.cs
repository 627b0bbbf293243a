using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.MexicoRoute
{
  /// <summary>
  /// Entry point that reads the money a terminal collected, through the data access class.
  /// </summary>
  public static class CashierTerminalMoney
  {
    #region METHODS

    /// <summary>
    /// Get List of cashier terminal money
    /// </summary>
    /// <param name="MoneyCollectionId"></param>
    /// <param name="CashierTerminalMoneyInfoList"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetCashierTerminalMoneyList(Int64 MoneyCollectionId, out List<CashierTerminalMoneyInfo> CashierTerminalMoneyInfoList, SqlTransaction Trx)
    {
      CashierTerminalMoneyDAO _data_access = new CashierTerminalMoneyDAO();
      return _data_access.DB_GetCashierTerminalMoneyList(MoneyCollectionId, out CashierTerminalMoneyInfoList, Trx);
    }

    #endregion 
  }
}
