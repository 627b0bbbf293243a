/*
 * Reads and updates per-site EGM_DAILY rows, keyed by the working day as a yyyyMMdd integer.
 * GetWorkingDayStatus falls back to PHYSICAL_COUNT when there is no row, a NULL status or an
 * error, so IsWorkingDayClosed counts such days as closed. The DateTime overloads convert to that
 * integer and delegate. IsWorkinDayCalculated and UpdateWorkinDayCalculated keep success apart
 * from the flag: the first returns false only on an exception, and the update also returns false
 * when more than one row changes.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy.EGMMeterAdjustment;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  public class EGMMeterAdjustmentWorkingDay
  {
    /// <summary>
    ///  Get certain day status
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    /// <param name="SiteId">site identifier</param>
    public EGMWorkingDayStatus GetWorkingDayStatus(Int32 WorkingDay, Int32 SiteId)
    {
      StringBuilder _sb;
      SqlCommand _cmd;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   ED_STATUS                       ");
      _sb.AppendLine("    FROM   EGM_DAILY                       ");
      _sb.AppendLine("   WHERE   ED_WORKING_DAY  =  @pWorkingDay ");
      _sb.AppendLine("     AND   ED_SITE_ID      =  @pSiteId     ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pWorkingDay", System.Data.SqlDbType.Int).Value = WorkingDay;
            _cmd.Parameters.Add("@pSiteId", System.Data.SqlDbType.Int).Value = SiteId;

            using (SqlDataReader _rd = _cmd.ExecuteReader())
            {
              if (_rd.Read())
              {
                if (!_rd.IsDBNull(0))
                {
                  // ED_STATUS is unboxed as Byte before the enum cast, so it must be a tinyint
                  // column; any other type throws, is logged, and gives the fallback below.
                  return (EGMWorkingDayStatus)(Byte)_rd["ED_STATUS"];
                }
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

      // No row, a NULL status or an error all return PHYSICAL_COUNT, which IsWorkingDayClosed
      // treats as closed.
      return EGMWorkingDayStatus.PHYSICAL_COUNT;
    }

    /// <summary>
    /// Get certain day status
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    /// <param name="SiteId">site identifier</param>
    public EGMWorkingDayStatus GetWorkingDayStatus(DateTime WorkingDay, Int32 SiteId)
    {
      // The date becomes a four-digit year, two-digit month and two-digit day joined into one
      // integer, the same form ED_WORKING_DAY is compared with.
      return GetWorkingDayStatus(Int32.Parse(WorkingDay.ToString("yyyyMMdd")), SiteId);
    }

    /// <summary>
    /// Returns if the day has been closed
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    /// <param name="SiteId">site identifier</param>
    public Boolean IsWorkingDayClosed(Int32 WorkingDay, Int32 SiteId)
    {
      EGMWorkingDayStatus _status;
      _status = GetWorkingDayStatus(WorkingDay, SiteId);

      // Because lookups fall back to PHYSICAL_COUNT, a day with no EGM_DAILY row, or whose read
      // failed, reports as closed.
      return (_status == EGMWorkingDayStatus.PHYSICAL_COUNT || _status == EGMWorkingDayStatus.USERCARD_CLOSED);
    }
    public Boolean IsWorkingDayClosed(DateTime WorkingDay, Int32 SiteId)
    {
      return IsWorkingDayClosed(Int32.Parse(WorkingDay.ToString("yyyyMMdd")), SiteId);
    }

    /// <summary>
    /// Indicates if WorkinDay has been calculated
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    /// <param name="SiteId">site identifier</param>
    /// <param name="IsCalculated">out parameter for the working day calculated value</param>
    /// <returns>true: no exceptions, false: exception</returns>
    public static Boolean IsWorkinDayCalculated(Int32 WorkingDay, Int32 SiteId, out Boolean IsCalculated)
    {
      IsCalculated = false;
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   ED_IS_CALCULATED                                                                                                                                                      ");
        _sb.AppendLine("   FROM   EGM_DAILY                                                                                                                                                             ");
        // The working-day integer becomes a date through an 8-character string, is moved forward
        // by @pOpening hours, and must fall before dbo.Opening(0, @pNow) plus @pInterval minutes
        // plus one day. With @pOpening 7 and @pInterval 30, the day's 07:00 must come before
        // dbo.Opening's value shifted by one day and 30 minutes.
        _sb.AppendLine("  WHERE   DATEADD(hour,@pOpening, convert(datetime, convert(varchar(8), ED_WORKING_DAY))) < DATEADD(DAY,1,DATEADD(MINUTE,@pInterval, dbo.Opening(0, CONVERT(DATETIME,@pNow))))  ");
        _sb.AppendLine("    AND   ED_WORKING_DAY = @pWorkingDay                                                                                                                                         ");        
        _sb.AppendLine("    AND   ED_SITE_ID = @pSiteId                                                                                                                                                 ");
        // Days already in PHYSICAL_COUNT status are excluded, so their IsCalculated reads false.
        _sb.AppendLine("    AND   ED_STATUS <> @pStatus                                                                                                                                                 ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pWorkingDay", System.Data.SqlDbType.Int).Value = WorkingDay;
            _cmd.Parameters.Add("@pSiteId", System.Data.SqlDbType.Int).Value = SiteId;
            _cmd.Parameters.Add("@pStatus", System.Data.SqlDbType.Int).Value = EGMWorkingDayStatus.PHYSICAL_COUNT;            
            _cmd.Parameters.Add("@pNow", System.Data.SqlDbType.DateTime).Value = WGDB.Now;
            _cmd.Parameters.Add("@pInterval", System.Data.SqlDbType.Int).Value = GeneralParam.GetInt32("WCP", "SASMetersInterval", 30);
            _cmd.Parameters.Add("@pOpening", System.Data.SqlDbType.Int).Value = GeneralParam.GetInt32("BralaviaGUI", "ClosingTime", 7);
            
            using (SqlDataReader _rd = _cmd.ExecuteReader())
            {
              if (_rd.Read())
              {
                if (!_rd.IsDBNull(0))
                {
                  IsCalculated = (Boolean)_rd["ED_IS_CALCULATED"];
                }
              }
            }
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("EGMMeterAdjustmentWorkingDay.IsWorkinDayCalculated >> ");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Updates the calculated flag of a WorkinDay
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    /// <param name="SiteId">site identifier</param>
    /// <param name="IsCalculated">calculated value to set</param>
    /// <param name="SqlTrx">sql transaction pointer</param>
    /// <returns>true: no exceptions (DB OK), false: exception</returns>
    public static Boolean UpdateWorkinDayCalculated(Int32 WorkingDay, Int32 SiteId, Boolean IsCalculated, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   EGM_DAILY                                             ");
        _sb.AppendLine("    SET   ED_IS_CALCULATED = @pIsCalculated                     ");
        _sb.AppendLine("  WHERE   ED_WORKING_DAY = @pWorkingDay                         ");
        _sb.AppendLine("    AND   ED_WORKING_DAY < dbo.GamingDayFromDateTime(@pJourney) ");
        _sb.AppendLine("    AND   ED_SITE_ID = @pSiteId                                 ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pWorkingDay", System.Data.SqlDbType.Int).Value = WorkingDay;
            _cmd.Parameters.Add("@pSiteId", System.Data.SqlDbType.Int).Value = SiteId;
            _cmd.Parameters.Add("@pIsCalculated", System.Data.SqlDbType.Bit).Value = IsCalculated;
            _cmd.Parameters.Add("@pJourney", System.Data.SqlDbType.DateTime).Value = WGDB.Now;

            // More than one changed row returns false, but the update has already run in SqlTrx,
            // so undoing it is left to the caller.
            if (_cmd.ExecuteNonQuery() > 1)
            {
              return false;
            }
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("EGMMeterAdjustmentWorkingDay.UpdateWorkinDayCalculated >> ");
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns true when day modified is current day
    /// </summary>
    /// <param name="WorkingDay">working day</param>
    public Boolean IsCurrentWorkingDay(Int32 WorkingDay)
    {
      // Compares with today's opening formatted as yyyyMMdd, so only the exact current working-day
      // integer matches.
      return (Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd")) == WorkingDay);
    }
  }
}
