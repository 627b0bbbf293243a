namespace WELVOLIA.Common
{
  using System;
  using Bralavia.Constants.Legacy;
  using Promotions = Bralavia.Constants.Legacy.Promotions;
  using Bralavia.Logger;

  public static class ScheduleDay
  {
    #region Enums

    /// <summary>
    /// Packs the period type into the top byte and the per-type day bits into the low byte. The
    /// low-byte values overlap between types, so they only have meaning once the type is known.
    /// </summary>
    public enum SCHEDULE_DAY_MASK
    {
      //Mask
      TYPE_MASK = 0x7F000000, // All bits for period type
      //Type of Period
      TYPE_WEEKDAY = 0x00000000,// Bit for days in the week
      TYPE_MONTH = 0x01000000,// Bit for days in a month
      TYPE_BIRTH = 0x02000000,// Bit for days of birth
      TYPE_NONE = 0x7F000000,// Bit for no period
      //Type TYPE_MONTH
      MONTHDAY_MASK = 0x000000FF,// All bits for month day

      //Type TYPE_WEEKDAY
      WEEKDAY_MASK = 0x000000FF,// All bits of week day
      //Bit
      MONTH_END = 0x00000020,    // Is the days of the end of the month
      //Bit
      MONDAY = 0x00000001,    // Is Monday
      TUESDAY = 0x00000002,    // Is Tuesday
      WEDNESDAY = 0x00000004,    // Is Wednesday
      THURSDAY = 0x00000008,    // Is Thursday
      FRIDAY = 0x00000010,    // Is Friday
      SATURDAY = 0x00000020,    // Is Saturday
      SUNDAY = 0x00000040,    // Is Sunday

      //Type TYPE_BIRTH
      BIRTH_DAY = 0x00000001,    // On day of birth
      BIRTH_MONTH = 0x00000002,    // On month of birth
    }

    public static SCHEDULE_DAY_MASK DayOfWeekMask(DayOfWeek WeekDay)
    {
      switch (WeekDay)
      {
        case System.DayOfWeek.Monday:
          return SCHEDULE_DAY_MASK.MONDAY;
        case System.DayOfWeek.Tuesday:
          return SCHEDULE_DAY_MASK.TUESDAY;
        case System.DayOfWeek.Wednesday:
          return SCHEDULE_DAY_MASK.WEDNESDAY;
        case System.DayOfWeek.Thursday:
          return SCHEDULE_DAY_MASK.THURSDAY;
        case System.DayOfWeek.Friday:
          return SCHEDULE_DAY_MASK.FRIDAY;
        case System.DayOfWeek.Saturday:
          // MONTH_END has the same value as SATURDAY (0x20), so this returns the Saturday bit.
          return SCHEDULE_DAY_MASK.MONTH_END;
        case System.DayOfWeek.Sunday:
          return SCHEDULE_DAY_MASK.SUNDAY;
        default:
          // Any other DayOfWeek value gets TYPE_MASK, which has no bits in the low byte, so no
          // weekday test matches it.
          return SCHEDULE_DAY_MASK.TYPE_MASK;
      }
    }

    /// <summary>
    /// Reads only the top byte. An unknown type, including TYPE_NONE, comes back as TYPE_MASK.
    /// </summary>
    public static SCHEDULE_DAY_MASK GetTypePeriod(Int32 ScheduleDays)
    {
      switch (ScheduleDays & (int)SCHEDULE_DAY_MASK.TYPE_MASK)
      {
        case (int)SCHEDULE_DAY_MASK.TYPE_WEEKDAY:
          return SCHEDULE_DAY_MASK.TYPE_WEEKDAY;

        case (int)SCHEDULE_DAY_MASK.TYPE_MONTH:
          return SCHEDULE_DAY_MASK.TYPE_MONTH;

        case (int)SCHEDULE_DAY_MASK.TYPE_BIRTH:
          return SCHEDULE_DAY_MASK.TYPE_BIRTH;

        default:
          break;
      }

      return SCHEDULE_DAY_MASK.TYPE_MASK;

    } // GetTypePeriod

    public static Boolean WeekDayIsInSchedule(DayOfWeek WeekDay, Int32 ScheduleDays)
    {

      // The type check comes first because a month-day or birth value could otherwise match
      // weekday bits by accident.
      return (GetTypePeriod(ScheduleDays) == SCHEDULE_DAY_MASK.TYPE_WEEKDAY)
             && ((ScheduleDays & (int)DayOfWeekMask(WeekDay)) != 0x00);

    } // WeekDayIsInSchedule

    /// <summary>
    /// Walks back from the opening date of Now to the latest date the schedule covers. Returns
    /// DateTime.MinValue when there is no match or the type is unknown.
    /// </summary>
    public static DateTime GetScheduleDate(DateTime Now, Int32 ScheduleDays)
    {
      DateTime _time;
      int _ini_loop;
      Int32 _days_of_month;

      _time = WELVOLIA.CommonA.Misc.Opening(Now);
      _ini_loop = 0;

      switch (ScheduleDay.GetTypePeriod(ScheduleDays))
      {
        case SCHEDULE_DAY_MASK.TYPE_WEEKDAY:
          // Seven steps cover every weekday once. An empty weekday mask falls through to the
          // warning.
          while (_ini_loop < 7)
          {
            if ((ScheduleDays & (int)ScheduleDay.DayOfWeekMask(_time.DayOfWeek)) != 0)
            {
              return _time;
            }

            _time = _time.AddDays(-1);
            _ini_loop += 1;
          }

          Log.Warning("GetScheduleDate: Can't obtain date of TYPE_WEEKDAY. Now: " + Now.ToString() + ", ScheduleDays: " + ScheduleDays.ToString() + ".");

          break;

        case SCHEDULE_DAY_MASK.TYPE_MONTH:
          _days_of_month = (Int32)(ScheduleDays & (int)ScheduleDay.SCHEDULE_DAY_MASK.MONTHDAY_MASK);
          // Valid days are 1 to 31, and 32 means "last day of the month". A value of 0 or anything
          // above 32 can never match.
          if (_days_of_month <= 0 || _days_of_month > 32)
          {
            return DateTime.MinValue;
          }

          // A full year of steps reaches the requested day. For example, day 31 matches within at
          // most two months.
          while (_ini_loop < 366)
          {
            if (_days_of_month == _time.Day)
            {
              return _time;
            }

            // When 32 is set, month ends are accepted. For example, walking back from 10 March
            // lands on 28 or 29 February.
            if (_days_of_month == 32)
            {
              Int32 _last_day;
              _last_day = DateTime.DaysInMonth(_time.Year, _time.Month);
              if (_time.Day == _last_day)
              {
                return _time;
              }
            }

            _time = _time.AddDays(-1);
            _ini_loop += 1;
          }

          Log.Warning("GetScheduleDate: Can't obtain date of TYPE_MONTH. Now: " + Now.ToString() + ", ScheduleDays: " + ScheduleDays.ToString() + ".");

          break;

        case SCHEDULE_DAY_MASK.TYPE_BIRTH:
          // Birth periods take the opening date as-is, without searching back.
          return _time;

        default:
          break;
      }

      return DateTime.MinValue;
    }

    public static int GetScheduleDayValue(int MonthsDay, Promotions.PROMOTION_TYPE PromoType)
    {
      switch (PromoType)
      {
        case Promotions.PROMOTION_TYPE.BIRTHDAY:
        case Promotions.PROMOTION_TYPE.COUNTER_MONTHLY:
          // For example, the 15th of the month gives 0x01000000 + 15 = 0x0100000F. MonthsDay must
          // stay within the low byte, or it would change the type.
          return (int)SCHEDULE_DAY_MASK.TYPE_MONTH + MonthsDay;

        case Promotions.PROMOTION_TYPE.COUNTER_WEEK_END:
          return (int)SCHEDULE_DAY_MASK.TYPE_BIRTH;

        default:
          return (int)SCHEDULE_DAY_MASK.TYPE_MASK;
      }
    } // GetScheduleDayValue

    public static int GetMonthDay(int ScheduleWeekDayValue)
    {
      if (ScheduleDay.GetTypePeriod(ScheduleWeekDayValue) == SCHEDULE_DAY_MASK.TYPE_MONTH)
      {
        return ScheduleWeekDayValue & (int)SCHEDULE_DAY_MASK.MONTHDAY_MASK;
      }

      // TYPE_MASK is returned as a "not a month day" marker.
      return (int)SCHEDULE_DAY_MASK.TYPE_MASK;
    } // GetMonthDay

    /// <summary>
    /// Times are in seconds since midnight. Start is inclusive and end is exclusive. When start
    /// equals end, the interval covers the whole day.
    /// </summary>
    public static Boolean IsTimeInRange(TimeSpan TimeToTest, Int32 IntervalStart, Int32 IntervalEnd)
    {
      if (IntervalStart == IntervalEnd)
      {
        return true;
      }

      Int32 _time;
      _time = (Int32)TimeToTest.TotalSeconds;

      // Checks single days interval.
      if (IntervalStart < IntervalEnd)
      {
        return (_time >= IntervalStart) && (_time < IntervalEnd);
      }

      // Checks two days interval.
      return (_time >= IntervalStart) || (_time < IntervalEnd);

    } // IsTimeInRange

    /// <summary>
    /// Two ranges overlap when either one has an endpoint inside the other. Checking both
    /// directions covers the case where one range contains the other.
    /// </summary>
    public static Boolean IsTimeRangeInRange(Int32 TimeRangeStart, Int32 TimeRangeEnd, Int32 IntervalStart, Int32 IntervalEnd)
    {
      // Only a time range must be inside interval
      if (IsTimeInRange(new TimeSpan(0, 0, TimeRangeStart), IntervalStart, IntervalEnd))
      {
        return true;
      }

      // Or only a time range must be inside interval
      if (IsTimeInRange(new TimeSpan(0, 0, TimeRangeEnd), IntervalStart, IntervalEnd))
      {
        return true;
      }

      // Or only an interval must be inside time range
      if (IsTimeInRange(new TimeSpan(0, 0, IntervalStart), TimeRangeStart, TimeRangeEnd))
      {
        return true;
      }

      // Or only an interval must be inside time range
      if (IsTimeInRange(new TimeSpan(0, 0, IntervalEnd), TimeRangeStart, TimeRangeEnd))
      {
        return true;
      }

      return false;

    } // IsTimeRangeInRange
    #endregion
  }
}
