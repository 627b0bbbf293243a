/*
 * Loads one promotion row from PROMOTIONS into a caller-supplied TYPE_PROMOTION_DATA, inside the
 * caller's SQL transaction. ReadPromotionData builds one T-SQL batch by hand: a few variable
 * declarations, the fragment from AddPromotionJourneyLimitCheck when an account is given, then a
 * SELECT that picks the row either by id or as the newest promotion of a type. It copies about a
 * hundred columns into the structure by ordinal position. The column set depends on
 * Misc.IsMultisiteCenter, and every read of a site-only column sits behind that same check, so the
 * two must always be changed together. After the row is copied it derives expiry and promotion
 * dates from the promotion type, may stop on a working-day limit, and loads flags through
 * ReadPromotionFlags once the reader is closed; every failure, logged or thrown, ends in false
 * with PromotionData possibly half filled.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.CommonA;
using System.Drawing;
using ThoughtWorks.QRCode.Codec;
using System.Threading;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Drawings.Application.BusinessLayer.Mappers;
using Bralavia.Drawings.Application.BusinessLayer.Mappers.Interfaces;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    #region Private Methods

    /// <summary>
    /// Fills PromotionData in place and returns true only when the row was found, its type is
    /// handled by the switch, no working-day stop applied and the flags were read. PromotionId 0
    /// means "newest promotion of PromoType". AccountId 0 means no account context, and then
    /// PointsBet and UniqueId play no part in the query. On any false result the fields already
    /// assigned keep their new values, because nothing is reset.
    /// </summary>
    private static Boolean ReadPromotionData(SqlTransaction SqlTrx, PROMOTION_TYPE PromoType, Int64 PromotionId,
                                             TYPE_PROMOTION_DATA PromotionData, Int64 AccountId, Decimal PointsBet, Int64 UniqueId)
    {
      // Reused scratch holder for each XML column (provider, offer, terminal and country lists).
      // It holds null when the column is NULL, and that null is what gets handed to the FromXml
      // parsers.
      String _aux_xml;
      StringBuilder _sb;
      // Typed as the interface and created just before use; it turns the offer-list XML in ordinal
      // 36 into draw_offer_list.
      IDrawOfferXmlMapper _drawOfferXmlMapper;

      try
      {
          // The whole batch is assembled in this builder and sent as a single command. Column
          // order in the SELECT must match the GetXxx ordinals used further down.
          _sb = new StringBuilder();

          // This variable is selected back as ordinal 69 and becomes _is_enabled_working_day.
          // Since it starts at 0, it can only be 1 if the journey-limit fragment appended for a
          // non-zero AccountId sets it. With AccountId 0 it is therefore always 0, and the
          // working-day stop below can never fire.
          _sb.AppendLine(" DECLARE @pOncePerDayApplied AS Bit                         ");
          _sb.AppendLine(" SET @pOncePerDayApplied = 0                                ");

          //// Cero will get user context
          if (AccountId == 0)
          {
              // With no account, @pAccountId is declared as a local variable and left NULL instead
              // of being passed as a parameter. That way any reference to it in the batch still
              // resolves. With an account, the parameter is added later and the journey-limit
              // fragment built from PointsBet is appended instead.
              _sb.AppendLine(" DECLARE @pAccountId AS BIGINT                            ");
          }
          else
              _sb.AppendLine(Promotion.AddPromotionJourneyLimitCheck(PointsBet).ToString());

          //// Get datas from the represented PROMOTION
          _sb.AppendLine("       SELECT   PM_PROMOTION_ID                             ");
          // Each selected column is read back by position, starting at ordinal 0 with
          // PM_PROMOTION_ID and this name at ordinal 1. Inserting or removing a line shifts every
          // later ordinal, including the site-only block read at 76 to 105. The ISNULL wrappers
          // matter because GetString, GetDecimal and the like throw on NULL.
          _sb.AppendLine("              , ISNULL(PM_NAME, '')                         ");
          _sb.AppendLine("              , PM_ENABLED                                  ");
          _sb.AppendLine("              , PM_TYPE                                     ");
          _sb.AppendLine("              , PM_DATE_START                               ");
          _sb.AppendLine("              , PM_DATE_FINISH                              ");
          _sb.AppendLine("              , PM_SCHEDULE_WEEKDAY                         "); // #005
          _sb.AppendLine("              , PM_SCHEDULE1_TIME_FROM                      ");
          _sb.AppendLine("              , PM_SCHEDULE1_TIME_TO                        ");
          _sb.AppendLine("              , PM_SCHEDULE2_ENABLED                        ");
          _sb.AppendLine("              , PM_SCHEDULE2_TIME_FROM                      ");
          _sb.AppendLine("              , PM_SCHEDULE2_TIME_TO                        ");
          _sb.AppendLine("              , PM_GENDER_FILTER                            ");
          _sb.AppendLine("              , PM_BIRTHDAY_FILTER                          ");
          // Ordinal 14 is the won-lock amount. It feeds both the won_lock_enabled decision and
          // won_lock itself, so ISNULL keeps GetDecimal from throwing on a missing value.
          _sb.AppendLine("              , ISNULL(PM_WON_LOCK,0)                       ");
          _sb.AppendLine("              , PM_MIN_CASH_IN                              ");
          _sb.AppendLine("              , PM_MIN_CASH_IN_REWARD                       ");
          _sb.AppendLine("              , PM_CASH_IN                                  ");
          _sb.AppendLine("              , PM_CASH_IN_REWARD                           ");
          _sb.AppendLine("              , PM_NUM_TOKENS                               ");
          _sb.AppendLine("              , PM_TOKEN_REWARD                             ");
          _sb.AppendLine("              , PM_TOKEN_NAME                               ");
          _sb.AppendLine("              , PM_DAILY_LIMIT                              ");
          _sb.AppendLine("              , PM_MONTHLY_LIMIT                            ");
          _sb.AppendLine("              , PM_GLOBAL_DAILY_LIMIT                       "); // #007
          _sb.AppendLine("              , PM_GLOBAL_MONTHLY_LIMIT                     "); // #007
          _sb.AppendLine("              , PM_LEVEL_FILTER                             "); // #007
          _sb.AppendLine("              , PM_PERMISSION                               "); // #008
          _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_LAST_DAYS, 0)         "); // #008
          _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_MIN_DAYS, 0)          "); // #008
          _sb.AppendLine("              , ISNULL(PM_FREQ_FILTER_MIN_CASH_IN, 0)       "); // #008
          _sb.AppendLine("              , ISNULL(PM_MIN_SPENT, 0)                     "); // #010
          _sb.AppendLine("              , ISNULL(PM_MIN_SPENT_REWARD, 0)              "); // #010
          _sb.AppendLine("              , ISNULL(PM_SPENT, 0)                         "); // #010
          _sb.AppendLine("              , ISNULL(PM_SPENT_REWARD, 0)                  "); // #010
          _sb.AppendLine("              , PM_PROVIDER_LIST                            "); // #010
          // The offer list XML sits at ordinal 36, right after the provider list at 35, and is
          // handed to the draw-offer mapper.
          _sb.AppendLine("              , PM_OFFER_LIST                               "); // #062
          _sb.AppendLine("              , ISNULL(PM_MIN_PLAYED, 0)                    "); // #011
          _sb.AppendLine("              , ISNULL(PM_MIN_PLAYED_REWARD, 0)             "); // #011
          _sb.AppendLine("              , ISNULL(PM_PLAYED, 0)                        "); // #011
          _sb.AppendLine("              , ISNULL(PM_PLAYED_REWARD, 0)                 "); // #011
          _sb.AppendLine("              , ISNULL(PM_MIN_COININ, 0)                    "); // #011
          _sb.AppendLine("              , ISNULL(PM_MIN_COININ_REWARD, 0)             "); // #011
          _sb.AppendLine("              , ISNULL(PM_COININ, 0)                        "); // #011
          _sb.AppendLine("              , ISNULL(PM_COININ_REWARD, 0)                 "); // #011
          _sb.AppendLine("              , ISNULL(PM_MIN_POINTS, 0)                    "); // #012
          _sb.AppendLine("              , ISNULL(PM_MIN_POINTS_REWARD, 0)             "); // #012
          _sb.AppendLine("              , ISNULL(PM_POINTS, 0)                        "); // #012
          _sb.AppendLine("              , ISNULL(PM_POINTS_REWARD, 0)                 "); // #012
          _sb.AppendLine("              , PM_LAST_EXECUTED                            "); // #019
          _sb.AppendLine("              , PM_NEXT_EXECUTION                           "); // #019
          _sb.AppendLine("              , PM_EXPIRATION_TYPE                          "); // #019
          _sb.AppendLine("              , PM_EXPIRATION_VALUE                         "); // #019
          _sb.AppendLine("              , PM_CREDIT_TYPE                              "); // #022
          _sb.AppendLine("              , PM_GLOBAL_LIMIT                             "); // #022
          _sb.AppendLine("              , PM_EXPIRATION_LIMIT                         "); // #023
          _sb.AppendLine("              , PM_PROVIDER_LIST                            "); // #023
          // Ordinals 57 and 58 carry the coin-in and points terminal list XML, and they are parsed
          // into terminal_list_coinin and terminal_list_points.
          _sb.AppendLine("              , PM_COININ_TO_TERMINAL_LIST                  ");
          _sb.AppendLine("              , PM_POINTS_TO_TERMINAL_LIST                  ");
          _sb.AppendLine("              , ISNULL(PM_POINTS_TO_CREDITS_ID, 0)          ");
          _sb.AppendLine("              , ISNULL(PM_VIP, 0)                           ");
          _sb.AppendLine("              , ISNULL(PM_CREATED_ACCOUNT_FILTER, 0)        ");
          _sb.AppendLine("              , ISNULL(PM_APPLY_TAX, 0)                     ");
          _sb.AppendLine("              , PM_PROMOGAME_ID                             "); // #121
          _sb.AppendLine("              , PM_PYRAMIDAL_DIST                           "); // #125
          // A multisite center gets no join to PROMOGAMES (see the FROM clause), so the PG_ column
          // is not available there. The literal 0.0 keeps ordinal 65 occupied so that ordinal 66
          // onward keep the same positions in both modes. GetDecimal reads either form.
          if (!Misc.IsMultisiteCenter())
          {
            _sb.AppendLine("              , ISNULL(PG_PERCENTATGE_COST_RETURN, 0)     "); // #127
          }
          else
          {
            _sb.AppendLine("              , 0.0                                       ");
          }
          _sb.AppendLine("              , ISNULL(PM_PCT_BY_CHARGE, 0)                 ");
          _sb.AppendLine("              , PM_SPENT_FLAGS                              "); // #128
          _sb.AppendLine("              , PM_JOURNEY_LIMIT                            ");
          // The declared batch variable is returned as an ordinary column (ordinal 69), which is
          // how a value computed inside the batch reaches the C# side.
          _sb.AppendLine("              , @pOncePerDayApplied                         ");
          _sb.AppendLine("              , ISNULL(PM_GIFT_BY_LEVEL, '')                "); // #138 
          _sb.AppendLine("              , ISNULL(PM_WEEKLY_LIMIT, 0)                  ");
          _sb.AppendLine("              , ISNULL(PM_GLOBAL_WEEKLY_LIMIT, 0)           ");
          _sb.AppendLine("              , ISNULL(PM_DECREASE_SPENT_REDEEMABLE_GOM, 0) ");
          _sb.AppendLine("              , PM_FLAG_REQUIRE                             "); // #154
          _sb.AppendLine("              , PM_COUNTRY_LIST                             "); // #156
          // These thirty columns are selected only outside a multisite center and fill ordinals 76
          // to 105. Every read of those ordinals further down is inside the same IsMultisiteCenter
          // check; a read outside it would fail with an index out of range in multisite mode.
          if (!Misc.IsMultisiteCenter())
          {
              _sb.AppendLine("              , ISNULL(PM_PATRON_LIMIT, 0)                  "); // #153
              _sb.AppendLine("              , ISNULL(PM_TIMES_DAILY, 0)                  "); // #155
              _sb.AppendLine("              , ISNULL(PM_TIMES_WEEKLY, 0)                 "); // #155
              _sb.AppendLine("              , ISNULL(PM_TIMES_MONTHLY, 0)                "); // #155
              _sb.AppendLine("              , ISNULL(PM_TIMES_PATRON, 0)                 "); // #155
              _sb.AppendLine("              , ISNULL(PM_GLOBAL_TIMES_DAY, 0)             "); // #155
              _sb.AppendLine("              , ISNULL(PM_GLOBAL_TIMES_WEEK, 0)            "); // #155
              _sb.AppendLine("              , ISNULL(PM_GLOBAL_TIMES_MONTH, 0)           "); // #155
              _sb.AppendLine("              , ISNULL(PM_GLOBAL_TIMES_GLOBAL, 0)          "); // #155
              _sb.AppendLine("              , PM_CASH_IN_MAX_REWARD                      "); // #164
              _sb.AppendLine("              , PM_LOCK_ENABLED                            "); // #166 
              _sb.AppendLine("              , PM_LOCK_BALANCE_FACTOR                     "); // #166
              _sb.AppendLine("              , PM_LOCK_BALANCE_AMOUNT                     "); // #166
              _sb.AppendLine("              , PM_LOCK_COIN_IN_FACTOR                     "); // #166
              _sb.AppendLine("              , PM_LOCK_COIN_IN_AMOUNT                     "); // #166
              _sb.AppendLine("              , PM_LOCK_AVERAGE_BET                        "); // #166
              _sb.AppendLine("              , PM_LOCK_PLAYS                              "); // #166
              _sb.AppendLine("              , PM_LOCK_MAX_PAYABLE_FACTOR                 "); // #166 BRALAVIA-4070
              _sb.AppendLine("              , PM_LOCK_MAX_PAYABLE_AMOUNT                 "); // #166 BRALAVIA-4070
              _sb.AppendLine("              , PM_LOCK_MAX_PAYABLE_FACTOR_ENABLED         "); // BRALAVIA-4070
              _sb.AppendLine("              , PM_LOCK_MAX_PAYABLE_AMOUNT_ENABLED         "); // BRALAVIA-4070
              _sb.AppendLine("              , PM_AUTO_CONVERSION                         "); // #177
              _sb.AppendLine("              , PM_CATEGORY_ID                             "); // #168
              _sb.AppendLine("              , PM_INCLUDE_PRIZE_TAX_FORM                  "); // #166
              _sb.AppendLine("              , PM_AWARD_ON_PROMOBOX                       "); // BRALAVIA-4067
              _sb.AppendLine("              , PM_TEXT_ON_PROMOBOX                        "); // BRALAVIA-4067
              _sb.AppendLine("              , PM_VISIBLE_ON_PROMOBOX                     "); // BRALAVIA-4067
              _sb.AppendLine("              , PM_TICKET_FOOTER                           "); // BRALAVIA-4067
              _sb.AppendLine("              , PM_SMALL_RESOURCE_ID                       "); // BRALAVIA-4067
              _sb.AppendLine("              , PM_LARGE_RESOURCE_ID                       "); // BRALAVIA-4067
            }
          // The optional LEFT JOIN keeps the promotion row even when it has no matching promogame;
          // PG_PERCENTATGE_COST_RETURN then comes back NULL and ISNULL turns it into 0.
          _sb.AppendLine("        FROM    PROMOTIONS                                  ");
          if (!Misc.IsMultisiteCenter())
          {
            _sb.AppendLine("  LEFT  JOIN    PROMOGAMES   ON PG_ID = PM_PROMOGAME_ID   ");
          }
          // Without an id, the row is chosen by type. An UNKNOWN type leaves nothing to select on,
          // so the method gives up before any SQL runs.
          if (PromotionId == 0)
          {
            if (PromoType == PROMOTION_TYPE.UNKNOWN)
            {
              Log.Error("PromotionType & PromotionId not specified!");

              return false;
            }

            // Promotion Matching Type & Date.
            StringBuilder _sb_promo_type_date;

            _sb_promo_type_date = new StringBuilder();
            _sb_promo_type_date.AppendLine("   SELECT   TOP 1 PM_PROMOTION_ID                   ");
            _sb_promo_type_date.AppendLine("     FROM   PROMOTIONS                              ");
            _sb_promo_type_date.AppendLine("    WHERE   PM_TYPE = @pPromoType                   ");
            _sb_promo_type_date.AppendLine(" ORDER BY   PM_PROMOTION_ID DESC                    ");
            // The subquery picks the highest PM_PROMOTION_ID of the requested type. If no
            // promotion of that type exists, it yields NULL, the comparison matches no row, and
            // the "Promo not found" path below is taken.
            _sb.AppendLine("WHERE PM_PROMOTION_ID = ( " + _sb_promo_type_date.ToString() + " )  ");
          }
          else
          {
            // When an id is given, PromoType is not part of the filter, so the row's own PM_TYPE
            // decides the switch further down even if it differs from the argument.
            _sb.AppendLine("WHERE PM_PROMOTION_ID = @pPromoId                       ");
          }

          // The command runs on the transaction's own connection and enlists in SqlTrx. SqlTrx
          // must therefore be a live transaction whose connection is open.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            //// Check if it's a Point Redeem from user context
            _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;

            // @pPromoId is always added, even when the text only uses @pPromoType; an unreferenced
            // parameter is ignored by SQL Server. The account and tracking parameters exist only
            // when AccountId is non-zero, matching the DECLARE of @pAccountId for the zero case.
            if (AccountId != 0)
            {
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

              //// Assigning for tracking
              _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt).Value  = UniqueId;
            }
            // The remaining parameters are not referenced by the SELECT built here. Besides the
            // declarations, the batch text is only that SELECT and the journey-limit fragment, so
            // they serve that fragment. The opening and closing times span exactly one business
            // day: from TodayOpening to the same moment a day later.
            _sql_cmd.Parameters.Add("@pPromoType", SqlDbType.Int).Value = PromoType;
            _sql_cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = Misc.TodayOpening();
            _sql_cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(1);
            _sql_cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ERROR;
            _sql_cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.CANCELED_NOT_ADDED;
            _sql_cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.CANCELED_BY_PLAYER;
            _sql_cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.CANCELED;
           
            // The reader is disposed by this using before ReadPromotionFlags runs on the same
            // connection. A SqlConnection allows only one open reader unless multiple active
            // result sets are enabled.
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              // Only the first row of the first result set is consumed; a missing row is logged
              // with all four identifying arguments and reported as false.
              if (!_sql_reader.Read())
              {
                Log.Error(String.Format("ReadPromotionData. Promo not found: Type[{0}] ID[{1}] Account[{2}] UniqueID[{3}].",
                          PromoType,
                          PromotionId,
                          AccountId,
                          UniqueId));

                return false;
              }

              // Columns read without an IsDBNull check (id, enabled, type, start and finish dates,
              // schedule 1 times and others below) must never be NULL. Otherwise the reader
              // throws, and the catch turns that into a false result.
              PromotionData.Id = _sql_reader.GetInt64(0);
              PromotionData.Name = _sql_reader.GetString(1);
              PromotionData.enabled = _sql_reader.GetBoolean(2);
              PromotionData.type = (PROMOTION_TYPE)_sql_reader.GetInt32(3);
              PromotionData.date_start = _sql_reader.GetDateTime(4);
              PromotionData.date_finish = _sql_reader.GetDateTime(5);
              PromotionData.schedule_weekdays = _sql_reader.GetInt32(6);
              PromotionData.schedule1_time_from = _sql_reader.GetInt32(7);
              PromotionData.schedule1_time_to = _sql_reader.GetInt32(8);
              PromotionData.schedule2_enabled = _sql_reader.GetBoolean(9);
              // The second schedule's times default to 0 when NULL, so schedule2_enabled alone
              // says whether they apply.
              PromotionData.schedule2_time_from = _sql_reader.IsDBNull(10) ? 0 : _sql_reader.GetInt32(10);
              PromotionData.schedule2_time_to = _sql_reader.IsDBNull(11) ? 0 : _sql_reader.GetInt32(11);
              PromotionData.gender_filter = (PROMOTION_GENDER_FILTER)_sql_reader.GetInt32(12);
              PromotionData.birthday_filter = (PROMOTION_BIRTHDAY_FILTER)_sql_reader.GetInt32(13);

              // Enum ToString yields the member name for a defined value and the decimal digits
              // otherwise, and decoding runs whenever that text is longer than one character.
              // DecodeBirthdayFilter then overwrites birthday_filter and fills the age filter
              // fields, all from the same raw integer at ordinal 13.
              if (PromotionData.birthday_filter.ToString().Length > 1)
              {
                DecodeBirthdayFilter(_sql_reader.GetInt32(13),
                  out PromotionData.age_filter,
                  out PromotionData.birthday_filter,
                  out PromotionData.age_from,
                  out PromotionData.age_to);
              }

              // Read out of order at ordinal 61 so that the same name-length test and decoding
              // pattern as the birthday filter can run. The decoder replaces
              // created_account_filter and fills the working-day and anniversary-year fields.
              PromotionData.created_account_filter = (PROMOTION_CREATED_ACCOUNT_FILTER)_sql_reader.GetInt32(61);

              if (PromotionData.created_account_filter.ToString().Length > 1)
              {
                DecodeCreatedAccountFilter(_sql_reader.GetInt32(61),
                  out PromotionData.created_account_filter,
                  out PromotionData.working_days_included,
                  out PromotionData.anniversary_year_from,
                  out PromotionData.anniversary_year_to);
              }

              // Outside a multisite center the lock is on when PM_LOCK_ENABLED is 1 or the
              // won-lock amount is non-zero. For example, lock flag 0 with amount 50 gives enabled
              // with won_lock 50, and lock flag 1 with amount 0 gives enabled with won_lock 0 and
              // a filled config. Ordinal 86 is read with no NULL check.
              if (!Misc.IsMultisiteCenter())
              {
                // Must always apply if there is any Lock configuration enabled (enable or disable)
                PromotionData.won_lock_enabled = _sql_reader.GetInt32(86) == 1 || _sql_reader.GetDecimal(14) != Decimal.Zero;

                if (PromotionData.won_lock_enabled)
                {
                  PromotionData.won_lock = _sql_reader.GetDecimal(14);
                  PromotionData.won_lock_config = new AccountPromotionLock();
                  // Each lock setting falls back to zero or false when NULL, so a fresh
                  // AccountPromotionLock is complete even when only some columns are configured.
                  PromotionData.won_lock_config.BalanceFactor = _sql_reader.IsDBNull(87) ? 0 : _sql_reader.GetInt32(87);
                  PromotionData.won_lock_config.BalanceAmount = _sql_reader.IsDBNull(88) ? Decimal.Zero : _sql_reader.GetDecimal(88);
                  PromotionData.won_lock_config.CoinInFactor = _sql_reader.IsDBNull(89) ? 0 : _sql_reader.GetInt32(89);
                  PromotionData.won_lock_config.CoinInAmount = _sql_reader.IsDBNull(90) ? Decimal.Zero : _sql_reader.GetDecimal(90);
                  PromotionData.won_lock_config.AverageBet = _sql_reader.IsDBNull(91) ? Decimal.Zero : _sql_reader.GetDecimal(91);
                  PromotionData.won_lock_config.Plays = _sql_reader.IsDBNull(92) ? 0 : _sql_reader.GetInt32(92);
                  PromotionData.won_lock_config.MaxPayableFactor = _sql_reader.IsDBNull(93) ? Decimal.Zero : _sql_reader.GetDecimal(93);
                  PromotionData.won_lock_config.MaxPayableAmount = _sql_reader.IsDBNull(94) ? Decimal.Zero : _sql_reader.GetDecimal(94);
                  PromotionData.won_lock_config.MaxPayableFactorEnabled = !_sql_reader.IsDBNull(95) && Convert.ToBoolean(_sql_reader.GetInt32(95));
                  PromotionData.won_lock_config.MaxPayableAmountEnabled = !_sql_reader.IsDBNull(96) && Convert.ToBoolean(_sql_reader.GetInt32(96));
                  // Ordinal 97 is already a bit column, so GetBoolean gives the value and
                  // Convert.ToBoolean passes it through unchanged.
                  PromotionData.won_lock_config.AutoConversion = !_sql_reader.IsDBNull(97) && Convert.ToBoolean(_sql_reader.GetBoolean(97));
                }
                else
                {
                  PromotionData.won_lock = 0;
                }
              }
              else
              {
                // In multisite mode the lock columns are absent, so only the amount can mark the
                // lock as enabled. won_lock is still forced to 0 and no config object exists, so
                // consumers must handle a null won_lock_config.
                PromotionData.won_lock_enabled = _sql_reader.GetDecimal(14) != Decimal.Zero;
                PromotionData.won_lock_config = null;
                PromotionData.won_lock = 0;
              }

              PromotionData.min_cash_in = _sql_reader.GetDecimal(15);
              PromotionData.min_cash_in_reward = _sql_reader.GetDecimal(16);
              PromotionData.cash_in = _sql_reader.GetDecimal(17);
              PromotionData.cash_in_reward = _sql_reader.GetDecimal(18);

              // Outside a multisite center ordinal 85 has no NULL guard. In multisite mode
              // cash_in_max_reward is not assigned at all and keeps whatever value PromotionData
              // already held.
              if (!Misc.IsMultisiteCenter())
              {
                PromotionData.cash_in_max_reward = _sql_reader.GetDecimal(85);
              }

              PromotionData.num_tokens = _sql_reader.GetInt32(19);
              PromotionData.token_reward = _sql_reader.GetDecimal(20);
              // NULL token name and NULL limits become an empty string or 0, so later code
              // compares against 0 rather than checking for a missing value.
              PromotionData.token_name = _sql_reader.IsDBNull(21) ? "" : _sql_reader.GetString(21);
              PromotionData.daily_limit = _sql_reader.IsDBNull(22) ? 0 : _sql_reader.GetDecimal(22);
              PromotionData.monthly_limit = _sql_reader.IsDBNull(23) ? 0 : _sql_reader.GetDecimal(23);
              PromotionData.global_daily_limit = _sql_reader.IsDBNull(24) ? 0 : _sql_reader.GetDecimal(24);
              PromotionData.global_monthly_limit = _sql_reader.IsDBNull(25) ? 0 : _sql_reader.GetDecimal(25);
              PromotionData.level_filter = _sql_reader.GetInt32(26);
              PromotionData.special_permission = (PROMOTION_SPECIAL_PERMISSION)_sql_reader.GetInt32(27);
              PromotionData.frequency_filter.LastDays = _sql_reader.GetInt32(28);
              PromotionData.frequency_filter.MinDays = _sql_reader.GetInt32(29);
              PromotionData.frequency_filter.MinCashIn = _sql_reader.GetDecimal(30);
              PromotionData.min_spent = _sql_reader.GetDecimal(31);
              PromotionData.min_spent_reward = _sql_reader.GetDecimal(32);
              PromotionData.spent = _sql_reader.GetDecimal(33);
              PromotionData.spent_reward = _sql_reader.GetDecimal(34);

              // Each list object is created fresh before parsing, so a NULL column still leaves a
              // non-null list, built from FromXml(null).
              _aux_xml = _sql_reader.IsDBNull(35) ? null : _sql_reader.GetString(35);
              PromotionData.provider_list = new ProviderList();
              PromotionData.provider_list.FromXml(_aux_xml);

              _aux_xml = _sql_reader.IsDBNull(36) ? null : _sql_reader.GetString(36);
              _drawOfferXmlMapper = new DrawOfferXmlMapper();
              PromotionData.draw_offer_list = _drawOfferXmlMapper.MapDrawOfferListFromXml(_aux_xml);

              PromotionData.min_played = _sql_reader.GetDecimal(37);
              PromotionData.min_played_reward = _sql_reader.GetDecimal(38);
              PromotionData.played = _sql_reader.GetDecimal(39);
              PromotionData.played_reward = _sql_reader.GetDecimal(40);
              PromotionData.min_coinin = _sql_reader.GetDecimal(41);
              PromotionData.min_coinin_reward = _sql_reader.GetDecimal(42);
              PromotionData.coinin = _sql_reader.GetDecimal(43);
              PromotionData.coinin_reward = _sql_reader.GetDecimal(44);
              PromotionData.min_points = _sql_reader.GetDecimal(45);
              PromotionData.min_points_reward = _sql_reader.GetDecimal(46);
              PromotionData.points = _sql_reader.GetDecimal(47);
              PromotionData.points_reward = _sql_reader.GetDecimal(48);
              // DateTime.MinValue stands for "never set". The switch below tests next_execution
              // against it, and POINTS_TO_CREDIT tests expiration_limit against it.
              PromotionData.last_executed = _sql_reader.IsDBNull(49) ? DateTime.MinValue : _sql_reader.GetDateTime(49);
              PromotionData.next_execution = _sql_reader.IsDBNull(50) ? DateTime.MinValue : _sql_reader.GetDateTime(50);
              PromotionData.expiration_type = (EXPIRATION_TYPE)_sql_reader.GetInt32(51);
              PromotionData.expiration_value = _sql_reader.GetInt32(52);
              PromotionData.credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)_sql_reader.GetInt32(53);
              // Derived once here: true only for the Redeemable credit type, every other credit
              // type gives false.
              PromotionData.IsPromotionGoM = PromotionData.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.Redeemable;
              PromotionData.global_limit = _sql_reader.IsDBNull(54) ? 0 : _sql_reader.GetDecimal(54);
              PromotionData.expiration_limit = _sql_reader.IsDBNull(55) ? DateTime.MinValue : _sql_reader.GetDateTime(55);

              _aux_xml = _sql_reader.IsDBNull(56) ? null : _sql_reader.GetString(56);
              PromotionData.terminal_list = new TerminalList();
              PromotionData.terminal_list.FromXml(_aux_xml);

              _aux_xml = _sql_reader.IsDBNull(57) ? null : _sql_reader.GetString(57);
              PromotionData.terminal_list_coinin = new TerminalList();
              PromotionData.terminal_list_coinin.FromXml(_aux_xml);

              _aux_xml = _sql_reader.IsDBNull(58) ? null : _sql_reader.GetString(58);
              PromotionData.terminal_list_points = new TerminalList();
              PromotionData.terminal_list_points.FromXml(_aux_xml);

              PromotionData.points_to_credits_id = _sql_reader.GetInt64(59);
              PromotionData.is_vip = _sql_reader.GetBoolean(60);
              PromotionData.apply_tax = _sql_reader.GetBoolean(62);

              //// Assign as promo today in really use
              DateTime _now = WGDB.Now;                     //this line and the next one must be kept like this
              PromotionData.actual_promo_date = _now;       //to properly support promotions that span several days

              // Added for Promo*BOX
              PromotionData.PromoGameId           = _sql_reader.IsDBNull(63) ? 0 : _sql_reader.GetInt64(63);
              // NULL promogame id becomes 0 and a NULL distribution becomes an empty string.
              // Ordinal 65 is never NULL, because of ISNULL in site mode and the literal in
              // multisite mode.
              PromotionData.PyramidalDist         = _sql_reader.IsDBNull(64) ? string.Empty : _sql_reader.GetString(64);
              PromotionData.PromoGameReturnPricePct = _sql_reader.GetDecimal(65);
              PromotionData.PromoGamePctByCharge = _sql_reader.GetDecimal(66);
              PromotionData.SpentRequiredFlag     = _sql_reader.GetBoolean(67);

              // Ordinal 68 is the promotion's journey-limit bit and ordinal 69 is the batch
              // variable @pOncePerDayApplied. Both are kept local and used only by the working-day
              // check below.
              Boolean _working_day_limit = _sql_reader.GetBoolean(68);
              Boolean _is_enabled_working_day = _sql_reader.GetBoolean(69);

              // PM_GIFT_BY_LEVEL is wrapped in ISNULL(…, ''), so GetString never meets NULL here
              // and GetObject always receives a string.
              PromotionData.GiftsByLevel = GiftsByLevel.GetObject(_sql_reader.GetString(70));

              PromotionData.weekly_limit = _sql_reader.GetDecimal(71);
              PromotionData.global_weekly_limit = _sql_reader.GetDecimal(72);
              PromotionData.DecreaseSpentRedeemableGom = _sql_reader.GetBoolean(73);
              PromotionData.FlagRequire = _sql_reader.GetBoolean(74);

              // The country list is read before the multisite branch because ordinal 75 exists in
              // both modes. It is parsed after the branch into nationality_list.
              _aux_xml = _sql_reader.IsDBNull(75) ? null : _sql_reader.GetString(75);

              if (!Misc.IsMultisiteCenter())
              {
                  // Per-player and global usage counters default to 0 when NULL, which the
                  // working-day check treats as "no limit".
                  PromotionData.patron_limit = _sql_reader.IsDBNull(76) ? 0 : _sql_reader.GetDecimal(76);
                  PromotionData.daily_times_limit = _sql_reader.IsDBNull(77) ? 0 : _sql_reader.GetInt32(77);
                  PromotionData.weekly_times_limit = _sql_reader.IsDBNull(78) ? 0 : _sql_reader.GetInt32(78);
                  PromotionData.monthly_times_limit = _sql_reader.IsDBNull(79) ? 0 : _sql_reader.GetInt32(79);
                  PromotionData.patron_times_limit = _sql_reader.IsDBNull(80) ? 0 : _sql_reader.GetInt32(80);
                  PromotionData.global_daily_times_limit = _sql_reader.IsDBNull(81) ? 0 : _sql_reader.GetInt32(81);
                  PromotionData.global_weekly_times_limit = _sql_reader.IsDBNull(82) ? 0 : _sql_reader.GetInt32(82);
                  PromotionData.global_monthly_times_limit = _sql_reader.IsDBNull(83) ? 0 : _sql_reader.GetInt32(83);
                  PromotionData.global_times_limit = _sql_reader.IsDBNull(84) ? 0 : _sql_reader.GetInt32(84);
                  // CategoryId is read with no NULL check, so a NULL category makes the whole read
                  // fail through the catch.
                  PromotionData.CategoryId = _sql_reader.GetInt32(98);
                  PromotionData.IncludePrizeTaxForm = !_sql_reader.IsDBNull(99) && _sql_reader.GetBoolean(99);

                  // The literal 0 converts implicitly to PROMOTION_AWARD_TARGET, so a NULL award
                  // target becomes the enum's zero value. The two resource ids stay null rather
                  // than 0 when missing.
                  PromotionData.AwardOnPromoBOX = _sql_reader.IsDBNull(100) ? 0 : (PROMOTION_AWARD_TARGET)_sql_reader.GetInt32(100);
                  PromotionData.TextOnPromoBOX = _sql_reader.IsDBNull(101) ? string.Empty : _sql_reader.GetString(101);
                  PromotionData.VisibleOnPromoBOX = !_sql_reader.IsDBNull(102) && _sql_reader.GetBoolean(102); 
                  PromotionData.TicketFooter = _sql_reader.IsDBNull(103) ? string.Empty : _sql_reader.GetString(103);
                  PromotionData.SmallResourceId = _sql_reader.IsDBNull(104) ? (long?)null : _sql_reader.GetInt64(104);
                  PromotionData.LargeResourceId = _sql_reader.IsDBNull(105) ? (long?)null : _sql_reader.GetInt64(105);
              }
              else
              {
                  // Multisite zeros only the times and patron limits. CategoryId, the PromoBOX
                  // fields and the ticket footer are left with whatever PromotionData held before.
                  PromotionData.patron_limit = 0;
                  PromotionData.daily_times_limit = 0;
                  PromotionData.weekly_times_limit = 0;
                  PromotionData.monthly_times_limit = 0;
                  PromotionData.patron_times_limit = 0;
                  PromotionData.global_daily_times_limit = 0;
                  PromotionData.global_weekly_times_limit = 0;
                  PromotionData.global_monthly_times_limit = 0;
                  PromotionData.global_times_limit = 0;
              }
                            
              PromotionData.nationality_list = new NationalityList();
              PromotionData.nationality_list.FromXml(_aux_xml);

              // The journey-limit bit survives only if every non-zero daily cap (per player and
              // global) equals 1. For example, journey limit on with daily_times_limit 1, global 0
              // and @pOncePerDayApplied 1 stops here; with daily_times_limit 3 the bit drops to
              // false and the read continues.
              if (!Misc.IsMultisiteCenter())
              {
                  if (PromotionData.daily_times_limit > 0)
                  {
                      _working_day_limit &= PromotionData.daily_times_limit == 1;
                  }

                  if (PromotionData.global_daily_times_limit > 0)
                  {
                      _working_day_limit &= PromotionData.global_daily_times_limit == 1;
                  }

                  if (_working_day_limit && _is_enabled_working_day)
                  {
                      // Logged as an ordinary message rather than an error, with the PromotionId
                      // argument, which is 0 when the promotion was picked by type.
                      Log.Message(String.Format("ReadPromotionData. WorkingDay Limit Reached: Type[{0}] ID[{1}] Account[{2}] UniqueID[{3}].",
                          PromoType,
                          PromotionId,
                          AccountId,
                          UniqueId));

                      return false;
                  }

              }

              // The switch uses the type stored in the row, not the PromoType argument. Every type
              // not listed below is rejected, so a new PROMOTION_TYPE member must be added here or
              // reads of it will fail.
              switch (PromotionData.type)
              {
                case PROMOTION_TYPE.BONUS:
                case PROMOTION_TYPE.PROMOGAME_PARTICIPATION:
                case PROMOTION_TYPE.NR2RE:
                case PROMOTION_TYPE.BUCKET:
                case PROMOTION_TYPE.REQUIREMENTS:
                case PROMOTION_TYPE.COMBINED_BONUS:
                case PROMOTION_TYPE.ANIVERSARY:
                case PROMOTION_TYPE.MANUAL_BONUS:
                case PROMOTION_TYPE.PERSONAL_DISCOUNT:
                case PROMOTION_TYPE.POINTS_MULTIPLIER:
                case PROMOTION_TYPE.DRAW:
                case PROMOTION_TYPE.GOLDEN_RACE:
                case PROMOTION_TYPE.CASH_BONUS:
                case PROMOTION_TYPE.PRIZE_COUPON:
                case PROMOTION_TYPE.CHARGED_PERCENTAGE:
                case PROMOTION_TYPE.CASHDESK_DRAW:
                    {
                      // With no stored next execution, the date comes from
                      // ScheduleDay.GetScheduleDate applied to now and the weekday mask; otherwise
                      // the stored next execution wins. These types never expire by date, hence
                      // DateTime.MaxValue.
                      if (PromotionData.next_execution == DateTime.MinValue)
                      {
                        PromotionData.actual_promo_date = ScheduleDay.GetScheduleDate(_now, PromotionData.schedule_weekdays);
                      }
                      else
                      {
                        PromotionData.actual_promo_date = PromotionData.next_execution;
                      }

                      PromotionData.must_expire = DateTime.MaxValue;
                    }
                    break;

                case PROMOTION_TYPE.POINTS_TO_CREDIT:
                    {
                      // Expiry is the later of the expiration limit and the promotion end. For
                      // example, date_finish on the 31st with expiration_limit on the 15th of the
                      // next month gives the 15th. A NULL limit (MinValue) falls back to
                      // date_finish.
                      if (PromotionData.expiration_limit != DateTime.MinValue)
                      {
                        PromotionData.must_expire = PromotionData.expiration_limit > PromotionData.date_finish
                                                  ? PromotionData.expiration_limit : PromotionData.date_finish;
                      }
                      else
                      {
                        PromotionData.must_expire = PromotionData.date_finish;
                      }
                    }
                    break;

                // These types and POINTS_TO_CREDIT keep actual_promo_date at the _now value
                // assigned before the switch, because only the scheduled group reassigns it.
                case PROMOTION_TYPE.AUTOCASHIN:
                case PROMOTION_TYPE.COMBINED:
                case PROMOTION_TYPE.COMBINED_TOKENS:
                    {
                      PromotionData.must_expire = DateTime.MaxValue;
                    }
                    break;

                default:
                  {
                    // Returning inside the usings still disposes the reader and command.
                    // PromotionData already holds every column read above, and only the flags stay
                    // unloaded.
                    Log.Warning("ReadPromotionData: Unknown promo type: " + PromotionData.type.ToString()
                                 + ", PromoId: " + PromotionId + ".");

                    return false;
                  }
              } // switch

            } // using
          } // using

          // Promotion Flags.
          if (!Promotion.ReadPromotionFlags(PromotionData.Id,
                                            SqlTrx,
                                            out PromotionData.flags_awarded,
                                            out PromotionData.flags_required))
          {
            // Reached when ReadPromotionFlags reports failure. It is called with the id read from
            // the row, not the argument, so it also works when the promotion was chosen by type,
            // and it runs only after the reader above is closed.
            Log.Warning("ReadPromotionData: Error ocurred trying to get Flags dependencies from PromotionId " + PromotionData.Id);
            return false;
          }


        // Success requires the row to be found, a handled type, no working-day stop and loaded
        // flags, in that order.
        return true;
      }
      catch (Exception ex)
      {
        // Any exception, such as a SQL error, a NULL in an unguarded column or an ordinal out of
        // range, is logged and turned into false; the partially filled PromotionData is not rolled
        // back.
        Log.Exception(ex);
      }

      return false;
    }

    #endregion
  }
}
