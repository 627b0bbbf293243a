/*
 * Checks that AccountMovementsTable turns each Add into one DataRow of the table that getTable
 * returns, and that arguments left out or given as empty strings are stored as DBNull rather than
 * as default values.
 */
using System;
using System.Data;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  public class AccountMovementsTableTests
  {
    // The movements table of the bucket factories: each Add is one row with the amounts, the detail,
    // the reasons, the terminal (-1: none) and the bucket reason.
    [Fact]
    public void AccountMovementsTable_AddBuildsTheRows()
    {
      AccountMovementsTable _table;
      DataRow _row;

      _table = new AccountMovementsTable(0, "", 0L, "");

      Assert.True(_table.Add(operation_id: 5, account_id: 7, type: MovementType.PromotionRedeemable,
                             initial_balance: 100, sub_amount: 0, add_amount: 25, final_balance: 125,
                             detail_description: "won"));
      Assert.True(_table.Add(operation_id: 5, account_id: 7, type: MovementType.PromotionRedeemable,
                             initial_balance: 125, sub_amount: 25, add_amount: 0, final_balance: 100,
                             detail_description: String.Empty, sys_terminal_id: 12, sys_terminal_name: "T12",
                             other_description: "expired", m_reason: BucketsUpdateReason.POINTS_USED_IN_MACHINES));

      // Each Add returned true and appended exactly one row, in call order, so row 0 holds the
      // first call and row 1 the second.
      Assert.Equal(2, _table.getTable().Rows.Count);

      _row = _table.getTable().Rows[0];
      Assert.Equal(7L, (Int64)_row["AM_ACCOUNT_ID"]);
      Assert.Equal(125m, (Decimal)_row["AM_FINAL_BALANCE"]);
      Assert.Equal("won", (String)_row["AM_DETAILS"]);
      // The first Add passes no terminal and no other description, so both columns hold DBNull and
      // not -1 or an empty string.
      Assert.Equal(DBNull.Value, _row["AM_TERMINAL_ID"]);
      Assert.Equal(DBNull.Value, _row["AM_REASONS"]);

      _row = _table.getTable().Rows[1];
      // An empty detail description is also stored as DBNull, while the first row kept its
      // non-empty "won".
      Assert.Equal(DBNull.Value, _row["AM_DETAILS"]);
      Assert.Equal(12, (Int32)_row["AM_TERMINAL_ID"]);
      Assert.Equal("T12", (String)_row["AM_TERMINAL_NAME"]);
      Assert.Equal("expired", (String)_row["AM_REASONS"]);
      // The column is read through Convert.ToInt32 rather than a direct cast, so the check does
      // not depend on which integer type the column holds.
      Assert.Equal((Int32)BucketsUpdateReason.POINTS_USED_IN_MACHINES, Convert.ToInt32(_row["AM_MODIFIED_BUCKET_REASON"]));
    }
  }
}
