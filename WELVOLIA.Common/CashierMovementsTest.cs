/*
 * Builds a cashier movements table from the given session, adds one initial balance movement of 50
 * for fixed operation and session ids, and saves it in the caller's transaction.
 */
using System.Data.SqlClient;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class CashierMovementsTest
  {
    public void Test1(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      CashierMovementsTable _cm;

      long _operation_id = 10628;
      decimal _amount = 50;
      long _session_id = 2307;

      _cm = new CashierMovementsTable(CashierSessionInfo);
      _cm.Add(_operation_id, CASHIER_MOVEMENT.INITIAL_BALANCE, _amount, _session_id);
      _cm.Save(SqlTrx);
    }
  }
}
