using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    public class WCPPlayerRequestFuncionalitySchedule
    {
        /// <summary>
        /// FUNCTIONALITY_SCHEDULE = FUNCTIONALITY (defined) + AND + SCHEDULE(Between FROM, TO)
        /// </summary>
        /// <param name="Functionality"></param>
        /// <returns></returns>
        public bool WKT_FunctionalitySchedule(PromoBOX.Functionality Functionality)
        {
            int _scheduleFrom = 0;
            int _scheduleTo = 0;
            String _generalParamValue;

            using (var _db_trx = new DB_TRX())
            {
                // When ReadPromoBoxFunc returns no rows the functionality is allowed at any hour;
                // otherwise the local time must fall inside the Schedule.From/To window.
                if (PromoBOX.ReadPromoBoxFunc(Functionality, true, _db_trx.SqlTransaction).Count == 0)
                {
                    return true;
                }

                // New time Schedule
                _generalParamValue = GeneralParam.Value("BralaviaKiosk", "Schedule.From");
                _scheduleFrom = GeneralParamToScheduleTime(_generalParamValue);

                _generalParamValue = GeneralParam.Value("BralaviaKiosk", "Schedule.To");
                _scheduleTo = GeneralParamToScheduleTime(_generalParamValue);
            }

            return ScheduleDay.IsTimeInRange(DateTime.Now.TimeOfDay, _scheduleFrom, _scheduleTo);
        }

        /// <summary>
        /// Extract GENERAL_PARAM to a INT value --> OUTPUT example: "0830" = 30600
        /// </summary>
        /// <param name="GeneralParam"></param>
        /// <returns></returns>
        public int GeneralParamToScheduleTime(String GeneralParam)
        {
            // Converts "HHMM" to seconds since midnight: "0830" is 8*3600 + 30*60 = 30600. Values
            // past 23:59 wrap through TimeOfDay, so "2530" gives 5400.
            int _hourScheduleTo;
            int _minuteScheduleTo;
            int _Schedule = 0;

            // A null string throws here. A wrong length or non-numeric part gives 0, which is
            // midnight.
            if (GeneralParam.Length != 4)
            {
                return _Schedule;
            }

            // buscar la hora  y los minutos del general param "HHMM" en INT 
            if (int.TryParse(GeneralParam.Substring(0, 2), out _hourScheduleTo) && int.TryParse(GeneralParam.Substring(2, 2), out _minuteScheduleTo))
            {
                // Construimos un DATETIME ( TODAY + HORA + MINUTOS )
                DateTime _dateScheduleTo = DateTime.Today;
                _dateScheduleTo = _dateScheduleTo.AddHours(_hourScheduleTo);
                _dateScheduleTo = _dateScheduleTo.AddMinutes(_minuteScheduleTo);


                // hacemos un casting a INT , formato de hora utilizado en Functionality_Schedule
                _Schedule = (int)_dateScheduleTo.TimeOfDay.TotalSeconds;
            }

            return _Schedule;
        }
    }
}
