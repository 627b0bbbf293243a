/*
 * Builds a DataTable with one row per day, from DateFrom up to DateTo. Each row comes from one
 * aggregate query over the TICKETS created by terminals up to the end of that day. The query text
 * is built once and run with fresh parameters for each day, all inside one DB_TRX. The previous
 * columns add up every matching ticket created before the day, back to the start of the table, not
 * just the day before. The current columns cover tickets created within the day. On an exception
 * it logs and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

// TicketsReports: the TITO ticket out report (tickets printed by the terminals), one row a day, read by
// position by MailingInstance.TITOTicketOutReport: day; tickets created before the day (count, amount),
// of them cashed (redeemed) and expired; tickets of the day not cashed, and of them expired.
namespace WELVOLIA.Common.TITO
{
  public static class TicketsReports
  {
    public static Boolean GetTicketOutReport(DateTime DateFrom, DateTime DateTo, out DataTable TicketOutReport)
    {
      StringBuilder _sb;
      DateTime _day;

      // The table and its columns are set up before the try, so the out value is never null. On an
      // exception it keeps whatever rows were added before the failing day.
      TicketOutReport = new DataTable("TicketOutReport");
      TicketOutReport.Columns.Add("DAY", typeof(DateTime));
      TicketOutReport.Columns.Add("PREVIOUS_CREATED_COUNT", typeof(Int32));
      TicketOutReport.Columns.Add("PREVIOUS_CREATED_AMOUNT", typeof(Decimal));
      TicketOutReport.Columns.Add("PREVIOUS_CASHED_COUNT", typeof(Int32));
      TicketOutReport.Columns.Add("PREVIOUS_CASHED_AMOUNT", typeof(Decimal));
      TicketOutReport.Columns.Add("PREVIOUS_EXPIRED_COUNT", typeof(Int32));
      TicketOutReport.Columns.Add("PREVIOUS_EXPIRED_AMOUNT", typeof(Decimal));
      TicketOutReport.Columns.Add("CURRENT_NOT_CASHED_COUNT", typeof(Int32));
      TicketOutReport.Columns.Add("CURRENT_NOT_CASHED_AMOUNT", typeof(Decimal));
      TicketOutReport.Columns.Add("CURRENT_EXPIRED_COUNT", typeof(Int32));
      TicketOutReport.Columns.Add("CURRENT_EXPIRED_AMOUNT", typeof(Decimal));

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom THEN 1 ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom THEN TI_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom AND TI_STATUS = @pRedeemed THEN 1 ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom AND TI_STATUS = @pRedeemed THEN TI_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom AND TI_STATUS = @pExpired  THEN 1 ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME <  @pDayFrom AND TI_STATUS = @pExpired  THEN TI_AMOUNT ELSE 0 END), 0) ");
      // Not cashed means any status other than redeemed, so the day's expired tickets are counted
      // here and again in the last pair of columns.
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME >= @pDayFrom AND TI_STATUS <> @pRedeemed THEN 1 ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME >= @pDayFrom AND TI_STATUS <> @pRedeemed THEN TI_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME >= @pDayFrom AND TI_STATUS = @pExpired  THEN 1 ELSE 0 END), 0) ");
      _sb.AppendLine("       , ISNULL(SUM(CASE WHEN TI_CREATED_DATETIME >= @pDayFrom AND TI_STATUS = @pExpired  THEN TI_AMOUNT ELSE 0 END), 0) ");
      _sb.AppendLine("  FROM   TICKETS ");
      // @pDayTo limits the rows to tickets created up to the end of the reported day, so later
      // tickets enter none of the sums, not even the previous ones.
      _sb.AppendLine(" WHERE   TI_CREATED_DATETIME < @pDayTo ");
      _sb.AppendLine("   AND   TI_CREATED_TERMINAL_TYPE = @pTerminal ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The range is half-open: DateFrom at 00:00 and DateTo two days later at 00:00 give two
          // rows. When DateFrom is not before DateTo, the loop never runs and the method returns
          // true with an empty table.
          for (_day = DateFrom; _day < DateTo; _day = _day.AddDays(1))
          {
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pDayFrom", SqlDbType.DateTime).Value = _day;
              // The last day is cut at DateTo: with DateFrom at 00:00 and DateTo at 12:00 on the
              // next day, the second row covers only 00:00 to 12:00.
              _cmd.Parameters.Add("@pDayTo", SqlDbType.DateTime).Value = _day.AddDays(1) < DateTo ? _day.AddDays(1) : DateTo;
              _cmd.Parameters.Add("@pRedeemed", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.REDEEMED;
              _cmd.Parameters.Add("@pExpired", SqlDbType.Int).Value = (Int32)TITO_TICKET_STATUS.EXPIRED;
              _cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = (Int32)TITO_TERMINAL_TYPE.TERMINAL;

              using (SqlDataReader _reader = _cmd.ExecuteReader())
              {
                // An aggregate query without GROUP BY returns one row even when no ticket matches.
                // ISNULL turns those empty sums into 0 instead of NULL, which GetInt32 and
                // GetDecimal would throw on.
                if (_reader.Read())
                {
                  TicketOutReport.Rows.Add(_day,
                                           _reader.GetInt32(0), _reader.GetDecimal(1),
                                           _reader.GetInt32(2), _reader.GetDecimal(3),
                                           _reader.GetInt32(4), _reader.GetDecimal(5),
                                           _reader.GetInt32(6), _reader.GetDecimal(7),
                                           _reader.GetInt32(8), _reader.GetDecimal(9));
                }
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetTicketOutReport
  } // TicketsReports
}
