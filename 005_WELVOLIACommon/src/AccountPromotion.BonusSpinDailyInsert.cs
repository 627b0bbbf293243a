/*
 * Loads the bonus-spin promotions that are enabled and active at the database server's current
 * time. For each promotion that has a game and a positive cash-in percentage, it works out a
 * reward for every account in a caller-supplied table and collects the accounts that qualify into
 * an output table. Before each account is judged, that day's duplicate expired rows in
 * ACCOUNT_PROMOTIONS are collapsed by moving all but one of them to a recalculate status. Every
 * query runs on the caller's SqlTransaction, so commit or rollback stays with the caller. The SQL
 * helpers log their errors and report failure through a return value or a zero count rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.CreditLines;
using IsolationLevels = System.Data.IsolationLevel;

namespace WELVOLIA.Common
{
    public partial class AccountPromotion : WELVOLIA.Common.Promotion.TYPE_PROMOTION_DATA
    {
        /// <summary>
        /// Returns true with the matching promotions in the list. On any exception it logs, returns
        /// false and still hands back an empty list, so callers never receive null.
        /// </summary>
        private static Boolean GetAvailableBonusSpinPromotions(SqlTransaction SqlTrx, out List<AccountPromotion> BonusSpinPromos)
        {
            try
            {
                BonusSpinPromos = new List<AccountPromotion>();
                StringBuilder _sb;
                _sb = new StringBuilder();
                // @Now comes from the database server's clock, so the active window below is
                // judged by server time, not by the application's clock.
                _sb.AppendLine("DECLARE @Now AS DATETIME ");
                _sb.AppendLine();
                _sb.AppendLine("SET @Now = GETDATE() ");
                _sb.AppendLine();
                _sb.AppendLine("SELECT   PM_PROMOTION_ID                                                       ");
                _sb.AppendLine("       , PM_LAST_EXECUTED                                                      ");
                _sb.AppendLine("       , PM_PROMOGAME_ID                                                       ");
                _sb.AppendLine("       , PM_TYPE                                                               ");
                _sb.AppendLine("       , PM_CASH_IN_REWARD                                                     ");
                _sb.AppendLine("  FROM   PROMOTIONS                                                            ");
                _sb.AppendLine(" WHERE   PM_ENABLED = 1                                                        ");
                _sb.AppendLine("   AND   PM_TYPE IN (@pBonusSpinPlay, @pBonusSpingReward, @pBonusSpinCashBack) ");
                // The window is half-open: start is inclusive and finish is exclusive, so a
                // promotion finishing at 00:00 is no longer returned at exactly 00:00.
                _sb.AppendLine("   AND   ( PM_DATE_START <= @Now AND @Now  < PM_DATE_FINISH )                  ");

                AccountPromotion _promo;
                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // These parameter names must match the query text exactly, spelling included,
                    // or the query fails with an undeclared variable.
                    _sql_command.Parameters.Add("@pBonusSpingReward", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD;
                    _sql_command.Parameters.Add("@pBonusSpinPlay", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY;
                    _sql_command.Parameters.Add("@pBonusSpinCashBack", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;

                    using (SqlDataReader _reader = _sql_command.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            _promo = new AccountPromotion();
                            _promo.Id = _reader.GetInt64(0);
                            // NULL columns become defaults: no last execution gives
                            // DateTime.MinValue, no game gives 0 and no cash-in reward gives 0. A
                            // promotion with 0 for either of the last two is later skipped by
                            // InsertAutomaticDailyAccounts.
                            _promo.last_executed = _reader.IsDBNull(1) ? DateTime.MinValue : _reader.GetDateTime(1);
                            _promo.PromoGameId = _reader.IsDBNull(2) ? 0 : _reader.GetInt64(2);
                            // The integer type is cast to the enum unchecked; the query only
                            // returns the three bonus-spin values.
                            _promo.type = (Promotion.PROMOTION_TYPE)_reader.GetInt32(3);
                            _promo.cash_in_reward = _reader.IsDBNull(4) ? 0 : _reader.GetDecimal(4);

                            BonusSpinPromos.Add(_promo);
                        }
                    }
                }

                return true;
            }
            catch (SqlException ex)
            {
                Log.Warning(" *** Sql Exception: Number: " + ex.Number.ToString() + ". " + ex.Message.ToString() + " *** Details: \r\n" + ex.StackTrace + "\r\n");
                BonusSpinPromos = new List<AccountPromotion>();
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                BonusSpinPromos = new List<AccountPromotion>();
            }

            return false;
        }
        /// <summary>
        /// Expects ActiveAccounts to hold the account id in column 0 and the level in column 1,
        /// both convertible to Int32 from their text form. Each output row holds account,
        /// promotion, reward and level. An account can appear once for each promotion it qualifies
        /// for.
        /// </summary>
        private static void InsertAutomaticDailyAccounts(List<AccountPromotion> AvailableBonusSpinPromotions, DataTable ActiveAccounts, SqlTransaction SqlTrx, out DataTable _users_valids)
        {
            Int32 _account_id = 0;
            Int32 _level_id;
            Decimal _reward;
            _reward = 0;
            Decimal _net_cash_redeemed;
            _net_cash_redeemed = 0;
            _level_id = 0;
            // The minimum is read once and applies to every promotion and account in this run.
            Int32 _min_net_cash = Promotion.MinNetCashAmount();
            // Passed by ref to every IsAvailablePromotionForAccount call, so one table is shared
            // across all of them.
            DataTable _dt_result = new DataTable();
            _users_valids = new DataTable();
            _users_valids.Columns.Add("ACCOUNT_ID");
            _users_valids.Columns.Add("PROMOTION_ID");
            _users_valids.Columns.Add("REWARD_VALUE");
            _users_valids.Columns.Add("ACCOUNT_LEVEL");
            DataTable _dt_accounts_1_cents = new DataTable();
            _dt_accounts_1_cents.Columns.Add("ACCOUNT_ID");



            // Only promotions with an assigned game and a positive percentage are processed, and
            // BONUS_SPIN_PLAY is excluded. That leaves only the reward and cashback types.
            foreach (AccountPromotion _promo in AvailableBonusSpinPromotions)
            {
                // Check the game is assigned
                if (_promo.PromoGameId > 0
                    && _promo.cash_in_reward > 0
                    && _promo.type != Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY)
                {
                    foreach (DataRow _row in ActiveAccounts.Rows)
                    {
                        _account_id = Convert.ToInt32(_row[0].ToString());
                        _level_id = Convert.ToInt32(_row[1].ToString());

                        // The net cash is then scaled by cash_in_reward / 100 and rounded to a
                        // whole amount with Decimal.Round's default to-even rule. For example, 250
                        // at 10 gives 25, and 125 at 10 gives 12.5, which rounds to 12.
                        _reward = GetNetCashByAccount(_account_id, _promo.type, true);

                        // Reward
                        _reward = Decimal.Round(_reward * (_promo.cash_in_reward / 100));


                        // Already-redeemed cash is subtracted only from a positive reward. For
                        // example, 25 with 10 redeemed leaves 15, which can drop to zero or below.
                        if (_reward > 0)
                        {
                            _net_cash_redeemed = GetNetCashRedeemedByAccountAndPromotion(_account_id, _promo.Id);
                            _reward = _reward - _net_cash_redeemed;
                        }

                        // Runs for every account before the threshold test, so duplicate cleanup
                        // happens whether or not the account qualifies.
                        CheckAndResolveDuplicatedRows(SqlTrx, _account_id, _promo);

                        // The reward must be strictly above the minimum. With a minimum of 20, a
                        // reward of 20 fails and 21 passes.
                        if ((_reward > 0) && (_reward > _min_net_cash))
                        {
                          
                            // A reward that passes the threshold is kept only when
                            // IsAvailablePromotionForAccount also returns true.
                            if (IsAvailablePromotionForAccount(_account_id, _promo.Id, ref _dt_result))
                            {
                                _users_valids.Rows.Add(_account_id, _promo.Id, _reward, _level_id);
                            }
                        }
                        else
                        {
                            // Accounts whose reward fails the threshold are recorded here, once
                            // for each promotion.
                            _dt_accounts_1_cents.Rows.Add(_account_id);
                        }

                    }
                }
            }

        }
        /// <summary>
        /// Handles NOT_GRANTED_EXPIRED and then GRANTED_EXPIRED in the same way. When today's count
        /// is above one, count - 1 rows move to the matching RECALCULATE status. For example, 3
        /// duplicates means 2 are updated and 1 is kept. A failed update is only logged and the
        /// caller goes on.
        /// </summary>
        private static void CheckAndResolveDuplicatedRows(SqlTransaction SqlTrx, int _account_id, AccountPromotion _promo)
        {
            Int32 _expiredCount = 0;

            // If the count query fails, the count stays 0 and no update is attempted.
            GetDuplicatedExpiredAccounts(SqlTrx, _account_id, _promo.Id, ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED, out _expiredCount);
            if (_expiredCount > 1)
            {
                if (!UpdateDuplicatedExpiredAccounts(SqlTrx, _account_id, _promo.Id, ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED_RECALCULATE, ACCOUNT_PROMO_STATUS.NOT_GRANTED_EXPIRED, _expiredCount - 1))
                {
                    Log.Message("Not Granted  - UpdateFails");
                }
            }

            GetDuplicatedExpiredAccounts(SqlTrx, _account_id, _promo.Id, ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED, out _expiredCount);
            if (_expiredCount > 1)
            {
                if (!UpdateDuplicatedExpiredAccounts(SqlTrx, _account_id, _promo.Id, ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED_RECALCULATE, ACCOUNT_PROMO_STATUS.GRANTED_EXPIRED, _expiredCount - 1))
                {
                    Log.Message("Granted  - UpdateFails");
                }
            }
        }
        /// <summary>
        /// Counts only rows whose ACP_CREATED equals Misc.TodayOpening() exactly, with the given
        /// status. The out count is 0 when the query throws.
        /// </summary>
        private static void GetDuplicatedExpiredAccounts(SqlTransaction SqlTrx, Int64 AccountId, Int64 PromotionId, ACCOUNT_PROMO_STATUS Status, out Int32 duplicatedExpiredCount)
        {
            duplicatedExpiredCount = 0;

            StringBuilder _sql_txt;
            _sql_txt = new StringBuilder();

            _sql_txt.AppendLine("SELECT   COUNT(1)                       ");
            _sql_txt.AppendLine("  FROM   ACCOUNT_PROMOTIONS             ");
            _sql_txt.AppendLine(" WHERE   ACP_ACCOUNT_ID = @pAccountId   ");
            _sql_txt.AppendLine("   AND   ACP_PROMO_ID = @pPromoId       ");
            _sql_txt.AppendLine("   AND   ACP_CREATED  = @pOpeningDate   ");
            _sql_txt.AppendLine("   AND   ACP_STATUS = @pStatus          ");

            try
            {
                using (SqlCommand _command = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _command.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
                    _command.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = WELVOLIA.Common.Misc.TodayOpening();
                    // The status enum is sent as BigInt, to be compared with ACP_STATUS.
                    _command.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = Status;

                    // COUNT returns an int, so the cast to Int32 matches the scalar's type.
                    duplicatedExpiredCount = (Int32)_command.ExecuteScalar();
                }
            }
            catch (SqlException _sql_ex)
            {
                Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
        }
        /// <summary>
        /// Returns true only when exactly TotalUpdates rows change status. The TOP subquery orders
        /// by ACP_UNIQUE_ID descending, so the newest ids are changed and the lowest id stays in
        /// the old status.
        /// </summary>
        private static Boolean UpdateDuplicatedExpiredAccounts(SqlTransaction SqlTrx, Int64 AccountId, Int64 PromotionId, ACCOUNT_PROMO_STATUS NewStatus, ACCOUNT_PROMO_STATUS Status, Int64 TotalUpdates)
        {
            StringBuilder _sql_txt;
            _sql_txt = new StringBuilder();

            _sql_txt.AppendLine("UPDATE   ACCOUNT_PROMOTIONS                                         ");
            _sql_txt.AppendLine("       SET   ACP_STATUS = @pNewStatus                               ");
            _sql_txt.AppendLine("     WHERE  ACP_UNIQUE_ID IN  (                                     ");
            // TOP takes the count written into the SQL text as a number, since the value is an
            // Int64 formatted as digits.
            _sql_txt.Append("                  SELECT TOP ");
            _sql_txt.Append(TotalUpdates);
            _sql_txt.Append(" ACP_UNIQUE_ID                      ");
            _sql_txt.AppendLine("                         FROM    ACCOUNT_PROMOTIONS                 ");
            _sql_txt.AppendLine("                        WHERE    ACP_ACCOUNT_ID = @pAccountId       ");
            _sql_txt.AppendLine("                          AND    ACP_PROMO_ID = @pPromoId           ");
            _sql_txt.AppendLine("                          AND    ACP_CREATED  = @pOpeningDate       ");
            _sql_txt.AppendLine("                          AND    ACP_STATUS  = @pStatus             ");
            _sql_txt.AppendLine("                     ORDER BY    ACP_UNIQUE_ID DESC)                ");

            try
            {
                using (SqlCommand _command = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _command.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
                    _command.Parameters.Add("@pOpeningDate", SqlDbType.DateTime).Value = WELVOLIA.Common.Misc.TodayOpening();
                    _command.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = Status;
                    _command.Parameters.Add("@pNewStatus", SqlDbType.BigInt).Value = NewStatus;

                    // A count other than TotalUpdates returns false. Any rows this statement did
                    // change stay changed within the caller's transaction.
                    if (_command.ExecuteNonQuery() != TotalUpdates)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (SqlException _sql_ex)
            {
                Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Explicit numeric values start at 1, so 0 matches no member.
        /// </summary>
        private enum ActionToPerform
        {
            Expire = 1,
            Cancel = 2,
            CancelByPlayer = 3,
            CancelByCashier = 4,
            UndoOperation = 5,
        }

        /// <summary>
        /// Handler signature that takes a promotion row, movement tables, a details text and the
        /// transaction. It returns success and hands back a PromoBalance through the out parameter.
        /// </summary>
        public delegate Boolean PromotionAction(DataRow Promotion, AccountMovementsTable AccountMovementsTable, CashierMovementsTable CashierMovementsTable,
                                                String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx);

        public enum PrizeType
        {
            None = 0,
            InKind1_TaxesFromAccount = 1,
            InKind2_TaxesFromSite = 2
        }
    }
}
