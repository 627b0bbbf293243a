/*
 * Reads a money collection's ticket and denomination detail rows for editing, reverses or applies
 * cage stock changes, and records cage movement status changes. ReadCollectionDetailsEditionMode
 * builds one SQL batch whose result rows go, in order, to FillTheoreticalDetailsInEditMode, and
 * FillTableCurrenciesForCancel merges per-denomination or per-ticket details into the shared
 * TableCurrencies table. UpdateCageStockWhenCancel walks the non-empty TableCurrencies rows and
 * hands each one to UpdateCageStock, which chooses the quantity and its sign from OperationType
 * and the cancel flag. Most methods run on a caller-supplied SqlTransaction, log exceptions and
 * report failure as false instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WELVOLIA.Common.TITO;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common.GamingHall;
using CageStock = WELVOLIA.Common.MexicoRoute.CageStock;
using WELVOLIA.Common.GamingHall.GamificationStrategies;

namespace WELVOLIA.Common
{
  public partial class Cage_gui
  {

    /// <summary>
    /// Builds and runs one batch that stages ticket rows (TYPE 0) and, for gaming tables,
    /// denomination rows (TYPE 2) into #TMP. For gaming tables it also adds every currency
    /// denomination not already staged, plus one TYPE 3 row. Each result row goes to
    /// FillTheoreticalDetailsInEditMode with a zero-based running index, in result order. Returns
    /// true on success or when reading is skipped, and false after logging an exception.
    /// </summary>
    private bool ReadCollectionDetailsEditionMode(SqlTransaction Trx)
    {
      // When filling out a movement and the cashier tickets-collection parameter is off, nothing
      // is read and the call counts as a success.
      if (m_is_fill_out_movement && !GeneralParam.GetBoolean("TITO", "Cashier.TicketsCollection"))
        return true;

      StringBuilder _sb;
      DataTable _dt_cage_denominations;
      Int32 _rows_index;
      String _where;
      String _where_tick;

      _where = "";
      _where_tick = "";
      _sb = new StringBuilder();
      _dt_cage_denominations = new DataTable();
      _rows_index = 0;

      // A positive collection id filters by that collection, where a ticket matches if it was
      // either issued into or collected by it. Otherwise the filter falls back to the cashier
      // session through the joined MONEY_COLLECTIONS columns.
      if (m_type_new_collection.money_collection_id > 0)
      {
        _where = "MC_COLLECTION_ID = @pCollectionId";
        _where_tick = "(TI_COLLECTED_MONEY_COLLECTION = @pCollectionId OR TI_MONEY_COLLECTION_ID = @pCollectionId)";
      }
      else
      {
        _where = "MC_CASHIER_SESSION_ID = @pSessionId";
        _where_tick = "MC_CASHIER_SESSION_ID = @pSessionId";
      }

      // Every UNION leg below must keep the same 14 columns in the same order as this ticket
      // select. UNION matches columns by position, and the column names of #TMP come from this
      // first leg only.
      _sb.AppendLine("    SELECT   X.*                                                                   ");
      _sb.AppendLine(" INTO #TMP ");
      _sb.AppendLine(" FROM ( ");

      _sb.AppendLine(" SELECT 0 AS TYPE ");
      _sb.AppendLine(" , dbo.Decrypt(TI_VALIDATION_NUMBER) AS TI_VALIDATION_NUMBER ");

      // With dual currency on a gaming table, the ticket amount is picked per row. A null TI_AMT1,
      // or a TI_CUR1 that differs from the terminal code, gives TI_AMOUNT when the terminal uses
      // the national currency and 0 otherwise. Any other row gives TI_AMT1. Example: TI_CUR1 equal
      // to the terminal code with TI_AMT1 = 50 gives 50.
      if ((CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT()) && this.OperationType == CageOperationType.FromGamingTable)
      {
        _sb.AppendLine(" , CASE WHEN TI_AMT1 IS NULL AND @pTerminalISOCode = @pNationalCurrency THEN TI_AMOUNT ");
        _sb.AppendLine(" WHEN TI_AMT1 IS NULL AND @pTerminalISOCode <> @pNationalCurrency THEN 0 ");
        _sb.AppendLine(" WHEN TI_CUR1 <> @pTerminalISOCode AND @pTerminalISOCode = @pNationalCurrency THEN TI_AMOUNT ");
        _sb.AppendLine(" WHEN TI_CUR1 <> @pTerminalISOCode AND @pTerminalISOCode <> @pNationalCurrency THEN 0 ");
        _sb.AppendLine(" ELSE TI_AMT1 ");
        _sb.AppendLine(" END AS TI_AMOUNT ");
      }
      else
      {
        _sb.AppendLine(" , TI_AMOUNT AS TI_AMOUNT ");
      }

      _sb.AppendLine(" , NULL AS CTM_DENOMINATION ");
      _sb.AppendLine(" , NULL AS CTM_QUANTITY ");
      _sb.AppendLine(" , TI_MONEY_COLLECTION_ID AS TI_MONEY_COLLECTION_ID ");
      _sb.AppendLine(" , TI_VALIDATION_TYPE AS TI_VALIDATION_TYPE ");
      _sb.AppendLine(" , TI_TICKET_ID AS ID ");
      _sb.AppendLine(" , TI_COLLECTED_MONEY_COLLECTION AS TI_COLLECTED_MONEY_COLLECTION ");
      _sb.AppendLine(" , TI_TYPE_ID AS TI_TICKET_TYPE ");
      _sb.AppendLine(" , TI_STATUS AS TICKET_STATUS ");
      _sb.AppendLine(" , TI_CAGE_MOVEMENT_ID AS TI_CAGE_MOVEMENT_ID ");
      _sb.AppendLine(" , TI_AMT0 AS TI_AMT0 ");
      _sb.AppendLine(" , TI_CUR0 AS TI_CUR0 ");
      _sb.AppendLine(" FROM TICKETS ");
      _sb.AppendLine(" INNER JOIN MONEY_COLLECTIONS ON TI_MONEY_COLLECTION_ID = MC_COLLECTION_ID ");
      _sb.AppendLine(" OR TI_COLLECTED_MONEY_COLLECTION = MC_COLLECTION_ID ");
      _sb.AppendLine(" WHERE " + _where_tick + "");

      // For terminal and cashier collections, the ticket select leaves out tickets already
      // collected by this collection, tickets already tied to this movement, and tickets last
      // changed after the movement date. @pCageMovementDate is bound only in this case.
      if (this.OperationType == CageOperationType.FromTerminal || this.OperationType == CageOperationType.FromCashier)
      {
        _sb.AppendLine(" AND (TI_COLLECTED_MONEY_COLLECTION IS NULL OR TI_COLLECTED_MONEY_COLLECTION <> MC_COLLECTION_ID) ");
        _sb.AppendLine(" AND (TI_CAGE_MOVEMENT_ID IS NULL OR TI_CAGE_MOVEMENT_ID <> @pMovementId) ");
        _sb.AppendLine(" AND TI_LAST_ACTION_DATETIME <= @pCageMovementDate ");
      }
      else if (this.OperationType == CageOperationType.FromGamingTable)
      {
        
        // For gaming tables, denomination rows are appended to #TMP with TYPE 2 and all
        // ticket-only columns set to NULL.
        _sb.AppendLine(" UNION ");

        // The denomination source depends on the mode. Outside promobox or acceptor mode, rows
        // come from CASHIER_TERMINAL_MONEY for the collected collection or from rows with no
        // collection. In that mode, TERMINAL_MONEY is grouped by amount for the session, and each
        // distinct amount becomes a denomination whose quantity is its row count.
        if (!IsPromoboxOrAcceptor())
        {
          _sb.AppendLine(" SELECT 2 AS TIPO ");
          _sb.AppendLine(" , NULL AS NULL1 ");
          _sb.AppendLine(" , NULL AS NULL2 ");
          _sb.AppendLine(" , CTM_DENOMINATION AS CTM_DENOMINATION ");
          _sb.AppendLine(" , CTM_QUANTITY AS CTM_QUANTITY ");
          _sb.AppendLine(" , NULL AS NULL3 ");
          _sb.AppendLine(" , NULL AS TI_VALIDATION_TYPE ");
          _sb.AppendLine(" , NULL AS NULL0 ");
          _sb.AppendLine(" , NULL AS NULL4 ");
          _sb.AppendLine(" , NULL AS NULL5 ");
          _sb.AppendLine(" , NULL AS NULL6 ");
          _sb.AppendLine(" , NULL AS NULL7 ");
          _sb.AppendLine(" , NULL AS NULL8 ");
          _sb.AppendLine(" , NULL AS NULL9 ");
          _sb.AppendLine("          FROM   CASHIER_TERMINAL_MONEY                                            ");
          _sb.AppendLine("     LEFT JOIN   MONEY_COLLECTIONS ON  CTM_MONEY_COLLECTION_ID = MC_COLLECTION_ID  ");
          _sb.AppendLine("         WHERE   (" + _where + "");
          _sb.AppendLine("           AND   MC_STATUS = @pStatus)                                             ");
          _sb.AppendLine("            OR   CTM_MONEY_COLLECTION_ID IS NULL                                   ");
          _sb.AppendLine("      GROUP BY   CTM_DENOMINATION, CTM_QUANTITY, CTM_MONEY_COLLECTION_ID           ");
        }
        else
        {
          // Example: three TERMINAL_MONEY rows of 20 and one of 50 in the session give two rows,
          // (20, 3) and (50, 1).
          _sb.AppendLine("        SELECT   2                       AS TIPO                                   ");
          _sb.AppendLine("               , NULL                    AS NULL1                                  ");
          _sb.AppendLine("               , NULL                    AS NULL2                                  ");
          _sb.AppendLine("               , TM_AMOUNT               AS CTM_DENOMINATION                       ");
          _sb.AppendLine("               , COUNT(TM_AMOUNT)        AS CTM_QUANTITY                           ");
          _sb.AppendLine("               , NULL                    AS NULL3                                  ");
          _sb.AppendLine("               , NULL                    AS TI_VALIDATION_TYPE                     ");
          _sb.AppendLine("               , NULL                    AS NULL0                                  ");
          _sb.AppendLine("               , NULL                    AS NULL4                                  ");
          _sb.AppendLine("               , NULL                    AS NULL5                                  ");
          _sb.AppendLine("               , NULL                    AS NULL6                                  ");
          _sb.AppendLine("               , NULL                    AS NULL7                                  ");
          _sb.AppendLine("               , NULL                    AS NULL8                                  ");
          _sb.AppendLine("               , NULL                    AS NULL9                                  ");
          _sb.AppendLine("          FROM   TERMINAL_MONEY                                                    ");
          _sb.AppendLine("         WHERE  (TM_CASHIER_SESSION_ID = @pSessionId)                              ");
          _sb.AppendLine("      GROUP BY   TM_AMOUNT                                                         ");
        }

      }

      _sb.AppendLine(" ) AS X ");
      _sb.AppendLine(" SELECT * ");
      _sb.AppendLine(" FROM #TMP ");

      // For gaming tables, each configured denomination of the terminal currency that has no
      // staged row is added with a null quantity, so the full denomination list can be shown.
      if (this.OperationType == CageOperationType.FromGamingTable)
      {
        _sb.AppendLine(" UNION ALL ");
        _sb.AppendLine(" SELECT 2 AS TIPO ");
        _sb.AppendLine(" , NULL AS NULL1 ");
        _sb.AppendLine(" , NULL AS NULL2 ");
        _sb.AppendLine(" , CUD_DENOMINATION AS CTM_DENOMINATION ");
        _sb.AppendLine(" , NULL AS CTM_QUANTITY ");
        _sb.AppendLine(" , NULL AS NULL3 ");
        _sb.AppendLine(" , NULL AS TI_VALIDATION_TYPE ");
        _sb.AppendLine(" , NULL AS NULL0 ");
        _sb.AppendLine(" , NULL AS NULL4 ");
        _sb.AppendLine(" , NULL AS NULL5 ");
        _sb.AppendLine(" , NULL AS NULL6 ");
        _sb.AppendLine(" , NULL AS NULL7 ");
        _sb.AppendLine(" , NULL AS NULL8 ");
        _sb.AppendLine(" , NULL AS NULL9 ");
        _sb.AppendLine(" FROM CURRENCY_DENOMINATIONS ");
        _sb.AppendLine(" WHERE CUD_ISO_CODE = @pTerminalISOCode ");
        _sb.AppendLine(" AND CUD_DENOMINATION NOT IN( ");
        // ISNULL turns null staged denominations, such as those of ticket rows, into 0. A NULL
        // inside a NOT IN list makes the test unknown for every row, which would return no
        // denominations at all.
        _sb.AppendLine(" SELECT ISNULL(CTM_DENOMINATION,0) ");
        _sb.AppendLine(" FROM #TMP) ");
        _sb.AppendLine(" UNION                                                                            ");
        // One TYPE 3 row carries the collection's expected coin amount in the third column, under
        // the ticket amount's position, with a fixed denomination of -50.
        _sb.AppendLine("   SELECT   3                               AS TYPE                               ");
        _sb.AppendLine("          , NULL                            AS NULL1                              ");
        _sb.AppendLine("          , MC_expected_coin_amount         AS MC_AMOUNT                          ");
        _sb.AppendLine("          , -50                             AS CTM_DENOMINATION                   ");
        _sb.AppendLine("          , NULL                            AS NULL2                              ");
        _sb.AppendLine("          , NULL                            AS NULL3                              ");
        _sb.AppendLine("          , NULL   AS NULL4                                                       ");
        _sb.AppendLine("          , NULL   AS NULL5                                                       ");
        _sb.AppendLine("          , NULL   AS NULL6                                                       ");
        _sb.AppendLine("          , NULL   AS NULL7                                                       ");
        _sb.AppendLine("          , NULL   AS NULL8                                                       ");
        _sb.AppendLine("          , NULL   AS NULL9                                                       ");
        _sb.AppendLine("          , NULL   AS NULL10                                                      ");
        _sb.AppendLine("          , NULL   AS NULL11                                                      ");
        _sb.AppendLine("     FROM   MONEY_COLLECTIONS                                                     ");
        _sb.AppendLine("    WHERE   MC_COLLECTION_ID = @pCollectionId");
        _sb.AppendLine("  ORDER BY   CTM_DENOMINATION");
      }

      // The temporary table is dropped in the same batch, after the final select has read it.
      _sb.AppendLine(" DROP TABLE #TMP ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStackerId", SqlDbType.BigInt).Value = m_type_new_collection.stacker_id;
          _sql_cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = m_type_new_collection.money_collection_id;

          // The session parameter is m_session_id normally, and CashierSessionId in promobox or
          // acceptor mode, matching the TERMINAL_MONEY filter above.
          if (!IsPromoboxOrAcceptor())
          {
            _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = m_session_id;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          }

          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Bit).Value = TITO_MONEY_COLLECTION_STATUS.COLLECTED;

          // @pNationalCurrency is bound only when the dual-currency CASE expression was added.
          // Otherwise @pTerminalISOCode falls back to the regional currency code, which the
          // denomination filter still uses.
          if ((CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT()) && this.OperationType == CageOperationType.FromGamingTable)
          {
            _sql_cmd.Parameters.Add("@pTerminalISOCode", SqlDbType.VarChar).Value = TerminalIsoCode;
            _sql_cmd.Parameters.Add("@pNationalCurrency", SqlDbType.VarChar).Value = CurrencyExchange.GetNationalCurrency();
          }
          else
          {
            _sql_cmd.Parameters.Add("@pTerminalISOCode", SqlDbType.VarChar).Value = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
          }

          if (this.OperationType == CageOperationType.FromTerminal || this.OperationType == CageOperationType.FromCashier)
          {
            _sql_cmd.Parameters.Add("@pCageMovementDate", SqlDbType.DateTime).Value = m_movement_datetime;
          }

          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovementID;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_dt_cage_denominations);
          }
        }

        // The row index follows the order of the result set, so any change to the ORDER BY or to
        // the union legs changes which index each row receives.
        foreach (DataRow _dr in _dt_cage_denominations.Rows)
        {
          FillTheoreticalDetailsInEditMode(_rows_index, _dr);

          _rows_index = _rows_index + 1;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns true only when the movement exists with status OK, OK with amount imbalance, or OK
    /// with denomination imbalance. It runs in its own DB_TRX rather than a caller's transaction.
    /// An exception is logged and gives false, and a missing or non-matching movement logs a
    /// warning and gives false.
    /// </summary>
    public Boolean CheckStatusForCancel(Int64 MovID)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT    CGM_STATUS ");
      _sb.AppendLine("  FROM    CAGE_MOVEMENTS ");
      _sb.AppendLine(" WHERE    CGM_MOVEMENT_ID = @pMovementId ");
      _sb.AppendLine("   AND   (CGM_STATUS = @pOk");
      _sb.AppendLine("    OR    CGM_STATUS = @pOkAmountImbalance");
      _sb.AppendLine("    OR    CGM_STATUS = @pOkDenominationImbalance)");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovID;
            _sql_cmd.Parameters.Add("@pOk", SqlDbType.Int).Value = (int)CageStatus.OK;
            _sql_cmd.Parameters.Add("@pOkAmountImbalance", SqlDbType.Int).Value = (int)CageStatus.OK_WITH_AMOUNT_IMBALANCE;
            _sql_cmd.Parameters.Add("@pOkDenominationImbalance", SqlDbType.Int).Value = (int)CageStatus.OK_WITH_DENOMINATION_IMBALANCE;


            Object _obj_status_cage;
            _obj_status_cage = _sql_cmd.ExecuteScalar();

            // ExecuteScalar yields null when no row matches, so any non-null, non-DBNull value
            // means the movement is in one of the three accepted statuses.
            if (_obj_status_cage != null && _obj_status_cage != DBNull.Value)
            {
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

      Log.Warning("CheckStatusForCancel Movement: " + MovID + " not found");
      return false;
    }

    /// <summary>
    /// Merges one collection detail into TableCurrencies and does nothing for terminal or cashier
    /// operations. A non-zero denomination updates the matching ISO, denomination and type row, or
    /// appends a new one. A detail with zero denomination and a positive ticket id counts one
    /// ticket on the promotional row. Always returns true.
    /// </summary>
    public bool FillTableCurrenciesForCancel(global::NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS CollectionDetail, String CurrencyIsoCode, TYPE_NEW_COLLECTION CurrentMoneyCollection)
    {
      DataRow[] _array_registry_type;
      bool _is_cashier;
      object[] _row_cage_denominations;
      DataView _dv;
      Boolean _rows_is_inserted;
      Boolean _suggest_denominations;

      String _expression;

      // The new row has 18 slots. Slots 3 to 8 and 17 stay null, and the slots set below follow
      // the column positions of TableCurrencies.
      _row_cage_denominations = new object[18];
      _array_registry_type = null;
      _rows_is_inserted = false;
      // Whether tickets are collected is read from the cashier parameter for terminal and cashier
      // operations, and from the general TITO parameter otherwise.
      _is_cashier = (OperationType == CageOperationType.FromTerminal || OperationType == CageOperationType.FromCashier) ? GeneralParam.GetBoolean("TITO", "Cashier.TicketsCollection") : GeneralParam.GetBoolean("TITO", "TicketsCollection");
      // Counts are prefilled from the theoretical values only when the parameter is on and the
      // screen is in one of the four collect modes.
      _suggest_denominations = (GeneralParam.GetBoolean("Cage", "Collection.SuggestDenominationAmounts", false) && (OpenMode == OPEN_MODE.RECOLECT_MOVEMENT || OpenMode == OPEN_MODE.RECOLECT_FROM_PROMOBOX_OR_ACCEPTOR || OpenMode == OPEN_MODE.RECOLECT_ALL || OpenMode == OPEN_MODE.RECOLECT_MASSIVE));

      if (OperationType != CageOperationType.FromTerminal && OperationType != CageOperationType.FromCashier)
      {
        if (CollectionDetail.bill_denomination != 0)
        {
          // The denomination is converted with GUI_LocalNumberToDBNumber before it goes into the
          // Select filter, so the filter reads it in the DataTable expression format.
          _expression = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1} AND TYPE = {2}", CurrencyIsoCode, GUI_LocalNumberToDBNumber(CollectionDetail.bill_denomination.ToString()), (int)CollectionDetail.currency_type);

          _array_registry_type = TableCurrencies.Select(_expression);

          if (_array_registry_type.Length > 0)
          {
            // Outside new-collection mode, the real counts are written. Example: denomination 20
            // with real count 7 gives TOTAL 140 and QUANTITY 7.
            if (!m_new_collection_mode)
            {
              if (CollectionDetail.bill_denomination > 0)
              {
                _array_registry_type[0]["TOTAL"] = CollectionDetail.bill_real_count * CollectionDetail.bill_denomination;
                _array_registry_type[0]["QUANTITY"] = CollectionDetail.bill_real_count;
              }
              else if (CollectionDetail.bill_denomination == 0 && (int)CollectionDetail.currency_type == (Int32)CASHIER_DENOMINATION.COINS_AND_TOKENS)
              {
                _array_registry_type[0]["TOTAL"] = CollectionDetail.bill_real_count;
                _array_registry_type[0]["QUANTITY"] = CollectionDetail.bill_real_count;
              }
              else if (CollectionDetail.bill_denomination < 0 && CollectionDetail.bill_denomination != (int)Cage.CHIP_COLOR.PROMOTIONAL)
              {
                // A negative denomination other than the promotional one treats bill_real_count as
                // an amount. A real count of 350 gives TOTAL 350 and QUANTITY 1.
                _array_registry_type[0]["TOTAL"] = CollectionDetail.bill_real_count;
                _array_registry_type[0]["QUANTITY"] = 1;
              }
              else if (CollectionDetail.bill_denomination == (int)Cage.CHIP_COLOR.PROMOTIONAL)
              {
                // For the promotional denomination only QUANTITY is set, and TOTAL keeps its
                // current value.
                _array_registry_type[0]["QUANTITY"] = CollectionDetail.bill_real_count;
              }
            }

            // The theoretical count is always stored. For positive denominations CASHIER_TOTAL is
            // derived from it: theoretical 7 at denomination 20 gives CASHIER_QUANTITY 7 and
            // CASHIER_TOTAL 140.
            _array_registry_type[0]["CASHIER_QUANTITY"] = GetRowValue(CollectionDetail.bill_theoretical_count);

            if (CollectionDetail.bill_denomination > 0)
            {
              _array_registry_type[0]["CASHIER_TOTAL"] = GetRowValue((int)_array_registry_type[0]["CASHIER_QUANTITY"] * CollectionDetail.bill_denomination);
            }
            else if (CollectionDetail.bill_denomination == 0 && (int)CollectionDetail.currency_type == (Int32)CASHIER_DENOMINATION.COINS_AND_TOKENS)
            {
              _array_registry_type[0]["CASHIER_TOTAL"] = GetRowValue((int)_array_registry_type[0]["CASHIER_QUANTITY"]);
            }

            // In new-collection mode with suggestion on, the real QUANTITY and TOTAL are copied
            // from the cashier values, so the operator starts from the expected counts.
            if (_suggest_denominations && m_new_collection_mode)
            {
              _array_registry_type[0]["QUANTITY"] = GetRowValue((int)_array_registry_type[0]["CASHIER_QUANTITY"]);
              _array_registry_type[0]["TOTAL"] = GetRowValue((int)_array_registry_type[0]["CASHIER_TOTAL"]);
            }
          }
          else
          {
            // A denomination with no matching row is appended with its real and theoretical counts
            // and totals, and with zero differences and cage id.
            _row_cage_denominations[0] = CurrencyIsoCode;
            _row_cage_denominations[1] = CollectionDetail.bill_denomination;
            _row_cage_denominations[2] = (int)CollectionDetail.currency_type;

            _row_cage_denominations[9] = CollectionDetail.bill_denomination;
            _row_cage_denominations[10] = CollectionDetail.bill_real_count;
            _row_cage_denominations[11] = CollectionDetail.bill_real_count * CollectionDetail.bill_denomination;
            _row_cage_denominations[12] = 0; // TOTAL_DIFFERENCE
            _row_cage_denominations[13] = CollectionDetail.bill_theoretical_count;
            _row_cage_denominations[14] = CollectionDetail.bill_theoretical_count * CollectionDetail.bill_denomination;
            _row_cage_denominations[15] = 0; // QUANTITY_DIFFERENCE
            _row_cage_denominations[16] = 0; // CAGE_ID
            TableCurrencies.Rows.Add(_row_cage_denominations);

            _rows_is_inserted = true;
          }

          if (_rows_is_inserted)
          {
            // ToTable builds a new DataTable in the view's order, so TableCurrencies is replaced
            // and re-sorted by ISO code, type and descending denomination.
            // AddExpectedColumnInCurrencies is then run on the new table.
            _dv = TableCurrencies.DefaultView;
            _dv.Sort = "ISO_CODE, TYPE ASC, DENOMINATION DESC";
            TableCurrencies = _dv.ToTable();
            AddExpectedColumnInCurrencies();
          }
        }
        else if (CollectionDetail.ticket_id > 0)
        {
          // The promotional row for this currency must already be in TableCurrencies, because its
          // first match is indexed directly.
          _expression = String.Format("ISO_CODE = '{0}' AND DENOMINATION = {1}", CurrencyIsoCode, (int)Cage.CHIP_COLOR.PROMOTIONAL);

          _array_registry_type = TableCurrencies.Select(_expression);

          // Each ticket adds one to the theoretical count. QUANTITY is first set from DBNull to 0
          // so the increment below can convert it.
          _array_registry_type[0]["CASHIER_QUANTITY"] = Convert.ToInt32(_array_registry_type[0]["CASHIER_QUANTITY"]) + 1;

          if (_array_registry_type[0]["QUANTITY"] is DBNull)
          {
            _array_registry_type[0]["QUANTITY"] = 0;
          }

          // The real count also goes up by one when tickets are not collected and the screen is in
          // new-collection mode. It also goes up when both the ticket's collection and its
          // collected-by collection equal the current collection.
          if ((!_is_cashier && m_new_collection_mode) || (CollectionDetail.money_collection_id == CurrentMoneyCollection.money_collection_id && CollectionDetail.ticketd_collected_money_collection == CurrentMoneyCollection.money_collection_id))
          {
            _array_registry_type[0]["QUANTITY"] = Convert.ToInt32(_array_registry_type[0]["QUANTITY"]) + 1;
          }
        }
      }

      _array_registry_type = null;

      return true;
    }

    /// <summary>
    /// Compares the quantity in column 10 with the value in column 15. With 5 and 3 it returns 3
    /// through Math.Min, with 4 and 4 it returns 4, and with 2 and 6 it returns 6 through Math.Max.
    /// </summary>
    private double GetQuantity(DataRow Row)
    {
      double _quantity = Convert.ToDouble(GetRowValue(Row[10]));
      double _amount = Convert.ToDouble(GetRowValue(Row[15]));

      if (_amount < _quantity)
      {
        return Math.Min(_quantity, _amount);
      }

      if (_amount == _quantity)
      {
        return _quantity;
      }

      return Math.Max(_quantity, _amount);
    }

    /// <summary>
    /// Applies one TableCurrencies row to the cage stock of the current vault, using the command
    /// text from CageStock.GetSqlCommandUpdateCageStock. The row's columns supply ISO code (0),
    /// denomination (1), type (2), color (3), name (5), drawing (6) and chip id (7). Returns true
    /// only when exactly one stock row is affected. Exceptions are logged and give false.
    /// </summary>
    private bool UpdateCageStock(SqlTransaction SqlTrx, DataRow _row, bool IsCancellMovement = false)
    {
      decimal _new_quantity, _cashier_cage_quantity;
      var _result = true;

      // The stock-error flag is reset on each call, so after a loop over rows it reflects only the
      // last call.
      m_IsStockError = false;

      try
      {
        int _current_cage_vault_id = CageStock.GetCurrentVaultId(m_cage_vault_id, SqlTrx);

        using (SqlCommand _sql_cmd_select = new SqlCommand(CageStock.GetSqlCommandUpdateCageStock(FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_row[2]), (decimal)_row[1], OperationType, IsCancellMovement, _current_cage_vault_id), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd_select.Parameters.Add("@pISOCode", SqlDbType.NVarChar, 3).Value = _row[0].ToString();
          _sql_cmd_select.Parameters.Add("@pISOType", SqlDbType.Int).Value = (int)_row[2];
          _sql_cmd_select.Parameters.Add("@pDenomination", SqlDbType.Money).Value = (decimal)_row[1];

          if (Convert.IsDBNull(_row[3]))
          {
            _sql_cmd_select.Parameters.Add("@pColor", SqlDbType.Int).Value = DBNull.Value;
          }
          else
          {
            _sql_cmd_select.Parameters.Add("@pColor", SqlDbType.Int).Value = (int)_row[3];
          }

          _sql_cmd_select.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = _row[5].ToString();
          _sql_cmd_select.Parameters.Add("@pDrawing", SqlDbType.NVarChar, 50).Value = _row[6].ToString();

          // A null chip id, or one of zero or below, is sent as DBNull.
          if (Convert.IsDBNull(_row[7]))
          {
            _sql_cmd_select.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = DBNull.Value;
          }
          else if ((Int64)_row[7] > 0)
          {
            _sql_cmd_select.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = (Int64)_row[7];
          }
          else
          {
            _sql_cmd_select.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = DBNull.Value;
          }

          // Hand-pay rows are stored with currency type 0, while other rows keep their own type.
          if ((int)_row[2] == (int)CASHIER_DENOMINATION.HAND_PAY)
          {
            _sql_cmd_select.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = 0;
          }
          else
          {
            _sql_cmd_select.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = (int)_row[2];
          }

          // The quantity column depends on the case. ToTerminal with closing stocks uses
          // GetQuantity. Negative non-promotional denominations use columns 11 and 14, and all
          // other rows use columns 10 and 13.
          if ((OperationType == CageOperationType.ToTerminal) && ClosingStocks != null)
          {
            _new_quantity = Convert.ToDecimal(GetQuantity(_row));
            _cashier_cage_quantity = Convert.ToDecimal(GetRowValue(_row[13]));
          }
          else if ((decimal)_row[1] < 0 && (decimal)_row[1] != (int)Cage.CHIP_COLOR.PROMOTIONAL)
          {
            _new_quantity = Convert.ToDecimal(GetRowValue(_row[11]));
            _cashier_cage_quantity = Convert.ToDecimal(GetRowValue(_row[14]));
          }
          else
          {
            _new_quantity = Convert.ToDecimal(GetRowValue(_row[10]));
            _cashier_cage_quantity = Convert.ToDecimal(GetRowValue(_row[13]));
          }

          // Outgoing operations take stock out of the cage, so their quantity is negated unless
          // the movement is being cancelled. Incoming operations are negated only when cancelled.
          // Example: 10 units ToCashier send -10, cancelling it sends 10, and cancelling a
          // FromTerminal of 10 sends -10.
          switch (OperationType)
          {
            case CageOperationType.ToCashier:
            case CageOperationType.ToCustody:
            case CageOperationType.ToTerminal:
              if (!IsCancellMovement)
              {
                _new_quantity = -_new_quantity;
              }
              break;
            case CageOperationType.FromTerminal:
            case CageOperationType.FromCashierClosing:
            case CageOperationType.FromGamingTableClosing:
            case CageOperationType.FromGamingTable:
            case CageOperationType.ToCageStock:
            case CageOperationType.Custody:
            case CageOperationType.FromCashier:
            case CageOperationType.OrderDispensedCancel:
            case CageOperationType.CageToCage:
            case CageOperationType.FromGamingTableDropbox:
            case CageOperationType.FromGamingTableDropboxWithExpected:
              if (IsCancellMovement)
              {
                _new_quantity = -_new_quantity;
              }
              break;
            default:
              break;
          }

          // Chip types send the quantity as an Int, and the decimal-to-int cast drops any
          // fraction, so 3.7 is sent as 3. Other types send it as Money.
          if (!FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_row[2]))
          {
            _sql_cmd_select.Parameters.Add("@pQuantity", SqlDbType.Money).Value = _new_quantity;
          }
          else
          {
            _sql_cmd_select.Parameters.Add("@pQuantity", SqlDbType.Int).Value = (int)_new_quantity;
          }

          // Only a completed dispensed order that is not being cancelled sends the cashier
          // quantity chosen above, as an Int for the two listed codes and as Money otherwise.
          // Every other case sends column 14.
          if ((OperationType == CageOperationType.OrderDispensedCompleted) && !IsCancellMovement)
          {
            if (_row[0].ToString() != "X01" && _row[0].ToString() != "X02")
            {
              _sql_cmd_select.Parameters.Add("@pCashierQuantity", SqlDbType.Money).Value = _cashier_cage_quantity;
            }
            else
            {
              _sql_cmd_select.Parameters.Add("@pCashierQuantity", SqlDbType.Int).Value = (int)_cashier_cage_quantity;
            }
          }
          else
          {
            _sql_cmd_select.Parameters.Add("@pCashierQuantity", SqlDbType.Int).Value = GetRowValue(_row[14]);
          }

          // Any affected-row count other than one is a failure. For completed dispensed orders it
          // also raises m_IsStockError for the caller.
          if (_sql_cmd_select.ExecuteNonQuery() != 1)
          {
            if ((OperationType == CageOperationType.OrderDispensedCompleted) && !IsCancellMovement)
            {
              m_IsStockError = true;
            }

            _result = false;
          }
          else if ((OperationType == CageOperationType.OrderDispensedCompleted) && !IsCancellMovement)
          {
            // After a successful completed dispensed order, the sent quantity is written back into
            // column 14 or 13, matching the column it was read from.
            if ((decimal)_row[1] < 0 && (decimal)_row[1] != (int)Cage.CHIP_COLOR.PROMOTIONAL)
            {
              _row[14] = _new_quantity;
            }
            else
            {
              _row[13] = _new_quantity;
            }
          }
        }

        return _result;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    }

    /// <summary>
    /// Reverses stock for every TableCurrencies row that has positive values, calling
    /// UpdateCageStock in cancel mode. It keeps going after a failed row and returns false if any
    /// row failed or an exception was logged.
    /// </summary>
    private bool UpdateCageStockWhenCancel(SqlTransaction SqlTrx)
    {
      var _is_cancel = true;
      var _result = true;

      try
      {
        // For ToTerminal with closing stocks, rows whose only positive values are the differences
        // are reversed as well.
        if ((this.OperationType == CageOperationType.ToTerminal) && this.ClosingStocks != null)
        {
          DataRow[] items = TableCurrencies.Select("QUANTITY > 0 OR TOTAL > 0 OR QUANTITY_DIFFERENCE > 0 OR TOTAL_DIFFERENCE > 0");

          foreach (DataRow item in items)
          {
            if (!UpdateCageStock(SqlTrx, item, _is_cancel))
            {
              _result = false;
            }
          }
        }
        else
        {
          DataRow[] items = TableCurrencies.Select("QUANTITY > 0 OR TOTAL > 0");

          foreach (DataRow item in items)
          {
            if (!UpdateCageStock(SqlTrx, item, _is_cancel))
            {
              _result = false;
            }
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
    /// Gets or opens the gaming table session for m_gaming_table_id and CashierSessionId inside the
    /// transaction, then resets its actual amounts for the given movement. Returns false as soon as
    /// either step fails.
    /// </summary>
    private bool ResetGamblingTableSessionsActualAmounts(Int64 CageMovementId, SqlTransaction SqlTrx)
    {
      GamingTablesSessions _gt_session = null;

      if (!GamingTablesSessions.GetOrOpenSession(out _gt_session, m_gaming_table_id, CashierSessionId, SqlTrx, 0))
      {
        return false;
      }
      if (!_gt_session.ResetGamblingTableSessionsActualAmounts(CageMovementId, SqlTrx))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Sets the status of the movement in MovementID within the caller's transaction and returns
    /// true only when exactly one row is updated. An exception is logged and gives false.
    /// </summary>
    public bool UpdateMovementStatus(CageStatus Status, SqlTransaction Trx)
    {
      StringBuilder _sb;
      var _result = true;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE CAGE_MOVEMENTS");
      _sb.AppendLine("SET CGM_STATUS = @pStatus");

      // Only the two cancel open modes also record the cancelling user and the current database
      // time.
      if (OpenMode == OPEN_MODE.CANCEL_MOVEMENT || OpenMode == OPEN_MODE.CANCEL_MOVEMENT_FROM_GAMINGTABLES)
      {
        _sb.AppendLine("    , CGM_CANCELLATION_USER_ID = @pUserCageIdLastModification");
        _sb.AppendLine("    , CGM_CANCELLATION_DATETIME = @pDateTimeLastModification");
      }

      _sb.AppendLine("WHERE CGM_MOVEMENT_ID = @pMovementId");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status;
          _sql_cmd.Parameters.Add("@pMovementId", SqlDbType.BigInt).Value = MovementID;
          // The user and time parameters are always bound, even when the statement does not
          // reference them.
          _sql_cmd.Parameters.Add("@pUserCageIdLastModification", SqlDbType.BigInt).Value = m_user_id;
          _sql_cmd.Parameters.Add("@pDateTimeLastModification", SqlDbType.DateTime).Value = WGDB.Now;

          if (_sql_cmd.ExecuteNonQuery() != 1)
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
  }
}
