//------------------------------------------------------------------------------
//
// MODULE NAME:   Cage_gui.cs
// DESCRIPTION:   Class and methods for management of cage movements on GUI
// CREATION DATE: 19-MAY-2014
//
//-------------------------------------------------------------------------------------------
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using System;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Constants.Legacy.FileCollection;
using Bralavia.Constants.Legacy.CageMeters;
using Bralavia.Constants.Legacy.SASMeters;
using WELVOLIA.CommonA;
using Bralavia.Database;
using System.Globalization;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
    public partial class Cage_gui
    {
        #region Public Functions

        /// <summary>
        /// Loads the cage movement whose id is MovementID, fills this object's fields from the
        /// single matching row, and then reads the detail that fits the movement's operation type.
        /// It returns false when no row matches, when GetPartialCollectionValue fails, when the
        /// detail read fails, or when any step throws. An early false can leave the fields read up
        /// to that point already overwritten.
        /// </summary>
        public bool ReadMovement(SqlTransaction Trx)
        {
            StringBuilder _sql_txt;
            DataTable m_dt;
            bool _read_successful;

            m_dt = new DataTable();
            // The result starts as true and is cleared by each failing step below, so one failure
            // is enough to return false.
            _read_successful = true;

            // SQL string to retrieve movement data from database
            _sql_txt = new StringBuilder();
            _sql_txt.AppendLine(" SELECT   CGM_MOVEMENT_ID");
            _sql_txt.AppendLine("        , CGM_TERMINAL_CAGE_ID");
            _sql_txt.AppendLine("        , CGM_TERMINAL_CASHIER_ID");
            _sql_txt.AppendLine("        , CGM_USER_CAGE_ID");
            _sql_txt.AppendLine("        , CGM_USER_CASHIER_ID");
            _sql_txt.AppendLine("        , CGM_TYPE");
            _sql_txt.AppendLine("        , CGM_MOVEMENT_DATETIME");
            _sql_txt.AppendLine("        , CGM_STATUS");
            _sql_txt.AppendLine("        , CGM_CASHIER_SESSION_ID");
            _sql_txt.AppendLine("        , CGM_SOURCE_TARGET_ID");
            _sql_txt.AppendLine("        , CGM_CAGE_SESSION_ID");
            _sql_txt.AppendLine("        , CGM_TARGET_TYPE");
            _sql_txt.AppendLine("        , CGM_GAMING_TABLE_ID");
            _sql_txt.AppendLine("        , CGM_GAMING_TABLE_VISITS");
            _sql_txt.AppendLine("        , CGM_MC_COLLECTION_ID");
            _sql_txt.AppendLine("        , CGM_CANCELLATION_USER_ID              ");
            _sql_txt.AppendLine("        , CGM_CANCELLATION_DATETIME             ");
            // The session status column is derived rather than stored: 0 when the joined session
            // has no close time, 1 when it has one. Under the LEFT JOIN, a movement with no
            // matching session also gets 0, because every CAGE_SESSIONS column is null for it.
            _sql_txt.AppendLine("        , CASE WHEN CGS_CLOSE_DATETIME IS NULL THEN 0 ELSE 1 END AS CGM_CAGE_SESSION_STATUS ");
            _sql_txt.AppendLine("  FROM   CAGE_MOVEMENTS");

            // With m_show_without_cage_id set, the LEFT JOIN keeps movements whose session id
            // matches no row in CAGE_SESSIONS. The INNER JOIN drops them, so such a movement then
            // reads as not found.
            if (m_show_without_cage_id)
            {
                _sql_txt.AppendLine(" LEFT JOIN   CAGE_SESSIONS ON CGM_CAGE_SESSION_ID = CGS_CAGE_SESSION_ID  ");
            }
            else
            {
                _sql_txt.AppendLine("INNER JOIN   CAGE_SESSIONS ON CGM_CAGE_SESSION_ID = CGS_CAGE_SESSION_ID  ");
            }

            // The filter selects by the movement id, so at most the first returned row is used
            // below.
            _sql_txt.AppendLine(" WHERE   CGM_MOVEMENT_ID = " + this.MovementID);

            // Get Movement data
            try
            {
                // The query runs inside the caller's transaction Trx, so it sees that
                // transaction's uncommitted changes.
                m_dt = GetTableUsingSQL(_sql_txt.ToString(), Trx);

                // A null or empty result returns false before any field is assigned, so the object
                // keeps its previous values.
                if (m_dt == null || m_dt.Rows.Count == 0)
                {
                    _read_successful = false;
                    return _read_successful;
                }

                // Columns are read by position, in the order of the SELECT list above. Inserting
                // or reordering a selected column shifts every index that follows. These are
                // direct unboxing casts, so the database type must match exactly (int, bigint,
                // string), and a DBNull in any of these columns throws InvalidCastException, which
                // the catch below turns into false.
                this.MovementID = (int)m_dt.Rows[0][0];
                m_terminal_cage_id = (long)m_dt.Rows[0][1];
                TerminalCashierID = (long)m_dt.Rows[0][2];

                // The result is stored in IsCountR, which both FillTheoreticalDetails methods
                // consult before decrementing cashier currency totals.
                IsCountR = this.IsCountRTerminal(Trx);

                m_user_cage_id = (string)m_dt.Rows[0][3];
                // Index 8 is CGM_CASHIER_SESSION_ID. It is set before GetPartialCollectionValue
                // runs, and a failure there returns false with the later fields still holding
                // their old values.
                CashierSessionId = (long)m_dt.Rows[0][8];

                if (!GetPartialCollectionValue())
                {
                    return false;
                }

                UserCashierID = (string)m_dt.Rows[0][4];
                // Index 9 is CGM_SOURCE_TARGET_ID, read as a string into m_user_custom_id.
                m_user_custom_id = (string)m_dt.Rows[0][9];
                // Index 11 is CGM_TARGET_TYPE. Unboxing to the enum works only when the column's
                // boxed type matches the enum's underlying type.
                TargetType = (CageSourceTargetType)m_dt.Rows[0][11];
                m_gaming_table_id = (int)m_dt.Rows[0][12];
                m_gaming_table_visits = (decimal)m_dt.Rows[0][13];
                m_money_collection_id = (int)m_dt.Rows[0][14];
                // Index 5 is CGM_TYPE. OperationType chooses the detail reader below and the query
                // shape in ReadMoneyCollection.
                OperationType = (CageOperationType)m_dt.Rows[0][5];
                m_movement_datetime = (DateTime)m_dt.Rows[0][6];
                m_status = (CageStatus)m_dt.Rows[0][7];
                // m_new_collection_mode is true only for Sent movements.
                // SelectReadStackerCollectionMode uses it to choose between the theoretical
                // new-mode read and ReadMoneyCollection.
                m_new_collection_mode = m_status == CageStatus.Sent; // Only for sent includes chips
                m_cage_session_id = (long)m_dt.Rows[0][10];
                // Index 17 is the computed 0/1 session status from the CASE expression.
                m_cage_session_status = (int)m_dt.Rows[0][17];
                // The cancellation user and time are nullable. When they are null, the matching
                // fields are not reset and keep whatever they held before this call.
                if (m_dt.Rows[0][15] != DBNull.Value)
                {
                    m_user_cage_id_last_modification = (string)m_dt.Rows[0][15];
                }
                if (m_dt.Rows[0][16] != DBNull.Value)
                {
                    m_movement_datetime_last_modification = (DateTime)m_dt.Rows[0][16];
                }

                // Read detail
                if (OperationType == CageOperationType.CloseCage)
                {
                    if (!GetCloseCageDetail(Trx))
                    {
                        _read_successful = false;
                    }
                }
                else if (OperationType != CageOperationType.OperationStacker)
                {
                    if (!ReadMovementDetail(Trx))
                    {
                        _read_successful = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any cast, query or detail exception is logged and the method returns false.
                Log.Exception(ex);
                _read_successful = false;
            }

            // Any exception during the casts is logged and makes the method return false.
            return _read_successful;
        } // ReadMovement

        /// <summary>
        /// Reads the stacker collection for the money collection id already held in
        /// m_type_new_collection and for the current CashierSessionId. It returns the chosen
        /// reader's success flag.
        /// </summary>
        private bool SelectReadStackerCollectionMode()
        {
            if (m_new_collection_mode)
            {
                // The new mode is used only when ReadMovement set m_new_collection_mode, that is,
                // for a Sent movement.
                return ReadTheoreticalCollectionNewMode(m_type_new_collection.money_collection_id, CashierSessionId);
            }
            else
            {
                return ReadMoneyCollection(m_type_new_collection.money_collection_id, CashierSessionId);
            }
        }
        /// <summary>
        /// Fills m_type_new_collection from MONEY_COLLECTIONS and then reads that collection's
        /// details. Stacker operations filter by MoneyCollectionId, while the listed cashier and
        /// ticket operations filter by the CashierSessionId parameter, which shadows the property
        /// and defaults to -1. For any other OperationType no query runs, the table stays empty,
        /// and the method returns true without changing anything.
        /// </summary>
        public bool ReadMoneyCollection(Int64 MoneyCollectionId, Int64 CashierSessionId = -1)
        {
            Boolean _read_successful = true;
            StringBuilder _sql_txt = new StringBuilder();
            DataTable dt = new DataTable();


            // SQL string to retrive movement data from database
            _sql_txt.AppendLine("SELECT GU_USERNAME");

            // Only the two branches that later execute a query add a name column, so in every
            // executed query the name sits at index 1.
            if (OperationType == CageOperationType.OperationStacker)
            {
                _sql_txt.AppendLine(", TE_NAME");
            }
            else if (OperationType == CageOperationType.FromBill
                    || OperationType == CageOperationType.OpenSalesTable
                    || OperationType == CageOperationType.CollectTipsFromGameTable
                    || OperationType == CageOperationType.FromTITOTicket_boveda
                    || OperationType == CageOperationType.FromTITOTicket_cajero
                    || OperationType == CageOperationType.FromTITOTicket
                    || OperationType == CageOperationType.FromTITOTicket_ticketfound
                   )
            {
                _sql_txt.AppendLine(", CT_NAME");
            }
            _sql_txt.AppendLine(", ISNULL(MC_EXPECTED_TICKET_AMOUNT, 0) AS THEO_TICKET_SUM");
            // ISNULL on each part keeps the sum defined when only one part is null. For example,
            // an expected bill amount of 100 with a null coin amount gives 100, not null.
            _sql_txt.AppendLine(", ISNULL(MC_EXPECTED_BILL_AMOUNT, 0) + ISNULL(MC_EXPECTED_COIN_AMOUNT, 0) AS THEO_BILLS_SUM");
            _sql_txt.AppendLine(", ISNULL(MC_COLLECTED_BILL_AMOUNT, 0) + ISNULL(MC_COLLECTED_COIN_AMOUNT, 0) AS REAL_BILLS_SUM");
            _sql_txt.AppendLine(", ISNULL(MC_COLLECTED_BILL_COUNT, 0) AS REAL_BILLS_COUNT");
            _sql_txt.AppendLine(", ISNULL(MC_COLLECTED_TICKET_AMOUNT, 0) AS REAL_TICKET_SUM"); // TICKETS_SUM
            _sql_txt.AppendLine(", ISNULL(MC_COLLECTED_TICKET_COUNT, 0) AS REAL_TICKET_COUNT"); // TICKETS_COUNT
            _sql_txt.AppendLine(", MC_COLLECTION_ID"); // MINDEX
            _sql_txt.AppendLine(", MC_DATETIME");
            _sql_txt.AppendLine(", MC_TERMINAL_ID");
            _sql_txt.AppendLine(", MC_USER_ID");
            _sql_txt.AppendLine(", MC_NOTES"); // M_NOTES
            _sql_txt.AppendLine(", MC_STACKER_ID");
            _sql_txt.AppendLine(", MC_INSERTED_USER_ID");
            _sql_txt.AppendLine(", MC_COLLECTION_DATETIME");
            _sql_txt.AppendLine(", MC_EXTRACTION_DATETIME");
            _sql_txt.AppendLine(", MC_STATUS");
            _sql_txt.AppendLine(", MC_CASHIER_SESSION_ID");
            _sql_txt.AppendLine(", MC_EXPECTED_COIN_AMOUNT");
            _sql_txt.AppendLine(", TE_COIN_COLLECTION");
            _sql_txt.AppendLine(", ISNULL(MC_NOTE_COUNTER_EVENTS, '')");

            // When the ISO code is not wanted, a literal NULL takes its place so the column count,
            // and every later position, stays the same.
            if ((CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT()) && OperationType == CageOperationType.OperationStacker)
            {
                _sql_txt.AppendLine(", TE_ISO_CODE");
            }
            else
            {
                _sql_txt.AppendLine(", NULL");
            }

            // The floor id also has a NULL placeholder, so SQL_COLUMN_COLLECTION_TERMINAL_FLOOR_ID
            // points at a real column in both query shapes.
            if (OperationType == CageOperationType.OperationStacker)
            {
                _sql_txt.AppendLine(", TE_FLOOR_ID");
            }
            else
            {
                _sql_txt.AppendLine(", NULL");
            }

            _sql_txt.AppendLine(", MC_WORKING_DAY");
            _sql_txt.AppendLine(", ISNULL(MC_PARTIAL_TYPE, 0) AS PARTIAL_TYPE");

            _sql_txt.AppendLine("FROM MONEY_COLLECTIONS");

            try
            {
                // The read opens its own DB_TRX rather than using a caller's transaction.
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    // The joins and the WHERE clause are appended inside this block, so the SELECT
                    // list above is shared by both branches.
                    if (OperationType == CageOperationType.OperationStacker)
                    {
                        _sql_txt.AppendLine("LEFT JOIN GUI_USERS ON GU_USER_ID = MC_USER_ID");
                        _sql_txt.AppendLine("LEFT JOIN TERMINALS ON TE_TERMINAL_ID = MC_TERMINAL_ID");
                        _sql_txt.AppendLine("WHERE MC_COLLECTION_ID = @pStackerCollectionId");

                        using (SqlCommand _sql_cmd1 = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                        {
                            _sql_cmd1.Parameters.AddWithValue("@pStackerCollectionId", MoneyCollectionId);
                            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_cmd1))
                            {
                                _sql_adapter.Fill(dt);
                            }
                        }
                    }
                    else if (OperationType == CageOperationType.FromBill
                            || OperationType == CageOperationType.OpenSalesTable
                            || OperationType == CageOperationType.CollectTipsFromGameTable
                            || OperationType == CageOperationType.FromTITOTicket_boveda
                            || OperationType == CageOperationType.FromTITOTicket_cajero
                            || OperationType == CageOperationType.FromTITOTicket
                             || OperationType == CageOperationType.FromTITOTicket_ticketfound
                     )
                    {
                        _sql_txt.AppendLine(" INNER JOIN CASHIER_SESSIONS ON MC_CASHIER_SESSION_ID = CS_SESSION_ID");
                        _sql_txt.AppendLine(" LEFT JOIN CASHIER_TERMINALS ON MC_CASHIER_ID = CT_CASHIER_ID");
                        _sql_txt.AppendLine(" LEFT JOIN GUI_USERS ON GU_USER_ID = MC_USER_ID");
                        _sql_txt.AppendLine(" LEFT JOIN TERMINALS ON TE_TERMINAL_ID = MC_TERMINAL_ID");
                        // A cashier session can hold several collections; only the first row
                        // returned is read below.
                        _sql_txt.AppendLine(" WHERE MC_CASHIER_SESSION_ID = @pSessionId");

                        using (SqlCommand _sql_cmd2 = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                        {
                            // This binds the CashierSessionId parameter, not
                            // this.CashierSessionId; a caller that omits it passes -1.
                            _sql_cmd2.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
                            using (SqlDataAdapter _sql_adapter = new SqlDataAdapter(_sql_cmd2))
                            {
                                _db_trx.Fill(_sql_adapter, dt);
                            }
                        }
                    }
                }

                // With no row, the method keeps m_type_new_collection unchanged and returns true.
                if (dt.Rows.Count > 0)
                {
                    // Names come through LEFT JOINs and may be null, in which case they become
                    // empty strings instead of keeping an old value.
                    if (dt.Rows[0][1] != DBNull.Value)
                    {
                        m_type_new_collection.terminal_name = dt.Rows[0][1].ToString();
                    }
                    else
                    {
                        m_type_new_collection.terminal_name = "";
                    }
                    // The theoretical sums are reset to 0 on null, while most later fields are
                    // left untouched when their column is null.
                    if (dt.Rows[0][3] != DBNull.Value)
                    {
                        m_type_new_collection.theoretical_bills_sum = Convert.ToDecimal(dt.Rows[0][3]);
                    }
                    else
                    {
                        m_type_new_collection.theoretical_bills_sum = 0;
                    }

                    if (dt.Rows[0][2] != DBNull.Value)
                    {
                        m_type_new_collection.theoretical_ticket_sum = Convert.ToDecimal(dt.Rows[0][2]);
                    }
                    else
                    {
                        m_type_new_collection.theoretical_ticket_sum = 0;
                    }

                    // Index 9 is MC_DATETIME, stored as the insertion date; index 16 is the
                    // extraction time.
                    if (dt.Rows[0][9] != DBNull.Value)
                    {
                        m_type_new_collection.insertion_date = Convert.ToDateTime(dt.Rows[0][9]);
                    }

                    if (dt.Rows[0][16] != DBNull.Value)
                    {
                        m_type_new_collection.extraction_date = Convert.ToDateTime(dt.Rows[0][16]);
                    }

                    // The working day is stored as a number in yyyyMMdd form and is parsed only
                    // when it is positive. A value whose text is not eight digits makes ParseExact
                    // throw FormatException, which the catch turns into false.
                    if (dt.Rows[0][SQL_COLUMN_COLLECTION_WORKING_DAY] != DBNull.Value && Convert.ToInt32(dt.Rows[0][SQL_COLUMN_COLLECTION_WORKING_DAY]) > 0)
                    {
                        string _working_day = dt.Rows[0][SQL_COLUMN_COLLECTION_WORKING_DAY].ToString();
                        m_type_new_collection.working_day = DateTime.ParseExact(_working_day, "yyyyMMdd", CultureInfo.InvariantCulture);
                    }

                    // Index 15 is MC_COLLECTION_DATETIME.
                    if (dt.Rows[0][15] != DBNull.Value)
                    {
                        m_type_new_collection.collection_date = Convert.ToDateTime(dt.Rows[0][15]);
                    }

                    if (dt.Rows[0][13] != DBNull.Value)
                    {
                        m_type_new_collection.stacker_id = Convert.ToInt32(dt.Rows[0][13]);
                    }

                    // M_NOTES
                    if (dt.Rows[0][12] != DBNull.Value)
                    {
                        m_type_new_collection.notes = dt.Rows[0][12].ToString();
                    }

                    if (dt.Rows[0][6] != DBNull.Value)
                    {
                        m_type_new_collection.real_ticket_sum = Convert.ToDecimal(dt.Rows[0][6]);
                    }

                    if (dt.Rows[0][7] != DBNull.Value)
                    {
                        m_type_new_collection.real_ticket_count = Convert.ToInt32(dt.Rows[0][7]);
                    }

                    if (dt.Rows[0][4] != DBNull.Value)
                    {
                        m_type_new_collection.real_bills_sum = Convert.ToDecimal(dt.Rows[0][4]);
                    }

                    if (dt.Rows[0][5] != DBNull.Value)
                    {
                        m_type_new_collection.real_bills_count = Convert.ToInt32(dt.Rows[0][5]);
                    }

                    if (dt.Rows[0][10] != DBNull.Value)
                    {
                        m_type_new_collection.terminal_id = Convert.ToInt32(dt.Rows[0][10]);
                    }

                    if (dt.Rows[0][11] != DBNull.Value)
                    {
                        m_type_new_collection.user_id = Convert.ToInt64(dt.Rows[0][11]);
                    }

                    if (dt.Rows[0][0] != DBNull.Value)
                    {
                        m_type_new_collection.user_name = dt.Rows[0][0].ToString();
                    }

                    if (dt.Rows[0][14] != DBNull.Value)
                    {
                        m_type_new_collection.user_insertion_id = Convert.ToInt32(dt.Rows[0][14]);
                    }
                    if (dt.Rows[0][8] != DBNull.Value)
                    {
                        m_type_new_collection.money_collection_id = Convert.ToInt32(dt.Rows[0][8]);
                    }

                    if (dt.Rows[0][17] != DBNull.Value)
                    {
                        // The collection counts as already collected when the status column's text
                        // equals the ToString text of either the COLLECTED or the COLLECTING
                        // member.
                        m_type_new_collection.already_collected = dt.Rows[0][17].ToString() == TITO_MONEY_COLLECTION_STATUS.COLLECTED.ToString()
                                                                || dt.Rows[0][17].ToString() == TITO_MONEY_COLLECTION_STATUS.COLLECTING.ToString();
                    }

                    if (dt.Rows[0][18] != DBNull.Value)
                    {
                        // Overwrites the object's CashierSessionId with the collection's own
                        // session, and later reads use that value.
                        this.CashierSessionId = Convert.ToInt64(dt.Rows[0][18]);
                    }

                    if (dt.Rows[0][SQL_COLUMN_COLLECTION_EVENTS] != DBNull.Value)
                    {
                        m_type_new_collection.note_counter_events = dt.Rows[0][SQL_COLUMN_COLLECTION_EVENTS].ToString();
                    }

                    if (dt.Rows[0][SQL_COLUMN_COLLECTION_PARTIAL_TYPE] != DBNull.Value)
                    {
                        m_type_new_collection.partial_type = (PartialCollectionType)dt.Rows[0][SQL_COLUMN_COLLECTION_PARTIAL_TYPE];
                    }

                    // The coin flag starts from TE_COIN_COLLECTION. When it is false, the flag is
                    // set if the expected coin amount converts to an integer above 0.
                    // Convert.ToInt32 rounds a decimal to the nearest even integer, so 0.4 and 0.5
                    // give 0 (false) and 0.6 gives 1 (true). When the terminal column is null
                    // through the LEFT JOIN, the whole block is skipped.
                    if (dt.Rows[0][SQL_COLUMN_COLLECTION_COINS_COLLECTION] != DBNull.Value)
                    {
                        m_type_new_collection.is_coin_collection_enabled = Convert.ToBoolean(dt.Rows[0][SQL_COLUMN_COLLECTION_COINS_COLLECTION]);

                        if (!m_type_new_collection.is_coin_collection_enabled && dt.Rows[0][SQL_COLUMN_COLLECTION_EXPECTED_COINS_COLLECTION] != DBNull.Value)
                        {
                            m_type_new_collection.is_coin_collection_enabled = Convert.ToInt32(dt.Rows[0][SQL_COLUMN_COLLECTION_EXPECTED_COINS_COLLECTION]) > 0 ? true : false;
                        }

                        if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
                        {
                            // In gaming hall mode, a still-false flag falls back to whether the
                            // value at index 17, MC_STATUS, converts to a number above 0.
                            if (!m_type_new_collection.is_coin_collection_enabled)
                            {
                                m_type_new_collection.is_coin_collection_enabled = Convert.ToInt32(dt.Rows[0][17]) > 0 ? true : false;
                            }
                        }
                    }

                    if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
                    {
                        // TerminalIsoCode is set only for stacker reads with dual currency
                        // enabled; otherwise it keeps its previous value.
                        if (OperationType == CageOperationType.OperationStacker && dt.Rows[0][SQL_COLUMN_COLLECTION_TERMINAL_ISO_CODE] != DBNull.Value)
                        {
                            TerminalIsoCode = dt.Rows[0][SQL_COLUMN_COLLECTION_TERMINAL_ISO_CODE].ToString();
                        }
                    }

                    if (dt.Rows[0][SQL_COLUMN_COLLECTION_TERMINAL_FLOOR_ID] != DBNull.Value)
                    {
                        m_type_new_collection.floor_id = dt.Rows[0][SQL_COLUMN_COLLECTION_TERMINAL_FLOOR_ID].ToString();
                    }
                    else
                    {
                        m_type_new_collection.floor_id = "";
                    }

                    // A second DB_TRX is opened for the details, and only for a positive
                    // collection id. A failure there returns false, but the header fields above
                    // remain filled.
                    using (DB_TRX _db_trx = new DB_TRX())
                    {
                        if (m_type_new_collection.money_collection_id > 0 &&
                            !ReadCollectionDetails(m_type_new_collection.money_collection_id, _db_trx))
                        {
                            _read_successful = false;
                        }
                    }
                }

                return _read_successful;
            }
            catch (Exception ex)
            {
                // The exception is logged and false is returned; fields assigned before the
                // failure keep their new values.
                Log.Exception(ex);

                return false;
            }

        } // ReadMoneyCollection

        // PURPOSE: Function to convert database data in DataRow to an object TYPE_MONEY_COLLECTION_DETAILS
        //
        //  PARAMS:
        //      - INPUT: 
        //          - RowIndex: control iterator to get Data Row values
        //          - DbRow: values of the database query
        //
        void FillTheoreticalDetailsInEditMode(int RowIndex, DataRow DbRow)
        {
            // Every row produces one detail entry, added to collection_details even when it is the
            // special coin-total row.
            NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS _row = new NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS();

            // A row whose denomination (column 3) equals -50 and whose amount (column 2) is not
            // null sets only coin_total_from_terminals, and every other detail field keeps its
            // default.
            if (!System.DBNull.Value.Equals(DbRow[3])
                && Convert.ToDecimal(DbRow[3]) == -50
                && !System.DBNull.Value.Equals(DbRow[2]))
            {
                _row.coin_total_from_terminals = (Decimal)DbRow[2];
            }
            else
            {
                if (!System.DBNull.Value.Equals(DbRow[0]))
                {
                    // Equals on a boxed value is true only when column 0 is boxed as Int32 with
                    // the MANUAL value. When the TITO.TicketsCollection parameter is 0 the row is
                    // marked as entered manually; otherwise, or for any other type, it is marked
                    // as in the vault.
                    if (DbRow[0].Equals((Int32)ValidationNumberType.MANUAL) && GeneralParam.GetInt32("TITO", "TicketsCollection") == 0)
                    {
                        _row.type = (Byte)CageMeter.TYPE_BILLETE.INTRODUCIDOS_MANUALMENTE;
                    }
                    else
                    {
                        _row.type = (Byte)CageMeter.TYPE_BILLETE.EN_BOVEDA;
                    }
                }

                // TICKET_VALIDATION_NUMBER
                if (!System.DBNull.Value.Equals(DbRow[1]))
                {
                    // Column 1 is converted both to its text form and to Int64.
                    _row.ticket_validation_number_formatted = DbRow[1].ToString();
                    // Convert.ToInt64 requires column 1 to hold a number or numeric text, or it
                    // throws and aborts the caller's read.
                    _row.ticket_validation_number = Convert.ToInt64(DbRow[1]);
                }

                // DENOMINATION
                if (!System.DBNull.Value.Equals(DbRow[3]))
                {
                    _row.bill_denomination = (Decimal)DbRow[3];
                }

                if (!System.DBNull.Value.Equals(DbRow[2]))
                {
                    _row.ticket_amount = Decimal.ToDouble((Decimal)DbRow[2]);
                }

                if (!System.DBNull.Value.Equals(DbRow[4]))
                {
                    _row.bill_theoretical_count = (Decimal)DbRow[4];

                    if (_row.bill_theoretical_count < 0)
                    {
                        Log.Message("FillTheoreticalDetailsInEditMode Error in bill_theoretical_count negative value");
                    }

                    // No real count is known in edit mode, so the difference starts as minus the
                    // theoretical count. For example, a theoretical count of 5 gives a difference
                    // of -5.
                    _row.bill_real_vs_theo_count_diff = -_row.bill_theoretical_count;
                }

                if (!System.DBNull.Value.Equals(DbRow[5]))
                {
                    _row.money_collection_id = (Int64)DbRow[5];
                }
                if (!System.DBNull.Value.Equals(DbRow[6]))
                {
                    _row.ticket_validation_type = (Int32)DbRow[6];
                }

                // TICKET ID
                if (!System.DBNull.Value.Equals(DbRow[7]))
                {
                    _row.ticket_id = (Int64)DbRow[7];
                }
                else
                {
                    // A null ticket id is stored as -1 rather than left at the field's default.
                    _row.ticket_id = -1;
                }

                // COLLECTED MONEY COLLECTION
                if (!System.DBNull.Value.Equals(DbRow[8]))
                {
                    _row.ticketd_collected_money_collection = (Int64)DbRow[8];
                }

                // TICKET CAGE MOVEMENT ID
                if (!System.DBNull.Value.Equals(DbRow[11]))
                {
                    _row.ticket_cage_movement_id = (Int64)DbRow[11];
                }

                // TICKET TYPE
                if (!System.DBNull.Value.Equals(DbRow[9]))
                {
                    _row.ticket_type = (Int32)DbRow[9];
                }

                if (!System.DBNull.Value.Equals(DbRow[10]))
                {
                    _row.ticket_status = (TITO_TICKET_STATUS)DbRow[10];
                }

                if (!System.DBNull.Value.Equals(DbRow[12]))
                {
                    _row.ticket_amount_issue = (Decimal)DbRow[12];
                }

                if (!System.DBNull.Value.Equals(DbRow[13]))
                {
                    _row.ticket_currency_issue = (String)DbRow[13];
                }

            }

            m_type_new_collection.collection_details.Add(_row);

            //add amounts TOTALS ( BILLS , TICKETS )
            if (this.OperationType == CageOperationType.FromTITOTicket_boveda
                ||
                this.OperationType == CageOperationType.FromTITOTicket_cajero)
            {
                //add bills and tickets from Row only denominations
                if (_row.ticket_amount > 0)
                {
                    if (_row.ticketd_collected_money_collection == m_type_new_collection.money_collection_id ||
                         GeneralParam.GetInt32("TITO", "Cashier.TicketsCollection") == 0)
                    {
                        m_type_new_collection.real_ticket_count++;
                        m_type_new_collection.real_ticket_sum += (Decimal)(_row.ticket_amount);

                        //CountR
                        //decrease total amount of currency
                        if (IsCountR && OperationType == CageOperationType.FromTITOTicket_cajero &&
                            DbRow[10].Equals((Int32)TITO_TICKET_STATUS.PAID))
                        {
                            foreach (DataRow _row_amount_currency in TableCurrencies.Select(string.Format("ISO_CODE = '{0}' AND DENOMINATION = -100 AND TYPE = 99 ", DbRow[13])))
                            {
                                _row_amount_currency["CASHIER_TOTAL"] = (Decimal)_row_amount_currency["CASHIER_TOTAL"] - (Decimal)DbRow[2];
                            }
                        }
                    }
                    if (_row.money_collection_id == m_type_new_collection.money_collection_id)
                    {
                        m_type_new_collection.theoretical_ticket_count++;
                        m_type_new_collection.theoretical_ticket_sum += (Decimal)(_row.ticket_amount);
                    }
                }
            }
            else // this.OperationType == CageOperationType.OperationStacker
                if (this.OperationType == CageOperationType.OperationStacker)
                {
                    //add bills and tickets
                    if (_row.ticket_amount > 0 && _row.type == (Byte)CageMeter.TYPE_BILLETE.INTRODUCIDOS_MANUALMENTE)
                    {
                        m_type_new_collection.real_ticket_count++;
                        m_type_new_collection.real_ticket_sum += (Decimal)(_row.ticket_amount);
                    }
                }
        }

        void FillTheoreticalDetails(int RowIndex, DataRow DbRow)
        {
            // Maps a detail row from a different column layout than the edit-mode method: 0 type,
            // 1 collection id, 2 amount, 3–6 bill counts, 7–8 validation number, up to 17 status.
            // No collection totals are updated here, only the CountR currency decrement at the
            // end.
            NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS _row = new NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS();

            //TICKE/BILL 
            if (!System.Convert.IsDBNull(DbRow[0]))
            {
                _row.type = System.Convert.ToInt16(DbRow[0]);
            }

            // The formatted and numeric validation numbers are read together, only when column 8
            // is not null.
            if (!System.Convert.IsDBNull(DbRow[8]))
            {
                _row.ticket_validation_number_formatted = (String)DbRow[7];
                _row.ticket_validation_number = (Int64)DbRow[8];
            }

            // MONEY_COLLECTION_ID
            if (!System.Convert.IsDBNull(DbRow[1]))
            {
                _row.money_collection_id = (Int64)DbRow[1];
            }

            // TOTAL TICKET
            if (!System.Convert.IsDBNull(DbRow[2]))
            {
                _row.ticket_amount = Decimal.ToDouble((Decimal)DbRow[2]);
            }

            // DENOMINATION
            if (!System.Convert.IsDBNull(DbRow[3]))
            {
                _row.bill_denomination = (System.Decimal)DbRow[3];
            }

            // TOTAL_ITEMS
            if (!System.Convert.IsDBNull(DbRow[4]))
            {
                // Unlike edit mode, the real count and the real-versus-theoretical difference come
                // directly from the row instead of being derived.
                _row.bill_real_count = (System.Decimal)DbRow[4];
            }

            // TOTAL_THEORETICAL_ITEMS
            if (!System.Convert.IsDBNull(DbRow[5]))
            {
                _row.bill_theoretical_count = (System.Decimal)DbRow[5];

                if (_row.bill_theoretical_count < 0)
                {
                    Log.Message("FillTheoreticalDetails Error in bill_theoretical_count negative value");
                }
            }

            // TOTAL_ITEMS_DIFF
            if (!System.Convert.IsDBNull(DbRow[6]))
            {
                _row.bill_real_vs_theo_count_diff = (System.Decimal)DbRow[6];
            }

            // COLLECTED_MONEY_COLLECTION
            if (!System.Convert.IsDBNull(DbRow[9]))
            {
                _row.ticketd_collected_money_collection = (Int64)DbRow[9];
            }

            // VALIDATION TYPE
            if (!System.Convert.IsDBNull(DbRow[10]))
            {
                _row.ticket_validation_type = (Int32)DbRow[10];
            }

            // CAGE MOVEMENT ID
            if (!System.Convert.IsDBNull(DbRow[11]))
            {
                _row.ticket_cage_movement_id = (Int64)DbRow[11];
            }

            // CURRENCY TYPE
            if (!System.Convert.IsDBNull(DbRow[12]))
            {
                _row.currency_type = (CageCurrencyType)DbRow[12];
            }

            // AMOUNT ISSUE
            if (!System.Convert.IsDBNull(DbRow[13]))
            {
                _row.ticket_amount_issue = (System.Decimal)DbRow[13];
            }

            // CURRENCY ISSUE
            if (!System.Convert.IsDBNull(DbRow[14]))
            {
                _row.ticket_currency_issue = (String)DbRow[14];
            }

            // TICKET ID
            if (!System.Convert.IsDBNull(DbRow[15]))
            {
                _row.ticket_id = (Int64)DbRow[15];
            }

            // TICKET_TERMINAL_EXPECTED
            if (!System.Convert.IsDBNull(DbRow[16]))
            {
                _row.ticket_terminal_expected = (String)DbRow[16];
            }

            // TICKET STATUS
            if (!System.Convert.IsDBNull(DbRow[17]))
            {
                _row.ticket_status = (TITO_TICKET_STATUS)DbRow[17];
            }

            // The row is added before the currency adjustment, so it is kept even if the
            // adjustment throws.
            m_type_new_collection.collection_details.Add(_row);

            //decrease total amount of currency
            if (IsCountR && this.OperationType == CageOperationType.FromTITOTicket_cajero &&
                DbRow[17].Equals((Int32)TITO_TICKET_STATUS.PAID))
            {
                foreach (DataRow _row_amount_currency in TableCurrencies.Select(string.Format("ISO_CODE = '{0}' AND DENOMINATION = -100 AND TYPE = 99 ", DbRow[14])))
                {
                    _row_amount_currency["CASHIER_TOTAL"] = (Decimal)_row_amount_currency["CASHIER_TOTAL"] - (Decimal)DbRow[2];
                }
            }
        }
        #endregion
    }
}
