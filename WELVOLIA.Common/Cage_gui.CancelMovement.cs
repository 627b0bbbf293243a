/*
 * Cancels cage movements and the money collections tied to them inside a SqlTransaction the caller
 * supplies, and reads and writes the cancel-statement tables. CancelCollectionMovementCall is the
 * entry point for outside callers. It sets the instance fields as for cancelling a terminal
 * stacker collection, loads the movement and rebuilds the currency table. It then either runs
 * CancelMovement or only clears the partial-collection flag, and finally writes an audit record.
 * CancelMovement undoes cage meters and stock first, then branches on OperationType:
 * collection-type movements go through collection cancellation, money collection cancellation and
 * gaming table session resets, and any other type is voided by UpdateToVoidMovement. Most methods
 * catch and log exceptions and report failure as a Boolean; no method here commits, and the static
 * methods use no instance state.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using WELVOLIA.Common.CountR;
    using WELVOLIA.Common.TITO;
    using Bralavia.CommonExtended;
    using Bralavia.Constants.Legacy;
    using Bralavia.Database;
    using Bralavia.Enums;
    using Bralavia.Logger;
    using CageOperationType = Bralavia.Constants.Legacy.Cages.CageOperationType;
    using CountRBusinessLogic = WELVOLIA.Common.CountR.CountRBusinessLogic;
    using CageStatus = Bralavia.Constants.Legacy.Cages.CageStatus;
    using CageSourceTargetType = Bralavia.Constants.Legacy.CageMeters.CageSourceTargetType;
    using CageSystemSourceTarget = Bralavia.Constants.Legacy.CageMeters.CageSystemSourceTarget;
    using PartialCollectionType = Bralavia.Constants.Legacy.FileCollection.PartialCollectionType;
    using TYPE_MONEY_COLLECTION_DETAILS = global::NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS;

    public partial class Cage_gui
    {
        private Boolean m_show_without_cage_id = true;
        GU_USER_TYPE GuiUserType = GU_USER_TYPE.UNKNOWN;

        /// <summary>
        /// Names for 18 positions numbered 0 through 17 with no gaps. Because each value is written
        /// out, the numbers stay fixed even if members are reordered.
        /// </summary>
        enum DT_COLUMN_CURRENCY
        {
            ISO_CODE = 0,
            DENOMINATION = 1,
            CURRENCY_TYPE = 2,
            CHIP_COLOR = 3,
            CHIP_SET_NAME = 4,
            CHIP_NAME = 5,
            CHIP_DRAWING = 6,
            CHIP_ID = 7,
            CHIP_SET_ID = 8,
            DENOMINATION_WITH_SIMBOL = 9,
            QUANTITY = 10,
            TOTAL = 11,
            TOTAL_WITH_SIMBOL = 12,
            CASHIER_QUANTITY = 13,
            CASHIER_TOTAL = 14,
            QUANTITY_DIFFERENCE = 15,
            TOTAL_DIFFERENCE = 16,
            EXPECTED_COLUMN = 17,
        }

        /// <summary>
        /// Names for 18 positions, 0 through 17, covering movement, session and last-modification
        /// values; the values are written out, as in the currency list.
        /// </summary>
        enum DT_COLUMN_MOVEMENT 
        {
            MOVEMENT_ID = 0,
            TERM_CAGE_ID = 1,
            TERM_CASHIER_ID = 2,
            USER_CAGE_ID = 3,
            USER_CASHIER_ID = 4,
            OPERATION_TYPE = 5,
            MOV_DATETIME = 6,
            STATUS = 7,
            CASHIER_SESSION_ID = 8,
            USER_CUSTOM_ID = 9,
            CAGE_SESSION_ID = 10,
            TARGET_TYPE = 11,
            GAMING_TABLE_ID = 12,
            GAMING_TABLE_VISITS = 13,
            MONEY_COLLECTION_ID = 14,
            USER_CAGE_ID_LAST_MODIFICATION = 15,
            MOV_DATETIME_LAST_MODIFICATION = 16,
            CAGE_SESSION_STATUS = 17,
        }

        /// <summary>
        /// The values are written out and skip 4, so casting the integer 4 to this type gives a
        /// value with no member name.
        /// </summary>
        enum OPEN_MODE
        {
            NEW_MOVEMENT = 0,
            CANCEL_MOVEMENT = 1,
            RECOLECT_MOVEMENT = 2,
            VIEW_MOVEMENT = 3,
            OPEN_CAGE = 5,
            CLOSE_CAGE = 6,
            COUNT_CAGE = 7,
            CLOSE_VIRTUAL = 8,
            RECOLECT_FROM_PROMOBOX_OR_ACCEPTOR = 9,
            CANCEL_MOVEMENT_FROM_PROMOBOX_OR_ACCEPTOR = 10,
            RECOLECT_MASSIVE = 11,
            TEMPLATE_MAINTENANCE = 12,
            CANCEL_MOVEMENT_FROM_GAMINGTABLES = 13,
            RECOLECT_ALL = 14, // used by NEW_COLLECTION_GUI.cage.cs
        }

        /// <summary>
        /// Mutable struct holding one money collection's ids, dates, counted and expected totals
        /// and detail lines. Assignment copies every field, but collection_details is a List, so
        /// the copies share one list. In this file, m_type_new_collection supplies
        /// money_collection_id, terminal_id, the four dates and collection_details to the cancel
        /// and audit steps.
        /// </summary>
        public struct TYPE_NEW_COLLECTION
        {
            public Int64 user_id;
            public Int32 user_insertion_id;
            public Boolean balanced;
            public Int64 stacker_id;
            public String floor_id;
            public Int64 money_collection_id;
            public TITO_MONEY_COLLECTION_STATUS status;
            public Int32 terminal_id;
            public DateTime insertion_date;
            public DateTime extraction_date;
            public DateTime collection_date;
            public String notes;
            public Boolean is_coin_collection_enabled;
            public DateTime working_day;
            public String terminal_name;
            public String user_name;
            public Int32 real_ticket_count;
            public Decimal real_ticket_sum;
            public Int32 real_bills_count;
            public Decimal real_bills_sum;
            public Decimal real_redeem_ticket_amount;
            public Int32 real_redeem_ticket_count;
            public Decimal real_promo_redeem_ticket_amount;
            public Int32 real_promo_redeem_ticket_count;
            public Decimal real_non_redeem_ticket_amount;
            public Int32 real_non_redeem_ticket_count;
            public Int32 theoretical_bills_count;
            public Decimal theoretical_bills_sum;
            public Int32 theoretical_ticket_count;
            public Decimal theoretical_ticket_sum;
            public List<TYPE_MONEY_COLLECTION_DETAILS> collection_details;
            public Boolean already_collected;
            public String alarm_message;
            public String note_counter_events;
            public Decimal real_coins_collection_amount;
            public PartialCollectionType partial_type;
        }

        #region Public Methods

        /// <summary>
        /// This function return if the movement were with pendings
        /// </summary>
        /// <param name="MovementId"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public Boolean HasPendingMovementById(long MovementId, ref SqlTransaction SqlTrx)
        {
            StringBuilder _sb;
            Boolean _pending;

            // _pending starts true and becomes false only when the query finds no row or a NULL,
            // so any matching row means the movement is pending.
            _pending = true;
            _sb = new StringBuilder();

            _sb.AppendLine(" SELECT   CPM_MOVEMENT_ID ");
            _sb.AppendLine("   FROM   CAGE_PENDING_MOVEMENTS ");
            _sb.AppendLine("  WHERE   CPM_MOVEMENT_ID = @pMovementId ");

            try
            {
                Object _obj;

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovementId;

                    _obj = _cmd.ExecuteScalar();

                    // ExecuteScalar returns null when no row matches, and DBNull when the first
                    // column of the first row is NULL.
                    if (_obj == null || _obj == DBNull.Value)
                    {
                        _pending = false;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                // A failure is logged and answered with true. UpdateToVoidMovement then goes on to
                // attempt the pending-row delete rather than skip it.
                return true;
            }

            return _pending;
        }

        /// <summary>
        /// Marks the movement in MovementID as CANCELED, with m_user_id and the database clock
        /// (WGDB.Now) as cancellation user and time. It then removes the movement's
        /// CAGE_PENDING_MOVEMENTS row if one exists. Returns true only when exactly one movement
        /// row is updated and any needed delete succeeds; exceptions are logged and give false.
        /// </summary>
        private Boolean UpdateToVoidMovement(SqlTransaction SqlTrx)
        {
            StringBuilder _sb;
            Boolean _result;

            _result = true;
            _sb = new StringBuilder();

            _sb.AppendLine("UPDATE    CAGE_MOVEMENTS ");
            _sb.AppendLine("   SET    CGM_STATUS = @pCanceledStatus ");
            _sb.AppendLine("       , CGM_CANCELLATION_USER_ID = @pUserCageIdLastModification  ");
            _sb.AppendLine("       , CGM_CANCELLATION_DATETIME = @pDateTimeLastModification        ");
            _sb.AppendLine(" WHERE    CGM_MOVEMENT_ID = @pMovementId ");

            try
            {
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pCanceledStatus", SqlDbType.Int).Value = CageStatus.CANCELED;
                    _cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = this.MovementID;
                    _cmd.Parameters.Add("@pUserCageIdLastModification", SqlDbType.BigInt).Value = this.m_user_id;
                    _cmd.Parameters.Add("@pDateTimeLastModification", SqlDbType.DateTime).Value = WGDB.Now;

                    // Any count other than one updated row counts as failure, including 0 when
                    // MovementID matches nothing, and the pending check is then skipped.
                    if (_cmd.ExecuteNonQuery() == 1)
                    {
                        // The pending delete runs in the same transaction as the status update, so
                        // if it fails the caller can roll back both.
                        if (HasPendingMovementById(MovementID, ref SqlTrx))
                        {
                            if (!Cage.DeleteFromPendingMovement(MovementID, SqlTrx))
                            {
                                _result = false;
                            }
                        }
                    }
                    else
                    {
                        _result = false;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                return false;
            }

            return _result;

        }

        /// <summary>
        /// Looks up the CountR session whose id is the given cashier session id and runs its
        /// undo-collected update within SqlTrx. Returns false when the session is not found, when
        /// the update reports failure, or when the update throws (logged).
        /// </summary>
        public bool CountRUndoCollectedAmount(int CashierSessionId, SqlTransaction SqlTrx)
        {

            CountRSession session;

            // The lookup sits outside the try block, so an exception it throws reaches the caller
            // instead of being logged here.
            if (!CountRBusinessLogic.GetCountRSessionsById(CashierSessionId, out session, SqlTrx))
            {
                return false;
            }

            try
            {
                if (!session.UpdateSession_UndoCollected(SqlTrx))
                {
                    return false;
                }

                return true;

            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);

                return false;
            }
        }
        /// <summary>
        /// Cancel movement
        /// </summary>
        /// <returns></returns>

        private Boolean CancelMovement(SqlTransaction Trx)
        {

            Boolean _result = true;


            // Meters are undone first. The second argument is true only when the source target is
            // TablesTipsDealers and MovementID is 0, and false in every other case. A failure
            // leaves _result false and skips every later step.
            if (m_source_target_id == CageSystemSourceTarget.TablesTipsDealers && MovementID == 0)
            {
                if (!CageMeters.UndoCageMeters(MovementID, true, Trx))
                {

                    _result = false;
                }
            }
            else
            {
                if (!CageMeters.UndoCageMeters(MovementID, false, Trx))
                {

                    _result = false;

                }
            }

            if (_result)
            {
                // Stock is reverted only after the meter undo succeeds; if stock fails, no void,
                // collection cancel, CountR undo or session reset is attempted.
                if (!UpdateCageStockWhenCancel(Trx))
                {
                    _result = false;
                }
                else
                {
                    // These ten From... operation types are cancelled through the collection path;
                    // every other type is only voided by UpdateToVoidMovement.
                    if (OperationType == CageOperationType.FromCashier
                        || OperationType == CageOperationType.FromSalesPoint
                        || OperationType == CageOperationType.FromTerminal
                        || OperationType == CageOperationType.FromGamingTable
                        || OperationType == CageOperationType.FromGamingTableClose
                        || OperationType == CageOperationType.FromGamingTableDropbox
                        || OperationType == CageOperationType.FromGamingTableDropboxWithExpected
                        || OperationType == CageOperationType.FromGameTableUnbalance
                        || OperationType == CageOperationType.FromGameTableTips
                        || OperationType == CageOperationType.FromGameTableTax
                       )
                    {
                        // For gaming table and table-close movements, the session amounts are
                        // reset before the collection is cancelled. A failure returns false at
                        // once, skipping the collection cancel, CountR undo and the dropbox, tips
                        // and tax resets.
                        if (OperationType == CageOperationType.FromGamingTable || OperationType == CageOperationType.FromGamingTableClose)
                        {
                            if (!ResetGamblingTableSessionsActualAmounts(MovementID, Trx))
                            {
                                return false;
                            }
                        }
                        // This replaces _result, which is still true at this point because the
                        // meter and stock steps succeeded.
                        _result = CancelCollectionMovement(Trx);

                        //Cancel the money collection
                        if (_result && (IsPromoboxOrAcceptor() || TITO.Utils.IsTitoMode())
                            && m_type_new_collection.money_collection_id > 0
                            && this.OperationType != CageOperationType.FromGamingTableDropbox
                            && this.OperationType != CageOperationType.FromGamingTableDropboxWithExpected
                            && this.OperationType != CageOperationType.FromGameTableUnbalance
                            && this.OperationType != CageOperationType.FromGameTableTips
                            && this.OperationType != CageOperationType.FromGameTableTax
                           )
                        {
                            // The money collection is cancelled only when promobox/acceptor or
                            // TITO mode is on, the collection id is above 0, and the type is not
                            // dropbox, dropbox with expected, unbalance, tips or tax. For example,
                            // FromTerminal with collection 57 in TITO mode qualifies, but
                            // FromGameTableTips never does.
                            _result = CancelMoneyCollection(Trx);
                        }
                    }
                    else
                    {
                        _result = UpdateToVoidMovement(Trx);
                    }

                    // IsCountR is recomputed on each cancel and kept on the instance.
                    IsCountR = IsCountRTerminal(Trx);
                    if (IsCountR)
                    {
                        // The undo call comes before the && so it runs even after an earlier
                        // failure, and the && keeps that failure. For example, a failed collection
                        // cancel plus a successful undo still gives false.
                        _result = CountRUndoCollectedAmount((int)CashierSessionId, Trx) && _result;
                    }

                    // The dropbox, tips and tax resets each key on CashierSessionId. Each one sets
                    // _result false on failure without stopping the checks after it.
                    if (OperationType == CageOperationType.FromGamingTableDropbox 
                        || OperationType == CageOperationType.FromGamingTableDropboxWithExpected)
                    {
                        if (!GamingTablesSessions.ResetGamblingTableSessionsDropbox(CashierSessionId, Trx))
                        {
                            _result = false;
                        }
                    }

                    if (OperationType == CageOperationType.FromGameTableTips)
                    {
                        if (!GamingTablesSessions.ResetGamblingTableSessionsTips(CashierSessionId, Trx))
                        {
                            _result = false;
                        }
                    }

                    if (OperationType == CageOperationType.FromGameTableTax)
                    {
                        if (!GamingTablesSessions.ResetGamblingTableSessionsTax(CashierSessionId, Trx))
                        {
                            _result = false;
                        }
                    }
                }
            }

            return _result;
        }

        private void UpdateCancelPartialMoneyCollectionWithoutFlag(StringBuilder Sb)
        {
            Sb.AppendLine(" UPDATE   MONEY_COLLECTIONS                       ");
            Sb.AppendLine("    SET   MC_PARTIAL_TYPE = NULL                  ");
            Sb.AppendLine("  WHERE   MC_COLLECTION_ID = @pMoneyCollectionId ;");
        }

        /// <summary>
        /// Used when the movement itself is not cancelled. Clears MC_PARTIAL_TYPE for
        /// m_type_new_collection.money_collection_id, and for FromTerminal operations also runs
        /// RollbackCashierSessionInfo. Returns false when no row is updated, when that rollback
        /// fails, or on a logged exception.
        /// </summary>
        private Boolean UpdatePartialMoneyCollection(SqlTransaction SqlTrx)
        {
            StringBuilder _sb = new StringBuilder();
            bool _result = true;

            UpdateCancelPartialMoneyCollectionWithoutFlag(_sb);

            try
            {
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pMoneyCollectionId", SqlDbType.BigInt).Value = m_type_new_collection.money_collection_id;

                    // Zero updated rows means no collection has that id, and the cashier session
                    // rollback is then not attempted.
                    if (_sql_cmd.ExecuteNonQuery() == 0)
                    {
                        _result = false;
                    }
                    else if (OperationType == CageOperationType.FromTerminal)
                    {
                        _result = RollbackCashierSessionInfo(SqlTrx);
                        
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);

                return false;
            }

            return _result;
        }
        /// <summary>
        /// Cancel a cashier movement request from an external module
        /// </summary>
        /// <param name="Trx">The SQL transaction object</param>
        public Boolean CancelCollectionMovementCall(Int64 MoneyCollectionId, Int64 UserId, String Username, SqlTransaction Trx)
        {
            bool _result = false;

            try
            {
                //Get movement ID and cage status
                Int64 _cashier_session_id;
                String _terminal_name;
                String _alarm_description;
                TITO_MONEY_COLLECTION_STATUS _collection_status;
                String _notes = String.Empty;
                String _money_hall_iso_code;

                // These assignments put the instance in the state of a terminal stacker cancel.
                // CancelMovement and the steps it calls read OperationType, m_source_target_id and
                // the collection id, so these must be set before ReadMovement and the cancel run.
                m_source_target_id = CageSystemSourceTarget.CashierTerminal;
                OperationType = CageOperationType.FromTerminal;
                TargetType = CageSourceTargetType.Stacker;
                m_type_new_collection.money_collection_id = MoneyCollectionId;
                m_new_collection_mode = false;
                OpenMode = OPEN_MODE.CANCEL_MOVEMENT;
                m_status = CageStatus.CANCELED;
                m_movement_type = 0;
                m_cage_vault_id = 0;

                // The user id and name become the cancellation user in UpdateToVoidMovement and
                // the user recorded in the audit row.
                m_user_id = UserId;
                m_username = Username;

                _money_hall_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
                
                // Fills the status, terminal name, alarm text, cashier session id and notes for
                // the collection; below, only the session id, terminal name and notes are used.
                Cage.GetCollectionInfo(MoneyCollectionId, out _collection_status, out _terminal_name, out _alarm_description, out _cashier_session_id, out _notes, Trx);

                CashierSessionId = _cashier_session_id;

                // With dual currency enabled, OperationType is FromTerminal here because it was
                // set above, so the collection notes become the currency code for the cancel table
                // and audit. Without dual currency, the national currency is used.
                if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
                {
                    if (OperationType == CageOperationType.FromTerminal)
                    {
                        _money_hall_iso_code = _notes;
                    }
                    else
                    {
                        _money_hall_iso_code = CurrencyExchange.GetNationalCurrency();
                    }
                }
                else
                {
                    _money_hall_iso_code = CurrencyExchange.GetNationalCurrency();
                }

                // Everything below runs only when a cage movement is found for the collection;
                // otherwise nothing changes and the method returns false.
                if (Cage.GetCageMovement(MoneyCollectionId, out MovementID, Trx))
                {
                    ReadMovement(Trx);

                    // The first call snapshots the freshly initialised currency table into
                    // m_table_currencies_copy. Later calls reuse that snapshot, so each cancel
                    // starts from the same base rows.
                    if (m_table_currencies_copy == null || m_table_currencies_copy.Rows.Count <= 0)
                    {
                        InitCurrencyData(Trx, true, true, "", false);

                        m_table_currencies_copy = new DataTable();

                        m_table_currencies_copy = TableCurrencies.Copy();
                    }

                    // Copy rather than reference, so the row edits below never alter the snapshot.
                    TableCurrencies = m_table_currencies_copy.Copy();
                    


                    // When this returns false, no cancel or audit step runs and the method returns
                    // false.
                    if (SelectReadStackerCollectionMode())
                    {
                        // A movement that passes the status check is fully cancelled through
                        // CancelMovement. Otherwise, in cancel mode, only the partial flag is
                        // cleared, and _result reflects that step alone.
                        if (CheckStatusForCancel(MovementID))
                        {
                            foreach (TYPE_MONEY_COLLECTION_DETAILS _collection_detail in m_type_new_collection.collection_details)
                            {
                                // Each detail line of the collection is applied to TableCurrencies
                                // using the currency code chosen above.
                                FillTableCurrenciesForCancel(_collection_detail, _money_hall_iso_code, m_type_new_collection);
                            }

                            // Clone copies only the schema. Rows are then copied value by value so
                            // CheckForZero can adjust each new row before it is added.
                            DataTable _copy_table_currencies = TableCurrencies.Clone();

                            foreach (DataRow currency_data in TableCurrencies.Rows)
                            {
                                DataRow NewRow = _copy_table_currencies.NewRow();
                                for (int i = 0; i < TableCurrencies.Columns.Count; i++)
                                {
                                    NewRow[i] = currency_data[i];
                                }

                                CheckForZero(ref NewRow);

                                _copy_table_currencies.Rows.Add(NewRow);

                            }

                            TableCurrencies = _copy_table_currencies;

                            _result = CancelMovement(Trx);

                        }

                        else
                        {

                            // When m_is_cancel_mode is false, nothing is written and _result stays
                            // false, so no audit is made either.
                            if (m_is_cancel_mode)
                            {
                                _result = UpdatePartialMoneyCollection(Trx);
                            }

                        }
                        // An audit row is added only after a successful cancel or partial clear,
                        // and only if the collection has no earlier audit.
                        if (_result && !WELVOLIA.Common.TITO.CollectionAudit.DB_CollectionWasPreviouslyAudited(MoneyCollectionId, Trx))
                        {
                            WELVOLIA.Common.TITO.CollectionAudit.CollectionAuditStatus _status;
                            _status = WELVOLIA.Common.TITO.CollectionAudit.DB_GetCollectionAuditInitialStatusToInsert(MoneyCollectionId, Trx);

                            WELVOLIA.Common.TITO.CollectionAudit _collation_audit = new WELVOLIA.Common.TITO.CollectionAudit();
                            // Loads the collected and expected bill and ticket figures for the
                            // audit. Each difference is collected minus expected, so 500 collected
                            // against 450 expected gives 50, and 400 against 450 gives -50.
                            _collation_audit.DB_GetOriginalExpectedAndCollectedData(MoneyCollectionId, Trx);

                            // The audit time comes from DateTime.Now, the local clock, while
                            // UpdateToVoidMovement stamps WGDB.Now. The user id is narrowed to
                            // Int32.
                            WELVOLIA.Common.TITO.CollectionAudit.DB_CreateCollectionAudit(MoneyCollectionId,
                                                                                       m_type_new_collection.terminal_id,
                                                                                       _terminal_name,
                                                                                       m_type_new_collection.working_day,
                                                                                       m_type_new_collection.insertion_date,
                                                                                       m_type_new_collection.extraction_date,
                                                                                       m_type_new_collection.collection_date,
                                                                                       DateTime.Now,
                                                                                       CollectionAudit.CollectionAuditType.CANCEL_TICKET,
                                                                                       (Byte)_status,
                                                                                       (Int32)this.m_user_id,
                                                                                       this.m_username,
                                                                                       _collation_audit.BillsCollected,
                                                                                       _collation_audit.BillsExpected,
                                                                                       (_collation_audit.BillsCollected - _collation_audit.BillsExpected),
                                                                                       null,
                                                                                       _collation_audit.TicketsCollected,
                                                                                       _collation_audit.TicketsExpected,
                                                                                       (_collation_audit.TicketsCollected - _collation_audit.TicketsExpected),
                                                                                       _money_hall_iso_code,
                                                                                       null,
                                                                                       Trx);


                        }
                    }


                }

            }
            catch (Exception _ex)
            {
                // Exceptions are only logged, and the method returns _result as it stood. An
                // exception after a successful cancel, such as in the audit step, still returns
                // true.
                Log.Exception(_ex);
            }


            return _result;
        }
        /// <summary>
        /// Add record to COLLECTION_CANCEL_STATEMENTS_HISTORY
        /// </summary>
        public static Boolean AddCancelCollectionHistory(Int64 collectionId,
                                        DateTime collectionRequestDate,
                                        DateTime collectionDate,
                                        DateTime collectionExtractionDate,
                                        DateTime collectionGenerationDate,
                                        String collectionTerminalName,
                                        String collectionUsername,
                                        CollectionCancelOrderStatus collectionStatus,
                                        Int64 collectionRequestUserId,
                                        SqlTransaction Trx)
        {
            // Inserts one history row in the caller's transaction. Unlike AddCancelCollection, it
            // also stores a generation date. Returns false when no row is inserted or on a logged
            // exception, and true otherwise.
            try
            {
                StringBuilder _sb;
                Boolean _result = true;

                _sb = new StringBuilder();

                _sb.AppendLine(" INSERT INTO COLLECTION_CANCEL_STATEMENTS_HISTORY   ");
                _sb.AppendLine(" (                                                  ");
                _sb.AppendLine("   CCSH_COLLECTION_ID,                              ");
                _sb.AppendLine("   CCSH_REQUEST_DATE,                               ");
                _sb.AppendLine("   CCSH_GENERATION_DATE,                            ");
                _sb.AppendLine("   CCSH_COLLECTION_DATE,                            ");
                _sb.AppendLine("   CCSH_COLLECTION_EXTRACTION_DATE,                  ");
                _sb.AppendLine("   CCSH_TERMINAL_NAME,                              ");
                _sb.AppendLine("   CCSH_USERNAME,                                   ");
                _sb.AppendLine("   CCSH_STATUS,                                     ");
                _sb.AppendLine("   CCSH_REQUEST_USER_ID                             ");
                _sb.AppendLine(" )  VALUES                                          ");
                _sb.AppendLine(" (                                                  ");
                _sb.AppendLine("   @pCollectionId,                                  ");
                _sb.AppendLine("   @pCollectionRequestDate,                         ");
                _sb.AppendLine("   @pCollectionGenerationDate,                      ");
                _sb.AppendLine("   @pCollectionDate,                                ");
                _sb.AppendLine("   @pCollectionExtractionDate,                       ");
                _sb.AppendLine("   @pCollectionTerminalName,                        ");
                _sb.AppendLine("   @pCollectionUsername,                            ");
                _sb.AppendLine("   @pCollectionStatus,                              ");
                _sb.AppendLine("   @pCollectionRequestUserId                        ");
                _sb.AppendLine(" )                                                  ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;
                    _cmd.Parameters.Add("@pCollectionRequestDate", SqlDbType.DateTime).Value = collectionRequestDate;
                    _cmd.Parameters.Add("@pCollectionGenerationDate", SqlDbType.DateTime).Value = collectionGenerationDate;
                    _cmd.Parameters.Add("@pCollectionDate", SqlDbType.DateTime).Value = collectionDate;
                    _cmd.Parameters.Add("@pCollectionExtractionDate", SqlDbType.DateTime).Value = collectionExtractionDate;
                    _cmd.Parameters.Add("@pCollectionTerminalName", SqlDbType.VarChar).Value = collectionTerminalName;
                    _cmd.Parameters.Add("@pCollectionUsername", SqlDbType.VarChar).Value = collectionUsername;
                    // The status enum is bound as Int, so its numeric value is what the row
                    // stores.
                    _cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = collectionStatus;
                    _cmd.Parameters.Add("@pCollectionRequestUserId", SqlDbType.BigInt).Value = collectionRequestUserId;

                    if (_cmd.ExecuteNonQuery() == 0)
                    {
                        _result = false;
                    }

                    return _result;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }
        /// <summary>
        /// Add record to COLLECTION_CANCEL_STATEMENTS
        /// </summary>
        public static Boolean AddCancelCollection(Int64 collectionId,
                                        DateTime collectionRequestDate,
                                        DateTime collectionDate,
                                        DateTime collectionExtractionDate,
                                        String collectionTerminalName,
                                        String collectionUsername,
                                        CollectionCancelOrderStatus collectionStatus,
                                        Int64 collectionRequestUserId,
                                        SqlTransaction Trx)
        {
            // Inserts the cancel statement for a collection with the same fields as the history
            // insert, minus the generation date. GetCollectionById reads these rows, and
            // ChangeStatusCancelCollection and DeleteCollectionById change them, all keyed by
            // collection id.
            try
            {
                StringBuilder _sb;
                Boolean _result = true;

                _sb = new StringBuilder();

                _sb.AppendLine(" INSERT INTO COLLECTION_CANCEL_STATEMENTS     ");
                _sb.AppendLine(" (                                            ");
                _sb.AppendLine("   CCS_COLLECTION_ID,                         ");
                _sb.AppendLine("   CCS_REQUEST_DATE,                          ");
                _sb.AppendLine("   CCS_COLLECTION_DATE,                       ");
                _sb.AppendLine("   CCS_COLLECTION_EXTRACTION_DATE,             ");
                _sb.AppendLine("   CCS_TERMINAL_NAME,                         ");
                _sb.AppendLine("   CCS_USERNAME,                              ");
                _sb.AppendLine("   CCS_STATUS,                                ");
                _sb.AppendLine("   CCS_REQUEST_USER_ID                        ");
                _sb.AppendLine(" )  VALUES                                    ");
                _sb.AppendLine(" (                                            ");
                _sb.AppendLine("   @pCollectionId,                            ");
                _sb.AppendLine("   @pCollectionRequestDate,                   ");
                _sb.AppendLine("   @pCollectionDate,                          ");
                _sb.AppendLine("   @pCollectionExtractionDate,                 ");
                _sb.AppendLine("   @pCollectionTerminalName,                  ");
                _sb.AppendLine("   @pCollectionUsername,                      ");
                _sb.AppendLine("   @pCollectionStatus,                        ");
                _sb.AppendLine("   @pCollectionRequestUserId                  ");
                _sb.AppendLine(" )                                            ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;
                    _cmd.Parameters.Add("@pCollectionRequestDate", SqlDbType.DateTime).Value = collectionRequestDate;
                    _cmd.Parameters.Add("@pCollectionDate", SqlDbType.DateTime).Value = collectionDate;
                    _cmd.Parameters.Add("@pCollectionExtractionDate", SqlDbType.DateTime).Value = collectionExtractionDate;
                    _cmd.Parameters.Add("@pCollectionTerminalName", SqlDbType.VarChar).Value = collectionTerminalName;
                    _cmd.Parameters.Add("@pCollectionUsername", SqlDbType.VarChar).Value = collectionUsername;
                    _cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = collectionStatus;
                    _cmd.Parameters.Add("@pCollectionRequestUserId", SqlDbType.BigInt).Value = collectionRequestUserId;

                    if (_cmd.ExecuteNonQuery() == 0)
                    {
                        _result = false;
                    }

                    return _result;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }
        /// <summary>
        /// Change cancel collection status
        /// </summary>
        public static Boolean ChangeStatusCancelCollection(Int64 collectionId,
                                                            CollectionCancelOrderStatus collectionStatus,
                                                            Int64 collectionRequestUserId,
                                                            String collectionRequestUserName,
                                                            DateTime collectionRequestDate,
                                                            SqlTransaction Trx)
        {
            // Rewrites the status, requester id, user name and request date of the collection's
            // statement. Succeeds only when exactly one row changes. With zero or several rows it
            // returns false, and any rows it did update remain in the caller's transaction.
            try
            {
                StringBuilder _sb;
                Boolean _result = false;

                _sb = new StringBuilder();

                _sb.AppendLine(" UPDATE COLLECTION_CANCEL_STATEMENTS                     ");
                _sb.AppendLine(" SET CCS_STATUS = @pCollectionStatus,                    ");
                _sb.AppendLine("     CCS_REQUEST_USER_ID = @pCollectionRequestUserId,    ");
                _sb.AppendLine("     CCS_USERNAME        = @pCollectionRequestUserName,  ");
                _sb.AppendLine("     CCS_REQUEST_DATE    = @pCollectionRequestDate       ");
                _sb.AppendLine(" WHERE CCS_COLLECTION_ID = @pCollectionId                ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = collectionId;
                    _cmd.Parameters.Add("@pCollectionStatus", SqlDbType.Int).Value = collectionStatus;
                    _cmd.Parameters.Add("@pCollectionRequestUserId", SqlDbType.BigInt).Value = collectionRequestUserId;
                    _cmd.Parameters.Add("@pCollectionRequestUserName", SqlDbType.NVarChar).Value = collectionRequestUserName;
                    _cmd.Parameters.Add("@pCollectionRequestDate", SqlDbType.DateTime).Value = collectionRequestDate;

                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }
        /// <summary>
        /// Get collecction by ID
        /// </summary>
        public static Boolean GetCollectionById(Int64 collectionId, out DataTable dataTable)
        {
            // dataTable starts null, so an exception before the fill leaves it null.
            dataTable = null;

            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();

                _sb.AppendLine("SELECT   CCS_COLLECTION_ID,                   ");
                _sb.AppendLine("         CCS_REQUEST_DATE,                    ");
                _sb.AppendLine("         CCS_COLLECTION_DATE,                 ");
                _sb.AppendLine("         CCS_COLLECTION_EXTRACTION_DATE,      ");
                _sb.AppendLine("         CCS_TERMINAL_NAME,                   ");
                _sb.AppendLine("         CCS_USERNAME,                        ");
                _sb.AppendLine("         CCS_STATUS,                          ");
                _sb.AppendLine("         CCS_REQUEST_USER_ID                  ");
                _sb.AppendLine("FROM     COLLECTION_CANCEL_STATEMENTS         ");
                _sb.AppendLine("WHERE    CCS_COLLECTION_ID = @pCollectionId   ");

                // Reads through its own DB_TRX instead of a transaction passed in by the caller.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt)
                            .Value = collectionId;                        

                        using (SqlDataAdapter _adapter = new SqlDataAdapter(_cmd))
                        {
                            dataTable = new DataTable();

                            // More than one row gives false, with the rows still in dataTable.
                            // Zero or one row gives true, so callers must check Rows.Count to tell
                            // a missing statement from a found one.
                            if (_adapter.Fill(dataTable) > 1) { return false; }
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
        }
        /// <summary>
        /// Delete record COLLECTION_CANCEL_STATEMENTS
        /// </summary>
        /// <param name="collectionId"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public static Boolean DeleteCollectionById(Int64 collectionId, SqlTransaction SqlTrx)
        {
            // Deletes the collection's statement within SqlTrx. Zero or one deleted row returns
            // true, so a missing statement is not an error. More than one is logged as an error
            // and returns false, and the deletions stay in the caller's transaction.
            try
            {
                StringBuilder _sb;

                _sb = new StringBuilder();

                _sb.AppendLine(" DELETE COLLECTION_CANCEL_STATEMENTS                   ");
                _sb.AppendLine(" WHERE  CCS_COLLECTION_ID = @pCollectionId             ");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt)
                        .Value = collectionId;

                    if (_cmd.ExecuteNonQuery() > 1)
                    {
                        Log.Error(string.Format("Error in DeleteCollectionById: Cannot delete CollectionId: {0}", collectionId));
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }
        #endregion Public Methods


    }
}
