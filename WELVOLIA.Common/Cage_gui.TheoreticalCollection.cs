/*
 * Loads the expected ("theoretical") contents of a money collection into the shared
 * m_type_new_collection state and several instance properties. ReadTheoreticalCollectionNewMode
 * picks one of two header queries by OperationType and reads the single row by column position. It
 * then calls ReadCollectionDetailsEditionMode on the same transaction and commits only if that
 * also succeeds. ReadCollectionDetails gathers ticket rows and denomination rows for one
 * collection into a single ordered result and hands each row, with a running index, to
 * FillTheoreticalDetails. It depends on TerminalIsoCode and MovementID already holding the values
 * the query needs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.CommonExtended;
using WELVOLIA.CommonA;
using Bralavia.Constants.Legacy.Cages;

namespace WELVOLIA.Common
{
  public partial class Cage_gui
  {
    #region Public Methods

    /// <summary>
    /// Read Theoretical collection new mode
    /// </summary>
    /// <param name="CollectionId"> Money collection Id</param>
    /// <param name="SessionId">Cashier session id</param>
    public Boolean ReadTheoreticalCollectionNewMode(Int64 CollectionId = -1, Int64 SessionId = -1)
    {
      StringBuilder _sb;
      DataTable _data_table;
      String _and_value;

      _sb = new StringBuilder();
      _data_table = new DataTable();
      _and_value = "";
      try
      {
        // The header query and ReadCollectionDetailsEditionMode both run on this one transaction,
        // and Commit is reached only when every step has succeeded. Any earlier return leaves the
        // using block without committing.
        using (DB_TRX _db_trx = new DB_TRX())
        {

          // Only CollectGamingTable and the cashier-style operations listed below build a query.
          // Any other OperationType leaves _data_table empty and falls into the zero-rows path
          // further down.
          if (OperationType == CageOperationType.CollectGamingTable)
          {
            // Get only the first collection
            if (CollectionId > 0)
            {
              // A positive CollectionId takes precedence over SessionId. For example, CollectionId
              // 15 with SessionId 7 filters by collection 15 and never looks at the session.
              _and_value = "MC_COLLECTION_ID = @pCollectionId";
            }
            else if (SessionId > 0)
            {
              _and_value = "MC_CASHIER_SESSION_ID = @pSessionId";
            }
            else
            {
              // Returns false with neither a query nor a log line when both ids are zero or
              // negative. In that case no field of m_type_new_collection is touched.
              return false;
            }


            // Both branches must produce the same nineteen columns (0 to 18) in the same order,
            // because the reads below use positional indexes. Moving or dropping a column shifts
            // every later index.
            _sb.AppendLine("    SELECT  TOP 1                                                    ");
            _sb.AppendLine("             MC_TERMINAL_ID                                          "); //  0
            _sb.AppendLine("            ,TE_NAME                                                 "); //  1
            _sb.AppendLine("            ,MC_DATETIME                                             "); //  2
            _sb.AppendLine("            ,MC_EXTRACTION_DATETIME                                  "); //  3
            _sb.AppendLine("            ,MC_EXPECTED_TICKET_COUNT                                "); //  4
            _sb.AppendLine("            ,MC_EXPECTED_TICKET_AMOUNT                               "); //  5
            _sb.AppendLine("            ,MC_EXPECTED_BILL_COUNT                                  "); //  6
            _sb.AppendLine("            ,MC_EXPECTED_BILL_AMOUNT                                 "); //  7
            _sb.AppendLine("            ,MC_COLLECTION_ID                                        "); //  8
            _sb.AppendLine("            ,MC_STATUS                                               "); //  9
            _sb.AppendLine("            ,MC_STACKER_ID                                           "); // 10
            _sb.AppendLine("            ,MC_EXPECTED_COIN_AMOUNT                                 "); // 11
            _sb.AppendLine("            ,TE_COIN_COLLECTION                                      "); // 12
            // The promobox/acceptor variant also joins CASHIER_TERMINALS, so it can return the
            // terminal's cashier id at 13. It returns NULL at 15, which leaves TerminalIsoCode at
            // the national currency further down.
            if (!IsPromoboxOrAcceptor())
            {
              _sb.AppendLine("           , 0                                                     "); // 13
              _sb.AppendLine("           , MC_CASHIER_SESSION_ID                                 "); // 14
              _sb.AppendLine("           ,TE_ISO_CODE                                            "); // 15
              _sb.AppendLine("           ,TE_FLOOR_ID                                            "); // 16
              _sb.AppendLine("           , MC_COLLECTED_COIN_AMOUNT                              "); // 17
              _sb.AppendLine("           , MC_WORKING_DAY                                        "); // 18
              _sb.AppendLine("      FROM   MONEY_COLLECTIONS                                     ");
              _sb.AppendLine("INNER JOIN   TERMINALS ON TE_TERMINAL_ID = MC_TERMINAL_ID          ");
              // _and_value is one of the two fixed strings chosen above, and its value is bound
              // through a parameter rather than spliced into the SQL text.
              _sb.AppendLine("     WHERE " + _and_value);
              _sb.AppendLine("       AND   MC_STATUS = @pStatus                                  ");
            }
            else
            {
              _sb.AppendLine("           , CT_CASHIER_ID                                         "); // 13
              _sb.AppendLine("           , MC_CASHIER_SESSION_ID                                 "); // 14
              _sb.AppendLine("           , NULL                                                  "); // 15
              _sb.AppendLine("           , TE_FLOOR_ID                                           "); // 16
              _sb.AppendLine("           , MC_COLLECTED_COIN_AMOUNT                              "); // 17
              _sb.AppendLine("           , MC_WORKING_DAY                                        "); // 18
              _sb.AppendLine("      FROM   MONEY_COLLECTIONS                                     ");
              _sb.AppendLine("INNER JOIN   TERMINALS ON TE_TERMINAL_ID = MC_TERMINAL_ID          ");
              _sb.AppendLine("INNER JOIN   CASHIER_TERMINALS ON TE_TERMINAL_ID = CT_TERMINAL_ID  ");
              _sb.AppendLine("     WHERE " + _and_value);
              _sb.AppendLine("       AND   MC_STATUS = @pStatus                                  ");
            }

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              // Both ids are bound every time. The query only references the one named in
              // _and_value, so the other is simply unused.
              _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;
              _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
              // Only collections still in the OPENED status match. An already closed collection
              // therefore gives zero rows and a false result.
              _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = TITO_MONEY_COLLECTION_STATUS.OPENED;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
              {
                _db_trx.Fill(_sql_da, _data_table);
              }
            }
          }
          else if (OperationType == CageOperationType.FromCashier
                  || OperationType == CageOperationType.ToCashier
                  || OperationType == CageOperationType.FromTerminal
                  || OperationType == CageOperationType.ToTerminal
                  || OperationType == CageOperationType.CloseStock
                  || OperationType == CageOperationType.OpenStock
                  || OperationType == CageOperationType.FromGamingHall
                  || OperationType == CageOperationType.FromGamingHallCashDesk
                  || OperationType == CageOperationType.FromCashDeskToGamingHall)
          {
            // In the cashier-style query, columns 4 to 7, 10, 11 and 13 are literal zeros. As a
            // result the ticket and bill sums, their counts and the cashier id come out as zero.
            // Column 14 echoes the session parameter back, and column 12 carries the expected coin
            // amount instead of a terminal flag.
            _sb.AppendLine("     SELECT   TOP 1                                                           ");
            _sb.AppendLine("              MC_CASHIER_ID                                                   "); //  0
            _sb.AppendLine("            , CT_NAME                                                         "); //  1
            _sb.AppendLine("            , MC_DATETIME                                                     "); //  2
            _sb.AppendLine("            , MC_EXTRACTION_DATETIME                                          "); //  3
            _sb.AppendLine("            , 0                                                               "); //  4
            _sb.AppendLine("            , 0                                                               "); //  5
            _sb.AppendLine("            , 0                                                               "); //  6
            _sb.AppendLine("            , 0                                                               "); //  7
            _sb.AppendLine("            , MC_COLLECTION_ID                                                "); //  8
            _sb.AppendLine("            , MC_STATUS                                                       "); //  9
            _sb.AppendLine("            , 0                                                               "); // 10
            _sb.AppendLine("            , 0                                                               "); // 11
            _sb.AppendLine("            , MC_EXPECTED_COIN_AMOUNT                                         "); // 12
            _sb.AppendLine("            , 0                                                               "); // 13
            _sb.AppendLine("            , @pCashierSessionId                                              "); // 14
            _sb.AppendLine("            , NULL                                                            "); // 15
            _sb.AppendLine("            , NULL                                                            "); // 16
            _sb.AppendLine("            , MC_COLLECTED_COIN_AMOUNT                                        "); // 17
            _sb.AppendLine("            , MC_WORKING_DAY                                                  "); // 18
            _sb.AppendLine("       FROM   MONEY_COLLECTIONS                                               ");
            // The GROUP BY lists every non-constant selected column. This collapses rows that
            // differ only because the joins matched more than once.
            _sb.AppendLine(" INNER JOIN   CASHIER_TERMINALS ON MC_CASHIER_ID          = CT_CASHIER_ID     ");
            _sb.AppendLine(" INNER JOIN   CASHIER_SESSIONS  ON MC_CASHIER_SESSION_ID  = CS_SESSION_ID     ");
            _sb.AppendLine("      WHERE   CS_SESSION_ID = @pCashierSessionId                              ");
            _sb.AppendLine("   GROUP BY   MC_CASHIER_ID, CT_NAME, MC_DATETIME, MC_STATUS                  ");
            _sb.AppendLine("            , MC_EXTRACTION_DATETIME, MC_COLLECTION_ID                        ");
            _sb.AppendLine("            , MC_EXPECTED_COIN_AMOUNT, MC_COLLECTED_COIN_AMOUNT               ");
            _sb.AppendLine("            , MC_WORKING_DAY                                                  ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
              // SessionId is not validated in this branch. A value that matches no session simply
              // reaches the zero-rows path below.
              _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = SessionId;

              using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
              {
                _db_trx.Fill(_sql_da, _data_table);
              }
            }

          }

          // Reached both when the query matched nothing and when OperationType selected neither
          // branch.
          if (_data_table.Rows.Count <= 0)
          {
            if (OperationType == CageOperationType.CollectGamingTable)
            {
              // For gaming table collections, the stacker and floor are cleared so values from an
              // earlier read do not remain. The other fields keep whatever they held before.
              m_type_new_collection.stacker_id = 0;
              m_type_new_collection.floor_id = null;
            }
            Log.Message("ReadTheoreticalCollectionNewMode --> Query returns 0 rows SessionId [" + SessionId + "]");
            return false;
          }

          // A NULL in the id, sum and count columns (0, 4 to 7) becomes 0. A NULL in the date,
          // name, collection id and stacker columns instead leaves the previous value in
          // m_type_new_collection.
          if (_data_table.Rows[0][0] != DBNull.Value)
          {
            m_type_new_collection.terminal_id = Convert.ToInt32(_data_table.Rows[0][0]);
          }
          else
          {
            m_type_new_collection.terminal_id = 0;
          }

          // Column 7 holds the expected bill amount and column 5 the expected ticket amount.
          // Columns 6 and 4 hold the matching counts.
          if (_data_table.Rows[0][7] != DBNull.Value)
          {
            m_type_new_collection.theoretical_bills_sum = Convert.ToDecimal(_data_table.Rows[0][7]);
          }
          else
          {
            m_type_new_collection.theoretical_bills_sum = 0;
          }

          if (_data_table.Rows[0][5] != DBNull.Value)
          {
            m_type_new_collection.theoretical_ticket_sum = Convert.ToDecimal(_data_table.Rows[0][5]);
          }
          else
          {
            m_type_new_collection.theoretical_ticket_sum = 0;
          }

          if (_data_table.Rows[0][6] != DBNull.Value)
          {
            m_type_new_collection.theoretical_bills_count = Convert.ToInt32(_data_table.Rows[0][6]);
          }
          else
          {
            m_type_new_collection.theoretical_bills_count = 0;
          }

          if (_data_table.Rows[0][4] != DBNull.Value)
          {
            m_type_new_collection.theoretical_ticket_count = Convert.ToInt32(_data_table.Rows[0][4]);
          }
          else
          {
            m_type_new_collection.theoretical_ticket_count = 0;
          }

          if (_data_table.Rows[0][2] != DBNull.Value)
          {
            m_type_new_collection.insertion_date = Convert.ToDateTime(_data_table.Rows[0][2]);
          }
          if (_data_table.Rows[0][3] != DBNull.Value)
          {
            m_type_new_collection.extraction_date = Convert.ToDateTime(_data_table.Rows[0][3]);
          }
          // MC_WORKING_DAY is read as an eight-digit yyyyMMdd text. It is parsed only when its
          // numeric value is positive, so a stored 0 leaves working_day unchanged.
          if (_data_table.Rows[0][18] != DBNull.Value && Convert.ToInt32(_data_table.Rows[0][18]) > 0)
          {
            m_type_new_collection.working_day = DateTime.ParseExact((String)_data_table.Rows[0][18], "yyyyMMdd", CultureInfo.InvariantCulture);
          }
          if (_data_table.Rows[0][1] != DBNull.Value)
          {
            m_type_new_collection.terminal_name = Convert.ToString(_data_table.Rows[0][1]);
          }

          if (_data_table.Rows[0][8] != DBNull.Value)
          {
            m_type_new_collection.money_collection_id = Convert.ToInt64(_data_table.Rows[0][8]);
          }

          if (_data_table.Rows[0][10] != DBNull.Value)
          {
            m_type_new_collection.stacker_id = Convert.ToInt32(_data_table.Rows[0][10]);
          }


          // In the terminal query, column 12 is the terminal's coin collection flag. In the
          // cashier query, it is the expected coin amount, so Convert.ToBoolean yields true for
          // any nonzero amount.
          if (_data_table.Rows[0][12] != DBNull.Value)
          {
            m_type_new_collection.is_coin_collection_enabled = Convert.ToBoolean(_data_table.Rows[0][12]);

            // When the flag is off, a positive expected coin amount at column 11 still turns coin
            // collection on. For example, 0 with 12.50 gives true, while 0 with 0 stays false.
            if (!m_type_new_collection.is_coin_collection_enabled && DBNull.Value != _data_table.Rows[0][11])
            {
              m_type_new_collection.is_coin_collection_enabled = (Convert.ToInt32(_data_table.Rows[0][11]) > 0);
            }

            // Si está habilitado gamingHall y la recaudacion no es de coins, comprobamos si se setteo el importe de coins
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && !m_type_new_collection.is_coin_collection_enabled)
            {
              // In gaming hall mode, a positive collected coin amount (column 17) is a third way
              // to turn coin collection on. This is checked only when the first two checks left it
              // off.
              m_type_new_collection.is_coin_collection_enabled = (Convert.ToInt32(_data_table.Rows[0][17]) > 0);
            }
          }

          // Column 13 is the cashier id. In CountR mode it is taken only when TerminalCashierID is
          // still 0. Outside CountR mode it always overwrites.
          if (_data_table.Rows[0][13] != DBNull.Value)
          {
            // In CountR mode, the cashier's information has priority, because the cash desk of the CountR, hasn't a provider.
            if (!IsCountR || TerminalCashierID == 0)
            {
              TerminalCashierID = Convert.ToInt32(_data_table.Rows[0][13]);
            }
          }

          // In the cashier query this is the SessionId passed in. In the terminal queries it is
          // the session stored on the collection row.
          if (_data_table.Rows[0][14] != DBNull.Value)
          {
            CashierSessionId = Convert.ToInt64(_data_table.Rows[0][14]);
          }

          // TerminalIsoCode starts from the national currency on every call. Only a gaming table
          // collection with floor dual currency enabled and a non-NULL column 15 replaces it.
          TerminalIsoCode = CurrencyExchange.GetNationalCurrency();

          if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() &&
              OperationType == CageOperationType.CollectGamingTable)
          {
            if (_data_table.Rows[0][15] != DBNull.Value)
            {
              TerminalIsoCode = Convert.ToString(_data_table.Rows[0][15]);
            }
          }

          // The cashier query returns NULL here, so floor_id keeps its previous value for those
          // operations.
          if (_data_table.Rows[0][16] != DBNull.Value)
          {
            m_type_new_collection.floor_id = (String)_data_table.Rows[0][16];
          }

          // Runs on the still-open transaction, after all header fields are set. A failure returns
          // false before Commit.
          if (!this.ReadCollectionDetailsEditionMode(_db_trx.SqlTransaction))
          {
            return false;
          }

          _db_trx.Commit();
          return true;
        }
      }
      catch (Exception _ex)
      {
        // Any exception, including a failed conversion or parse of a column above, is logged and
        // turns into a false result without a commit.
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Read Theoretical Details
    /// </summary>
    /// <param name="StackerCollectionId">Money collection id</param>
    /// <param name="DbTrx">Open database transaction</param>
    private Boolean ReadCollectionDetails(Int64 StackerCollectionId, DB_TRX DbTrx)
    {
      // The detail list is replaced before the query runs. A failed query therefore leaves it
      // empty, or holding only the rows processed before the failure.
      m_type_new_collection.collection_details = new List<global::NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS>();
      Boolean _success;
      StringBuilder _sb;
      DataTable _data_table;
      Int32 _order_num;
      String _and_where;

      _success = true;

      _sb = new StringBuilder();
      _data_table = new DataTable();
      _order_num = 0;
      _and_where = "";

      // _and_where narrows only the ticket half of the query. For operation types not listed here
      // (for example ToCashier or ToTerminal), it stays empty and every ticket of the collection
      // is kept.
      if (this.OperationType == CageOperationType.CollectGamingTable)
      {
        _and_where = " WHERE  TI_MONEY_COLLECTION_ID = @pStackerCollectionId  OR TI_COLLECTED_MONEY_COLLECTION = @pStackerCollectionId ";
      }
      else if (this.OperationType == CageOperationType.FromCashier
            || this.OperationType == CageOperationType.FromTerminal
            || this.OperationType == CageOperationType.CloseStock
            || this.OperationType == CageOperationType.OpenStock
            || this.OperationType == CageOperationType.FromGamingHallCashDesk
            || this.OperationType == CageOperationType.FromGamingHall
            || this.OperationType == CageOperationType.FromCashDeskToGamingHall)
      {
        // The ticket half joins to #TICKETS_TEMP, which already holds only tickets tied to this
        // collection. So the movement condition can only narrow that set, never add tickets from
        // elsewhere.
        _and_where = "WHERE TI_CAGE_MOVEMENT_ID = @pCageMovementId ";
        if (!m_is_fill_out_movement)
        {
          // Unless this is a fill-out movement, the filter also keeps tickets that were issued
          // into this collection but collected into a different one, or into none.
          _and_where += " OR (TI_MONEY_COLLECTION_ID = @pStackerCollectionId  AND (TI_COLLECTED_MONEY_COLLECTION <> @pStackerCollectionId       OR TI_COLLECTED_MONEY_COLLECTION IS NULL) )";
        }
      }

      // #TICKETS_TEMP holds every ticket whose issuing or collecting collection is this one,
      // together with the terminal of its last action.
      _sb.AppendLine(" SELECT   TI_TICKET_ID TICKET_ID, TI_LAST_ACTION_TERMINAL_ID                                  ");
      _sb.AppendLine("   INTO   #TICKETS_TEMP                                          ");
      _sb.AppendLine("   FROM   TICKETS                                                ");
      _sb.AppendLine("  WHERE   TI_MONEY_COLLECTION_ID = @pStackerCollectionId         ");
      _sb.AppendLine("     OR   TI_COLLECTED_MONEY_COLLECTION = @pStackerCollectionId  ");
      // #TERMINALS_TEMP holds the base names of those terminals. A terminal appears once for each
      // temp ticket that points to it.
      _sb.AppendLine("  SELECT TE_TERMINAL_ID, TE_BASE_NAME                                       ");
      _sb.AppendLine("  INTO #TERMINALS_TEMP                                                      ");
      _sb.AppendLine("  FROM TERMINALS                                                            ");
      _sb.AppendLine("  INNER JOIN #TICKETS_TEMP ON TE_TERMINAL_ID = TI_LAST_ACTION_TERMINAL_ID  ");
      // Ticket rows get ORDER_NUM 0 and denomination rows get 1, so ORDER BY places all tickets
      // first.
      _sb.AppendLine("  SELECT   0 AS ORDER_NUM                                               ");
      _sb.AppendLine("         , TI_MONEY_COLLECTION_ID                                       ");

      // This condition must match the one guarding the parameter binding further down. If the CASE
      // below is emitted without @pTerminalISOCode and @pNationalCurrency bound, the command
      // fails.
      if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() ||
          Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabledLKT())
      {
        // The CASE uses the amount in the terminal's currency when it can. A national-currency
        // terminal falls back to TI_AMOUNT when TI_AMT1 is NULL or TI_CUR1 differs. A
        // foreign-currency terminal gets 0 in those cases, and otherwise TI_AMT1.
        if (this.OperationType == CageOperationType.CollectGamingTable)
        {
          // I didn't use isonationalcurrency, because can't read the AUX currency at this point.
          _sb.AppendLine("              , CASE WHEN TI_AMT1 IS NULL AND @pTerminalISOCode = @pNationalCurrency THEN TI_AMOUNT    ");
          _sb.AppendLine("                    WHEN TI_AMT1 IS NULL AND @pTerminalISOCode <> @pNationalCurrency THEN 0           ");
          _sb.AppendLine("                    WHEN TI_CUR1 <> @pTerminalISOCode AND @pTerminalISOCode = @pNationalCurrency    THEN TI_AMOUNT   ");
          _sb.AppendLine("                    WHEN TI_CUR1 <> @pTerminalISOCode AND @pTerminalISOCode <> @pNationalCurrency   THEN 0           ");
          _sb.AppendLine("                    ELSE TI_AMT1                                                                      ");
          _sb.AppendLine("               END AS TI_AMOUNT                                                                       ");
        }
        else
        {
          _sb.AppendLine("               , TI_AMOUNT                       AS TI_AMOUNT                      ");
        }
      }
      else
      {
        _sb.AppendLine("               , TI_AMOUNT                       AS TI_AMOUNT                      ");
      }
      // The NULL and empty placeholders keep the ticket half column-aligned with the two
      // denomination halves, which the UNION requires.
      _sb.AppendLine("         , NULL AS DENOMINATION                                         ");
      _sb.AppendLine("         , NULL AS REAL_AMOUNT                                          ");
      _sb.AppendLine("         , NULL AS THEO_AMOUNT                                          ");
      _sb.AppendLine("         , NULL AS REAL_THEO_DIFFERENCE                                 ");
      _sb.AppendLine("         , TI_FORMATTED_TICKET_NUMBER                                   "); // 7
      // The validation number is stored encrypted and is returned decrypted through the database
      // function dbo.Decrypt.
      _sb.AppendLine("         , dbo.Decrypt(TI_VALIDATION_NUMBER)                            ");
      _sb.AppendLine("         , TI_COLLECTED_MONEY_COLLECTION                                "); // 9
      _sb.AppendLine("         , TI_VALIDATION_TYPE                                           "); // 10
      _sb.AppendLine("         , TI_CAGE_MOVEMENT_ID                                          "); // 11
      // Ticket rows always carry TYPE 99, the same value the denomination half gives to
      // non-positive face values.
      _sb.AppendLine("         , 99 AS TYPE                                                   "); // 12
      _sb.AppendLine("         , TI_AMT0 AS TI_AMOUNT_ISSUE                                   "); // 13
      _sb.AppendLine("         , TI_CUR0 AS TI_CURRENCY_ISSUE                                 "); // 14
      _sb.AppendLine("         , TI_TICKET_ID                                                 "); // 15
      // Tickets whose last-action terminal is not in #TERMINALS_TEMP get an empty terminal name
      // rather than NULL.
      _sb.AppendLine("         , ISNULL(TE_BASE_NAME, '') TI_TERMINAL_EXPECTED             "); // 16
      _sb.AppendLine("         , TI_STATUS                                                    "); // 17
      _sb.AppendLine("    FROM   #TICKETS_TEMP T                                              ");
      _sb.AppendLine("INNER JOIN TICKETS TI ON T.TICKET_ID = TI.TI_TICKET_ID                  ");
      // Because #TERMINALS_TEMP can repeat a terminal, this LEFT JOIN can repeat a ticket row. The
      // UNION that follows folds those identical rows back into one.
      _sb.AppendLine("LEFT JOIN #TERMINALS_TEMP ON TE_TERMINAL_ID = TI.TI_LAST_ACTION_TERMINAL_ID                 ");
      // An empty _and_where leaves the ticket half unfiltered beyond the temp-table join.
      _sb.AppendLine(_and_where);
      // The plain UNION removes duplicate rows across the ticket half and the
      // MONEY_COLLECTION_DETAILS half. Identical detail rows would be merged as well.
      _sb.AppendLine("     UNION                                                                ");
      _sb.AppendLine("    SELECT   1 AS ORDER_NUM                                               ");
      _sb.AppendLine("           , MCD_COLLECTION_ID                                            ");
      _sb.AppendLine("           , NULL                                                         ");
      _sb.AppendLine("           , MCD_FACE_VALUE                                               ");
      // For the face value -50 row, the collected, expected and difference columns come from the
      // collection's coin amounts instead of the note counts. For example, 30 collected against 35
      // expected gives -5.
      _sb.AppendLine("           , CASE WHEN MCD_FACE_VALUE = -50 THEN MC_COLLECTED_COIN_AMOUNT  ELSE MCD_NUM_COLLECTED END AS  MCD_NUM_COLLECTED");
      _sb.AppendLine("           , CASE WHEN MCD_FACE_VALUE = -50 THEN MC_EXPECTED_COIN_AMOUNT  ELSE MCD_NUM_EXPECTED END AS  MCD_NUM_EXPECTED");
      _sb.AppendLine("           , CASE WHEN MCD_FACE_VALUE = -50 THEN MC_COLLECTED_COIN_AMOUNT - MC_EXPECTED_COIN_AMOUNT ");
      _sb.AppendLine("             ELSE   MCD_NUM_COLLECTED -  MCD_NUM_EXPECTED END      AS REAL_THEO_DIFFERENCE ");
      _sb.AppendLine("           , ''                                                          ");
      _sb.AppendLine("           , ''                                                          ");
      _sb.AppendLine("           , NULL                                                         ");
      _sb.AppendLine("           , NULL                                                         ");
      _sb.AppendLine("           , NULL                                                         ");
      // Positive face values take their cage currency type, with NULL read as 0. Every other face
      // value gets TYPE 99.
      _sb.AppendLine("           , CASE WHEN MCD_FACE_VALUE > 0 THEN ISNULL(MCD_CAGE_CURRENCY_TYPE,0) ELSE 99 END AS TYPE ");
      _sb.AppendLine("           , NULL                                                         ");
      _sb.AppendLine("           , NULL                                                         ");
      _sb.AppendLine("           , 0                                                            ");
      _sb.AppendLine("           , ''                                                           ");
      _sb.AppendLine("           , ''                                                           ");
      _sb.AppendLine("      FROM   MONEY_COLLECTION_DETAILS                                     ");
      _sb.AppendLine("INNER JOIN   MONEY_COLLECTIONS                                            ");
      _sb.AppendLine("        ON   MCD_COLLECTION_ID = MC_COLLECTION_ID                         ");
      _sb.AppendLine("     WHERE   MCD_COLLECTION_ID = @pStackerCollectionId                    ");
      // UNION ALL appends the cashier terminal money rows without removing duplicates. This is the
      // last set operation, applied to the already-merged first two halves.
      _sb.AppendLine("UNION ALL                                                                 ");
      _sb.AppendLine("SELECT   1 AS ORDER_NUM                                                   ");
      _sb.AppendLine("         , MC_COLLECTION_ID                                               ");
      _sb.AppendLine("         , NULL                                                           ");
      // These rows report the expected quantity with zero collected. For example, CTM_QUANTITY 4
      // gives a difference of -4.
      _sb.AppendLine("         , CTM_DENOMINATION                                               ");
      _sb.AppendLine("         , 0 MCD_NUM_COLLECTED                                            ");
      _sb.AppendLine("         , CTM_QUANTITY AS  MCD_NUM_EXPECTED                              ");
      _sb.AppendLine("         , 0 - CTM_QUANTITY AS REAL_THEO_DIFFERENCE                       ");
      _sb.AppendLine("         , ''                                                             ");
      _sb.AppendLine("         , ''                                                             ");
      _sb.AppendLine("         , NULL                                                           ");
      _sb.AppendLine("         , NULL                                                           ");
      _sb.AppendLine("         , NULL                                                           ");
      _sb.AppendLine("         , 0                                                              ");
      _sb.AppendLine("         , NULL                                                           ");
      _sb.AppendLine("         , NULL                                                           ");
      _sb.AppendLine("         , 0                                                              ");
      _sb.AppendLine("         , ''                                                             ");
      _sb.AppendLine("         , ''                                                             ");
      _sb.AppendLine("FROM   MONEY_COLLECTIONS                                                  ");
      _sb.AppendLine("INNER JOIN CASHIER_TERMINAL_MONEY                                         ");
      // Cashier terminal money rows are added only for denominations that have no detail row in
      // this collection, so a denomination never appears from both sources. They carry zero
      // collected, so the difference is the negated expected quantity.
      _sb.AppendLine("\t\tON CTM_MONEY_COLLECTION_ID=MC_COLLECTION_ID                           ");
      _sb.AppendLine("\t\tAND CTM_DENOMINATION NOT IN                                           ");
      _sb.AppendLine("              (SELECT MCD_FACE_VALUE FROM MONEY_COLLECTION_DETAILS WHERE MCD_COLLECTION_ID = @pStackerCollectionId) ");
      _sb.AppendLine("     WHERE   MC_COLLECTION_ID = @pStackerCollectionId                     ");
      // Only ORDER_NUM is sorted, so the order of rows within the ticket group or within the
      // denomination group is left to the server.
      _sb.AppendLine("  ORDER BY   ORDER_NUM                                                    ");
      // The temp tables are dropped in the same batch, after the final SELECT has produced its
      // rows.
      _sb.AppendLine("  DROP TABLE #TICKETS_TEMP                                                      ");
      _sb.AppendLine("  DROP TABLE #TERMINALS_TEMP                                                   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), DbTrx.SqlTransaction.Connection, DbTrx.SqlTransaction))
        {
          // The same collection id feeds every part of the batch: the temp tables, the ticket
          // filter and both denomination halves.
          _cmd.Parameters.Add("@pStackerCollectionId", SqlDbType.BigInt).Value = StackerCollectionId;
          // MovementID is bound on every call. It is referenced only when _and_where contains the
          // cage movement condition.
          _cmd.Parameters.Add("@pCageMovementId", SqlDbType.BigInt).Value = MovementID;

          if (Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled() ||
              Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabledLKT())
          {
            if (this.OperationType == CageOperationType.CollectGamingTable)
            {
              // TerminalIsoCode is whatever this instance currently holds, and
              // ReadTheoreticalCollectionNewMode is one place that sets it. It has to be set
              // before this query runs.
              _cmd.Parameters.Add("@pTerminalISOCode", SqlDbType.NVarChar).Value = TerminalIsoCode;
              _cmd.Parameters.Add("@pNationalCurrency", SqlDbType.NVarChar).Value = CurrencyExchange.GetNationalCurrency();
            }
          }

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            DbTrx.Fill(_sql_da, _data_table);
          }
        }

        // Each row receives its zero-based position in the sorted result, so ticket rows take the
        // lowest indexes.
        foreach (DataRow _row in _data_table.Rows)
        {
          FillTheoreticalDetails(_order_num, _row);
          _order_num++;
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and the result becomes false. Any rows already handed to
        // FillTheoreticalDetails before the failure stay where that method put them.
        Log.Exception(_ex);
        _success = false;
      }

      return _success;
    }

    #endregion Private Methods
  }
}
