/*
 * Looks up the newest handpay row tied to a ticket, copies it into a
 * HandpayRegisterOrCancelParameters, and sorts it by its masked status; it also writes a play
 * session id onto a ticket row. Both methods run on the caller's SqlTransaction and commit
 * nothing. Both log database errors and then swallow them, answering NotFound or false, so a
 * caller cannot tell a missing row from a failure. GetTicketHandpayStatus fills Params whether it
 * returns NotDone or Done.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  // HandPay, part: the handpay a handpay or jackpot ticket pays (HANDPAYS.HP_TICKET_ID), whether it is still to
  // be paid, read into the parameters that register its payment, and the play session its payment opened.
  public static partial class HandPay
  {
    public enum HandpayStatus
    {
      NotDone = 0,
      Done = 1,
      NotFound = 2
    } // HandpayStatus

    //------------------------------------------------------------------------------
    // PURPOSE : The handpay of a ticket: NotDone while its status (HP_STATUS & MASK_STATUS) is still PENDING (not
    //           paid, expired, voided nor automatically paid), Done otherwise; NotFound when no handpay has that
    //           ticket or on a database error. Params holds the handpay's data.
    //
    public static HandpayStatus GetTicketHandpayStatus(Ticket Ticket, out Handpays.HandpayRegisterOrCancelParameters Params, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Int32 _status;

      // Params is created before the try so the out parameter is set on every path. On NotFound it
      // stays a fresh default object; after an error during the reads below it can be partly
      // filled.
      Params = new Handpays.HandpayRegisterOrCancelParameters();

      try
      {
        _sb = new StringBuilder();
        // TOP 1 with ORDER BY HP_ID DESC picks the newest handpay when several rows name the same
        // ticket.
        _sb.AppendLine("SELECT   TOP 1 HP_ID                                       ");
        _sb.AppendLine("       , HP_TYPE                                           ");
        _sb.AppendLine("       , HP_DATETIME                                       ");
        _sb.AppendLine("       , HP_AMOUNT                                         ");
        // The ISNULL defaults let the reads below use GetString and Convert without DBNull checks.
        // HP_ID, HP_TYPE, HP_DATETIME and HP_AMOUNT have no default, so a NULL in any of them
        // throws and the method answers NotFound.
        _sb.AppendLine("       , ISNULL(HP_TERMINAL_ID, 0)                         ");
        _sb.AppendLine("       , ISNULL(HP_TE_NAME, '')                            ");
        _sb.AppendLine("       , ISNULL(HP_TE_PROVIDER_ID, '')                     ");
        _sb.AppendLine("       , ISNULL(HP_LEVEL, 0)                               ");
        _sb.AppendLine("       , ISNULL(HP_PROGRESSIVE_ID, 0)                      ");
        _sb.AppendLine("       , ISNULL(HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID, 0) ");
        _sb.AppendLine("       , ISNULL(HP_STATUS, 0)                              ");
        _sb.AppendLine("       , ISNULL(HP_TAX_BASE_AMOUNT, 0)                     ");
        _sb.AppendLine("       , ISNULL(HP_TAX_AMOUNT, 0)                          ");
        _sb.AppendLine("       , ISNULL(HP_TAX_PCT, 0)                             ");
        // When HP_AMT0 is not stored, the first currency amount falls back to the whole HP_AMOUNT;
        // the second amount falls back to 0.
        _sb.AppendLine("       , ISNULL(HP_AMT0, HP_AMOUNT)                        ");
        _sb.AppendLine("       , ISNULL(HP_CUR0, '')                               ");
        _sb.AppendLine("       , ISNULL(HP_AMT1, 0)                                ");
        _sb.AppendLine("       , ISNULL(HP_CUR1, '')                               ");
        _sb.AppendLine("  FROM   HANDPAYS                                          ");
        _sb.AppendLine(" WHERE   HP_TICKET_ID = @pTicketId                         ");
        _sb.AppendLine(" ORDER BY HP_ID DESC                                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = Ticket.TicketID;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return HandpayStatus.NotFound;
            }

            // The reads go by position and follow the select list above, so adding or moving a
            // column means renumbering every later index.
            Params.HandpayId = _reader.GetInt64(0);
            Params.HandpayType = (HANDPAY_TYPE)Convert.ToInt32(_reader[1]);
            Params.HandpayDate = _reader.GetDateTime(2);
            Params.HandpayAmount = Convert.ToDecimal(_reader[3]);
            Params.TerminalId = Convert.ToInt32(_reader[4]);
            Params.TerminalName = _reader.GetString(5);
            Params.TerminalProvider = _reader.GetString(6);
            Params.Level = Convert.ToInt32(_reader[7]);
            Params.ProgressiveId = Convert.ToInt64(_reader[8]);
            Params.SiteJackpotAwardedOnTerminalId = Convert.ToInt32(_reader[9]);
            _status = Convert.ToInt32(_reader[10]);
            Params.Status = _status;
            Params.TaxBaseAmount = Convert.ToDecimal(_reader[11]);
            Params.TaxAmount = Convert.ToDecimal(_reader[12]);
            Params.TaxBasePct = Convert.ToDecimal(_reader[13]);
            Params.HandpayAmt0 = Convert.ToDecimal(_reader[14]);
            Params.HandpayCur0 = _reader.GetString(15);
            Params.HandpayAmt1 = Convert.ToDecimal(_reader[16]);
            Params.HandpayCur1 = _reader.GetString(17);
          }
        }

        // Only the bits under MASK_STATUS are compared, so bits outside the mask do not change the
        // answer; any masked value other than PENDING counts as Done.
        return ((_status & (Int32)HANDPAY_STATUS.MASK_STATUS) == (Int32)HANDPAY_STATUS.PENDING) ? HandpayStatus.NotDone : HandpayStatus.Done;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a logged exception.
      return HandpayStatus.NotFound;
    } // GetTicketHandpayStatus

    //------------------------------------------------------------------------------
    // PURPOSE : Ties a ticket to the play session that the payment of its handpay opened (TI_CREATED_PLAY_SESSION_ID).
    //
    public static Boolean DB_SetTicketPlaySessionId(Int64 TicketId, Int64 PlaySessionId, SqlTransaction Trx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("UPDATE TICKETS SET TI_CREATED_PLAY_SESSION_ID = @pPlaySessionId WHERE TI_TICKET_ID = @pTicketId", Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

          // True only when exactly one ticket row changed; an unknown TicketId updates 0 rows and
          // gives false.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a logged exception.
      return false;
    } // DB_SetTicketPlaySessionId
  } // HandPay
}
