/*
 * Builds two small batches of account movements and writes each batch in one Save within the
 * caller's transaction. Test1 ties the table to a cashier session, and Test2 ties it to a terminal
 * and play session. Each adds two rows of one movement type.
 */
using System;
using WELVOLIA.Common;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class AccountMovementsTest
  {

    public void Test1(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _am;

      MovementType _movementType;

      _movementType = MovementType.Handpay;

      _am = new AccountMovementsTable(CashierSessionInfo);

      _am.Add(1, 915, _movementType, 101, 0, 0, 101);
      _am.Add(2, 915, _movementType, 202, 202, 0, 0);

      // Save runs inside the SqlTrx passed in, and nothing here commits, so the caller decides
      // whether the rows are kept.
      _am.Save(SqlTrx);
    }

    public void Test2(Int32 TerminalId, String TerminalName, Int64 PlaySessionId, SqlTransaction SqlTrx)
    {
      AccountMovementsTable _am;

      MovementType _movementType;

      _movementType = MovementType.TITO_TicketIn;

      _am = new AccountMovementsTable(TerminalId, TerminalName, PlaySessionId);

      _am.Add(3, 915, _movementType, 303, 0, 0, 303);
      _am.Add(4, 915, _movementType, 404, 404, 0, 0);

      _am.Save(SqlTrx);
    }
  }
}
