/*
 * Keeps cash and chip stock counts in step with cage movements inside a transaction owned by the
 * caller. CheckAndUpdateCageStock reads the current bill, coin and chip stock for the ISO codes in
 * a terminal's denominations. It works out each new count in memory and only then writes batched
 * inserts and updates, chip rows before cash rows. GetSqlCommandUpdateCageStock builds the text of
 * one upsert against CAGE_STOCK or CHIPS_STOCK, and UpdateUndoCageStock runs that text once per
 * qualifying row of an undo table, with negated quantities. None of these methods commits or rolls
 * back; that is left to whoever owns Trx.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Cages = Bralavia.Constants.Legacy.Cages;
using WELVOLIA.Common.GamingHall;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.MexicoRoute
{
  public partial class CageStock
  {
    /// <summary>
    /// Applies a terminal's denominations to stock. FILLER_OUT takes quantities out and fails
    /// unless every item with a positive Total matches a stock row that holds at least that much;
    /// any other movement adds to matching rows or inserts new ones. Returns false on a read error,
    /// on a failed check, or when a write fails or its count differs from the rows sent; statements
    /// already run stay in Trx.
    /// </summary>
    public bool CheckAndUpdateCageStock(TerminalDenominations TerminalDenominations, CASHIER_MOVEMENT MovementType, SqlTransaction Trx)
    {
      StringBuilder _sb;
      DataTable _cage_stock_table;
      bool _founded;
      bool _rearth;
      long _chip_id;
      string _iso_cage;
      decimal _decimals;
      decimal _quantity;
      CageCurrencyType _cage_currency_type;

      // Update existing cage_stock records with chips
      DataTable _dtUpdateStockCage = new DataTable();
      DataTable _dtUpdateStockChips = new DataTable();
      // Two staging tables collect every change in memory: cash rows are keyed by ISO code,
      // denomination and currency type, and chip rows by chip id. In ROW_ACTION, 1 marks an
      // existing row to update and 2 a new row to insert.
      _dtUpdateStockCage.Columns.Add("CGS_ISO_CODE", Type.GetType("System.String"));
      _dtUpdateStockCage.Columns.Add("CGS_DENOMINATION", Type.GetType("System.Decimal"));
      _dtUpdateStockCage.Columns.Add("CGS_CURRENCY_TYPE", Type.GetType("System.Decimal"));
      _dtUpdateStockCage.Columns.Add("CGS_QUANTITY", Type.GetType("System.Decimal"));
      _dtUpdateStockCage.Columns.Add("ROW_ACTION", Type.GetType("System.Int16"));

      _dtUpdateStockChips.Columns.Add("CHSK_CHIP_ID", Type.GetType("System.Int64"));
      _dtUpdateStockChips.Columns.Add("CHSK_QUANTITY", Type.GetType("System.Int32"));
      _dtUpdateStockChips.Columns.Add("ROW_ACTION", Type.GetType("System.Int16"));

      string _currency_filter;
      _currency_filter = "";
      List<String> _iso_codes = new List<String>();

      // Builds one placeholder per item with a positive Quantity, named by position, so two items
      // give "@pIsoCode0, @pIsoCode1". The values, cut to their first three characters, are bound
      // later in the same order. A repeated ISO code just adds another entry to the IN list.
      foreach (TerminalCurrencyItem _terminal_money_in_drop in TerminalDenominations.DenominationsWithQuantity)
      {
        if (_terminal_money_in_drop.Quantity > 0)
        {
          if (!String.IsNullOrEmpty(_currency_filter))
          {
            _currency_filter += ", ";
          }
          _currency_filter += "@pIsoCode" + _iso_codes.Count;
          _iso_codes.Add(_terminal_money_in_drop.IsoCode.Length > 3 ? _terminal_money_in_drop.IsoCode.Substring(0, 3) : _terminal_money_in_drop.IsoCode);
        }
      }
      // With no positive item the IN list would be empty, which is not valid SQL, so it becomes IN
      // (''), which matches only rows whose ISO code is the empty string.
      if (string.IsNullOrEmpty(_currency_filter))
      {
        _currency_filter = "''";
      }

      // Reads cash stock and chip stock as one result with the same five columns. Cash rows carry
      // CHIP_ID 0, and chip rows carry the chip type in CURRENCY_TYPE. UNION drops rows that are
      // identical in every column.
      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   CGS_ISO_CODE  AS ISO_CODE  ");
      _sb.AppendLine("\t\t     , CGS_DENOMINATION  AS DENOMINATION  ");
      _sb.AppendLine("\t\t     , CGS_CAGE_CURRENCY_TYPE  AS CURRENCY_TYPE  ");
      _sb.AppendLine("\t\t     , CGS_QUANTITY  AS QUANTITY  ");
      _sb.AppendLine("\t\t     , 0 AS CHIP_ID  ");
      _sb.AppendLine("\t\tFROM   CAGE_STOCK ");
      _sb.AppendLine("  WHERE\t CGS_ISO_CODE IN (" + _currency_filter + ") ");

      _sb.AppendLine("  UNION  ");

      _sb.AppendLine(" SELECT   CH_ISO_CODE AS ISO_CODE ");
      _sb.AppendLine("        , CH_DENOMINATION  AS DENOMINATION   ");
      _sb.AppendLine("\t\t     , CH_CHIP_TYPE AS CURRENCY_TYPE  ");
      _sb.AppendLine("        , CHSK_QUANTITY  AS QUANTITY   ");
      _sb.AppendLine("\t\t     , CH_CHIP_ID AS CHIP_ID  ");
      _sb.AppendLine("   FROM   CHIPS_STOCK ");
      _sb.AppendLine("  INNER   JOIN CHIPS  ON CHSK_CHIP_ID = CH_CHIP_ID");
      _sb.AppendLine("  WHERE\t CH_ISO_CODE IN (" + _currency_filter + ") ");

      _cage_stock_table = new DataTable();

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          for (int _idx = 0; _idx < _iso_codes.Count; _idx++)
          {
            // The index here pairs each value with the placeholder of the same number made while
            // building the filter.
            _cmd.Parameters.Add("@pIsoCode" + _idx, SqlDbType.NVarChar, 3).Value = _iso_codes[_idx];
          }

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_cage_stock_table);
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        //  Timeout
        if (_sql_ex.Number != -2)
        {
          // Error number -2 is a timeout, which returns false without a log entry; every other SQL
          // error is logged first.
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      // A withdrawal with no stock at all for these ISO codes cannot be covered, so it fails
      // before anything is staged.
      if (MovementType == CASHIER_MOVEMENT.FILLER_OUT && _cage_stock_table.Rows.Count == 0)
      {
        return false;
      }

      foreach (TerminalCurrencyItem _item_denomination in TerminalDenominations.DenominationsWithQuantity)
      {
        _decimals = 0;
        _cage_currency_type = CageCurrencyType.Bill;
        // Items with a Total of zero or less are skipped and leave stock untouched.
        if (_item_denomination.Total > 0)
        {
          // Narrows the loaded rows to the item's three-character ISO code, quoted for the
          // DataTable filter expression.
          DataRow[] _filter_stock = _cage_stock_table.Select(String.Format("ISO_CODE = {0}", ("'" + (_item_denomination.IsoCode.Length > 3 ? _item_denomination.IsoCode.Substring(0, 3) : _item_denomination.IsoCode) + "'")));

          // For a withdrawal, one item whose ISO code has no stock row ends the whole call with
          // false.
          if (MovementType == CASHIER_MOVEMENT.FILLER_OUT && _filter_stock.Length == 0)
          {
            return false;
          }

          _founded = false;
          _rearth = false;
          _chip_id = 0;
          _iso_cage = _item_denomination.IsoCode;
          _iso_cage = _iso_cage.Length > 3 ? _iso_cage.Substring(0, 3) : _iso_cage;
          _decimals = Format.ParseCurrency(_item_denomination.Denomination.ToString());

          // The type starts as Bill and becomes Coin for coin items; a chip currency overrides
          // both with its converted cage type.
          _cage_currency_type = CageCurrencyType.Bill;

          if (_item_denomination.CageCurrencyType == CageCurrencyType.Coin)
          {
            _cage_currency_type = CageCurrencyType.Coin;
          }
          if (FeatureChips.IsChipsType(_item_denomination.CurrencyIsoType.Type))
          {
            _cage_currency_type = FeatureChips.ConvertToCageCurrencyType(_item_denomination.CurrencyIsoType.Type);
          }

          // A non-negative denomination or a chip uses the item's Quantity as the count; a
          // negative denomination uses the item's Total instead.
          if (_decimals >= 0 || FeatureChips.IsChipsType(_cage_currency_type))
          {
            _quantity = Format.ParseCurrency(_item_denomination.Quantity.ToString());
          }
          else
          {
            _quantity = Format.ParseCurrency(_item_denomination.Total.ToString());
          }

          // A zero count stages nothing for this item, for a withdrawal as well as for a deposit.
          if (_quantity == 0)
          {
            continue;
          }

          // Starts as the item's own quantity, which is the value staged when no stock row
          // matches.
          decimal _new_quantity = _quantity;

          decimal _dec = _decimals;

          // The item's denomination and type are saved in _dec and _ct because _cage_currency_type
          // is overwritten with each stock row's type in the loop below. Staged rows and the chip
          // lookup use these saved values.
          CageCurrencyType _ct = _cage_currency_type;

          foreach (DataRow _currency in _filter_stock)
          {
            string _iso = _currency["ISO_CODE"].ToString();
            decimal _de = Format.ParseCurrency(_currency["DENOMINATION"].ToString());
            long _chp = (long)_currency["CHIP_ID"];
            _cage_currency_type = (CageCurrencyType)_currency["CURRENCY_TYPE"];
            decimal _quantit = Format.ParseCurrency(_currency["QUANTITY"].ToString());

            // A match needs the same ISO code and currency type. Bills, coins and chips then match
            // on denomination, and a chip match takes its chip id from the stock row.
            if (_iso_cage == _iso && _cage_currency_type == _ct)
            {
              if ((_decimals == _de && !FeatureChips.IsChipsType(_cage_currency_type))
                 || (_decimals == _de && FeatureChips.IsChipsType(_cage_currency_type)))
              {
                _founded = true;
                _chip_id = _chp;

                // A withdrawal subtracts only when stock covers it. Stock 10 and quantity 4 give 6
                // and set _rearth. Quantity 12 against stock 10 leaves _rearth false, so the check
                // after the loop returns false and nothing is written.
                if (MovementType == CASHIER_MOVEMENT.FILLER_OUT)
                {
                  if (_quantity <= _quantit)
                  {
                    _new_quantity = _quantit - _quantity;
                    _rearth = true;
                  }
                }
                else
                {
                  // Any other movement adds: 5 deposited onto 20 in stock stages 25.
                  _new_quantity = _quantity + _quantit;
                }

                // Only the first matching stock row is staged, since break ends the search. Cash
                // goes to the cage table, and chips go to the chip table under the stock row's
                // chip id.
                if (!FeatureChips.IsChipsType(_ct))
                {
                  DataRow _dr_update = _dtUpdateStockCage.NewRow();
                  _dr_update["CGS_ISO_CODE"] = _iso_cage;
                  _dr_update["CGS_DENOMINATION"] = _dec;
                  _dr_update["CGS_CURRENCY_TYPE"] = _ct;
                  _dr_update["CGS_QUANTITY"] = _new_quantity;
                  _dr_update["ROW_ACTION"] = 1; // Modified
                  _dtUpdateStockCage.Rows.Add(_dr_update);
                  break;
                }
                else
                {
                  DataRow _dr_update = _dtUpdateStockChips.NewRow();
                  _dr_update["CHSK_CHIP_ID"] = _chip_id;
                  _dr_update["CHSK_QUANTITY"] = _new_quantity;
                  _dr_update["ROW_ACTION"] = 1; // Modified
                  _dtUpdateStockChips.Rows.Add(_dr_update);
                  break;
                }
              }
            }
          }

          // A withdrawal moves on to the next item only when this one matched and stock covered
          // it; otherwise false returns before any staged row reaches the database.
          if (MovementType == CASHIER_MOVEMENT.FILLER_OUT)
          {
            if (_founded)
            {
              // dont modify stock
              if (_rearth)
              { continue; }
            }
            return false;
          }

          // Unmatched deposits become inserts. A chip takes its chip id from CHIPS, by ISO code,
          // denomination and chip type; with no such chip nothing is written and the call fails.
          if (!_founded)
          {
            if (!FeatureChips.IsChipsType(_ct))
            {
              // A new cash row stages the item's own quantity with ROW_ACTION 2, so the adapter
              // inserts it later.
              DataRow _dr_new = _dtUpdateStockCage.NewRow();
              _dr_new["CGS_ISO_CODE"] = _iso_cage;
              _dr_new["CGS_DENOMINATION"] = _dec;
              _dr_new["CGS_CURRENCY_TYPE"] = _ct;
              _dr_new["CGS_QUANTITY"] = _new_quantity;
              _dr_new["ROW_ACTION"] = 2; // Added
              _dtUpdateStockCage.Rows.Add(_dr_new);
            }
            else
            {
              // TOP 1 takes one chip when several share ISO code, denomination and type.
              // ExecuteScalar returns null when no row comes back, which ends the call with false
              // before any write.
              using (SqlCommand _cmd_chip = new SqlCommand("SELECT TOP 1 CH_CHIP_ID FROM CHIPS WHERE CH_ISO_CODE = @pIsoCode AND CH_DENOMINATION = @pDenomination AND CH_CHIP_TYPE = @pChipType", Trx.Connection, Trx))
              {
                _cmd_chip.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = _iso_cage;
                _cmd_chip.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _dec;
                _cmd_chip.Parameters.Add("@pChipType", SqlDbType.Int).Value = (Int32)_ct;
                Object _chp_new = _cmd_chip.ExecuteScalar();
                if (_chp_new == null)
                {
                  return false;
                }
                _chip_id = (Int64)_chp_new;
              }

              DataRow _dr_update = _dtUpdateStockChips.NewRow();
              _dr_update["CHSK_CHIP_ID"] = _chip_id;
              _dr_update["CHSK_QUANTITY"] = _new_quantity;
              _dr_update["ROW_ACTION"] = 2; // Added
              _dtUpdateStockChips.Rows.Add(_dr_update);
            }
          }
        }
      }

      //UPDATE DATA TABLE
      try
      {
        // Chip rows are written first, and cash rows follow in a separate block.
        if (_dtUpdateStockChips.Rows.Count > 0)
        {
          // New DataRows are in the Added state, so AcceptChanges first resets every row to
          // Unchanged. SetModified and SetAdded then route each row, by ROW_ACTION, to the
          // adapter's UpdateCommand or InsertCommand. Without this step every row, including those
          // meant as updates, would be sent as an insert.
          _dtUpdateStockChips.AcceptChanges();

          foreach (DataRow _dr in _dtUpdateStockChips.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case 1: // Modified
                _dr.SetModified();
                break;

              case 2: // Added
                _dr.SetAdded();
                break;

              // Any other value leaves the row Unchanged, and the adapter does not send Unchanged
              // rows.
              default:
                break;
            }
          }
          // SQL INSERT
          StringBuilder _sb_update_chips_stock = new StringBuilder();
          _sb_update_chips_stock.AppendLine("  INSERT INTO   CHIPS_STOCK    ");
          _sb_update_chips_stock.AppendLine("              ( CHSK_CHIP_ID   ");
          _sb_update_chips_stock.AppendLine("              , CHSK_QUANTITY  ");
          _sb_update_chips_stock.AppendLine("              )                ");
          _sb_update_chips_stock.AppendLine("       VALUES                  ");
          _sb_update_chips_stock.AppendLine("              (  @pChipId       ");
          _sb_update_chips_stock.AppendLine("              ,  @pQuantity    ");
          _sb_update_chips_stock.AppendLine("              )                ");

          // SQL UPDATE
          StringBuilder _sql_update_stock = new StringBuilder();
          // Writes the absolute count computed in memory, not an increment.
          _sql_update_stock.AppendLine("  UPDATE  CHIPS_STOCK  ");
          _sql_update_stock.AppendLine("     SET  CHSK_QUANTITY  = @pQuantity");
          _sql_update_stock.AppendLine("   WHERE  CHSK_CHIP_ID   = @pChipId ");

          // INSERT - UPDATE
          using (SqlCommand _sql_cmd_update_c = new SqlCommand(_sb_update_chips_stock.ToString(), Trx.Connection, Trx))
          {
            // The insert sends the chip id as Decimal; the ids it carries are whole chip ids.
            _sql_cmd_update_c.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
            _sql_cmd_update_c.Parameters.Add("@pChipId", SqlDbType.Decimal).SourceColumn = "CHSK_CHIP_ID";

            using (SqlCommand _sql_cmd_update_cu = new SqlCommand(_sql_update_stock.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd_update_cu.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
              _sql_cmd_update_cu.Parameters.Add("@pChipId", SqlDbType.BigInt).SourceColumn = "CHSK_CHIP_ID";
              // SourceColumn ties each parameter to a staged column, so the adapter fills @pChipId
              // and @pQuantity from each row it sends.
              using (SqlDataAdapter _sql_da_update_c = new SqlDataAdapter())
              {
                _sql_da_update_c.InsertCommand = _sql_cmd_update_c;
                _sql_da_update_c.UpdateCommand = _sql_cmd_update_cu;

                // Nº REGISTERS IN THE BATCH
                _sql_da_update_c.UpdateBatchSize = 500;

                // With UpdateBatchSize above 1, ADO.NET requires UpdatedRowSource on batched
                // commands to be None or OutputParameters.
                _sql_da_update_c.InsertCommand.UpdatedRowSource = UpdateRowSource.None;   // Avoids an extra SELECT statement.
                _sql_da_update_c.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

                // Compares the adapter's result with the staged row count. On a mismatch it logs
                // and returns false, and statements already run remain in Trx.
                if (_sql_da_update_c.Update(_dtUpdateStockChips) != _dtUpdateStockChips.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false;
                }
              }
            }
          }
        }

        // Cash rows go through the same state reset and batching after chips, so a failure here
        // leaves the chip writes already in Trx.
        if (_dtUpdateStockCage.Rows.Count > 0)
        {
          _dtUpdateStockCage.AcceptChanges();

          foreach (DataRow _dr in _dtUpdateStockCage.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case 1: // Modified
                _dr.SetModified();
                break;

              case 2: // Added
                _dr.SetAdded();
                break;

              default:
                break;
            }
          }
          // SQL INSERT
          StringBuilder _sb_update_cage_stock = new StringBuilder();
          _sb_update_cage_stock.AppendLine(" INSERT INTO   CAGE_STOCK        ");
          _sb_update_cage_stock.AppendLine("             (                   ");
          _sb_update_cage_stock.AppendLine("               CGS_QUANTITY      ");
          _sb_update_cage_stock.AppendLine("            ,  CGS_ISO_CODE      ");
          _sb_update_cage_stock.AppendLine("            ,  CGS_DENOMINATION  ");
          _sb_update_cage_stock.AppendLine("            ,  CGS_CAGE_CURRENCY_TYPE  ");
          _sb_update_cage_stock.AppendLine("             )                   ");
          _sb_update_cage_stock.AppendLine("      VALUES (                   ");
          _sb_update_cage_stock.AppendLine("               @pQuantity        ");
          _sb_update_cage_stock.AppendLine("             , @pIsoCode         ");
          _sb_update_cage_stock.AppendLine("             , @pDenomination    ");
          _sb_update_cage_stock.AppendLine("             , @pCurrencyType    ");
          _sb_update_cage_stock.AppendLine("             )                   ");

          // SQL UPDATE
          StringBuilder _sql_update = new StringBuilder();
          // Matches a cage stock row on all three key columns and sets the absolute count computed
          // in memory.
          _sql_update.AppendLine("  UPDATE  CAGE_STOCK          ");
          _sql_update.AppendLine("     SET  CGS_QUANTITY =   @pQuantity   ");
          _sql_update.AppendLine("   WHERE  CGS_ISO_CODE =   @pIsoCode ");
          _sql_update.AppendLine("     AND\t CGS_DENOMINATION =  @pDenomination ");
          _sql_update.AppendLine("     AND\t CGS_CAGE_CURRENCY_TYPE =  @pCurrencyType ");

          // INSERT - UPDATE
          using (SqlCommand _sql_cmd_update_c = new SqlCommand(_sb_update_cage_stock.ToString(), Trx.Connection, Trx))
          {
            // The same four parameters, tied by SourceColumn to the staged columns, serve both the
            // insert and the update, since both use the three key columns plus the quantity.
            _sql_cmd_update_c.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
            _sql_cmd_update_c.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
            _sql_cmd_update_c.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
            _sql_cmd_update_c.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";

            using (SqlCommand _sql_cmd_update_cu = new SqlCommand(_sql_update.ToString(), Trx.Connection, Trx))
            {
              _sql_cmd_update_cu.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
              _sql_cmd_update_cu.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
              _sql_cmd_update_cu.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
              _sql_cmd_update_cu.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";
              using (SqlDataAdapter _sql_da_update_c = new SqlDataAdapter())
              {
                _sql_da_update_c.InsertCommand = _sql_cmd_update_c;
                _sql_da_update_c.UpdateCommand = _sql_cmd_update_cu;

                // Nº REGISTERS IN THE BATCH
                _sql_da_update_c.UpdateBatchSize = 500;

                _sql_da_update_c.InsertCommand.UpdatedRowSource = UpdateRowSource.None;   // Avoids an extra SELECT statement.
                _sql_da_update_c.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

                // Same check as for chips: a count that differs from the staged rows logs a
                // message and returns false.
                if (_sql_da_update_c.Update(_dtUpdateStockCage) != _dtUpdateStockCage.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false;
                }
              }
            }
          }
        }

        // Reached only when every staged table present was written in full. It is also reached
        // when nothing was staged, for example a deposit whose items all have a Total of zero.
        return true;
      }
      catch (Exception _ex)
      {
        // Any exception in the write phase is logged, and the method falls through to false.
        Log.Exception(_ex);
      }

      return false;

    } // CheckAndUpdateCageStock


    /// <summary>
    /// Make the insert or update sql to update the cage_stock table.
    /// </summary>
    /// <param name="FeatureChips_IsCurrencyExchangeTypeChips"></param>
    /// <param name="CurDem"></param>
    /// <param name="OperationType"></param>
    /// <param name="IsCancellMovement"></param>
    /// <returns>The insert/update </returns>
    public static String GetSqlCommandUpdateCageStock(Boolean FeatureChips_IsCurrencyExchangeTypeChips, Decimal CurDem, Cages.CageOperationType OperationType, Boolean IsCancellMovement)
    {
      // Returns SQL text only, and the caller binds the parameters. Cash text needs @pIsoCode,
      // @pDenomination, @pCurrencyType and @pQuantity. Chip text needs @pChipId, @pISOCode,
      // @pDenomination, @pColor, @pName, @pDrawing and @pQuantity. Both need @pCashierQuantity for
      // a cashier closing that is not a cancellation.
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        if (!FeatureChips_IsCurrencyExchangeTypeChips)
        {
          // IF EXISTS chooses between UPDATE and INSERT within one batch, keyed on ISO code,
          // denomination and currency type.
          _sb.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
          _sb.AppendLine("               FROM   CAGE_STOCK                                        ");
          _sb.AppendLine("              WHERE   CGS_ISO_CODE       = @pIsoCode                    ");
          _sb.AppendLine("                AND   CGS_DENOMINATION       = @pDenomination           ");
          _sb.AppendLine("                AND   CGS_CAGE_CURRENCY_TYPE = @pCurrencyType )         ");

          _sb.AppendLine("  UPDATE   CAGE_STOCK                                                   ");

          // A cashier closing sets the count outright. Every other operation adds @pQuantity, so a
          // negative value subtracts: 30 in stock plus -5 gives 25.
          if (OperationType == Cages.CageOperationType.FromCashierClosing)
          {
            _sb.AppendLine("     SET  CGS_QUANTITY        = @pQuantity                            ");
          }
          else
          {
            _sb.AppendLine("     SET  CGS_QUANTITY        = CGS_QUANTITY + @pQuantity             ");
          }

          _sb.AppendLine("   WHERE  CGS_ISO_CODE            = @pIsoCode                           ");
          _sb.AppendLine("     AND  CGS_DENOMINATION        = @pDenomination                      ");
          _sb.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE  = @pCurrencyType                      ");

          // For a closing that is not a cancellation, the UPDATE also requires the stored count to
          // equal @pCashierQuantity. If it differs, no row changes, and because the row exists the
          // ELSE insert does not run either.
          if (OperationType == Cages.CageOperationType.FromCashierClosing
              && !IsCancellMovement)
          {
            _sb.AppendLine("   AND  CGS_QUANTITY  = @pCashierQuantity                             ");
          }

          _sb.AppendLine("  ELSE                                                                  ");

          // Runs only when no row has that key; the new row's count is @pQuantity itself, which is
          // negative when called from the undo path below.
          _sb.AppendLine("     INSERT INTO   CAGE_STOCK                                           ");
          _sb.AppendLine("                 ( CGS_ISO_CODE                                         ");
          _sb.AppendLine("                 , CGS_DENOMINATION                                     ");
          _sb.AppendLine("                 , CGS_QUANTITY                                         ");
          _sb.AppendLine("                 , CGS_CAGE_CURRENCY_TYPE                               ");
          _sb.AppendLine("                 )                                                      ");
          _sb.AppendLine("          VALUES                                                        ");
          _sb.AppendLine("                 ( @pIsoCode                                            ");
          _sb.AppendLine("                 , @pDenomination                                       ");
          _sb.AppendLine("                 , @pQuantity                                           ");
          _sb.AppendLine("                 , @pCurrencyType                                       ");
          _sb.AppendLine("                 )                                                      ");
        }
        else
        {
          // For chips, a denomination of -100 yields an empty string, which UpdateUndoCageStock
          // treats as nothing to run.
          if (CurDem == -100)
          {
            return String.Empty;
          }

          // @ChipId comes from @pChipId when that is not NULL; otherwise it is the first chip
          // matching ISO code, denomination, color, name and drawing. If neither gives an id,
          // @ChipId stays NULL, the EXISTS test finds no row, and the INSERT branch runs with a
          // NULL chip id.
          _sb.AppendLine("Declare @ChipId as BigInt");
          _sb.AppendLine("SET @ChipId = isNull(@pChipId, (SELECT TOP 1 CH_CHIP_ID FROM CHIPS      ");
          _sb.AppendLine("                                 WHERE CH_ISO_CODE = @pISOCode          ");
          _sb.AppendLine("                                   AND CH_DENOMINATION = @pDenomination ");
          _sb.AppendLine("                                   AND CH_COLOR = @pColor               ");
          _sb.AppendLine("                                   AND CH_NAME = @pName                 ");
          _sb.AppendLine("                                   AND CH_DRAWING = @pDrawing ))        ");

          _sb.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
          _sb.AppendLine("               FROM   CHIPS_STOCK                                       ");
          _sb.AppendLine("              WHERE   CHSK_CHIP_ID   = @ChipId )                        ");

          _sb.AppendLine("  UPDATE   CHIPS_STOCK                                                  ");

          // Same rule as for cash: a closing sets the count, and other operations add to it.
          if (OperationType == Cages.CageOperationType.FromCashierClosing)
          {
            _sb.AppendLine("     SET  CHSK_QUANTITY     = @pQuantity                              ");
          }
          else
          {
            _sb.AppendLine("     SET  CHSK_QUANTITY     = CHSK_QUANTITY + @pQuantity              ");
          }

          _sb.AppendLine("   WHERE  CHSK_CHIP_ID        = @ChipId                                 ");

          // Same guard as for cash: a closing that is not a cancellation updates only when the
          // stored count equals @pCashierQuantity.
          if (OperationType == Cages.CageOperationType.FromCashierClosing
              && !IsCancellMovement)
          {
            _sb.AppendLine("   AND  CHSK_QUANTITY       = @pCashierQuantity                       ");
          }

          _sb.AppendLine("  ELSE                                                                  ");

          _sb.AppendLine("     INSERT INTO   CHIPS_STOCK                                          ");
          _sb.AppendLine("                 ( CHSK_CHIP_ID                                         ");
          _sb.AppendLine("                 , CHSK_QUANTITY                                        ");
          _sb.AppendLine("                 )                                                      ");
          _sb.AppendLine("          VALUES                                                        ");
          _sb.AppendLine("                 ( @ChipId                                              ");
          _sb.AppendLine("                 , @pQuantity                                           ");
          _sb.AppendLine("                 )                                                      ");
        }

        return _sb.ToString();
      }
      catch (Exception _ex)
      {
        // A failure while building the text is logged and yields an empty string, the same result
        // the undo caller skips.
        Log.Exception(_ex);
      }

      return String.Empty;
    } // GetSqlCommandUpdateCageStock


    /// <summary>
    /// Update the cage stock as part of the Undo closing operation.
    /// </summary>
    /// <param name="TableUndoCurrency"></param>
    /// <param name="Trx"></param>
    public static Boolean UpdateUndoCageStock(DataTable TableUndoCurrency, SqlTransaction Trx)
    {
      String _sql_command;
      _sql_command = String.Empty;
      decimal _quantity;
      _quantity = 0;

      try
      {
        // Only rows with a positive denomination, or with one of the two values -100 and -2, are
        // undone; all others are skipped.
        foreach (DataRow _dr in TableUndoCurrency.Select("    CM_CURRENCY_DENOMINATION > 0 " +
                                                         " OR CM_CURRENCY_DENOMINATION =   " + (-100) +
                                                         " OR CM_CURRENCY_DENOMINATION =   " + (-2)))
        {
          // Each row gets its own text, built for UndoOperation as a cancellation, so the quantity
          // is added rather than set and no @pCashierQuantity check is included.
          _sql_command = CageStock.GetSqlCommandUpdateCageStock(FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_dr["CURRENCY_TYPE"]), (Decimal)_dr[20], Cages.CageOperationType.UndoOperation, true);

          if (!String.IsNullOrEmpty(_sql_command))
          {
            // Make the query to insert or update in the cage_stock table.
            using (SqlCommand _sql_cmd = new SqlCommand(_sql_command, Trx.Connection, Trx))
            {
              // Columns are read by position: 17 gives the ISO code, 20 the denomination, 22 the
              // chip id and 8 the amount. Color, name and drawing are bound as NULL, so the
              // fallback chip lookup compares against NULL and, under standard NULL comparison,
              // finds nothing; the chip id has to come from column 22.
              _sql_cmd.Parameters.Add("@pISOCode", SqlDbType.NVarChar, 3).Value = _dr[17].ToString();
              _sql_cmd.Parameters.Add("@pISOType", SqlDbType.Int).Value = _dr["CURRENCY_TYPE"];
              _sql_cmd.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _dr[20];
              _sql_cmd.Parameters.Add("@pColor", SqlDbType.Int).Value = DBNull.Value;
              _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = DBNull.Value;
              _sql_cmd.Parameters.Add("@pDrawing", SqlDbType.NVarChar, 50).Value = DBNull.Value;
              _sql_cmd.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = _dr[22] != DBNull.Value ? _dr[22] : DBNull.Value;
              // A row of type Others is sent as currency type 0; every other type is sent as the
              // row's own value.
              if ((Bralavia.Enums.CageCurrencyType)_dr["CURRENCY_TYPE"] == Bralavia.Enums.CageCurrencyType.Others)
              {
                _sql_cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = 0;
              }
              else
              {
                _sql_cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = _dr["CURRENCY_TYPE"].ToString();
              }

              // The two special denominations take the amount itself as the count. Any other
              // denomination divides the amount by the denomination, so 500 over 100 gives 5.
              if ((Decimal)_dr[20] == -100 ||
                  (Decimal)_dr[20] == -2)
              {
                _quantity = (Decimal)_dr[8];
              }
              else
              {
                _quantity = (Decimal)_dr[8] / (Decimal)_dr[20];
              }

              // The count is made negative whatever its sign, so the additive UPDATE removes it: 5
              // becomes -5, and stock of 12 drops to 7.
              _quantity = Math.Abs(_quantity) * -1;

              // Chip quantities are sent as Money and keep any fraction. Other quantities are cast
              // to Int32, which truncates toward zero, so -2.5 becomes -2.
              if (FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_dr["CURRENCY_TYPE"]))
              {
                _sql_cmd.Parameters.Add("@pQuantity", SqlDbType.Money).Value = _quantity;
              }
              else
              {
                _sql_cmd.Parameters.Add("@pQuantity", SqlDbType.Int).Value = (Int32)_quantity;
              }

              // Statements run one at a time. An exception stops the loop, is logged and returns
              // false, while rows already undone stay in Trx.
              _sql_cmd.ExecuteNonQuery();
            }
          }
        }

        // Also returns true when no row passes the filter.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // UpdateUndoCageStock

  } // CageStock
}
