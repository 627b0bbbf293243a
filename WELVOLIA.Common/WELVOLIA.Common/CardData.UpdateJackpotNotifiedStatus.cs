// CardData.UpdateJackpotNotifiedStatus: marks the handpay of a site jackpot as notified or pending
// (HandPayCommon calls it).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    public static bool UpdateJackpotNotifiedStatus(TYPE_SITE_JACKPOT_WINNER JackpotWinnerInfo, SITE_JACKPOT_NOTIFICATION_STATUS NotifyStatus, SqlTransaction Trx)
    {
      StringBuilder _sb_sql;
      int _num_rows_updated;

      try
      {
        _sb_sql = new StringBuilder();

        // The winner info carries no handpay id, so the row is matched on terminal, award time,
        // amount, site-jackpot type and account together. Every one of these must equal the stored
        // value exactly.
        _sb_sql.AppendLine(" UPDATE   HANDPAYS                                              ");
        _sb_sql.AppendLine("    SET   HP_SITE_JACKPOT_NOTIFIED  = @pNotified                ");
        _sb_sql.AppendLine("  WHERE   HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID = @pTerminalId ");
        _sb_sql.AppendLine("    AND   HP_DATETIME               = @pDateTime                ");
        _sb_sql.AppendLine("    AND   HP_AMOUNT                 = @pAmount                  ");
        _sb_sql.AppendLine("    AND   HP_TYPE                   = @pSiteJackpotType         ");
        _sb_sql.AppendLine("    AND   HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID = @pAccountId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_sql.ToString(), Trx.Connection, Trx))
        {
          // The status's integer value goes into the bit column HP_SITE_JACKPOT_NOTIFIED.
          _sql_cmd.Parameters.Add("@pNotified", SqlDbType.Bit).Value = (Int32)NotifyStatus;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = JackpotWinnerInfo.awarded_on_terminal_id;
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = JackpotWinnerInfo.awarded_date;
          // The amount is sent as SqlMoney so it compares against the stored money value.
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = JackpotWinnerInfo.amount.SqlMoney;
          _sql_cmd.Parameters.Add("@pSiteJackpotType", SqlDbType.BigInt).Value = HANDPAY_TYPE.SITE_JACKPOT;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = JackpotWinnerInfo.awarded_to_account_id;

          _num_rows_updated = _sql_cmd.ExecuteNonQuery();

          // Success means exactly one row changed. Zero rows, or several identical handpays, give
          // false, but the update itself stays in the caller's transaction.
          return (_num_rows_updated == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateJackpotNotifiedStatus
  } // CardData
}
