/*
 * Decides whether a kiosk functionality may be used at the current local time. It reads the
 * functionality's configuration and the kiosk's From and To schedule parameters, each in HHmm
 * form. Those parameters are converted to seconds since midnight and compared with the current
 * time of day.
 */
using System;
using System.Linq;
using WELVOLIA.Common;
using System.Data.SqlClient;




namespace WELVOLIA.Common
{
  public class WCPPlayerRequestFuncionalitySchedule
  {
    public WCPPlayerRequestFuncionalitySchedule()
    {
    }

    /// <summary>
    /// check if the banner and recarga are available by the schedules
    /// </summary>
    public bool WKT_FunctionalitySchedule(PromoBOX.Functionality Functionality)
    {
      int _schedule_from;
      int _schedule_to;
      String _schedule_field_time;


      using (DB_TRX _db_trx = new DB_TRX())
      {
        // When the read returns no entries, the functionality counts as available at any hour and
        // the schedule parameters are not read at all.
        if (PromoBOX.ReadPromoBoxFunc(Functionality, true, _db_trx.SqlTransaction).Count == 0)
        {
          return true;
        }

        _schedule_field_time = GeneralParam.Value("BralaviaKiosk", "Schedule.From");
        _schedule_from = GeneralParamToScheduleTime(_schedule_field_time);

        _schedule_field_time = GeneralParam.Value("BralaviaKiosk", "Schedule.To");
        _schedule_to = GeneralParamToScheduleTime(_schedule_field_time);

      } //using (DB_TRX...


      // The check runs after the transaction has been disposed, using only the two second counts
      // read inside it.
      return ScheduleDay.IsTimeInRange(DateTime.Now.TimeOfDay, _schedule_from, _schedule_to);
    }

    /// <summary>
    /// Convert from HHmm format to seconds
    /// </summary>
    /// <param name="GeneralParam">Param to convert to seconds</param>
    /// <returns>Time ins seconds</returns>
    public int GeneralParamToScheduleTime(String GeneralParam)
    {
      Int32 _hour;
      Int32 _minutes;
      Int32 _time_in_seconds;

      _time_in_seconds = 0;

      // Any value that is not exactly four characters yields 0, which means midnight.
      if( GeneralParam.Length != 4)
      {
        return _time_in_seconds;
      }


      // Unparsable digits also leave 0. For example "0930" gives 9 hours and 30 minutes, which is
      // 34200 seconds.
      if (Int32.TryParse(GeneralParam.Substring(0, 2), out _hour)
        && Int32.TryParse(GeneralParam.Substring(2, 2), out _minutes))
      {

        DateTime _date_time;

        // Building the time from today's date wraps hours past 23 into the next day: "2500" has a
        // time of day of 01:00, which is 3600 seconds.
        _date_time = DateTime.Today;
        _date_time = _date_time.AddHours(_hour);
        _date_time = _date_time.AddMinutes(_minutes);
        _time_in_seconds = (int)_date_time.TimeOfDay.TotalSeconds;
      }

      return _time_in_seconds;

    }
  }
}
