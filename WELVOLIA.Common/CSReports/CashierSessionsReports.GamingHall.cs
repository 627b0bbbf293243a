/*
 * Computes figures for a gaming-hall cashier session report. GetTotalForGamingHallActions nets
 * four counters from a session statistics record into one decimal. MovementsWithoutActions sorts
 * cashier movement types into those that count as having no action and those that do.
 * GetGamingHallMovementsValues runs one SQL batch against CASHIER_MOVEMENTS and returns one row
 * per session with a total column for each of seven movement types. The three methods share no
 * state, and none needs to be called before another.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Database;

namespace WELVOLIA.Common.CSReports
{
    public static partial class CashierSessionsReports
    {
        /// <summary>
        /// Get the total of all actions in GH.
        /// </summary>
        private static decimal GetTotalForGamingHallActions(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData)
        {
            // Collected and withdrawn amounts add, while refill and amount-to-collect amounts
            // subtract. For example, collect 100, withdraw 50, refill 30 and amount-to-collect 20
            // give 100 + 50 - 30 - 20 = 100. Each field is cast to decimal before the sum, so the
            // arithmetic is done in decimal whatever the fields' own type.
            return (0M
                   + (decimal)CashierSessionData.collect_amount_to_cashier
                   + (decimal)CashierSessionData.add_withdrawmoney_amount_to_cashier
                   - (decimal)CashierSessionData.refill_amount_to_cashier
                   - (decimal)CashierSessionData.add_amount_to_collect_from_cashier);
        }

        /// <summary>
        /// Check if there are movements without actions
        /// </summary>
        /// <returns>true if it's one of the next movements, false otherwise</returns>
        private static bool MovementsWithoutActions(CASHIER_MOVEMENT cm_type)
        {
            Boolean _is_movement;

            // Starts as false, so any type not matched below returns false.
            _is_movement = false;
            switch (cm_type)
            {
                // Each explicit value in this list returns true with no further check. Adding or
                // removing a value here changes the result only for that single type.
                case (CASHIER_MOVEMENT)1:
                case (CASHIER_MOVEMENT)12:
                case (CASHIER_MOVEMENT)22:
                case (CASHIER_MOVEMENT)24:
                case (CASHIER_MOVEMENT)25:
                case (CASHIER_MOVEMENT)29:
                case (CASHIER_MOVEMENT)42:
                case (CASHIER_MOVEMENT)43:
                case (CASHIER_MOVEMENT)44:
                case (CASHIER_MOVEMENT)45:
                case (CASHIER_MOVEMENT)46:
                case (CASHIER_MOVEMENT)47:
                case (CASHIER_MOVEMENT)53:
                case (CASHIER_MOVEMENT)56:
                case (CASHIER_MOVEMENT)59:
                case (CASHIER_MOVEMENT)67:
                case (CASHIER_MOVEMENT)68:
                case (CASHIER_MOVEMENT)72:
                case (CASHIER_MOVEMENT)73:
                case (CASHIER_MOVEMENT)75:
                case (CASHIER_MOVEMENT)76:
                case (CASHIER_MOVEMENT)77:
                case (CASHIER_MOVEMENT)90:
                case (CASHIER_MOVEMENT)97:
                case (CASHIER_MOVEMENT)98:
                case (CASHIER_MOVEMENT)107:
                case (CASHIER_MOVEMENT)114:
                case (CASHIER_MOVEMENT)119:
                case (CASHIER_MOVEMENT)140:
                case (CASHIER_MOVEMENT)141:
                case (CASHIER_MOVEMENT)144:
                case (CASHIER_MOVEMENT)156:
                case (CASHIER_MOVEMENT)157:
                case (CASHIER_MOVEMENT)158:
                case (CASHIER_MOVEMENT)159:
                case (CASHIER_MOVEMENT)191:
                case (CASHIER_MOVEMENT)201:
                case (CASHIER_MOVEMENT)202:
                case (CASHIER_MOVEMENT)203:
                case (CASHIER_MOVEMENT)204:
                case (CASHIER_MOVEMENT)206:
                case (CASHIER_MOVEMENT)207:
                case (CASHIER_MOVEMENT)208:
                case (CASHIER_MOVEMENT)209:
                case (CASHIER_MOVEMENT)210:
                case (CASHIER_MOVEMENT)299:
                case (CASHIER_MOVEMENT)300:
                case (CASHIER_MOVEMENT)301:
                case (CASHIER_MOVEMENT)305:
                case (CASHIER_MOVEMENT)306:
                case (CASHIER_MOVEMENT)307:
                case (CASHIER_MOVEMENT)308:
                case (CASHIER_MOVEMENT)510:
                case (CASHIER_MOVEMENT)511:
                case (CASHIER_MOVEMENT)512:
                case (CASHIER_MOVEMENT)513:
                case (CASHIER_MOVEMENT)514:
                case (CASHIER_MOVEMENT)531:
                case (CASHIER_MOVEMENT)557:
                case (CASHIER_MOVEMENT)559:
                case (CASHIER_MOVEMENT)573:
                case (CASHIER_MOVEMENT)574:
                case (CASHIER_MOVEMENT)599:
                case (CASHIER_MOVEMENT)600:
                case (CASHIER_MOVEMENT)625:
                case (CASHIER_MOVEMENT)703:
                case (CASHIER_MOVEMENT)721:
                case (CASHIER_MOVEMENT)748:
                case (CASHIER_MOVEMENT)756:
                case (CASHIER_MOVEMENT)760:
                case (CASHIER_MOVEMENT)761:
                case (CASHIER_MOVEMENT)770:
                case (CASHIER_MOVEMENT)771:
                case (CASHIER_MOVEMENT)789:
                case (CASHIER_MOVEMENT)802:
                case (CASHIER_MOVEMENT)804:
                    _is_movement = true;
                    break;

                // The answer for this type depends on configuration read at call time, not only on
                // the type. It is true only when the cash desk draw is not set up as a cash prize,
                // so the same type can give different results as the setting changes.
                case CASHIER_MOVEMENT.TECHNICAL_PRIZE:

                    _is_movement = !CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw();

                    break;

                // These two named types have no branch of their own and fall into the default
                // handling. Their result is decided only by the two range checks, like any
                // unlisted type.
                case CASHIER_MOVEMENT.CASH_RESERVATION:
                case CASHIER_MOVEMENT.CASH_RESERVATION_CANCELLATION:
                default:
                    // Both ends of the range are included, so 2000 and 2010 give true and 2011
                    // gives false.
                    if (((int)cm_type >= 2000) && ((int)cm_type <= 2010))
                    {
                        _is_movement = true;
                    }

                    // This second range is also inclusive, from 100000 to 499999. The two ranges
                    // do not overlap, so at most one of the two checks can set the flag.
                    if (((int)cm_type >= 100000) && ((int)cm_type <= 499999))
                    {
                        _is_movement = true;
                    }
                    break;
            }

            return _is_movement;
        }

        /// <summary>
        /// Generate and return the DataTable for total report values in the next four panels: Collectes, Reposiciones, Retiros y Depositos
        /// </summary>
        public static DataTable GetGamingHallMovementsValues(Int32 SessionId, Int32 CashierSessionId)
        {
            StringBuilder _sb_select;
            DataTable _dt_test;

            // The table is created before the try block so that the same instance can be returned
            // on both the success path and the error path.
            _dt_test = new DataTable();

            _sb_select = new StringBuilder();
            // A table variable holds the intermediate per-type totals, and the final SELECT in the
            // same batch reads from it. Both statements therefore have to stay in one command
            // text.
            _sb_select.AppendLine("DECLARE @Table1 AS TABLE(SESSIONID INT, COLLECT_DROPBOX MONEY, REFILL_HOPPER MONEY, WITHDRAWMONEY MONEY, OPERATIONAL_DEPOSITS MONEY, ADD_AMOUNT_TO_COLLECT_FROM_CASHIER MONEY, REFILL_FROM_CASHIER MONEY, WITHDRA_TO_CASHIER MONEY)                                    ");
            _sb_select.AppendLine("INSERT INTO @Table1                                                                                                                   ");
            _sb_select.AppendLine("   SELECT  CM_SESSION_ID AS SESSIONID																							                ");
            // The query groups by CM_SESSION_ID and CM_TYPE, so each group holds a single type.
            // Only the column whose CASE matches that type gets the group's SUM, and ISNULL turns
            // every other column to 0. Collect, withdraw-money and withdraw-to-cashier columns sum
            // CM_ADD_AMOUNT, while the rest sum CM_SUB_AMOUNT.
            _sb_select.AppendLine("	 	     , ISNULL((CASE  WHEN  CM_TYPE = @pCollectDropBox THEN SUM(CM_ADD_AMOUNT) END),0) AS COLLECT_DROPBOX	                        ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pTerminalRefillHopper THEN SUM(CM_SUB_AMOUNT) END),0) AS REFILL_HOPPER	                    ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pWithdrawMoney THEN SUM(CM_ADD_AMOUNT) END),0) AS WITHDRAWMONEY	                            ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pOperationalDeposits THEN SUM(CM_SUB_AMOUNT) END),0) AS OPERATIONAL_DEPOSITS                ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pAddAmountToCollect  THEN SUM(CM_SUB_AMOUNT) END),0) AS ADD_AMOUNT_TO_COLLECT_FROM_CASHIER  ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pRefillFromCashier  THEN SUM(CM_SUB_AMOUNT) END),0) AS REFILL_FROM_CASHIER                  ");
            _sb_select.AppendLine("	 		 , ISNULL((CASE  WHEN  CM_TYPE = @pWithdrawToCashier  THEN SUM(CM_ADD_AMOUNT) END),0) AS WITHDRA_TO_CASHIER                   ");
            _sb_select.AppendLine("	  FROM   CASHIER_MOVEMENTS 																									                            ");
            _sb_select.AppendLine("	 WHERE   1 = 1 																												                                ");
            // The CM_CASHIER_ID column is compared with the value passed as CashierSessionId. Only
            // rows matching both ids are read.
            _sb_select.AppendLine("	   AND   CM_CASHIER_ID = @pCashierSessionId 																                            ");
            _sb_select.AppendLine("	   AND   CM_SESSION_ID = @pSessionId																			                                ");
            _sb_select.AppendLine("GROUP BY   CM_SESSION_ID,CM_TYPE																								                            ");
            _sb_select.AppendLine("ORDER BY   CM_SESSION_ID DESC																								                                ");
            // This step collapses the per-type rows into one row per session. For example, dropbox
            // rows of 100 and 50 and a hopper row of 30 first become two rows, (150, 0, …) and (0,
            // 30, …). They then sum to a single row of (150, 30, …).
            _sb_select.AppendLine("	SELECT   SESSIONID																			");
            _sb_select.AppendLine("	       , SUM(COLLECT_DROPBOX) AS COLLECT_DROPBOX											");
            _sb_select.AppendLine("		   , SUM(REFILL_HOPPER) 	AS REFILL_HOPPER											");
            _sb_select.AppendLine("		   , SUM(WITHDRAWMONEY) 	AS WITHDRAWMONEY											");
            _sb_select.AppendLine("		   , SUM(OPERATIONAL_DEPOSITS) 	AS OPERATIONAL_DEPOSITS										");
            _sb_select.AppendLine("		   , SUM(ADD_AMOUNT_TO_COLLECT_FROM_CASHIER) 	AS ADD_AMOUNT_TO_COLLECT_FROM_CASHIER	");
            _sb_select.AppendLine("		   , SUM(REFILL_FROM_CASHIER) 	AS REFILL_FROM_CASHIER											");
            _sb_select.AppendLine("		   , SUM(WITHDRA_TO_CASHIER) 	AS WITHDRA_TO_CASHIER											");
            _sb_select.AppendLine("	  FROM   @TABLE1																				");
            _sb_select.AppendLine("GROUP BY   SESSIONID																				");
            _sb_select.AppendLine("ORDER BY   SESSIONID DESC																		");

            try 
            {
                // The command runs on the connection and transaction owned by DB_TRX. The using
                // blocks dispose the adapter, the command and the transaction in that order.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _test_sql_command = new SqlCommand(_sb_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {

                        // Movement types are passed as integer parameters, taken from the enum
                        // values, instead of being written into the SQL text. This keeps the SQL
                        // string the same for every call.
                        _test_sql_command.Parameters.Add("@pCollectDropBox", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.COLLECT_DROPBOX;
                        _test_sql_command.Parameters.Add("@pTerminalRefillHopper", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.TERMINAL_REFILL_HOPPER;
                        _test_sql_command.Parameters.Add("@pWithdrawMoney", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.ADD_WITHDRAWMONEY_AMMOUNT_TO_CASHIER;
                        _test_sql_command.Parameters.Add("@pOperationalDeposits", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.REMOVE_DEPOSIT_AMOUNT_FROM_CASHIER;
                        _test_sql_command.Parameters.Add("@pAddAmountToCollect", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.REMOVE_AMOUNT_TO_COLLECT_FROM_CASHIER;
                        _test_sql_command.Parameters.Add("@pRefillFromCashier", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.REMOVE_REFILL_AMOUNT_FROM_CASHIER;
                        _test_sql_command.Parameters.Add("@pWithdrawToCashier", SqlDbType.Int).Value = (Int32)CASHIER_MOVEMENT.ADD_WITHDRAW_TO_CASHIER;
                        _test_sql_command.Parameters.Add("@pSessionId", SqlDbType.Int).Value = SessionId;
                        _test_sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.Int).Value = CashierSessionId;

                        using(SqlDataAdapter _test_sql_da = new SqlDataAdapter(_test_sql_command))
                        {
                            // Fill adds the columns and the rows from the final SELECT of the
                            // batch. If no movements match, the table has columns but no rows.
                            _test_sql_da.Fill(_dt_test);
                        }
                    }
                }
                return _dt_test;
            }
            catch (Exception _ex)
            {
                // Errors are logged with their message only and are not rethrown. Callers get no
                // exception and should check whether the returned table has any rows.
                Log.Error(_ex.Message);
                return _dt_test;
            }
        } // GetGamingHallMovementsValues
    }
}
