/*
 * Exposes a static entry point that loads the cashier terminal money list for one money collection
 * by creating a data-access object and handing it the transaction.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using WELVOLIA.Common.MexicoRoute;


namespace WELVOLIA.Common.GamingHall
{
  public static class CashierTerminalMoney
  {
    public static bool GetCashierTerminalMoneyList(Int64 MoneyCollectionId, out List<CashierTerminalMoneyInfo> CashierTerminalMoneyInfoList, SqlTransaction Trx)
    {
      CashierTerminalMoneyDAO _obj = new CashierTerminalMoneyDAO();

      return _obj.DB_GetCashierTerminalMoneyList(MoneyCollectionId, out CashierTerminalMoneyInfoList, Trx);
    }
  }
}
