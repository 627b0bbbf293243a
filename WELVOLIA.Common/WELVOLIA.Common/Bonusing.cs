/*
 * Records one bonus award in BONUSES for a single jackpot award detail, inside the caller's
 * transaction. The award's source and target fields, the three credit parts of the balance and the
 * jackpot ids go in as parameters. The method returns true only when exactly one row is written. A
 * wrong row count is logged with the detail id, and any exception is logged; both end in false,
 * and nothing is committed here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // Bonusing: the bonus awards that a machine takes as credit (BONUSES), as a site jackpot paid in
  // EGM bonusing mode is credited to the winner's machine.
  public static class Bonusing
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Queues the bonus of a jackpot award detail for its target (terminal and account): the
    //          balance to transfer, the award's source and target, and the jackpot detail it comes from.
    //          Status 0: pending, not yet transferred to the machine.
    //
    public static Boolean JackpotDetailInsertToBonus(Int64 JackpotDetailId, Int32 JackpotId, MultiPromos.AccountBalance Balance,
                                                     BonusAwardInfo Award, Int64 DetailsSharedId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // The try covers building and running the statement, so an exception such as a null Award or
      // Balance, or a SQL error, is logged and becomes false instead of propagating.
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   BONUSES                     ");
        _sb.AppendLine("             ( BNS_SOURCE_TYPE             ");
        _sb.AppendLine("             , BNS_SOURCE_BIGINT1          ");
        _sb.AppendLine("             , BNS_SOURCE_BIGINT2          ");
        _sb.AppendLine("             , BNS_SOURCE_INT1             ");
        _sb.AppendLine("             , BNS_SOURCE_INT2             ");
        _sb.AppendLine("             , BNS_TARGET_TYPE             ");
        _sb.AppendLine("             , BNS_TARGET_TERMINAL_ID      ");
        _sb.AppendLine("             , BNS_TARGET_ACCOUNT_ID       ");
        _sb.AppendLine("             , BNS_TO_TRANSFER_RE          ");
        _sb.AppendLine("             , BNS_TO_TRANSFER_PROMO_RE    ");
        _sb.AppendLine("             , BNS_TO_TRANSFER_PROMO_NR    ");
        _sb.AppendLine("             , BNS_JACKPOT_ID              ");
        _sb.AppendLine("             , BNS_JACKPOT_DETAIL_ID       ");
        _sb.AppendLine("             , BNS_JACKPOT_SHARED_ID       ");
        _sb.AppendLine("             , BNS_STATUS                  ");
        _sb.AppendLine("             , BNS_CREATED )               ");
        _sb.AppendLine("      VALUES ( @pSourceType                ");
        _sb.AppendLine("             , @pSourceBigInt1             ");
        _sb.AppendLine("             , @pSourceBigInt2             ");
        _sb.AppendLine("             , @pSourceInt1                ");
        _sb.AppendLine("             , @pSourceInt2                ");
        _sb.AppendLine("             , @pTargetType                ");
        _sb.AppendLine("             , @pTargetTerminalId          ");
        _sb.AppendLine("             , @pTargetAccountId           ");
        _sb.AppendLine("             , @pRe                        ");
        _sb.AppendLine("             , @pPromoRe                   ");
        _sb.AppendLine("             , @pPromoNr                   ");
        _sb.AppendLine("             , @pJackpotId                 ");
        _sb.AppendLine("             , @pJackpotDetailId           ");
        _sb.AppendLine("             , @pSharedId                  ");
        _sb.AppendLine("             , 0                           ");
        // BNS_CREATED takes the database server's clock through GETDATE(), not the application's
        // time.
        _sb.AppendLine("             , GETDATE() )                 ");

        // The command runs on the caller's transaction and its connection, so the row is kept only
        // if the caller commits.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pSourceType", SqlDbType.Int).Value = Award.SourceType;
          _sql_cmd.Parameters.Add("@pSourceBigInt1", SqlDbType.BigInt).Value = Award.SourceBigInt1;
          _sql_cmd.Parameters.Add("@pSourceBigInt2", SqlDbType.BigInt).Value = Award.SourceBigInt2;
          _sql_cmd.Parameters.Add("@pSourceInt1", SqlDbType.Int).Value = Award.SourceInt1;
          _sql_cmd.Parameters.Add("@pSourceInt2", SqlDbType.Int).Value = Award.SourceInt2;
          _sql_cmd.Parameters.Add("@pTargetType", SqlDbType.Int).Value = Award.TargetType;
          _sql_cmd.Parameters.Add("@pTargetTerminalId", SqlDbType.Int).Value = Award.TargetTerminalId;
          _sql_cmd.Parameters.Add("@pTargetAccountId", SqlDbType.BigInt).Value = Award.TargetAccountId;
          // Each credit part goes to its own column as given; for example, 100 redeemable with 0
          // of both promo parts stores 100, 0 and 0.
          _sql_cmd.Parameters.Add("@pRe", SqlDbType.Money).Value = Balance.Redeemable;
          _sql_cmd.Parameters.Add("@pPromoRe", SqlDbType.Money).Value = Balance.PromoRedeemable;
          _sql_cmd.Parameters.Add("@pPromoNr", SqlDbType.Money).Value = Balance.PromoNotRedeemable;
          _sql_cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;
          _sql_cmd.Parameters.Add("@pJackpotDetailId", SqlDbType.BigInt).Value = JackpotDetailId;
          _sql_cmd.Parameters.Add("@pSharedId", SqlDbType.BigInt).Value = DetailsSharedId;

          // A single-row INSERT ... VALUES reports 1 affected row; any other count falls through
          // to the error log below.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        // This line is reached only when the count was not 1, and the detail id is logged to
        // identify the award.
        Log.Error(String.Format("Bonusing.JackpotDetailInsertToBonus: bonus not inserted. JackpotDetailId: {0}", JackpotDetailId));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // False covers both the count mismatch and an exception; the caller's transaction is left as
      // it is, so rolling it back is up to the caller.
      return false;
    } // JackpotDetailInsertToBonus
  } // Bonusing
}
