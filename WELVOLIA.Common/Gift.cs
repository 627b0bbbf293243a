/*
 * Holds one gift's catalogue data and uses it to check and explain a points redemption for a
 * player's card. A gift is filled either from a DataRow, or by DB_GiftData, which reads it by id
 * and prices it for a given account, or by DB_DrawData, which loads only a draw's name.
 * CheckGiftRequest and GetMessage read those loaded fields, so a loader should run first.
 * CheckGiftRequest returns the first failing rule as a GIFT_MSG. GetMessage turns such a code into
 * localized text plus the dialog buttons to show. Failures in the loaders and in the check are
 * logged and reported as false rather than thrown.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using WELVOLIA.Common;
using static Bralavia.Constants.Legacy.Gifts;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    /// <summary>
    /// Class for managing a specific Gift
    /// </summary>
    public class Gift
    {
        /// <summary>
        /// Result codes of a redemption check. GetMessage builds text only for CARD_ERROR (1)
        /// through NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST (8); for any other value it returns false
        /// with no text.
        /// </summary>
        public enum GIFT_MSG
        {
            UNKNOWN = 0,
            CARD_ERROR = 1,
            NOT_ENOUGH_POINTS = 2,
            NOT_AVAILABLE = 3,
            NOT_ENOUGH_STOCK = 4,
            CARD_HAS_NON_REDEEMABLE = 5,
            PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS = 6,
            GIFT_REDEEM_LIMIT_EXCEEDED = 7,
            NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST = 8,
            BLOQUED_BY_EMAIL_VALIDATION = 9,
            RECHARGE_OUT_GAMING_DAY = 10,
            /// <summary>
            /// OK shares the value 0 with UNKNOWN, so the two cannot be told apart;
            /// CheckGiftRequest starts from this value and leaves it when every rule passes.
            /// </summary>
            OK = UNKNOWN, // no message: the request has no error
        }

        /// <summary>
        /// .NET custom number formats for point amounts: "#,##0" groups thousands and drops
        /// decimals (1234567.4 gives "1,234,567" in an invariant culture). The decimal variant
        /// keeps two places ("1,234,567.40").
        /// </summary>
        public const String FORMAT_POINTS = "#,##0";
        public const String FORMAT_POINTS_DEC = "#,##0.00";
        //
        // Current Gift properties
        //
        private Int64 m_gift_id;
        /// <summary>
        /// Either the catalogue name, or the raffle-prefixed draw name when DB_DrawData loaded this
        /// gift.
        /// </summary>
        private String m_gift_name;
        private GIFT_TYPE m_type;
        /// <summary>
        /// Points the redemption costs. DB_GiftData chooses this value by the account's holder
        /// level, so the same gift can cost differently per account.
        /// </summary>
        private Decimal m_points;
        /// <summary>
        /// Filled from GI_NON_REDEEMABLE by the DataRow constructor and from GI_CONVERSION_TO_NRC
        /// by DB_GiftData.
        /// </summary>
        private Decimal m_conversion_nrc;
        /// <summary>
        /// Set only by the DataRow constructor or the setter; DB_GiftData does not read it.
        /// </summary>
        Int64 m_external_identifier;
        Int32 m_current_stock;
        Int32 m_requested_counter;
        /// <summary>
        /// Not assigned anywhere in this class except through ForRequestCounter's setter, so it
        /// starts at zero.
        /// </summary>
        Int32 m_for_request_counter;
        Int32 m_delivery_counter;
        Boolean m_available;
        /// <summary>
        /// Backs Ok: it becomes true only when a loader succeeds, and ClearGift resets it to false.
        /// </summary>
        Boolean m_gift_data_ok;
        /// <summary>
        /// Assigned only by the DataRow constructor; the other construction path leaves it at its
        /// default.
        /// </summary>
        public GiftSource Source;
        private Int32 m_account_daily_limit;
        private Int32 m_account_monthly_limit;
        private Int32 m_global_daily_limit;
        private Int32 m_global_monthly_limit;
        /// <summary>
        /// Promotion linked through the gift's points-to-credits entry; zero means none was found.
        /// </summary>
        private Int64 m_promotion_id;
        private Int64 m_points_to_credits_id;
        /// <summary>
        /// Read as an int from PTC_TOTAL_REDEMPTION_POINTS_ENABLED, which is zero when the gift has
        /// no points-to-credits entry.
        /// </summary>
        private Int32 m_total_points_redeemption_enabled;
        /// <summary>
        /// Nothing in this class assigns this value; only the
        /// ConversionNrcForTotalPointsReedemption setter does.
        /// </summary>
        private Decimal m_conversion_nrc_total_points_redeemption;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Gift class.
        /// </summary>
        public Gift()
        {
            // Starts from the cleared state: Type is Unknown_999, Available is false, Ok is false.
            // Callers fill the gift afterwards with DB_GiftData or DB_DrawData.
            ClearGift();
        }

        /// <summary>
        /// Initializes a new instance of the Gift class, based on a data row
        /// </summary>
        /// <param name="Row"></param>
        public Gift(DataRow Row)
        {
            // Clears first so that the fields this constructor does not read, such as the
            // requested and delivery counters, start from known values.
            ClearGift();
            // Each column is unboxed with a direct cast, so it must be present, non-null and of
            // exactly the cast type; a DBNull or a different numeric type throws
            // InvalidCastException from the constructor.
            m_gift_id = (Int64)Row["GI_GIFT_ID"];
            m_gift_name = (String)Row["GI_NAME"];
            m_type = (GIFT_TYPE)Row["GI_TYPE"];
            m_points = (Decimal)Row["GI_POINTS"];
            Source = (GiftSource)Row["GIFT_SOURCE"];
            m_conversion_nrc = (Decimal)Row["GI_NON_REDEEMABLE"];
            m_external_identifier = (Int64)Row["GI_EXTERNAL_IDENTIFIER"];
            // The row carries no stock or availability data, so the gift is assumed to have one
            // unit and to be available. With these values CheckGiftRequest's devolution stock rule
            // passes, since 1 is not below 1 and not at most 0.
            m_current_stock = 1;
            m_requested_counter = 0;
            m_delivery_counter = 0;
            m_available = true;
            m_account_daily_limit = (Int32)Row["GI_ACCOUNT_DAILY_LIMIT"];
            m_account_monthly_limit = (Int32)Row["GI_ACCOUNT_MONTHLY_LIMIT"];
            m_global_daily_limit = (Int32)Row["GI_GLOBAL_DAILY_LIMIT"];
            m_global_monthly_limit = (Int32)Row["GI_GLOBAL_MONTHLY_LIMIT"];
            // Marks the gift as loaded without a database round trip, the same as a successful
            // DB_GiftData.
            m_gift_data_ok = true;
        }

        #endregion Constructor

        /// <summary>
        /// Read-only: only the DataRow constructor and DB_GiftData assign the id.
        /// </summary>
        public Int64 GiftId
        {
            get { return m_gift_id; }
        }

        /// <summary>
        /// Gets or sets the external identifier, based on type's gift: Promotion ID, Draw Id, Credit Type
        /// </summary>
        public Int64 External_Identifier
        {
            get { return m_external_identifier; }
            set { m_external_identifier = value; }
        }

        /// <summary>
        /// Gets or sets the gift name or description.
        /// </summary>
        public String GiftName
        {
            get { return m_gift_name; }
            set { m_gift_name = value; }
        }

        /// <summary>
        /// Gets or sets the required gift points.
        /// </summary>
        public Decimal Points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        /// <summary>
        /// Gets or sets the TitoPointsRedemptionEnabled value.
        /// </summary>
        public Int32 TotalPointsReedemptionEnabled
        {
            get { return m_total_points_redeemption_enabled; }
            set { m_total_points_redeemption_enabled = value; }
        }

        /// <summary>
        /// Gets or sets the PointsToCreditId value.
        /// </summary>
        public Int64 PointsToCreditId
        {
            get { return m_points_to_credits_id; }
            set { m_points_to_credits_id = value; }
        }

        /// <summary>
        /// Gets or sets the Gift Conversion NRC.
        /// </summary>
        public Decimal ConversionNrcForTotalPointsReedemption
        {
            get { return m_conversion_nrc_total_points_redeemption; }
            set { m_conversion_nrc_total_points_redeemption = value; }
        }
        /// <summary>
        /// Gets or sets the Gift Conversion NRC.
        /// </summary>
        public Decimal ConversionNRC
        {
            get { return m_conversion_nrc; }
            set { m_conversion_nrc = value; }
        }

        /// <summary>
        /// Gets or sets if the gift is available.
        /// </summary>
        public Boolean Available
        {
            get { return m_available; }
            set { m_available = value; }
        }

        /// <summary>
        /// Gets or sets the current stock.
        /// </summary>
        public Int32 Stock
        {
            get { return m_current_stock; }
            set { m_current_stock = value; }
        }

        /// <summary>
        /// Gets or sets the Requested counter.
        /// </summary>
        public Int32 RequestedCounter
        {
            get { return m_requested_counter; }
            set { m_requested_counter = value; }
        }

        /// <summary>
        /// Gets or sets the Delivery counter.
        /// </summary>
        public Int32 DeliveryCounter
        {
            get { return m_delivery_counter; }
            set { m_delivery_counter = value; }
        }

        /// <summary>
        /// True after the DataRow constructor or a successful DB_GiftData or DB_DrawData call.
        /// Callers can also force it through the setter.
        /// </summary>
        public Boolean Ok
        {
            get { return m_gift_data_ok; }
            set { m_gift_data_ok = value; }
        }

        /// <summary>
        /// Gets or sets the gift's type
        /// </summary>
        public GIFT_TYPE Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the gift's daily limit to account
        /// </summary>
        public Int32 AccountDailyLimit
        {
            get { return m_account_daily_limit; }
            set { m_account_daily_limit = value; }
        }

        /// <summary>
        /// Gets or sets the gift's monthly limit to account
        /// </summary>
        public Int32 AccountMonthlyLimit
        {
            get { return m_account_monthly_limit; }
            set { m_account_monthly_limit = value; }
        }

        /// <summary>
        /// Gets or sets the gift's daily limit to all users
        /// </summary>
        public Int32 GlobalDailyLimit
        {
            get { return m_global_daily_limit; }
            set { m_global_daily_limit = value; }
        }

        /// <summary>
        /// Gets or sets the gift's montly limit to all users
        /// </summary>
        public Int32 GlobalMonthlyLimit
        {
            get { return m_global_monthly_limit; }
            set { m_global_monthly_limit = value; }
        }

        /// <summary>
        /// Gets or sets the gift's related promotion id
        /// </summary>
        public Int64 PromotionId
        {
            get { return m_promotion_id; }
            set { m_promotion_id = value; }
        }

        /// <summary>
        /// Gets or sets the for Request counter.
        /// </summary>
        public Int32 ForRequestCounter
        {
            get { return m_for_request_counter; }
            set { m_for_request_counter = value; }
        }

        /// <summary>
        /// Returns the name of the gift type
        /// </summary>
        public String TypeName
        {
            get
            {
                // Maps each known gift type to its localized label; any other type, including the
                // cleared Unknown_999, falls through and returns an empty string.
                switch (m_type)
                {
                    case GIFT_TYPE.DEVOLUTION_0:
                        return Resource.String("STR_FRM_ACCOUNT_POINTS_009");

                    case GIFT_TYPE.NOT_REDEEMABLE_1:
                        return Resource.String("STR_FRM_ACCOUNT_POINTS_010");

                    case GIFT_TYPE.TOTAL_POINT_REDEMPTION_4:
                        return Resource.String("STR_FRM_ACCOUNT_POINTS_022");

                    case GIFT_TYPE.DRAWS_2:

                        return Resource.String("STR_FRM_ACCOUNT_POINTS_015");

                    case GIFT_TYPE.MILESIMBER_3:
                        return Resource.String("STR_FRM_ACCOUNT_POINTS_021");
                }

                return "";
            }
        }

        /// <summary>
        /// Clear current Gift properties
        /// </summary>
        private void ClearGift()
        {
            // Resets the catalogue, stock and limit fields. The external identifier, promotion and
            // points-to-credits ids, the total-redemption flag and its conversion are not touched
            // here and keep their default zero.
            m_gift_id = 0;
            m_gift_name = "";
            // Assigned through the Type property rather than the field; the property setter only
            // stores the value.
            Type = GIFT_TYPE.Unknown_999;
            m_points = 0;
            m_conversion_nrc = 0.0m;
            m_current_stock = 0;
            m_requested_counter = 0;
            m_delivery_counter = 0;
            m_available = false;

            m_gift_data_ok = false;

            m_account_daily_limit = 0;
            m_account_monthly_limit = 0;
            m_global_daily_limit = 0;
            m_global_monthly_limit = 0;
        }

        /// <summary>
        /// Get Gift Data from database
        /// </summary>
        /// <param name="GiftId"></param>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public Boolean DB_GiftData(Int64 GiftId, Int64 AccountId)
        {
            // Loads the gift by id and prices it for one account in a single query. It returns
            // true only when the row exists and, for the not-redeemable and total-redemption
            // types, a linked promotion exists. Any database or conversion error is logged and
            // gives false.
            try
            {
                StringBuilder _str_bld;

                _str_bld = new StringBuilder();

                _str_bld.AppendLine("  SELECT   GI_NAME                                                                               ");
                // Selects one of 31 per-level price columns by the account's holder level. For
                // example, holder level 3 reads GI_POINTS_LEVEL3. Any other level, a NULL level
                // column, or an unknown account makes the subquery yield ELSE 0 or NULL, and
                // ISNULL turns the result into 0 points.
                _str_bld.AppendLine("         , ISNULL(CASE (SELECT AC_HOLDER_LEVEL                                                   ");
                _str_bld.AppendLine("                       FROM ACCOUNTS                                                             ");
                _str_bld.AppendLine("                       WHERE AC_ACCOUNT_ID = @pAccountId)                                        ");
                _str_bld.AppendLine("                 WHEN  1 THEN GI_POINTS_LEVEL1                                                   ");
                _str_bld.AppendLine("                 WHEN  2 THEN GI_POINTS_LEVEL2                                                   ");
                _str_bld.AppendLine("                 WHEN  3 THEN GI_POINTS_LEVEL3                                                   ");
                _str_bld.AppendLine("                 WHEN  4 THEN GI_POINTS_LEVEL4                                                   ");
                _str_bld.AppendLine("                 WHEN  5 THEN GI_POINTS_LEVEL5                                                   ");
                _str_bld.AppendLine("                 WHEN  6 THEN GI_POINTS_LEVEL6                                                   ");
                _str_bld.AppendLine("                 WHEN  7 THEN GI_POINTS_LEVEL7                                                   ");
                _str_bld.AppendLine("                 WHEN  8 THEN GI_POINTS_LEVEL8                                                   ");
                _str_bld.AppendLine("                 WHEN  9 THEN GI_POINTS_LEVEL9                                                   ");
                _str_bld.AppendLine("                 WHEN 10 THEN GI_POINTS_LEVEL10                                                  ");
                _str_bld.AppendLine("                 WHEN 11 THEN GI_POINTS_LEVEL11                                                  ");
                _str_bld.AppendLine("                 WHEN 12 THEN GI_POINTS_LEVEL12                                                  ");
                _str_bld.AppendLine("                 WHEN 13 THEN GI_POINTS_LEVEL13                                                  ");
                _str_bld.AppendLine("                 WHEN 14 THEN GI_POINTS_LEVEL14                                                  ");
                _str_bld.AppendLine("                 WHEN 15 THEN GI_POINTS_LEVEL15                                                  ");
                _str_bld.AppendLine("                 WHEN 16 THEN GI_POINTS_LEVEL16                                                  ");
                _str_bld.AppendLine("                 WHEN 17 THEN GI_POINTS_LEVEL17                                                  ");
                _str_bld.AppendLine("                 WHEN 18 THEN GI_POINTS_LEVEL18                                                  ");
                _str_bld.AppendLine("                 WHEN 19 THEN GI_POINTS_LEVEL19                                                  ");
                _str_bld.AppendLine("                 WHEN 20 THEN GI_POINTS_LEVEL20                                                  ");
                _str_bld.AppendLine("                 WHEN 21 THEN GI_POINTS_LEVEL21                                                  ");
                _str_bld.AppendLine("                 WHEN 22 THEN GI_POINTS_LEVEL22                                                  ");
                _str_bld.AppendLine("                 WHEN 23 THEN GI_POINTS_LEVEL23                                                  ");
                _str_bld.AppendLine("                 WHEN 24 THEN GI_POINTS_LEVEL24                                                  ");
                _str_bld.AppendLine("                 WHEN 25 THEN GI_POINTS_LEVEL25                                                  ");
                _str_bld.AppendLine("                 WHEN 26 THEN GI_POINTS_LEVEL26                                                  ");
                _str_bld.AppendLine("                 WHEN 27 THEN GI_POINTS_LEVEL27                                                  ");
                _str_bld.AppendLine("                 WHEN 28 THEN GI_POINTS_LEVEL28                                                  ");
                _str_bld.AppendLine("                 WHEN 29 THEN GI_POINTS_LEVEL29                                                  ");
                _str_bld.AppendLine("                 WHEN 30 THEN GI_POINTS_LEVEL30                                                  ");
                _str_bld.AppendLine("                 WHEN 31 THEN GI_POINTS_LEVEL31                                                  ");
                _str_bld.AppendLine("                 ELSE 0 END, 0) AS GI_POINTS                                                     ");
                // Columns are read back by position, so their order here must match the reader
                // indexes 0 to 14 below.
                _str_bld.AppendLine("         , ISNULL(GI_CONVERSION_TO_NRC, 0.0) AS GI_CONVERSION_TO_NRC                             ");
                _str_bld.AppendLine("         , GI_AVAILABLE                                                                          ");
                _str_bld.AppendLine("         , GI_TYPE                                                                               ");
                // Stock and the two counters have no ISNULL, so a NULL there makes the Int32
                // conversion below throw SqlNullValueException, which the catch logs before
                // returning false.
                _str_bld.AppendLine("         , GI_CURRENT_STOCK                                                                      ");
                _str_bld.AppendLine("         , GI_REQUEST_COUNTER                                                                    ");
                _str_bld.AppendLine("         , GI_DELIVERY_COUNTER                                                                   ");
                _str_bld.AppendLine("         , ISNULL(GI_ACCOUNT_DAILY_LIMIT, 0) GI_ACCOUNT_DAILY_LIMIT                              ");
                _str_bld.AppendLine("         , ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0) GI_ACCOUNT_MONTHLY_LIMIT                          ");
                _str_bld.AppendLine("         , ISNULL(GI_GLOBAL_DAILY_LIMIT, 0) GI_GLOBAL_DAILY_LIMIT                                ");
                _str_bld.AppendLine("         , ISNULL(GI_GLOBAL_MONTHLY_LIMIT , 0) GI_GLOBAL_MONTHLY_LIMIT                           ");
                // A scalar subquery: if more than one promotion matches the points-to-credits id,
                // SQL Server raises an error, which surfaces here as an exception and a false
                // result.
                _str_bld.AppendLine("         , ISNULL((SELECT PM_PROMOTION_ID                                                        ");
                _str_bld.AppendLine("                     FROM PROMOTIONS                                                             ");
                _str_bld.AppendLine("                   WHERE PM_POINTS_TO_CREDITS_ID = GI_POINTS_TO_CREDITS_ID )                     ");
                _str_bld.AppendLine("                 , 0) PROMOTION_ID                                                               ");
                _str_bld.AppendLine("         , ISNULL(GI_POINTS_TO_CREDITS_ID, 0)                                                    ");
                _str_bld.AppendLine("         , ISNULL(PTC_TOTAL_REDEMPTION_POINTS_ENABLED, 0) AS PTC_TOTAL_REDEMPTION_POINTS_ENABLED ");
                _str_bld.AppendLine("     FROM  GIFTS                                                                                 ");
                // LEFT JOIN keeps gifts that have no points-to-credits entry; for them the enabled
                // flag comes back as 0.
                _str_bld.AppendLine("LEFT JOIN  POINTS_TO_CREDITS                                                                     ");
                _str_bld.AppendLine("       ON  GI_POINTS_TO_CREDITS_ID = PTC_POINTS_TO_CREDITS_ID                                    ");
                // The account id is used only inside the level subquery, so the gift row is found
                // even when the account does not exist.
                _str_bld.AppendLine("WHERE      GI_GIFT_ID              = @GiftId                                                     ");

                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString()))
                    {
                        // Both ids are passed as bigint parameters rather than concatenated into
                        // the SQL text.
                        _sql_command.Parameters.Add("@GiftId", SqlDbType.BigInt).Value = GiftId;
                        _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

                        using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_command))
                        {
                            // Data not found!
                            if (!_sql_reader.Read())
                            {
                                return false;
                            }

                            // Fields are overwritten one by one. If a later conversion throws, or
                            // the promotion check fails, the earlier fields keep the new values
                            // while Ok stays as it was before the call.
                            m_gift_id = GiftId;
                            m_gift_name = (String)_sql_reader.GetSqlString(0);
                            m_points = (Decimal)_sql_reader.GetSqlMoney(1);
                            m_conversion_nrc = (Decimal)_sql_reader.GetSqlMoney(2);
                            m_available = (Boolean)_sql_reader.GetSqlBoolean(3);
                            // GI_TYPE is unboxed straight into GIFT_TYPE, so the column's type
                            // must match the enum's underlying type.
                            m_type = (GIFT_TYPE)_sql_reader[4];
                            m_current_stock = (Int32)_sql_reader.GetSqlInt32(5);
                            m_requested_counter = (Int32)_sql_reader.GetSqlInt32(6);
                            m_delivery_counter = (Int32)_sql_reader.GetSqlInt32(7);

                            m_account_daily_limit = (Int32)_sql_reader.GetSqlInt32(8);
                            m_account_monthly_limit = (Int32)_sql_reader.GetSqlInt32(9);
                            m_global_daily_limit = (Int32)_sql_reader.GetSqlInt32(10);
                            m_global_monthly_limit = (Int32)_sql_reader.GetSqlInt32(11);
                            m_promotion_id = (Int64)_sql_reader.GetSqlInt64(12);
                            m_points_to_credits_id = (Int64)_sql_reader.GetSqlInt64(13);
                            // Unlike the other reads, GetInt32 requires the ISNULL result to be a
                            // 32-bit integer; any other type throws and ends in the catch.
                            m_total_points_redeemption_enabled = _sql_reader.GetInt32(14);
                        }

                        //Check the promotion only on this two Gift Type
                        if (m_type == GIFT_TYPE.NOT_REDEEMABLE_1 || m_type == GIFT_TYPE.TOTAL_POINT_REDEMPTION_4)
                        {
                            //For the two Gift type there has to be a related promotion
                            if (m_promotion_id == 0)
                            {
                                // The gift row exists but has no linked promotion, so the load
                                // counts as failed and Ok is not set.
                                Log.Error("GiftRequest.DB_GiftData. Gift: " + m_gift_id.ToString() + "-" + m_gift_name);
                                return false;
                            }
                        }
                        // Set only after every check passes; no path in this method sets Ok back
                        // to false.
                        m_gift_data_ok = true;

                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Turns this object into a draw entry: only the name (the localized raffle title followed
        /// by the draw name) and Ok are set. Points, type and stock keep their current values. It
        /// returns false when the draw is missing or an error occurs.
        /// </summary>
        public Boolean DB_DrawData(Int64 DrawId)
        {
            try
            {
                StringBuilder _str_bld;
                _str_bld = new StringBuilder();

                // The title is joined in SQL, so a NULL DR_NAME gives a NULL result and the string
                // conversion below throws, which the catch turns into false.
                _str_bld.AppendLine("SELECT   @pRaffleTitle + DR_NAME  As DR_NAME ");
                _str_bld.AppendLine("  FROM   DRAWS ");
                _str_bld.AppendLine(" WHERE   DR_ID = @DrawId");

                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString()))
                    {
                        _sql_command.Parameters.Add("@pRaffleTitle", SqlDbType.NVarChar).Value = Resource.String("STR_RAFFLE_TITLE");
                        _sql_command.Parameters.Add("@DrawId", SqlDbType.BigInt).Value = DrawId;

                        using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_command))
                        {
                            // Data not found!
                            if (!_sql_reader.Read())
                            {
                                return false;
                            }

                            // Casting a null SqlString to String throws, so a NULL name ends in
                            // the catch rather than being stored.
                            m_gift_name = (String)_sql_reader.GetSqlString(0);
                            m_gift_data_ok = true;
                            return true;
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

        /// <summary>
        /// Convenience overload for non-cashier callers. It passes a freshly constructed request
        /// info, so the cashier limit breakdown is never built, and
        /// NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST reads that new instance's unit and stock values.
        /// </summary>
        public Boolean GetMessage(GIFT_MSG MsgType,
                                         CardData Card,
                                     out String Message,
                               out MessageBoxButtons Buttons)
        {
            return GetMessage(false, MsgType, Card, new GiftRequest.GIFT_REQUEST_INFO(), out Message, out Buttons);
        }

        /// <summary>
        /// Builds the localized text and dialog buttons for a check result. It returns false, with
        /// an empty message and an OK button, only for codes outside CARD_ERROR to
        /// NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST. Otherwise it returns true.
        /// </summary>
        public Boolean GetMessage(Boolean IsCashier,
                                         GIFT_MSG MsgType,
                                         CardData Card,
                                         GiftRequest.GIFT_REQUEST_INFO ParamGiftInstance,
                                     out String Message,
                               out MessageBoxButtons Buttons)
        {
            // Six slots are passed to every resource lookup. Most messages fill only the first
            // two, and the rest stay empty strings.
            String[] _message_params = { "", "", "", "", "", "" };
            Boolean _resp;
            String _account_str;

            //
            //   A) Checks if all is ok
            //
            _resp = true;
            Message = "";
            Buttons = MessageBoxButtons.OK;

            // The account label is the id followed by the holder name when one exists, for example
            // "1234 - " and the name, or just "1234" when the name is empty. A null card gives an
            // empty label.
            if (Card != null)
            {
                if (Card.PlayerTracking.HolderName != "")
                {
                    _account_str = Card.AccountId.ToString() + " - " + Card.PlayerTracking.HolderName;
                }
                else
                {
                    _account_str = Card.AccountId.ToString();
                }
            }
            else
            {
                _account_str = "";
            }

            // Rejects OK/UNKNOWN (0) and the codes above 8, such as email validation and
            // gaming-day recharge, before any text is built.
            if (MsgType < GIFT_MSG.CARD_ERROR || MsgType > GIFT_MSG.NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST)
            {
                return false;
            }

            switch (MsgType)
            {
                case GIFT_MSG.NOT_ENOUGH_POINTS:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;
                    Message = Resource.String("STR_FRM_ACCOUNT_POINTS_012", _message_params);

                    break;

                case GIFT_MSG.NOT_AVAILABLE:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;
                    Message = Resource.String("STR_FRM_ACCOUNT_POINTS_013", _message_params);

                    break;

                case GIFT_MSG.NOT_ENOUGH_STOCK:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;

                    Message = Resource.String("STR_FRM_GIFT_NOT_AVAILABLE_STOCK", _message_params);

                    break;

                case GIFT_MSG.CARD_HAS_NON_REDEEMABLE:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;
                    // Total-redemption gifts get their own wording for a card that holds
                    // non-redeemable credit; every other type shares the generic text.
                    if (m_type == GIFT_TYPE.TOTAL_POINT_REDEMPTION_4)
                    {
                        Message = Resource.String("STR_FRM_ACCOUNT_POINTS_023", _message_params);
                    }
                    else
                    {
                        Message = Resource.String("STR_FRM_ACCOUNT_POINTS_019", _message_params);
                    }
                    break;

                case GIFT_MSG.PLAYER_NOT_ALLOWED_TO_REDEEM_POINTS:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;
                    Message = Resource.String("STR_FRM_ACCOUNT_POINTS_030", _message_params);
                    break;

                case GIFT_MSG.GIFT_REDEEM_LIMIT_EXCEEDED:
                    // Cashiers get a bulleted list of each limit that was hit, put into the first
                    // slot. For example, account daily plus global monthly gives a newline, "·"
                    // and the 038 text, then a newline, "·" and the 041 text. With no flag set the
                    // list is empty.
                    if (IsCashier)
                    {
                        _message_params[0] = String.Empty;
                        _message_params[1] = String.Empty;

                        if (ParamGiftInstance.AccountLimitWorkingdayReached)
                        {
                            _message_params[0] += "\n" + "·" + Resource.String("STR_FRM_ACCOUNT_POINTS_038");
                        }
                        if (ParamGiftInstance.AccountLimitMontlylReached)
                        {
                            _message_params[0] += "\n" + "·" + Resource.String("STR_FRM_ACCOUNT_POINTS_039");
                        }
                        if (ParamGiftInstance.GlobalLimitWorkingdayReached)
                        {
                            _message_params[0] += "\n" + "·" + Resource.String("STR_FRM_ACCOUNT_POINTS_040");
                        }
                        if (ParamGiftInstance.GlobalLimitMonthlyReached)
                        {
                            _message_params[0] += "\n" + "·" + Resource.String("STR_FRM_ACCOUNT_POINTS_041");
                        }

                        Message = Resource.String("STR_FRM_ACCOUNT_POINTS_037", _message_params);
                    }
                    else
                    {
                        // Non-cashier callers get one generic limit message that names the account
                        // and the gift, with no breakdown.
                        _message_params[0] = _account_str;
                        _message_params[1] = GiftName;
                        Message = Resource.String("STR_FRM_ACCOUNT_POINTS_031", _message_params);
                    }
                    break;

                case GIFT_MSG.NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST:
                    // This is the only result that asks a Yes/No question: the text shows
                    // requested units against available stock, so the caller can accept a partial
                    // delivery.
                    Buttons = MessageBoxButtons.YesNo;
                    _message_params[0] = ParamGiftInstance.RequestedUnits.ToString();
                    _message_params[1] = ParamGiftInstance.Stock.ToString();
                    Message = Resource.String("STR_FRM_ACCOUNT_POINTS_036", _message_params);
                    break;

                // CARD_ERROR shares its text with default. Because of the range check above, every
                // code that reaches this switch has its own label.
                case GIFT_MSG.CARD_ERROR:
                default:
                    _message_params[0] = _account_str;
                    _message_params[1] = GiftName;
                    Message = Resource.String("STR_FRM_ACCOUNT_POINTS_011", _message_params);

                    break;
            }

            // '\' followed by 'r' or 'n'
            Message = Message.Replace("\\r\\n", "\r\n");

            // _resp is never changed after being set to true, so every in-range code returns true.
            return _resp;
        }

        /// <summary>
        /// Checks if can do the gift request
        /// </summary>
        /// <param name="CardToCheck"></param>
        /// <param name="GiftMsg"></param>
        /// <returns></returns>
        public Boolean CheckGiftRequest(CardData CardToCheck, Boolean IsCashier, out GIFT_MSG GiftMsg)
        {
            // Rules run in a fixed order and the first failure wins: locked card, then points,
            // then availability, then the not-redeemable account rule, then stock for devolution
            // gifts. A failure returns false with its GiftMsg; passing every rule returns true.
            GiftMsg = GIFT_MSG.UNKNOWN;

            try
            {
                // A locked card is refused before the balance is looked at.
                if (CardToCheck.IsLocked)
                {
                    GiftMsg = GIFT_MSG.CARD_ERROR;

                    return false;
                }

                // A balance equal to the price passes: a 500-point gift on a card with 500 points
                // continues, and with 499 it fails.
                if (this.Points > CardToCheck.PlayerTracking.CurrentPoints)
                {
                    GiftMsg = GIFT_MSG.NOT_ENOUGH_POINTS;

                    return false;
                }

                if (!this.Available)
                {
                    GiftMsg = GIFT_MSG.NOT_AVAILABLE;

                    return false;
                }

                if (this.Type == GIFT_TYPE.NOT_REDEEMABLE_1)
                {
                    // For not-redeemable gifts, Accounts.CheckAddNotRedeemable decides and writes
                    // GiftMsg directly, even when it succeeds, so callers should trust the
                    // returned bool rather than GiftMsg on success.
                    if (!Accounts.CheckAddNotRedeemable(CardToCheck.AccountId, out GiftMsg))
                    {
                        return false;
                    }
                }

                if (this.Type == GIFT_TYPE.DEVOLUTION_0)
                {
                    // Only devolution gifts are checked against stock. Stock must be at least 1
                    // and strictly above the requested counter. For example, stock 5 with 5
                    // requested fails, and stock 6 with 5 requested passes.
                    if (this.Stock < 1 ||
                        this.Stock <= this.RequestedCounter)
                    {
                        GiftMsg = GIFT_MSG.NOT_ENOUGH_STOCK;

                        return false;
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                // A null card or a failure inside the accounts check lands here. GiftMsg keeps
                // UNKNOWN unless the failure came after a value was assigned.
                Log.Error("Gift.CheckGiftRequest");
                Log.Exception(_ex);

                return false;
            }
        }
    }
}
