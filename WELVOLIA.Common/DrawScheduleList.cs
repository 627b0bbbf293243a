/*
 * Holds the schedule segments of one draw in an in-memory DataTable and answers which segment and
 * which period a given moment falls in. GetSchedule(Int64, SqlTransaction) reads a draw's rows
 * from DRAW_PERIOD_OF_STUDY and passes each one through AddSchedule into m_schedule, whose primary
 * key is ID. Rows are then read back as DrawSchedule objects, either by position or by ID.
 * CheckSchedule walks the rows in table order and classifies a moment as earning, activation, both
 * or none, while the IsSchedule overloads and GetScheduleId test a single period; each test widens
 * the segment's dates to whole days and leaves the week-day and time-of-day checks to ScheduleDay.
 * GetLastActivationDate and GetLastDate compute the final moment a week-day mask allows inside a
 * date window.
 */
using System;

using System.Text;
using System.Data;
using WELVOLIA.Common;
using System.Data.SqlClient;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Every lookup and check reads from the one table built in Init, so rows must be loaded or added
  /// before any check gives a meaningful answer.
  /// </summary>
  public class DrawScheduleList
  {
    /// <summary>
    /// Holds one row per schedule segment, keyed by ID; nothing in the class removes rows, so the
    /// table only grows across loads.
    /// </summary>
    private DataTable m_schedule;
    /// <summary>
    /// Owning DataSet for m_schedule; it is filled in Init and not read anywhere else in the class.
    /// </summary>
    private DataSet   m_ds;
    
    /// <summary>
    /// The table and its columns exist as soon as the object is built, so AddSchedule can be called
    /// directly without first loading from the database.
    /// </summary>
    public DrawScheduleList()
    {
      Init();
    }

    /// <summary>
    /// Appends every segment of draw DrawId to the in-memory table without clearing rows already
    /// there, so loading the same draw twice makes each repeated ID fail the key and be logged. It
    /// returns true even when AddSchedule rejected rows; only database errors escape, as
    /// exceptions.
    /// </summary>
    public bool GetSchedule(Int64 DrawId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT DRPOS_ID,");
      _sb.AppendLine("       DRPOS_DRAW_ID,");
      _sb.AppendLine("       DRPOS_EARNING_DATE_START,");
      _sb.AppendLine("       DRPOS_EARNING_DATE_FINISH,");
      _sb.AppendLine("       DRPOS_EARNING_TIME_START,");
      _sb.AppendLine("       DRPOS_EARNING_TIME_FINISH,");
      _sb.AppendLine("       DRPOS_EARNING_DAYS,");
      _sb.AppendLine("       DRPOS_ACTIVATION_DATE_START,");
      _sb.AppendLine("       DRPOS_ACTIVATION_DATE_FINISH,");
      _sb.AppendLine("       DRPOS_ACTIVATION_TIME_START,");
      _sb.AppendLine("       DRPOS_ACTIVATION_TIME_FINISH,");
      _sb.AppendLine("       DRPOS_ACTIVATION_DAYS ");
      _sb.AppendLine("FROM   DRAW_PERIOD_OF_STUDY    ");
      _sb.AppendLine("WHERE  DRPOS_DRAW_ID = @DrawID ");
      // The command runs on SqlTrx's connection and inside that transaction, so SqlTrx must be a
      // live, non-null transaction.
      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        // The draw ID is bound as a BigInt parameter rather than concatenated into the SQL text.
        _cmd.Parameters.Add("@DrawID", SqlDbType.BigInt).Value = DrawId;
        using (SqlDataReader _sql_rd = _cmd.ExecuteReader())
        {
          while (_sql_rd.Read())
          {
            // Column 1, the draw ID, is selected but not stored. GetDateTime and GetInt32 throw on
            // a NULL column, which ends the load with an exception and leaves the rows added so
            // far in place.
            AddSchedule(
                _sql_rd.GetInt64(0),
                _sql_rd.GetDateTime(2),
                _sql_rd.GetDateTime(3),
                _sql_rd.GetInt32(4),
                _sql_rd.GetInt32(5),
                _sql_rd.GetInt32(6),
                _sql_rd.GetDateTime(7),
                _sql_rd.GetDateTime(8),
                _sql_rd.GetInt32(9),
                _sql_rd.GetInt32(10),
                _sql_rd.GetInt32(11));
          }

        }


      }

      return true;

    } // GetSchedule

    /// <summary>
    /// Appends one segment to m_schedule and reports success. Any failure, such as a duplicate ID
    /// rejected by the primary key set in Init, is logged and returns false instead of throwing.
    /// The Hour arguments go into the TimeFrom and TimeTo columns unchanged; GetLastDate later
    /// reads such a value as seconds since midnight.
    /// </summary>
    public bool AddSchedule(
        Int64   Id,
        DateTime EarningDateStart,
        DateTime EarningDateFinish,
        int EarningHourStart,
        int EarningHourFinish,
        int EarningDays,
        DateTime ActivationDateStart,
        DateTime ActivationDateFinish,
        int ActivationHourStart,
        int ActivationHourFinish,
        int ActivationDays)
    {
      DataRow _row;
      Boolean _exit;

      _exit = false;
      try
      {
        // Crate a new DataRow
        _row = m_schedule.NewRow();

        // Fill daata
        _row["ID"] = Id;
        _row["EarningStart"] = EarningDateStart;
        _row["EarningFinish"] = EarningDateFinish;
        _row["EarningTimeFrom"] = EarningHourStart;
        _row["EarningTimeTo"] = EarningHourFinish;
        _row["EarningWeekDays"] = EarningDays;
        _row["ActivationStart"] = ActivationDateStart;
        _row["ActivationFinish"] = ActivationDateFinish;
        _row["ActivationTimeFrom"] = ActivationHourStart;
        _row["ActivationTimeTo"] = ActivationHourFinish;
        _row["ActivationWeekDays"] = ActivationDays;

        // Add data row to the datatable
        m_schedule.Rows.Add(_row);
        // _exit becomes true only after Rows.Add has succeeded, so a row that fails the key check
        // is never reported as added.
        _exit = true;
      }
      catch (Exception ex)
      {
        // Logging replaces the exception, so the caller sees only the false result.
        Log.Exception(ex);
      }

      return _exit;

    } // AddSchedule

    /// <summary>
    /// Returns the segment at position Index in table order, or null when Index is negative or not
    /// less than the row count. If a column cast fails, the error is logged and the partly filled
    /// object is still returned.
    /// </summary>
    public DrawSchedule GetSchedule(Int32 Index)
    {
      DrawSchedule _schedule;
      DataRow _row;

      _schedule = new DrawSchedule();

      try
      {

        if (Index >= m_schedule.Rows.Count || Index < 0)
        {
          return null;
        }

        _row = m_schedule.Rows[Index];

        // These unboxing casts need the exact column types declared in Init: Int64 for ID,
        // DateTime for the dates and Int32 for the times and week-day masks.
        _schedule.m_id = (Int64)_row["ID"];
        _schedule.m_earning_date_start = (DateTime)_row["EarningStart"];
        _schedule.m_earning_date_finish = (DateTime)_row["EarningFinish"];
        _schedule.m_earning_hour_start = (Int32)_row["EarningTimeFrom"];
        _schedule.m_earning_hour_finish = (Int32)_row["EarningTimeTo"];
        _schedule.m_earning_days = (Int32)_row["EarningWeekDays"];
        _schedule.m_activation_date_start = (DateTime)_row["ActivationStart"];
        _schedule.m_activation_date_finish = (DateTime)_row["ActivationFinish"];
        _schedule.m_activation_hour_start = (Int32)_row["ActivationTimeFrom"];
        _schedule.m_activation_hour_finish = (Int32)_row["ActivationTimeTo"];
        _schedule.m_activation_days = (Int32)_row["ActivationWeekDays"];
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return _schedule;

    } // GetSchedule

    /// <summary>
    /// Looks a segment up by ID rather than by position. When no row has that ID, it returns a
    /// DrawSchedule with default field values rather than null, so a miss is not signalled by the
    /// result.
    /// </summary>
    public DrawSchedule GetSchedule(Int64 PosId)
    {
      String _filter;
      DrawSchedule _schedule;

      // Builds a DataTable filter expression such as "ID = 42"; because ID is the primary key,
      // Select yields at most one row.
      _filter = "ID = " + PosId.ToString();
      _schedule = new DrawSchedule();
      foreach (DataRow _row in m_schedule.Select(_filter))
      {
        // Repeats the filter test on the typed value; with the primary key in place, it holds for
        // each row Select returns.
        if ((Int64)_row["ID"] == PosId)
        {
          _schedule.m_id = (Int64)_row["ID"];
          _schedule.m_earning_date_start = (DateTime)_row["EarningStart"];
          _schedule.m_earning_date_finish = (DateTime)_row["EarningFinish"];
          _schedule.m_earning_hour_start = (Int32)_row["EarningTimeFrom"];
          _schedule.m_earning_hour_finish = (Int32)_row["EarningTimeTo"];
          _schedule.m_earning_days = (Int32)_row["EarningWeekDays"];
          _schedule.m_activation_date_start = (DateTime)_row["ActivationStart"];
          _schedule.m_activation_date_finish = (DateTime)_row["ActivationFinish"];
          _schedule.m_activation_hour_start = (Int32)_row["ActivationTimeFrom"];
          _schedule.m_activation_hour_finish = (Int32)_row["ActivationTimeTo"];
          _schedule.m_activation_days = (Int32)_row["ActivationWeekDays"];
        }

      }

      return _schedule;

    } // GetSchedule

    /// <summary>
    /// Classifies DateToCheck against the segments in table order and returns the period of the
    /// first segment whose earning or activation window contains it, with that segment's ID in
    /// PosId. When no window contains it, the result is None and PosId is the ID of the last
    /// segment whose span from earning start to activation finish covers the date, or -1 if no span
    /// does.
    /// </summary>
    public ENUM_PERIOD_OF_STUDY CheckSchedule(DateTime DateToCheck, out Int64 PosId)
    {
      DrawSchedule _prize_schedule;
      DateTime _start;
      DateTime _end;
      Boolean _search_for_dates;
      Boolean _search_for_time;
      Boolean _in_earning;
      Boolean _in_activation;
      Int32 _index;


      DateTime _last_earning_date;
      DateTime _last_activation_date;
      ENUM_PERIOD_OF_STUDY _period;

      // The MaxValue starting dates are overwritten for every row before they are read; with an
      // empty table the method returns None and PosId -1.
      _period = ENUM_PERIOD_OF_STUDY.None;
      _last_earning_date = DateTime.MaxValue;
      _last_activation_date = DateTime.MaxValue;
      PosId = -1;
      _index = 0;

      foreach (DataRow _row in m_schedule.Rows)
      {
        _search_for_dates = false;
        _search_for_time = false;
        _in_earning = false;
        _in_activation = false;

        _period = ENUM_PERIOD_OF_STUDY.None;
        // Fetches by position with the same counter the foreach advances, so row and segment stay
        // in step, since DataRowCollection enumerates in index order.
        _prize_schedule = this.GetSchedule(_index);

        // Dates are widened to whole days: the window runs from midnight of the start day to
        // 23:59:59 of the finish day, whatever times the stored values carry.
        _start = new DateTime(_prize_schedule.EarningDateStart.Year,
                              _prize_schedule.EarningDateStart.Month,
                              _prize_schedule.EarningDateStart.Day,
                              0, 0, 0);                               // Earning Start Date

        _end = new DateTime(_prize_schedule.EarningDateFinish.Year,
                            _prize_schedule.EarningDateFinish.Month,
                            _prize_schedule.EarningDateFinish.Day,
                            23, 59, 59);                              // Earning End Date

        // The lower bound of the fallback span comes from the current row only, at midnight of its
        // earning start.
        _last_earning_date = _start;                                  // Earning start, used below if no valid period is found

        // The week-day mask and time range are consulted only inside the date window; outside it
        // both flags stay false.
        if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
        {
          _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                              _prize_schedule.EarningDays);
          _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                       _prize_schedule.EarningTimeStart,
                                                       _prize_schedule.EarningTimeFinish);
        }

        if (_search_for_dates == true && _search_for_time == true)
        {
          _in_earning = true;
        }

        // Clearing the flags keeps the earning result from leaking into the activation test below.
        _search_for_dates = false;
        _search_for_time = false;

        _start = new DateTime(_prize_schedule.ActivationDateStart.Year,
                              _prize_schedule.ActivationDateStart.Month,
                              _prize_schedule.ActivationDateStart.Day,
                              0, 0, 0);                               // Activation Start Date

        _end = new DateTime(_prize_schedule.ActivationDateFinish.Year,
                            _prize_schedule.ActivationDateFinish.Month,
                            _prize_schedule.ActivationDateFinish.Day,
                            23, 59, 59);                              // Activation End Date

        // The upper bound of the fallback span is this row's activation finish at 23:59:59, so the
        // span runs from earning start to activation finish.
        _last_activation_date = _end;                                 // We have to save this date to, maybe if we do not find it will be the latest 

        if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
        {
          _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                              _prize_schedule.ActivationDays);
          _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                       _prize_schedule.ActivationTimeStart,
                                                       _prize_schedule.ActivationTimeFinish);
        }

        if (_search_for_dates == true && _search_for_time == true)
        {
          _in_activation = true;
        }

        // Breaking here means the first matching segment wins, even if a later row would also
        // match.
        if (_in_earning || _in_activation)                            // If we found a period stop searching
        {
          if (_in_earning && _in_activation)
          {
            _period = ENUM_PERIOD_OF_STUDY.Both;
          }
          else if (_in_earning)
          {
            _period = ENUM_PERIOD_OF_STUDY.Earning;
          }
          else
          {
            _period = ENUM_PERIOD_OF_STUDY.Activation;
          }

          PosId = _prize_schedule.ID;
          break;
        }

        // Example: a segment with earning on days 1 to 10 and activation on days 11 to 20, checked
        // on day 10 outside its earning hours, fails both tests but lies between day 1 00:00 and
        // day 20 23:59:59, so PosId takes its ID while the result stays None. A later row whose
        // span also covers the date overwrites PosId.
        if (_period == ENUM_PERIOD_OF_STUDY.None &&                   // If we did not find any valid period, we will save the last segment the date falls in
            DateToCheck >= _last_earning_date &&                      // so will be used for selecting the valid period segement
            DateToCheck <= _last_activation_date)
        {
          PosId = _prize_schedule.ID;
        }

        _index++;
      }

      return _period;

    } // CheckSchedule

    /// <summary>
    /// Tests a single period of the segment whose ID is PosId. Only Earning and Activation are
    /// tested; Both, None and any other value return false.
    /// </summary>
    public Boolean IsSchedule(DateTime DateToCheck, ENUM_PERIOD_OF_STUDY Period, Int64 PosId)
    {
      DrawSchedule _prize_schedule;
      Boolean _search_for_dates;
      Boolean _search_for_time;
      DateTime _start;
      DateTime _end;

      _search_for_dates = false;
      _search_for_time = false;

      // PosId is Int64, so this call resolves to the lookup by ID, not the positional overload.
      _prize_schedule = GetSchedule(PosId);

      switch (Period)
      {
        case ENUM_PERIOD_OF_STUDY.Earning:
          _start = new DateTime(_prize_schedule.EarningDateStart.Year,
                                _prize_schedule.EarningDateStart.Month,
                                _prize_schedule.EarningDateStart.Day,
                                0, 0, 0);                               // Earning Start Date

          _end = new DateTime(_prize_schedule.EarningDateFinish.Year,
                              _prize_schedule.EarningDateFinish.Month,
                              _prize_schedule.EarningDateFinish.Day,
                              23, 59, 59);                              // Earning End Date

          if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
          {
            _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                _prize_schedule.EarningDays);
            _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                         _prize_schedule.EarningTimeStart,
                                                         _prize_schedule.EarningTimeFinish);
          }

          if (_search_for_dates == true && _search_for_time == true)
          {
            PosId = _prize_schedule.ID;
            return true;
          }
          break;

        case ENUM_PERIOD_OF_STUDY.Activation:
          _start = new DateTime(_prize_schedule.ActivationDateStart.Year,
                                _prize_schedule.ActivationDateStart.Month,
                                _prize_schedule.ActivationDateStart.Day,
                                0, 0, 0);                               // Activation Start Date

          _end = new DateTime(_prize_schedule.ActivationDateFinish.Year,
                              _prize_schedule.ActivationDateFinish.Month,
                              _prize_schedule.ActivationDateFinish.Day,
                              23, 59, 59);                              // Activation End Date

          if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
          {
            _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                _prize_schedule.ActivationDays);
            _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                         _prize_schedule.ActivationTimeStart,
                                                         _prize_schedule.ActivationTimeFinish);
          }

          if (_search_for_dates == true && _search_for_time == true)
          {
            PosId = _prize_schedule.ID;
            return true;
          }
          break;

        default:
          break;
      }

      return false;

    } // IsSchedule

    /// <summary>
    /// Scans the segments in table order and returns true for the first one whose window for Period
    /// contains DateToCheck, putting its ID in PosId. PosId stays -1 when nothing matches, when the
    /// table is empty, or when Period is neither Earning nor Activation.
    /// </summary>
    public Boolean IsSchedule (DateTime DateToCheck, ENUM_PERIOD_OF_STUDY Period, out Int64 PosId)
    {
      // The out parameter is set first so that every return path leaves it assigned.
      PosId = -1;
      DrawSchedule _prize_schedule;

      Boolean _search_for_dates;
      Boolean _search_for_time;

      DateTime _start;
      DateTime _end;
      Int64 _id;

      _id = 0;
      _search_for_dates = false;
      _search_for_time = false;

      foreach(DataRow _row in m_schedule.Rows)
      {
        // Each row is read back through GetSchedule(Int64) by its own ID, giving a DrawSchedule
        // built from that same row.
        _id = Convert.ToInt64(_row["ID"]);
        _prize_schedule = GetSchedule(_id);
        
        switch(Period)
        {
          case ENUM_PERIOD_OF_STUDY.Earning:
            _start = new DateTime ( _prize_schedule.EarningDateStart.Year,
                                    _prize_schedule.EarningDateStart.Month,
                                    _prize_schedule.EarningDateStart.Day,
                                    0, 0, 0);                             // Earning Start Date

            _end = new DateTime   ( _prize_schedule.EarningDateFinish.Year,
                                    _prize_schedule.EarningDateFinish.Month,
                                    _prize_schedule.EarningDateFinish.Day,
                                    23, 59, 59);                          // Earning End Date

            if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
            {
              _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                  _prize_schedule.EarningDays);
              _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                           _prize_schedule.EarningTimeStart,
                                                           _prize_schedule.EarningTimeFinish);
            }

            if(_search_for_dates == true && _search_for_time == true)
            {
              PosId = _prize_schedule.ID;
              return true;
            }
            break;

          case ENUM_PERIOD_OF_STUDY.Activation:
            _start = new DateTime(  _prize_schedule.ActivationDateStart.Year,
                                    _prize_schedule.ActivationDateStart.Month,
                                    _prize_schedule.ActivationDateStart.Day,
                                    0, 0, 0);                             // Activation Start Date

            _end = new DateTime(    _prize_schedule.ActivationDateFinish.Year,
                                    _prize_schedule.ActivationDateFinish.Month,
                                    _prize_schedule.ActivationDateFinish.Day,
                                    23, 59, 59);                          // Activation End Date

            if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
            {
              _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                  _prize_schedule.ActivationDays);
              _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                           _prize_schedule.ActivationTimeStart,
                                                           _prize_schedule.ActivationTimeFinish);
            }

            if (_search_for_dates == true && _search_for_time == true)
            {
              PosId = _prize_schedule.ID;
              return true;
            }
            break;
        }
      }

      return false;

    } // IsSchedule

    /// <summary>
    /// Runs the same scan as the IsSchedule overload with the out parameter, but returns the
    /// matching ID, or -1 when nothing matches. Period Both returns -1 at the first row without
    /// testing anything, while None and other values scan every row and end at -1.
    /// </summary>
    public Int64 GetScheduleId(DateTime DateToCheck, ENUM_PERIOD_OF_STUDY Period)
    {
      DrawSchedule _prize_schedule;
      Int64 _id;
      Boolean _search_for_dates;
      Boolean _search_for_time;
      DateTime _start;
      DateTime _end;
      // -1 is the not-found result, returned on every path without a match.
      Int64 _schedule_id = -1;

      _id = 0;
      _search_for_dates = false;
      _search_for_time = false;

      foreach (DataRow _row in m_schedule.Rows)
      {
        _id = Convert.ToInt64(_row["ID"]);
        _prize_schedule = GetSchedule(_id);

        switch (Period)
        {
          case ENUM_PERIOD_OF_STUDY.Earning:
            _start = new DateTime(  _prize_schedule.EarningDateStart.Year,
                                    _prize_schedule.EarningDateStart.Month,
                                    _prize_schedule.EarningDateStart.Day,
                                    0, 0, 0);                             // Earning Start Date

            _end = new DateTime(    _prize_schedule.EarningDateFinish.Year,
                                    _prize_schedule.EarningDateFinish.Month,
                                    _prize_schedule.EarningDateFinish.Day,
                                    23, 59, 59);                          // Earning End Date

            if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
            {
              _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                  _prize_schedule.EarningDays);
              _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                           _prize_schedule.EarningTimeStart,
                                                           _prize_schedule.EarningTimeFinish);
            }

            if (_search_for_dates == true && _search_for_time == true)
            {
              _schedule_id = _prize_schedule.ID;
              return _schedule_id;
            }
            break;

          case ENUM_PERIOD_OF_STUDY.Activation:
            _start = new DateTime(  _prize_schedule.ActivationDateStart.Year,
                                    _prize_schedule.ActivationDateStart.Month,
                                    _prize_schedule.ActivationDateStart.Day,
                                    0, 0, 0);                             // Activation Start Date

            _end = new DateTime(_prize_schedule.ActivationDateFinish.Year,
                                 _prize_schedule.ActivationDateFinish.Month,
                                 _prize_schedule.ActivationDateFinish.Day,
                                 23, 59, 59);                             // Activation End Date

            if (DateToCheck >= _start && DateToCheck <= _end)             // Check if the date is in the interval
            {
              _search_for_dates = ScheduleDay.WeekDayIsInSchedule(DateToCheck.DayOfWeek,
                                                                  _prize_schedule.ActivationDays);
              _search_for_time = ScheduleDay.IsTimeInRange(DateToCheck.TimeOfDay,
                                                           _prize_schedule.ActivationTimeStart,
                                                           _prize_schedule.ActivationTimeFinish);
            }

            if (_search_for_dates == true && _search_for_time == true)
            {
              _schedule_id = _prize_schedule.ID;
              return _schedule_id;
            }
            break;

          case ENUM_PERIOD_OF_STUDY.Both:
            return _schedule_id;
        }
      }

      return _schedule_id;

    } // GetScheduleId

    /// <summary>
    /// Returns the last moment the activation window of the segment at position Index allows, by
    /// passing its dates, week-day mask and finish time to GetLastDate. Index must be in range:
    /// GetSchedule(Int32) returns null otherwise, and reading that null's fields throws.
    /// </summary>
    public DateTime GetLastActivationDate(Int32 Index)
    {
      DrawSchedule _prize_schedule;

      _prize_schedule = GetSchedule(Index);

      return GetLastDate(_prize_schedule.ActivationDateStart,
                         _prize_schedule.ActivationDateFinish,
                         _prize_schedule.ActivationDays,
                         _prize_schedule.ActivationTimeFinish);

    } // GetLastActivationDate

    /// <summary>
    /// Finds the latest date between Start and Finish whose week day is set in WeekDays and stamps
    /// it with the time in Time. With a zero mask, the date is Start itself.
    /// </summary>
    public DateTime GetLastDate(DateTime Start, DateTime Finish, Int32 WeekDays, Int32 Time)
    {
      DateTime _last;
      DateTime _date;
      DateTime _date_day;
      TimeSpan _time;
      String _str_bin;
      Char[] _day_chars;

      _last = Start;
      // Time is read as seconds since midnight, and only its Hours and Minutes parts are used
      // below; 79200 seconds gives 22:00, and seconds are set to zero.
      _time = TimeSpan.FromSeconds(Time);

      if (WeekDays != 0)
      {
        // The mask becomes a binary string padded to seven characters, so WeekDays must fit in
        // seven bits (0 to 127); a longer string makes the padding count negative, and the string
        // constructor throws.
        _str_bin = Convert.ToString(WeekDays, 2);
        _str_bin = new string('0', 7 - _str_bin.Length) + _str_bin;
        _day_chars = _str_bin.ToCharArray();

        // Character _i holds bit 6 - _i, so bit 0 maps to DayOfWeek 0 (Sunday) and bit 6 to
        // Saturday. Example: WeekDays 5 gives "0000101"; characters 6 and 4 are set, so Sunday and
        // Tuesday are searched.
        for (int _i = 6; _i >= 0; _i--)
        {
          if (_day_chars[_i] == '1')
          {
            _date_day = GetLastDayOccurance(Start, Finish, (int)Math.Abs(_i - 6));
            // Keeping the maximum picks the latest flagged day; a day with no occurrence in the
            // window comes back earlier than Start and so never replaces _last.
            if (_date_day > _last)
            {
              _last = _date_day;
            }
          }
        }
      }

      // A zero Time means the whole day, so the result is the last second of that day.
      if (Time == 0)
      {
        _date = new DateTime(_last.Year, _last.Month, _last.Day, 23, 59, 59);
      }
      else
      {
        _date = new DateTime(_last.Year, _last.Month, _last.Day, _time.Hours, _time.Minutes, 0);
      }

      return _date;

    } // GetLastDate

    /// <summary>
    /// Creates the empty table with one typed column per segment field; AddSchedule and the getters
    /// address these columns by name.
    /// </summary>
    private void Init()
    {
      m_ds = new DataSet("DrawScheduleList");
      m_schedule = new DataTable("DrawSchedule");
      m_schedule.Columns.Add("ID", Type.GetType("System.Int64"));
      m_schedule.Columns.Add("EarningStart", Type.GetType("System.DateTime"));
      m_schedule.Columns.Add("EarningFinish", Type.GetType("System.DateTime"));
      m_schedule.Columns.Add("EarningTimeFrom", Type.GetType("System.Int32"));
      m_schedule.Columns.Add("EarningTimeTo", Type.GetType("System.Int32"));
      // AddSchedule and the getters write "EarningWeekDays"; DataColumnCollection falls back to a
      // case-insensitive name match, which is how that name reaches this column, and the same
      // holds for ActivationWeekdays.
      m_schedule.Columns.Add("EarningWeekdays", Type.GetType("System.Int32"));
      m_schedule.Columns.Add("ActivationStart", Type.GetType("System.DateTime"));
      m_schedule.Columns.Add("ActivationFinish", Type.GetType("System.DateTime"));
      m_schedule.Columns.Add("ActivationTimeFrom", Type.GetType("System.Int32"));
      m_schedule.Columns.Add("ActivationTimeTo", Type.GetType("System.Int32"));
      m_schedule.Columns.Add("ActivationWeekdays", Type.GetType("System.Int32"));
      // The primary key on ID makes Rows.Add reject a repeated ID, which AddSchedule turns into a
      // logged false.
      m_schedule.PrimaryKey = new DataColumn[] { m_schedule.Columns["ID"] };
      m_ds.Tables.Add(m_schedule);
    }

    /// <summary>
    /// Walks back one day at a time from End and returns the first date whose DayOfWeek number
    /// equals DayToFind, keeping End's time of day. When no such day lies in the window, the loop
    /// runs past Start and returns the first date before it; for a Monday-to-Wednesday window
    /// starting at midnight, looking for Friday returns the Sunday before Start.
    /// </summary>
    private DateTime GetLastDayOccurance(DateTime Start, DateTime End, Int32 DayToFind)
    {
      DateTime _date;

      _date = End;

      while (_date >= Start)
      {
        if ((int)_date.DayOfWeek == DayToFind)
        {
          break;
        }
        _date = _date.AddDays(-1);
      }

      return _date;

    } // GetLastDayOccurance

  } // DrawScheduleList

} // WELVOLIA.Common
