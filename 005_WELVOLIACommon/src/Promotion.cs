/*
 * Decides which promotions an account may receive and how much each would pay, reading promotion,
 * account, grant and play-session rows through the caller's SqlTransaction.
 * GetApplicablePromotionList or GetCandidatePromotions build the candidate lists. Each row is then
 * read with ReadPromotionData and judged by CheckPromotionApplicable, which runs date, schedule,
 * account, filter, flag, frequency and limit checks before CalculateReward and the spent/played
 * loops size the reward. Spent and played figures come from AccountRemainingDataPerTerminal and
 * are narrowed per promotion by CaculateDataByTerminal. After a grant, UpdateSpentUsedInPromotion
 * charges the used spent back to play sessions. General parameters such as ClosingTime,
 * PromotionOrder and HoursBeforeTodayOpening steer the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.Interfaces;
using System.Security.Cryptography;
using WELVOLIA.Common.Redeem;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds static helpers plus nested data types. The only instance member is
  /// AddPlayPointPromotion, so every other call goes through the type name.
  /// </summary>
  public class Promotion
  {
    /// <summary>
    /// Ordinals of the three columns CreatePromotionTable adds, in the same order: PM_PROMOTION_ID,
    /// PM_ENABLED_SITES and PM_STATUS.
    /// </summary>
    public const Int32 SQL_COLUMN_PM_PROMOTION_ID = 0;
    public const Int32 SQL_COLUMN_PM_ENABLED_SITES = 1;
    public const Int32 SQL_COLUMN_PM_STATUS = 2;

    /// <summary>
    /// Ordinal of PROVIDER_ID in the table that AccountRemainingDataPerProvider fills.
    /// </summary>
    public const Int16 COLUMN_PROVIDER_ID = 0;

    /// <summary>
    /// Ordinals of the five columns of the SPENT_PER_SESSION table built by
    /// AccountRemainingDataPerSessionByTerminal. UpdateSpentUsedInPromotion reads index 0 and 1 and
    /// writes index 4 by position, so that column order has to stay as declared there.
    /// </summary>
    public const Int16 COLUMN_TERMINAL_ID = 0;
    public const Int16 COLUMN_SPENT_REMAINING = 1;
    public const Int16 COLUMN_PLAYED_AMOUNT = 2;
    public const Int16 COLUMN_PLAY_SESSION_ID = 3;
    public const Int16 COLUMN_DELTA_SPENT_USED = 4;

    /// <summary>
    /// Bounds and defaults for the BonusSpin general parameters read near the end of the class.
    /// BONUSSPIN_MAX_DAY_EVALUATE caps NumDaysForNetWinEvaluate and BONUSSPIN_RECHARGE_PERCENT is
    /// the NetCashPercentage default. The last two are the defaults for MinNetCashAmount (and its
    /// manual variant) and for NumManualRecalculateNetCash.
    /// </summary>
    public const Int32 BONUSSPIN_MIN_DAY_EVALUATE = 1;
    public const Int32 BONUSSPIN_MAX_DAY_EVALUATE = 30;
    public const Int32 BONUSSPIN_RECHARGE_PERCENT = 25;
    public const Int32 BONUSSPIN_MIN_NETCASH_AMOUNT = 0;
    public const Int32 BONUSSPIN_NUM_NETCASH_RECALCULATE = 1;

    /// <summary>
    /// Default for ManualPromotions.PromotionNonRedeemLimit when the parameter is not set.
    /// </summary>
    public const Int32 DEFAULT_NON_REDEEM_LIMIT = 0;

    /// <summary>
    /// Formats that GetCreditTypesWhere uses to join an IN list. The first value is written bare
    /// and each later one is prefixed by a comma, so 3 then 4 give "3, 4".
    /// </summary>
    public const String FIRST_CREDIT_TYPE_FORMAT = "{0}";
    public const String NEXT_CREDIT_TYPE_FORMAT = ", {0}";

    /// <summary>
    /// Result codes of CheckPromotionApplicable and the list builders. Negative values are
    /// rejections or errors; zero and above are successes. Callers treat PROMOTION_OK and
    /// PROMOTION_REDUCED_REWARD as grantable. CheckPromotionBlockByPromoId writes the member name
    /// into the blocked-promotions table, so renaming a member changes that output.
    /// </summary>
    public enum PROMOTION_STATUS
    {
      // Error values

      PROMOTION_GENERIC_ERROR = -1,
      PROMOTION_BELOW_MINIMUM = -2,

      PROMOTION_NOT_FOUND = -10,
      PROMOTION_DISABLED = -11,
      PROMOTION_OUT_OF_DATE = -12,
      PROMOTION_OUT_OF_WEEKDAY = -13,
      PROMOTION_OUT_OF_TIME = -14,

      PROMOTION_ACCT_NOT_FOUND = -20,
      PROMOTION_ACCT_ANONYMOUS = -21,
      PROMOTION_ACCT_BLOCKED = -22,
      PROMOTION_ACCT_NO_REDEEMABLE = -23,
      PROMOTION_ACCT_HAS_PRIZE = -24,

      PROMOTION_GENDER_FILTER = -30,
      PROMOTION_BIRTHDAY_FILTER = -31,
      PROMOTION_LEVEL_FILTER = -32,
      PROMOTION_LIMIT_EXHAUSTED = -33,
      PROMOTION_FREQUENCY_FILTER = -34,

      PROMOTION_BELOW_MINIMUM_SPENT = -35,
      PROMOTION_BELOW_SPENT = -36,
      PROMOTION_NOT_FOUND_PREASSIGNED = -37,
      PROMOTION_CREATED_ACCOUNT = -38,

      // Success values

      PROMOTION_OK = 0,
      PROMOTION_OK_MODIFIED_AMOUNTS = 1,
      PROMOTION_REDUCED_REWARD = 2,
    }

    /// <summary>
    /// Values stored in PM_TYPE. Some SQL in this class compares PM_TYPE with literals instead of
    /// these names: 0 and 9 in GetPromotionKindWhere, and 110 in GetAccountAvailablePromos, which
    /// here are MANUAL, PREASSIGNED and MULTISITE_PROMOTION. Renumbering members would therefore
    /// break those queries. ReadPromotionData returns false for a stored type its switch does not
    /// list, which among these members is only UNKNOWN.
    /// </summary>
    public enum PROMOTION_TYPE
    {
      UNKNOWN = -1,
      MANUAL = 0,
      PER_POINTS_NOT_REDEEMABLE = 1,
      AUTOMATIC_PER_RECHARGE_COVER_COUPON = 2,
      AUTOMATIC_PER_PRIZE = 3,
      PERIODIC_PER_LEVEL = 4,
      PERIODIC_PER_LEVEL_AND_MIN_PLAYED = 5,
      PERIODIC_PER_BIRTHDAY = 6,
      AUTOMATIC_PER_RECHARGE_PRIZE_COUPON = 7,
      PER_POINTS_REDEEMABLE = 8,
      PREASSIGNED = 9,
      EXTERNAL_NON_REDEEM = 10,
      AUTOMATIC_PER_RECHARGE_WITH_CURRENCY_EXCHANGE = 11,
      EXTERNAL_REDEEM = 12,
      AUTOMATIC_CASH_DESK_DRAW_LOSER_NR = 13,
      AUTOMATIC_CASH_DESK_DRAW_LOSER_RE = 14,
      AUTOMATIC_CASH_DESK_DRAW_WINNER_NR = 15,
      AUTOMATIC_CASH_DESK_DRAW_WINNER_RE = 16,
      AUTOMATIC_CASH_DESK_DRAW_PLAYER_SAID_NO = 17,
      AUTOMATIC_CASH_DESK_DRAW_SERVER_DOWN = 18,
      AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND = 19,
      AUTOMATIC_CASH_DESK_DRAW_LOSER_NR2_IN_KIND = 20,
      AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN = 21,
      AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND = 22,
      AUTOMATIC_BUCKET_NR_CREDIT = 23,
      AUTOMATIC_BUCKET_RE_CREDIT = 24,
      AUTOMATIC_PRIZE_PAYOUT = 25,
      AUTOMATIC_PRIZE_PAYOUT_AND_RECHARGE = 26,
      AUTOMATIC_PRIZE_PCT_RECHARGE = 27,
      BONUS_SPIN_REWARD = 28,
      BONUS_SPIN_PLAY = 29,
      BONUS_SPIN_CASHBACK = 30,
      UPLOAD_NON_REDEEM = 31,
      EXTERNAL_NON_REDEEM_RESTRICTED_01 = 101,
      EXTERNAL_NON_REDEEM_RESTRICTED_02 = 102,
      EXTERNAL_NON_REDEEM_RESTRICTED_03 = 103,
      EXTERNAL_NON_REDEEM_RESTRICTED_04 = 104,
      EXTERNAL_NON_REDEEM_RESTRICTED_05 = 105,
      EXTERNAL_NON_REDEEM_RESTRICTED_06 = 106,
      EXTERNAL_NON_REDEEM_RESTRICTED_07 = 107,
      EXTERNAL_NON_REDEEM_RESTRICTED_08 = 108,
      EXTERNAL_NON_REDEEM_RESTRICTED_09 = 109,
      MULTISITE_PROMOTION = 110,
      MULTISITE_PREASIGNED_PROMOTION = 111,
    }

    /// <summary>
    /// Names for the five limits whose leftovers CheckPromotionApplicable computes. The limit
    /// amounts themselves live in TYPE_PROMOTION_DATA, where a limit of zero means the limit is not
    /// applied.
    /// </summary>
    public enum PROMOTION_LIMIT_TYPE
    {
      PROMOTION_DAILY_LIMIT = 0,
      PROMOTION_MONTHLY_LIMIT = 1,
      PROMOTION_GLOBAL_DAILY_LIMIT = 2,
      PROMOTION_GLOBAL_MONTHLY_LIMIT = 3,
      PROMOTION_GLOBAL_LIMIT = 4,
    }

    /// <summary>
    /// Read from PM_EXPIRATION_TYPE. GetExpirationDate handles DAYS, counted from the gaming-day
    /// closing hour, and HOURS, counted from now. It returns false for NOT_SET and for any other
    /// value.
    /// </summary>
    public enum EXPIRATION_TYPE
    {
      EXPIRATION_TYPE_NOT_SET = 0,
      EXPIRATION_TYPE_DAYS = 1,
      EXPIRATION_TYPE_HOURS = 2,
    }

    /// <summary>
    /// Stored in PM_GENDER_FILTER. NOT_SET skips the gender check. MEN and WOMEN only match
    /// accounts whose holder gender is set to the matching value.
    /// </summary>
    public enum PROMOTION_GENDER_FILTER
    {
      PROMOTION_GENDER_FILTER_NOT_SET = 0,
      PROMOTION_GENDER_FILTER_MEN = 1,
      PROMOTION_GENDER_FILTER_WOMEN = 2,
    }

    /// <summary>
    /// One enum serves two roles. DAY_ONLY and WHOLE_MONTH choose the birthday match in
    /// birthday_filter, while AGE_INCLUDED and AGE_EXCLUDED choose the age test in age_filter. The
    /// stored PM_BIRTHDAY_FILTER may pack both choices plus an age range into one Int32, as
    /// EncodeBirthdayFilter builds it.
    /// </summary>
    public enum PROMOTION_BIRTHDAY_FILTER
    {
      PROMOTION_BIRTHDAY_FILTER_NOT_SET = 0,
      PROMOTION_BIRTHDAY_FILTER_DAY_ONLY = 1,
      PROMOTION_BIRTHDAY_FILTER_WHOLE_MONTH = 2,
      PROMOTION_BIRTHDAY_FILTER_AGE_INCLUDED = 3,
      PROMOTION_BIRTHDAY_FILTER_AGE_EXCLUDED = 4,
    }

    /// <summary>
    /// Filter on the account creation date. The two working-day values test whether the day falls
    /// in a window starting at the creation day. The two anniversary values test the same day, or
    /// the same month, in another year. The stored value may pack extra bytes, as
    /// EncodeCreatedAccountFilter builds it.
    /// </summary>
    public enum PROMOTION_CREATED_ACCOUNT_FILTER
    {
      PROMOTION_CREATED_ACCOUNT_FILTER_NOT_SET = 0,
      PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAY_ONLY = 1,
      PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAYS_INCLUDED = 2,
      PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_WHOLE_MONTH = 3,
      PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_DAY_ONLY = 4
    }

    /// <summary>
    /// Read from PM_PERMISSION. Both best-promotion searches skip any promotion whose value is not
    /// NOT_SET, and GetCandidatePromotions selects only PM_PERMISSION = 0.
    /// </summary>
    public enum PROMOTION_SPECIAL_PERMISSION
    {
      PROMOTION_SPECIAL_PERMISSION_NOT_SET = 0,
      PROMOTION_SPECIAL_PERMISSION_A = 1,
      PROMOTION_SPECIAL_PERMISSION_B = 2,
    }

    /// <summary>
    /// ReadAccountData forces ANONYMOUS when AC_USER_TYPE is 0 or the holder level is 0.
    /// </summary>
    public enum ACCOUNT_TYPE
    {
      ACCOUNT_TYPE_ANONYMOUS = 0,
      ACCOUNT_TYPE_PERSONAL = 1,
    }

    /// <summary>
    /// A holder gender of NOT_SET never passes an active gender filter in IsGenderAllowed.
    /// </summary>
    public enum ACCOUNT_HOLDER_GENDER
    {
      ACCOUNT_HOLDER_GENDER_NOT_SET = 0,
      ACCOUNT_HOLDER_GENDER_MALE = 1,
      ACCOUNT_HOLDER_GENDER_FEMALE = 2
    }

    /// <summary>
    /// Frequency rule read from the PM_FREQ_FILTER_* columns. The account needs at least MinDays
    /// gaming days, within the LastDays days before today's opening, on which its summed cash-ins
    /// reach MinCashIn. A LastDays of 0 turns the rule off.
    /// </summary>
    public struct PROMOTION_FREQUENCY_FILTER
    {
      public Int32 LastDays;
      public Int32 MinDays;
      public Currency MinCashIn;
    }

    /// <summary>
    /// Every setting of one promotion as filled by ReadPromotionData, plus the values it derives:
    /// the age and created-account sub-fields, must_expire, actual_promo_date and the flag tables.
    /// CheckPromotionApplicable and CalculateReward read it. The search loops create a fresh
    /// instance per candidate.
    /// </summary>
    public class TYPE_PROMOTION_DATA
    {
      public Int64 Id;
      public String Name;

      public Boolean enabled;
      public PROMOTION_SPECIAL_PERMISSION special_permission;
      public PROMOTION_TYPE type;
      public DateTime date_start;
      public DateTime date_finish;
      /// <summary>
      /// Weekday mask tested by ScheduleDay.WeekDayIsInSchedule. The time fields below are seconds
      /// since midnight, because CheckPromotionApplicable builds TimeSpans from them as seconds.
      /// </summary>
      public Int32 schedule_weekdays;
      public Int32 schedule1_time_from;
      public Int32 schedule1_time_to;
      /// <summary>
      /// The second window is tested only when this flag is true and the first window has failed.
      /// ReadPromotionData stores 0 for a null second-window time.
      /// </summary>
      public Boolean schedule2_enabled;
      public Int32 schedule2_time_from;
      public Int32 schedule2_time_to;

      public PROMOTION_GENDER_FILTER gender_filter;
      public PROMOTION_BIRTHDAY_FILTER birthday_filter;
      /// <summary>
      /// Filled from the packed birthday value by DecodeBirthdayFilter. IsDateBirthdayCompliant
      /// treats age_from as inclusive and age_to as exclusive.
      /// </summary>
      public PROMOTION_BIRTHDAY_FILTER age_filter;
      public Int32 age_from;
      public Int32 age_to;

      public Int32 level_filter;    // Bit0:Anonymous, Bit1:Level01, Bit2:Level02, Bit3:Level03, Bit4:Level04
      public PROMOTION_FREQUENCY_FILTER frequency_filter;

      public Currency min_cash_in;
      public Currency min_cash_in_reward;
      /// <summary>
      /// won_lock_enabled is true whenever PM_WON_LOCK is not null. The best-promotion searches
      /// discard any result whose computed wonLock is non-zero.
      /// </summary>
      public Boolean won_lock_enabled;
      public Currency won_lock;

      /// <summary>
      /// Pays cash_in_reward once per whole multiple of cash_in. For example, cash_in 50 and
      /// cash_in_reward 5 give 20 on a 200 cash-in.
      /// </summary>
      public Currency cash_in;
      public Currency cash_in_reward;

      /// <summary>
      /// Pays token_reward once per whole group of num_tokens presented, so 7 tokens with
      /// num_tokens 3 pay it twice.
      /// </summary>
      public Int32 num_tokens;
      public String token_name;
      public Currency token_reward;

      /// <summary>
      /// Each limit is skipped when zero. The daily and monthly account limits count this account's
      /// grants. The global ones count the grants of all accounts for the promotion, as summed by
      /// GetUsedCreditPromotion.
      /// </summary>
      public Currency daily_limit;
      public Currency monthly_limit;
      public Currency global_daily_limit;
      public Currency global_monthly_limit;
      public Currency global_limit;

      // Spent limit
      public Currency min_spent;
      /// <summary>
      /// min_spent gates the spent reward, and spent with spent_reward pays per whole multiple. The
      /// played group below mirrors this for the played amount.
      /// </summary>
      public Currency min_spent_reward;
      public Currency spent;
      public Currency spent_reward;

      // Played limit
      public Currency min_played;
      public Currency min_played_reward;
      public Currency played;
      public Currency played_reward;

      /// <summary>
      /// next_execution drives actual_promo_date for the periodic types. DateTime.MinValue stands
      /// for a null column.
      /// </summary>
      public DateTime last_executed;
      public DateTime next_execution;
      /// <summary>
      /// Parsed from XML columns by each list's FromXml. In CaculateDataByTerminal, terminal_list
      /// decides whether every play session counts or only those on terminals grouped under the
      /// promotion.
      /// </summary>
      public ProviderList provider_list;
      public TerminalList terminal_list;
      public DrawOfferList draw_offer_list;
      public EXPIRATION_TYPE expiration_type;
      public Int32 expiration_value;
      public DateTime actual_promo_date;

      public ACCOUNT_PROMO_CREDIT_TYPE credit_type;

      /// <summary>
      /// must_expire is derived in ReadPromotionData from the type. For most types it is the later
      /// of expiration_limit and date_finish. For the periodic, preassigned and bonus-spin types it
      /// is DateTime.MaxValue.
      /// </summary>
      public DateTime must_expire;
      /// <summary>
      /// flags_awarded and flags_required hold PF_FLAG_ID and PF_FLAG_COUNT rows from
      /// PROMOTION_FLAGS. CheckAccountFlagsPromoFilter compares the required ones with the
      /// account's active flags.
      /// </summary>
      public DataTable flags_awarded;
      public DataTable flags_required;
      public DateTime expiration_limit;
      public Int64 points_to_credits_id;
      public Boolean is_vip;
      /// <summary>
      /// The three integers after created_account_filter come from DecodeCreatedAccountFilter. An
      /// anniversary_year_from of 0 lets any anniversary year count.
      /// </summary>
      public PROMOTION_CREATED_ACCOUNT_FILTER created_account_filter;
      public Int32 working_days_included;
      public Int32 anniversary_year_from;
      public Int32 anniversary_year_to;
      public bool apply_tax;

      /// <summary>
      /// Promo-game settings. PromoGameReturnPricePct is 0.0 on a multisite center, where
      /// PROMOGAMES is not joined.
      /// </summary>
      public Int64 PromoGameId;
      public String PyramidalDist;
      public Decimal PromoGameReturnPricePct;
      public Decimal PromoGamePctByCharge;
      public Boolean SpentRequiredFlag;
    }

    /// <summary>
    /// Account fields the applicability checks use, filled by ReadAccountData. Anonymous accounts
    /// get holder_level 0, gender NOT_SET and birth date DateTime.MinValue, so active birthday and
    /// gender filters never pass for them.
    /// </summary>
    public class TYPE_ACCOUNT_DATA
    {
      public Int64 id;
      public ACCOUNT_TYPE user_type;
      public Boolean blocked;
      public ACCOUNT_HOLDER_GENDER holder_gender;
      public DateTime holder_birth_date;
      /// <summary>
      /// is_logged_in is derived as terminal_id &gt; 0. is_virtual is set for WIN and JACKPOT
      /// account types, and CheckPromotionApplicable then treats account-level limits as unlimited.
      /// </summary>
      public Int32 holder_level;
      public MultiPromos.AccountBalance balance = MultiPromos.AccountBalance.Zero;
      public Int32 terminal_id;
      public Boolean is_logged_in;
      public Boolean is_virtual;
      public Boolean is_vip;
      public DateTime created;
    }

    /// <summary>
    /// Sums of ACP_INI_BALANCE over this promotion's grants, filled by GetUsedCreditPromotion. The
    /// account_* fields stay 0 for virtual accounts.
    /// </summary>
    public class TYPE_PROMO_CREDIT_USED
    {
      public Decimal account_daily_credit_used;
      public Decimal account_monthly_credit_used;
      public Decimal global_daily_credit_used;
      public Decimal global_monthly_credit_used;
      public Decimal global_credit_used;
    }

    /// <summary>
    /// Checks a single instant by passing date as both ends of the range, and discards remaining.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction sqlTransaction, Int64 promotionId, Int64 accountId, Boolean checkAmounts, DataTable accountFlags, ref Currency cashIn, Currency spent, Currency played, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promoData, out Currency reward, out Currency wonLock, out Currency spentUsed, DateTime date)
    {
      Currency remaining;

      return CheckPromotionApplicable(sqlTransaction, promotionId, accountId, checkAmounts, accountFlags, ref cashIn, spent, played, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, date, date);
    }

    /// <summary>
    /// Same as the fuller overload, but the remaining allowance is dropped.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction, Int64 promotionId, Int64 accountId, Boolean checkAmounts, DataTable accountFlags, ref Currency cashIn, Currency spent, Currency played, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promoData, out Currency reward, out Currency wonLock, out Currency spentUsed, DateTime dateFrom, DateTime dateTo)
    {
      Currency remaining;

      return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags, ref cashIn, spent, played, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo);
    }

    /// <summary>
    /// Starts quantityForMinCashIn at 1, so the minimum cash-in reward is paid once.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction, Int64 promotionId, Int64 accountId, Boolean checkAmounts, DataTable accountFlags, ref Currency cashIn, Currency spent, Currency played, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promoData, out Currency reward, out Currency wonLock, out Currency spentUsed, out Currency remaining, DateTime dateFrom, DateTime dateTo)
    {
      Int32 quantityForMinCashIn = 1;

      return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags, ref cashIn, spent, played, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, ref quantityForMinCashIn);
    }

    /// <summary>
    /// Passes null account data, so the full check reads the account itself.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction transaction, Int64 promotionId, Int64 accountId, Boolean checkAmounts, DataTable accountFlags, ref Currency cashIn, Currency spent, Currency played, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promoData, out Currency reward, out Currency wonLock, out Currency spentUsed, out Currency remaining, DateTime dateFrom, DateTime dateTo, ref Int32 quantityForMinCashIn)
    {
      return CheckPromotionApplicable(transaction, promotionId, accountId, checkAmounts, accountFlags, ref cashIn, spent, played, ref numTokens, ref promoData,
                                      out reward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, ref quantityForMinCashIn, null);
    }

    /// <summary>
    /// Runs the checks in a fixed order and returns at the first that fails, so the code reported
    /// is that of the earliest failing rule. All outs start at 0, so early returns leave no stale
    /// values. The range dateFrom..dateTo is walked day by day for the weekday, birthday and
    /// created-account rules, and one matching day is enough. Preassigned and multisite types
    /// return straight after reading their stored reward. With checkAmounts false, only eligibility
    /// is judged and reward stays 0.
    /// </summary>
    public static PROMOTION_STATUS CheckPromotionApplicable(SqlTransaction sqlTransaction, Int64 promotionId, Int64 accountId, Boolean checkAmounts, DataTable accountFlags, ref Currency cashIn, Currency spent, Currency played, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promoData, out Currency reward, out Currency wonLock, out Currency spentUsed, out Currency remaining, DateTime dateFrom, DateTime dateTo, ref Int32 quantityForMinCashIn, TYPE_ACCOUNT_DATA accountData)
    {
      reward = 0;
      wonLock = 0;
      spentUsed = 0;
      remaining = 0;

      try
      {
        // A disabled promotion is rejected before any database access.
        if (!promoData.enabled)
        {
          return PROMOTION_STATUS.PROMOTION_DISABLED;
        }
        DateTime promoDateFrom;
        DateTime promoDateTo;

        // A multisite promotion takes its validity window from the account's own active
        // preassigned grant instead of the promotion row. Having no such grant is reported as
        // PROMOTION_NOT_FOUND_PREASSIGNED.
        if (promoData.type == PROMOTION_TYPE.MULTISITE_PROMOTION)
        {
          if (!GetMultiSitePromotionDates(sqlTransaction, promotionId, accountId, out promoDateFrom, out promoDateTo))
          {
            return PROMOTION_STATUS.PROMOTION_NOT_FOUND_PREASSIGNED;
          }
        }
        else
        {
          promoDateFrom = promoData.date_start;
          promoDateTo = promoData.date_finish;
        }

        //Is date valid?
        if (CheckDatePeriods(dateFrom, dateTo, promoDateFrom, promoDateTo) == 0)
        {
          // Reached when CheckDatePeriods returns 0, meaning one range is reversed or the two do
          // not overlap. Any overlap code from 1 to 4 passes. A single instant inside the
          // promotion window yields 4.
          return PROMOTION_STATUS.PROMOTION_OUT_OF_DATE;
        }
        // ClosingTime is the hour at which a gaming day starts. An unreadable value falls back to
        // 0, so calendar days are used. GetWeekDay applies it to each date in the weekday loop.
        Int32 closingTime;
        if (!Int32.TryParse(Misc.ReadGeneralParams("BralaviaGUI", "ClosingTime"), out closingTime))
        {
          closingTime = 0;
        }

        // At most one matching day is counted, because the loop stops at the first gaming day
        // whose weekday is scheduled. Stepping with AddDays(1) keeps dateFrom's time of day, so a
        // range whose end time is earlier in the day than its start time never visits its last
        // calendar day.
        Int32 isInSchedule = 0;
        for (DateTime itemTime = dateFrom; itemTime.CompareTo(dateTo) <= 0; itemTime = itemTime.AddDays(1))
        {
          if (ScheduleDay.WeekDayIsInSchedule(GetWeekDay(itemTime, closingTime), promoData.schedule_weekdays))
          {
            isInSchedule++;
            break;
          }
        }

        if (isInSchedule == 0)
        {
          return PROMOTION_STATUS.PROMOTION_OUT_OF_WEEKDAY;
        }

        Boolean isWeekDayTimeInRange;

        // A single instant is tested directly against window one, then against window two if that
        // is enabled.
        if (dateFrom == dateTo)
        {
          DateTime actualTime = dateFrom;
          isWeekDayTimeInRange = ScheduleDay.IsTimeInRange(actualTime.TimeOfDay, promoData.schedule1_time_from, promoData.schedule1_time_to);

          if (!isWeekDayTimeInRange && promoData.schedule2_enabled)
          {
            isWeekDayTimeInRange = ScheduleDay.IsTimeInRange(actualTime.TimeOfDay, promoData.schedule2_time_from, promoData.schedule2_time_to);
          }
        }
        else
        {
          // For a range, the window passes when its start second or its end second lies within the
          // time-of-day span from dateFrom to dateTo. Only times of day are compared here.
          // Example: a 14:00-18:00 window with a range from 12:00 to 15:00 passes, because 14:00
          // lies inside.
          TimeSpan fromTime = new TimeSpan(0, 0, promoData.schedule1_time_from);
          TimeSpan toTime = new TimeSpan(0, 0, promoData.schedule1_time_to);
          isWeekDayTimeInRange = ScheduleDay.IsTimeInRange(fromTime, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds)
            || ScheduleDay.IsTimeInRange(toTime, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds);

          if (!isWeekDayTimeInRange && promoData.schedule2_enabled)
          {
            fromTime = new TimeSpan(0, 0, promoData.schedule2_time_from);
            toTime = new TimeSpan(0, 0, promoData.schedule2_time_to);
            isWeekDayTimeInRange = ScheduleDay.IsTimeInRange(fromTime, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds)
                                   || ScheduleDay.IsTimeInRange(toTime, (Int32)dateFrom.TimeOfDay.TotalSeconds, (Int32)dateTo.TimeOfDay.TotalSeconds);
          }
        }
        if (!isWeekDayTimeInRange)
        {
          return PROMOTION_STATUS.PROMOTION_OUT_OF_TIME;
        }

        // Looking for account info
        Boolean readAccountOk = true;
        // CheckPromotionBlockByPromoId passes account data it already holds, which avoids one read
        // per promotion. Otherwise the account is loaded here.
        if (accountData == null)
        {
          readAccountOk = ReadAccountData(sqlTransaction, accountId, out accountData);
        }

        if (!readAccountOk)
        {
          Log.Error("CheckPromotionApplicable. Account not found: " + accountId + ".");

          return PROMOTION_STATUS.PROMOTION_ACCT_NOT_FOUND;
        }

        // Check account blocked
        if (accountData.blocked)
        {
          return PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED;
        }

        // Check points with account anonymous (level 0)
        if (promoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.POINT
            && accountData.holder_level == 0)
        {
          // Point-credited promotions are refused to level-0 accounts with the same code as a
          // blocked account, so callers cannot tell the two cases apart by status.
          return PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED;
        }

        // Preassigned and multisite types pay the stored ACP_BALANCE of the oldest active
        // preassigned grant. Finding one ends the checks with PROMOTION_OK, so the level, gender,
        // flag, frequency and limit rules do not apply to these types.
        if (   promoData.type == PROMOTION_TYPE.PREASSIGNED 
            || promoData.type == PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION
            || promoData.type == PROMOTION_TYPE.MULTISITE_PROMOTION)
        {
          // Returns true if all successfully it has been read
          if (!RetrievePreassignedReward(promoData.Id, accountId, out reward, sqlTransaction))
          {
            return PROMOTION_STATUS.PROMOTION_NOT_FOUND_PREASSIGNED;
          }

          return PROMOTION_STATUS.PROMOTION_OK;
        }

        // Play Session spent limit

        if (promoData.min_spent > 0 && promoData.min_spent > spent)
        {
          // Spent below a configured min_spent rejects outright. A zero min_spent never rejects
          // here.
          return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM_SPENT;
        }

        // Falling short of the per-multiple spent rejects only when spent is the promotion's sole
        // configured reward among these fields. With any minimum-cash-in, cash-in, minimum-spent
        // or token reward set, checking continues and the spent loop simply adds nothing. Played
        // rewards are not part of this test.
        if (promoData.spent > 0 && promoData.spent > spent && promoData.min_spent_reward == 0 && promoData.min_cash_in_reward == 0 && promoData.cash_in_reward == 0 && promoData.token_reward == 0)
        {
          return PROMOTION_STATUS.PROMOTION_BELOW_SPENT;
        }

        // Check account level
        if (!Misc.IsLevelAllowed(accountData.holder_level, promoData.level_filter))
        {
          // Misc.IsLevelAllowed applies level_filter to the holder level.
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Check account level in TITO: level 0 only allowed when the anonymous bit is selected
        if (TITO.Utils.IsTitoMode() && accountData.holder_level == 0
          && !IsLevelSelected(4, promoData.level_filter))
        {
          // IsLevelSelected(4, ...) reads the rightmost character of the five-character bit
          // string, which is bit 0 of level_filter. A level_filter of 0 passes every level.
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Check account gender
        if (promoData.gender_filter != PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_NOT_SET)
        {
          // Reached only when a gender filter is set, so accounts with gender NOT_SET, including
          // every anonymous one, fail here.
          if (!IsGenderAllowed(accountData.holder_gender, promoData.gender_filter))
          {
            return PROMOTION_STATUS.PROMOTION_GENDER_FILTER;
          }
        }

        // Both filters share one pass. Each day in the range is tested against the birthday rule
        // and then the age rule, and the first compliant day is enough.
        if (promoData.birthday_filter != PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET
          || promoData.age_filter != PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET)
        {
          Boolean isBirthdayCompliant = false;

          for (DateTime itemTime = dateFrom; itemTime.CompareTo(dateTo) <= 0; itemTime = itemTime.AddDays(1))
          {
            if (IsDateBirthdayCompliant(itemTime, accountData.holder_birth_date, promoData.birthday_filter,
                                        promoData.age_filter, promoData.age_from, promoData.age_to))
            {
              isBirthdayCompliant = true;
              break;
            }
          }

          if (!isBirthdayCompliant)
          {
            return PROMOTION_STATUS.PROMOTION_BIRTHDAY_FILTER;
          }
        }

        // Works like the birthday pass: any single day in the range on which the creation-date
        // rule holds is enough.
        if (promoData.created_account_filter != PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_NOT_SET)
        {
          Boolean isCreatedAccountCompliant = false;

          for (DateTime itemTime = dateFrom; itemTime.CompareTo(dateTo) <= 0; itemTime = itemTime.AddDays(1))
          {
            if (IsCreatedAccountCompliant(itemTime, accountData.created, promoData.created_account_filter, promoData.working_days_included, promoData.anniversary_year_from, promoData.anniversary_year_to))
            {
              isCreatedAccountCompliant = true;
              break;
            }
          }

          if (!isCreatedAccountCompliant)
          {
            return PROMOTION_STATUS.PROMOTION_CREATED_ACCOUNT;
          }
        }

        // Check Account Flags dependencies
        if (!CheckAccountFlagsPromoFilter(accountId, promoData.flags_required, accountFlags, sqlTransaction))
        {
          // A required-flags mismatch is reported with the level-filter code rather than a code of
          // its own.
          return PROMOTION_STATUS.PROMOTION_LEVEL_FILTER;
        }

        // Check account frequency filter
        if (!IsFrequencyAllowed(accountData.id, promoData.frequency_filter, sqlTransaction))
        {
          // Frequency is judged from the account's cash-in history up to today's opening; dateFrom
          // and dateTo play no part.
          return PROMOTION_STATUS.PROMOTION_FREQUENCY_FILTER;
        }

        // Check account left Limit

        Boolean IsAvailableAccountLimit = false;
        // These leftovers outlive the loop because the amount checks below reuse them to cap the
        // reward. Each is max(0, limit - used). Example: daily_limit 100 with 70 already granted
        // today leaves dailyAccountLimit 30.
        Currency dailyAccountLimit = 0;
        Currency monthlyAccountLimit = 0;
        Currency dailyLimit = 0;
        Currency monthlyLimit = 0;
        Currency limit = 0;

        // Each pass reads usage again and resets remaining to Decimal.MaxValue before folding in
        // every active limit. After the loop, remaining is therefore the smallest leftover among
        // configured limits, or Decimal.MaxValue when none is configured. GetUsedCreditPromotion
        // takes no date, so every pass measures usage relative to today's opening.
        for (DateTime itemTime = dateFrom; itemTime.CompareTo(dateTo) <= 0; itemTime = itemTime.AddDays(1))
        {
          TYPE_PROMO_CREDIT_USED usedCreditInfo;

          if (!GetUsedCreditPromotion(promotionId, accountId, accountData.is_virtual, out usedCreditInfo, sqlTransaction))
          {
            // A failed usage read aborts with a generic error instead of assuming no usage.
            return PROMOTION_STATUS.PROMOTION_GENERIC_ERROR;
          }

          dailyLimit = Math.Max(0, (Decimal)promoData.global_daily_limit - usedCreditInfo.global_daily_credit_used);
          monthlyLimit = Math.Max(0, (Decimal)promoData.global_monthly_limit - usedCreditInfo.global_monthly_credit_used);
          limit = Math.Max(0, (Decimal)promoData.global_limit - usedCreditInfo.global_credit_used);
          remaining = Decimal.MaxValue;

          // Virtual accounts skip the account limits. Their leftovers are set to Int64.MaxValue
          // and never lower remaining, so only global limits apply to them.
          if (accountData.is_virtual)
          {
            dailyAccountLimit = (Decimal)Int64.MaxValue;
            monthlyAccountLimit = (Decimal)Int64.MaxValue;
          }
          else
          {
            dailyAccountLimit = Math.Max(0, (Decimal)promoData.daily_limit - usedCreditInfo.account_daily_credit_used);
            monthlyAccountLimit = Math.Max(0, (Decimal)promoData.monthly_limit - usedCreditInfo.account_monthly_credit_used);

            // A configured limit with nothing left breaks out with the flag set; otherwise it
            // narrows remaining. Example: a daily leftover of 30, a monthly leftover of 50 and no
            // global limits give remaining 30.
            if (promoData.daily_limit > 0)
            {
              if (dailyAccountLimit <= 0)
              {
                IsAvailableAccountLimit = true;
                break;
              }

              remaining = Math.Min(remaining, dailyAccountLimit);
            }
            if (promoData.monthly_limit > 0)
            {
              if (monthlyAccountLimit <= 0)
              {
                IsAvailableAccountLimit = true;
                break;
              }

              remaining = Math.Min(remaining, monthlyAccountLimit);
            }
          }

          // Global limits count grants to every account, so one account can be refused because
          // other accounts used up the allowance.
          if (promoData.global_daily_limit > 0)
          {
            if (dailyLimit <= 0)
            {
              IsAvailableAccountLimit = true;
              break;
            }

            remaining = Math.Min(remaining, dailyLimit);
          }
          if (promoData.global_monthly_limit > 0)
          {
            if (monthlyLimit <= 0)
            {
              IsAvailableAccountLimit = true;
              break;
            }

            remaining = Math.Min(remaining, monthlyLimit);
          }
          if (promoData.global_limit > 0)
          {
            if (limit <= 0)
            {
              IsAvailableAccountLimit = true;
              break;
            }

            remaining = Math.Min(remaining, limit);
          }
          else
          {
            // No global limit is configured, so remaining is not lowered here.
          }

        }

        // Set when any configured limit had no allowance left.
        if (IsAvailableAccountLimit)
        {
          return PROMOTION_STATUS.PROMOTION_LIMIT_EXHAUSTED;
        }

        // The amount computation runs on copies of cashIn and numTokens. They are copied back only
        // when CalculateReward fails because cash-in is under min_cash_in, which hands the caller
        // the minimum cash-in needed. Example: cashIn 40 with min_cash_in 100 returns
        // PROMOTION_BELOW_MINIMUM and sets cashIn to 100.
        if (checkAmounts)
        { 
          Int32 tstNumTokens;
          Currency cashIn_tstNumTokens = cashIn;
          tstNumTokens = numTokens;

          if (!CalculateReward(ref cashIn_tstNumTokens, ref tstNumTokens, ref promoData, out reward, out wonLock, quantityForMinCashIn))
          {
            cashIn = cashIn_tstNumTokens;
            numTokens = tstNumTokens;
            return PROMOTION_STATUS.PROMOTION_BELOW_MINIMUM;
          }
                
          // Spent reward. With min_spent 0 this block always runs, and minLimit is the smallest
          // leftover among configured limits. Example: min_spent 50 with reward 5, spent step 100
          // with reward 10, actual spent 250 and no limits. Reward gains 5, then 10 twice since
          // times = 2, and spentUsed becomes max(50, 200) = 200.
          if (spent >= promoData.min_spent)
          {
            Currency minLimit = Decimal.MaxValue;

            if (promoData.daily_limit > 0)
            {
              minLimit = Math.Min(minLimit, dailyAccountLimit);
            }
            if (promoData.monthly_limit > 0)
            {
              minLimit = Math.Min(minLimit, monthlyAccountLimit);
            }
            if (promoData.global_daily_limit > 0)
            {
              minLimit = Math.Min(minLimit, dailyLimit);
            }
            if (promoData.global_monthly_limit > 0)
            {
              minLimit = Math.Min(minLimit, monthlyLimit);
            }
            if (promoData.global_limit > 0)
            {
              minLimit = Math.Min(minLimit, limit);
            }

            reward += promoData.min_spent_reward;
            spentUsed = promoData.min_spent;

            if (promoData.spent > 0)
            {
              Int32 times;
              times = (Int32)(spent / promoData.spent);

              Currency spentUsed_in_times = 0;

              // The cap is checked before each addition, so the running reward can pass minLimit
              // by one step. Example: minLimit 25, reward 20 and step 10 give 30. If another
              // multiple remains, the next pass sets the reward to 25; otherwise the limit check
              // after the played block trims it.
              for (Int32 idx_s = 0; idx_s < times; idx_s++)
              {
                if (reward >= minLimit)
                {
                  reward = minLimit;

                  break;
                }

                reward += promoData.spent_reward;
                spentUsed_in_times = spentUsed_in_times + promoData.spent;
              }
              // spentUsed reports the larger of min_spent and the spent consumed by the multiples
              // actually paid. UpdateSpentUsedInPromotion later charges that amount to play
              // sessions.
              spentUsed = Math.Max(spentUsed, spentUsed_in_times);
            }
          }

          // Played reward mirrors the spent block, adding to the same running reward but recording
          // no played usage. minLimit is recomputed from the same leftovers.
          if (played >= promoData.min_played)
          {
            Currency minLimit = Decimal.MaxValue;

            if (promoData.daily_limit > 0)
            {
              minLimit = Math.Min(minLimit, dailyAccountLimit);
            }
            if (promoData.monthly_limit > 0)
            {
              minLimit = Math.Min(minLimit, monthlyAccountLimit);
            }
            if (promoData.global_daily_limit > 0)
            {
              minLimit = Math.Min(minLimit, dailyLimit);
            }
            if (promoData.global_monthly_limit > 0)
            {
              minLimit = Math.Min(minLimit, monthlyLimit);
            }
            if (promoData.global_limit > 0)
            {
              minLimit = Math.Min(minLimit, limit);
            }

            reward += promoData.min_played_reward;

            if (promoData.played > 0)
            {
              Int32 times;

              // Only whole multiples count: played 95 with a played step of 30 gives times 3.
              times = (Int32)(played / promoData.played);

              for (Int32 idx_s = 0; idx_s < times; idx_s++)
              {
                if (reward >= minLimit)
                {
                  reward = minLimit;

                  break;
                }

                reward += promoData.played_reward;
              }
            }
          }

          // Check reward limits
          if (((promoData.daily_limit > 0 && reward > dailyAccountLimit))
              || (promoData.monthly_limit > 0 && reward > monthlyAccountLimit)
              || (promoData.global_daily_limit > 0 && reward > dailyLimit)
              || (promoData.global_monthly_limit > 0 && reward > monthlyLimit)
              || (promoData.global_limit > 0 && reward > limit))
          {
            // When the reward exceeds any configured leftover, it is cut to the smallest leftover
            // and PROMOTION_REDUCED_REWARD is returned. Example: a reward of 40 against a daily
            // leftover of 30 and a global leftover of 35 becomes 30.
            Currency limitToApply = Decimal.MaxValue;

            if (promoData.daily_limit > 0)
            {
              limitToApply = Math.Min(limitToApply, dailyAccountLimit);
            }
            if (promoData.monthly_limit > 0)
            {
              limitToApply = Math.Min(limitToApply, monthlyAccountLimit);
            }
            if (promoData.global_daily_limit > 0)
            {
              limitToApply = Math.Min(limitToApply, dailyLimit);
            }
            if (promoData.global_monthly_limit > 0)
            {
              limitToApply = Math.Min(limitToApply, monthlyLimit);
            }
            if (promoData.global_limit > 0)
            {
              limitToApply = Math.Min(limitToApply, limit);
            }

            reward = limitToApply;

            // quantityForMinCashIn is rewritten to how many minimum-cash-in rewards fit the capped
            // reward, rounded up: a reward of 25 with min_cash_in_reward 10 gives 3. The new value
            // goes back to the caller by ref; the reward already computed is not recalculated with
            // it.
            if (promoData.min_cash_in_reward > 0)
            {
              quantityForMinCashIn = (Int32)Math.Ceiling((Decimal)reward / (Decimal)promoData.min_cash_in_reward);
            }

            return PROMOTION_STATUS.PROMOTION_REDUCED_REWARD;
          }
        }

        // Eligible. When checkAmounts is true, reward holds a total that stayed within every
        // configured limit.
        return PROMOTION_STATUS.PROMOTION_OK;
      }
      catch (Exception ex)
      {
        // Any exception, including one from a database read, becomes PROMOTION_GENERIC_ERROR after
        // logging.
        Log.Exception(ex);

        return PROMOTION_STATUS.PROMOTION_GENERIC_ERROR;
      }
    }

    /// <summary>
    /// Returns the name stored on the account's oldest active preassigned grant of the promotion,
    /// meaning the lowest ACP_UNIQUE_ID. It returns an empty string when there is no such grant or
    /// the query throws, and errors are swallowed without logging. GetAccountAvailablePromos uses
    /// it to show multisite promotions under the grant's name.
    /// </summary>
    public static string GetMultiSitePromotionName(SqlTransaction SQLTransaction, Int64 PromotionId, Int64 AccountId)
    {
      String multiSitePromotionName = "";
      StringBuilder _sb;

      _sb = new StringBuilder();
      try
      {
        _sb.AppendLine("  SELECT   TOP 1 ACP_PROMO_NAME ");
        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
        _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
        _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
        _sb.AppendLine("     AND  ACP_STATUS     = @pStatusPreassigned");
        // A null ACP_EXPIRATION turns the test into GETDATE() < GETDATE(), which is false, so only
        // grants with a future expiration match. A null ACP_PROMO_DATE turns its test into
        // GETDATE() >= GETDATE(), which is true, so a missing start date does not exclude a grant.
        _sb.AppendLine("     AND  GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
        _sb.AppendLine("     AND  GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
        _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return "";
            }
            // GetString throws on a null name, and the catch below turns that into an empty
            // string.
            multiSitePromotionName = _sql_reader.GetString(0);
          }
        }

        return multiSitePromotionName;
      }
      catch
      {
        ;
      }

      return "";
    }

    /// <summary>
    /// Outputs the validity window of the same grant that GetMultiSitePromotionName reads. A null
    /// start becomes WGDB.MinDate and a null expiration becomes DateTime.MaxValue. Returns false,
    /// with both dates at WGDB.MinDate, when no active grant exists or the query fails.
    /// CheckPromotionApplicable uses this window in place of the promotion's own dates.
    /// </summary>
    public static Boolean GetMultiSitePromotionDates(SqlTransaction SQLTransaction, Int64 PromotionId, Int64 AccountId, out DateTime DateFrom, out DateTime DateTo)
    {
      DateFrom = WELVOLIA.Common.WGDB.MinDate;
      DateTo = WELVOLIA.Common.WGDB.MinDate;

      StringBuilder _sb;
      _sb = new StringBuilder();

      try
      {
        _sb.AppendLine("  SELECT   TOP 1 ACP_PROMO_DATE ");
        _sb.AppendLine("                 ,ACP_EXPIRATION ");
        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
        _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
        _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
        _sb.AppendLine("     AND  ACP_STATUS     = @pStatusPreassigned");
        _sb.AppendLine("     AND   GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
        _sb.AppendLine("     AND  GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
        _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
          _cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            DateFrom = _sql_reader.IsDBNull(0) ? WELVOLIA.Common.WGDB.MinDate : _sql_reader.GetDateTime(0);
            DateTo = _sql_reader.IsDBNull(1) ? DateTime.MaxValue : _sql_reader.GetDateTime(1);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    // PURPOSE: Check if level is selected in bit mask
    //
    //  PARAMS:
    //      - INPUT:
    //              - level: position in the 5-character bit string (0 = leftmost)
    //              - levelFilter: values representation of array with a bit in 1 or 0 if is selected or not
    //
    //  RETURN: true if level is selected      
    private static Boolean IsLevelSelected(Int32 level, Int32 levelFilter)
    {
      // Before all
      if (levelFilter == 0)
      {
        return true;
      }

      // The mask is rendered as a binary string and padded to five characters, so index 0 is bit 4
      // and index 4 is bit 0. Example: levelFilter 17 becomes "10001", so indexes 0 and 4 are
      // selected and index 2 is not. A mask above 31 makes the pad length negative, and String's
      // constructor then throws.
      String bits;

      // Obtain bits of level filter
      bits = Convert.ToString(levelFilter, 2);
      // If not enough add to left complete with 0
      bits = new String('0', 5 - bits.Length) + bits;

      // position of character contain 1 or 0
      if (!(bits.ToCharArray()[level] == '1'))
      {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Among the account's candidate recharge promotions, picks the one that would pay the most for
    /// AmountToAdd right now, and returns its id, reward and spent used, or zeros when none
    /// qualifies. Candidates are ignored when they have a non-zero wonLock, a special permission,
    /// or a status other than OK or REDUCED_REWARD.
    /// </summary>
    public static void GetBestApplicablePromotionPerRecharge(Int64 AccountId
                                                             , Currency AmountToAdd
                                                             , Misc.PromotionKind PromotionKind
                                                             , Boolean LoadPromotionData
                                                             , out Int64 PromotionId
                                                             , out Currency Reward
                                                             , out Currency SpentUsed
                                                             , SqlTransaction SqlTrx)
    {
      Currency cashIn;
      Int32 numTokens;
      Int64 promoId;
      Currency PromotionReward;
      Currency wonLock;
      Currency spentUsed;
      Int64 bestPromotionId = 0;
      Currency bestReward = 0;
      Currency bestSpentUsed = 0;
      DataTable hasRewardPromo;
      PROMOTION_STATUS ret;
      TYPE_PROMOTION_DATA data;
      Currency spentForProvider;
      Currency playedForProvider;
      DataTable remainingSpentPlayedPerTerminal;
      DataTable accountFlags = new DataTable();
      DataTable DtBlockedPromotion = new DataTable();

      PromotionId = 0;
      Reward = 0;
      SpentUsed = 0;

      // check account has promotion for email validation pending
      if (PromotionBlockedForEmailValidation(SqlTrx, AccountId))
      {
        // Accounts blocked by email validation get no promotion; the outs are already zero.
        return;
      }

      // Read List of candidate Promotions
      hasRewardPromo = GetApplicablePromotionList(AccountId, 
                                                  "None", 
                                                  PromotionKind, 
                                                  out ret, 
                                                  SqlTrx, 
                                                  ref DtBlockedPromotion,
                                                  false,
                                                  0);

      // none candidate promotions
      if (hasRewardPromo.Rows.Count == 0)
      {
        return;
      }

      // Get DataTable with Remaining and Played DATA by Provider & Terminal for current account.
      remainingSpentPlayedPerTerminal = AccountRemainingDataPerTerminal(AccountId, SqlTrx);

      // Read account Flags
      if (!LoadPromotionData && !GetActiveFlags(AccountId, SqlTrx, out accountFlags))
      {
        // Flags are read only when LoadPromotionData is false. Otherwise accountFlags stays the
        // empty table created above, and any promotion with required flags then fails
        // CheckAccountFlagsPromoFilter.
        return;
      }

      // With the PromotionMode feature on, rows of other credit types are marked Deleted, and the
      // loop below skips them by RowState.
      PurgeAutomaticalPromotion(ref hasRewardPromo);

      foreach (DataRow dr in hasRewardPromo.Rows)
      {
        if (dr.RowState == DataRowState.Deleted)
        {
          continue;
        }

        // CASHIER PROMOTION "NoPromoCard"
        promoId = (Int64)dr["PM_PROMOTION_ID"];

        // Id 0 is the placeholder row that the UNION in GetApplicablePromotionList appends.
        if (promoId == 0)
        {
          continue;
        }

        // default values
        cashIn = AmountToAdd;
        numTokens = 0;   // this value is changed by according to account data in function CheckPromotionApplicable
        // Every candidate starts from the same inputs, because CheckPromotionApplicable can
        // overwrite cashIn and numTokens by reference.
        PromotionReward = 0;
        spentUsed = 0;
        wonLock = 0;

        // Get Promotion settings
        data = new TYPE_PROMOTION_DATA();

        if (!ReadPromotionData(SqlTrx, promoId, data))
        {
          Log.Error("GetBestApplicablePromotion. Promotion not found: " + promoId + ".");

          ret = PROMOTION_STATUS.PROMOTION_NOT_FOUND;
        }
        else
        {
          if (data.special_permission != PROMOTION_SPECIAL_PERMISSION.PROMOTION_SPECIAL_PERMISSION_NOT_SET)
          {
            //We only want to recover normal promotions here.
            continue;
          }

          // Spent and played are narrowed to the terminals this promotion counts before the check
          // runs.
          CaculateDataByTerminal(remainingSpentPlayedPerTerminal, data.terminal_list, promoId, out spentForProvider, out playedForProvider, SqlTrx);

          // Check promotion applicability
          ret = CheckPromotionApplicable(SqlTrx, promoId, AccountId, true, accountFlags, ref cashIn, spentForProvider, playedForProvider, ref numTokens, ref data,
                                         out PromotionReward, out wonLock, out spentUsed, WGDB.Now);
        }

        // Only OK and REDUCED_REWARD qualify, and a reduced reward competes at its capped value.
        if (ret == PROMOTION_STATUS.PROMOTION_OK || ret == PROMOTION_STATUS.PROMOTION_REDUCED_REWARD)
        {
          // A non-zero wonLock excludes the candidate. CalculateReward sets ±0.0001 when won lock
          // is configured at zero or below, so that case is excluded too. The strict comparison
          // keeps the first of equal rewards and never lets a zero reward win.
          if (wonLock == 0 && bestReward < PromotionReward)
          {
            bestPromotionId = promoId;
            bestReward = PromotionReward;
            bestSpentUsed = spentUsed;
          }
        }
      } // FOR EACH

      PromotionId = bestPromotionId;
      Reward = bestReward;
      SpentUsed = bestSpentUsed;
    } // GetBestApplicablePromotionPerRecharge

    /// <summary>
    /// When Features.PromotionMode is on, keeps only the rows of the first credit-type group in
    /// Credits.PromotionOrder that has any row, and marks all others Deleted. Example: order
    /// "RE:NR:PO" with rows of types 1, 3 and 4 keeps the type 3 row and deletes the other two.
    /// When no group matches, nothing is deleted. Deleted rows stay in the table until
    /// AcceptChanges, so readers must check RowState.
    /// </summary>
    private static void PurgeAutomaticalPromotion(ref DataTable dt)
    {
      if (!GeneralParam.GetBoolean("Features", "PromotionMode", false))
      {
        return;
      }

      // Keep only the promotions of the first credit type (by configured order) that has any promotion
      foreach (String _order in GeneralParam.GetString("Credits", "PromotionOrder", "NR:RE:PO").Split(':'))
      {
        if (AnyPromotionType(_order, dt))
        {
          DeletePromotionDateTable(_order, ref dt);

          return;
        }
      }
    } // PurgeAutomaticalPromotion

    /// <summary>
    /// Marks Deleted every row whose PM_CREDIT_TYPE is outside the group named by ord. Rows filled
    /// by a data adapter are Unchanged, so Delete only marks them and the foreach can carry on.
    /// </summary>
    private static void DeletePromotionDateTable(String ord, ref DataTable dt)
    {
      foreach (DataRow _row in dt.Rows)
      {
        if (!ValidateCreditTypeValue((Int32)_row["PM_CREDIT_TYPE"], ord))
        {
          _row.Delete();
        }
      }
    } // DeletePromotionDateTable

    /// <summary>
    /// True when at least one row's credit type belongs to the group named by ord; the loop stops
    /// at the first match.
    /// </summary>
    private static Boolean AnyPromotionType(String ord, DataTable dt)
    {
      Boolean _found = false;

      foreach (DataRow _row in dt.Rows)
      {
        if (ValidateCreditTypeValue((Int32)_row["PM_CREDIT_TYPE"], ord))
        {
          _found = true;
          break;
        }
      }

      return _found;
    } // AnyPromotionType

    /// <summary>
    /// Maps a PromotionOrder code to credit-type values: NR to 1, 2 or 7, RE to 3, and PO to 4. Any
    /// other code matches nothing. These values need to agree with the CASE in
    /// GetOrderByAutomaticPromotions, which ranks types 1 to 4.
    /// </summary>
    private static Boolean ValidateCreditTypeValue(Int32 creditType, String ord)
    {
      Boolean _valid = false;

      switch (ord)
      {
        case "NR":
          _valid = creditType == 1 || creditType == 2 || creditType == 7;
          break;

        case "RE":
          _valid = creditType == 3;
          break;

        case "PO":
          _valid = creditType == 4;
          break;

        default:
          break;
      }

      return _valid;
    } // ValidateCreditTypeValue

    /// <summary>
    /// Behaves as LoadPromotionData false, so the account flags are read.
    /// </summary>
    public static void GetBestApplicablePromotionPerRecharge(Int64 AccountId, Currency AmountToAdd, Misc.PromotionKind PromotionKind, out Int64 PromotionId, out Currency Reward, out Currency SpentUsed, SqlTransaction SqlTrx)
    {
      GetBestApplicablePromotionPerRecharge(AccountId, AmountToAdd, PromotionKind, false, out PromotionId, out Reward, out SpentUsed, SqlTrx);
    }

    /// <summary>
    /// Makes the same selection as GetBestApplicablePromotionPerRecharge for the Recharge kind. It
    /// always reads account flags and does not apply the PromotionMode credit-type purge.
    /// </summary>
    public static void GetBestApplicablePromotion(Int64 accountId, Currency amountToAdd, out Int64 promotionId, out Currency reward, out Currency spentUsed, SqlTransaction transaction)
    {
      promotionId = 0;
      reward = 0;
      spentUsed = 0;

      // check account has promotion for email validation pending
      if (PromotionBlockedForEmailValidation(transaction, accountId))
      {
        return;
      }

      // Read List of candidate Promotions
      PROMOTION_STATUS results;
      DataTable PromoBlocked = new DataTable();

      DataTable hasRewardPromo = GetApplicablePromotionList(accountId, "None", Misc.PromotionKind.Recharge, out results, transaction, ref PromoBlocked, false, 0);

      // none candidate promotions
      if (hasRewardPromo.Rows.Count == 0)
      {
        return;
      }

      // Get DataTable with Remaining and Played DATA by Provider & Terminal for current account.
      DataTable remainingSpentPlayedPerTerminal = AccountRemainingDataPerTerminal(accountId, transaction);
      
      // Read account Flags
      DataTable accountFlags;
      // A failed flags read ends the search with zeros instead of judging promotions without
      // flags.
      if (!GetActiveFlags(accountId, transaction, out accountFlags))
      {
        return;
      }

      Int64 bestPromotionId = 0;
      Currency bestReward = 0;
      Currency bestSpentUsed = 0;

      // Check advisable promotions
      foreach (DataRow dataRow in hasRewardPromo.Rows)
      {
        Int64 dataRowpromoId = (Int64)dataRow["PM_PROMOTION_ID"];

        if(dataRowpromoId == 0)
        {
          continue;
        }

        // default values
        Currency cashIn = amountToAdd;
        Int32 numTokens = 0;   // this value is changed by according to account data in function CheckPromotionApplicable
        Currency PromotionReward = 0;
        Currency promotionSpentUsed = 0;
        Currency wonLock = 0;

        // Get Promotion settings
        TYPE_PROMOTION_DATA promoData = new TYPE_PROMOTION_DATA();

        if (!ReadPromotionData(transaction, dataRowpromoId, promoData))
        {
          Log.Error("GetBestApplicablePromotion. Promotion not found: " + dataRowpromoId + ".");

          results = PROMOTION_STATUS.PROMOTION_NOT_FOUND;
        }
        else
        {
          if (promoData.special_permission != PROMOTION_SPECIAL_PERMISSION.PROMOTION_SPECIAL_PERMISSION_NOT_SET)
          {
            //We only want to recover normal promotions here.
            continue;
          }

          // Check promotion applicability
          Currency spentForProvider;
          Currency playedForProvider;
          CaculateDataByTerminal(remainingSpentPlayedPerTerminal, promoData.terminal_list, dataRowpromoId, out spentForProvider, out playedForProvider, transaction);

          results = CheckPromotionApplicable(transaction, dataRowpromoId, accountId, true, accountFlags, ref cashIn, spentForProvider, playedForProvider, ref numTokens, ref promoData,
                                             out PromotionReward, out wonLock, out promotionSpentUsed, WGDB.Now);
        }

        if (results == PROMOTION_STATUS.PROMOTION_OK || results == PROMOTION_STATUS.PROMOTION_REDUCED_REWARD)
        {
          if (wonLock == 0 && bestReward < PromotionReward)
          {
            bestPromotionId = dataRowpromoId;
            bestReward = PromotionReward;
            bestSpentUsed = promotionSpentUsed;
          }
        }
      } // FOR EACH

      promotionId = bestPromotionId;
      reward = bestReward;
      spentUsed = bestSpentUsed;

    } // GetBestApplicablePromotion

    /// <summary>
    /// Returns the id of a promotion of type AUTOMATIC_PRIZE_PCT_RECHARGE, or 0 when none exists or
    /// the query fails. With several such promotions the first returned row is used, and because
    /// the query has no ORDER BY, which one that is is not fixed. The other selected columns are
    /// not read.
    /// </summary>
    public static Int64 Get_PromotionPctRecharge(SqlTransaction SqlTrx)
    {
      Int64 promId;

      try
      {
        StringBuilder _str_sql;
        _str_sql = new StringBuilder();

        _str_sql.AppendLine("  SELECT   CAST(NULL AS VARBINARY) AS IMAGE                   ");
        _str_sql.AppendLine("         , PM_PROMOTION_ID                                    ");
        _str_sql.AppendLine("         , PM_NAME                                            ");
        _str_sql.AppendLine("         , CASE WHEN PM_WON_LOCK IS NULL THEN 0 ELSE 1 END    ");
        _str_sql.AppendLine("    FROM   PROMOTIONS                                         ");
        _str_sql.AppendLine("   WHERE   PM_TYPE    = @pType                                ");

        using (SqlCommand _pctCommand = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _pctCommand.Parameters.Add("@pType", SqlDbType.Int).Value = PROMOTION_TYPE.AUTOMATIC_PRIZE_PCT_RECHARGE;

          using (DataSet ds = new DataSet())
          {
            using (SqlDataAdapter _sql_da_pd = new SqlDataAdapter(_pctCommand))
            {
              _sql_da_pd.Fill(ds);

              if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
              {
                promId = (Int64)ds.Tables[0].Rows[0]["PM_PROMOTION_ID"];

                return promId;
              }
            }
          }
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return 0;

    }/* Get_PromotionPctRecharge */

    /// <summary>
    /// Sets Status to PROMOTION_OK and delegates with no credit-type restriction; the callee
    /// assigns Status again.
    /// </summary>
    public static DataTable GetApplicablePromotionList(Int64 AccountId,
                                       String NoPromotionStr,
                                       Misc.PromotionKind PromotionKind,
                                       out Promotion.PROMOTION_STATUS Status,
                                       SqlTransaction SqlTrx,
                                       ref DataTable DtBlockedPromotion,
                                       Boolean BonusSpin = false,
                                       Int64 PromotionId = 0)
    {
      Status = PROMOTION_STATUS.PROMOTION_OK;
      return GetApplicablePromotionList(AccountId, NoPromotionStr, null, PromotionKind, out Status, SqlTrx, ref DtBlockedPromotion, BonusSpin, PromotionId);
    }

    /// <summary>
    /// Selects the enabled, in-date manual and preassigned promotions, plus the bonus-spin types
    /// when BonusSpin is set, narrowed by credit type and promotion kind. It appends a placeholder
    /// row with id 0 and hands the set to ProcessPromotions, which drops what this account cannot
    /// take. Returns the accepted rows, or null after logging when anything throws.
    /// DtBlockedPromotion is replaced by a fresh table listing each refusal.
    /// </summary>
    public static DataTable GetApplicablePromotionList(Int64 AccountId,
                                       String NoPromotionStr,
                                       List<ACCOUNT_PROMO_CREDIT_TYPE> SelectedCreditType,
                                       Misc.PromotionKind PromotionKind,
                                       out Promotion.PROMOTION_STATUS Status,
                                       SqlTransaction SqlTrx,
                                       ref DataTable DtBlockedPromotion,
                                       Boolean BonusSpin = false,
                                       Int64 PromotionId = 0)
    {
      Status = PROMOTION_STATUS.PROMOTION_OK;
      String _typePromoSpin;

      _typePromoSpin = "";

      try
      {

        // check account has promotion for email validation pending
        if (PromotionBlockedForEmailValidation(SqlTrx, AccountId))
        {
          // An email-blocked account gets an always-false condition, so the query yields only the
          // placeholder row.
          _typePromoSpin = " AND 1 = 2";
        }

        StringBuilder _str_sql;
        _str_sql = new StringBuilder();

        _str_sql.AppendLine("  SELECT   CAST(NULL AS VARBINARY) AS IMAGE                       ");
        _str_sql.AppendLine("         , PM_PROMOTION_ID                                        ");
        _str_sql.AppendLine("         , PM_NAME                                                ");
        _str_sql.AppendLine("         , CASE WHEN PM_WON_LOCK IS NULL THEN 0 ELSE 1 END  AS PM_WON_LOCK ");
        // The fifth column is a rank for the automatic kinds and plain PM_CREDIT_TYPE otherwise.
        // GetOrderByAutomaticPromotions builds both this expression and the trailing ORDER BY.
        _str_sql.AppendLine("         , " + GetOrderByAutomaticPromotions(false, PromotionKind) + "  AS  AUTOMATIC_ASSIGNATION_ORDER ");
        _str_sql.AppendLine("         , PM_CREDIT_TYPE                                         ");
        _str_sql.AppendLine("    FROM   PROMOTIONS                                             ");
        _str_sql.AppendLine("   WHERE   " + GetPromotionTypeWhere(BonusSpin));
        _str_sql.AppendLine(_typePromoSpin);
        _str_sql.AppendLine("     AND    PM_ENABLED  = 1                                       ");
        _str_sql.AppendLine("     AND    GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH    ");
        _str_sql.AppendLine(GetCreditTypesWhere(SelectedCreditType));
        _str_sql.AppendLine(GetPromotionKindWhere(PromotionKind));
        // The placeholder row carries id 0 and a blank name. CheckAllPromotionsBlocks renames it
        // with NoPromotionStr and always accepts it.
        _str_sql.AppendLine("   UNION ALL ");
        _str_sql.AppendLine("   SELECT   CAST(NULL AS VARBINARY), 0, ' ', 0, 0, 0 ");
        _str_sql.AppendLine(GetOrderByAutomaticPromotions(true, PromotionKind));

        using (DataSet dataSet = new DataSet())
        {
          using (SqlCommand cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
          {
            // AUX
            cmd.Parameters.Add("@pTypeManual", SqlDbType.Int).Value = PROMOTION_TYPE.MANUAL;
            cmd.Parameters.Add("@pTypePreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.PREASSIGNED;
            cmd.Parameters.Add("@pTypeMSPreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;

            // The bonus-spin parameters are added only when the WHERE clause from
            // GetPromotionTypeWhere refers to them.
            if (BonusSpin)
            {
              cmd.Parameters.Add("@pTypeBonusSpinReward", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_REWARD;
              cmd.Parameters.Add("@pTypeBonusSpinPlay", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_PLAY;
              cmd.Parameters.Add("@pTypeBonusSpinCashBack", SqlDbType.Int).Value = PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
            }

            using (SqlDataAdapter sqlDA = new SqlDataAdapter(cmd))
            {
              sqlDA.Fill(dataSet);
              // Both ends of the check range are the current database time, so each promotion is
              // judged at this instant.
              return ProcessPromotions(AccountId, NoPromotionStr, ref Status, SqlTrx, dataSet, WGDB.Now, WGDB.Now, ref DtBlockedPromotion, PromotionId);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return null;
      }
    } // GetApplicablePromotionList

    /// <summary>
    /// Builds the parenthesised OR list of allowed PM_TYPE parameters. The parentheses keep these
    /// ORs from binding with the AND conditions that follow in the caller's query.
    /// </summary>
    private static String GetPromotionTypeWhere(Boolean BonusSpin)
    {
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine("      PM_TYPE = @pTypeManual          ");
      _sb.AppendLine("  OR  PM_TYPE = @pTypePreassigned     ");
      _sb.AppendLine("  OR  PM_TYPE = @pTypeMSPreassigned     ");

      if (BonusSpin)
      {
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinCashBack ");
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinReward   ");
        _sb.AppendLine("  OR  PM_TYPE = @pTypeBonusSpinPlay     ");
      }
      return String.Format(" ( {0} ) ", _sb.ToString());
    }

    /// <summary>
    /// The four automatic kinds. Only these get a credit-type ranking in
    /// GetOrderByAutomaticPromotions.
    /// </summary>
    private static Boolean IsAutomaticPromotion(Misc.PromotionKind PromotionKind)
    {
      return PromotionKind == Misc.PromotionKind.AutoPromotionCashierOut ||
             PromotionKind == Misc.PromotionKind.AutoPromotionCashierIn ||
             PromotionKind == Misc.PromotionKind.AutoPromotionMobiBankIn ||
             PromotionKind == Misc.PromotionKind.AutoPromotionPromoBoxIn;
    }

    /// <summary>
    /// Returns extra AND conditions per kind. Recharge keeps promotions with a cash-in requirement
    /// and ExcludeRecharge keeps those without one. The automatic kinds also require their matching
    /// PM_AUTOMATICALLY_* flag. Any, and every unlisted kind, adds nothing.
    /// </summary>
    private static String GetPromotionKindWhere(Misc.PromotionKind PromotionKind)
    {
      // WHERE

      StringBuilder _sb = new StringBuilder();
      switch (PromotionKind)
      {
        case Misc.PromotionKind.Recharge:
          // Cash in OR Minimum cash in reward ( only automatic preassigned promotions)
          _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN ,0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 ) ");
          break;

        case Misc.PromotionKind.ExcludeRecharge:
          // Promotions without cash in requirements
          _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) <= 0  AND ISNULL(PM_MIN_CASH_IN, 0)  <= 0 ) ");
          break;

        // Uses the literal types 9 and 0, which PROMOTION_TYPE names PREASSIGNED and MANUAL. It
        // excludes promotions flagged for automatic assignment and promotions linked to a promo
        // game.
        case Misc.PromotionKind.AutoPromotionCashierOut:
          _sb.AppendLine("AND(PM_TYPE = 9");
          _sb.AppendLine("OR(PM_TYPE = 0 AND ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0)");
          _sb.AppendLine("OR(PM_TYPE = 0 AND ISNULL(PM_CASH_IN, 0) = 0 AND ISNULL(PM_MIN_CASH_IN, 0) = 0))");
          _sb.AppendLine("AND ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 0");
          _sb.AppendLine("AND ISNULL(PM_PROMOGAME_ID, 0) = 0");

          break;

        case Misc.PromotionKind.AutoPromotionCashierIn:
          _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0) ");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1)");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_CASHIER, 0) = 1)");
          break;

        case Misc.PromotionKind.AutoPromotionMobiBankIn:
          // Cash in OR Minimum cash in reward ( only automatic preassigned promotions)
          _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 ) ");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_SASHOST, 0) = 1 )");
          break;
        case Misc.PromotionKind.AutoPromotionPromoBoxIn:
          // Cash in OR Minimum cash in reward ( only automatic preassigned promotions)
          _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 ) ");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )");
          _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_PROMOBOX, 0) = 1 )");
          break;

        case Misc.PromotionKind.Any:
        default:
          break;
      }

      return _sb.ToString();
    }

    /// <summary>
    /// Returns an "AND PM_CREDIT_TYPE IN" clause for the selected types, or an empty string for
    /// null or empty input, so no filter applies. The values are written into the SQL text as
    /// integers, not as parameters. Example: two types with values 3 and 4 give "AND PM_CREDIT_TYPE
    /// IN ( 3, 4 )".
    /// </summary>
    private static String GetCreditTypesWhere(List<ACCOUNT_PROMO_CREDIT_TYPE> SelectedCreditType)
    {
      StringBuilder _sb = new StringBuilder();
      String _formatCreditType = String.Empty;
      
      if (SelectedCreditType == null || SelectedCreditType.Count == 0)
      {
        return String.Empty;
      }

      // Loop needs for different types of points
      foreach (ACCOUNT_PROMO_CREDIT_TYPE _cretType in SelectedCreditType)
      {
        // The format switches after the first item, because _formatCreditType is non-empty from
        // then on.
        _formatCreditType = (String.IsNullOrEmpty(_formatCreditType)) ? FIRST_CREDIT_TYPE_FORMAT : NEXT_CREDIT_TYPE_FORMAT;

        _sb.Append(String.Format(_formatCreditType, (Int32)_cretType));
      }

      return String.Format("     AND   PM_CREDIT_TYPE IN ( {0} )", _sb.ToString());
    }

    /// <summary>
    /// For non-automatic kinds, returns PM_CREDIT_TYPE as the select expression and ORDER BY
    /// PM_NAME as the trailer. For automatic kinds, returns a CASE that ranks credit types 1 to 4
    /// from the Credits.PromotionOrder mapping, prefixed with ORDER BY when withOrderBy is set, so
    /// the same CASE serves as both the column and the sort key.
    /// </summary>
    private static String GetOrderByAutomaticPromotions(Boolean withOrderBy, Misc.PromotionKind PromotionKind)
    {
      // ORDER BY
      StringBuilder _sb = new StringBuilder();

      String _promotionOrder;
      _promotionOrder = GeneralParam.GetString("Credits", "PromotionOrder");

      Dictionary<String, String> _creditTypeOrdinationList;
      String _assignOrder;
      String[] _creditTypesByValues;

      // Default ranks, used when the configured order is not in the mapping; they equal the
      // NR:RE:PO entry.
      _creditTypesByValues = new String[] { "1", "1", "2", "3" };

      _assignOrder = "";

      _creditTypeOrdinationList = InitializeCreditTypeOrdinationList();

      // Order depends on only Automatic Assignation
      if (!IsAutomaticPromotion(PromotionKind))
      {
        if (!withOrderBy)
        {
          return "PM_CREDIT_TYPE";
        }
        else
        {
          return "ORDER BY PM_NAME";
        }
      }

      if (withOrderBy)
      {
        _sb.AppendLine(" ORDER BY ");
      }

      // The configured order is upper-cased before the lookup. Example: "re:nr:po" becomes
      // "RE:NR:PO" and yields ranks 2,2,1,3, so type 3 sorts first, then types 1 and 2, then type
      // 4.
      if (_creditTypeOrdinationList.TryGetValue(_promotionOrder.ToUpper(), out _assignOrder))
      {
        _creditTypesByValues = _assignOrder.Split(',');
      }

      // Types outside 1 to 4 keep their own value as their rank.
      _sb.AppendLine("  CASE PM_CREDIT_TYPE ");
      _sb.AppendLine("    WHEN 1 THEN " + _creditTypesByValues[0]);
      _sb.AppendLine("    WHEN 2 THEN " + _creditTypesByValues[1]);
      _sb.AppendLine("    WHEN 3 THEN " + _creditTypesByValues[2]);
      _sb.AppendLine("    WHEN 4 THEN " + _creditTypesByValues[3]);
      _sb.AppendLine("    ELSE PM_CREDIT_TYPE ");
      _sb.AppendLine("  END ");

      return _sb.ToString();
    }

    /// <summary>
    /// Maps each PromotionOrder permutation to the ranks of credit types 1, 2, 3 and 4, in that
    /// order. Types 1 and 2 always share a rank, matching their shared NR group in
    /// ValidateCreditTypeValue. The group named first gets the lowest rank.
    /// </summary>
    private static Dictionary<String, String> InitializeCreditTypeOrdinationList()
    {
      return new Dictionary<string, string>()
      {
        {"NR:RE:PO", "1,1,2,3"},
        {"NR:PO:RE", "1,1,3,2"},
        {"RE:NR:PO", "2,2,1,3"},
        {"RE:PO:NR", "3,3,1,2"},
        {"PO:NR:RE", "2,2,3,1"},
        {"PO:RE:NR", "3,3,2,1"}
      };
    }

    /// <summary>
    /// Answers whether the recharges not yet promoted in the last numHours would raise the reward
    /// of any candidate promotion on this terminal. For each candidate it computes the reward with
    /// zero cash-in and again with the unpromoted recharge total, and returns true at the first
    /// promotion where the second exceeds the first. It returns false when email validation blocks
    /// promotions, flags cannot be read, there is nothing to add, no candidate improves, or an
    /// exception is logged.
    /// </summary>
    public static Boolean GetAccountCanApplyRechargesPromotion(Int32 terminalId, Int64 accountId, Int32 numHours, SqlTransaction transaction)
    {
      DateTime now = WGDB.Now;
      Currency PromotionReward;
      Currency amountToAdd;
      Int32 selectTo;
      Currency wonLock;
      Currency customerBalance;
      Currency spent;
      Currency spentUsed;
      Currency remaining;
      DataTable accountFlags;

      selectTo = 0;

      try
      {
        // check account has promotion for email validation pending
        if (PromotionBlockedForEmailValidation(transaction, accountId))
        {
          return false;
        }

        // Read account Flags
        if (!GetActiveFlags(accountId, transaction, out accountFlags))
        {
          return false;
        }

        // Get DataTable with Remaining and Played DATA by Provider & Terminal for current account.
        DataTable remainingSpentPlayedPerTerminal;
        remainingSpentPlayedPerTerminal = AccountRemainingDataPerTerminal(accountId, transaction);

        // Get Total Unpromotioned RE value when exists
        Currency amountTotalToAdd;
        // Only the out sum is used here; the returned table of operations is ignored. The sum
        // stays 0 on failure.
        GetLastUnpromotionedRecharges(accountId, numHours, transaction, out amountTotalToAdd);
        amountToAdd = amountTotalToAdd;

        // any amount to check
        if (amountToAdd == 0)
        {
          return false;
        }

        // Read list of Advisable Promotions
        DataTable advisablePromotions;
        advisablePromotions = GetCandidatePromotions(accountId, terminalId, transaction);

        // Check advisable promotions
        foreach (DataRow dr in advisablePromotions.Rows)
        {
          spent = 0;
          PromotionReward = 0;
          customerBalance = 0;

          // value could change if you can perform more than once a promotion, if you've put a greater amount than the minimum value
          amountToAdd = amountTotalToAdd;

          Int64 promoId;
          promoId = (Int64)dr["PM_PROMOTION_ID"];

          TYPE_PROMOTION_DATA data;
          data = new TYPE_PROMOTION_DATA();

          if (!ReadPromotionData(transaction, promoId, data))
          {
            Log.Error("GetAccountCanApplyRechargesPromotion. Promotion not found: " + promoId + ".");

            // remove Row
            advisablePromotions.Select("PM_PROMOTION_ID = " + promoId)[0].Delete();
          }

          Currency spentForProvider;
          Currency playedForProvider;
          CaculateDataByTerminal(remainingSpentPlayedPerTerminal, data.terminal_list, promoId, out spentForProvider, out playedForProvider, transaction);

          // Baseline pass with zero cash-in, so cash-in rewards do not count. selectTo passes 0
          // tokens and is shared by both calls.
          CheckPromotionApplicable(transaction, promoId, accountId, true, accountFlags, ref customerBalance, spentForProvider, playedForProvider, ref selectTo, ref data,
                                   out PromotionReward, out wonLock, out spentUsed, out remaining, now, now);
          spent = PromotionReward;

          // Second pass with the recharge total. amountToAdd can be rewritten to min_cash_in when
          // the total falls below it, which is why it is reset at the top of each iteration.
          CheckPromotionApplicable(transaction, promoId, accountId, true, accountFlags, ref amountToAdd, spentForProvider, playedForProvider, ref selectTo, ref data,
                                   out PromotionReward, out wonLock, out spentUsed, out remaining, now, now);

          // Stored on the candidate row, although this method returns only a Boolean and the table
          // is local.
          dr["PM_REWARD"] = (Decimal)PromotionReward;

          // Example: a baseline of 5 from spent and 25 with a 200 recharge differ by 20, so the
          // answer is true.
          if (PromotionReward - spent > 0)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetAccountCanApplyRechargesPromotion

    //------------------------------------------------------------------------------
    // PURPOSE: From a last unpromoted recharge, get all ready-to-be-promoted operation ids
    //          that have happened in the last hours.
    //          It asumes that for each deposit, a prize has been awarded, or there was no
    //          promotion available at the moment.
    //          Also, if the last operation is a "Cash Out" or "Transfer Credit Out", it will be ignored after the "cash out".
    //
    // PARAMS:
    //   - INPUT:
    //    - Int64: Account_id
    //    - Int32: NumHours
    //
    //   - OUTPUT:
    //    - Currency: TotalRechargesAmount
    //
    // RETURNS:
    //    DataTable
    //
    public static DataTable GetLastUnpromotionedRecharges(Int64 accountId, Int32 NumHours, SqlTransaction SqlTrx, out Currency TotalRechargesAmount)
    {
      TotalRechargesAmount = 0;
      try
      {
        // The window starts NumHours before now; NumHours 4 at 14:00 starts it at 10:00.
        DateTime limitFrom = WGDB.Now.AddHours(NumHours * -1);

        StringBuilder _sb_ao;
        _sb_ao = new StringBuilder();

        _sb_ao.AppendLine(" SELECT  AO_OPERATION_ID, AO_DATETIME, isnull (AO_AMOUNT, 0) AS AO_AMOUNT ");
        _sb_ao.AppendLine("   FROM  ACCOUNT_OPERATIONS WITH (INDEX(IX_ao_code_date_account)) ");
        _sb_ao.AppendLine("  WHERE  AO_ACCOUNT_ID = @pAccountID  ");
        // Operations count from the later of two markers inside the window: the newest operation
        // id recorded on an account promotion with a cash-in, and the newest cash-out or credit
        // transfer out. With neither present the marker is 0, and every cash-in in the window
        // counts. Only the cash-in, MB cash-in and NA cash-in codes are summed.
        _sb_ao.AppendLine("    AND  AO_OPERATION_ID >= ( SELECT  MAX(OPERATION_ID) ");
        _sb_ao.AppendLine("                                FROM ( SELECT  ISNULL (MAX(ACP_OPERATION_ID), 0) AS OPERATION_ID ");
        _sb_ao.AppendLine("                                         FROM  ACCOUNT_PROMOTIONS  WITH (INDEX(IX_acp_account_status))  ");
        _sb_ao.AppendLine("                                        WHERE  ACP_ACCOUNT_ID = @pAccountID ");
        _sb_ao.AppendLine("                                          AND  ACP_PROMO_TYPE = 0 ");
        _sb_ao.AppendLine("                                          AND  NOT ACP_CASH_IN IS NULL ");
        _sb_ao.AppendLine("                                          AND  ACP_CREATED >= @pFromDate   ");
        _sb_ao.AppendLine("                                        UNION  ");
        _sb_ao.AppendLine("                                       SELECT  ISNULL (MAX(AO_OPERATION_ID), 0)   AS OPERATION_ID  ");
        _sb_ao.AppendLine("                                         FROM  ACCOUNT_OPERATIONS WITH (INDEX(IX_ao_code_date_account)) ");
        _sb_ao.AppendLine("                                        WHERE  AO_ACCOUNT_ID = @pAccountID ");
        _sb_ao.AppendLine("                                          AND  AO_CODE IN (  @pOperationcodeCashOut, @pOperationcodeTransferCreditOut ) ");
        _sb_ao.AppendLine("                                          AND   AO_DATETIME >= @pFromDate  ");
        _sb_ao.AppendLine("                                     ) AS MAX_OPERATION_ID  ");
        _sb_ao.AppendLine("                             ) ");
        _sb_ao.AppendLine("    AND  AO_CODE IN ( @pOperationCodeCashIn, @pOperationCodeMBCashIn, @pOperationcodeNACashIn ) ");
        _sb_ao.AppendLine("    AND  AO_DATETIME >= @pFromDate ");

        DataTable _table;

        using (SqlCommand _cmd_ao = new SqlCommand(_sb_ao.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd_ao.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountId;
          _cmd_ao.Parameters.Add("@pOperationcodeCashOut", SqlDbType.BigInt).Value = OperationCode.CASH_OUT;
          _cmd_ao.Parameters.Add("@pOperationcodeTransferCreditOut", SqlDbType.BigInt).Value = OperationCode.TRANSFER_CREDIT_OUT;
          _cmd_ao.Parameters.Add("@pOperationCodeCashIn", SqlDbType.BigInt).Value = OperationCode.CASH_IN;
          _cmd_ao.Parameters.Add("@pOperationCodeMBCashIn", SqlDbType.BigInt).Value = OperationCode.MB_CASH_IN;
          _cmd_ao.Parameters.Add("@pOperationcodeNACashIn", SqlDbType.BigInt).Value = OperationCode.NA_CASH_IN;
          _cmd_ao.Parameters.Add("@pFromDate", SqlDbType.DateTime).Value = limitFrom;

          using (SqlDataAdapter _sql_da_ao = new SqlDataAdapter(_cmd_ao))
          {
            using (DataSet _ds = new DataSet())
            {
              _sql_da_ao.Fill(_ds);

              _table = _ds.Tables[0];
            }
          }

          // Compute over an empty table would return DBNull, hence the row check;
          // TotalRechargesAmount then stays 0.
          if (_table.Rows.Count > 0)
          {
            // Sum Operations Amount                    
            TotalRechargesAmount = (Currency)(Decimal)_table.Compute("Sum(AO_AMOUNT)", "");
          }
        }


        return _table;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Null on error, with the out amount left at 0.
      return null;
    } // GetLastUnpromotionedRecharges

    //------------------------------------------------------------------------------
    // PURPOSE: Get candidate promotions that can be awarded on the given terminal.
    //
    // PARAMS:
    //    - INPUT:
    //       - Int64: accountId
    //       - Int32: terminalId
    //       - SqlTransaction: SqlTrx
    //
    // RETURNS:
    //      - DataTable with the candidate promotions, null on error or unsupported terminal
    //
    private static DataTable GetCandidatePromotions(Int64 accountId, Int32 terminalId, SqlTransaction SqlTrx)
    {
      DataTable Promotions = null;
      Int32 siteId;

      // A missing or non-numeric Site.Identifier leaves siteId at 0, and that value is written
      // into the multisite filter.
      Int32.TryParse(Misc.ReadGeneralParams("Site", "Identifier"), out siteId);

      try
      {
        PROMOTION_AWARD_TARGET terminalType;

        StringBuilder _str_sql;
        _str_sql = new StringBuilder();

        _str_sql.AppendLine("  SELECT te_terminal_type ");
        _str_sql.AppendLine("    FROM terminals ");
        _str_sql.AppendLine("   WHERE te_terminal_id = @pTerminalId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = terminalId;

          int vTerminalType = 0;
          // ExecuteScalar returns null for an unknown terminal, and calling ToString on it throws;
          // the catch below logs that and the method returns null. A DBNull, non-numeric or zero
          // terminal type also returns null.
          Int32.TryParse(_sql_cmd.ExecuteScalar().ToString(), out vTerminalType);

          if (vTerminalType == 0)
          {
            return null;
          }

          // Only SAS host, PromoBox and WIN_UP terminals map to an award target. The target's
          // value is the bit mask tested against PM_AWARD_ON_PROMOBOX.
          switch ((TerminalTypes)vTerminalType)
          {
            case TerminalTypes.SAS_HOST:
              terminalType = PROMOTION_AWARD_TARGET.INTOUCH;
              break;

            case TerminalTypes.PROMOBOX:
            case TerminalTypes.WIN_UP:
              terminalType = PROMOTION_AWARD_TARGET.PROMOBOX;
              break;

            default:
              return null;
          }
        }
        
        _str_sql = new StringBuilder();


        // Check enabled multisite configurations.
        WGDB.MULTISITE_STATUS multiSiteStatus = WGDB.GetMultiSiteStatus(SqlTrx);

        _str_sql.AppendLine("  SELECT   PM_PROMOTION_ID                                         ");
        _str_sql.AppendLine("         , PM_NAME                                                 ");
        _str_sql.AppendLine("         , PM_TEXT_ON_PROMOBOX                                     ");
        _str_sql.AppendLine("         , ISNULL(PM_LARGE_RESOURCE_ID, 0) as PM_LARGE_RESOURCE_ID ");
        _str_sql.AppendLine("         , ISNULL(PM_SMALL_RESOURCE_ID, 0) as PM_SMALL_RESOURCE_ID ");
        _str_sql.AppendLine("         , ''          AS PM_DESCRIPTION                           ");
        _str_sql.AppendLine("         , PM_CREDIT_TYPE                                          ");
        _str_sql.AppendLine("         , PM_TYPE                                                 ");
        // Zeroed money columns that GetAccountAvailablePromos and
        // GetAccountCanApplyRechargesPromotion fill with the computed rewards.
        _str_sql.AppendLine("         , CAST(0.0 AS money) AS PM_REWARD                         ");
        _str_sql.AppendLine("         , CAST(0.0 AS money) AS PM_RECHARGES_REWARD               ");
        _str_sql.AppendLine("         , CAST(0.0 AS money) AS PM_AVAILABLE_LIMIT                ");
        _str_sql.AppendLine("    FROM   PROMOTIONS                                              ");
        _str_sql.AppendLine("   WHERE   ( PM_TYPE    = @pTypeManual                             ");
        _str_sql.AppendLine("          OR PM_TYPE    = @pTypePreassigned                        ");

        // When multisite config is present and enabled, allow Multisite promotions
        if (multiSiteStatus == WGDB.MULTISITE_STATUS.MEMBER_CONNECTED)
        {
          // Multisite types are offered only while the site is a connected member. The preassigned
          // multisite kind also needs this site id in its PM_ENABLED_SITES list, tested with
          // dbo.QueryCSVColumn. siteId is concatenated into the SQL text.
          _str_sql.AppendLine("          OR (PM_TYPE    = @pTypeMSPreassigned AND dbo.QueryCSVColumn(PM_ENABLED_SITES,',','" + siteId.ToString() + "', 'contains') > 0)");

          _str_sql.AppendLine("          OR PM_TYPE    = @pTypeMultiSite                        ");
        }

        _str_sql.AppendLine("     )                                                            ");
        _str_sql.AppendLine("     AND   PM_PERMISSION = 0                                       ");
        _str_sql.AppendLine("     AND   PM_ENABLED = 1                                          ");
        _str_sql.AppendLine("     AND   GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH      ");
        // A promotion qualifies only when every bit of the terminal's target is set in
        // PM_AWARD_ON_PROMOBOX.
        _str_sql.AppendLine("     AND   (PM_AWARD_ON_PROMOBOX & @_flag_pm_award) = @_flag_pm_award");

        if (TITO.Utils.IsTitoMode())
        {
          // In TITO mode, redeemable credit types are excluded unless the kiosk ticket-printing
          // parameter is on and the terminal maps to the PromoBox target.
          if (!GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false) || terminalType != PROMOTION_AWARD_TARGET.PROMOBOX)
          {
            // Not printing TITO Ticket
            _str_sql.AppendLine("   AND   PM_CREDIT_TYPE NOT IN (@pPromoRedeem, @pPromoRedeemInKind)         ");
          }
        }

        using (SqlCommand cmd = new SqlCommand(_str_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // AUX
          cmd.Parameters.Add("@pTypeManual", SqlDbType.Int).Value = PROMOTION_TYPE.MANUAL;
          cmd.Parameters.Add("@pTypePreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.PREASSIGNED;
          cmd.Parameters.Add("@pTypeMSPreassigned", SqlDbType.Int).Value = PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;
          cmd.Parameters.Add("@pTypeMultiSite", SqlDbType.Int).Value = PROMOTION_TYPE.MULTISITE_PROMOTION;
          cmd.Parameters.Add("@pPromoRedeem", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.RE;
          cmd.Parameters.Add("@pPromoRedeemInKind", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.RE2;
          cmd.Parameters.Add("@_flag_pm_award", SqlDbType.Int).Value = (Int32) terminalType;


          using (SqlDataAdapter sqlAdap = new SqlDataAdapter(cmd))
          {
            using (DataSet ds = new DataSet())
            {
              sqlAdap.Fill(ds);

              Promotions = ds.Tables[0];
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

      }

      return Promotions;
    }
    
    //------------------------------------------------------------------------------
    // PURPOSE: Get the candidate promotions of the terminal with the reward the account
    //          would receive, including the reward for the not yet promoted recharges.
    //
    // PARAMS:
    //   - INPUT:
    //    - Int32: terminalId
    //    - Int64: accountId
    //    - Int32: numHours
    //
    // RETURNS:
    //    DataRow[] ordered by reward, null on error
    //
    public static DataRow[] GetAccountAvailablePromos(Int32 terminalId, Int64 accountId, Int32 numHours, SqlTransaction transaction)
    {
      DateTime now = WGDB.Now;
      Int32 numTokens = 0;
      DataTable accountFlags;
      
      try
      {
        // check account has promotion for email validation pending
        if (PromotionBlockedForEmailValidation(transaction, accountId))
        {
          return null;
        }

        // Read account Flags
        if (!GetActiveFlags(accountId, transaction, out accountFlags))
        {
          return null;
        }

        // Get DataTable with Remaining and Played Data by Provider & Terminal for current account.
        DataTable remainingSpentPlayedPerTerminal;
        remainingSpentPlayedPerTerminal = AccountRemainingDataPerTerminal(accountId, transaction);
        
        Currency amountTotalToAdd;
        GetLastUnpromotionedRecharges(accountId, numHours, transaction, out amountTotalToAdd);

        Currency amountToAdd = amountTotalToAdd;

        DataTable candidatePromotions;
        candidatePromotions = GetCandidatePromotions(accountId, terminalId, transaction);

        // Check candidate promotions
        foreach (DataRow dataRow in candidatePromotions.Rows)
        {
          // value could change if you can perform more than once a promotion, if you've put a greater amount than the minimum value
          amountToAdd = amountTotalToAdd;

          Currency rechargesReward = 0;
          Currency promoReward = 0;
          Currency customerBalance = 0;
          Currency wonLock;
          Currency spentUsed;
          Currency remaining;

          Int64 promoId;
          promoId = (Int64)dataRow["PM_PROMOTION_ID"];

          TYPE_PROMOTION_DATA data;
          data = new TYPE_PROMOTION_DATA();

          if (!ReadPromotionData(transaction, promoId, data))
          {
            Log.Error("GetAvailableRechargesPromotions. Promotion not found: " + promoId + ".");
            
            // remove Row
            candidatePromotions.Select("PM_PROMOTION_ID = " + promoId)[0].Delete();
          }

          Currency spentForProvider;
          Currency playedForProvider;
          CaculateDataByTerminal(remainingSpentPlayedPerTerminal, data.terminal_list, promoId, out spentForProvider, out playedForProvider, transaction);

          // First pass with zero cash-in, giving the reward available without any recharge.
          // numTokens is 0 and is shared by both calls.
          CheckPromotionApplicable(transaction, promoId, accountId, true, accountFlags, ref customerBalance, spentForProvider, playedForProvider, ref numTokens, ref data,
                                   out promoReward, out wonLock, out spentUsed, out remaining, now, now);

          dataRow["PM_REWARD"] = (Decimal)promoReward;

          // 110 is MULTISITE_PROMOTION; such rows show the name of the account's grant instead of
          // the promotion's name.
          if ((Int32)dataRow["PM_TYPE"] == 110)
          {
            dataRow["PM_NAME"] = GetMultiSitePromotionName(transaction, promoId, accountId);
          }

          // When unpromoted recharges exist, PM_REWARD becomes the total including them and
          // PM_RECHARGES_REWARD holds the part due to the recharges. Example: 10 without recharges
          // and 35 with them store 35 and 25.
          if (amountToAdd > 0)
          {
            // amountToAdd is changed by this call
            CheckPromotionApplicable(transaction, promoId, accountId, true, accountFlags, ref amountToAdd, spentForProvider, playedForProvider, ref numTokens, ref data,
                                     out rechargesReward, out wonLock, out spentUsed, out remaining, now, now);
                        
            dataRow["PM_REWARD"] = (Decimal)rechargesReward;
            dataRow["PM_RECHARGES_REWARD"] = (Decimal)rechargesReward - (Decimal)promoReward;
          }

          // Rows that pay nothing either way are marked Deleted, and AcceptChanges below removes
          // them before sorting.
          if (rechargesReward == 0 && promoReward == 0)
          {
            dataRow.Delete();
          }
        }

        candidatePromotions.AcceptChanges();

        // Sorted by reward, highest first, then by PromoBox text.
        return candidatePromotions.Select("", "PM_REWARD DESC, PM_TEXT_ON_PROMOBOX");

      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return null;
      }
    } // GetAccountAvailablePromos

    /// <summary>
    /// Judges the full candidate set, not only spent-based and preassigned promotions.
    /// </summary>
    private static DataTable ProcessPromotions(Int64 accountId, String noPromotionStr, ref PROMOTION_STATUS status, SqlTransaction sqlTransaction, DataSet promotions, DateTime dateFrom, DateTime dateTo, ref DataTable DtBlockedPromotion, Int64 PromoId = 0)
    {
      return ProcessPromotions(accountId, noPromotionStr, ref status, sqlTransaction, promotions, dateFrom, dateTo, false, ref DtBlockedPromotion, PromoId);
    }

    /// <summary>
    /// Filters a candidate DataSet down to the promotions this account may see. It returns them in
    /// a table shaped like the candidate table and rebuilds DtBlockedPromotion with one row per
    /// refusal. It gathers the per-account inputs once (not-redeemable allowance, spent and played
    /// per terminal, active flags and account data) and lets CheckAllPromotionsBlocks judge each
    /// row.
    /// </summary>
    private static DataTable ProcessPromotions(Int64 accountId, String noPromotionStr, ref PROMOTION_STATUS status, SqlTransaction sqlTransaction, DataSet promotions, DateTime dateFrom, DateTime dateTo, Boolean onlyPromotionsBySpentAndPreassigned, ref DataTable DtBlockedPromotion, Int64 PromoId)
    {
      TYPE_ACCOUNT_DATA accountData;
      Boolean notRedeemableAllowed = true;
      // For a virtual account in TITO mode, the not-redeemable check, the per-terminal data and
      // the flags are all skipped. Spent and played then stay 0, and dtAccountFlags stays null, so
      // any promotion with required flags is refused.
      Boolean isVirtualAcccount = TITO.Utils.IsVirtualAccountById(accountId);

      DataTable _dt_accepted_promotions = new DataTable();

      DtBlockedPromotion = new DataTable();
      DtBlockedPromotion.Columns.Add("PROMOTION_ID");
      DtBlockedPromotion.Columns.Add("PROMOTION_NAME");
      DtBlockedPromotion.Columns.Add("ACCOUNT_ID");
      DtBlockedPromotion.Columns.Add("BLOCK_REASON");

      // Check not redeemable
      if ( !TITO.Utils.IsTitoMode() || !isVirtualAcccount )
      {
        Gift.GIFT_MSG maxAllowed = Gift.GIFT_MSG.UNKNOWN;

        if (!Accounts.CheckAddNotRedeemable(accountId, out maxAllowed))
        {
          notRedeemableAllowed = false;
        }
      }

      Boolean rewardRequested;
      // Reward columns are filled only when the candidate table has both PM_REWARD and
      // PM_AVAILABLE_LIMIT. The same condition makes CheckPromotionApplicable compute amounts.
      rewardRequested = promotions.Tables[0].Columns.Contains("PM_REWARD") && promotions.Tables[0].Columns.Contains("PM_AVAILABLE_LIMIT");

      Currency spent;

      // Get DataTable with Remaining and Played Data by Provider & Terminal for current account.
      DataTable dtDataTerminal = null;
      DataTable dtAccountFlags = null;
      if ( !TITO.Utils.IsTitoMode() || !isVirtualAcccount )
      {
        // The per-terminal table is read only when there is at least one candidate row.
        if (promotions.Tables[0].Rows.Count > 0)
        {
          dtDataTerminal = AccountRemainingDataPerTerminal(accountId, sqlTransaction);
        }
        else
        {
          dtDataTerminal = null;
        }

        // Read account Flags
        if (!GetActiveFlags(accountId, sqlTransaction, out dtAccountFlags))
        {
          // A flags read failure is only logged, and the table left by GetActiveFlags is still
          // used.
          Log.Warning("ProcessPromotions.GetActiveFlags  Error ocurred in reading from account_flags. AccountId:" + accountId + ".");
        }
      }
      spent = 0;

      // Read account data
      if (!ReadAccountData(sqlTransaction, accountId, out accountData))
      {
        // An unreadable account returns an empty table with no columns, not the candidate schema.
        return new DataTable();
      }

      CheckAllPromotionsBlocks(accountId, noPromotionStr, ref status, sqlTransaction, promotions, dateFrom, dateTo, onlyPromotionsBySpentAndPreassigned, ref DtBlockedPromotion, accountData, notRedeemableAllowed, isVirtualAcccount,
                               ref _dt_accepted_promotions, rewardRequested, ref spent, dtDataTerminal, dtAccountFlags, PromoId);

      // It has at least one valid promotion
      if (_dt_accepted_promotions.Rows.Count > 1)
      {
        // When present, the id-0 placeholder row is always accepted, so more than one accepted row
        // means a real promotion passed. Otherwise status keeps whatever the per-promotion checks
        // set.
        status = PROMOTION_STATUS.PROMOTION_OK;
      }

      return _dt_accepted_promotions;
    } // ProcessPromotions

    /// <summary>
    /// Clones the candidate schema into the accepted table and routes every row. The id-0
    /// placeholder is renamed and accepted without checks, and every other row goes to
    /// CheckPromotionBlockByPromoId. When PromotionId is non-zero, only that promotion and the
    /// placeholder are considered; other rows are neither accepted nor listed as blocked.
    /// </summary>
    private static void CheckAllPromotionsBlocks(Int64 accountId
                                         , String noPromotionStr
                                         , ref PROMOTION_STATUS status
                                         , SqlTransaction sqlTransaction
                                         , DataSet promotions
                                         , DateTime dateFrom
                                         , DateTime dateTo
                                         , Boolean onlyPromotionsBySpentAndPreassigned
                                         , ref DataTable Dt_PromoBlocked
                                         , TYPE_ACCOUNT_DATA accountData
                                         , Boolean notRedeemableAllowed
                                         , Boolean isVirtualAcccount
                                         , ref DataTable _dt_accepted_promotions
                                         , Boolean rewardRequested
                                         , ref Currency spent
                                         , DataTable dtDataTerminal
                                         , DataTable dtAccountFlags
                                         , Int64 PromotionId = 0)
    {

      // PREPARE NEW PROMOTION TABLE
      _dt_accepted_promotions = promotions.Tables[0].Clone();

      // LOOP ALL CANDIDATE PROMOTIONS
      foreach (DataRow row in promotions.Tables[0].Rows)
      {
        DataRow newrow = null;
        Int64 promoId = Convert.ToInt64(row["PM_PROMOTION_ID"]);

        // CASHIER PROMOTION "NoPromoCard" -> pm_promotion_id is 0 in this cases
        if (promoId == 0)
        {
          // The new name is written on the source row before ImportRow copies it.
          row["PM_NAME"] = noPromotionStr;
          newrow = row;
          _dt_accepted_promotions.ImportRow(newrow);
        }
        else if(PromotionId==promoId || PromotionId==0)
        {
          CheckPromotionBlockByPromoId(sqlTransaction, 
                                       accountId, 
                                       promoId, 
                                       accountData, 
                                       notRedeemableAllowed, 
                                       onlyPromotionsBySpentAndPreassigned, 
                                       isVirtualAcccount, 
                                       dtDataTerminal, 
                                       ref spent, 
                                       rewardRequested, 
                                       dtAccountFlags, 
                                       dateFrom, 
                                       dateTo, 
                                       row, 
                                       ref status, 
                                       ref _dt_accepted_promotions, 
                                       ref Dt_PromoBlocked);
        }
      } // for each promotion

    } // CheckAllPromotionsBlocks

    /// <summary>
    /// Decides whether one candidate row is accepted or blocked. It reads the promotion with the
    /// account id, derives spent and played for its terminals, runs CheckPromotionApplicable with
    /// the cached account data, and maps the status to a show or hide decision. Visibility rules
    /// outside the status (VIP, won lock in TITO, zero reward, minimum cash-in in spent-only mode)
    /// can hide a row whose status is OK, and the blocked row then records PROMOTION_OK as its
    /// reason.
    /// </summary>
    private static void CheckPromotionBlockByPromoId(SqlTransaction sqlTransaction
                                                     , Int64 accountId
                                                     , Int64 promoId
                                                     , TYPE_ACCOUNT_DATA accountData
                                                     , Boolean notRedeemableAllowed
                                                     , Boolean onlyPromotionsBySpentAndPreassigned
                                                     , Boolean isVirtualAcccount
                                                     , DataTable dtDataTerminal
                                                     , ref Currency spent
                                                     , Boolean rewardRequested
                                                     , DataTable dtAccountFlags
                                                     , DateTime dateFrom
                                                     , DateTime dateTo
                                                     , DataRow row
                                                     , ref PROMOTION_STATUS status
                                                     , ref DataTable _dt_accepted_promotions
                                                     , ref DataTable Dt_PromoBlocked)
    {
      Currency consumedBalance = 0;
      Int32 numTokens = 0;
      Boolean okToShow;
      DataRow newrow;
      PROMOTION_STATUS ret;

      TYPE_PROMOTION_DATA promoData = new TYPE_PROMOTION_DATA();

      // Passing the account id adds the once-per-gaming-day check, so a promotion already granted
      // today under a journey limit reads as not found.
      Boolean read = ReadPromotionData(sqlTransaction, promoId, promoData, accountId, 0);

      okToShow = true;

      if (!read)
      {
        // The not-found message is logged only in this configuration; otherwise a read failure is
        // silent here. Either way, the promotion is blocked as PROMOTION_NOT_FOUND.
        if (accountId == 0 && !GeneralParam.GetBoolean("Features", "PromotionMode", false)
                              && !GeneralParam.GetBoolean("Cashier", "AutomaticallyAssignPromotion", false))
        {
          Log.Error("PopulatePromotionsGrid. Promotion not found: " + promoId + ".");
        }

        ret = PROMOTION_STATUS.PROMOTION_NOT_FOUND;
      }
      else  // Promo is existing
      {
        // check VIP flag
        if ( !Misc.IsVIP(accountData.is_vip, promoData.is_vip) )
        {
          // Hiding does not stop evaluation: the applicability check still runs and can still
          // update status and the reward columns.
          okToShow = false;
        }

        // Avoid select promotions with credit WON in Floor Mode
        if (promoData.won_lock_enabled && TITO.Utils.IsTitoMode())
        {
          okToShow = false;
        }

        // Avoid select promotions with credit NR1 if account is not allowed
        if (promoData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.NR1
            && !notRedeemableAllowed)
        {
          // NR1 promotions for accounts that may not add not-redeemable credit skip the
          // applicability check, and the status switch below reports the refusal.
          ret = PROMOTION_STATUS.PROMOTION_ACCT_NO_REDEEMABLE;
        }
        else
        {
          // Only show promotions by spent and preassigned
          if (onlyPromotionsBySpentAndPreassigned
              && promoData.min_cash_in != 0)
          {
            // In the spent-and-preassigned-only mode, any promotion with a minimum cash-in is
            // hidden.
            okToShow = false;
          }

          Currency playedForProvider = 0;

          // if credit selected is won and isn't a virtual account, the promotion doesn't require play user
          if ( !TITO.Utils.IsTitoMode() || !isVirtualAcccount ) 
          {
            // spent is the ref parameter shared by every row of the list, and this call overwrites
            // it for the current promotion. In the TITO virtual case it keeps the value it entered
            // with, which starts at 0.
            CaculateDataByTerminal(dtDataTerminal, promoData.terminal_list, promoId, out spent, out playedForProvider, sqlTransaction);
          }

          Int32 quantityForMinCashIn = 1;
          Currency maxReward;
          Currency wonLock;
          Currency spentUsed;
          Currency remaining;

          // consumedBalance starts at 0, so cash-in rewards are judged as if nothing had been
          // recharged. With rewardRequested true and a min_cash_in above 0, this makes the status
          // PROMOTION_BELOW_MINIMUM, which the switch below hides. With rewardRequested false,
          // maxReward stays 0.
          ret = CheckPromotionApplicable(sqlTransaction, promoId, accountId, rewardRequested, dtAccountFlags, ref consumedBalance, spent, playedForProvider,
                                         ref numTokens, ref promoData, out maxReward, out wonLock, out spentUsed, out remaining, dateFrom, dateTo, ref quantityForMinCashIn, accountData);

          if (rewardRequested)
          {
            // A promotion that would pay nothing now is hidden, though its reward columns are
            // still written.
            if ((Decimal)maxReward == 0)
            {
              okToShow = false;
            }

            row.BeginEdit();

            row["PM_REWARD"] = (Decimal)maxReward;
            // remaining is Decimal.MaxValue when no limit is configured and 0 after an early
            // rejection; it is written to the row unchanged.
            row["PM_AVAILABLE_LIMIT"] = (Decimal)remaining;

            row.EndEdit();
          }

        }
      }

      // Maps the status to visibility and to the list-wide status. Anonymous and no-redeemable
      // raise status from OK or HAS_PRIZE, and HAS_PRIZE raises it only from OK, so the first such
      // problem found is the one kept. Every other non-success status hides the row without
      // touching status.
      switch (ret)
      {
        case PROMOTION_STATUS.PROMOTION_OK:
        case PROMOTION_STATUS.PROMOTION_OK_MODIFIED_AMOUNTS:
          break;
        // A reduced reward is shown only when reward columns are being filled, so the row displays
        // the capped amount.
        case PROMOTION_STATUS.PROMOTION_REDUCED_REWARD:
          if (!rewardRequested)
          {
            okToShow = false;
          }
          break;
        case PROMOTION_STATUS.PROMOTION_ACCT_ANONYMOUS:
        case PROMOTION_STATUS.PROMOTION_ACCT_NO_REDEEMABLE:
          if (status == PROMOTION_STATUS.PROMOTION_OK || status == PROMOTION_STATUS.PROMOTION_ACCT_HAS_PRIZE)
          {
            status = ret;
          }
          okToShow = false;
          break;
        case PROMOTION_STATUS.PROMOTION_ACCT_HAS_PRIZE:
          if (status == PROMOTION_STATUS.PROMOTION_OK)
          {
            status = ret;
          }
          okToShow = false;
          break;
        case PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED:
          okToShow = false;
          break;

        default:
          // Do not allow to select promotions which has an error !!!
          okToShow = false;
          break;
      }



      // All promotions were processed (OK), is the STATUS OK to add the promotion?
      if (okToShow)
      {
        newrow = row;

        _dt_accepted_promotions.ImportRow(newrow);
      }
      else
      {
        // Columns 1 and 2 are taken by position; in GetApplicablePromotionList's layout they are
        // the id and the name. The reason recorded is the status name.
        Dt_PromoBlocked.Rows.Add(new Object[] { row[1], row[2], accountId, ret.ToString()});

      }

    } // CheckPromotionBlockByPromoId

    // PURPOSE: Compare two periods of dates
    //
    //  PARAMS:
    //      - INPUT: 
    //            - DateTime: period1Start, period1End
    //            - DateTime: period2Start, period2End
    //
    // RETURNS:
    //      - 0: invalid periods or no overlap
    //      - 1: period1 starts first and ends inside period2
    //      - 2: period2 starts first and ends inside period1
    //      - 3: period2 is inside period1
    //      - 4: period1 is inside period2
    public static Int32 CheckDatePeriods(DateTime period1Start, DateTime period1End, DateTime period2Start, DateTime period2End)
    {
      // Reversed ranges never overlap.
      if (period1Start > period1End || period2Start > period2End)
      {
        return 0;
      }

      // Example: an instant exactly at the promotion start returns 1. An instant strictly inside
      // the promotion returns 4. An instant before the start returns 0, because neither end
      // condition holds.
      if (period1Start <= period2Start)
      {
        if (period1End >= period2Start && period1End <= period2End)
        {
          return 1;
        }
        else if (period1End >= period2End)
        {
          return 3;
        }
      }
      else
      {
        if (period2End >= period1Start && period2End <= period1End)
        {
          return 2;
        }
        else if (period2End >= period1End)
        {
          return 4;
        }
      }

      return 0;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get expiration date from promotion.
    //
    // PARAMS:
    //    - INPUT:
    //       - SQLTransaction: transaction
    //       - Int64: promotionId
    //    - OUTPUT:
    //       - DateTime: expirationDate
    //
    // RETURNS:
    //      - true: Ok, false: error
    //
    public static Boolean GetExpirationDate(SqlTransaction transaction, Int64 promotionId, out DateTime expirationDate)
    {
      EXPIRATION_TYPE expType;
      Int32 expValue;
      DateTime now = WGDB.Now;
      expirationDate = now;

      if (!ReadExpirationData(transaction, promotionId, out expType, out expValue))
      {
        return false;
      }

      switch (expType)
      {
        case EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS:
          Int32 closingTime;
          // An unreadable ClosingTime makes the day-based expiration fail, whereas the schedule
          // check in CheckPromotionApplicable falls back to 0.
          if (!Int32.TryParse(Misc.ReadGeneralParams("BralaviaGUI","ClosingTime"), out closingTime))
          {
            return false;
          }

          // Days count from the gaming-day boundary at the ClosingTime hour, and before that hour
          // the current gaming day began yesterday. Example: closing hour 6 and expValue 3 at
          // 10:00 on day D give day D+3 at 06:00. At 04:00 on day D they give day D+2 at 06:00.
          // Hour-based expiry below simply adds hours to now.
          expirationDate = new DateTime(now.Year, now.Month, now.Day, closingTime, 0, 0);
          if(now.Hour < closingTime)
          {
            expirationDate = expirationDate.AddDays(-1);
          }
          expirationDate = expirationDate.AddDays(expValue);
          break;
        case EXPIRATION_TYPE.EXPIRATION_TYPE_HOURS:
          expirationDate = expirationDate.AddHours(expValue);
          break;
        default:
          // NOT_SET and unknown types report failure, and expirationDate keeps now.
          return false;
      }

      return true;
    } // GetExpirationDate

    /// <summary>
    /// Id 0 is rejected here; only the type-based overload looks up a promotion by type.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                                   Int64 PromotionId,
                                                   TYPE_PROMOTION_DATA PromotionData)
    {
      if ( PromotionId == 0 )
      {
        return false;
      }
      return ReadPromotionData(SqlTrx, PROMOTION_TYPE.UNKNOWN, PromotionId, PromotionData);
    }

    /// <summary>
    /// A non-zero AccountId adds the once-per-gaming-day check, and UniqueId leaves one grant out
    /// of it. The 0 passed as PointsBet keeps the points filter off.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                                   Int64 PromotionId,
                                                   TYPE_PROMOTION_DATA PromotionData,
                                                   Int64 AccountId,
                                                   Int64 UniqueId)
    {
      if ( PromotionId == 0 )
      {
        return false;
      }
      return ReadPromotionData(SqlTrx, PROMOTION_TYPE.UNKNOWN, PromotionId, PromotionData, AccountId, 0, UniqueId);
    }

    /// <summary>
    /// Reads the newest promotion of the given type, with promotion id 0, into a new
    /// AccountPromotion.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                                   Promotion.PROMOTION_TYPE Type,
                                                   out AccountPromotion PromotionData)
    {
      PromotionData = new AccountPromotion();

      return ReadPromotionData(SqlTrx, Type, 0, (TYPE_PROMOTION_DATA)PromotionData, 0, (decimal)0, 0);
    }
    /// <summary>
    /// Reads by id into a new AccountPromotion, with the journey-limit check for AccountId. When
    /// PointsBet is above 0, only grants with that ACP_POINTS are counted.
    /// </summary>
    public static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                            Int64 PromotionId,
                                            Int64 AccountId,
                                            decimal PointsBet,
                                            Int64 UniqueId,
                                            out AccountPromotion PromotionData)
    {
      PromotionData = new AccountPromotion();

      return ReadPromotionData(SqlTrx, PROMOTION_TYPE.UNKNOWN, PromotionId, (TYPE_PROMOTION_DATA)PromotionData, AccountId, PointsBet, UniqueId);
    }

    // PURPOSE: Read promotion data from database.
    //
    //  PARAMS:
    //      - INPUT: 
    //      - PromoType: Promotion type to search
    //      - PromotionId: Promotion Id to search
    //
    //      - OUTPUT: 
    //      - PromotionData: Read data
    //
    // RETURNS:
    //      - True: Ok
    //      - False: Error on reading from database
    private static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                                   PROMOTION_TYPE PromoType,
                                                   Int64 PromotionId,
                                                   TYPE_PROMOTION_DATA PromotionData)
    {
      // Reads without an account, so no journey-limit check is added.
      return ReadPromotionData(SqlTrx, PromoType, PromotionId, PromotionData, 0, 0, 0);
    } // ReadPromotionData

    private static Boolean ReadPromotionData(SqlTransaction SqlTrx,
                                                   PROMOTION_TYPE PromoType,
                                                   Int64 PromotionId,
                                                   TYPE_PROMOTION_DATA PromotionData,
                                                   Int64 AccountId,
                                                   decimal PointsBet,
                                                   Int64 UniqueId)
    {
      String _aux;

      DateTime now;
      StringBuilder _sb = new StringBuilder();

      _sb.AppendLine(" DECLARE @pOncePerDayApplied AS Bit  ");  
      _sb.AppendLine(" SET @pOncePerDayApplied = 0 ");  

      // Without an account no journey check is emitted, and @pOncePerDayApplied stays 0.
      if (AccountId == 0)
      {
        _sb.AppendLine(" DECLARE @pAccountId AS BIGINT                              ");
      }
      else
      {
        _sb.AppendLine(AddPromotionJourneyLimitCheck(PointsBet).ToString());
      }

      _sb.AppendLine("       SELECT   PM_PROMOTION_ID                           ");
      _sb.AppendLine("              , ISNULL(PM_NAME, '')                       ");
      _sb.AppendLine("              , PM_ENABLED                                ");
      _sb.AppendLine("              , PM_TYPE                                   ");
      _sb.AppendLine("              , PM_DATE_START                             ");
      _sb.AppendLine("              , PM_DATE_FINISH                            ");
      _sb.AppendLine("              , PM_SCHEDULE_WEEKDAY                       ");
      _sb.AppendLine("              , PM_SCHEDULE1_TIME_FROM                    ");
      _sb.AppendLine("              , PM_SCHEDULE1_TIME_TO                      ");
      _sb.AppendLine("              , PM_SCHEDULE2_ENABLED                      ");
      _sb.AppendLine("              , PM_SCHEDULE2_TIME_FROM                    ");
      _sb.AppendLine("              , PM_SCHEDULE2_TIME_TO                      ");
      _sb.AppendLine("              , PM_GENDER_FILTER                          ");
      _sb.AppendLine("              , PM_BIRTHDAY_FILTER                        ");
      _sb.AppendLine("              , PM_WON_LOCK                               ");
      _sb.AppendLine("              , PM_MIN_CASH_IN                            ");
      _sb.AppendLine("              , PM_MIN_CASH_IN_REWARD                     ");
      _sb.AppendLine("              , PM_CASH_IN                                ");
      _sb.AppendLine("              , PM_CASH_IN_REWARD                         ");
      _sb.AppendLine("              , PM_NUM_TOKENS                             ");
      _sb.AppendLine("              , PM_TOKEN_REWARD                           ");
      _sb.AppendLine("              , PM_TOKEN_NAME                             ");
      _sb.AppendLine("              , PM_DAILY_LIMIT                            ");
      _sb.AppendLine("              , PM_MONTHLY_LIMIT                          ");
      _sb.AppendLine("              , PM_GLOBAL_DAILY_LIMIT                     ");
      _sb.AppendLine("              , PM_GLOBAL_MONTHLY_LIMIT                   ");
      _sb.AppendLine("              , PM_LEVEL_FILTER                           ");
      _sb.AppendLine("              , PM_PERMISSION                             ");
      _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_LAST_DAYS, 0)       ");
      _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_MIN_DAYS, 0)        ");
      _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_MIN_CASH_IN, 0)     ");
      _sb.AppendLine("              , ISNULL(PM_MIN_SPENT, 0)                   ");
      _sb.AppendLine("              , ISNULL(PM_MIN_SPENT_REWARD, 0)            ");
      _sb.AppendLine("              , ISNULL(PM_SPENT, 0)                       ");
      _sb.AppendLine("              , ISNULL(PM_SPENT_REWARD, 0)                ");
      _sb.AppendLine("              , PM_PROVIDER_LIST                          ");
      _sb.AppendLine("              , PM_OFFER_LIST                             ");
      _sb.AppendLine("              , ISNULL(PM_MIN_PLAYED, 0)                  ");
      _sb.AppendLine("              , ISNULL(PM_MIN_PLAYED_REWARD, 0)           ");
      _sb.AppendLine("              , ISNULL(PM_PLAYED, 0)                      ");
      _sb.AppendLine("              , ISNULL(PM_PLAYED_REWARD, 0)               ");
      _sb.AppendLine("              , PM_LAST_EXECUTED                          ");
      _sb.AppendLine("              , PM_NEXT_EXECUTION                         ");
      _sb.AppendLine("              , PM_EXPIRATION_TYPE                        ");
      _sb.AppendLine("              , PM_EXPIRATION_VALUE                       ");
      _sb.AppendLine("              , PM_CREDIT_TYPE                            ");
      _sb.AppendLine("              , PM_GLOBAL_LIMIT                           ");
      _sb.AppendLine("              , PM_EXPIRATION_LIMIT                       ");
      _sb.AppendLine("              , PM_PROVIDER_LIST                          ");
      _sb.AppendLine("              , ISNULL(PM_POINTS_TO_CREDITS_ID, 0)        ");
      _sb.AppendLine("              , ISNULL(PM_VIP, 0)                         ");
      _sb.AppendLine("              , ISNULL(PM_CREATED_ACCOUNT_FILTER, 0)      ");
      _sb.AppendLine("              , ISNULL(PM_APPLY_TAX, 0)                   ");
      _sb.AppendLine("              , PM_PROMOGAME_ID                           ");
      _sb.AppendLine("              , PM_PYRAMIDAL_DIST                         ");
      // A multisite center does not join PROMOGAMES and selects 0.0 for the return percentage,
      // which keeps the ordinals of the later columns unchanged.
      if (!Misc.IsMultisiteCenter())
      {
        _sb.AppendLine("              , ISNULL(PG_PERCENTATGE_COST_RETURN, 0)     ");
        _sb.AppendLine("              , ISNULL(PM_PCT_BY_CHARGE, 0)               ");
        _sb.AppendLine("              , PM_SPENT_FLAGS                            ");
        _sb.AppendLine("              , PM_JOURNEY_LIMIT                          ");
        _sb.AppendLine("              , @pOncePerDayApplied                       ");
        _sb.AppendLine("        FROM    PROMOTIONS                                ");
        _sb.AppendLine("  LEFT  JOIN    PROMOGAMES   ON PG_ID = PM_PROMOGAME_ID   ");
      }
      else
      {
        _sb.AppendLine("              , 0.0     ");
        _sb.AppendLine("              , ISNULL(PM_PCT_BY_CHARGE, 0)               ");
        _sb.AppendLine("              , PM_SPENT_FLAGS                            ");
        _sb.AppendLine("              , PM_JOURNEY_LIMIT                          ");
        _sb.AppendLine("              , @pOncePerDayApplied                       ");
        _sb.AppendLine("        FROM    PROMOTIONS                                ");
      }
      
      // PromotionId 0 selects the highest-id promotion of PromoType through a subquery. With
      // UNKNOWN there is nothing to look up.
      if (PromotionId == 0)
      {
        if (PromoType == PROMOTION_TYPE.UNKNOWN)
        {
          Log.Error("PromotionType & PromotionId not specified!");

          return false;
        }

        StringBuilder _sb_last_promo_type;

        _sb_last_promo_type = new StringBuilder();
        _sb_last_promo_type.AppendLine("   SELECT   TOP 1 PM_PROMOTION_ID ");
        _sb_last_promo_type.AppendLine("     FROM   PROMOTIONS ");
        _sb_last_promo_type.AppendLine("    WHERE   PM_TYPE = @pPromoType ");
        _sb_last_promo_type.AppendLine(" ORDER BY   PM_PROMOTION_ID DESC ");

        _sb.AppendLine("WHERE PM_PROMOTION_ID = ( " + _sb_last_promo_type.ToString() + " )");
      }
      else
      {
        _sb.AppendLine("WHERE PM_PROMOTION_ID = @pPromoId");
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Parameters that the batch does not reference are still added; SQL Server ignores
          // unused parameters.
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
          if (AccountId != 0)
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value = UniqueId;
          }

          _sql_cmd.Parameters.Add("@pPromoType", SqlDbType.Int).Value = PromoType;
          // The journey window runs from today's opening to the next day's opening.
          _sql_cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _sql_cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(1);
          _sql_cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ERROR;
          _sql_cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_NOT_ADDED;
          _sql_cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          _sql_cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;

          using (SqlDataReader SqlReader = _sql_cmd.ExecuteReader())
          {
            if (!SqlReader.Read())
            {
              Log.Error(String.Format("ReadPromotionData. Promo not found: Type[{0}] ID[{1}] Account[{2}] UniqueID[{3}].",
                                      PromoType, PromotionId, AccountId, UniqueId));

              return false;
            }

            PromotionData.Id = SqlReader.GetInt64(0);
            PromotionData.Name = SqlReader.GetString(1);
            PromotionData.enabled = SqlReader.GetBoolean(2);
            PromotionData.type = (PROMOTION_TYPE)SqlReader.GetInt32(3);
            PromotionData.date_start = SqlReader.GetDateTime(4);
            PromotionData.date_finish = SqlReader.GetDateTime(5);
            PromotionData.schedule_weekdays = SqlReader.GetInt32(6);
            PromotionData.schedule1_time_from = SqlReader.GetInt32(7);
            PromotionData.schedule1_time_to = SqlReader.GetInt32(8);
            PromotionData.schedule2_enabled = SqlReader.GetBoolean(9);
            PromotionData.schedule2_time_from = SqlReader.IsDBNull(10) ? 0 : SqlReader.GetInt32(10);
            PromotionData.schedule2_time_to = SqlReader.IsDBNull(11) ? 0 : SqlReader.GetInt32(11);

            PromotionData.gender_filter = (PROMOTION_GENDER_FILTER)SqlReader.GetInt32(12);
            PromotionData.birthday_filter = (PROMOTION_BIRTHDAY_FILTER)SqlReader.GetInt32(13);

            // The enum's ToString gives the member name for defined values and digits for packed
            // values, and both are longer than one character. The raw value therefore goes to
            // DecodeBirthdayFilter in both cases, and the decoder keeps values below 10 as a plain
            // birthday filter with no age rule.
            if (PromotionData.birthday_filter.ToString().Length > 1)
            {
              DecodeBirthdayFilter(SqlReader.GetInt32(13), out PromotionData.age_filter, out PromotionData.birthday_filter, out PromotionData.age_from, out PromotionData.age_to);
            }

            // Ordinal 51 is read out of sequence and decoded the same way as the birthday value.
            PromotionData.created_account_filter = (PROMOTION_CREATED_ACCOUNT_FILTER)SqlReader.GetInt32(51);

            if (PromotionData.created_account_filter.ToString().Length > 1)
            {
              DecodeCreatedAccountFilter(SqlReader.GetInt32(51), out PromotionData.created_account_filter, out PromotionData.working_days_included,
                                             out PromotionData.anniversary_year_from, out PromotionData.anniversary_year_to);
            }

            // A null PM_WON_LOCK disables won lock; any non-null value, zero included, enables it.
            PromotionData.won_lock_enabled = !SqlReader.IsDBNull(14);
            PromotionData.won_lock = 0;
            if (PromotionData.won_lock_enabled)
            {
              PromotionData.won_lock = (Currency)SqlReader.GetDecimal(14);
            }
            PromotionData.min_cash_in = (Currency)SqlReader.GetDecimal(15);
            PromotionData.min_cash_in_reward = (Currency)SqlReader.GetDecimal(16);
            PromotionData.cash_in = (Currency)SqlReader.GetDecimal(17);
            PromotionData.cash_in_reward = (Currency)SqlReader.GetDecimal(18);
            PromotionData.num_tokens = SqlReader.GetInt32(19);
            PromotionData.token_reward = (Currency)SqlReader.GetDecimal(20);
            PromotionData.token_name = SqlReader.IsDBNull(21) ? "" : SqlReader.GetString(21);
            // Null limits become 0, which the checks treat as no limit.
            PromotionData.daily_limit = (Currency)(SqlReader.IsDBNull(22) ? 0 : SqlReader.GetDecimal(22));
            PromotionData.monthly_limit = (Currency)(SqlReader.IsDBNull(23) ? 0 : SqlReader.GetDecimal(23));
            PromotionData.global_daily_limit = (Currency)(SqlReader.IsDBNull(24) ? 0 : SqlReader.GetDecimal(24));
            PromotionData.global_monthly_limit = (Currency)(SqlReader.IsDBNull(25) ? 0 : SqlReader.GetDecimal(25));

            PromotionData.level_filter = SqlReader.GetInt32(26);
            PromotionData.special_permission = (PROMOTION_SPECIAL_PERMISSION)SqlReader.GetInt32(27);

            PromotionData.frequency_filter.LastDays = SqlReader.GetInt32(28);
            PromotionData.frequency_filter.MinDays = SqlReader.GetInt32(29);
            PromotionData.frequency_filter.MinCashIn = (Currency)SqlReader.GetDecimal(30);


            PromotionData.min_spent = (Currency)SqlReader.GetDecimal(31);
            PromotionData.min_spent_reward = (Currency)SqlReader.GetDecimal(32);
            PromotionData.spent = (Currency)SqlReader.GetDecimal(33);
            PromotionData.spent_reward = (Currency)SqlReader.GetDecimal(34);

            // Null XML is passed to FromXml as null.
            _aux = SqlReader.IsDBNull(35) ? null : SqlReader.GetString(35);
            PromotionData.provider_list = new ProviderList();
            PromotionData.provider_list.FromXml(_aux);

            _aux = SqlReader.IsDBNull(36) ? null : SqlReader.GetString(36);
            PromotionData.draw_offer_list = new DrawOfferList();
            PromotionData.draw_offer_list.FromXml(_aux);

            PromotionData.min_played = (Currency)SqlReader.GetDecimal(37);
            PromotionData.min_played_reward = (Currency)SqlReader.GetDecimal(38);
            PromotionData.played = (Currency)SqlReader.GetDecimal(39);
            PromotionData.played_reward = (Currency)SqlReader.GetDecimal(40);

            // Null dates map to DateTime.MinValue, and the periodic branch below tests
            // next_execution against that value.
            PromotionData.last_executed = SqlReader.IsDBNull(41) ? DateTime.MinValue : SqlReader.GetDateTime(41);
            PromotionData.next_execution = SqlReader.IsDBNull(42) ? DateTime.MinValue : SqlReader.GetDateTime(42);
            PromotionData.expiration_type = (EXPIRATION_TYPE)SqlReader.GetInt32(43);
            PromotionData.expiration_value = SqlReader.GetInt32(44);
            PromotionData.credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)SqlReader.GetInt32(45);

            PromotionData.global_limit = (Currency)(SqlReader.IsDBNull(46) ? 0 : SqlReader.GetDecimal(46));

            PromotionData.expiration_limit = SqlReader.IsDBNull(47) ? DateTime.MinValue : SqlReader.GetDateTime(47);

            _aux = SqlReader.IsDBNull(48) ? null : SqlReader.GetString(48);
            PromotionData.terminal_list = new TerminalList();
            PromotionData.terminal_list.FromXml(_aux);
            PromotionData.points_to_credits_id = SqlReader.GetInt64(49);
            PromotionData.is_vip = SqlReader.GetBoolean(50);
            PromotionData.apply_tax = SqlReader.GetBoolean(52);

            now = WGDB.Now;

            PromotionData.actual_promo_date = now;
            PromotionData.PromoGameId = SqlReader.IsDBNull(53) ? 0 : SqlReader.GetInt64(53);
            PromotionData.PyramidalDist = SqlReader.IsDBNull(54) ? string.Empty : SqlReader.GetString(54);
            PromotionData.PromoGameReturnPricePct = SqlReader.GetDecimal(55);
            PromotionData.PromoGamePctByCharge = SqlReader.GetDecimal(56);
            PromotionData.SpentRequiredFlag = SqlReader.GetBoolean(57);

            // Ordinals 58 and 59 are PM_JOURNEY_LIMIT and the batch variable. Both true means the
            // account already has a counted grant of this promotion today, and the read then fails
            // so the promotion is treated as unavailable.
            bool _journeyLimitEnabled = SqlReader.GetBoolean(58);
            bool _oncePerDayApplied = SqlReader.GetBoolean(59);
            if ((_journeyLimitEnabled == true) && (_oncePerDayApplied == true))
            {
              Log.Message(String.Format("ReadPromotionData. WorkingDay Limit Reached: Type[{0}] ID[{1}] Account[{2}] UniqueID[{3}].",
                                      PromoType, PromotionId, AccountId, UniqueId));

              return false;
            }

            switch (PromotionData.type)
            {
              case PROMOTION_TYPE.MANUAL:
              case PROMOTION_TYPE.PER_POINTS_NOT_REDEEMABLE:
              case PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_COVER_COUPON:
              case PROMOTION_TYPE.AUTOMATIC_PER_PRIZE:
              case PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_PRIZE_COUPON:
              case PROMOTION_TYPE.PER_POINTS_REDEEMABLE:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM:
              case PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_WITH_CURRENCY_EXCHANGE:
              case PROMOTION_TYPE.EXTERNAL_REDEEM:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_RE:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAYER_SAID_NO:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_SERVER_DOWN:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR2_IN_KIND:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN:
              case PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND:
              case PROMOTION_TYPE.AUTOMATIC_BUCKET_NR_CREDIT:
              case PROMOTION_TYPE.AUTOMATIC_BUCKET_RE_CREDIT:
              case PROMOTION_TYPE.AUTOMATIC_PRIZE_PAYOUT:
              case PROMOTION_TYPE.AUTOMATIC_PRIZE_PAYOUT_AND_RECHARGE:
              case PROMOTION_TYPE.AUTOMATIC_PRIZE_PCT_RECHARGE:
              case PROMOTION_TYPE.UPLOAD_NON_REDEEM:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_01:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_02:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_03:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_04:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_05:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_06:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_07:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_08:
              case PROMOTION_TYPE.EXTERNAL_NON_REDEEM_RESTRICTED_09:
              // Example: date_finish on day D and expiration_limit on day D+10 give must_expire
              // D+10. An expiration_limit earlier than date_finish is ignored.
              case PROMOTION_TYPE.MULTISITE_PROMOTION:
                // Expires at the latest of expiration limit and promotion finish
                if (PromotionData.expiration_limit != DateTime.MinValue)
                {
                  PromotionData.must_expire = PromotionData.expiration_limit > PromotionData.date_finish ? PromotionData.expiration_limit : PromotionData.date_finish;
                }
                else
                {
                  PromotionData.must_expire = PromotionData.date_finish;
                }
                break;
              case PROMOTION_TYPE.PERIODIC_PER_LEVEL:
              case PROMOTION_TYPE.PERIODIC_PER_LEVEL_AND_MIN_PLAYED:
              case PROMOTION_TYPE.PERIODIC_PER_BIRTHDAY:
                // Periodic types are dated at their next execution. If one was never scheduled,
                // ScheduleDay.GetScheduleDate supplies the date from now and the weekday mask.
                if (PromotionData.next_execution == DateTime.MinValue)
                {
                  PromotionData.actual_promo_date = ScheduleDay.GetScheduleDate(now, PromotionData.schedule_weekdays);
                }
                else
                {
                  PromotionData.actual_promo_date = PromotionData.next_execution;
                }
                // No expiration
                PromotionData.must_expire = DateTime.MaxValue;
                break;
              case PROMOTION_TYPE.PREASSIGNED:
              case PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION:
              case PROMOTION_TYPE.BONUS_SPIN_REWARD:
              case PROMOTION_TYPE.BONUS_SPIN_PLAY:
              case PROMOTION_TYPE.BONUS_SPIN_CASHBACK:

                // No expiration
                PromotionData.must_expire = DateTime.MaxValue;
                break;
              // Only UNKNOWN or a value outside the enum lands here.
              default:
                Log.Warning("ReadPromotionData: Unknown promo type: " + PromotionData.type.ToString()
                                                   + ", PromoId: " + PromotionId + ".");

                return false;

            }
          }

          // Get Flags dependencies
          if (!ReadPromotionFlags(PromotionData.Id, SqlTrx, out PromotionData.flags_awarded, out PromotionData.flags_required))
          {
            // The flag query runs after the reader's using block has closed it, on the same
            // connection and transaction. A flag read failure fails the whole read.
            Log.Warning("ReadPromotionData: Error ocurred trying to get Flags dependencies from PromotionId " + PromotionData.Id);

            return false;
          }
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadPromotionData

    public static StringBuilder AddPromotionJourneyLimitCheck(decimal PointsBet)
    {
      StringBuilder _sb = new StringBuilder();

      //Filtering by Point bet. If filter set but no bet, we want both kind of promotions.
      String _betFilter = String.Empty;
      if (PointsBet > 0)
      {
        _betFilter = String.Format(" AND   ACP_POINTS = {0} ", (Int64)PointsBet);
      }

      _sb.AppendLine(" IF EXISTS(                                             ");
      _sb.AppendLine("    (SELECT   TOP 1 ACP_PROMO_ID                        ");
      _sb.AppendLine("       FROM   ACCOUNT_PROMOTIONS                        ");
      _sb.AppendLine("      WHERE   ACP_PROMO_ID =  @pPromoId                 ");
      _sb.AppendLine("        AND   ACP_ACCOUNT_ID = @pAccountId              ");
      // Excluding @pUniqueId leaves the caller's own grant out of the count.
      _sb.AppendLine("        AND   ACP_UNIQUE_ID != @pUniqueId               ");
      _sb.AppendLine(_betFilter);
      _sb.AppendLine("        AND   ACP_CREATED >= @pOpeningTime              ");
      _sb.AppendLine("        AND   ACP_CREATED < @pClosingTime               ");
      _sb.AppendLine(" \t\t\t  AND   ACP_STATUS NOT IN ( @pError               ");
      _sb.AppendLine(" \t\t\t                          , @pCancelledNotAdded   ");
      _sb.AppendLine(" \t\t\t                          , @pCancelledByPlayer   ");
      _sb.AppendLine(" \t\t\t                          , @pCancelled        )  ");
      _sb.AppendLine(" \t\t)                                                   ");
      _sb.AppendLine(" ) AND                                                  ");
      _sb.AppendLine(" (                                                      ");
      _sb.AppendLine("   (SELECT PM_JOURNEY_LIMIT                             ");
      _sb.AppendLine("     FROM PROMOTIONS                                    ");
      _sb.AppendLine("    WHERE PM_PROMOTION_ID = @pPromoId ) = 1             ");
      _sb.AppendLine(" )                                                      ");
      _sb.AppendLine(" BEGIN                                                  ");
      _sb.AppendLine(" SET @pOncePerDayApplied = 1                            ");
      _sb.AppendLine(" END                                                    ");

      return _sb;
    }

    /// <summary>
    /// Reads PM_EXPIRATION_TYPE and PM_EXPIRATION_VALUE for one promotion. Returns false when the
    /// row is missing or the read throws, leaving the outs at NOT_SET and 0. The reader is opened
    /// inside the command's using block but read after it, and the finally block closes it on every
    /// path.
    /// </summary>
    private static Boolean ReadExpirationData(SqlTransaction SqlTrx, Int64 promotionId, out EXPIRATION_TYPE expirationType, out Int32 expirationValue)
    {
      SqlDataReader _sql_reader = null;

      expirationType = EXPIRATION_TYPE.EXPIRATION_TYPE_NOT_SET;
      expirationValue = 0;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT PM_EXPIRATION_TYPE, PM_EXPIRATION_VALUE   FROM PROMOTIONS  WHERE PM_PROMOTION_ID = @pPromoId", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = promotionId;

          _sql_reader = _sql_cmd.ExecuteReader();
        }

        if (!_sql_reader.Read())
        {
          Log.Error("GetExpirationDate. Promo not found: " + promotionId + ".");

          return false;
        }

        expirationType = (EXPIRATION_TYPE)_sql_reader.GetInt32(0);
        expirationValue = _sql_reader.GetInt32(1);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
      finally
      {
        if (_sql_reader != null)
        {
          _sql_reader.Close();
        }
      }
    } // ReadExpirationData

    /// <summary>
    /// Returns the account's AC_HOLDER_EMAIL_VALIDATION_STATUS, or 0 when the account is missing or
    /// the read fails, so a stored 0 cannot be told apart from an error.
    /// </summary>
    public static Int32 ReadAccountDataEmailValidated(SqlTransaction SqlTrx, Int64 accountId)
    {

      try
      {
        StringBuilder _sb_account;

        _sb_account = new StringBuilder();
        _sb_account.AppendLine(" SELECT  AC_HOLDER_EMAIL_VALIDATION_STATUS " );
        _sb_account.AppendLine(" FROM  ACCOUNTS " );
        _sb_account.AppendLine(" WHERE  AC_ACCOUNT_ID = @AccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = accountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
              if (!_sql_reader.Read())
              {
                  Log.Error("ReadAccountData: Account Not Found. AccountId: " + accountId);

                  return 0;
              }

              return _sql_reader.GetInt32(0);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return 0;
    }

    /// <summary>
    /// Loads TYPE_ACCOUNT_DATA for one account. accountData is a new object even on failure, so
    /// callers have to check the result before trusting it. Returns false after logging when the
    /// account does not exist or a read throws.
    /// </summary>
    public static Boolean ReadAccountData(SqlTransaction SqlTrx, Int64 accountId, out TYPE_ACCOUNT_DATA accountData)
    {
      accountData = new TYPE_ACCOUNT_DATA();

      try
      {
        StringBuilder _sb_account;

        _sb_account = new StringBuilder();
        _sb_account.AppendLine(" SELECT  AC_USER_TYPE, AC_HOLDER_LEVEL, AC_BLOCKED, AC_HOLDER_GENDER, AC_HOLDER_BIRTH_DATE ");
        _sb_account.AppendLine("       , ISNULL (AC_CURRENT_TERMINAL_ID, 0), AC_RE_BALANCE, AC_PROMO_RE_BALANCE ");
        _sb_account.AppendLine("       , AC_PROMO_NR_BALANCE, AC_TYPE, ISNULL(AC_HOLDER_IS_VIP, 0), AC_CREATED ");
        _sb_account.AppendLine("   FROM  ACCOUNTS ");
        _sb_account.AppendLine("  WHERE  AC_ACCOUNT_ID = @AccountId");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_account.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = accountId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              Log.Error("ReadAccountData: Account Not Found. AccountId: " + accountId);

              return false;
            }

            accountData.id = accountId;
            accountData.user_type = (ACCOUNT_TYPE)(_sql_reader.IsDBNull(0) ? 0 : _sql_reader.GetInt32(0));
            accountData.holder_level = _sql_reader.GetInt32(1);
            accountData.blocked = _sql_reader.GetBoolean(2);
            accountData.created = _sql_reader.GetDateTime(11);

            // Level 0: anonymous
            if (accountData.user_type == ACCOUNT_TYPE.ACCOUNT_TYPE_ANONYMOUS || accountData.holder_level == 0)
            {
              // Either signal makes the account anonymous and clears its personal data, so later
              // gender and birthday filters fail for it.
              accountData.user_type = ACCOUNT_TYPE.ACCOUNT_TYPE_ANONYMOUS;
              accountData.holder_gender = ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_NOT_SET;
              accountData.holder_birth_date = DateTime.MinValue;
              accountData.holder_level = 0;
            }
            else
            {
              accountData.holder_gender = (ACCOUNT_HOLDER_GENDER)_sql_reader.GetInt32(3);

              // A null birth date leaves DateTime.MinValue, which fails any birthday or age
              // filter.
              if (!_sql_reader.IsDBNull(4))
              {
                accountData.holder_birth_date = _sql_reader.GetDateTime(4);
              }
            }
            accountData.terminal_id = _sql_reader.GetInt32(5);
            accountData.is_logged_in = accountData.terminal_id > 0;

            // AccountType: WIN, JACKPOT
            if (_sql_reader.GetInt32(9) == (Int32)AccountType.ACCOUNT_WIN || _sql_reader.GetInt32(9) == (Int32)AccountType.ACCOUNT_JACKPOT)
            {
              // WIN and JACKPOT account types are virtual, and CheckPromotionApplicable lifts
              // their per-account limits.
              accountData.is_virtual = true;
            }
            else
            {
              accountData.is_virtual = false;
            }

            // The balance parts come from AC_RE_BALANCE, AC_PROMO_RE_BALANCE and
            // AC_PROMO_NR_BALANCE, in that order.
            accountData.balance = new MultiPromos.AccountBalance(_sql_reader.GetDecimal(6), _sql_reader.GetDecimal(7), _sql_reader.GetDecimal(8));
            accountData.is_vip = _sql_reader.GetBoolean(10);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadAccountData

    /// <summary>
    /// Reads only the awarded flags and discards required.
    /// </summary>
    public static Boolean ReadAwardedPromotionFlags(Int64 promotionId, SqlTransaction transaction, out DataTable awarded)
    {
      DataTable required;

      return ReadPromotionFlags(promotionId, transaction, false, out awarded, out required);
    }

    public static Boolean ReadPromotionFlags(Int64 promotionId, SqlTransaction transaction, out DataTable awarded, out DataTable required)
    {
      return ReadPromotionFlags(promotionId, transaction, true, out awarded, out required);
    }

    /// <summary>
    /// Runs one batch: one SELECT for awarded flags and, when readRequired, a second one for
    /// required flags, which the adapter fills as Tables[0] and Tables[1]. Both outs start as empty
    /// tables, so with readRequired false, required stays empty. Returns false after logging on any
    /// error.
    /// </summary>
    public static Boolean ReadPromotionFlags(Int64 promotionId, SqlTransaction SqlTrx, Boolean readRequired, out DataTable awarded, out DataTable required)
    {
      DataSet ds = new DataSet();

      awarded = new DataTable();
      required = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT  PF_FLAG_ID, PF_FLAG_COUNT ");
        _sb.AppendLine("    FROM  PROMOTION_FLAGS ");
        _sb.AppendLine("   WHERE  PF_PROMOTION_ID = @pPromotionId  ");
        _sb.AppendLine("     AND  PF_TYPE = @pAwarded  ");
        _sb.AppendLine("ORDER BY  PF_FLAG_ID  ");

        if (readRequired)
        {
          _sb.AppendLine("  SELECT  PF_FLAG_ID, PF_FLAG_COUNT ");
          _sb.AppendLine("    FROM  PROMOTION_FLAGS ");
          _sb.AppendLine("   WHERE  PF_PROMOTION_ID = @pPromotionId  ");
          _sb.AppendLine("     AND  PF_TYPE = @pRequired ");
          _sb.AppendLine("ORDER BY  PF_FLAG_ID  ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = promotionId;
          _cmd.Parameters.Add("@pAwarded", SqlDbType.Int).Value = PROMOTION_FLAG_TYPE.AWARDED;
          // @pRequired is added even when the second SELECT is absent.
          _cmd.Parameters.Add("@pRequired", SqlDbType.Int).Value = PROMOTION_FLAG_TYPE.REQUIRED;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_cmd))
          {
            _sql_adap.Fill(ds);
          }

          awarded = ds.Tables[0];

          if (readRequired)
          {
            required = ds.Tables[1];
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // ReadPromotionFlags

    /// <summary>
    /// Counts, per flag id, the account's active flags that are valid now, meaning started and
    /// either without an end or ending later. The results go into AF_FLAG_ID and AF_COUNT. Returns
    /// false after logging on failure.
    /// </summary>
    public static Boolean GetActiveFlags(Int64 accountId, SqlTransaction SqlTrx, out DataTable accountFlags)
    {
      accountFlags = new DataTable();

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   AF_FLAG_ID                                        ");
        _sb.AppendLine("       , COUNT(*)  AS AF_COUNT                             ");
        _sb.AppendLine("  FROM   ACCOUNT_FLAGS                                     ");
        _sb.AppendLine(" WHERE   AF_ACCOUNT_ID = @pAccountId                       ");
        _sb.AppendLine("   AND   AF_STATUS     = @pFlagStatusActive                ");
        _sb.AppendLine("   AND ( AF_VALID_FROM <= GETDATE() )                      ");
        _sb.AppendLine("   AND ( AF_VALID_TO IS NULL OR AF_VALID_TO > GETDATE() )  ");
        _sb.AppendLine(" GROUP BY AF_FLAG_ID                                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          _cmd.Parameters.Add("@pFlagStatusActive", SqlDbType.Int).Value = ACCOUNT_FLAG_STATUS.ACTIVE;

          using (SqlDataReader reader = _cmd.ExecuteReader())
          {
            accountFlags.Load(reader);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetActiveFlags

    /// <summary>
    /// Replaces every flag row of a promotion: it deletes them, then inserts the awarded and
    /// required lists tagged with their type. The merged table copies the schema of required, so
    /// both inputs need the flag id and count in their first two columns. Returns true when nothing
    /// is left to insert after the delete, or when every row was inserted; committing is left to
    /// the caller's transaction.
    /// </summary>
    public static Boolean SavePromotionFlags(Int64 promotionId, DataTable required, DataTable awarded, SqlTransaction SqlTrx)
    {
      DataTable data;

      data = required.Clone();
      data.Columns.Add(new DataColumn("PF_TYPE", typeof(PROMOTION_FLAG_TYPE)));
      // The key on flag id and type makes a flag repeated within one list throw from Rows.Add.
      // That happens before the try block, so the exception reaches the caller and nothing is
      // deleted.
      data.PrimaryKey = new DataColumn[] { data.Columns["PF_FLAG_ID"], data.Columns["PF_TYPE"] };

      foreach (DataRow dr in awarded.Rows)
      {
        data.Rows.Add(dr[0], dr[1], PROMOTION_FLAG_TYPE.AWARDED);
      }

      foreach (DataRow dr in required.Rows)
      {
        data.Rows.Add(dr[0], dr[1], PROMOTION_FLAG_TYPE.REQUIRED);
      }

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("DELETE FROM  PROMOTION_FLAGS ");
        _sb.AppendLine("      WHERE  PF_PROMOTION_ID = @pPromotionId");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = promotionId;
          _cmd.ExecuteNonQuery();
        }

        if (data.Rows.Count == 0)
        {
          return true;
        }

        _sb.Length = 0;
        _sb.AppendLine("INSERT INTO  PROMOTION_FLAGS ");
        _sb.AppendLine("           ( PF_PROMOTION_ID ");
        _sb.AppendLine("           , PF_TYPE ");
        _sb.AppendLine("           , PF_FLAG_ID ");
        _sb.AppendLine("           , PF_FLAG_COUNT ");
        _sb.AppendLine("           ) ");
        _sb.AppendLine("    VALUES ( @pPromotionId ");
        _sb.AppendLine("           , @pPromotionType ");
        _sb.AppendLine("           , @pFlagId ");
        _sb.AppendLine("           , @pFlagCount ");
        _sb.AppendLine("           ) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = promotionId;
          // Rows added to data are in the Added state, so Update runs the insert once per row,
          // binding type, id and count through SourceColumn.
          _cmd.Parameters.Add("@pPromotionType", SqlDbType.BigInt).SourceColumn = "PF_TYPE";
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).SourceColumn = "PF_FLAG_ID";
          _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).SourceColumn = "PF_FLAG_COUNT";
          _cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

          using (SqlDataAdapter _sqlad = new SqlDataAdapter())
          {
            _sqlad.InsertCommand = _cmd;
            if (_sqlad.Update(data) == data.Rows.Count)
            {
              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A failure logs only the message and returns false.
        Log.Error(ex.Message);
      }

      return false;
    } // SavePromotionFlags

    /// <summary>
    /// True when, for every required flag, the account has at least the required count of active
    /// flags. No requirements pass, even with null account flags. Requirements with null or empty
    /// account flags fail. Example: required flag 7 with count 2 against an account count of 1
    /// fails.
    /// </summary>
    public static Boolean CheckAccountFlagsPromoFilter(Int64 accountId, DataTable required, DataTable accountFlags, SqlTransaction transaction)
    {
      if (required.Rows.Count == 0)
      {
        return true;
      }

      if (accountFlags == null || accountFlags.Rows.Count == 0)
      {
        return false;
      }

      foreach (DataRow reqFlag in required.Rows)
      {
        DataRow[] flags = accountFlags.Select("AF_FLAG_ID = " + reqFlag["PF_FLAG_ID"]);

        if (flags.Length == 0)
        {
          return false;
        }

        // Column 1 of accountFlags is AF_COUNT from GetActiveFlags, an Int32 because it comes from
        // COUNT(*).
        Int32 acFlags = (Int32)flags[0][1];
        Int32 reqFlags = (Int32)reqFlag["PF_FLAG_COUNT"];

        if (acFlags < reqFlags)
        {
          return false;
        }
      }

      return true;
    } // CheckAccountFlagsPromoFilter

    /// <summary>
    /// Adds one active account flag per unit of PF_FLAG_COUNT for each awarded flag, tagged with
    /// the promotion and user ids, then inserts them all in one call. Nothing to award counts as
    /// success; exceptions are logged and return false.
    /// </summary>
    public static Boolean AddFlagsToAccount(DataTable awardedFlags, Int64 accountId, Int64 promoId, Int64 userId, SqlTransaction transaction)
    {
      try
      {
        if (awardedFlags.Rows.Count == 0)
        {
          return true;
        }

        DataTable accountFlags;
        accountFlags = AccountFlag.CreateAccountFlagsTable();

        foreach (DataRow dr in awardedFlags.Rows)
        {
          for (int i = 0; i < (int)dr["PF_FLAG_COUNT"]; i++)
          {
            AccountFlag.AddFlagToAccount(accountId, (Int64)dr["PF_FLAG_ID"], ACCOUNT_FLAG_STATUS.ACTIVE, userId, promoId, accountFlags, false, -1);
          }
        }

        return AccountFlag.InsertAccountFlags(accountFlags, transaction);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    // GetWeekDay
    //
    //  DESCRIPTION:
    //
    //    Get current weekday into a playing day
    //
    //  PARAMS:
    //    - INPUT:
    //        DateTime thisDate
    //        Int32 Closing Time
    //          
    //    - OUTPUT:
    //        none

    // RETURNS:
    //    DayOfWeek
    //
    public static DayOfWeek GetWeekDay(DateTime thisDate, Int32 closingTime)
    {
      DayOfWeek weekDay;

      weekDay = thisDate.DayOfWeek;

      // Hours before closingTime belong to the previous gaming day. Example: closingTime 6 makes
      // Tuesday 03:00 count as Monday and Tuesday 07:00 as Tuesday. closingTime 0 keeps the
      // calendar day.
      if (thisDate.Hour < closingTime)
      {
        weekDay = thisDate.AddDays(-1).DayOfWeek;
      }

      return weekDay;
    }

    /// <summary>
    /// Allows a male or female holder when the mask is NOT_SET or names the same gender. A NOT_SET
    /// or unknown holder gender is refused whatever the mask.
    /// </summary>
    private static Boolean IsGenderAllowed(ACCOUNT_HOLDER_GENDER acctGender, PROMOTION_GENDER_FILTER genderMask)
    {
      Boolean genderOk = false;

      switch (acctGender)
      {
        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_MALE:
          genderOk = genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_NOT_SET
            || genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_MEN;
          break;

        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_FEMALE:
          genderOk = genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_NOT_SET
            || genderMask == PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_WOMEN;
          break;

        case ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_NOT_SET:
        default:
          genderOk = false;
          break;
      }

      return genderOk;
    }

    /// <summary>
    /// Tests one day against the birthday rule and, if that passes, the age rule. The age is the
    /// holder's completed years at WGDB.Now, not at dateToTest, so every day of a range uses
    /// today's age. An unknown birth date (MinValue) always fails.
    /// </summary>
    private static Boolean IsDateBirthdayCompliant(DateTime dateToTest, DateTime birthDate, 
                                                   PROMOTION_BIRTHDAY_FILTER birthdayFilter, PROMOTION_BIRTHDAY_FILTER ageFilter, Int32 ageFrom, Int32 ageTo)
    {
      // The tested date goes through Misc.Opening before its day and month are compared.
      dateToTest = Misc.Opening(dateToTest);
      Boolean compliant = false;

      if (birthDate != DateTime.MinValue)
      {
        Int32 years = WGDB.Now.Year - birthDate.Year;
        // Subtracts one when this year's birthday has not come yet. Example: born 30 calendar
        // years ago with the birthday later this year gives 29.
        if (birthDate > WGDB.Now.AddYears(-years))
        {
          years--;
        }

        // Values other than the three listed leave compliant false, so an AGE_* value in
        // birthday_filter fails every day.
        switch (birthdayFilter)
        {
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET:
            compliant = true;
            break;
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_DAY_ONLY:
            compliant = dateToTest.Day == birthDate.Day && dateToTest.Month == birthDate.Month;
            // A 29 February birthday matches 28 February in non-leap years.
            if (birthDate.Day == 29 && birthDate.Month == 2 && !DateTime.IsLeapYear(dateToTest.Year))
            {
              compliant = dateToTest.Day == 28 && dateToTest.Month == 2;
            }
            break;
          case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_WHOLE_MONTH:
            compliant = dateToTest.Month == birthDate.Month;
            break;
          default:
            break;
        }

        if (compliant)
        {
          switch (ageFilter)
          {
            // The range is half-open: ageFrom 18 and ageTo 30 accept ages 18 to 29. EXCLUDED is
            // the exact complement.
            case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_AGE_INCLUDED:
              compliant = years >= ageFrom
                          && years < ageTo;
              break;
            case PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_AGE_EXCLUDED:
              compliant = years < ageFrom
                          || years >= ageTo;
              break;
            default:
              break;
          }

        }
      }

      return compliant;
    }

    /// <summary>
    /// Dispatches the created-account rule on dates passed through Misc.Opening. WORKING_DAY_ONLY
    /// is a window of zero extra days. NOT_SET and unknown filters pass.
    /// </summary>
    private static Boolean IsCreatedAccountCompliant(DateTime dateToTest, DateTime createdAccountDate, 
                                                    PROMOTION_CREATED_ACCOUNT_FILTER filter, Int32 daysIncluded, Int32 anniversaryYearFrom, Int32 anniversaryYearTo)
    {
      Boolean compliant = true;
      DateTime accountCreated = Misc.Opening(createdAccountDate);
      DateTime dateTest = Misc.Opening(dateToTest);

      switch (filter)
      {
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAY_ONLY:
          compliant = CreatedAccountFilterWorkingDayRangeCompare(dateTest, accountCreated, 0);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAYS_INCLUDED:
          compliant = CreatedAccountFilterWorkingDayRangeCompare(dateTest, accountCreated, daysIncluded);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_DAY_ONLY:
          compliant = CreatedAccountFilterAnniversaryRangeCompare(dateTest, accountCreated, false, anniversaryYearFrom, anniversaryYearTo);
          break;
        case PROMOTION_CREATED_ACCOUNT_FILTER.PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_WHOLE_MONTH:
          compliant = CreatedAccountFilterAnniversaryRangeCompare(dateTest, accountCreated, true, anniversaryYearFrom, anniversaryYearTo);
          break;
        default:
          break;
      }

      return compliant;
    }

    /// <summary>
    /// True when dateToTest's day lies from the creation day through daysIncluded days later, both
    /// ends inclusive, with times of day dropped. Example: daysIncluded 3 accepts the creation day
    /// and the three days after it, and 0 accepts only the creation day.
    /// </summary>
    private static Boolean CreatedAccountFilterWorkingDayRangeCompare(DateTime dateToTest, DateTime startDate, Int32 daysIncluded)
    {
      DateTime endDate = startDate.AddDays(daysIncluded);
      dateToTest = dateToTest - dateToTest.TimeOfDay; 
      startDate = startDate - startDate.TimeOfDay; 
      endDate = endDate - endDate.TimeOfDay;

      return dateToTest >= startDate && dateToTest <= endDate;
    }

    /// <summary>
    /// An anniversary is the creation day and month, or only the month with anniversaryWholeMonth,
    /// in a different year. With anniversaryYearFrom non-zero, the year offset must also lie
    /// between from and to, inclusive. Example: from 1 and to 5 accept the first through fifth
    /// anniversaries.
    /// </summary>
    private static Boolean CreatedAccountFilterAnniversaryRangeCompare(DateTime dateToTest, DateTime startDate,
                                                    Boolean anniversaryWholeMonth, Int32 anniversaryYearFrom, Int32 anniversaryYearTo)
    {
      Boolean compliant = false;
      Boolean anniversaryDate = false;

      dateToTest = dateToTest - dateToTest.TimeOfDay;
      startDate = startDate - startDate.TimeOfDay;

      if (anniversaryWholeMonth)
      {
        anniversaryDate = (startDate.Month == dateToTest.Month && startDate.Year != dateToTest.Year);
      }
      else
      {
        anniversaryDate = (startDate.Day == dateToTest.Day && startDate.Month == dateToTest.Month && startDate.Year != dateToTest.Year);
      }

      compliant = anniversaryDate;
      if (anniversaryDate && anniversaryYearFrom != 0)
      {
        Int32 yearFromRange = startDate.Year + anniversaryYearFrom;
        Int32 yearToRange = startDate.Year + anniversaryYearTo;
        Int32 yearDateToTest = dateToTest.Year;

        compliant = yearDateToTest >= yearFromRange && yearDateToTest <= yearToRange;
      }

      return compliant;
    }

    /// <summary>
    /// Counts the gaming days, within the LastDays days before today's opening, on which the
    /// account's cash-ins and cash-in promotions (plain, MB and NA) summed to at least MinCashIn,
    /// and allows the promotion when that count reaches MinDays. Today's operations are not
    /// counted. LastDays 0 disables the rule, and a query error refuses the promotion. Example:
    /// LastDays 7, MinDays 3 and MinCashIn 100 need three of the last seven gaming days with 100 or
    /// more cashed in.
    /// </summary>
    private static Boolean IsFrequencyAllowed(Int64 accountId, Promotion.PROMOTION_FREQUENCY_FILTER frequencyFilter, SqlTransaction SqlTrx)
    {
      if (frequencyFilter.LastDays == 0)
      {
        return true;
      }

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine("SELECT CASE WHEN (COUNT(*) >= @pMinDays) THEN 1 ELSE 0 END ");
        _sb.AppendLine("FROM ( ");
        _sb.AppendLine("  SELECT   SUM(AO_AMOUNT) DAYLY_CASHIN, ");
        // The CASE maps each operation to the opening time of its gaming day. It moves today's
        // opening back by the calendar-day difference, then one more day when the operation falls
        // before that moved opening.
        _sb.AppendLine("   CASE WHEN (\tAO_DATETIME < DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening))");
        _sb.AppendLine("   THEN");
        _sb.AppendLine("      DATEADD(day, -1, (DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)))");
        _sb.AppendLine("   ELSE");
        _sb.AppendLine("      DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)");
        _sb.AppendLine("   END AS NDAYS");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS with(index(IX_ao_code_date_account)) ");
        _sb.AppendLine("   WHERE  AO_ACCOUNT_ID =  @pAccountId ");
        _sb.AppendLine("     AND  AO_CODE IN ( @pOpCashIn, @pOpCashInPromo, @pMBCashIn, @pMBCashInPromo, @pNACashIn, @pNACashInPromo ) ");
        _sb.AppendLine("     AND  AO_DATETIME  >= DATEADD (DAY, -@pLastDays, @pTodayOpening) ");
        _sb.AppendLine("     AND  AO_DATETIME  <  @pTodayOpening ");
        _sb.AppendLine("  GROUP BY ");
        _sb.AppendLine("     CASE WHEN (AO_DATETIME < DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening))");
        _sb.AppendLine("     THEN");
        _sb.AppendLine("         DATEADD(day, -1, (DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)))");
        _sb.AppendLine("     ELSE");
        _sb.AppendLine("         DATEADD(day, (DATEDIFF (day, AO_DATETIME,  @pTodayOpening) * -1),  @pTodayOpening)");
        _sb.AppendLine("     END");
        _sb.AppendLine(") as X ");
        _sb.AppendLine("WHERE DAYLY_CASHIN >= @pMinDailyCashIn ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          _cmd.Parameters.Add("@pMinDays", SqlDbType.Int).Value = frequencyFilter.MinDays;
          _cmd.Parameters.Add("@pLastDays", SqlDbType.Int).Value = frequencyFilter.LastDays;
          _cmd.Parameters.Add("@pMinDailyCashIn", SqlDbType.Money).Value = frequencyFilter.MinCashIn.SqlMoney;
          _cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _cmd.Parameters.Add("@pOpCashIn", SqlDbType.Int).Value = OperationCode.CASH_IN;
          _cmd.Parameters.Add("@pOpCashInPromo", SqlDbType.Int).Value = OperationCode.PROMOTION;
          _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = OperationCode.MB_CASH_IN;
          _cmd.Parameters.Add("@pMBCashInPromo", SqlDbType.Int).Value = OperationCode.MB_PROMOTION;
          _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = OperationCode.NA_CASH_IN;
          _cmd.Parameters.Add("@pNACashInPromo", SqlDbType.Int).Value = OperationCode.NA_PROMOTION;

          // The scalar is the 1 or 0 from the outer CASE, not a count.
          Int32 minFrequency = 0;

          Object _obj;
          _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            minFrequency = (Int32)_obj;
          }

          return minFrequency == 1;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    /// <summary>
    /// With a null providerList, sums SPENT_REMAINING and PLAYED_AMOUNT over every provider.
    /// Otherwise it sums only rows whose provider id, upper-cased, the list contains, reading the
    /// provider, spent and played columns by position.
    /// </summary>
    public static void CalculateDataByProvider(DataTable dtRemainingSpentPerProvider, ProviderList providerList, out Currency spent, out Currency played)
    {
      spent = 0;
      played = 0;

      if (providerList == null)
      {
        Object obj;

        obj = dtRemainingSpentPerProvider.Compute("SUM(SPENT_REMAINING)", "");
        if (obj != null && obj != DBNull.Value)
        {
          spent = (Currency)(Decimal)obj;
        }

        obj = dtRemainingSpentPerProvider.Compute("SUM(PLAYED_AMOUNT)", "");
        if (obj != null && obj != DBNull.Value)
        {
          played = (Currency)(Decimal)obj;
        }

        return;
      }

      foreach (DataRow row in dtRemainingSpentPerProvider.Rows)
      {
        String provider = (String)row[0];
        if (providerList.Contains(provider.ToUpper()))
        {
          spent = spent + (Decimal)row[1];
          played = played + (Decimal)row[2];
        }
      }
    } // CalculateDataByProvider

    /// <summary>
    /// Sums spent and played for the terminals a promotion counts. With ALL_TERMINALS every row of
    /// the per-terminal table is summed. Otherwise each terminal is looked up in TERMINAL_GROUPS
    /// for this promotion, and each group row found adds either the terminal's spent or its played
    /// according to the element type, so a terminal listed under both types contributes to both. A
    /// query error is logged and the sums gathered so far are kept.
    /// </summary>
    public static void CaculateDataByTerminal(DataTable remainingSpentPerTerminal, TerminalList terminalList, Int64 promotionId, out Currency spent, out Currency played, SqlTransaction SqlTrx)
    {
      spent = 0;
      played = 0;

      // [0] Terminal ; [1] spent; [2] played

      // TYPE 0: ALL_TERMINALS 
      // TYPE 1: GROUP_TERMINALS
      // TYPE 2: SPECIFIC_TERMINALS

      if (terminalList.ListType == TerminalTypeList.ALL_TERMINALS)
      {

        Object obj;

        obj = remainingSpentPerTerminal.Compute("SUM(SPENT_REMAINING)", "");
        
        // Compute over an empty table gives DBNull, hence the checks; the sums then stay 0.
        if (obj != null && obj != DBNull.Value)
        {
          spent = (Currency)(Decimal)obj;
        }

        obj = remainingSpentPerTerminal.Compute("SUM(PLAYED_AMOUNT)", "");
        
        if (obj != null && obj != DBNull.Value)
        {
          played = (Currency)(Decimal)obj;
        }
      }
      else
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("SELECT TG_ELEMENT_TYPE ");
        _sb.AppendLine("  FROM TERMINAL_GROUPS ");
        _sb.AppendLine(" WHERE TG_TERMINAL_ID = @TerminalId ");
        _sb.AppendLine("   AND TG_ELEMENT_ID = @PromotionId ");
        _sb.AppendLine("   AND TG_ELEMENT_TYPE IN (@ElementType1, @ElementType2)");

        try
        {
          foreach (DataRow dr in remainingSpentPerTerminal.Rows)
          {
            String terminalId = (String)dr[0];

            SqlDataReader _reader;
            DataTable _dt_tgroup;
            
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = terminalId;
              _sql_cmd.Parameters.Add("@PromotionId", SqlDbType.BigInt).Value = promotionId;

              _sql_cmd.Parameters.Add("@ElementType1", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION;
              _sql_cmd.Parameters.Add("@ElementType2", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION_PLAYED;

              // One query runs per terminal row on the caller's transaction, and its reader is
              // loaded into a table inside the command's using block.
              _reader = _sql_cmd.ExecuteReader();

              _dt_tgroup = new DataTable();
              _dt_tgroup.Load(_reader);
            }

            if (_dt_tgroup.Rows.Count == 0) { continue; }

            foreach (DataRow row in _dt_tgroup.Rows)
            {
              // element type 2 counts the spent, any other the played
              if (Convert.ToInt32(row[0]) == 2)
              {
                spent = spent + (Decimal)dr[1];
              }
              else
              {
                played = played + (Decimal)dr[2];
              }
            }

          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }
      }

    } // CaculateDataByTerminal

    /// <summary>
    /// Adds the minimum cash-in reward (times quantityForMinCashIn), the per-multiple cash-in
    /// reward and the token reward, each only when configured and when cashIn reaches min_cash_in.
    /// When cashIn falls short, it is raised to min_cash_in and false is returned. Example:
    /// min_cash_in 100 with reward 10, cash_in 50 with reward 5, cashIn 230 and quantity 1 give 10
    /// + 5 × 4 = 30.
    /// </summary>
    private static Boolean CalculateReward(ref Currency cashIn, ref Int32 numTokens, ref TYPE_PROMOTION_DATA promotionData, out Currency reward, out Currency wonLock, int quantityForMinCashIn)
    {
      Int32 times;
      Currency reward_tmp;

      reward_tmp = 0;
      reward = 0;
      wonLock = 0;

      if (cashIn < promotionData.min_cash_in)
      {
        cashIn = promotionData.min_cash_in;

        return false;
      }

      if (promotionData.min_cash_in_reward > 0 && cashIn >= promotionData.min_cash_in)
      {
        reward_tmp = reward_tmp + promotionData.min_cash_in_reward * quantityForMinCashIn;
      }

      if (promotionData.cash_in_reward > 0 && promotionData.cash_in > 0 && cashIn >= promotionData.cash_in && cashIn >= promotionData.min_cash_in)
      {
        times = (Int32)(cashIn / promotionData.cash_in);
        reward_tmp = reward_tmp + promotionData.cash_in_reward * times;
      }

      if (promotionData.token_reward > 0)
      {
        if (promotionData.num_tokens > 0 && numTokens >= promotionData.num_tokens && cashIn >= promotionData.min_cash_in)
        {
          times = numTokens / promotionData.num_tokens;
          reward_tmp = reward_tmp + promotionData.token_reward * times;
        }
      }

      reward = reward_tmp;
      // wonLock is a marker for the caller. It is ±0.0001 when the setting is zero or negative,
      // and otherwise won_lock times the reward; won_lock 0.5 on a 30 reward gives 15. With won
      // lock disabled it stays 0.
      if (promotionData.won_lock_enabled)
      {
        if (promotionData.won_lock == 0)
        {
          // use to calculate proportion PROM_WON/REWARD
          wonLock = 0.0001M;
        }
        else if (promotionData.won_lock < 0)
        {
          // use to calculate proportion PROM_WON/REWARD
          wonLock = -0.0001M;
        }
        else
        {
          wonLock = promotionData.won_lock * reward;
        }
      }

      return true;
    } // CalculateReward

    /// <summary>
    /// Reads the ACP_BALANCE of the account's oldest active preassigned grant of this promotion
    /// into reward. No grant, a null balance or any exception gives false with reward 0, and
    /// exceptions are not logged.
    /// </summary>
    private static Boolean RetrievePreassignedReward(Int64 promoId, Int64 accounId, out Currency reward, SqlTransaction SqlTrx)
    {
      // Initializations
      reward = 0;

      try
      {
        StringBuilder _sb_preassigned_promo;

        _sb_preassigned_promo = new StringBuilder();
        _sb_preassigned_promo.AppendLine("  SELECT  TOP 1 ACP_BALANCE ");
        _sb_preassigned_promo.AppendLine("    FROM  ACCOUNT_PROMOTIONS ");
        _sb_preassigned_promo.AppendLine("   WHERE  ACP_PROMO_ID   = @pPromoId ");
        _sb_preassigned_promo.AppendLine("     AND  ACP_STATUS     = @pStatusPreassigned");
        _sb_preassigned_promo.AppendLine("     AND  ACP_ACCOUNT_ID = @pAccountId ");
        _sb_preassigned_promo.AppendLine("     AND  GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
        _sb_preassigned_promo.AppendLine("     AND  GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
        _sb_preassigned_promo.AppendLine("ORDER BY  ACP_UNIQUE_ID ASC ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_preassigned_promo.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = promoId;
          _sql_cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accounId;

          Object oSql;
          oSql = _sql_cmd.ExecuteScalar();

          if (oSql == null)
          {
            return false;
          }

          if (oSql == DBNull.Value)
          {
            return false;
          }

          reward = (Currency)(Decimal)oSql;
        }

        return true;
      }
      catch { }

      return false;
    } // RetrievePreassignedReward

    /// <summary>
    /// Unpacks the value EncodeBirthdayFilter builds: byte 0 is the age filter, byte 1 ageFrom,
    /// byte 2 ageTo and byte 3 the birthday filter, using BitConverter byte order in both
    /// directions. A value of one decimal digit is a plain birthday filter with no age rule.
    /// Example: 18747907 gives age filter 3, ages 18 to 30 and birthday filter 1.
    /// </summary>
    public static void DecodeBirthdayFilter(Int32 sqlBirthdayFilter, out PROMOTION_BIRTHDAY_FILTER ageFilter, out PROMOTION_BIRTHDAY_FILTER birthdayFilter, out Int32 ageFrom, out Int32 ageTo)
    {

      ageTo = 0;
      ageFrom = 0;
      ageFilter = PROMOTION_BIRTHDAY_FILTER.PROMOTION_BIRTHDAY_FILTER_NOT_SET;
      birthdayFilter = (PROMOTION_BIRTHDAY_FILTER)sqlBirthdayFilter;

      if (sqlBirthdayFilter.ToString().Length > 1)
      {
        Int32 aux;
        Byte[] _aBytes = BitConverter.GetBytes(sqlBirthdayFilter);
        // _aBytes.Length - _aBytes.Length is index 0; the other indexes count back from the end of
        // the four-byte array.
        int.TryParse(_aBytes[_aBytes.Length - _aBytes.Length].ToString(), out aux);
        ageFilter = (PROMOTION_BIRTHDAY_FILTER)aux;
        int.TryParse(_aBytes[_aBytes.Length - 1].ToString(), out aux);
        birthdayFilter = (PROMOTION_BIRTHDAY_FILTER)aux;
        int.TryParse(_aBytes[_aBytes.Length - 3].ToString(), out ageFrom);
        int.TryParse(_aBytes[_aBytes.Length - 2].ToString(), out ageTo);
      }
    }

    /// <summary>
    /// Packs four values into one Int32, one byte each. The Byte cast keeps only the low byte of
    /// values above 255. Example: birthday filter 1, age filter 3 and ages 18 to 30 give bytes 3,
    /// 18, 30, 1. On a little-endian machine that is 3 + 18×256 + 30×65536 + 1×16777216 = 18747907.
    /// </summary>
    public static Int32 EncodeBirthdayFilter(PROMOTION_BIRTHDAY_FILTER birthdayFilter, PROMOTION_BIRTHDAY_FILTER birthdayFilterByAge, Int32 ageFrom, Int32 ageTo)
    {
      Byte[] _aBytes = { (Byte)birthdayFilterByAge, (Byte)ageFrom, (Byte)ageTo, (Byte)birthdayFilter };

      return BitConverter.ToInt32(_aBytes, 0);
    }

    /// <summary>
    /// Inverse of EncodeCreatedAccountFilter: byte 0 is the filter, byte 1 the working days, byte 2
    /// the first anniversary year and byte 3 the last. A single-digit value is a plain filter with
    /// the extra fields at 0.
    /// </summary>
    public static void DecodeCreatedAccountFilter(Int32 sqlCreatedAccountFilter, out PROMOTION_CREATED_ACCOUNT_FILTER createdAccountFilter, out Int32 workingDaysIncluded, out Int32 anniversaryYearFrom, out Int32 anniversaryYearTo)
    {

      workingDaysIncluded = 0;
      anniversaryYearFrom = 0;
      anniversaryYearTo = 0;
      createdAccountFilter = (PROMOTION_CREATED_ACCOUNT_FILTER)sqlCreatedAccountFilter;

      if (sqlCreatedAccountFilter.ToString().Length > 1)
      {
        Int32 aux;
        Byte[] _aBytes = BitConverter.GetBytes(sqlCreatedAccountFilter);
        int.TryParse(_aBytes[_aBytes.Length - _aBytes.Length].ToString(), out aux);
        createdAccountFilter = (PROMOTION_CREATED_ACCOUNT_FILTER)aux;
        int.TryParse(_aBytes[_aBytes.Length - 3].ToString(), out workingDaysIncluded);
        int.TryParse(_aBytes[_aBytes.Length - 2].ToString(), out anniversaryYearFrom);
        int.TryParse(_aBytes[_aBytes.Length - 1].ToString(), out anniversaryYearTo);
      }
    }

    /// <summary>
    /// Packs the filter and its three parameters into one byte each, so each is limited to 0 to
    /// 255. Example: filter 4 with years 1 to 5 gives bytes 4, 0, 1, 5. On a little-endian machine
    /// that is 4 + 65536 + 5×16777216 = 83951620.
    /// </summary>
    public static Int32 EncodeCreatedAccountFilter(PROMOTION_CREATED_ACCOUNT_FILTER createdAccountFilter, Int32 workingDaysIncluded, Int32 anniversaryYearFrom, Int32 anniversaryYearTo)
    {
      Byte[] _aBytes = { (Byte)createdAccountFilter, (Byte)workingDaysIncluded, (Byte)anniversaryYearFrom, (Byte)anniversaryYearTo };

      return BitConverter.ToInt32(_aBytes, 0);
    }

    /// <summary>
    /// Sums, per provider, the spent remaining and played amount of the account's play sessions
    /// with status not 0 and spent remaining above 0. Sessions count when PS_FINISHED is at or
    /// after today's opening minus Cashier.Promotions.HoursBeforeTodayOpening hours; an opening at
    /// 08:00 with 4 hours gives 04:00. With dual currency, amounts from terminals in another ISO
    /// code are multiplied by the chosen exchange rate. Returns null when currencies cannot be
    /// read; a query error is logged and leaves the table empty.
    /// </summary>
    public static DataTable AccountRemainingDataPerProvider(Int64 accountId, SqlTransaction SqlTrx)
    {
      CurrencyExchange _exchange = new CurrencyExchange();
      String _national_currency_iso_code = String.Empty;
      

      using (DataTable _dt_remaining = new DataTable("SPENT_PER_PROVIDER"))
      {
        _dt_remaining.Columns.Add("PROVIDER_ID", Type.GetType("System.String"));
        _dt_remaining.Columns.Add("SPENT_REMAINING", Type.GetType("System.Decimal"));
        _dt_remaining.Columns.Add("PLAYED_AMOUNT", Type.GetType("System.Decimal"));

        try
        {
          Int32 hoursBefore;
          if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTrx), out hoursBefore))
          {
            hoursBefore = 0;
          }

          DateTime todayOpening = Misc.TodayOpening();
          DateTime lowerLimit;

          lowerLimit = todayOpening.AddHours(-hoursBefore);

          string _select_str;

          // is it a float where only one currency is allowed ?
          if (!Misc.IsFloorDualCurrencyEnabled())
          {
            _select_str = "  SELECT  TE_PROVIDER_ID AS PROVIDER_ID, SUM(PS_SPENT_REMAINING) AS SPENT_REMAINING, SUM(PS_PLAYED_AMOUNT) AS PLAYED_AMOUNT " +
                          "    FROM  PLAY_SESSIONS WITH(INDEX(IX_ps_account_id_finished)) " +
                          "          INNER JOIN TERMINALS ON (TE_TERMINAL_ID = PS_TERMINAL_ID)" +
                          "   WHERE  PS_ACCOUNT_ID  = @pAccountId " +
                          "     AND  PS_STATUS     <> 0 " +
                          "     AND  PS_FINISHED   >= @pLowerLimitDatetime " +
                          "     AND  PS_SPENT_REMAINING > 0 " +
                          "GROUP BY  TE_PROVIDER_ID " +
                          "ORDER BY  TE_PROVIDER_ID";

          }
          // Float with more than one currency
          else
          {
            _national_currency_iso_code = CurrencyExchange.GetNationalCurrency();
            List<CurrencyExchange> _available_currencies;

            CurrencyExchange _local_currency;
            if (!CurrencyExchange.GetAllowedCurrencies(true, out _local_currency, out _available_currencies))
            {
              return null;
            }
            // If several foreign currencies are allowed, the last one in the list is used.
            foreach (CurrencyExchange _currency in _available_currencies)
            {
              if (_currency.CurrencyCode != _national_currency_iso_code)
              {
                _exchange = _currency;
              }
            }

            // A problem occurred when trying to get the available currencies or there is no foreign currency available
            if (_exchange == null)
            {
              return null;
            }

            // Returns the sum of remaining balance and played amount with foreign currency conversion when needed
            _select_str = "  SELECT TE_PROVIDER_ID AS PROVIDER_ID, SUM(SPENT_REMAINING) AS SPENT_REMAINING, SUM(PLAYED_AMOUNT) AS PLAYED_AMOUNT " +
                          "    FROM (" +
                          "          SELECT TE_PROVIDER_ID AS TE_PROVIDER_ID " +
                          "               , CASE WHEN TE_ISO_CODE = @pCurrencyIsoCode " +
                          "          \t       THEN ISNULL (SUM(PS_SPENT_REMAINING),0) " +
                          "                  ELSE ISNULL (SUM(PS_SPENT_REMAINING) * @pExchangeValue , 0) " +
                          "                  END SPENT_REMAINING " +
                          "               , CASE WHEN TE_ISO_CODE = @pCurrencyIsoCode " +
                          "          \t       THEN ISNULL (SUM(PS_PLAYED_AMOUNT),0) " +
                          "                  ELSE ISNULL (SUM(PS_PLAYED_AMOUNT) * @pExchangeValue , 0) " +
                          "                 END PLAYED_AMOUNT " +
                          "               , TE_ISO_CODE " +
                          "            FROM PLAY_SESSIONS WITH(INDEX(IX_ps_account_id_finished)) " +
                          "                 INNER JOIN TERMINALS ON (TE_TERMINAL_ID = PS_TERMINAL_ID) " +
                          "           WHERE PS_ACCOUNT_ID = @pAccountId " +
                          "             AND PS_STATUS <> 0 "+
                          "             AND PS_FINISHED >= @pLowerLimitDatetime " +
                          "             AND PS_SPENT_REMAINING > 0 " +
                          "       GROUP BY TE_PROVIDER_ID, TE_ISO_CODE " +
                          "        ) AS X GROUP BY X.TE_PROVIDER_ID ORDER BY X.TE_PROVIDER_ID ";
          }

          using (SqlCommand _sql_cmd = new SqlCommand(_select_str.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = lowerLimit;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
            // Conditional parameters for exchange rate and currency code, needed for floor with currency exchange enabled
            if (Misc.IsFloorDualCurrencyEnabled())
            {
              _sql_cmd.Parameters.Add("@pExchangeValue", SqlDbType.Decimal).Value = _exchange.ChangeRate;
              _sql_cmd.Parameters.Add("@pCurrencyIsoCode", SqlDbType.NVarChar).Value = _national_currency_iso_code;
            }

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter())
            {
              _sql_adap.SelectCommand = _sql_cmd;
              _sql_adap.SelectCommand.Connection = SqlTrx.Connection;
              _sql_adap.SelectCommand.Transaction = SqlTrx;
              _sql_adap.Fill(_dt_remaining);
            }
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }

        return _dt_remaining;
      }
    } // AccountRemainingDataPerProvider

    /// <summary>
    /// Returns the same figures as AccountRemainingDataPerProvider, grouped by terminal;
    /// CaculateDataByTerminal reads its columns by position as terminal, spent and played. In
    /// dual-currency mode, each terminal's sums are converted when its ISO code differs from the
    /// national one. Null is returned when the currencies cannot be read or no foreign currency is
    /// available.
    /// </summary>
    public static DataTable AccountRemainingDataPerTerminal(Int64 accountId, SqlTransaction SqlTrx)
    {
      String _national_currency_iso_code = String.Empty;
      CurrencyExchange _foreign_currency_exchange = null;

      using (DataTable _dt_remaining = new DataTable("SPENT_PER_TERMINAL"))
      {
        _dt_remaining.Columns.Add("TERMINAL_ID", Type.GetType("System.String"));
        _dt_remaining.Columns.Add("SPENT_REMAINING", Type.GetType("System.Decimal"));
        _dt_remaining.Columns.Add("PLAYED_AMOUNT", Type.GetType("System.Decimal"));

        try
        {
          Int32 hoursBefore;
          if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTrx), out hoursBefore))
          {
            hoursBefore = 0;
          }

          DateTime todayOpening = Misc.TodayOpening();
          DateTime lowerLimit;

          lowerLimit = todayOpening.AddHours(-hoursBefore);

          StringBuilder _sb;

          if (!Misc.IsFloorDualCurrencyEnabled())
          {
            // Returns the sum of remaining balance and played amount
            _sb = new StringBuilder();
            _sb.AppendLine("  SELECT TE_TERMINAL_ID AS TERMINAL_ID");
            _sb.AppendLine("       , SUM(PS_SPENT_REMAINING) AS SPENT_REMAINING");
            _sb.AppendLine("       , SUM(PS_PLAYED_AMOUNT) AS PLAYED_AMOUNT ");
            _sb.AppendLine("    FROM PLAY_SESSIONS WITH(INDEX(IX_ps_account_id_finished))");
            _sb.AppendLine("         INNER JOIN TERMINALS ON (TE_TERMINAL_ID = PS_TERMINAL_ID)");
            _sb.AppendLine("   WHERE PS_ACCOUNT_ID  = @pAccountId ");
            _sb.AppendLine("     AND PS_FINISHED >= @pLowerLimitDatetime ");
            _sb.AppendLine("     AND PS_STATUS <> 0");
            _sb.AppendLine("     AND PS_SPENT_REMAINING > 0 ");
            _sb.AppendLine("GROUP BY TE_TERMINAL_ID");
            _sb.AppendLine("ORDER BY TE_TERMINAL_ID ");
          }
          else
          {
            _national_currency_iso_code = CurrencyExchange.GetNationalCurrency();

            // Available currencies inside the account
            List<CurrencyExchange> _available_currencies;

            CurrencyExchange _local_currency;
            if (!CurrencyExchange.GetAllowedCurrencies(true, out _local_currency, out _available_currencies))
            {
              return null;
            }
            foreach (CurrencyExchange _currency in _available_currencies)
            {
              if (_currency.CurrencyCode != _national_currency_iso_code)
              {
                _foreign_currency_exchange = _currency;
              }
            }

            // A problem occurred when trying to get the available currencies or there is no foreign currency available
            if (_foreign_currency_exchange == null)
            {
              return null;
            }

            // Returns the sum of remaining balance and played amount with foreign currency conversion when needed
            _sb = new StringBuilder();
            _sb.AppendLine("  SELECT TE_TERMINAL_ID AS TERMINAL_ID");
            _sb.AppendLine("       , CASE WHEN TE_ISO_CODE = @pCurrencyIsoCode ");
            _sb.AppendLine("      \t        THEN ISNULL (SUM(PS_SPENT_REMAINING),0) ");
            _sb.AppendLine("           ELSE ISNULL (SUM(PS_SPENT_REMAINING) * @pExchangeValue , 0) ");
            _sb.AppendLine("           END SPENT_REMAINING ");
            _sb.AppendLine("       , CASE WHEN TE_ISO_CODE = @pCurrencyIsoCode ");
            _sb.AppendLine("   \t        THEN ISNULL (SUM(PS_PLAYED_AMOUNT),0) ");
            _sb.AppendLine("           ELSE ISNULL (SUM(PS_PLAYED_AMOUNT) * @pExchangeValue , 0) ");
            _sb.AppendLine("         END PLAYED_AMOUNT ");
            _sb.AppendLine("    FROM PLAY_SESSIONS WITH(INDEX(IX_ps_account_id_finished))");
            _sb.AppendLine("         INNER JOIN TERMINALS ON TE_TERMINAL_ID = PS_TERMINAL_ID");
            _sb.AppendLine("  WHERE PS_ACCOUNT_ID  = @pAccountId ");
            _sb.AppendLine("    AND PS_FINISHED >= @pLowerLimitDatetime");
            _sb.AppendLine("    AND PS_STATUS <> 0");
            _sb.AppendLine("    AND PS_SPENT_REMAINING > 0 ");
            _sb.AppendLine("GROUP BY TE_TERMINAL_ID, TE_ISO_CODE");
            _sb.AppendLine("ORDER BY TE_TERMINAL_ID ");
          }

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter())
          {
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
            {
              _sql_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = lowerLimit;
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

              // Conditional parameters for exchange rate and currency code, needed for floor with currency exchange enabled
              if (Misc.IsFloorDualCurrencyEnabled())
              {
                if (_foreign_currency_exchange != null)
                {
                  _sql_cmd.Parameters.Add("@pExchangeValue", SqlDbType.Decimal).Value = _foreign_currency_exchange.ChangeRate;
                }
                _sql_cmd.Parameters.Add("@pCurrencyIsoCode", SqlDbType.NVarChar).Value = _national_currency_iso_code;
              }
              _sql_adap.SelectCommand = _sql_cmd;
            }

            // The adapter keeps the command after its using block ends, and the connection and
            // transaction are reassigned before Fill.
            _sql_adap.SelectCommand.Connection = SqlTrx.Connection;
            _sql_adap.SelectCommand.Transaction = SqlTrx;
            _sql_adap.Fill(_dt_remaining);

          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }

        return _dt_remaining;
      }
    } // AccountRemainingDataPerTerminal

    /// <summary>
    /// Lists the individual play sessions behind the per-terminal figures, oldest session id first,
    /// with a zero DELTA_SPENT_USED column. UpdateSpentUsedInPromotion fills that column and
    /// AccountUpdateSpentUsed writes it back. Fill leaves rows Unchanged, so only rows edited later
    /// count as modified.
    /// </summary>
    public static DataTable AccountRemainingDataPerSessionByTerminal(Int64 accountId, SqlTransaction SqlTrx)
    {
      using (DataTable _dt_remaining = new DataTable("SPENT_PER_SESSION"))
      {
        _dt_remaining.Columns.Add("TERMINAL_ID", Type.GetType("System.String"));
        _dt_remaining.Columns.Add("SPENT_REMAINING", Type.GetType("System.Decimal"));
        _dt_remaining.Columns.Add("PLAYED_AMOUNT", Type.GetType("System.Decimal"));
        _dt_remaining.Columns.Add("PLAY_SESSION_ID", Type.GetType("System.Int64"));
        _dt_remaining.Columns.Add("DELTA_SPENT_USED", Type.GetType("System.Decimal"));

        try
        {
          Int32 hoursBefore;
          if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier", "Promotions.HoursBeforeTodayOpening", SqlTrx), out hoursBefore))
          {
            hoursBefore = 0;
          }

          DateTime todayOpening = Misc.TodayOpening();
          DateTime lowerLimit;

          lowerLimit = todayOpening.AddHours(-hoursBefore);

          SqlCommand _sql_cmd = new SqlCommand("   SELECT   TE_TERMINAL_ID AS TERMINAL_ID " +
                                               "          , PS_SPENT_REMAINING AS SPENT_REMAINING " +
                                               " \t       , PS_PLAYED_AMOUNT AS PLAYED_AMOUNT " +
                                               "         , PS_PLAY_SESSION_ID AS PLAY_SESSION_ID " +
                                               "         , CAST (0 AS MONEY) AS DELTA_SPENT_USED " +
                                               "    FROM   PLAY_SESSIONS " +
                                               "         , TERMINALS " +
                                               "    WHERE   PS_ACCOUNT_ID  = @pAccountId  " +
                                               "      AND   PS_STATUS     <> 0  " +
                                               "      AND   PS_FINISHED   >= @pLowerLimitDatetime  " +
                                               "      AND   PS_TERMINAL_ID = TE_TERMINAL_ID  " +
                                               "      AND   PS_SPENT_REMAINING > 0 " +
                                               " ORDER BY   PS_PLAY_SESSION_ID ", SqlTrx.Connection, SqlTrx);

          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
          _sql_cmd.Parameters.Add("@pLowerLimitDatetime", SqlDbType.DateTime).Value = lowerLimit;

          SqlDataAdapter _sql_adap = new SqlDataAdapter();
          _sql_adap.SelectCommand = _sql_cmd;
          _sql_adap.SelectCommand.Connection = SqlTrx.Connection;
          _sql_adap.SelectCommand.Transaction = SqlTrx;
          _sql_adap.Fill(_dt_remaining);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }

        return _dt_remaining;
      }
    } // AccountRemainingDataPerSessionByTerminal

    // PURPOSE: Add the modified spent used of each play session
    //
    //  PARAMS:
    //      - INPUT: 
    //        Int64 accountId
    //        DataTable deltaSpentUsed (PLAY_SESSION_ID, DELTA_SPENT_USED)
    //
    // RETURNS:
    //      - true if all modified rows were updated

    public static Boolean AccountUpdateSpentUsed(Int64 accountId, DataTable deltaSpentUsed, SqlTransaction SqlTrx)
    {
      Int32 podados;

      // Only rows edited since the fill are counted; with none there is nothing to write.
      podados = deltaSpentUsed.Select("", "", DataViewRowState.ModifiedCurrent).Length;
      if (podados == 0)
      {
        return true;
      }

      try
      {
        SqlDataAdapter _sql_adap = new SqlDataAdapter();
        StringBuilder _sql_str = new StringBuilder();

        _sql_str.AppendLine("UPDATE PLAY_SESSIONS ");
        _sql_str.AppendLine("   SET PS_SPENT_USED = PS_SPENT_USED + @pDeltaSpentUsed");
        _sql_str.AppendLine(" WHERE PS_ACCOUNT_ID = @pAccountId ");
        _sql_str.AppendLine("   AND PS_PLAY_SESSION_ID = @pSessionId");
        // The guard leaves a session untouched when its remaining spent is below the delta. With
        // ContinueUpdateOnError, that row is recorded as an error instead of aborting, and the
        // count comparison below then fails.
        _sql_str.AppendLine("   AND PS_SPENT_REMAINING >= @pDeltaSpentUsed");

        _sql_adap.UpdateCommand = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx);
        _sql_adap.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
        _sql_adap.UpdateCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
        _sql_adap.UpdateCommand.Parameters.Add("@pSessionId", SqlDbType.BigInt, 8, "PLAY_SESSION_ID");
        _sql_adap.UpdateCommand.Parameters.Add("@pDeltaSpentUsed", SqlDbType.Money, 8, "DELTA_SPENT_USED");
        _sql_adap.DeleteCommand = null;
        _sql_adap.SelectCommand = null;
        _sql_adap.InsertCommand = null;
        // Sends batches of up to 500 rows; UpdatedRowSource None permits batching.
        _sql_adap.UpdateBatchSize = 500;
        _sql_adap.ContinueUpdateOnError = true;

        Int32 podadosDespues;
        podadosDespues = _sql_adap.Update(deltaSpentUsed);
        // Succeeds only when the adapter reports as many updated rows as there were modified rows.
        if (podados == podadosDespues)
        {
          return true;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return false;
    } // AccountUpdateSpentUsed

    // PURPOSE: Distribute the spent used by a promotion among the play sessions of the account
    //
    //  PARAMS:
    //    - INPUT: 
    //      - Currency: spentUsed
    //      - Int64: accountId
    //      - TYPE_PROMOTION_DATA: promoData
    //    - OUTPUT:
    //      - String: strMessage
    //
    // RETURNS:
    //      - true: Ok, false: error

    public static Boolean UpdateSpentUsedInPromotion(Currency spentUsed, Int64 accountId, TYPE_PROMOTION_DATA promoData,
                                                SqlTransaction SqlTrx, out String strMessage)
    {
      Object oSql;
      String terminalId;
      Currency spentAvailable;
      Currency spentForPromo;

      DataTable accountData;
      strMessage = "";

      spentAvailable = spentUsed;
      // Sessions come oldest id first, so spent is taken from older sessions before newer ones.
      accountData = AccountRemainingDataPerSessionByTerminal(accountId, SqlTrx);

      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine(" SELECT 1 ");
      _sb.AppendLine("   FROM TERMINAL_GROUPS ");
      _sb.AppendLine("  WHERE TG_TERMINAL_ID = @TerminalId ");
      _sb.AppendLine("    AND TG_ELEMENT_ID = @PromotionId ");
      _sb.AppendLine("    AND TG_ELEMENT_TYPE = @ElementType");

      // traverse play sessions and assign the spent used to the ones of the promotion terminals
      foreach (DataRow dr in accountData.Rows)
      {
        terminalId = (String)dr[0];

        // Filter by terminal
        if (promoData.terminal_list.ListType != TerminalTypeList.ALL_TERMINALS)
        {
          // Only the PROMOTION element type is matched here, whereas CaculateDataByTerminal also
          // matches PROMOTION_PLAYED.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@TerminalId", SqlDbType.Int).Value = terminalId;
            _sql_cmd.Parameters.Add("@PromotionId", SqlDbType.BigInt).Value = promoData.Id;
            _sql_cmd.Parameters.Add("@ElementType", SqlDbType.Int).Value = EXPLOIT_ELEMENT_TYPE.PROMOTION;

            oSql = _sql_cmd.ExecuteScalar();
          }

          if (oSql == null || oSql == DBNull.Value)
          {
            continue;
          }
        }

        // we need update
        spentForPromo = (Currency)Math.Min((Decimal)dr[1], (Decimal)spentAvailable);
        // Each session gives up to its remaining spent, and the assignment marks the row modified.
        // Example: spentUsed 150 over sessions with 100 and 80 remaining sets deltas of 100 and
        // 50, then stops.
        dr[4] = (Decimal)(spentForPromo);
        spentAvailable = spentAvailable - spentForPromo;
        if (spentAvailable <= 0)
        {
          break;
        }
      }

      // When the eligible sessions cannot cover spentUsed, nothing is written and false is
      // returned with a message.
      if (spentAvailable > 0)
      {
        strMessage = "The Play Sessions spent used is not enough.";

        return false;
      }

      if (!AccountUpdateSpentUsed(accountId, accountData, SqlTrx))
      {
        strMessage = "Update Play Sessions fails.";

        return false;
      }

      return true;

    } // UpdateSpentUsedInPromotion

    //------------------------------------------------------------------------------
    // PURPOSE: Get used credit for a promotion.
    //
    // PARAMS:
    //    - INPUT:
    //       - Int64: promotionId
    //       - Int64: account
    //       - SQLTransaction: Transaction
    //    - OUTPUT:
    //       - PromoCreditUsed: usedCreditInfo
    //
    // RETURNS:
    //      - true: Ok, false: error
    //
    public static Boolean GetUsedCreditPromotion(Int64 promotionId, Int64 accountId, Boolean isVirtual, out TYPE_PROMO_CREDIT_USED usedCreditInfo, SqlTransaction SqlTrx)
    {
      // Sums ACP_INI_BALANCE of this promotion's grants by promotion date: since today's opening,
      // since day 1 of this month at the opening time, and in total. Unless isVirtual, it also
      // sums the same daily and monthly figures for this account. With promo games enabled,
      // pending, not-granted and expired statuses are excluded. The aggregates with ISNULL return
      // a row of zeros when there are no grants. Returns false on error, with every figure at 0.
      TYPE_PROMO_CREDIT_USED PromoCreditUsed = new TYPE_PROMO_CREDIT_USED();
      PromoCreditUsed.global_daily_credit_used = 0;
      PromoCreditUsed.global_monthly_credit_used = 0;
      PromoCreditUsed.global_credit_used = 0;
      PromoCreditUsed.account_daily_credit_used = 0;
      PromoCreditUsed.account_monthly_credit_used = 0;
      usedCreditInfo = PromoCreditUsed;
      StringBuilder _sb;

      DateTime todayOpening = Misc.TodayOpening();
      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT   ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= @pTodayOpening ");
      _sb.AppendLine("                          THEN ACP_INI_BALANCE ELSE 0 END) ,0) AS DAILY ");
      // Adding minus the day number plus one moves today's opening back to day 1 of its month at
      // the same time; an opening on day 17 at 08:00 gives day 1 at 08:00.
      _sb.AppendLine("        , ISNULL(SUM(CASE WHEN ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY,@pTodayOpening) + 1, @pTodayOpening) ");
      _sb.AppendLine("                          THEN ACP_INI_BALANCE ELSE 0 END) ,0) AS MONTHLY ");
      _sb.AppendLine("        , ISNULL(SUM(ACP_INI_BALANCE),0) AS GLOBAL ");

      if (!isVirtual)
      {
        // The account sums are extra columns over the same rows and are read only when selected.
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN (ACP_PROMO_DATE >= @pTodayOpening AND   ACP_ACCOUNT_ID  = @pAccountId) ");
        _sb.AppendLine("                         THEN ACP_INI_BALANCE ELSE 0 END) ,0) AS DAILY_ACC ");
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN (ACP_PROMO_DATE >= DATEADD(DAY, -DATEPART(DAY,@pTodayOpening) + 1, @pTodayOpening) AND   ACP_ACCOUNT_ID  = @pAccountId) ");
        _sb.AppendLine("                         THEN ACP_INI_BALANCE ELSE 0 END) ,0) AS MONTHLY_ACC ");
      }

      _sb.AppendLine("   FROM  ACCOUNT_PROMOTIONS WITH(INDEX(IX_acp_promo_id_account_date))");
      _sb.AppendLine("  WHERE  ACP_PROMO_ID = @pPromoId ");

      if (Misc.IsPromoGamesEnabled())
      {
        _sb.AppendLine("  AND   ACP_STATUS NOT IN (@pPendingPlayer,@pNotGranted, @pNotGrantedExpired, @GrantedExpired, @NotGrantedExpiredRecalculate, @GrantedExpiredRecalculate) ");
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = todayOpening;
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = promotionId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;

          if (Misc.IsPromoGamesEnabled())
          {
            _sql_cmd.Parameters.Add("@pPendingPlayer", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
            _sql_cmd.Parameters.Add("@pNotGranted", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED;
            _sql_cmd.Parameters.Add("@pNotGrantedExpired", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED;
            _sql_cmd.Parameters.Add("@GrantedExpired", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED;
            _sql_cmd.Parameters.Add("@NotGrantedExpiredRecalculate", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED_RECALCULATE;
            _sql_cmd.Parameters.Add("@GrantedExpiredRecalculate", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED_RECALCULATE;
          }

          using (SqlDataReader reader = _sql_cmd.ExecuteReader())
          {
            if (!reader.Read())
            {
              return false;
            }

            usedCreditInfo.global_daily_credit_used = (decimal)reader.GetDecimal(0);
            usedCreditInfo.global_monthly_credit_used = (decimal)reader.GetDecimal(1);
            usedCreditInfo.global_credit_used = (decimal)reader.GetDecimal(2);

            if (!isVirtual)
            {
              usedCreditInfo.account_daily_credit_used = (decimal)reader.GetDecimal(3);
              usedCreditInfo.account_monthly_credit_used = (decimal)reader.GetDecimal(4);
            }


            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetUsedCreditPromotion

    /// <summary>
    /// Adds a grant of the given promotion to the Promotions table and inserts it. An exception is
    /// logged, and false is returned.
    /// </summary>
    internal Boolean AddPlayPointPromotion(Int64 OperationId, Int64 AccountId, Int32 AccountLevel,
                                            Currency TotalRecharged, Points TotalPoints,
                                            Boolean Awarded, Currency AwardedAmount,
                                            DataTable Promotions, Int64 PromotionId,
                                            SqlTransaction SqlTrx)
    {
      AccountPromotion PromotionData;
      PromotionData = new AccountPromotion();

      try
      {
        // Reads by id without an account, so no journey limit applies; a missing promotion returns
        // false before anything is added.
        if (!Promotion.ReadPromotionData(SqlTrx, PromotionId, PromotionData))
        {
          return false;
        }

        // The grant is added to the caller's Promotions table, and that table is then passed to
        // AccountPromotion.InsertAccountPromotions.
        if (!AccountPromotion.AddPromotionToAccount(OperationId, AccountId, AccountLevel, TotalRecharged, TotalPoints, Awarded,
                                                       AwardedAmount, PromotionData, Promotions))
        {
          return false;
        }

        if (!AccountPromotion.InsertAccountPromotions(Promotions, false, true, SqlTrx, false))
        {
          return false;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Reads CashDesk.DrawConfiguration.RechargePercentagePromotion, which defaults to off.
    /// </summary>
    public static Boolean IsEnabledPromotionPctRecharge()
    {
      return GeneralParam.GetBoolean("CashDesk.DrawConfiguration", "RechargePercentagePromotion", false);
    } // IsEnabledPromotionPctRecharge

    public static int NumDaysForNetWinEvaluate()
    {
      // Passes a default of 1 and the bounds 1 and BONUSSPIN_MAX_DAY_EVALUATE to
      // GeneralParam.GetInt32.
      return GeneralParam.GetInt32("BonusSpin", "NumDaysForNetWinEvaluate", 1, 1, BONUSSPIN_MAX_DAY_EVALUATE);
    }

    public static int NetCashPercentage()
    {
      // Defaults to BONUSSPIN_RECHARGE_PERCENT when unset.
      return GeneralParam.GetInt32("BonusSpin", "NetCashPercentage", BONUSSPIN_RECHARGE_PERCENT);
    }

    public static bool AutomaticProcess()
    {
      // Defaults to true when the parameter is missing.
      return GeneralParam.GetBoolean("BonusSpin", "AutomaticProcess", true);
    }
    /// <summary>
    /// Acquire MinimumNetCashAmount
    /// </summary>
    /// <returns>General Parameters values for bonusspin with minimum default value 0</returns>
    public static int MinNetCashAmount()
    {
      return GeneralParam.GetInt32("BonusSpin", "MinNetCashAmount", BONUSSPIN_MIN_NETCASH_AMOUNT);
    }
    public static bool AutomaticSelectionAccount()
    {
      // Defaults to true when the parameter is missing.
      return GeneralParam.GetBoolean("BonusSpin", "AutomaticSelectionAccount", true);
    }
    public static int NumManualRecalculateNetCash()
    {
      // Defaults to BONUSSPIN_NUM_NETCASH_RECALCULATE when unset.
      return GeneralParam.GetInt32("BonusSpin", "NumManualRecalculateNetCash", BONUSSPIN_NUM_NETCASH_RECALCULATE);
    }

    public static Int32 PromotionNonRedeemLimit()
    {
      return GeneralParam.GetInt32("ManualPromotions", "PromotionNonRedeemLimit", DEFAULT_NON_REDEEM_LIMIT);
    }

    /// <summary>
    /// Returns 0 when ManualPromotions.OnlyWhenTotalNotRedeemableBalanceIsZero is on, and
    /// PromotionNonRedeemLimit otherwise; with the flag off and a limit of 500 it returns 500.
    /// </summary>
    public static Int32 PromotionWithNonRedeemCreditLimit()
    {
      Boolean _only_if_total_zero = GeneralParam.GetBoolean("ManualPromotions", "OnlyWhenTotalNotRedeemableBalanceIsZero");
      Int32 _limit = 0;

      if (!_only_if_total_zero)
      {
        _limit = Promotion.PromotionNonRedeemLimit();
      }
      return _limit;
    }


    /// <summary>
    /// Check the Promotion Settings "ExecutePlayCashAutomatically" 
    /// </summary>
    /// <returns>Boolean</returns>
    public static Boolean ExecutePlayCashAutomatically()
    {
      // Defaults to true when the parameter is missing.
      return GeneralParam.GetBoolean("DisplayTouch", "ExecutePlayCashAutomatically", true);
    }
    /// <summary>
    /// Get the accepted promotions of the account
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="SqlTrans"></param>
    /// <param name="DtPromotions"></param>
    /// <param name="DtPromoBlocked"></param>
    /// <param name="PromoId"></param>
    /// <returns></returns>
    public static DataTable ProcessPromotionByAccount(Int64 AccountId, SqlTransaction SqlTrans, DataSet DtPromotions, ref DataTable DtPromoBlocked, Int64 PromoId)
    {
      DataTable _dt_accepted_promotions = new DataTable();
      Promotion.PROMOTION_STATUS _results = Promotion.PROMOTION_STATUS.PROMOTION_OK;

      // Judges the given DataSet at the current instant against the full candidate set, names the
      // placeholder row from resource STR_FRM_AMOUNT_INPUT_002, and returns a copy of the accepted
      // rows. The overall status is discarded.
      _dt_accepted_promotions = ProcessPromotions(AccountId, Resource.String("STR_FRM_AMOUNT_INPUT_002"), ref _results, SqlTrans, DtPromotions, WGDB.Now, WGDB.Now, false, ref DtPromoBlocked, PromoId).Copy();

      return _dt_accepted_promotions;
    }

    /// <summary>
    /// Create Data Table with columns (PM_PROMOTION_ID,PM_ENABLED_SITES,PM_STATUS)
    /// </summary>
    /// <returns></returns>
    public static DataTable CreatePromotionTable()
    {
      DataTable _dataTable = new DataTable();

      DataColumn _Id = _dataTable.Columns.Add("PM_PROMOTION_ID", Type.GetType("System.Int64"));
      _Id.AutoIncrement = true;   // set column as auto incrementing               
      _Id.AutoIncrementSeed = -1; // start value for auto incremented column - by Default 1 
      _Id.AutoIncrementStep = -1; // step value for auto incremented column      

      _dataTable.Columns.Add("PM_ENABLED_SITES", Type.GetType("System.String"));
      _dataTable.Columns.Add("PM_STATUS", Type.GetType("System.Int32"));

      // Rows added without an id get -1, -2, -3 and so on, and the primary key keeps them unique
      // within the table.
      _dataTable.PrimaryKey = new DataColumn[] { _dataTable.Columns["PM_PROMOTION_ID"] };

      return _dataTable;
    }

    // PURPOSE: Get General param for using Spent Required Flags for check player conditionals
    //
    //  PARAMS:
    //
    //  RETURNS: True if player conditionals Spent Required Flags will be checked into the player's points
    public static Boolean SpentRequiredFlagsAllowed()
    {
      // Defaults to off.
      return GeneralParam.GetBoolean("Promotions", "SpendRequiredFlags", false);
    }

    // PURPOSE: Check if the promotion is a manual promotion with a promo game
    //
    // RETURNS: true if it is
    //
    public static Boolean IsPlayCashManual(String promotionId, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("      SELECT   PM_TYPE                                      ");
        _sb.AppendLine("        FROM   PROMOTIONS                                   ");
        _sb.AppendLine("  INNER JOIN   PROMOGAMES ON (PG_ID = PM_PROMOGAME_ID)      ");
        _sb.AppendLine("       WHERE   PM_PROMOTION_ID     = @pPromotionId          ");
        _sb.AppendLine("         AND   PM_TYPE             = @pPromotionType        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // A non-numeric id throws here; the catch logs it and the method returns false.
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = Convert.ToInt64(promotionId);
          _cmd.Parameters.Add("@pPromotionType", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.MANUAL;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // True when the promotion is MANUAL and its PM_PROMOGAME_ID matches an existing
            // PROMOGAMES row.
            if (_reader.HasRows)
            {
              return true;
            }
            else
            {
              return false;
            }

          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    public static Int32 MinNetCashAmountManual()
    {
      // Defaults to BONUSSPIN_MIN_NETCASH_AMOUNT when unset.
      return GeneralParam.GetInt32("BonusSpin", "MinNetCashAmountManual", BONUSSPIN_MIN_NETCASH_AMOUNT);
    }

    /// <summary>
    /// True only when email-validation blocking of promotions is enabled and Misc.IsEmailValidated
    /// rejects the account's stored status. The status is read in either case, and a missing
    /// account reads as 0. Every candidate search in this class calls this check first.
    /// </summary>
    public static Boolean PromotionBlockedForEmailValidation(SqlTransaction SqlTrx, Int64 AccountId)
    {
      Boolean _promotion;
      Int32 _accountValidation;

      _promotion = false;

      _accountValidation = ReadAccountDataEmailValidated(SqlTrx, AccountId);

      // if gp is on and email account is not validated
      if (Misc.IsEmailValidationBlockPromotionsEnabled() && !Misc.IsEmailValidated(_accountValidation))
      {
        _promotion = true;
      }

      return _promotion;
    }

    /// <summary>
    /// Runs the same test as PromotionBlockedForEmailValidation, but against the user-blocking
    /// switch.
    /// </summary>
    public static Boolean UserBlockedForEmailValidation(SqlTransaction SqlTrx, Boolean NotRequest, Int64 AccountId)
    {
      Boolean _bolck;
      Int32 _accountValidation;

      _bolck = false;

      _accountValidation = ReadAccountDataEmailValidated(SqlTrx, AccountId);

      // if gp is on and email account is not validated
      if (Misc.IsEmailValidationBlockUsersEnabled() && !Misc.IsEmailValidated(_accountValidation))
      {
        _bolck = true;
      }

      return _bolck;
    }

  } // class Promotion
}
