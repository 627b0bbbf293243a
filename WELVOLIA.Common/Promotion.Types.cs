namespace WELVOLIA.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using Bralavia.Constants.Legacy;
    using Bralavia.Constants.Legacy.Promotions;
    using Bralavia.Drawings.Application.BusinessLayer.Dtos;
    using Bralavia.Logger;

    /// <summary>
    /// This class contains all of collateral objects when inheriting from classes of Promotions
    /// This class it is just to avoid having to copy and paste code if inheritating from existing class
    /// </summary>
    public partial class Promotion
    {
        #region Public methods

        /// <summary>
        /// Gets the Promotion Status By Account ID
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public static DataTable GetPromotionStatusByAccountID(Int64 accountId, SqlTransaction SqlTrx)
        {
            // Returned even when the query fails: the catch only logs, so callers get an empty
            // table, not an exception, and can't tell an error from an account with no promotions.
            DataTable _return = new DataTable();

            try
            {
                StringBuilder _sb = new StringBuilder();
                _sb.AppendLine(" SELECT                                                                         ");
                _sb.AppendLine("  ACP_STATUS,                                                                   ");
                // Rows always have a name column; a null holder name becomes the literal 'XPromo'.
                _sb.AppendLine("  ISNULL(AC_HOLDER_NAME, 'XPromo'),                                            ");
                _sb.AppendLine("  ACP_CREDIT_TYPE,                                                              ");
                // Credit types 1, 2 and 3 are mapped to text; any other value gives a null
                // description.
                _sb.AppendLine("  CASE ACP_CREDIT_TYPE  WHEN 1 THEN 'NR1' WHEN 2 THEN 'NR2' WHEN 3 THEN 'REDEEMABLE' END ACP_CREDIT_TYPE_DESCRIPTION,                       ");
                _sb.AppendLine("  ACP_INI_BALANCE,                ");
                _sb.AppendLine("  ACP_POINTS,                      ");
                _sb.AppendLine("  ACP_CREATED,  ");
                // A constant column; every row carries the same 'Requested' text whatever
                // ACP_STATUS holds.
                _sb.AppendLine(" 'Requested' REQUESTED , ");
                _sb.AppendLine("  ACP_BALANCE ");
                // The index hint makes the query fail if IX_acp_created_status is renamed or
                // dropped, and the catch then returns an empty table.
                _sb.AppendLine(" FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_created_status)) ");
                _sb.AppendLine("  JOIN   ACCOUNTS ON  (ACP_ACCOUNT_ID = AC_ACCOUNT_ID) ");
                // The account filter sits in the join condition, not a WHERE; for an inner join
                // the result is the same.
                _sb.AppendLine("  AND ACP_ACCOUNT_ID = @pAccountID  ");
                // Newest promotion first; callers reading the first row get the latest one.
                _sb.AppendLine("  ORDER BY   ACP_CREATED DESC ");

                // The command joins the caller's transaction, so SqlTrx must be open and keep its
                // connection.
                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountId;

                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                    {
                        _return.Load(_sql_reader);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }

            return _return;
        }

        #endregion
        /// <summary>
        /// Stored as integers, so existing values must not be renumbered.
        /// </summary>
        public enum PROMOTION_SPECIAL_PERMISSION
        {
            PROMOTION_SPECIAL_PERMISSION_NOT_SET = 0,
            PROMOTION_SPECIAL_PERMISSION_A = 1,
            PROMOTION_SPECIAL_PERMISSION_B = 2,
        };

        public enum PROMOTION_GENDER_FILTER
        {
            PROMOTION_GENDER_FILTER_NOT_SET = 0,
            PROMOTION_GENDER_FILTER_MEN = 1,
            PROMOTION_GENDER_FILTER_WOMEN = 2,
            ALL_GENDERS = PROMOTION_GENDER_FILTER_NOT_SET, // the name CheckPromotionApplicable uses for "no gender filter"
        };

        public enum PROMOTION_BIRTHDAY_FILTER
        {
            PROMOTION_BIRTHDAY_FILTER_NOT_SET = 0,
            PROMOTION_BIRTHDAY_FILTER_DAY_ONLY = 1,
            PROMOTION_BIRTHDAY_FILTER_WHOLE_MONTH = 2,
            PROMOTION_BIRTHDAY_FILTER_AGE_INCLUDED = 3,
            PROMOTION_BIRTHDAY_FILTER_AGE_EXCLUDED = 4,
            PROMOTION_BIRTHDAY_FILTER_NONE = PROMOTION_BIRTHDAY_FILTER_NOT_SET, // the name CheckPromotionApplicable uses for "no birthday filter"
        };

        public enum PROMOTION_CREATED_ACCOUNT_FILTER
        {
            PROMOTION_CREATED_ACCOUNT_FILTER_NOT_SET = 0,
            PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAY_ONLY = 1,
            PROMOTION_CREATED_ACCOUNT_FILTER_WORKING_DAYS_INCLUDED = 2,
            PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_WHOLE_MONTH = 3,
            PROMOTION_CREATED_ACCOUNT_FILTER_ANNIVERSARY_DAY_ONLY = 4,
            CREATED_ACCOUNT_FILTER_NONE = PROMOTION_CREATED_ACCOUNT_FILTER_NOT_SET, // the name CheckPromotionApplicable uses for "no filter"
        };

        /// <summary>
        /// Currency is a value type here, so a default struct holds zero days and a zero minimum
        /// cash-in.
        /// </summary>
        public struct PROMOTION_FREQUENCY_FILTER
        {
            public int LastDays;
            public int MinDays;
            public Currency MinCashIn;
        };

        public enum ACCOUNT_HOLDER_GENDER
        {
            ACCOUNT_HOLDER_GENDER_NOT_SET = 0,
            ACCOUNT_HOLDER_GENDER_MALE = 1,
            ACCOUNT_HOLDER_GENDER_FEMALE = 2,
        };

        public enum ACCOUNT_TYPE
        {
            ACCOUNT_TYPE_ANONYMOUS = 0,
            ACCOUNT_TYPE_PERSONAL = 1,
        };

        public enum EXPIRATION_TYPE
        {
            EXPIRATION_TYPE_NOT_SET = 0,
            EXPIRATION_TYPE_DAYS = 1,
            EXPIRATION_TYPE_HOURS = 2,
        };

        /// <summary>
        /// Stored as integers, so existing values must not be renumbered; there is no weekly member
        /// even though the data class has weekly limits.
        /// </summary>
        public enum PROMOTION_LIMIT_TYPE
        {
            PROMOTION_DAILY_LIMIT = 0,
            PROMOTION_MONTHLY_LIMIT = 1,
            PROMOTION_GLOBAL_DAILY_LIMIT = 2,
            PROMOTION_GLOBAL_MONTHLY_LIMIT = 3,
            PROMOTION_GLOBAL_LIMIT = 4,
        };

        // PROMO_STATUS_AUTHORIZED
        public enum PROMOTION_STATUS
        {
            PROMOTION_OK = 0,
            PROMOTION_OK_MODIFIED_AMOUNTS = 1,
            PROMOTION_REDUCED_REWARD = 2,
            PROMOTION_NO_LAST_DATE = 3, // applicable, as OK

            // Negative
            PROMOTION_GENERIC_ERROR = -1,
            PROMOTION_BELOW_MINIMUM = -2,

            // PROMO_STATUS_NOT_AUTHORIZED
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
            PROMOTION_NATIONALITY_FILTER = -39,
            PROMOTION_BELOW_MINIMUM_COININ = -40,
            PROMOTION_BELOW_COININ = -41,
            PROMOTION_BELOW_MINIMUM_POINTS = -42,
            PROMOTION_BELOW_POINTS = -43,

        } // PROMOTION_STATUS

        /// <summary>
        /// Plain mutable data holder; reference members such as the lists and DataTables are null
        /// until set.
        /// </summary>
        public class TYPE_PROMOTION_DATA
        {
            // General Data
            public long Id;
            public string Name;
            public Boolean enabled;
            public PROMOTION_SPECIAL_PERMISSION special_permission;
            public PROMOTION_TYPE type;		//  Visible, Non-Redeemable,...

            public DateTime date_start;
            public DateTime date_finish;
            /// <summary>
            /// One bit per weekday; which bit is which day is set by the code that tests it.
            /// </summary>
            public int schedule_weekdays;						// Bit Mask for each weekday
            public int schedule1_time_from;
            public int schedule1_time_to;

            public Boolean schedule2_enabled;
            public int schedule2_time_from;
            public int schedule2_time_to;
            public PROMOTION_GENDER_FILTER gender_filter;
            public PROMOTION_BIRTHDAY_FILTER birthday_filter;
            /// <summary>
            /// Typed with the birthday filter enum; the age values 3 and 4 decide whether
            /// age_from..age_to is included or excluded.
            /// </summary>
            public PROMOTION_BIRTHDAY_FILTER age_filter;
            public int age_from;
            public int age_to;
            /// <summary>
            /// One bit per holder level, tested against TYPE_ACCOUNT_DATA.holder_level.
            /// </summary>
            public int level_filter;			// Bit Mask for each level
            public PROMOTION_FREQUENCY_FILTER frequency_filter;
            public Currency min_cash_in;			// Minimum cash to play with
            public Currency min_cash_in_reward;    // Minimum reward
            public Boolean won_lock_enabled;
            public Currency won_lock;			// % of Won to lock and exceeded to deposit on cage. Reward is allowed to be a winning (until the configured limit), so the won lock can convert a peak into a big sum
            public AccountPromotionLock won_lock_config; // Config for the won lock	
            public Currency cash_in;				// Cash to play for 
            public Currency cash_in_reward;		// Reward for cash in if it is not a percentage
            public Currency cash_in_max_reward;	// Bonus on cash in limit. It is a big limit, because the reward is allowed to be a winning, so reward can convert a peak into a big sum
            public int num_tokens;				// Number of tokens to give
            public string token_name;				// Name of token
            public Currency token_reward;			// Reward per token
            public Currency daily_limit;
            public Currency weekly_limit;
            public Currency monthly_limit;
            public Currency patron_limit;
            public Currency global_daily_limit;
            public Currency global_weekly_limit;
            public Currency global_monthly_limit;
            public Currency global_limit;
            public int global_daily_times_limit;
            public int global_weekly_times_limit;
            public int global_monthly_times_limit;
            public int global_times_limit;
            public int daily_times_limit;
            public int weekly_times_limit;
            public int monthly_times_limit;
            public int patron_times_limit;

            public Currency min_spent;			     // Minimum spent to play with
            public Currency min_spent_reward;        // Minimum reward
            public Currency spent;				     // Spent to play for 
            public Currency spent_reward;		     // Reward for spent if it is not a percentage

            
            public Currency min_played;			     // Minimum played to play with
            public Currency min_played_reward;       // Minimum reward
            public Currency played;				     // Played to play for 
            public Currency played_reward;		     // Reward for played if it is not a percentage

            //CoinIn
            public Currency min_coinin;              // Minimum CoInIn to play with
            public Currency min_coinin_reward;       // Minimum reward
            public Currency coinin;                  // Coinin to play for 
            public Currency coinin_reward;           // Reward for coinin if it is not a percentage

            //Points
            public Currency min_points;              // Minimum points to play with
            public Currency min_points_reward;       // Minimum reward
            public Currency points;                  // Points to play for 
            public Currency points_reward;           // Reward for points if it is not a percentage

            public DateTime last_executed;
            public DateTime next_execution;
            public ProviderList provider_list;
            public TerminalList terminal_list;
            public TerminalList terminal_list_coinin;
            public TerminalList terminal_list_points;
            public NationalityList nationality_list;
            public IList<DrawOfferDto> draw_offer_list;

            public EXPIRATION_TYPE expiration_type;
            public Int32 expiration_value;

            public DateTime actual_promo_date;
            public ACCOUNT_PROMO_CREDIT_TYPE credit_type;
            public DateTime must_expire;
            public DataTable flags_awarded;
            public DataTable flags_required;

            public DateTime expiration_limit;

            //Points to Credits
            public Int64 points_to_credits_id;
            public Boolean is_vip;

            public PROMOTION_CREATED_ACCOUNT_FILTER created_account_filter;
            public Int32 working_days_included;
            public int anniversary_year_from;
            public int anniversary_year_to;

            public bool apply_tax;

            public Int64 PromoGameId;
            public string PyramidalDist;
            public decimal PromoGameReturnPricePct;
            public decimal PromoGamePctByCharge;

            public GiftsByLevel GiftsByLevel;

            // Spent required Flag for Promotions Operations GoM with SpentRequired = True, WIN-2810
            public bool SpentRequiredFlag;

            // GoM Promotions to se obtained from Account Promotions
            public bool IsPromotionGoM;
            public bool DecreaseSpentRedeemableGom;

            public bool FlagRequire;

            // Promotion Category 
            public int CategoryId;

            // Tax on prizes form
            public Boolean IncludePrizeTaxForm;

            public String TextOnPromoBOX;
            public Boolean VisibleOnPromoBOX;
            public PROMOTION_AWARD_TARGET AwardOnPromoBOX;
            public String TicketFooter;
            /// <summary>
            /// Null means no image resource is set.
            /// </summary>
            public Int64? SmallResourceId;
            public Int64? LargeResourceId;
        } // TYPE_PROMOTION_DATA

        /// <summary>
        /// Plain data holder for the account checked against a promotion's filters.
        /// </summary>
        public class TYPE_ACCOUNT_DATA
        {
            public Int64 id;
            public ACCOUNT_TYPE user_type;
            public Boolean blocked;
            public ACCOUNT_HOLDER_GENDER holder_gender;
            public DateTime holder_birth_date;
            public int holder_level;
            /// <summary>
            /// Starts at a zero balance, so it is never null before it is loaded.
            /// </summary>
            public MultiPromos.AccountBalance balance = MultiPromos.AccountBalance.Zero;
            public int terminal_id;
            public Boolean is_logged_in;
            public Boolean is_virtual;
            public Boolean is_vip;
            public DateTime created;
            public int HolderNationality;

        } // TYPE_ACCOUNT_DATA

        /// <summary>
        /// Per-promotion usage counters. Credit amounts are compared against the Currency limits
        /// and counts against the *_times_limit fields of TYPE_PROMOTION_DATA.
        /// </summary>
        public class TYPE_PROMO_CREDIT_USED
        {
            public decimal account_daily_credit_used;
            public decimal account_monthly_credit_used;
            public decimal account_weekly_credit_used;
            public decimal account_credit_used;
            public decimal global_daily_credit_used;
            public decimal global_monthly_credit_used;
            public decimal global_weekly_credit_used;
            public decimal global_credit_used;
            public int account_daily_times_used;
            public int account_monthly_times_used;
            public int account_weekly_times_used;
            public int account_times_used;
            public int global_daily_times_used;
            public int global_monthly_times_used;
            public int global_weekly_times_used;
            public int global_times_used;
        } // TYPE_PROMO_CREDIT_USED
    }
}
