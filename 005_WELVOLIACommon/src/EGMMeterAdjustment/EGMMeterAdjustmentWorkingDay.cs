/*
 * Reads a site's working-day status from EGM_DAILY, keyed by the working day as a year-month-day
 * integer and the site id, and reports whether that day counts as closed. The DateTime overloads
 * format the date and delegate to the integer overloads.
 */
using System.Data.SqlClient;
using System;
using System.Text;
using System.Data;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  public class EGMMeterAdjustmentWorkingDay
  {
    public EGMWorkingDayStatus GetWorkingDayStatus(Int32 WorkingDay, Int32 SiteId)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   ED_STATUS                       ");
      _sb.AppendLine("    FROM   EGM_DAILY                       ");
      _sb.AppendLine("   WHERE   ED_WORKING_DAY  =  @pWorkingDay ");
      _sb.AppendLine("     AND   ED_SITE_ID      =  @pSiteId     ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pWorkingDay", SqlDbType.Int).Value = WorkingDay;
            _cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = SiteId;

            using (SqlDataReader _sqlReader = _cmd.ExecuteReader())
            {
              // Only the first row is read. When there is no row or the status is NULL, execution
              // falls through to return CLOSED.
              if (_sqlReader.Read() && !_sqlReader.IsDBNull(0))
              {
                // The unboxing cast succeeds only if the column value is a Byte. Any other type
                // throws, and the exception is caught below.
                return (EGMWorkingDayStatus)(Byte)_sqlReader["ED_STATUS"];
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("GetWorkingDayStatus: There was an error finding workingday status");
        Log.Exception(_ex);
      }

      // A missing row, a NULL status and a database error all end here as CLOSED.
      return EGMWorkingDayStatus.CLOSED;
    } // GetWorkingDayStatus

    public EGMWorkingDayStatus GetWorkingDayStatus(DateTime WorkingDay, Int32 SiteId)
    {
      // "yyyyMMdd" makes an eight-digit integer in year, month, day order, matching
      // ED_WORKING_DAY.
      return GetWorkingDayStatus(Int32.Parse(WorkingDay.ToString("yyyyMMdd")), SiteId);
    } // GetWorkingDayStatus

    public Boolean IsWorkingDayClosed(Int32 WorkingDay, Int32 SiteId)
    {
      EGMWorkingDayStatus _status;

      _status = GetWorkingDayStatus(WorkingDay, SiteId);

      // NONE also counts as closed, along with CLOSED.
      return (_status == EGMWorkingDayStatus.CLOSED || _status == EGMWorkingDayStatus.NONE);
    }

    public Boolean IsWorkingDayClosed(DateTime WorkingDay, Int32 SiteId)
    {
      return IsWorkingDayClosed(Int32.Parse(WorkingDay.ToString("yyyyMMdd")), SiteId);
    }
  } // EGMMeterAdjustmentWorkingDay
}
