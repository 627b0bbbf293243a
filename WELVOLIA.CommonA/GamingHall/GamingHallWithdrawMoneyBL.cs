/*
 * Supports withdrawing money from gaming hall terminals. It gathers terminals into a working list
 * without duplicates and reads each terminal's expected amount from its open money collections. It
 * then checks the selection (busy terminals, amounts missing, amounts above expected) before
 * handing it to TerminalCashierCollection, and maps the outcome to a display string. It can also
 * list a cashier session's past withdrawal movements. Methods that open their own DB_TRX delegate
 * to an overload taking a SqlTransaction, and TotalExpected must be loaded before
 * CheckBeforeWithdrawMoney runs, because its amount check reads that field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;

namespace WELVOLIA.CommonA.GamingHall
{
    /// <summary>
    /// Holds no fields, so static and instance methods alike act only on their arguments and the
    /// database. In most methods the Boolean return only says whether the work finished without an
    /// exception (which is logged). The business outcome travels in out values such as
    /// ProcessResult.
    /// </summary>
    public class GamingHallWithdrawMoneyBL
    {
        #region " Public Methods"

        /// <summary>
        /// Add Terminal to List Process
        /// </summary>
        public static Boolean AddTerminalToList(GamingHallTerminalWithdrawMoney TerminalWithdrawMoney, Int64 CashierSessionId, ref List<GamingHallTerminalWithdrawMoney> TerminalsList, out List<GamingHallTerminalWithdrawMoney> Items)
        {
            // Items is assigned before any early return, so callers always get a list, holding at
            // most the one terminal added by this call.
            Items = new List<GamingHallTerminalWithdrawMoney>();
            try
            {
                // A null terminal or a non-positive id is ignored and still reported as success,
                // so the caller cannot tell it apart from a real add.
                if (TerminalWithdrawMoney == null)
                {
                    return true;
                }

                if (TerminalWithdrawMoney.TerminalId <= 0)
                {
                    return true;
                }

                // Duplicates are detected by TerminalId only, so the first object added wins.
                // Example: with terminal 5 already in the list, adding another terminal 5 with
                // different amounts leaves the list unchanged, Items empty, and returns true.
                if (TerminalsList.Find(x => x.TerminalId == TerminalWithdrawMoney.TerminalId) == null)
                {
                    TerminalsList.Add(TerminalWithdrawMoney);
                    Items.Add(TerminalWithdrawMoney);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // AddTerminalToList

        /// <summary>
        /// Get Withdrawals
        /// </summary>
        public Boolean GetWithdrawals(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, out DataTable LastWithdrawls)
        {
            // Replaced by the table the transaction overload returns; it only guarantees a
            // non-null value if the call below throws.
            LastWithdrawls = new DataTable();
            try
            {
                // The transaction is opened just to give the query a connection and is disposed
                // when the block ends.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    if (!GetWithdrawals(CashierMovement, CashierSessionId, _db_trx.SqlTransaction, out LastWithdrawls))
                    {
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
        } // GetWithdrawals

        /// <summary>
        /// Get Withdrawals
        /// </summary>
        public Boolean GetWithdrawals(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, SqlTransaction Trx, out DataTable LastRefill)
        {
            // Assigned up front so the out parameter is a non-null empty table even when the query
            // throws and false is returned.
            LastRefill = new DataTable();
            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();

                // TERMINAL_ID and PROVIDER are returned as empty strings, so the table has these
                // columns without filling them.
                _sb.AppendLine("      SELECT  '' AS TERMINAL_ID                             ");
                _sb.AppendLine("            , CM_DATE                                       ");
                _sb.AppendLine("            , GU_USERNAME                                   ");
                _sb.AppendLine("            , '' AS PROVIDER                                ");
                _sb.AppendLine("            , TE_NAME                                       ");
                _sb.AppendLine("            , CM_SUB_AMOUNT                                 ");
                _sb.AppendLine("       FROM   CASHIER_MOVEMENTS                             ");
                // The inner joins drop any movement lacking a user, a money collection (through
                // CM_RELATED_ID), an account operation or a terminal. The session filter runs
                // through ACCOUNT_OPERATIONS rather than the movement row itself.
                _sb.AppendLine(" INNER JOIN   GUI_USERS                                     ");
                _sb.AppendLine("         ON   GU_USER_ID = CM_USER_ID                       ");
                _sb.AppendLine(" INNER JOIN   MONEY_COLLECTIONS                             ");
                _sb.AppendLine("         ON   MC_COLLECTION_ID = CM_RELATED_ID              ");
                _sb.AppendLine(" INNER JOIN   ACCOUNT_OPERATIONS                            ");
                _sb.AppendLine("         ON   AO_OPERATION_ID = CM_OPERATION_ID             ");
                _sb.AppendLine(" INNER JOIN   TERMINALS                                     ");
                _sb.AppendLine("         ON   TE_TERMINAL_ID = MC_TERMINAL_ID               ");
                _sb.AppendLine("      WHERE   AO_CASHIER_SESSION_ID = @pCashierSessionId    ");
                _sb.AppendLine("        AND   CM_TYPE = @pType                              ");
                // Newest movements come first, so row 0 is the latest withdrawal of that type in
                // the session.
                _sb.AppendLine("   ORDER BY   CM_DATE DESC                                  ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // The CASHIER_MOVEMENT value selects which movement type counts as a
                    // withdrawal; it is sent as a BigInt to match CM_TYPE.
                    _cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = CashierMovement;
                    _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;

                    using (SqlDataAdapter _da_cashier_money = new SqlDataAdapter(_cmd))
                    {
                        // Fill appends rows to the table passed in; the method returns true even
                        // when no rows match.
                        _da_cashier_money.Fill(LastRefill);

                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // GetWithdrawals

        /// <summary>
        /// Translater withdraw money result
        /// </summary>
        public Boolean TranslateWithdrawMoneyResult(ProcessResult Result, out string Message)
        {

            Message = String.Empty;
            try
            {
                // Each known ProcessResult maps to one resource string; true is returned for error
                // results too, because the Boolean only reports whether the lookup threw.
                switch (Result)
                {
                    case ProcessResult.OK:
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_OK");
                        break;

                    case ProcessResult.AMOUNT_NOT_POPULATE:
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_RESULT_AMOUNT_NOT_POPULATE");
                        break;

                    case ProcessResult.AMOUNT_EXCEED_BANK:
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_MSG_AMOUNT_EXCEED_BANK");
                        break;

                    case ProcessResult.GAMINGHALL_WITHDRAWMONEY_CONTINUE:
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_CONTINUE");
                        break;

                    case ProcessResult.EGM_ACTION_IN_PROGRESS:
                        // The newline is passed as an argument to the resource string, presumably
                        // to break the message into lines around the terminal list shown to the
                        // user.
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_TERMINALS_IN_PROGRESS", Environment.NewLine);
                        break;

                    // Any other value, including ERROR and the results CheckEGMsInProgress may
                    // produce, falls back to the generic error text.
                    default:
                        Message = Resource.String("STR_UC_GAMINGHALL_WITHDRAWMONEY_ERROR");
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // TranslateWithdrawMoneyResult

        /// <summary>
        /// Check Before With draw money
        /// </summary>
        /// <param name="TerminalsInProgress">Terminals with action in progress</param>
        public Boolean CheckBeforeWithdrawMoney(List<GamingHallTerminalWithdrawMoney> TerminalsToProcess, CashierSessionInfo CashierSessionInfo, out ProcessResult Result, out List<string> TerminalsInProgress)
        {
            List<Int32> _terminalIdList;

            _terminalIdList = new List<Int32>();
            // Stays null unless CheckEGMsInProgress fills it or the amount check below reuses it
            // for terminal names.
            TerminalsInProgress = null;
            Result = ProcessResult.ERROR;

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // A null or empty selection ends with ERROR but returns true, meaning the
                    // check ran and rejected the input.
                    if (TerminalsToProcess == null || TerminalsToProcess.Count == 0)
                    {
                        Result = ProcessResult.ERROR;

                        return true;
                    }

                    foreach (GamingHallTerminalWithdrawMoney _terminal in TerminalsToProcess)
                    {
                        // All ids are collected before the busy check, so every selected terminal
                        // is checked in one call.
                        _terminalIdList.Add(_terminal.TerminalId);

                        //check amount to withdraw
                        if (_terminal.DenominationsCollect != null)
                        {
                            // A terminal may withdraw only if its expected amount covers the
                            // counted currency. Example: TotalExpected 500 and TotalCurrency 520
                            // give false; 500 and 480 give true. When DenominationsCollect is null
                            // the flag keeps whatever value it had.
                            _terminal.CanWithdrawMoney = ((Decimal)_terminal.TotalExpected >= _terminal.DenominationsCollect.TotalCurrency);
                        }
                    }

                    // Terminals with an action in progress are checked first; the helper sets
                    // Result and the list of busy terminal names.
                    if (!GamingHallBL.CheckEGMsInProgress(_terminalIdList, out Result, out TerminalsInProgress))
                    {
                        return false;
                    }

                    // Any non-OK result from the busy check, such as EGM_ACTION_IN_PROGRESS, is
                    // returned as is, so amount checks run only on idle terminals.
                    if (Result != ProcessResult.OK)
                    {
                        return true;
                    }

                    // If any terminal has no collection, an empty one or a zero total, the whole
                    // batch fails with AMOUNT_NOT_POPULATE. This also means each terminal that
                    // reaches the next check had its CanWithdrawMoney set above.
                    if (TerminalsToProcess.FindAll(t => t.DenominationsCollect == null || t.DenominationsCollect.IsEmpty || t.DenominationsCollect.Total == Decimal.Zero).Count > 0)
                    {
                        Result = ProcessResult.AMOUNT_NOT_POPULATE;

                        return true;
                    }

                    // TerminalsInProgress is reused here to carry the names of terminals whose
                    // counted amount exceeds the expected one, for the AMOUNT_EXCEED_BANK message.
                    if (TerminalsToProcess.FindAll(t => t.CanWithdrawMoney == false).Count > 0)
                    {
                        List<String> TerminalsInProgressAux = new List<String>();

                        TerminalsToProcess.FindAll(t => t.CanWithdrawMoney == false).ForEach(delegate (GamingHallTerminalWithdrawMoney t)
                        {
                            TerminalsInProgressAux.Add(t.TerminalName);
                        });

                        TerminalsInProgress = TerminalsInProgressAux;

                        Result = ProcessResult.AMOUNT_EXCEED_BANK;

                        return true;
                    }

                    // Reached only when every check passed; Result still holds the OK set by the
                    // busy check.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // CheckBeforeWithdrawMoney

        /// <summary>
        /// Performs the actual withdrawal after CheckBeforeWithdrawMoney has accepted the list; the
        /// voucher and the Boolean both come from TerminalsWithdrawMoneyProcess.
        /// </summary>
        public Boolean MovementsToWithdrawMoneyTerminal(List<GamingHallTerminalWithdrawMoney> TerminalsToProcess, CashierSessionInfo CashierSessionInfo, out ProcessResult Result, out VoucherTerminalsWithdrawMoney Voucher)
        {
            Result = ProcessResult.ERROR;
            Voucher = null;

            try
            {
                // The collection is built from the session so the movements are recorded against
                // that cashier session.
                TerminalCashierCollection _terminals = new TerminalCashierCollection(CashierSessionInfo);

                return _terminals.TerminalsWithdrawMoneyProcess(TerminalsToProcess, CashierSessionInfo, out Voucher);
            }
            catch (Exception ex) 
            { 
                Log.Exception(ex);
            }

            return false;

        } // MovementsToWithdrawMoneyTerminal

        public static Boolean GetRealExpectedAmountForTerminal(GamingHallTerminalWithdrawMoney TerminalCollectWithdrawMoney)
        {
            // Opens its own transaction and delegates; there is no try here, so an exception
            // thrown while opening DB_TRX reaches the caller instead of being logged.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return GetRealExpectedAmountForTerminal(TerminalCollectWithdrawMoney, _db_trx.SqlTransaction);
            }

        } // GetRealExpectedAmountForTerminal

        /// <summary>
        /// Get total expected by terminals
        /// </summary>
        public static Boolean GetRealExpectedAmountForTerminal(GamingHallTerminalWithdrawMoney TerminalCollectWithdrawMoney, SqlTransaction SqlTrx)
        {
            try
            {
                // The same SQL is shared with GetExpectedAmountForTerminal, so both produce the
                // same TotalExpected for a terminal.
                using (SqlCommand _cmd = new SqlCommand(GetSqlRealExpectedAmountForTerminal(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalCollectWithdrawMoney.TerminalId;
                    // Only OPEN collections count; adjustments are split into added types (refill,
                    // deposit) and the subtracted type (withdrawal).
                    _cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
                    _cmd.Parameters.Add("@pTypeRefill", SqlDbType.Int).Value = (MoneyCollectionAddSubAmountType)MoneyCollectionAddSubAmountType.REFILL;
                    _cmd.Parameters.Add("@pTypeDiposit", SqlDbType.Int).Value = (MoneyCollectionAddSubAmountType)MoneyCollectionAddSubAmountType.DEPOSIT;
                    _cmd.Parameters.Add("@pTypeWidthdrawal", SqlDbType.Int).Value = (MoneyCollectionAddSubAmountType)MoneyCollectionAddSubAmountType.WITHDRAWAL;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // SUM without GROUP BY always yields one row. When no collection matches,
                        // its value is NULL, GetDecimal throws, and the catch logs it and returns
                        // false with TotalExpected unchanged.
                        if (_reader.Read())
                        {
                            TerminalCollectWithdrawMoney.TotalExpected = _reader.GetDecimal(0);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // GetRealExpectedAmountForTerminal

        /// <summary>
        /// Runs the same query as the transaction overload with its own DB_TRX inside the try.
        /// Unlike the one-argument GetRealExpectedAmountForTerminal, a failure opening the
        /// transaction is logged and returns false.
        /// </summary>
        public static Boolean GetExpectedAmountForTerminal(GamingHallTerminalWithdrawMoney TerminalCollectWithdrawMoney)
        {
            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(GetSqlRealExpectedAmountForTerminal(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalCollectWithdrawMoney.TerminalId;
                        _cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPEN;
                        _cmd.Parameters.Add("@pTypeRefill", SqlDbType.Int).Value = MoneyCollectionAddSubAmountType.REFILL;
                        _cmd.Parameters.Add("@pTypeDiposit", SqlDbType.Int).Value = MoneyCollectionAddSubAmountType.DEPOSIT;
                        _cmd.Parameters.Add("@pTypeWidthdrawal", SqlDbType.Int).Value = MoneyCollectionAddSubAmountType.WITHDRAWAL;

                        using (SqlDataReader _reader = _cmd.ExecuteReader())
                        {
                            if (_reader.Read())
                            {
                                // Overwrites any earlier TotalExpected, which
                                // CheckBeforeWithdrawMoney later compares with the counted
                                // currency.
                                TerminalCollectWithdrawMoney.TotalExpected = _reader.GetDecimal(0);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        } // GetExpectedAmountForTerminal

        /// <summary>
        /// Get sql to get terminal real expected
        /// </summary>
        private static String GetSqlRealExpectedAmountForTerminal()
        {
            StringBuilder _sb;

            _sb = new StringBuilder();
            // Expected amount = open collections' expected bills and coins, plus refill and
            // deposit adjustments, minus withdrawal adjustments. Example: bills 300 + coins 20, a
            // refill of 100 and a withdrawal of 50 give 370. Several open collections for one
            // terminal are all summed.
            _sb.AppendLine(" SELECT   SUM(AMOUNT)                                                                                   ");
            _sb.AppendLine("   FROM (                                                                                               ");
            _sb.AppendLine("             SELECT   (MC_EXPECTED_BILL_AMOUNT + MC_EXPECTED_COIN_AMOUNT) AS AMOUNT                     ");
            _sb.AppendLine("               FROM   MONEY_COLLECTIONS                                                                 ");
            _sb.AppendLine("              WHERE   1 = 1                                                                             ");
            _sb.AppendLine("                AND   MC_TERMINAL_ID = @pTerminalId                                                     ");
            _sb.AppendLine("                AND   MC_STATUS = @pCollectionStatus                                                    ");
            _sb.AppendLine("              UNION   ALL                                                                               ");
            _sb.AppendLine("             SELECT   MCASA_AMOUNT AS AMOUNT                                                            ");
            _sb.AppendLine("               FROM   MONEY_COLLECTIONS                                                                 ");
            // The filter on MCASA_TYPE in WHERE removes rows where the left join found no
            // adjustment, so collections without adjustments add nothing in these two branches.
            _sb.AppendLine("          LEFT JOIN   MONEY_COLLECTIONS_ADD_SUB_AMOUNT ON MC_COLLECTION_ID = MCASA_MONEY_COLLECTION_ID  ");
            _sb.AppendLine("              WHERE   1 = 1                                                                             ");
            _sb.AppendLine("                AND   MC_TERMINAL_ID = @pTerminalId                                                     ");
            _sb.AppendLine("                AND   MC_STATUS = @pCollectionStatus                                                    ");
            _sb.AppendLine("                AND   MCASA_TYPE IN (@pTypeRefill, @pTypeDiposit)                                       ");
            _sb.AppendLine("              UNION   ALL                                                                               ");
            // Withdrawals are negated so a single SUM nets them against the expected and added
            // amounts.
            _sb.AppendLine("             SELECT   MCASA_AMOUNT * -1 AS AMOUNT                                                       ");
            _sb.AppendLine("               FROM   MONEY_COLLECTIONS                                                                 ");
            _sb.AppendLine("          LEFT JOIN   MONEY_COLLECTIONS_ADD_SUB_AMOUNT ON MC_COLLECTION_ID = MCASA_MONEY_COLLECTION_ID  ");
            _sb.AppendLine("              WHERE   1 = 1                                                                             ");
            _sb.AppendLine("                AND   MC_TERMINAL_ID = @pTerminalId                                                     ");
            _sb.AppendLine("                AND   MC_STATUS = @pCollectionStatus                                                    ");
            _sb.AppendLine("                AND   MCASA_TYPE = @pTypeWidthdrawal                                                    ");
            _sb.AppendLine("        ) AS SUM_AMOUNT                                                                                 ");

            return _sb.ToString();
        } // GetSqlRealExpectedAmountForTerminal

        #endregion

    }
}
