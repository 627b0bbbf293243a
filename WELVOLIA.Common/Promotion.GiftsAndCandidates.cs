/*
 * Promotion helpers that pick gifts for promotion requests, probe the PROMOTIONS table, build SQL
 * fragments and decide whether an account's recent recharges could earn a recharge promotion at a
 * terminal. GetAccountCanApplyRechargesPromotion drives the main path: it checks account blocks
 * and flags, sums unpromoted recharges through GetLastUnpromotionedRecharges, lists candidates
 * with GetCandidatePromotions and evaluates each candidate twice with CheckPromotionApplicable.
 * The WHERE and ORDER BY builders return text that callers splice into larger queries, so each
 * piece starts with AND or ORDER BY, or is a bare expression. The database methods run on the
 * caller's SqlTransaction and its connection and never commit or roll it back. Failures are mostly
 * logged and turned into false or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using static WELVOLIA.Common.Promotion;
using WELVOLIA.Common.Util.General;
using Bralavia.Constants.Legacy;
using Bralavia.Promotions.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.BusinessLogic;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Input.Dto;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Dto;
using Bralavia.Buckets.Application.BusinessLogic.Account;
using Bralavia.Buckets.Domain.Bucket;
using Bralavia.Domain.Dtos.CashDesk.Draw;

namespace WELVOLIA.Common
{
    public partial class Promotion
    {
        #region //PromotionGifts

        /// <summary>
        /// Create a Gift Instance for Gift request.
        /// </summary>
        /// <param name="Card">Card data</param>
        /// <param name="PromotionData">Promotion data</param>
        /// <param name="SessionInfo">Cashier session</param>
        /// <param name="SqlTrx">SQL transaction</param>
        /// <param name="OperationId">Movement id to assign the new gift instance</param>
        /// <param name="UniqueId">Unique id</param>
        /// <returns>Check if the registry was saved correctly</returns>
        private static Boolean CreateGiftInstance(CardData Card, TYPE_PROMOTION_DATA PromotionData, CashierSessionInfo SessionInfo, Int64 OperationId, Int64 UniqueId, SqlTransaction SqlTrx)
        {
            Gift _gift;
            GiftInstance _gift_instance;
            // -1 marks that no gift was found; any id of zero or below after the selection fails
            // the method at the check below.
            Int64 _gift_id = -1;
            Int32 _cost;

            _cost = 0;

            try
            {
                // Global promotions use the first configured gift for every card, so indexing an
                // empty Gifts collection throws and lands in the catch below.
                if (PromotionData.GiftsByLevel.GiftBy == GiftsByLevel.EnumGiftBy.Global)
                {
                    _gift_id = PromotionData.GiftsByLevel.Gifts[0].GiftId;
                    _cost = PromotionData.GiftsByLevel.Gifts[0].CostInPoints;
                }
                else
                {
                    // Per-level promotions take the first entry whose tier matches the card level,
                    // and later entries for the same level are ignored. Example: gifts for levels
                    // 1, 2, 2 and a level-2 card picks the first level-2 entry.
                    foreach (GiftByLevel _gift_by_level in PromotionData.GiftsByLevel.Gifts)
                    {
                        // It's only necessary check the card level (tier), because the promotion should be disabled if it's Cashless mode.
                        if (_gift_by_level.Tier.LevelId == Card.PlayerTracking.CardLevel)
                        {
                            _gift_id = _gift_by_level.GiftId;
                            _cost = _gift_by_level.CostInPoints;
                            break;
                        }
                    }
                }

                // Reached both when no tier matched, so the id is still -1, and when the
                // configured id is zero or negative.
                if (_gift_id <= 0)
                {
                    Log.Error("Promotion.CreateGiftInstance. The Gift is not defined in the promotion.");

                    return false;
                }

                // Create instance for the selected gift
                _gift = new Gift();
                _gift.Type = GIFT_TYPE.MANUAL;

                // Loads the gift definition for this account; both a failed load and a loaded gift
                // that is not Ok abort before anything is written.
                if (!_gift.DB_GiftData(_gift_id, Card.AccountId))
                {
                    Log.Error("Promotion.CreateGiftInstance. The Gift is not defined.");

                    return false;
                }

                if (!_gift.Ok)
                {
                    Log.Error("Promotion.CreateGiftInstance. The Gift is not defined.");

                    return false;
                }

                // The cost chosen above becomes the gift's point value, and UniqueId is stored on
                // both the gift and the instance.
                _gift.Points = Convert.ToDecimal(_cost);
                _gift.External_Identifier = UniqueId;
                _gift.Source = Bralavia.Constants.Legacy.Gifts.GiftSource.PROMOTION;
         
                // One unit is requested, linked to the movement OperationId.
                _gift_instance = new GiftInstance(_gift, Card);
                _gift_instance.ExternalIdentifier = UniqueId;
                _gift_instance.RequestOperationId = OperationId;
                _gift_instance.NumUnits = 1;

                // The request insert must come first because it produces InstanceId, which the
                // status update below needs. Both writes use SqlTrx, so the caller decides whether
                // a false result leads to a rollback.
                if (!_gift_instance.DB_GiftInstanceRequest(SqlTrx))
                {
                    return false;
                }

                // Set status as DELIVERY to avoid ACCOUNT_OPERATIONS entries generations.
                if (!GiftInstance.DB_UpdateStatusGiftInstance(_gift_instance.InstanceId, GIFT_REQUEST_STATUS.DELIVERY, OperationId, SqlTrx))
                {
                    return false;
                }
            }
            catch (Exception _ex)
            {
                // Any exception, including those from the data calls, is logged and reported as
                // false.
                Log.Error("CreateGiftInstance. Error generic.");
                Log.Exception(_ex);

                return false;
            }

            return true;
        }

        /// <summary>
        ///     Check if gift is credit promotion 
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// 
        private static Boolean PromotionsCreditTypeGift(SqlTransaction SqlTrx)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            // Only existence matters: reading the first row returns true, and the selected id
            // itself is never used.
            _sb.AppendLine("SELECT	PM_PROMOTION_ID                                   ");
            _sb.AppendLine("FROM	PROMOTIONS                                          ");
            _sb.AppendLine("WHERE  PM_CREDIT_TYPE = @pCreditType                      ");
            _sb.AppendLine("	AND	PM_ENABLED = 1                                      ");
            _sb.AppendLine("	AND	PM_HAS_REQUIREMENTS = 1                             ");
            _sb.AppendLine("	AND PM_HAS_SCHEDULE = 0                                 ");
            // GETDATE() is the database server's clock, so the date window is judged in server
            // time.
            _sb.AppendLine("  AND	GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH  ");

            try
            {
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // The enum value is sent as an Int parameter, so only UNR-credit promotions
                    // qualify.
                    _cmd.Parameters.Add("@pCreditType", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.UNR;
                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        if (_reader.Read())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // A query error is logged and treated the same as finding no promotion.
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Same existence probe as PromotionsCreditTypeGift but for UNR promotions with
        /// PM_HAS_REQUIREMENTS = 0, so the two methods split the enabled, unscheduled, in-date UNR
        /// promotions by that flag.
        /// </summary>
        private static Boolean PromotionsCreditTypeGiftWithoutRequirement(SqlTransaction SqlTrx)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("SELECT	PM_PROMOTION_ID                                   ");
            _sb.AppendLine("FROM	PROMOTIONS                                          ");
            _sb.AppendLine("WHERE  PM_CREDIT_TYPE = @pCreditType                      ");
            _sb.AppendLine("	AND	PM_ENABLED = 1                                      ");
            _sb.AppendLine("	AND	PM_HAS_REQUIREMENTS = 0                             ");
            _sb.AppendLine("	AND PM_HAS_SCHEDULE = 0                                 ");
            _sb.AppendLine("  AND	GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH  ");
            _sb.AppendLine("  AND PM_HAS_SCHEDULE = 0 ");

            try
            {
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pCreditType", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.UNR;
                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        if (_reader.Read())
                        {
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

        #endregion
        /// <summary>
        /// True for exactly five automatic kinds; Recharge, ExcludeRecharge and Any give false.
        /// GetOrderByAutomaticPromotions uses it to choose between the plain ordering and the
        /// configurable credit-type ranking.
        /// </summary>
        private static Boolean IsAutomaticPromotion(WELVOLIA.CommonA.Misc.PromotionKind PromotionKind)
        {
            return (PromotionKind == WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionCashierOut ||
                    PromotionKind == WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionCashierIn ||
                    PromotionKind == WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionMobiBankIn ||
                    PromotionKind == WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionPromoBoxIn ||
                    PromotionKind == WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionWinUpIn);
        }
        /// <summary>
        /// Returns extra WHERE conditions for a promotion kind, each beginning with AND so it can
        /// follow an existing condition. Any and unlisted kinds return an empty string, adding no
        /// filter.
        /// </summary>
        private static String GetPromotionKindWhere(WELVOLIA.CommonA.Misc.PromotionKind PromotionKind)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            switch (PromotionKind)
            {
                case WELVOLIA.CommonA.Misc.PromotionKind.Recharge:
                    // Recharge promotions are those with a positive cash-in or minimum cash-in;
                    // NULL counts as 0.
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN ,0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 )                ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.ExcludeRecharge:
                    // Exact complement of the Recharge test: both amounts zero, negative or NULL.
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) <= 0  AND ISNULL(PM_MIN_CASH_IN, 0)  <= 0 )            ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionCashierOut:
                    // Cashier-out keeps rows passing the parenthesised PM_TYPE group and excludes
                    // any promotion flagged as automatic or tied to a promogame.
                    _sb.AppendLine("AND(PM_TYPE = 9                                                                     ");
                    _sb.AppendLine("OR(PM_TYPE = 0 AND ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0)     ");
                    _sb.AppendLine("OR(PM_TYPE = 0 AND ISNULL(PM_CASH_IN, 0) = 0 AND ISNULL(PM_MIN_CASH_IN, 0) = 0))    ");
                    _sb.AppendLine("AND ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 0                                       ");
                    _sb.AppendLine("AND ISNULL(PM_PROMOGAME_ID, 0) = 0                                                  ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionCashierIn:
                    // Each automatic cash-in kind needs a recharge-type promotion flagged as
                    // automatic and also enabled for its own channel flag; only that last line
                    // differs between the four kinds.
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 )                ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )                                  ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_CASHIER, 0) = 1 )                             ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionMobiBankIn:
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 )                ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )                                  ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_SASHOST, 0) = 1 )                             ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionPromoBoxIn:
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 )                ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )                                  ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_PROMOBOX, 0) = 1 )                            ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.AutoPromotionWinUpIn:
                    _sb.AppendLine(" AND ( ISNULL(PM_CASH_IN, 0) > 0  OR ISNULL(PM_MIN_CASH_IN, 0) > 0 )                ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_PROMOTION, 0) = 1 )                                  ");
                    _sb.AppendLine(" AND ( ISNULL(PM_AUTOMATICALLY_ASSIGN_WINUP, 0) = 1 )                               ");
                    break;

                case WELVOLIA.CommonA.Misc.PromotionKind.Any:
                default:
                    // No actions needed
                    break;
            }

            return _sb.ToString();
        }

        /// <summary>
        /// Builds the credit-type filter. A null or empty selection means every type except UNR.
        /// Otherwise the kept types are joined using one format constant for the first and the
        /// other for each following one, and FUN_PLAY is dropped when the fun-play feature is off.
        /// Example: {UNR, FUN_PLAY} with the feature off keeps only UNR, giving one first-format
        /// entry inside IN ( ).
        /// </summary>
        private static String GetCreditTypesWhere(List<ACCOUNT_PROMO_CREDIT_TYPE> SelectedCreditType)
        {
            StringBuilder _str_credit_type;
            String _format;
            Boolean _funplayzone_is_off;

            _str_credit_type = new StringBuilder();
            _format = String.Empty;
            // Read once up front so every type in the loop is judged against the same feature
            // state.
            _funplayzone_is_off = !FeatureFunPlays.IsFeatureFunPlaysEnabled();

            if (SelectedCreditType == null || SelectedCreditType.Count == 0)
            {
                return "     AND   PM_CREDIT_TYPE <> " + Convert.ToString((Int32)ACCOUNT_PROMO_CREDIT_TYPE.UNR);
            }

            foreach (ACCOUNT_PROMO_CREDIT_TYPE _credit_type in SelectedCreditType)
            {
                if (_funplayzone_is_off && _credit_type == ACCOUNT_PROMO_CREDIT_TYPE.FUN_PLAY)
                {
                    continue;
                }
                // _format is empty only before the first kept type, so skipped FUN_PLAY entries do
                // not use up the first-item format.
                _format = String.IsNullOrEmpty(_format) ? FIRST_CREDIT_TYPE_FORMAT : NEXT_CREDIT_TYPE_FORMAT;

                _str_credit_type.Append(String.Format(_format, (Int32)_credit_type));
            }

            return String.Format("     AND   PM_CREDIT_TYPE IN ( {0} )", _str_credit_type.ToString());
        }

        /// <summary>
        /// With withOrderBy false the result is a bare ordering expression; with true it is a full
        /// ORDER BY clause.
        /// </summary>
        private static String GetOrderByAutomaticPromotions(Boolean withOrderBy, WELVOLIA.CommonA.Misc.PromotionKind PromotionKind)
        {
            StringBuilder _automatic_sql_order;
            String _order_by_credits;
            Dictionary<String, String> _order_credit_type_list;
            String[] _credit_type_order_list = { "1", "1", "2", "3" };
            String _credit_type_order_code = "";

            _automatic_sql_order = new StringBuilder();
            // The Credits.PromotionOrder general parameter is read on every call and matched
            // case-insensitively, through ToUpper, as a key into the ordination list.
            _order_by_credits = GeneralParam.GetString("Credits", "PromotionOrder");
            _order_credit_type_list = InitializeCreditTypeOrdinationList();

            // Non-automatic kinds ignore the parameter: they sort by credit type as an expression,
            // or by name as a clause.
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
                _automatic_sql_order.AppendLine(" ORDER BY ");
            }

            // An unknown key leaves the default ranks 1,1,2,3, the same as the NR:RE:PO entry.
            if (_order_credit_type_list.TryGetValue(_order_by_credits.ToUpper(), out _credit_type_order_code))
            {
                _credit_type_order_list = _credit_type_order_code.Split(',');
            }

            // Maps credit types 1 to 4 onto the four ranks in order; any other type sorts by its
            // own number. Example: RE:NR:PO gives ranks 2,2,1,3, so type 3 rows come first, then
            // types 1 and 2 together, then type 4, then type 5 and above.
            _automatic_sql_order.AppendLine("  CASE PM_CREDIT_TYPE ");
            _automatic_sql_order.AppendLine("    WHEN 1 THEN " + _credit_type_order_list[0]);
            _automatic_sql_order.AppendLine("    WHEN 2 THEN " + _credit_type_order_list[1]);
            _automatic_sql_order.AppendLine("    WHEN 3 THEN " + _credit_type_order_list[2]);
            _automatic_sql_order.AppendLine("    WHEN 4 THEN " + _credit_type_order_list[3]);
            _automatic_sql_order.AppendLine("    ELSE PM_CREDIT_TYPE ");
            _automatic_sql_order.AppendLine("  END ");

            return _automatic_sql_order.ToString();
        }

        /// <summary>
        /// Each key lists three codes; each value gives four comma-separated ranks for credit types
        /// 1, 2, 3 and 4, and in every entry types 1 and 2 share a rank. A value needs exactly four
        /// items, since GetOrderByAutomaticPromotions reads indexes 0 to 3.
        /// </summary>
        private static Dictionary<String, String> InitializeCreditTypeOrdinationList()
        {
            return new Dictionary<string, string>
            {
                { "NR:RE:PO", "1,1,2,3" },
                { "NR:PO:RE", "1,1,3,2" },
                { "RE:NR:PO", "2,2,1,3" },
                { "RE:PO:NR", "3,3,1,2" },
                { "PO:NR:RE", "2,2,3,1" },
                { "PO:RE:NR", "3,3,2,1" }
            };
        }

        /// <summary>
        /// Answers whether any candidate promotion at this terminal would reward the account's
        /// unpromoted recharges from the last numHours hours. Each early exit logs its reason
        /// through Log.Message and returns false, and any exception is logged and also yields
        /// false.
        /// </summary>
        public static Boolean GetAccountCanApplyRechargesPromotion(int terminalId, long accountId, int numHours, SqlTransaction transaction)
        {
            #region Variables

            DateTime _to_date;
            Int32 _errors_count = 0;
            Currency _count_rechares = 0.0m;
            Currency _sum_rechares = 0.0m;
            Currency _promo_reward = 0.0m;
            Currency _count_rechares_min = 0.0m;
            Currency _sum_rechares_before = 0.0m;
            Currency _account_level_entered_points_not_played = 0.0m;
            String _debug_str;

            #endregion

            _to_date = WGDB.Now;
            // Prefix for every log line of this check, naming the terminal and account.
            _debug_str = String.Format("GetAccountCanApplyRechargesPromotion -> (terminalId: {0}, accountId: {1}).",
                                       terminalId.ToString(), accountId.ToString());


            try
            {
                if (PromotionBlockedForEmailValidation(transaction, accountId))
                {
                    var _debug_string = string.Format("Return [F] by Condition=> {0}", "Promotion Blocked For Email Validation");
                    Log.Message(_debug_str + _debug_string);

                    return false;
                }

                // The flags table is loaded once and passed to every CheckPromotionApplicable call
                // in the loop.
                if (!GetActiveFlags(accountId, transaction, out DataTable _active_flags_dt))
                {
                    var _debug_string = string.Format("Return [F] by Condition=> {0}", "!GetActiveFlags");
                    Log.Message(_debug_str + _debug_string);

                    return false;
                }

                // Per-terminal remaining data for the account, also loaded once and reused for
                // each candidate.
                DataTable _terminal_account_summary = AccountRemainingDataPerTerminal(accountId, transaction);

                #region Calculate rechares before

                _sum_rechares = 0;
                _sum_rechares_before = 0;

                // Promotion id 0 asks for recharges across all promotions; this is only a quick
                // test whether anything is left, as both totals are refilled per candidate later.
                DataTable _dt_point_need = GetLastUnpromotionedRecharges(accountId,
                                                                                  numHours,
                                                                                  0,   // All promotions
                                                                                  transaction,
                                                                                  ref _sum_rechares,
                                                                                  ref _sum_rechares_before);

                #endregion

                // With no unpromoted recharge total and no minimum amount, no promotion can apply.
                if (_sum_rechares == 0 && _sum_rechares_before == 0)
                {
                    var _debug_string = string.Format("Return [F] by Condition=> {0}", "totalRechargesAmount == 0 && minRechargeAmount == 0");
                    Log.Message(_debug_str + _debug_string);

                    return false;
                }

                // Each candidate row's PM_REWARD column is filled in the loop below.
                DataTable _candidate_promo_table = GetCandidatePromotions(accountId,
                                                                          terminalId,
                                                                          transaction);

                // Reset once before the loop; unlike the other totals it is not reset per
                // candidate.
                _sum_rechares_before = 0;

                foreach (DataRow _candidate_table_row in _candidate_promo_table.Rows)
                {
                    // These totals start from zero on each pass because the calls below take them
                    // by ref.
                    _count_rechares = 0;
                    _sum_rechares = 0;
                    _promo_reward = 0;
                    _count_rechares_min = 0;
                    _account_level_entered_points_not_played = 0;

                    Int64 _promotion_id = (Int64)_candidate_table_row["PM_PROMOTION_ID"];

                    Promotion.TYPE_PROMOTION_DATA _promo = new Promotion.TYPE_PROMOTION_DATA();

                    // ReadPromotionData fills _promo; a promotion that cannot be read is skipped.
                    if (!ReadPromotionData(transaction, _promotion_id, _promo))
                    {
                        var _debug_string = String.Format("Promotion not found: {0}", _promotion_id.ToString());
                        Log.Error(_debug_str + _debug_string);

                        // Delete current promotion from the table (is not anymore available).
                        _candidate_promo_table.Select("PM_PROMOTION_ID = " + _promotion_id)[0].Delete();

                        continue;
                    }

                    #region Calculate rechares

                    // Recharges are recomputed for this promotion id, since the period of study is
                    // looked up per promotion.
                    _dt_point_need = GetLastUnpromotionedRecharges(accountId,
                                                                             numHours,
                                                                             _promotion_id,
                                                                             transaction,
                                                                             ref _sum_rechares,
                                                                             ref _sum_rechares_before);

                    Currency _terminal_amount_1;
                    Currency _terminal_amount_2;
                    Currency _terminal_amount_3;
                    Currency _terminal_amount_4;

                    // Splits the terminal summary into four amounts according to this promotion's
                    // provider and category settings; all four feed both applicability checks.
                    CaculateDataByTerminal
                        (_terminal_account_summary, /* table hTerminalCehck BRALAVIA-617 only the account and filter current terminal */
                         _promo,                  /* promotion configuration about the Terminal providers and categories*/
                         _promotion_id,          /* promotion Id Unique*/
                         out _terminal_amount_1,
                         out _terminal_amount_2,
                         out _terminal_amount_3,
                         out _terminal_amount_4,
                         transaction);

                    Currency _applicable_amount_1;
                    Currency _applicable_amount_2;
                    Currency _applicable_amount_3;

                    // The first check passes the zero _count_rechares_min for both amounts, giving
                    // the reward the promotion grants without any recharge; that baseline is
                    // stored in PM_REWARD.
                    CheckPromotionApplicable
                           (transaction,
                            _promotion_id,
                            accountId,
                            true,
                            _active_flags_dt,
                            ref _count_rechares_min,
                            ref _count_rechares_min,
                            _terminal_amount_1,
                            _terminal_amount_2,
                            _terminal_amount_3,
                            _terminal_amount_4,
                            ref _errors_count,
                            ref _promo,
                            out _promo_reward,
                            out _applicable_amount_1,
                            out _applicable_amount_2,
                            out _applicable_amount_3,
                            _to_date,
                            _to_date,
                            _dt_point_need,
                            true);

                    _candidate_table_row["PM_REWARD"] = (Decimal)_promo_reward;

                    // The second check uses the real unpromoted recharge total and writes its
                    // reward into _count_rechares.
                    CheckPromotionApplicable
                           (transaction,
                            _promotion_id,
                            accountId,
                            true,
                            _active_flags_dt,
                            ref _sum_rechares,
                            ref _account_level_entered_points_not_played,
                            _terminal_amount_1,
                            _terminal_amount_2,
                            _terminal_amount_3,
                            _terminal_amount_4,
                            ref _errors_count,
                            ref _promo,
                            out _count_rechares,
                            out _applicable_amount_1,
                            out _applicable_amount_2,
                            out _applicable_amount_3,
                            _to_date,
                            _to_date,
                            _dt_point_need,
                            true);
                    #endregion

                    // A candidate qualifies when the recharges raise the reward above the
                    // baseline. Example: baseline 0 and recharge reward 50 gives 50 > 0, so true;
                    // equal rewards give 0 and the next candidate is tried.
                    if ((Decimal)_count_rechares - (Decimal)_promo_reward > 0)
                    {
                        return true;
                    }
                }

                // No candidate, including when the table is empty, produced an increase.
                return false;
            }

            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Resolves the time window for unpromoted recharges, then delegates to the overload taking
        /// a PeriodOfStudyDateFilter, which receives the ref totals and returns the rows.
        /// currentOperationId is passed through unchanged.
        /// </summary>
        public static DataTable GetLastUnpromotionedRecharges(long accountId,
                                                              Int32 NumHours,
                                                              Int64 promotionId,
                                                              SqlTransaction SqlTrx,
                                                              ref Currency TotalRechargesAmount,
                                                              ref Currency MinRechargeAmount,
                                                              long currentOperationId = 0)
        {

            Boolean _is_period_of_study;
            Boolean _sp2_enabled = false;
            Boolean _sp_accumulated = false;
            DateTime _from_date_1 = new DateTime();
            DateTime _to_date_1 = new DateTime();
            DateTime _from_date_2 = new DateTime();
            DateTime _to_date_2 = new DateTime();
            DateTime _from_schedule_1 = new DateTime();
            DateTime _from_schedule_2 = new DateTime();
            DateTime _to_schedule_1 = new DateTime();
            DateTime _to_schedule_2 = new DateTime();
            // The lower bound is now minus NumHours; for example NumHours 24 at 10:00 gives 10:00
            // on the previous day.
            DateTime _lower_limit = WGDB.Now.AddHours(NumHours * -1);

            // A period of study applies only when this general parameter is on and the lookup
            // returns data; otherwise the date and schedule fields keep their default DateTime
            // value.
            _is_period_of_study = GeneralParam.GetBoolean("Promotions", "PeriodOfStudy.Enabled", false);

            if (_is_period_of_study)
            {
                // Periods are looked up by promotionId, so the id 0 used for all promotions goes
                // through the same lookup.
                ResponseDto<InfoStudyPeriodDto> _response_period = _promotionsController.PromotionsBusinessLogic.GetPeriods(promotionId, SqlTrx);

                if (_response_period.Success)
                {
                    // A successful response with no data turns the period off instead of failing.
                    _is_period_of_study = (_response_period.DataOut != null);
                    if (_is_period_of_study)
                    {
                        _from_date_1 = _response_period.DataOut.StudyPeriod1From;
                        _to_date_1 = _response_period.DataOut.StudyPeriod1To;
                        _from_date_2 = _response_period.DataOut.StudyPeriod2From;
                        _to_date_2 = _response_period.DataOut.StudyPeriod2To;

                        _sp2_enabled = _response_period.DataOut.StudyPeriod2Enabled;
                        _from_schedule_1 = _response_period.DataOut.Schedule1TimeFrom;
                        _to_schedule_1 = _response_period.DataOut.Schedule1TimeTo;
                        _from_schedule_2 = _response_period.DataOut.Schedule2TimeFrom;
                        _to_schedule_2 = _response_period.DataOut.Schedule2TimeTo;
                        _sp_accumulated = _response_period.DataOut.StudyPeriodAccumulated;
                    }
                }
                else
                {
                    // A failed lookup is not caught here: the exception carrying the response
                    // message reaches the caller, and GetAccountCanApplyRechargesPromotion catches
                    // it and returns false.
                    throw new InvalidOperationException(_response_period.Message);
                }
            }
            // WeekDays is set to every day from GetAllWeekDays, while the flags choose which study
            // periods and schedules take part.
            PeriodOfStudyDateFilter _period = new PeriodOfStudyDateFilter
            {
                PeriodOfStudyEnabled = _is_period_of_study,
                StudyPeriod2Enabled = _sp2_enabled,
                StudyPeriodAccumulated = _sp_accumulated,
                LowerLimit = _lower_limit,
                StudyFrom1 = _from_date_1,
                StudyFrom2 = _from_date_2,
                StudyTo1 = _to_date_1,
                StudyTo2 = _to_date_2,
                ScheduleFrom1 = _from_schedule_1,
                ScheduleFrom2 = _from_schedule_2,
                ScheduleTo1 = _to_schedule_1,
                ScheduleTo2 = _to_schedule_2,
                WeekDays = (Int32)GetAllWeekDays()
            };


            return GetLastUnpromotionedRecharges(accountId, _period, promotionId, SqlTrx, ref TotalRechargesAmount, ref MinRechargeAmount, currentOperationId);

        }

        /// <summary>
        /// Lists enabled, unscheduled, in-date promotions of the allowed types that can be awarded
        /// on the target kind of machine, are open to this account and, if restricted, to this
        /// terminal. PM_REWARD, PM_RECHARGES_REWARD and PM_AVAILABLE_LIMIT start at zero for
        /// callers to fill. Returns null when the terminal type has no award target or on any
        /// error.
        /// </summary>
        private static DataTable GetCandidatePromotions(Int64 accountId,
                                                        Int32 terminalId,
                                                        SqlTransaction SqlTrx,
                                                        PROMOTION_AWARD_TARGET? flagPromotionAward = null,
                                                        DateTime? dateTarget = null)
        {
            DataTable _promo_table = null;
            int _site_id;
            // An unreadable site id leaves 0.
            int.TryParse(WELVOLIA.Common.Misc.ReadGeneralParams("Site", "Identifier"), out _site_id);

            // False only when the system is not Mico2 and runs in TITO mode; in that case redeem
            // credit types may be filtered out below.
            Boolean _terminal_system_enabled = WELVOLIA.Common.TITO.Utils.IsMico2() || !WELVOLIA.Common.TITO.Utils.IsTitoMode() || (!WELVOLIA.Common.TITO.Utils.IsMico2() && !WELVOLIA.Common.TITO.Utils.IsTitoMode());

            try
            {
                PROMOTION_AWARD_TARGET? _promo_criterias = flagPromotionAward;
                // Without an explicit target, the terminal's type decides it: game gateway, WIN,
                // T3GS and gaming table each map to one target, and any other type returns null.
                if (_promo_criterias == null)
                {
                    StringBuilder _sb_find_machines = new StringBuilder();
                    _sb_find_machines.AppendLine("  SELECT te_terminal_type ");
                    _sb_find_machines.AppendLine("    FROM terminals ");
                    _sb_find_machines.AppendLine("   WHERE te_terminal_id = @pTerminalId ");

                    using (SqlCommand _sql_cmd_find_machines = new SqlCommand(_sb_find_machines.ToString(), SqlTrx.Connection, SqlTrx))
                    {
                        _sql_cmd_find_machines.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = terminalId;
                        Int32 _type = 0;
                        Int32.TryParse(_sql_cmd_find_machines.ExecuteScalar().ToString(), out _type);

                        if (_type == Convert.ToInt32(TerminalTypes.GAMEGATEWAY))
                        { _promo_criterias = PROMOTION_AWARD_TARGET.MACHINES_3GS; }
                        else if (_type == Convert.ToInt32(TerminalTypes.WIN))
                        { _promo_criterias = PROMOTION_AWARD_TARGET.MACHINES_WIN; }
                        else if (_type == Convert.ToInt32(TerminalTypes.T3GS))
                        { _promo_criterias = PROMOTION_AWARD_TARGET.MACHINES_T3GS; }
                        else if (_type == Convert.ToInt32(TerminalTypes.GAMING_TABLE))
                        { _promo_criterias = PROMOTION_AWARD_TARGET.MACHINES_MESAS_JUEGO; }
                        else
                        {
                            return null;
                        }
                    }
                }

                // From here the target is not null, being either passed in or derived.
                PROMOTION_AWARD_TARGET _flag_promotion_award = (PROMOTION_AWARD_TARGET)_promo_criterias;

                StringBuilder _sb;
                _sb = new StringBuilder();

                // The multi-site status decides whether multi-site promotion types join the type
                // filter.
                MULTISITE_STATUS _multi_Site_state = WGDB.GetMultiSiteStatus(SqlTrx);

                _sb.AppendLine("  SELECT   PM_PROMOTION_ID                                                          ");
                _sb.AppendLine("         , PM_NAME                                                                  ");
                _sb.AppendLine("         , PM_TEXT_ON_PROMOBOX                                                      ");
                _sb.AppendLine("         , ISNULL(PM_LARGE_RESOURCE_ID, 0) as PM_LARGE_RESOURCE_ID                  ");
                _sb.AppendLine("         , ISNULL(PM_SMALL_RESOURCE_ID, 0) as PM_SMALL_RESOURCE_ID                  ");
                _sb.AppendLine("         , ISNULL(PM_SMALL_RESOURCE_ID_55, 0) as PM_SMALL_RESOURCE_ID_55            ");
                _sb.AppendLine("         , '' AS PM_DESCRIPTION                                                     ");
                _sb.AppendLine("         , PM_CREDIT_TYPE                                                           ");
                _sb.AppendLine("         , PM_TYPE                                                                  ");
                _sb.AppendLine("         , CAST(0.0 AS money) AS PM_REWARD                                          ");
                _sb.AppendLine("         , CAST(0.0 AS money) AS PM_RECHARGES_REWARD                                ");
                _sb.AppendLine("         , CAST(0.0 AS money) AS PM_AVAILABLE_LIMIT                                 ");
                _sb.AppendLine("         , ISNULL(PM_PROMOGAME_ID, 0) AS PM_PROMOGAME_ID                            ");
                _sb.AppendLine("    FROM   PROMOTIONS                                                               ");
                // The LEFT JOIN keeps promotions with no restriction rows, which then pass the
                // account test below through pm_all_accounts = 1.
                _sb.AppendLine("    LEFT JOIN promotion_account_restriction on acr_promotion_id = pm_promotion_id   ");
                _sb.AppendLine("   WHERE   ( PM_TYPE    = @pTypeManual                                              ");
                _sb.AppendLine("          OR PM_TYPE    = @pTypePreassigned                                         ");
                _sb.AppendLine("          OR PM_TYPE    = @pTypePacin                                               ");

                if (_multi_Site_state == MULTISITE_STATUS.OPEN)
                {
                    // MS preassigned promotions count only when this site's id appears in the CSV
                    // column PM_ENABLED_SITES; the id is inserted as text from the parsed int.
                    _sb.AppendLine("          OR (PM_TYPE    = @pTypeMSPreassigned AND dbo.QueryCSVColumn(PM_ENABLED_SITES,',','" + _site_id.ToString() + "', 'contains') > 0)");
                    _sb.AppendLine("          OR PM_TYPE    = @pTypeMultiSite                        ");
                }
                _sb.AppendLine("     )                                                             ");
                _sb.AppendLine("     AND   PM_PERMISSION = 0                                       ");
                _sb.AppendLine("     AND   PM_ENABLED = 1                                          ");
                _sb.AppendLine("     AND   PM_HAS_SCHEDULE = 0                                     ");
                // dateTarget lets a caller check validity at another moment; otherwise the
                // server's current time is used.
                if (dateTarget.HasValue)
                {
                    _sb.AppendLine("     AND @pDateTarget BETWEEN PM_DATE_START AND PM_DATE_FINISH      ");
                }
                else
                {
                    _sb.AppendLine("     AND   GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH      ");
                }
                // Bitmask test: every bit of the target must be set in PM_AWARD_ON_PROMOBOX.
                // Example: target 4 matches 6 (6 & 4 = 4) but not 2 (2 & 4 = 0).
                _sb.AppendLine("     AND   (PM_AWARD_ON_PROMOBOX & @_flag_pm_award) = @_flag_pm_award");
                _sb.AppendLine("     AND   (pm_all_accounts = 1 OR (acr_account_id = @pAccountId))    ");

                // When that terminal-system check is false, the redeem credit types RE_3 and RE_8
                // are excluded unless the kiosk print-TITO parameter is on and the target is 3GS
                // machines.
                if (!_terminal_system_enabled)
                {
                    if (!GeneralParam.GetBoolean("BralaviaKiosk", "Promotions.RE.PrintTITOTicket", false) || _flag_promotion_award != PROMOTION_AWARD_TARGET.MACHINES_3GS)
                    {
                        _sb.AppendLine("     AND   PM_CREDIT_TYPE NOT IN (@pPromoRedeem, @pPromoRedeemInKind)         ");
                    }
                }

                // A promotion with no terminal list is open to all terminals; otherwise this
                // terminal must appear in a TERMINAL_GROUPS row for the promotion under one of the
                // five element types.
                _sb.AppendLine("       AND (PM_RESTRICTED_TO_TERMINAL_LIST IS NULL             ");
                _sb.AppendLine("            OR EXISTS (SELECT 1                                ");
                _sb.AppendLine("                         FROM TERMINAL_GROUPS TG               ");
                _sb.AppendLine("                        WHERE TG_ELEMENT_TYPE IN (@_EET_2,     ");
                _sb.AppendLine("                                                  @_EET_3,     ");
                _sb.AppendLine("                                                  @_EET_6,     ");
                _sb.AppendLine("                                                  @_EET_19,    ");
                _sb.AppendLine("                                                  @_EET_20)    ");
                _sb.AppendLine("                          AND TG_ELEMENT_ID = PM_PROMOTION_ID  ");
                _sb.AppendLine("                          AND TG_TERMINAL_ID = @pTerminalId )) ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
                    _sql_cmd.Parameters.Add("@pTypeManual", SqlDbType.Int).Value = PromoTypeCode.Manual;
                    _sql_cmd.Parameters.Add("@pTypePreassigned", SqlDbType.Int).Value = PromoTypeCode.Preassigned;
                    _sql_cmd.Parameters.Add("@pTypeMSPreassigned", SqlDbType.Int).Value = PromoTypeCode.MSPreassigned;
                    _sql_cmd.Parameters.Add("@pTypePacin", SqlDbType.Int).Value = PromoTypeCode.Pacin;
                    _sql_cmd.Parameters.Add("@pTypeMultiSite", SqlDbType.Int).Value = PromoTypeCode.MultiSite;
                    _sql_cmd.Parameters.Add("@pPromoRedeem", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.RE_3;
                    _sql_cmd.Parameters.Add("@pPromoRedeemInKind", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.RE_8;
                    _sql_cmd.Parameters.Add("@_flag_pm_award", SqlDbType.Int).Value = (Int32)_flag_promotion_award;
                    _sql_cmd.Parameters.Add("@_EET_2", SqlDbType.Int).Value = (Int32)ExternalElementType.Promotions;
                    _sql_cmd.Parameters.Add("@_EET_3", SqlDbType.Int).Value = (Int32)ExternalElementType.PromoGames;
                    _sql_cmd.Parameters.Add("@_EET_6", SqlDbType.Int).Value = (Int32)ExternalElementType.Software;
                    _sql_cmd.Parameters.Add("@_EET_19", SqlDbType.Int).Value = (Int32)ExternalElementType.COMProvider;
                    _sql_cmd.Parameters.Add("@_EET_20", SqlDbType.Int).Value = (Int32)ExternalElementType.MachineProvider;
                    _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = terminalId;
                    if (dateTarget.HasValue)
                    {
                        // The parameter is added only when the date branch above referenced it.
                        _sql_cmd.Parameters.Add("@pDateTarget", SqlDbType.DateTime).Value = dateTarget;
                    }
                    using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
                    {
                        using (DataSet _ds = new DataSet())
                        {
                            // The single result set arrives as Tables[0], and the table reference
                            // is kept after the DataSet's using block ends.
                            _da.Fill(_ds);
                            _promo_table = _ds.Tables[0];
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Errors are logged and null is returned, since _promo_table is set only after a
                // successful fill.
                Log.Exception(_ex);
            }

            return _promo_table;
        }

        /// <summary>
        /// Shorthand for the version that also reads the account's active promotions.
        /// </summary>
        public static string GetAccountPointsCacheQuery()
        {
            return GetAccountPointsCacheQuery(true);
        }

        public static string GetAccountPointsCacheQuery(bool readExtraInfo)
        {
            StringBuilder _query = new StringBuilder();

            // Append adds no newlines, so the trailing spaces in each piece keep the statement's
            // words apart.
            _query.Append("EXECUTE   GetAccountPointsCache ");
            _query.Append("          @pAccountId           ");
            if (readExtraInfo)
            {
                _query.Append("  SELECT   ACP_PROMO_DATE                                                            ");
                _query.Append("         , ACP_PROMO_NAME                                                            ");
                _query.Append("         , ACP_INI_BALANCE                                                           ");
                _query.Append("         , ACP_BALANCE                                                               ");
                // The index hint forces IX_acp_account_status for this account and status lookup.
                _query.Append("    FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_account_status))                    ");
                _query.Append("   WHERE   ACP_ACCOUNT_ID = @pAccountId                                              ");
                _query.Append("     AND   ACP_STATUS     = @pStatusActive                                           ");
                _query.Append("     AND   ACP_PROMO_TYPE <> @pExcludePromoNR2                                       ");
                // A NULL expiration becomes tomorrow and always passes; otherwise the promotion
                // must stay valid for at least four more minutes. Example: one expiring in three
                // minutes is left out.
                _query.Append("     AND   ISNULL(ACP_EXPIRATION, GETDATE()+1) >= DATEADD(MINUTE,4,GETDATE())        ");
            }
            return _query.ToString();
        }
    }
}
