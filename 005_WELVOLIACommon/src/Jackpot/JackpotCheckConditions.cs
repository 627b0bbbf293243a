/*
 * Decides, inside one database transaction, which enabled and pending jackpots should start their
 * award process now. CheckConditions loads the jackpots, current play sessions, an occupancy
 * figure, a DataTable used as the account flag table, and today's award details. For each jackpot
 * it hands a fresh copy of the session list to CheckConditionsJackpot. That method runs a chain of
 * filters that narrow the list through ref parameters, and any step that empties the list or fails
 * stops the chain with false. Jackpots that pass every check reach StartAwardProcess, and the
 * transaction commits only after the loop finishes without a failed award start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Most methods here wrap their work in try/catch, log the method name and exception, and return
  /// false, so a caller sees an error the same way as an unmet condition.
  /// </summary>
  public class JackpotCheckConditions
  {
    /// <summary>
    /// Returns true when no jackpot qualifies or every triggered award started; returns false when
    /// loading fails, the jackpot list is null, an award fails to start or an exception is caught.
    /// </summary>
    public static bool CheckConditions()
    {
      Decimal _temp_occupancy;
      DataTable _point_picker_results;
      List<Common.Jackpot.Jackpot> _list_jackpots;
      List<InfoAward> _list_jackpots_awarded_today;
      List<InfoPlaySession> _list_play_session;
      List<InfoPlaySession> _list_play_session_jackpot;

      _list_play_session_jackpot = new List<InfoPlaySession>();

      try
      {
        // All reads, checks and award starts share this transaction, and the Commit at the end of
        // the loop is the only commit in this class.
        using (DB_TRX _trx = new DB_TRX())
        {
          // Fills the sessions, jackpots, occupancy and the DataTable that later serves as the
          // account flag table, all read within the shared transaction.
          if (!JackpotBusinessLogic.GetAllListForCheck(Common.Jackpot.JackpotBase.JackpotFilterType.EnabledAndPending,
                                                       _trx.SqlTransaction,
                                                       out _list_play_session,
                                                       out _list_jackpots,
                                                       out _temp_occupancy,
                                                       out _point_picker_results))
          {
            // A loading failure returns before Commit is reached.
            return false;
          }

          if (_list_jackpots == null)
          {
            return false;
          }

          // An empty jackpot list counts as success and returns before Commit.
          if (_list_jackpots.Count == 0)
          {
            return true;
          }

          if (!GetJackpotAwardDetailsOnDay(out _list_jackpots_awarded_today,
                                           _trx.SqlTransaction))
          {
            return false;
          }

          foreach (Common.Jackpot.Jackpot _jpt in _list_jackpots)
          {
            // A LocalFixed jackpot is skipped when there are no play sessions. Other types are
            // still checked with an empty list, and the filter chain then rejects them at the
            // session count test.
            if (_jpt.Type != Common.Jackpot.JackpotBase.AreaType.LocalFixed || _list_play_session.Count > 0)
            {
              // Each jackpot gets its own copy because the filters replace or shrink the list
              // through ref; without the copy, one jackpot's filters would narrow the sessions
              // seen by the next.
              _list_play_session_jackpot = new List<InfoPlaySession>(_list_play_session);
              if (CheckConditionsJackpot(_jpt, _temp_occupancy, ref _list_play_session_jackpot, _list_jackpots_awarded_today, _point_picker_results, _trx.SqlTransaction))
              {
                // A failed award start returns at once, so Commit is not reached for any award
                // started earlier in this loop.
                if (!StartAwardProcess(_jpt, _trx.SqlTransaction))
                {
                  return false;
                }
              }
            }
          }
          _trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotBusinessLogic.CheckConditions");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditions

    /// <summary>
    /// Drops sessions with a promotion and sessions of anonymous accounts, each only when its
    /// filter option is set. It returns true even when the list ends up empty, so the caller checks
    /// the count itself.
    /// </summary>
    public static bool FilterListByConditions(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck)
    {
      try
      {
        if (Jackpot.AwardConfig.Filter.ExcludeAccountsWithPromo)
        {
          // FindAll builds a new list, and the assignment through ref replaces the caller's list
          // rather than editing it.
          ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
            {
              return !_condition.HasPromotion;
            });
        }

        if (Jackpot.AwardConfig.Filter.ExcludeAnonymousAccount)
        {
          ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
            {
              return !_condition.IsAnonymousAccount;
            });
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.FilterListByConditions");
        Log.Exception(_ex);
      }

      return false;
    } // FilterListByConditions

    /// <summary>
    /// Applies the account creation date rule; DontCare leaves the list untouched and returns true,
    /// and each narrowing step returns false as soon as no session remains.
    /// </summary>
    public static bool CheckConditionsByCreationDate(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck)
    {
      try
      {
        if (Jackpot.AwardConfig.Filter.ByCreationDate != JackpotBase.AwardFilterCreationDate.DontCare)
        {
          if (Jackpot.AwardConfig.Filter.ByCreationDate == JackpotBase.AwardFilterCreationDate.Creation)
          {
            if (Jackpot.AwardConfig.Filter.JustDayOfCreation)
            {
              ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                       {
                                         // Compares calendar days only, so an account created at
                                         // any time today passes.
                                         return _condition.AccountCreated.Date.Ticks == WGDB.Now.Date.Ticks;
                                       });
              if (ListPlaySessionsForCheck.Count == 0)
              {
                return false;
              }
            }
            else
            {
              ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                       {
                                         // Keeps accounts whose creation time plus
                                         // DayOfCreationPlus days is still in the future; with 7
                                         // days, an account created 3 days ago passes and one
                                         // created 8 days ago fails.
                                         return _condition.AccountCreated.AddDays(Jackpot.AwardConfig.Filter.DayOfCreationPlus).Ticks > WGDB.Now.Ticks;
                                       });
              if (ListPlaySessionsForCheck.Count == 0)
              {
                return false;
              }
            }
          }


          // The AnyDayOfMonth and DayAndMonth blocks are separate ifs, so when both options are
          // set both filters apply, one after the other.
          if (Jackpot.AwardConfig.Filter.ByCreationDate == JackpotBase.AwardFilterCreationDate.CreationBirthdate)
          {
            if (Jackpot.AwardConfig.Filter.AnyDayOfMonth)
            {
              // A range of 0 to 0 means no limit on how many years ago the account was created.
              if (Jackpot.AwardConfig.Filter.CreationBetweenThis == 0 && Jackpot.AwardConfig.Filter.CreationBetweenThat == 0)
              {
                ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                         {
                                           return _condition.AccountCreated.Month == WGDB.Now.Month;
                                         });
                if (ListPlaySessionsForCheck.Count == 0)
                {
                  return false;
                }
              }
              else
              {
                ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                         {
                                           // The month must match, and the calendar year
                                           // difference must lie within CreationBetweenThis to
                                           // CreationBetweenThat inclusive; with 1 to 5, an
                                           // account from 3 years ago passes and one from 6 years
                                           // ago fails.
                                           if (_condition.AccountCreated.Month == WGDB.Now.Month)
                                           {
                                             if ((WGDB.Now.Year - _condition.AccountCreated.Year) >= Jackpot.AwardConfig.Filter.CreationBetweenThis)
                                             {
                                               if ((WGDB.Now.Year - _condition.AccountCreated.Year) <= Jackpot.AwardConfig.Filter.CreationBetweenThat)
                                               {
                                                 return true;
                                               }
                                             }
                                           }

                                           return false;
                                         });
                if (ListPlaySessionsForCheck.Count == 0)
                {
                  return false;
                }
              }
            }

            if (Jackpot.AwardConfig.Filter.DayAndMonth)
            {
              if (Jackpot.AwardConfig.Filter.CreationBetweenThis == 0 && Jackpot.AwardConfig.Filter.CreationBetweenThat == 0)
              {
                ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                {
                  if (_condition.AccountCreated.Day == WGDB.Now.Day)
                  {
                    if (_condition.AccountCreated.Month == WGDB.Now.Month)
                    {
                      // The earlier-year test excludes accounts created this year, including
                      // today, which match day and month but have no anniversary yet.
                      if ((_condition.AccountCreated.Year < WGDB.Now.Year))
                      {
                        return true;
                      }
                    }
                  }

                  return false;
                });
                if (ListPlaySessionsForCheck.Count == 0)
                {
                  return false;
                }
              }
              else
              {
                ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                {
                  if (_condition.AccountCreated.Day == WGDB.Now.Day)
                  {
                    if (_condition.AccountCreated.Month == WGDB.Now.Month)
                    {
                      if ((_condition.AccountCreated.Year < WGDB.Now.Year))
                      {
                        // Uses the same inclusive year range as the month rule, counted by
                        // calendar year difference only.
                        if ((WGDB.Now.Year - _condition.AccountCreated.Year) >= Jackpot.AwardConfig.Filter.CreationBetweenThis)
                        {
                          if ((WGDB.Now.Year - _condition.AccountCreated.Year) <= Jackpot.AwardConfig.Filter.CreationBetweenThat)
                          {
                            return true;
                          }
                        }
                      }
                    }
                  }

                  return false;
                });
                if (ListPlaySessionsForCheck.Count == 0)
                {
                  return false;
                }
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByCreationDate");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByCreationDate
       
    /// <summary>
    /// Keeps sessions whose holder gender code equals the integer value of the configured enum, so
    /// both must use the same numbering.
    /// </summary>
    public static bool CheckConditionsByGender(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck)
    {
      try
      {
        if (Jackpot.AwardConfig.Filter.ByGender != JackpotBase.AwardFilterGender.DontCare)
        {
          ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                   {
                                     return _condition.AccountHolderGender == (int)Jackpot.AwardConfig.Filter.ByGender;
                                   });
          if (ListPlaySessionsForCheck.Count == 0)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByGender");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByGender

    /// <summary>
    /// Applies the birth date rule first and then the age windows. Birthday matches the birth month
    /// only, while DayAndMonth needs both day and month to equal today's.
    /// </summary>
    public static bool CheckConditionsByDateOfBirth(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck)
    {
      try
      {
        if (Jackpot.AwardConfig.Filter.ByDateOfBirth != JackpotBase.AwardFilterDateOfBirth.DontCare)
        {
          if (Jackpot.AwardConfig.Filter.ByDateOfBirth == JackpotBase.AwardFilterDateOfBirth.Birthday)
          {
            ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
            {
              return _condition.AccountHolderBirth.Month == WGDB.Now.Month;
            });
            if (ListPlaySessionsForCheck.Count == 0)
            {
              return false;
            }
          }

          if (Jackpot.AwardConfig.Filter.ByDateOfBirth == JackpotBase.AwardFilterDateOfBirth.DayAndMonth)
          {
            ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                       {
                                         return (_condition.AccountHolderBirth.Day == WGDB.Now.Day && _condition.AccountHolderBirth.Month == WGDB.Now.Month);
                                       });
            if (ListPlaySessionsForCheck.Count == 0)
            {
              return false;
            }
          }
        }

        // There are two optional age windows. Each is active only when both of its bounds are
        // positive, and when both windows are set they apply one after the other.
        if (Jackpot.AwardConfig.Filter.AgeRange)
        {
          if (Jackpot.AwardConfig.Filter.OlderThan > 0 && Jackpot.AwardConfig.Filter.AndSmallerThan > 0)
          {
            ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                     {
                                       // This is a half-open window: with OlderThan 18 and
                                       // AndSmallerThan 30, ages 18 to 29 pass and age 30 fails.
                                       return (GetAge(WGDB.Now, _condition.AccountHolderBirth) >= Jackpot.AwardConfig.Filter.OlderThan &&
                                               GetAge(WGDB.Now, _condition.AccountHolderBirth) < Jackpot.AwardConfig.Filter.AndSmallerThan);
                                     });
            if (ListPlaySessionsForCheck.Count == 0)
            {
              return false;
            }
          }

          if (Jackpot.AwardConfig.Filter.SmallerThan > 0 && Jackpot.AwardConfig.Filter.OrOlderThan > 0)
          {
            ListPlaySessionsForCheck = ListPlaySessionsForCheck.FindAll(_condition =>
                                     {
                                       // This is the complement window: with SmallerThan 21 and
                                       // OrOlderThan 65, ages 20 and 65 pass and age 40 fails.
                                       return (GetAge(WGDB.Now, _condition.AccountHolderBirth) < Jackpot.AwardConfig.Filter.SmallerThan ||
                                              (GetAge(WGDB.Now, _condition.AccountHolderBirth) >= Jackpot.AwardConfig.Filter.OrOlderThan));
                                     });
            if (ListPlaySessionsForCheck.Count == 0)
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByDateOfBirth");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByDateOfBirth

    /// <summary>
    /// Delegates terminal filtering to JackpotBusinessLogic and turns an empty result into false,
    /// so a failure and no match look the same to the caller.
    /// </summary>
    public static bool CheckConditionsByTerminals(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck, SqlTransaction SqlTrx)
    {
      try
      {
        if (!JackpotBusinessLogic.FilterPlaySessionsByTerminalsAwardJackpot(Jackpot, ref ListPlaySessionsForCheck, SqlTrx))
        {
          return false;
        }
				
        if (ListPlaySessionsForCheck.Count > 0)
        {
          return true;
        }
        return false;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByTerminals");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByTerminals

    /// <summary>
    /// Requires each session's account to hold every configured flag whose FlagCount is above zero
    /// at least that many times, reading the preloaded table instead of the database. When no such
    /// flag exists, it returns true without touching the list.
    /// </summary>
    public static bool CheckConditionsByFlags(Jackpot Jackpot, ref List<InfoPlaySession> ListPlaySessionsForCheck, DataTable DtAccountFlags, SqlTransaction SqlTrx)
    {
      List<Int64> _list_account_remove;

      try
      {
        if (Jackpot.AwardConfig.Filter.Flags.Items.FindAll(_flag => { return (_flag.FlagCount > 0); }).Count == 0)
        {
          return true;
        }

        _list_account_remove = new List<Int64>();

        foreach (InfoPlaySession _item in ListPlaySessionsForCheck)
        {
          foreach (JackpotAwardFilterFlag _flag in Jackpot.AwardConfig.Filter.Flags.Items.FindAll(_flag => { return (_flag.FlagCount > 0); }))
          {
            // Only the first matching row is read, and an account with no row for a flag is
            // treated as having none of it.
            DataRow[] _rows = DtAccountFlags.Select(String.Format(" AF_ACCOUNT_ID = {0} AND AF_FLAG_ID = {1} ", _item.AccountId.ToString(), _flag.FlagId.ToString()));

            if (_rows.Length == 0)
            {
              _list_account_remove.Add(_item.AccountId);
              break;
            }

            // With a required count of 3, an account whose FLAG_COUNT is 2 is marked; the break
            // stops checking further flags once an account fails one.
            if ((int)_rows[0]["FLAG_COUNT"] < _flag.FlagCount)
            {
              _list_account_remove.Add(_item.AccountId);
              break;
            }
          }
        }

        // Removal is by account id, so every session of a failing account goes, not only the one
        // that was examined.
        ListPlaySessionsForCheck.RemoveAll(_ps => _list_account_remove.Contains(_ps.AccountId));

        if (ListPlaySessionsForCheck.Count == 0)
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByFlags");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByFlags

    /// <summary>
    /// Passes only when occupancy is strictly above MinOccupancy; with a minimum of 50, an
    /// occupancy of 50 fails and 50.5 passes.
    /// </summary>
    public static bool CheckConditionsByOcupancy(Jackpot Jackpot, Decimal Occupancy)
    {
      try
      {
        if (Jackpot.AwardConfig.Filter.MinOccupancy >= Occupancy)
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByOcupancy");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByOcupancy
       
    /// <summary>
    /// Passes on the database result and sets the out list to null when an exception escapes.
    /// </summary>
    private static bool GetJackpotAwardDetailsOnDay(out List<InfoAward> ListJackpotAwardedToday, SqlTransaction SqlTrx)
    {
      try
      {
        if (!DB_GetJackpotAwardDetailsOnDay(out ListJackpotAwardedToday, SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.GetJackpotAwardDetailsOnDay");
        Log.Exception(_ex);
      }

      ListJackpotAwardedToday = null;

      return false;
    } // GetJackpotAwardDetailsOnDay

    /// <summary>
    /// Runs the per-jackpot checks in a fixed order. LocalFixed jackpots get only the
    /// already-awarded-today test and the weekday and hour test. Other types first pass through the
    /// account, terminal, occupancy and flag filters.
    /// </summary>
    private static bool CheckConditionsJackpot(Jackpot Jackpot, Decimal Occupancy, ref List<InfoPlaySession> ListPlaySessionsForCheck, List<InfoAward> ListJackpotAwardedToday, DataTable DtAccountFlags, SqlTransaction SqlTrx)
    {      
      try
      {
        // Missing configuration rejects the jackpot here instead of throwing later inside a
        // filter.
        if (Jackpot.AwardConfig == null || Jackpot.AwardConfig.Filter == null || Jackpot.AwardConfig.WeekDays == null)
        {
          return false;
        }

        if (Jackpot.Type == JackpotBase.AreaType.LocalFixed)
        {
          // NOT AROUND ADWARDED CURRENTLY
          if (ListJackpotAwardedToday.FindAll(_award =>
          {
            // For LocalFixed, any award of this jackpot since the day opening blocks it when that
            // award is Progressive or its status lacks flag value 32, as tested by IsFlagActived.
            return (_award.JackpotId == Jackpot.Id && (_award.JackpotType == JackpotBase.JackpotType.Progressive || !JackpotBusinessLogic.IsFlagActived(_award.Status, 32)));
          }).Count > 0)
          {
            ListPlaySessionsForCheck.Clear();

            return false;
          }
        }
        else
        {
          // NOT AROUND ADWARDED CURRENTLY
          if (ListJackpotAwardedToday.FindAll(_award =>
          {
            // For other types, only an award of this jackpot whose status lacks flag value 32
            // blocks it; the award's jackpot type is not considered.
            return (_award.JackpotId == Jackpot.Id && (!JackpotBusinessLogic.IsFlagActived(_award.Status, 32)));
          }).Count > 0)
          {
            ListPlaySessionsForCheck.Clear();

            return false;
          }

          // FILTERS PLAYSESSIONS
          if (!FilterListByConditions(Jackpot, ref ListPlaySessionsForCheck))
          {
            return false;
          }

          // FilterListByConditions does not reject an empty result itself, so the count is tested
          // here before the remaining filters.
          if (ListPlaySessionsForCheck.Count == 0)
          {
            return false;
          }

          // ACCOUNT FILTER
          // CREATION DATE --
          if (!CheckConditionsByCreationDate(Jackpot, ref ListPlaySessionsForCheck))
          {
            return false;
          }

          // GENDER
          if (!CheckConditionsByGender(Jackpot, ref ListPlaySessionsForCheck))
          {
            return false;
          }

          // DATE OF BIRTH
          if (!CheckConditionsByDateOfBirth(Jackpot, ref ListPlaySessionsForCheck))
          {
            return false;
          }

          // TERMINALS PLAYED
          if (!CheckConditionsByTerminals(Jackpot, ref ListPlaySessionsForCheck, SqlTrx))
          {
            return false;
          }

          // OCCUPANCY
          if (!CheckConditionsByOcupancy(Jackpot, Occupancy))
          {
            // Occupancy is one value for the whole jackpot, not a per-session filter, so a failure
            // here empties the list by hand.
            ListPlaySessionsForCheck.Clear();

            return false;
          }

          // FLAGS
          if (!CheckConditionsByFlags(Jackpot, ref ListPlaySessionsForCheck, DtAccountFlags, SqlTrx))
          {
            return false;
          }
        }

        // WEEK DAY NOT CURRENT DAY
        if (!CheckConditionsByDay(Jackpot))
        {
          // The weekday and hour test applies to every jackpot type and runs last, after all
          // filters.
          ListPlaySessionsForCheck.Clear();
          
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsJackpot");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsJackpot

    /// <summary>
    /// Reads today's minute window from WeekDays, stores it on the jackpot, and tests the current
    /// time against it, shifted by any advance notice.
    /// </summary>
    private static bool CheckConditionsByDay(Jackpot Jackpot)
    {
      DateTime _now;
      int _from;
      int _to;
      int _adv_notification;

      try
      {
        // Get our date/time, day, range from and to
        _now = WGDB.Now;
        _from = 0;
        _to = 0;
        _adv_notification = 0;
        
        // Only LocalFixed jackpots get an advance shift. It is the larger of the happy hour
        // TimeBefore (for BeforeJackpot or BothEvents) and AdvNotificationTime when that is
        // enabled; for example, 10 and 15 give 15.
        if (Jackpot.Type == JackpotBase.AreaType.LocalFixed)
        {
          if (Jackpot.AwardPrizeConfig.HappyHour.EventType == JackpotBase.AwardHappyHourEvents.BeforeJackpot ||
              Jackpot.AwardPrizeConfig.HappyHour.EventType == JackpotBase.AwardHappyHourEvents.BothEvents)
          {
            if (Jackpot.AwardPrizeConfig.HappyHour.TimeBefore > 0)
            {
              _adv_notification = Jackpot.AwardPrizeConfig.HappyHour.TimeBefore;
            }
          }
          if (Jackpot.AdvNotificationEnabled && Jackpot.AdvNotificationTime > 0)
          {
            _adv_notification = Math.Max(_adv_notification, Jackpot.AdvNotificationTime);
          }
        }

        switch (_now.DayOfWeek)
        {
          case DayOfWeek.Monday:
            _from = Jackpot.AwardConfig.WeekDays.MondayFrom;
            _to = Jackpot.AwardConfig.WeekDays.MondayTo;
            break;

          case DayOfWeek.Tuesday:
            _from = Jackpot.AwardConfig.WeekDays.TuesdayFrom;
            _to = Jackpot.AwardConfig.WeekDays.TuesdayTo;
            break;

          case DayOfWeek.Wednesday:
            _from = Jackpot.AwardConfig.WeekDays.WednesdayFrom;
            _to = Jackpot.AwardConfig.WeekDays.WednesdayTo;
            break;

          case DayOfWeek.Thursday:
            _from = Jackpot.AwardConfig.WeekDays.ThursdayFrom;
            _to = Jackpot.AwardConfig.WeekDays.ThursdayTo;
            break;

          case DayOfWeek.Friday:
            _from = Jackpot.AwardConfig.WeekDays.FridayFrom;
            _to = Jackpot.AwardConfig.WeekDays.FridayTo;
            break;

          case DayOfWeek.Saturday:
            _from = Jackpot.AwardConfig.WeekDays.SaturdayFrom;
            _to = Jackpot.AwardConfig.WeekDays.SaturdayTo;
            break;

          case DayOfWeek.Sunday:
            _from = Jackpot.AwardConfig.WeekDays.SundayFrom;
            _to = Jackpot.AwardConfig.WeekDays.SundayTo;
            break;
        }

        // A value of -1 in either bound disables awarding on that weekday; the window is then not
        // stored on the jackpot.
        if (_from == -1 || _to == -1)
        {
          return false;
        }

        // These are written before the hour test, so the window is stored even when the current
        // time falls outside it.
        Jackpot.TodayMinutesFrom = _from;
        Jackpot.TodayMinutesTo = _to;

        if (!AwardByDayAndHour(_from, _to, _now, _adv_notification))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.CheckConditionsByDay");
        Log.Exception(_ex);
      }

      return false;
    } // CheckConditionsByDay

    /// <summary>
    /// Tests a minute of the day against the window from From up to, but not including, To. Equal
    /// bounds mean the whole day, and From greater than To means the window crosses midnight.
    /// </summary>
    private static bool AwardByDayAndHour(int From, int To, DateTime Date, int SubstractMinutes)
    {
      int _date_time;

      _date_time = DateToMinutes(Date) + SubstractMinutes; //SubstractMinutes in case has adv. notification
      // The advance minutes are dropped when they would pass To. With a window of 600 to 1200,
      // 1195 plus 15 gives 1210, so 1195 is used and passes; 590 plus 15 gives 605, so it passes
      // early.
      _date_time = (_date_time > To) ? DateToMinutes(Date) : _date_time;

      if (From == To)
      {
        return true;
      }
      else if (From < To)
      {
        if (From <= _date_time && _date_time < To)
        {
          return true;
        }
      }
      else if (From > To)
      {
        // Midnight wrap: with a window of 1320 to 120, a time of 60 passes the second test and
        // 1380 passes the first, while 600 fails both.
        if (From <= _date_time || _date_time < To)
        {
          return true;
        }
      }

      return false;
    } // AwardByDayAndHour

    /// <summary>
    /// Returns minutes since midnight, ignoring seconds; 14:35 gives 875.
    /// </summary>
    private static Int32 DateToMinutes(DateTime WorkingDate)
    {
      Int32 _hours; //hour portion
      Int32 _min; //min portion
      _min = 0;

      //obtain values from the date
      _hours = WorkingDate.Hour * 60;
      _min = WorkingDate.Minute;

      //sum of all minutes
      return (_hours + _min);
    } // DateToMinutes

    /// <summary>
    /// Returns whole years between birthday and reference. Someone born in June, with a reference
    /// in March 24 calendar years later, first gets 24; since the June anniversary is still ahead,
    /// that becomes 23.
    /// </summary>
    private static int GetAge(DateTime reference, DateTime birthday)
    {
      // Age in years
      int _age = reference.Year - birthday.Year;

      // Is birthday this year yet?
      if (reference < birthday.AddYears(_age))
      {
        // No? Subtract 1 from the age
        _age--;
      }

      return _age;
    } // GetAge

    /// <summary>
    /// Hands the jackpot to a new JackpotAwardEvents instance, which starts the award inside the
    /// caller's transaction.
    /// </summary>
    private static Boolean StartAwardProcess(Jackpot Jackpot, SqlTransaction SqlTrx)
    {
      JackpotAwardEvents _jackpot_award_events;

      try
      {
        _jackpot_award_events = new JackpotAwardEvents();
        _jackpot_award_events.Jackpot = Jackpot;
        

        if (!_jackpot_award_events.StartAwardProcess(SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.StartAwardProcess");
        Log.Exception(_ex);
      }

      return false;
    } // StartAwardProcess

    /// <summary>
    /// Loads every award detail since the day opening whose status shares no bit with the mask from
    /// UpdateBitmask, keeping jackpot id, status and type; the list stays null if the query throws.
    /// </summary>
    private static Boolean DB_GetJackpotAwardDetailsOnDay(out List<InfoAward> ListJackpotAwardedToday, SqlTransaction SqlTrx)
    {
      String _sql_str;
      InfoAward _info_award;
      Int32 _status;

      try
      {
        _sql_str = DB_GetJackpotAwardDetailsOnDay_Select();

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str, SqlTrx.Connection, SqlTrx))
        {
          _status = JackpotBusinessLogic.UpdateBitmask(2, 16, true);
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = _status;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            ListJackpotAwardedToday = new List<InfoAward>();

            while (_sql_reader.Read())
            {
              _info_award = new InfoAward();
              // The direct casts need non-null columns of matching types; a mismatch throws, is
              // logged, and leaves the list null.
              _info_award.JackpotId = (int)_sql_reader["JA_JACKPOT_ID"];
              _info_award.Status = (int)_sql_reader["JAD_STATUS"];
              _info_award.JackpotType = (JackpotBase.JackpotType)_sql_reader["JA_TYPE"];

              ListJackpotAwardedToday.Add(_info_award);
            }
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("JackpotCheckConditions.DB_GetJackpotAwardDetailsOnDay");
        Log.Exception(_ex);
      }

      ListJackpotAwardedToday = null;

      return false;
    } // DB_GetJackpotAwardDetailsOnDay

    private static String DB_GetJackpotAwardDetailsOnDay_Select()
    {
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();

      _sql_str.AppendLine("     SELECT   JA_JACKPOT_ID                           ");
      _sql_str.AppendLine("            , JA_TYPE                                 ");
      _sql_str.AppendLine("            , JAD_STATUS                              ");
      _sql_str.AppendLine("       FROM   JACKPOTS_AWARD_DETAIL                   ");
      _sql_str.AppendLine(" INNER JOIN   JACKPOTS_AWARD ON JA_ID = JAD_AWARD_ID  ");
      _sql_str.AppendLine("      WHERE   JAD_DATE_AWARD > dbo.TodayOpening(0)    ");
      _sql_str.AppendLine("        AND   JAD_STATUS & @pStatus = 0               ");

      return _sql_str.ToString();
    } // DB_GetJackpotAwardDetailsOnDay_Select
  }
}
