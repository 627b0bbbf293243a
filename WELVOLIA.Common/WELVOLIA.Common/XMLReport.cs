using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

// XMLReport: the data sets that the mailing sends as XML. CajaUnicaOneDayReport is the account movements
// (ACCOUNT_MOVEMENTS) of the working day before the scheduled time, for the ACCOUNT_MOVEMENTS mailing.
namespace WELVOLIA.Common
{
  public static class XMLReport
  {
    // The working day that ends at the opening of the scheduled date; returns its account movements
    // (an empty table when the query fails).
    public static DataSet CajaUnicaOneDayReport(DateTime Scheduled, out DateTime DateFrom, out DateTime DateTo)
    {
      DataSet _data_set;
      DataTable _movements;
      StringBuilder _sb;

      DateTo = Misc.Opening(Scheduled);
      DateFrom = DateTo.AddDays(-1);

      _data_set = new DataSet("CajaUnica");
      _movements = new DataTable("AccountMovements");

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   AM_MOVEMENT_ID     ");
      _sb.AppendLine("       , AM_DATETIME        ");
      _sb.AppendLine("       , AM_ACCOUNT_ID      ");
      _sb.AppendLine("       , AM_TYPE            ");
      _sb.AppendLine("       , AM_INITIAL_BALANCE ");
      _sb.AppendLine("       , AM_SUB_AMOUNT      ");
      _sb.AppendLine("       , AM_ADD_AMOUNT      ");
      _sb.AppendLine("       , AM_FINAL_BALANCE   ");
      _sb.AppendLine("       , AM_TERMINAL_ID     ");
      _sb.AppendLine("       , AM_TERMINAL_NAME   ");
      _sb.AppendLine("       , AM_OPERATION_ID    ");
      _sb.AppendLine("       , AM_DETAILS         ");
      _sb.AppendLine("  FROM   ACCOUNT_MOVEMENTS  ");
      _sb.AppendLine(" WHERE   AM_DATETIME >= @pDateFrom ");
      _sb.AppendLine("   AND   AM_DATETIME <  @pDateTo   ");
      _sb.AppendLine(" ORDER BY AM_DATETIME, AM_MOVEMENT_ID ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
            _cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateTo;

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_movements);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      _data_set.Tables.Add(_movements);

      return _data_set;
    } // CajaUnicaOneDayReport
  } // XMLReport
}
