/*
 * Decides whether a promotion can be granted to an account for a date range and, on request, works
 * out how much it pays. A fixed chain of checks runs in order, and the first one that fails
 * returns its PROMOTION_STATUS. The checks cover enabled state, scheduled dates, weekdays and time
 * slots, the account record, preassigned types, nationality, minimum amounts, level, gender,
 * birthday, account age, flags, frequency and credit limits. When checkAmounts is true, rewards
 * from CalculateReward, spent, played, coin-in and points are added up under the remaining limits
 * and may be clamped, which returns PROMOTION_REDUCED_REWARD. By-ref arguments such as promoData,
 * cashIn, numTokens and quantityForMinCashIn can be rewritten for the caller. Exceptions become
 * PROMOTION_GENERIC_ERROR, and the performance meter is disposed on every exit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    /// <summary>
    /// accountData may be passed in already loaded; when it is null, the method reads it inside the
    /// same transaction. accountFlags goes to the flag filter and unpromotionedRecharges goes to
    /// CalculateReward without being read here. checkScheduledDates defaults to true, and passing
    /// false skips only the weekday and time-slot checks.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction sqlTransaction
                                                        , Int64 promotionId
                                                        , Int64 accountId
                                                        , Boolean checkAmounts
                                                        , DataTable accountFlags
                                                        , ref Currency cashIn
                                                        , ref Currency minCashIn
                                                        , Currency spent
                                                        , Currency played
                                                        , Currency coinin
                                                        , Currency points
                                                        , ref Int32 numTokens
                                                        , ref TYPE_PROMOTION_DATA promoData
                                                        , out Currency reward
                                                        , out Currency wonLock
                                                        , out Currency spentUsed
                                                        , out Currency remaining
                                                        , out Int32 remainingTimes
                                                        , DateTime dateFrom
                                                        , DateTime dateTo
                                                        , ref Int32 quantityForMinCashIn
                                                        , TYPE_ACCOUNT_DATA accountData
                                                        , DataTable unpromotionedRecharges
                                                        , Boolean checkScheduledDates = true
                                                        )
    {
      // Out parameters must be assigned before any return, so they are zeroed first. An early
      // rejection therefore reports zero for all of them, unless a later step has already set
      // reward, remaining or remainingTimes.
      reward = 0;
      wonLock = 0;
      spentUsed = 0;
      remaining = 0;
      remainingTimes = 0;

      DateTime _scheduled_date_from;
      DateTime _scheduled_date_to;
      Currency _coinin_used;
      Currency _points_used;
      String _promo_name;

      // _num_days is reused as a found flag or step counter by several loops below, and each loop
      // resets it before use.
      int _num_days;

      // The _account_* remainders come from per-account limits minus that account's usage. The
      // _promo_* remainders come from the global_* limits minus global usage. Both sets are filled
      // by the limit loop and reused as reward caps in the final stage.
      Currency _account_remaining_daily;
      Currency _account_remaining_montly;
      Currency _account_remaining_weekly;
      Currency _account_remaining_limit;

      Currency _promo_remaining_daily;
      Currency _promo_remaining_monthly;
      Currency _promo_remaining_weekly;
      Currency _promo_remaining_limit;

      Int32 _account_remaining_daily_times;
      Int32 _account_remaining_montly_times;
      Int32 _account_remaining_weekly_times;
      Int32 _account_remaining_patron_times;

      Int32 _promo_remaining_daily_times;
      Int32 _promo_remaining_monthly_times;
      Int32 _promo_remaining_weekly_times;
      Int32 _promo_remaining_times;
      // This stays true when the caller supplied accountData; it is only recomputed when the
      // account has to be read here.
      Boolean _data_is_available;

      PerformanceLog.PerformanceMeter _pmeter;
      // _coinin_used and _points_used start at zero and are raised only by
      // CalculateAlreadyAssignedReward through ref. _promo_name stays null unless the multisite
      // lookup sets it.
      _coinin_used = 0;
      _points_used = 0;
      _promo_name = null;

      // The meter is created before the try so that the finally block can dispose it on every
      // return path, including exceptions.
      _pmeter = new PerformanceLog.PerformanceMeter("Promotion.CheckPromotionApplicable. promotionId:" + promotionId, true, true);

      try
      {
        // The inputs are logged before any check, so a rejected call still leaves its arguments in
        // the promotion log.
        LogPromotionMessage(string.Format("CheckPromotionApplicable: promoId {0} ", promotionId));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: AcccountId {0} ", accountId));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: checkAmounts {0} ", checkAmounts));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: _inputSpent {0} ", spent));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: _inputPlayed {0} ", played));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: _inputCoinin {0} ", coinin));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: _inputPoints {0} ", points));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: dateFrom {0} ", dateFrom));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: dateTo {0} ", dateTo));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: checkScheduledDates {0} ", checkScheduledDates));

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} CHECK ENABLED ", promotionId));
        // Check if promotion is enabled
        if (!promoData.enabled)
        {
          // A disabled promotion is rejected before any database access or schedule evaluation.
          return PROMOTION_STATUS.PROMOTION_DISABLED;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} CHECK MULTISITE ", promotionId));
        // Multisite-assigned promotions take their schedule window per account from
        // GetMultiSitePromotionDates instead of from promoData. A false result from that lookup is
        // reported as PROMOTION_NOT_FOUND_PREASSIGNED.
        if (promoData.type == PROMOTION_TYPE.PROMOTION_TYPE_ASSIGNED_BY_MULTISITE)
        {
          // The Scheduled dates are the dates of account 
          if (!GetMultiSitePromotionDates(sqlTransaction, promotionId, accountId, out _scheduled_date_from, out _scheduled_date_to, out _promo_name))
          {
            return PROMOTION_STATUS.PROMOTION_NOT_FOUND_PREASSIGNED;
          }
          // Only a non-null name replaces promoData.Name. Because promoData is passed by ref, the
          // caller also sees the new name.
          if (_promo_name != null)
          {
            // The Name is the real name not the generic 
            promoData.Name = _promo_name;
          }
        }
        else
        {
          // Every other promotion type uses its own configured start and finish as the scheduled
          // window.
          _scheduled_date_from = promoData.date_start;
          _scheduled_date_to = promoData.date_finish;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Inside its datetime range ", promotionId));
        // Check if query dates are between scheduled dates
        if (CheckDatePeriods(dateFrom, dateTo, _scheduled_date_from, _scheduled_date_to) == 0)
        {
          // A zero result from CheckDatePeriods is treated as the query range not meeting the
          // scheduled window.
          return PROMOTION_STATUS.PROMOTION_OUT_OF_DATE;
        }

        // This is reset here because the weekday loop below uses _num_days only as a found flag.
        _num_days = 0;

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} checkScheduledDates ", promotionId));

        //Check Scheduled Dates
        if (checkScheduledDates)
        {

          // Check if one of scheduled weekdays are between from & to dates
          Int32 _closing_time;
          // int.TryParse leaves _closing_time at 0 when the general parameter is missing or not
          // numeric, so GetWeekDay then receives zero.
          int.TryParse(Misc.ReadGeneralParams("BralaviaGUI", "ClosingTime"), out _closing_time);
          // The loop stops at the first scheduled weekday, so _num_days ends as 0 or 1. _d keeps
          // dateFrom's time of day, so from Monday 10:00 to Wednesday 09:00 only Monday and
          // Tuesday are tested, because Wednesday 10:00 is already past dateTo.
          for (DateTime _d = dateFrom; _d.CompareTo(dateTo) <= 0; _d = _d.AddDays(1))
          {
            if (ScheduleDay.WeekDayIsInSchedule(GetWeekDay(_d, _closing_time), promoData.schedule_weekdays))
            {
              _num_days++;
              break;
            }
          }
          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} numDays ", promotionId));
          if (_num_days == 0)
          {
            // None of the days visited falls on a weekday in schedule_weekdays.
            return PROMOTION_STATUS.PROMOTION_OUT_OF_WEEKDAY;
          }
          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} defined time slots ", promotionId));
          Boolean timeInRange;
          // Check defined time slots
          if (dateFrom == dateTo)
          {
            // For a single instant, its time of day is tested against slot 1 first. Slot 2 is
            // tried only when slot 1 fails and slot 2 is enabled.
            DateTime _d = dateFrom;
            timeInRange = ScheduleDay.IsTimeInRange(_d.TimeOfDay,
                                                        promoData.schedule1_time_from,
                                                        promoData.schedule1_time_to);
            if (!timeInRange && promoData.schedule2_enabled)
            {
              timeInRange = ScheduleDay.IsTimeInRange(_d.TimeOfDay,
                                                          promoData.schedule2_time_from,
                                                          promoData.schedule2_time_to);
            }
          }
          else
          {
            // For a range, the roles swap: each slot boundary, built from its seconds value, is
            // tested against the query's time-of-day window. Only times of day are compared, and
            // the dates are ignored. For example, a query from 09:00 to 11:00 passes 32400 and
            // 39600 as the window, and a slot-1 start of 36000 seconds is the value tested against
            // it.
            TimeSpan ts1_from = new TimeSpan(0, 0, promoData.schedule1_time_from);
            TimeSpan ts1_to = new TimeSpan(0, 0, promoData.schedule1_time_to);

            timeInRange = ScheduleDay.IsTimeInRange(ts1_from, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds)
                                  || ScheduleDay.IsTimeInRange(ts1_to, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds);
            // Slot 2 is consulted only when slot 1 gave no match and slot 2 is enabled, with the
            // same boundary-inside-window test.
            if (!timeInRange && promoData.schedule2_enabled)
            {
              TimeSpan ts2_from = new TimeSpan(0, 0, promoData.schedule2_time_from);
              TimeSpan ts2_to = new TimeSpan(0, 0, promoData.schedule2_time_to);
              timeInRange = ScheduleDay.IsTimeInRange(ts2_from, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds)
                                     || ScheduleDay.IsTimeInRange(ts2_to, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds);
            }
          }
          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} timeInRange ", promotionId));
          if (!timeInRange)
          {
            // Reached only when checkScheduledDates is true and neither enabled slot matched.
            return PROMOTION_STATUS.PROMOTION_OUT_OF_TIME;
          }
        }

        // The account is read only when the caller did not supply it, so a caller can avoid a
        // repeated read across many promotions.
        _data_is_available = true;
        if (accountData == null)
        {
          _data_is_available = Promotion.ReadAccountData(sqlTransaction, accountId, out accountData);
        }
        if (!_data_is_available)
        {
          Log.Error("CheckPromotionApplicable. Account not found: " + accountId + ".");

          // A failed read is logged as an error and stops the check, because every filter below
          // needs accountData.
          return PROMOTION_STATUS.PROMOTION_ACCT_NOT_FOUND;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Blocked1 ", promotionId));

        // Check if the account is blocked
        if (accountData.blocked)
        {
          // A blocked account is rejected before any promotion-type handling, even for preassigned
          // promotions.
          return PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Blocked2 ", promotionId));

        // Check if the Anonymous
        if (promoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.NR2
           && accountData.holder_level == 0)
        {
          // An NR2 credit-type promotion with an account at holder_level 0 reports
          // PROMOTION_ACCT_BLOCKED rather than a level-filter status.
          return PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED;
        }
        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Preassigned ", promotionId));
        // Check if the promotion is a preassigned one or if it's an 
        // enrollment or campaign promotion which has already been assigned/credited
        if (promoData.type == PROMOTION_TYPE.PROMOTION_TYPE_ASSIGNED_BY_CUSTOMER
            || promoData.type == PROMOTION_TYPE.PROMOTION_TYPE_CAMPAIGN
            || promoData.type == PROMOTION_TYPE.PROMOTION_TYPE_ASSIGNED_BY_MULTISITE
           )
        {
          // Customer-assigned, campaign and multisite promotions take their whole reward from
          // RetrieveReward and return at once. They skip nationality, minimums, filters, limits
          // and the reward calculation, so checkAmounts has no effect for them.
          if (!RetrieveReward(promoData.Id, accountId, promoData.type, out reward, sqlTransaction))
          {
            // A false result from RetrieveReward is reported as no preassignment, and reward keeps
            // whatever RetrieveReward assigned.
            return PROMOTION_STATUS.PROMOTION_NOT_FOUND_PREASSIGNED;
          }
          // Returned as OK with the retrieved reward, and remaining and remainingTimes stay at
          // zero.
          return PROMOTION_STATUS.PROMOTION_OK;
        }
        // For FIRST_OFF, checkAmounts is forced off so that the reward from RetrieveReward is not
        // overwritten by CalculateReward's out value in the final stage. The result of
        // RetrieveReward is not checked, and every later filter and limit still applies.
        if (promoData.type == PROMOTION_TYPE.PROMOTION_TYPE_FIRST_OFF)
        {
          checkAmounts = false;
          RetrieveReward(promoData.Id, accountId, promoData.type, out reward, sqlTransaction);
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Nationality ", promotionId));

        // Check if the nationality is allowed for the account
        if (promoData.nationality_list.ListType != ItemList.ItemListType.FREE
            && !CheckNationality(promoData.nationality_list, accountData.HolderNationality))
        {
          return PROMOTION_STATUS.PROMOTION_NATIONALITY_FILTER;
        }


        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} CalculateAlreadyAssignedReward ", promotionId));

        // The amounts already rewarded are returned in _coinin_used and _points_used. They are
        // subtracted from coin-in and points in the minimum checks and step counts below, so only
        // the part beyond them counts.
        CalculateAlreadyAssignedReward(coinin, points, ref _coinin_used, ref _points_used, promoData.daily_limit, promotionId, accountId, promoData);

        LogPromotionMessage(string.Format("CheckPromotionApplicable: _coinin_used {0} ", _coinin_used));
        LogPromotionMessage(string.Format("CheckPromotionApplicable: _points_used {0} ", _points_used));

        // Check minimum amounts
        if (promoData.min_spent > 0
            && promoData.min_spent > spent)
        {
          return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM_SPENT;
        }
        if (promoData.min_coinin > 0
            && promoData.min_coinin > coinin - _coinin_used)
        {
          // For example, coinin 500 with 300 already used leaves 200, so min_coinin 250 rejects
          // here.
          return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM_COININ;
        }
        if (promoData.min_points > 0
            && promoData.min_points > points - _points_used)
        {
          return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM_POINTS;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} rewards for spent ", promotionId));
        // Check minimum amounts for rewards
        if (promoData.spent > 0
            && promoData.spent > spent
            && promoData.min_spent_reward == 0
            && promoData.min_cash_in_reward == 0
            && promoData.cash_in_reward == 0
            && promoData.token_reward == 0
            && promoData.min_coinin == 0
            && promoData.coinin_reward == 0
            && promoData.min_points == 0
            && promoData.points_reward == 0)
        {
          // PROMOTION_BELOW_SPENT is returned only when the spent step is not reached and no other
          // reward or minimum is configured. If, say, points_reward is 5, the promotion continues
          // so that the other source can still pay.
          return PROMOTION_STATUS.PROMOTION_BELOW_SPENT;
        }
        if (promoData.coinin > 0
            && promoData.coinin > coinin - _coinin_used
            && promoData.min_coinin_reward == 0
            && promoData.min_spent == 0
            && promoData.spent_reward == 0
            && promoData.min_cash_in_reward == 0
            && promoData.cash_in_reward == 0
            && promoData.token_reward == 0
            && promoData.min_points == 0
            && promoData.points_reward == 0)
        {
          // This is the same rule for coin-in, compared against net coin-in. It only applies when
          // coin-in is the sole configured source.
          return PROMOTION_STATUS.PROMOTION_BELOW_COININ;
        }
        if (promoData.points > 0
            && promoData.points > points - _points_used
            && promoData.min_points_reward == 0
            && promoData.min_spent == 0
            && promoData.spent_reward == 0
            && promoData.min_cash_in_reward == 0
            && promoData.cash_in_reward == 0
            && promoData.token_reward == 0
            && promoData.min_coinin == 0
            && promoData.coinin_reward == 0)
        {
          // This is the same rule for points, compared against points net of _points_used.
          return PROMOTION_STATUS.PROMOTION_BELOW_POINTS;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} level filter ", promotionId));
        // Check if promotion is applicable on customer's level
        if (!WELVOLIA.CommonA.Misc.IsLevelAllowed(accountData.holder_level, promoData.level_filter))
        {
          // The holder level must be allowed by level_filter through IsLevelAllowed.
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Reply with correct PROMOTION_LEVEL_FILTER when with TITO ticket and Anonymous
        if (TITO.Utils.IsTitoMode() && accountData.holder_level == 0 && !IsLevelSelected((Int32)ACCOUNT_HOLDER_LEVEL.ANONYMOUS, promoData.level_filter))
        {
          // In TITO mode, an account at holder_level 0 also needs ANONYMOUS explicitly selected in
          // level_filter, even though IsLevelAllowed has already passed.
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Check if the promotion is allowed on customer's gender
        if (promoData.gender_filter != (int)PROMOTION_GENDER_FILTER.ALL_GENDERS
            && !IsGenderAllowed(accountData.holder_gender, promoData.gender_filter))
        {
          // ALL_GENDERS skips the check; any other filter value must match holder_gender.
          return PROMOTION_STATUS.PROMOTION_GENDER_FILTER;
        }
        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} birth filter ", promotionId));

        // Check if birth filter is applicable
        if (promoData.birthday_filter != (int)PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NONE
            || promoData.age_filter != (int)PROMOTION_AGE_FILTER.PROMOTION_AGE_FILTER_ALL)
        {
          // This runs only when a birthday or age filter is set. It passes if any day from
          // dateFrom to dateTo complies, stepping at dateFrom's time of day and stopping at the
          // first match.
          _num_days = 0;
          for (DateTime _d = dateFrom; _d.CompareTo(dateTo) <= 0; _d = _d.AddDays(1))
          {
            if (IsDateBirthdayCompliant(_d, accountData.holder_birth_date, promoData.birthday_filter, promoData.age_filter, promoData.age_from, promoData.age_to))
            {
              _num_days++;
              break;
            }
          }

          if (_num_days == 0)
          {
            return PROMOTION_STATUS.PROMOTION_BIRTHDAY_FILTER;
          }
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} account creation date ", promotionId));

        // Check account creation period
        if (promoData.created_account_filter != (int)PROMOTION_CREATED_ACCOUNT_FILTER.CREATED_ACCOUNT_FILTER_NONE)
        {
          // The account-creation filter uses the same first-compliant-day scan, passing the
          // creation date, working-day setting and anniversary year range.
          _num_days = 0;
          for (DateTime _d = dateFrom; _d.CompareTo(dateTo) <= 0; _d = _d.AddDays(1))
          {
            if (IsCreatedAccountCompliant(_d,
                                     accountData.created,
                                     promoData.created_account_filter,
                                     promoData.working_days_included,
                                     promoData.anniversary_year_from,
                                     promoData.anniversary_year_to))
            {
              _num_days++;
              break;
            }
          }
          if (_num_days == 0)
          {
            return PROMOTION_STATUS.PROMOTION_CREATED_ACCOUNT;
          }
        }
        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} flags", promotionId));
        // Check flags required and flags requirement (all or any)
        if (!CheckAccountFlagsPromoFilter(accountId, promoData.flags_required, accountFlags, promoData.FlagRequire, sqlTransaction))
        {
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Check frequency filter
        if (!IsFrequencyAllowed(accountData.id, promoData.frequency_filter, sqlTransaction))
        {
          return PROMOTION_STATUS.PROMOTION_FREQUENCY_FILTER;
        }

        // All remainders start at zero. If dateFrom is later than dateTo, the loop body never
        // runs, so they stay zero and remaining and remainingTimes keep their initial zero.
        _num_days = 0;

        _account_remaining_daily = 0;
        _account_remaining_montly = 0;
        _account_remaining_weekly = 0;
        _account_remaining_limit = 0;

        _promo_remaining_daily = 0;
        _promo_remaining_monthly = 0;
        _promo_remaining_weekly = 0;
        _promo_remaining_limit = 0;


        _account_remaining_daily_times = 0;
        _account_remaining_weekly_times = 0;
        _account_remaining_montly_times = 0;
        _account_remaining_patron_times = 0;

        _promo_remaining_daily_times = 0;
        _promo_remaining_weekly_times = 0;
        _promo_remaining_monthly_times = 0;
        _promo_remaining_times = 0;

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} limits", promotionId));

        // Credit limit filters
        for (DateTime _d = dateFrom; _d.CompareTo(dateTo) <= 0; _d = _d.AddDays(1))
        {
          TYPE_PROMO_CREDIT_USED _promo_credit_used;

          if (!GetUsedCreditPromotion(promotionId, accountId, accountData.is_virtual, out _promo_credit_used, sqlTransaction))
          {
            // A failed usage read aborts with a generic error, because no limit can then be
            // evaluated.
            return PROMOTION_STATUS.PROMOTION_GENERIC_ERROR;
          }

          // Each remainder is clamped at zero: a global daily limit of 1000 with 1200 used gives
          // 0, not -200. A limit of 0 also yields 0, but the >0 guards below skip unconfigured
          // limits.
          _promo_remaining_daily = Math.Max(0, (decimal)promoData.global_daily_limit - _promo_credit_used.global_daily_credit_used);
          _promo_remaining_weekly = Math.Max(0, (decimal)promoData.global_weekly_limit - _promo_credit_used.global_weekly_credit_used);
          _promo_remaining_monthly = Math.Max(0, (decimal)promoData.global_monthly_limit - _promo_credit_used.global_monthly_credit_used);
          _promo_remaining_limit = Math.Max(0, (decimal)promoData.global_limit - _promo_credit_used.global_credit_used);

          _promo_remaining_daily_times = Math.Max(0, promoData.global_daily_times_limit - _promo_credit_used.global_daily_times_used);
          _promo_remaining_weekly_times = Math.Max(0, promoData.global_weekly_times_limit - _promo_credit_used.global_weekly_times_used);
          _promo_remaining_monthly_times = Math.Max(0, promoData.global_monthly_times_limit - _promo_credit_used.global_monthly_times_used);
          _promo_remaining_times = Math.Max(0, promoData.global_times_limit - _promo_credit_used.global_times_used);

          // remaining and remainingTimes are reset to their maximum values each pass, meaning no
          // limit applies. Each configured limit then lowers them with Math.Min.
          remaining = new Currency(Decimal.MaxValue); // Indicates no limit
          remainingTimes = int.MaxValue;  // Indicates no limit

          // Virtual accounts get maximum account remainders and skip every account-level check, so
          // only the global limits below constrain them. These huge values also never lower a cap
          // in the final stage.
          if (accountData.is_virtual)
          {
            _account_remaining_daily = new Currency(Int64.MaxValue);
            _account_remaining_weekly = new Currency(Int64.MaxValue);
            _account_remaining_montly = new Currency(Int64.MaxValue);
            _account_remaining_limit = new Currency(Int64.MaxValue);

            _account_remaining_daily_times = Int32.MaxValue;
            _account_remaining_weekly_times = Int32.MaxValue;
            _account_remaining_montly_times = Int32.MaxValue;
            _account_remaining_patron_times = Int32.MaxValue;
          }
          else
          {
            // Non-virtual accounts subtract the account's own usage from the per-account money
            // limits and count limits.
            _account_remaining_daily = Math.Max(0, (decimal)promoData.daily_limit - _promo_credit_used.account_daily_credit_used);
            _account_remaining_montly = Math.Max(0, (decimal)promoData.monthly_limit - _promo_credit_used.account_monthly_credit_used);
            _account_remaining_weekly = Math.Max(0, (decimal)promoData.weekly_limit - _promo_credit_used.account_weekly_credit_used);
            _account_remaining_limit = Math.Max(0, (decimal)promoData.patron_limit - _promo_credit_used.account_credit_used);

            _account_remaining_daily_times = Math.Max(0, promoData.daily_times_limit - _promo_credit_used.account_daily_times_used);
            _account_remaining_weekly_times = Math.Max(0, promoData.weekly_times_limit - _promo_credit_used.account_weekly_times_used);
            _account_remaining_montly_times = Math.Max(0, promoData.monthly_times_limit - _promo_credit_used.account_monthly_times_used);
            _account_remaining_patron_times = Math.Max(0, promoData.patron_times_limit - _promo_credit_used.account_times_used);

            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingDailyLimit {1} ", promotionId, _account_remaining_daily));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingMonthlyLimit {1} ", promotionId, _account_remaining_montly));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingWeeklyLimit {1} ", promotionId, _account_remaining_weekly));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingPatronLimit {1} ", promotionId, _account_remaining_limit));

            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingDailyTimesLimit {1} ", promotionId, _account_remaining_daily_times));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingWeeklyTimesLimit {1} ", promotionId, _account_remaining_weekly_times));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingMonthlyTimesLimit {1} ", promotionId, _account_remaining_montly_times));
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} remainingPatronTimesLimit {1} ", promotionId, _account_remaining_patron_times));

            // Each configured account money limit either stops the loop when nothing remains or
            // narrows remaining. For example, a daily limit of 50 with 30 used gives 20, and a
            // monthly limit of 100 with 90 used then lowers remaining to 10. The clamp above means
            // <= 0 only ever matches zero.
            if (promoData.daily_limit > 0)
            {
              if (_account_remaining_daily <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion DAILY limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remaining = Math.Min(remaining, _account_remaining_daily);
            }

            if (promoData.monthly_limit > 0)
            {
              if (_account_remaining_montly <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion MONTHLY limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remaining = Math.Min(remaining, _account_remaining_montly);
            }

            if (promoData.weekly_limit > 0)
            {
              if (_account_remaining_weekly <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion WEEKLY limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remaining = Math.Min(remaining, _account_remaining_weekly);
            }

            if (promoData.patron_limit > 0)
            {
              if (_account_remaining_limit <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion PATRON limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remaining = Math.Min(remaining, _account_remaining_limit);
            }

            // Times

            if (promoData.daily_times_limit > 0)
            {
              // Count limits use the same pattern on remainingTimes. A daily_times_limit of 3 with
              // 3 used leaves 0 and exhausts the promotion, while money limits never touch
              // remainingTimes.
              if (_account_remaining_daily_times <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion DAILY times limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remainingTimes = Math.Min(remainingTimes, _account_remaining_daily_times);
            }

            if (promoData.weekly_times_limit > 0)
            {
              if (_account_remaining_weekly_times <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion WEEKLY times limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remainingTimes = Math.Min(remainingTimes, _account_remaining_weekly_times);
            }

            if (promoData.monthly_times_limit > 0)
            {
              if (_account_remaining_montly_times <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion MONTHLY times limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remainingTimes = Math.Min(remainingTimes, _account_remaining_montly_times);
            }

            if (promoData.patron_times_limit > 0)
            {
              if (_account_remaining_patron_times <= 0)
              {
                LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion PATRON times limit overflow for the specified account", promotionId));
                _num_days++;
                break;
              }
              remainingTimes = Math.Min(remainingTimes, _account_remaining_patron_times);
            }

          }

          // Global limits are checked after the account limits and apply to every account, virtual
          // ones included.
          if (promoData.global_daily_limit > 0)
          {
            if (_promo_remaining_daily <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion GLOBAL DAILY limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remaining = Math.Min(remaining, _promo_remaining_daily);
          }

          if (promoData.global_weekly_limit > 0)
          {
            if (_promo_remaining_weekly <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion GLOBAL WEEKLY limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remaining = Math.Min(remaining, _promo_remaining_weekly);
          }

          if (promoData.global_monthly_limit > 0)
          {
            if (_promo_remaining_monthly <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion GLOBAL MONTHLY limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remaining = Math.Min(remaining, _promo_remaining_monthly);
          }

          if (promoData.global_limit > 0)
          {
            if (_promo_remaining_limit <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion GLOBAL limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remaining = Math.Min(remaining, _promo_remaining_limit);
          }

          // Times

          if (promoData.global_daily_times_limit > 0)
          {
            // Global count limits narrow remainingTimes in the same way, and each can end the loop
            // with an exhausted status.
            if (_promo_remaining_daily_times <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}  Promotion GLOBAL DAILY times limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remainingTimes = Math.Min(remainingTimes, _promo_remaining_daily_times);
          }

          if (promoData.global_weekly_times_limit > 0)
          {
            if (_promo_remaining_weekly_times <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion GLOBAL WEEKLY times limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remainingTimes = Math.Min(remainingTimes, _promo_remaining_weekly_times);
          }

          if (promoData.global_monthly_times_limit > 0)
          {
            if (_promo_remaining_monthly_times <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion GLOBAL MONTHLY times limit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remainingTimes = Math.Min(remainingTimes, _promo_remaining_monthly_times);
          }

          if (promoData.global_times_limit > 0)
          {
            if (_promo_remaining_times <= 0)
            {
              LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Promotion GLOBAL timeslimit overflow for the specified account", promotionId));
              _num_days++;
              break;
            }
            remainingTimes = Math.Min(remainingTimes, _promo_remaining_times);
          }

        }

        if (_num_days > 0)
        {
          // Any exhausted limit, whether account or global, money or count, ends up here, with
          // remaining showing whatever the loop had narrowed it to.
          return PROMOTION_STATUS.PROMOTION_LIMIT_EXHAUSTED;
        }

        LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} Final stage", promotionId));
        // Get reward amount
        if (checkAmounts)
        {
          // cashIn, minCashIn and numTokens are copied, so the caller's values are written back
          // only when CalculateReward fails. On success, any changes CalculateReward made to the
          // copies are discarded.
          Int32 _promo_num_tokens;
          Currency tempCashIn;
          Currency tempMinCashIn;

          tempCashIn = cashIn;
          tempMinCashIn = minCashIn;
          _promo_num_tokens = numTokens;

          // CalculateReward assigns reward and wonLock through out parameters, replacing anything
          // set earlier. The spent, played, coin-in and points rewards below are added on top of
          // its result.
          if (!Promotion.CalculateReward(ref tempCashIn, ref tempMinCashIn, ref _promo_num_tokens, ref promoData, out reward, out wonLock, quantityForMinCashIn, unpromotionedRecharges))
          {
            cashIn = tempCashIn;
            minCashIn = tempMinCashIn;
            numTokens = _promo_num_tokens;

            // On failure, the adjusted copies are returned to the caller together with
            // PROMOTION_BELOW_MINIMUM.
            return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM;
          }

          // The cap for this section is the smallest remainder among the configured daily,
          // monthly, weekly and global money limits. patron_limit is not part of it and is
          // enforced only by the final clamp.
          if (spent >= promoData.min_spent)
          {
            Currency _max_reward;

            _max_reward = new Currency(Decimal.MaxValue);

            if (promoData.daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_daily);
            }
            if (promoData.monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_montly);
            }
            if (promoData.weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_weekly);
            }

            if (promoData.global_daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_daily);
            }
            if (promoData.global_monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_monthly);
            }
            if (promoData.global_weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_weekly);
            }
            if (promoData.global_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_limit);
            }

            String mxRew = string.Empty;
            // Decimal.MaxValue is a sentinel here, and the cap is logged only when some limit
            // actually lowered it.
            if (_max_reward != new Currency(Decimal.MaxValue))
            {
              mxRew = string.Format(" maxReward1 {0}", _max_reward);
            }
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}{1}", promotionId, mxRew));
            // min_spent_reward is added once per call, and spentUsed starts at min_spent. When
            // spent is below min_spent, spentUsed stays at zero.
            reward += promoData.min_spent_reward;

            spentUsed = promoData.min_spent;

            if (promoData.spent > 0)
            {
              // The quotient of spent by the step converted to Int32 gives the number of steps.
              // The cap is tested before each addition, so the last step can overshoot it. For
              // example, with a cap of 25, three steps of 10 take reward from 0 to 30, and the
              // clamp at the end then lowers it.
              _num_days = (Int32)(spent / promoData.spent);

              Currency _spent_aux = 0;

              for (Int32 _idx = 0; _idx < _num_days; _idx++)
              {
                if (reward >= _max_reward)
                {
                  reward = _max_reward;
                  break;
                }

                reward += promoData.spent_reward;
                _spent_aux += promoData.spent;
              }

              // spentUsed becomes the larger of min_spent and the spent actually stepped through.
              // For example, min_spent 50 with two full steps of 100 gives 200, and steps skipped
              // by the cap are not counted.
              spentUsed = Math.Max(spentUsed, _spent_aux);
            }
          }

          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} reward {1} ", promotionId, reward));
          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} spentUsed {1} ", promotionId, spentUsed));

          // The played section mirrors the spent section with its own minimum, one-time minimum
          // reward and step reward. It does not change spentUsed.
          if (played >= promoData.min_played)
          {
            Currency _max_reward;

            _max_reward = new Currency(Decimal.MaxValue);

            if (promoData.daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_daily);
            }
            if (promoData.monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_montly);
            }
            if (promoData.weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_weekly);
            }

            if (promoData.global_daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_daily);
            }
            if (promoData.global_monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_monthly);
            }
            if (promoData.global_weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_weekly);
            }
            if (promoData.global_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_limit);
            }

            String mxRew = string.Empty;
            if (_max_reward != new Currency(Decimal.MaxValue))
            {
              mxRew = string.Format(" maxReward2 {0}", _max_reward);
            }
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}{1}", promotionId, mxRew));
            reward += promoData.min_played_reward;

            if (promoData.played > 0)
            {
              // A zero played step skips this loop, so only min_played_reward can apply in that
              // case.
              _num_days = (Int32)(played / promoData.played);

              Currency _played_aux = 0;

              for (Int32 _idx = 0; _idx < _num_days; _idx++)
              {
                if (reward >= _max_reward)
                {
                  reward = _max_reward;
                  break;
                }

                reward += promoData.played_reward;
                _played_aux += promoData.played;
              }
            }
          }

          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} reward {1} ", promotionId, reward));

          // The gate compares gross coin-in with min_coinin, but the steps count only coin-in
          // beyond _coinin_used.
          if (coinin >= promoData.min_coinin)
          {
            Currency _max_reward;

            _max_reward = new Currency(Decimal.MaxValue);

            if (promoData.daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_daily);
            }
            if (promoData.monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_montly);
            }
            if (promoData.weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_weekly);
            }

            if (promoData.global_daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_daily);
            }
            if (promoData.global_monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_monthly);
            }
            if (promoData.global_weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_weekly);
            }
            if (promoData.global_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_limit);
            }

            String mxRew = string.Empty;
            if (_max_reward != new Currency(Decimal.MaxValue))
            {
              mxRew = string.Format(" maxReward3 {0}", _max_reward);
            }
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}{1}", promotionId, mxRew));

            // The minimum coin-in reward is paid only when no coin-in has been used before, so it
            // is granted once across calls.
            if (_coinin_used == 0)
            {
              reward += promoData.min_coinin_reward;
            }

            if (promoData.coinin > 0)
            {
              // For example, coinin 500 with 300 used and a step of 100 allows two steps of
              // coinin_reward, subject to the cap.
              _num_days = (Int32)((coinin - _coinin_used) / promoData.coinin);

              for (Int32 _idx = 0; _idx < _num_days; _idx++)
              {
                if (reward >= _max_reward)
                {
                  reward = _max_reward;
                  break;
                }

                reward += promoData.coinin_reward;
              }
            }
          }

          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} reward {1} ", promotionId, reward));

          // Points follow the coin-in pattern: a gross-points gate, a one-time minimum reward
          // while _points_used is zero, and steps over the points beyond _points_used.
          if (points >= promoData.min_points)
          {
            Currency _max_reward;

            _max_reward = new Currency(Decimal.MaxValue);

            if (promoData.daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_daily);
            }
            if (promoData.monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_montly);
            }
            if (promoData.weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _account_remaining_weekly);
            }

            if (promoData.global_daily_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_daily);
            }
            if (promoData.global_monthly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_monthly);
            }
            if (promoData.global_weekly_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_weekly);
            }
            if (promoData.global_limit > 0)
            {
              _max_reward = Math.Min(_max_reward, _promo_remaining_limit);
            }

            String mxRew = string.Empty;
            if (_max_reward != new Currency(Decimal.MaxValue))
            {
              mxRew = string.Format(" maxReward4 {0}", _max_reward);
            }
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0}{1}", promotionId, mxRew));

            if (_points_used == 0)
            {
              reward += promoData.min_points_reward;
            }

            if (promoData.points > 0)
            {
              _num_days = (Int32)((points - _points_used) / promoData.points);

              for (Int32 _idx = 0; _idx < _num_days; _idx++)
              {
                if (reward >= _max_reward)
                {
                  reward = _max_reward;
                  break;
                }

                reward += promoData.points_reward;
              }
            }
          }

          LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} reward {1} ", promotionId, reward));
          // These logs only mark which limits the accumulated reward exceeds, using the numbers
          // error1 to error8 to tell the limits apart. The combined test below decides whether the
          // reward is clamped.
          if (promoData.daily_limit > 0
              && reward > _account_remaining_daily)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error1 ", promotionId));
          }
          if (promoData.monthly_limit > 0
              && reward > _account_remaining_montly)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error2 ", promotionId));
          }
          if (promoData.weekly_limit > 0
              && reward > _account_remaining_weekly)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error3 ", promotionId));
          }
          if (promoData.global_daily_limit > 0
              && reward > _promo_remaining_daily)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error4 ", promotionId));
          }
          if (promoData.global_monthly_limit > 0
              && reward > _promo_remaining_monthly)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error5 ", promotionId));
          }
          if (promoData.global_weekly_limit > 0
              && reward > _promo_remaining_weekly)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error6 ", promotionId));
          }
          if (promoData.global_limit > 0
              && reward > _promo_remaining_limit)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error7 ", promotionId));
          }
          if (promoData.patron_limit > 0
              && reward > _account_remaining_limit)
          {
            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} error8 ", promotionId));
          }

          // && binds tighter than ||, so each pair is one configured limit being exceeded. Unlike
          // the per-section caps, this test also includes patron_limit.
          if (promoData.daily_limit > 0
              && reward > _account_remaining_daily
              || promoData.monthly_limit > 0
              && reward > _account_remaining_montly
              || promoData.weekly_limit > 0
              && reward > _account_remaining_weekly
              || promoData.global_daily_limit > 0
              && reward > _promo_remaining_daily
              || promoData.global_monthly_limit > 0
              && reward > _promo_remaining_monthly
              || promoData.global_weekly_limit > 0
              && reward > _promo_remaining_weekly
              || promoData.global_limit > 0
              && reward > _promo_remaining_limit
              || promoData.patron_limit > 0
              && reward > _account_remaining_limit)
          {

            // The reward is clamped to the smallest configured remainder. For example, a reward of
            // 30 with a daily remainder of 25 and a global remainder of 40 becomes 25.
            Currency _new_reward;

            _new_reward = new Currency(Decimal.MaxValue);

            if (promoData.daily_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _account_remaining_daily);
            }
            if (promoData.monthly_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _account_remaining_montly);
            }
            if (promoData.weekly_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _account_remaining_weekly);
            }
            if (promoData.patron_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _account_remaining_limit);
            }
            if (promoData.global_daily_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _promo_remaining_daily);
            }
            if (promoData.global_monthly_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _promo_remaining_monthly);
            }
            if (promoData.global_weekly_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _promo_remaining_weekly);
            }
            if (promoData.global_limit > 0)
            {
              _new_reward = Math.Min(_new_reward, _promo_remaining_limit);
            }
            reward = _new_reward;

            LogPromotionMessage(string.Format("[CheckPromotionApplicable] CheckPromotionApplicable: promoId {0} reward(minLimit) {1} ", promotionId, reward));

            // The count of minimum cash-in units is recomputed from the clamped reward, rounding
            // up. For example, a reward of 25 with min_cash_in_reward 10 gives 3.
            if (promoData.min_cash_in_reward > 0)
            {
              quantityForMinCashIn = (int)Math.Ceiling(reward / promoData.min_cash_in_reward);
            }

            // The clamped reward is already stored in the out parameter, so the caller receives
            // both the reduced amount and this status.
            return PROMOTION_STATUS.PROMOTION_REDUCED_REWARD;
          }
        }


        // OK is reached when amounts were not checked, including FIRST_OFF, or when the
        // accumulated reward fits every configured limit.
        return PROMOTION_STATUS.PROMOTION_OK;

      }
      catch (Exception ex)
      {
        // Any exception from a query, a helper or arithmetic is logged and reported as a generic
        // error. Out parameters keep whatever values were set before the throw.
        Log.Exception(ex);

        return PROMOTION_STATUS.PROMOTION_GENERIC_ERROR;
      }
      finally
      {
        // Disposing in finally ends the measurement on every path, whether it is an early return,
        // the normal return or an exception.
        if (_pmeter != null)
        {
          _pmeter.Dispose();
        }
      }
    }
  }
}
