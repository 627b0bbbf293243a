/*
 * Keeps the cage's currency and chip stock tables in step with cash movements, always on the
 * connection and transaction the caller supplies. CheckAndUpdateCageStock works in three steps. It
 * reads the current stock for the moved ISO codes. It then computes each denomination's new
 * absolute quantity in memory. Last, it writes the chip rows and the currency rows through two
 * batched DataAdapter updates. GetSqlCommandUpdateCageStock instead returns a T-SQL text that
 * updates a stock row if it exists or inserts it otherwise, and UpdateUndoCageStock runs that text
 * once per reverted movement row with a negative quantity. Most failures are logged and come back
 * as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GamingHall
{
  public class CageStock
  {
    /// <summary>
    /// Check and update the cage stock
    /// </summary>
    /// <param name="TerminalDenominations"></param>
    /// <param name="MovementType"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public bool CheckAndUpdateCageStock(TerminalDenominations TerminalDenominations, CASHIER_MOVEMENT MovementType, SqlTransaction Trx)
    {
      // Returns true only when the staged rows were written. For FILLER_IN the moved quantity is
      // taken out of stock, and the call fails if a moved denomination is missing or short. Any
      // other movement type adds the quantity and inserts rows for denominations the cage does not
      // hold yet.
      StringBuilder _sb;
      // Comma-separated parameter names for both IN clauses; for example, two items with a
      // quantity give "@pIsoCode0, @pIsoCode1". _iso_codes holds the matching values in the same
      // order, so name and value pair up by index.
      String _iso_code_in = "";
      List<String> _iso_codes = new List<String>();
      StringBuilder _last_query;

      DataTable _cage_stock;
      DataTable _temp_updated_cage_stock;
      DataTable _temp_updated_chips_stock;

      // Staging tables for the write phase. Each row carries the new absolute quantity plus
      // ROW_ACTION, 1 for an existing row to update and 2 for a new row to insert, which later
      // becomes the DataRow state.
      _temp_updated_cage_stock = new DataTable();
      _temp_updated_chips_stock = new DataTable();

      _temp_updated_cage_stock.Columns.Add("CGS_ISO_CODE", System.Type.GetType("System.String"));
      _temp_updated_cage_stock.Columns.Add("CGS_DENOMINATION", System.Type.GetType("System.Decimal"));
      _temp_updated_cage_stock.Columns.Add("CGS_CURRENCY_TYPE", System.Type.GetType("System.Decimal"));
      _temp_updated_cage_stock.Columns.Add("CGS_QUANTITY", System.Type.GetType("System.Decimal"));
      _temp_updated_cage_stock.Columns.Add("ROW_ACTION", System.Type.GetType("System.Int16"));

      _temp_updated_chips_stock.Columns.Add("CHSK_CHIP_ID", System.Type.GetType("System.Int64"));
      _temp_updated_chips_stock.Columns.Add("CHSK_QUANTITY", System.Type.GetType("System.Int32"));
      _temp_updated_chips_stock.Columns.Add("ROW_ACTION", System.Type.GetType("System.Int16"));

      foreach (TerminalCurrencyItem _item in TerminalDenominations.DenominationsWithQuantity)
      {
        // Only items with a positive quantity take part in the stock query. ISO codes are cut to
        // their first three characters, so "ABCD" is looked up as "ABC".
        if (_item.Quantity > 0)
        {
          if (!String.IsNullOrEmpty(_iso_code_in))
          {
            _iso_code_in += ", ";
          }
          _iso_code_in += "@pIsoCode" + _iso_codes.Count;
          _iso_codes.Add(_item.IsoCode.Length > 3 ? _item.IsoCode.Substring(0, 3) : _item.IsoCode);
        }
      }

      // With no such item the list would be empty, and "IN ()" is not valid SQL. A literal empty
      // string is used instead, so the query returns only rows whose ISO code is empty.
      if (String.IsNullOrEmpty(_iso_code_in))
      {
        _iso_code_in = "''";
      }

      // SQL for Get cage stock
      _sb = new StringBuilder();
      // The UNION returns currencies and chips in one shape. Cage rows get CHIP_ID 0, while chip
      // rows take denomination and chip type from CHIPS and quantity from CHIPS_STOCK. Because of
      // the inner join, a chip with no stock row is not returned.
      _sb.AppendLine(" SELECT   CGS_ISO_CODE  AS ISO_CODE  ");
      _sb.AppendLine("		     , CGS_DENOMINATION  AS DENOMINATION  ");
      _sb.AppendLine("		     , CGS_CAGE_CURRENCY_TYPE  AS CURRENCY_TYPE  ");
      _sb.AppendLine("		     , CGS_QUANTITY  AS QUANTITY  ");
      _sb.AppendLine("		     , 0 AS CHIP_ID  ");
      _sb.AppendLine("		FROM   CAGE_STOCK ");
      _sb.AppendLine("  WHERE	 CGS_ISO_CODE IN (" + _iso_code_in + ") ");
      _sb.AppendLine("  UNION  ");
      _sb.AppendLine(" SELECT   CH_ISO_CODE AS ISO_CODE ");
      _sb.AppendLine("        , CH_DENOMINATION  AS DENOMINATION   ");
      _sb.AppendLine("		     , CH_CHIP_TYPE AS CURRENCY_TYPE  ");
      _sb.AppendLine("        , CHSK_QUANTITY  AS QUANTITY   ");
      _sb.AppendLine("		     , CH_CHIP_ID AS CHIP_ID  ");
      _sb.AppendLine("   FROM   CHIPS_STOCK ");
      _sb.AppendLine("  INNER   JOIN CHIPS  ON CHSK_CHIP_ID = CH_CHIP_ID");
      _sb.AppendLine("  WHERE	 CH_ISO_CODE IN (" + _iso_code_in + ") ");

      _cage_stock = new DataTable();
      try
      {
        // The read runs inside the caller's transaction. Each collected code gets its own NVarChar
        // parameter, matched to its name by index.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          for (Int32 _idx = 0; _idx < _iso_codes.Count; _idx++)
          {
            _sql_cmd.Parameters.Add("@pIsoCode" + _idx, SqlDbType.NVarChar).Value = _iso_codes[_idx];
          }

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(_cage_stock);
          }
        }
      }
      catch (SqlException _err)
      {

        // SQL error number -2 returns false without a log entry; every other SQL error is logged
        // as a warning first.
        if (_err.Number != (int)(-2))
        {
          Log.Warning(" *** Sql Exception: Number: " + _err.Number + ". " + _err.Message + " *** Details: \r\n" + _err.StackTrace + "\r\n");
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      // A FILLER_IN takes stock out, so with no stock rows at all for the codes involved the call
      // fails before anything is staged.
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN && _cage_stock.Rows.Count == 0)
      {
        return false;
      }

      // Update or Insert into Cage stock
      foreach (TerminalCurrencyItem _item in TerminalDenominations.DenominationsWithQuantity)
      {
        Decimal _quantity_movement = 0;
        CageCurrencyType _currency_type = CageCurrencyType.Bill;
        // The stock phase keys on Total, whereas the query above keyed on Quantity. The rows for
        // the item's three-letter code are picked out of the loaded table with a DataTable.Select
        // filter expression.
        if (_item.Total > 0)
        {
          DataRow[] _row_cage_stock_list = _cage_stock.Select(string.Format("ISO_CODE = {0}", "'" + (_item.IsoCode.Length > 3 ? _item.IsoCode.Substring(0, 3) : _item.IsoCode) + "'"));
          // For FILLER_IN, an item whose ISO code has no stock row ends the whole call with false.
          if (MovementType == CASHIER_MOVEMENT.FILLER_IN && _row_cage_stock_list.Length == 0)
          {
            return false;
          }
          Boolean _is_deficit_stock = false;
          Boolean _currency_stock_found = false;
          Int64 _chip_id = 0;
          String _iso_code = _item.IsoCode;
          _iso_code = _iso_code.Length > 3 ? _iso_code.Substring(0, 3) : _iso_code;
          Decimal _dem_value = Format.ParseCurrency(_item.Denomination.ToString());
          // The item's stock type defaults to Bill and becomes Coin when the item says so. A chip
          // currency type overrides both with its cage chip type. The result must equal
          // CURRENCY_TYPE in a stock row for that row to match.
          CageCurrencyType _value_currency_type = CageCurrencyType.Bill;
          if (_item.CageCurrencyType == CageCurrencyType.Coin)
            _value_currency_type = CageCurrencyType.Coin;
          if (FeatureChips.IsChipsType(_item.CurrencyIsoType.Type))
            _value_currency_type = FeatureChips.ConvertToCageCurrencyType(_item.CurrencyIsoType.Type);
          // The movement is a piece count for non-negative denominations and for chips; for a
          // negative denomination the item's Total is moved instead. For example, 4 notes of 50
          // move 4, while an item with a denomination below zero and Total 120 moves 120.
          if (_dem_value >= 0 || FeatureChips.IsChipsType(_value_currency_type))
          {
            Int32? _quantity_int = _item.Quantity;
            _quantity_movement = Format.ParseCurrency(_quantity_int.ToString());
          }
          else
          {
            _quantity_movement = Format.ParseCurrency(_item.Total.ToString());
          }
          // A zero movement stages nothing and cannot fail the call, even for FILLER_IN.
          if (_quantity_movement != 0)
          {
            Decimal _temp_update_quantity = _quantity_movement;
            Decimal _denomination = _dem_value;
            CageCurrencyType _ctu = _value_currency_type;
            // Only the first stock row with the same ISO code, stock type and denomination is
            // used. For FILLER_IN with stock 10 and movement 4, the row is staged at 6. With
            // movement 12 nothing is subtracted and the flag stays false, so the check after the
            // loop returns false before any write. Other movement types stage stock plus movement:
            // 10 + 4 = 14.
            foreach (DataRow _row_cage_stock in _row_cage_stock_list)
            {
              String _iso_code_cs = _row_cage_stock["ISO_CODE"].ToString();
              Decimal _denomination_cs = Format.ParseCurrency(_row_cage_stock["DENOMINATION"].ToString());
              Int64 _chip_id_cs = (Int64)_row_cage_stock["CHIP_ID"];
              CageCurrencyType _currency_type_cs = (CageCurrencyType)_row_cage_stock["CURRENCY_TYPE"];
              Decimal _cage_stock_quantity = Format.ParseCurrency(_row_cage_stock["QUANTITY"].ToString());
              if (_iso_code == _iso_code_cs && _value_currency_type == _currency_type_cs &&
                ((_dem_value == _denomination_cs && !FeatureChips.IsChipsType(_currency_type_cs)) || (_dem_value == _denomination_cs && FeatureChips.IsChipsType(_currency_type_cs))))
              {
                _currency_stock_found = true;
                // A chip match takes its chip id from the stock row.
                _chip_id = _chip_id_cs;
                if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
                {
                  if (_quantity_movement <= _cage_stock_quantity)
                  {
                    _temp_update_quantity = _cage_stock_quantity - _quantity_movement;
                    _is_deficit_stock = true;
                  }
                }
                else
                {
                  _temp_update_quantity = _quantity_movement + _cage_stock_quantity;
                }

                // Chip matches go to the chips staging table, keyed by the stock row's chip id.
                // Currency matches go to the cage table, keyed by ISO code, denomination and type.
                if (!FeatureChips.IsChipsType(_ctu))
                {
                  DataRow _temp = _temp_updated_cage_stock.NewRow();
                  _temp["CGS_ISO_CODE"] = _iso_code;
                  _temp["CGS_DENOMINATION"] = _denomination;
                  _temp["CGS_CURRENCY_TYPE"] = _ctu;
                  _temp["CGS_QUANTITY"] = _temp_update_quantity;
                  _temp["ROW_ACTION"] = 1; // Update
                  _temp_updated_cage_stock.Rows.Add(_temp);
                }
                else
                {
                  DataRow _temp = _temp_updated_chips_stock.NewRow();
                  _temp["CHSK_CHIP_ID"] = _chip_id;
                  _temp["CHSK_QUANTITY"] = _temp_update_quantity;
                  _temp["ROW_ACTION"] = 1; // Update
                  _temp_updated_chips_stock.Rows.Add(_temp);
                }

                break;
              }
            }

            // FILLER_IN needs both a matching row and enough stock. Returning here discards
            // everything staged so far, since nothing has been written yet.
            if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
            {
              if (_currency_stock_found == false || _is_deficit_stock == false)
              {
                return false;
              }
            }
            else if (_currency_stock_found == false)
            {

              // When an incoming movement finds no stock for its denomination, a new row is staged
              // whose quantity is the movement itself.
              if (!FeatureChips.IsChipsType(_value_currency_type))
              {
                DataRow _temp = _temp_updated_cage_stock.NewRow();
                _temp["CGS_ISO_CODE"] = _iso_code;
                _temp["CGS_DENOMINATION"] = _denomination;
                _temp["CGS_CURRENCY_TYPE"] = _ctu;
                _temp["CGS_QUANTITY"] = _temp_update_quantity;
                _temp["ROW_ACTION"] = 2; // Insert
                _temp_updated_cage_stock.Rows.Add(_temp);
              }
              else
              {
                // A chip takes its chip id from CHIPS, by ISO code, denomination and chip type;
                // with no such chip nothing is written and the call fails.
                using (SqlCommand _sql_chip = new SqlCommand("SELECT TOP 1 CH_CHIP_ID FROM CHIPS WHERE CH_ISO_CODE = @pIsoCode AND CH_DENOMINATION = @pDenomination AND CH_CHIP_TYPE = @pChipType", Trx.Connection, Trx))
                {
                  _sql_chip.Parameters.Add("@pIsoCode", SqlDbType.NVarChar, 3).Value = _iso_code;
                  _sql_chip.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _denomination;
                  _sql_chip.Parameters.Add("@pChipType", SqlDbType.Int).Value = (Int32)_ctu;
                  // ExecuteScalar returns null when no chip matches. This lookup is outside any
                  // try block, so a database error here reaches the caller as an exception rather
                  // than as false.
                  Object _chip_found = _sql_chip.ExecuteScalar();
                  if (_chip_found == null)
                  {
                    return false;
                  }
                  _chip_id = (Int64)_chip_found;
                }

                DataRow _temp = _temp_updated_chips_stock.NewRow();
                _temp["CHSK_CHIP_ID"] = _chip_id;
                _temp["CHSK_QUANTITY"] = _temp_update_quantity;
                _temp["ROW_ACTION"] = 2; // Insert
                _temp_updated_chips_stock.Rows.Add(_temp);
              }
            }
          }
        }
      }

      // Chips are written first and currencies second, both in the caller's transaction. If the
      // currency part fails, the chip writes have already run in that transaction, and the caller
      // decides what happens to them.
      try
      {
        #region Chips Update/Insert

        if (_temp_updated_chips_stock.Rows.Count > 0)
        {
          // AcceptChanges marks every staged row Unchanged, which SetModified and SetAdded
          // require. The adapter then sends Modified rows to the UPDATE command and Added rows to
          // the INSERT command.
          _temp_updated_chips_stock.AcceptChanges();
          foreach (DataRow _dr in _temp_updated_chips_stock.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case 1: // Update
                _dr.SetModified();
                break;
              case 2: // Insert
                _dr.SetAdded();
                break;
            }
          }

          _last_query = new StringBuilder();

          StringBuilder _sql_ins = new StringBuilder();
          _sql_ins.AppendLine("  INSERT INTO   CHIPS_STOCK    ");
          _sql_ins.AppendLine("              ( CHSK_CHIP_ID   ");
          _sql_ins.AppendLine("              , CHSK_QUANTITY  ");
          _sql_ins.AppendLine("              )                ");
          _sql_ins.AppendLine("       VALUES                  ");
          _sql_ins.AppendLine("              (  @pChipId       ");
          _sql_ins.AppendLine("              ,  @pQuantity    ");
          _sql_ins.AppendLine("              )                ");

          _last_query.AppendLine("  UPDATE  CHIPS_STOCK  ");
          _last_query.AppendLine("     SET  CHSK_QUANTITY  = @pQuantity");
          _last_query.AppendLine("   WHERE  CHSK_CHIP_ID   = @pChipId ");

          using (SqlCommand _sql_ins_stock = new SqlCommand(_sql_ins.ToString(), Trx.Connection, Trx))
          {
            // SourceColumn binds each parameter to a staged column, so the adapter fills @pChipId
            // and @pQuantity from each row it sends.
            _sql_ins_stock.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
            _sql_ins_stock.Parameters.Add("@pChipId", SqlDbType.Decimal).SourceColumn = "CHSK_CHIP_ID";

            using (SqlCommand _sql_upd_stock = new SqlCommand(_last_query.ToString(), Trx.Connection, Trx))
            {
              _sql_upd_stock.Parameters.Add("@pQuantity", SqlDbType.Int).SourceColumn = "CHSK_QUANTITY";
              _sql_upd_stock.Parameters.Add("@pChipId", SqlDbType.BigInt).SourceColumn = "CHSK_CHIP_ID";

              using (SqlDataAdapter _sql_da = new SqlDataAdapter())
              {
                _sql_da.InsertCommand = _sql_ins_stock;
                _sql_da.UpdateCommand = _sql_upd_stock;
                // Rows go to the server in batches of up to 500, and batching needs
                // UpdatedRowSource set to None on both commands.
                _sql_da.UpdateBatchSize = 500;
                _sql_da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                _sql_da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                // Update returns the number of rows affected. An UPDATE whose chip id has no
                // CHIPS_STOCK row affects none, so the count falls short and the call returns
                // false.
                if (_sql_da.Update(_temp_updated_chips_stock) != _temp_updated_chips_stock.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false;
                }
              } // SqlDataAdapter
            } // SqlCommand_upd_stock
          } // SqlCommand_ins_Stock
        }
        #endregion

        #region Currencies Update/Insert
        // This uses the same state marking and batched write as the chips block, with the UPDATE
        // keyed on ISO code, denomination and cage currency type.
        if (_temp_updated_cage_stock.Rows.Count > 0)
        {
          _temp_updated_cage_stock.AcceptChanges();
          foreach (DataRow _dr in _temp_updated_cage_stock.Rows)
          {
            switch ((Int16)_dr["ROW_ACTION"])
            {
              case 1: // Update
                _dr.SetModified();
                break;
              case 2: // Insert
                _dr.SetAdded();
                break;
            }
          }

          _last_query = new StringBuilder();

          StringBuilder _sql_ins = new StringBuilder();
          _sql_ins.AppendLine(" INSERT INTO   CAGE_STOCK        ");
          _sql_ins.AppendLine("             (                   ");
          _sql_ins.AppendLine("               CGS_QUANTITY      ");
          _sql_ins.AppendLine("            ,  CGS_ISO_CODE      ");
          _sql_ins.AppendLine("            ,  CGS_DENOMINATION  ");
          _sql_ins.AppendLine("            ,  CGS_CAGE_CURRENCY_TYPE  ");
          _sql_ins.AppendLine("             )                   ");
          _sql_ins.AppendLine("      VALUES (                   ");
          _sql_ins.AppendLine("               @pQuantity        ");
          _sql_ins.AppendLine("             , @pIsoCode         ");
          _sql_ins.AppendLine("             , @pDenomination    ");
          _sql_ins.AppendLine("             , @pCurrencyType    ");
          _sql_ins.AppendLine("             )                   ");

          _last_query.AppendLine("  UPDATE  CAGE_STOCK          ");
          _last_query.AppendLine("     SET  CGS_QUANTITY =   @pQuantity   ");
          _last_query.AppendLine("   WHERE  CGS_ISO_CODE =   @pIsoCode ");
          _last_query.AppendLine("     AND	 CGS_DENOMINATION =  @pDenomination ");
          _last_query.AppendLine("     AND	 CGS_CAGE_CURRENCY_TYPE =  @pCurrencyType ");

          using (SqlCommand _sql_ins_stock = new SqlCommand(_sql_ins.ToString(), Trx.Connection, Trx))
          {
            _sql_ins_stock.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
            _sql_ins_stock.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
            _sql_ins_stock.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
            _sql_ins_stock.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";

            using (SqlCommand _sql_upd_stock = new SqlCommand(_last_query.ToString(), Trx.Connection, Trx))
            {
              _sql_upd_stock.Parameters.Add("@pQuantity", SqlDbType.Decimal).SourceColumn = "CGS_QUANTITY";
              _sql_upd_stock.Parameters.Add("@pDenomination", SqlDbType.Decimal).SourceColumn = "CGS_DENOMINATION";
              _sql_upd_stock.Parameters.Add("@pCurrencyType", SqlDbType.Int).SourceColumn = "CGS_CURRENCY_TYPE";
              _sql_upd_stock.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).SourceColumn = "CGS_ISO_CODE";

              using (SqlDataAdapter _sql_da = new SqlDataAdapter())
              {
                _sql_da.InsertCommand = _sql_ins_stock;
                _sql_da.UpdateCommand = _sql_upd_stock;
                _sql_da.UpdateBatchSize = 500;
                _sql_da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                _sql_da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                // A shortfall here, such as an UPDATE that matches no cage row, returns false
                // after the chip rows have already been written.
                if (_sql_da.Update(_temp_updated_cage_stock) != _temp_updated_cage_stock.Rows.Count)
                {
                  Log.Message("uc_bank.CheckCageStock Not all data has been updated");

                  return false;
                }
              } // SqlDataAdapter
            } // SqlCommand_upd_stock
          } // SqlCommand_ins_Stock
        }
        #endregion

        // Reached when both adapters reported as many affected rows as were staged, or when
        // nothing was staged.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      // An exception in the write phase is logged and becomes false.
      return false;
    } // CheckAndUpdateCageStock() 

    public static String GetSqlCommandUpdateCageStock(Boolean FeatureChips_IsCurrencyExchangeTypeChips, Decimal CurDem
                                                    , Cage.CageOperationType OperationType, Boolean IsCancellMovement)
    {
      StringBuilder _sql_operation = new StringBuilder();

      try
      {
        if (!FeatureChips_IsCurrencyExchangeTypeChips) //Currency
        {
          _sql_operation.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
          _sql_operation.AppendLine("               FROM   CAGE_STOCK                                        ");
          _sql_operation.AppendLine("              WHERE   CGS_ISO_CODE       = @pIsoCode                    ");
          _sql_operation.AppendLine("                AND   CGS_DENOMINATION       = @pDenomination           ");
          _sql_operation.AppendLine("                AND   CGS_CAGE_CURRENCY_TYPE = @pCurrencyType )         ");

          // Update
          _sql_operation.AppendLine("  UPDATE   CAGE_STOCK                                                   ");
          // A cage count writes the counted quantity as the new stock; every other operation adds
          // @pQuantity as a delta, so stock 10 with @pQuantity -3 becomes 7.
          if (OperationType == Cage.CageOperationType.CountCage)
          {
            _sql_operation.AppendLine("     SET  CGS_QUANTITY        = @pQuantity                            ");
          }
          else
          {
            _sql_operation.AppendLine("     SET  CGS_QUANTITY        = CGS_QUANTITY + @pQuantity             ");
          }

          _sql_operation.AppendLine("   WHERE  CGS_ISO_CODE            = @pIsoCode                           ");
          _sql_operation.AppendLine("     AND  CGS_DENOMINATION        = @pDenomination                      ");
          _sql_operation.AppendLine("     AND  CGS_CAGE_CURRENCY_TYPE  = @pCurrencyType                      ");

          //  If is a cage amounts count and Is not a cancelling, the stock from cage must be equal to amount counted
          if (OperationType == Cage.CageOperationType.CountCage && !IsCancellMovement)
          {
            // With this extra condition, a count that disagrees with the stored quantity updates
            // no row. Since the row exists, the ELSE insert does not run either.
            _sql_operation.AppendLine("   AND  CGS_QUANTITY  = @pCashierQuantity                             ");
          }

          // The INSERT uses @pQuantity as given, so a delta of -3 on a missing row creates a row
          // holding -3.
          _sql_operation.AppendLine("  ELSE                                                                  ");

          // Insert
          _sql_operation.AppendLine("     INSERT INTO   CAGE_STOCK                                           ");
          _sql_operation.AppendLine("                 ( CGS_ISO_CODE                                         ");
          _sql_operation.AppendLine("                 , CGS_DENOMINATION                                     ");
          _sql_operation.AppendLine("                 , CGS_QUANTITY                                         ");
          _sql_operation.AppendLine("                 , CGS_CAGE_CURRENCY_TYPE                               ");
          _sql_operation.AppendLine("                 )                                                      ");
          _sql_operation.AppendLine("          VALUES                                                        ");
          _sql_operation.AppendLine("                 ( @pIsoCode                                            ");
          _sql_operation.AppendLine("                 , @pDenomination                                       ");
          _sql_operation.AppendLine("                 , @pQuantity                                           ");
          _sql_operation.AppendLine("                 , @pCurrencyType                                       ");
          _sql_operation.AppendLine("                 )                                                      ");
        }
        else //Chips
        {
          if (CurDem == -100) //This is the only key to identify is not a chip
          {
            return String.Empty;
          }

          // The chip id is @pChipId when that is not NULL. Otherwise it is the first CHIPS row
          // matching ISO code, denomination, colour, name and drawing.
          _sql_operation.AppendLine("Declare @ChipId as BigInt");
          _sql_operation.AppendLine("SET @ChipId = isNull(@pChipId, (SELECT TOP 1 CH_CHIP_ID FROM CHIPS      ");
          _sql_operation.AppendLine("                                 WHERE CH_ISO_CODE = @pISOCode          ");
          _sql_operation.AppendLine("                                   AND CH_DENOMINATION = @pDenomination ");
          _sql_operation.AppendLine("                                   AND CH_COLOR = @pColor               ");
          _sql_operation.AppendLine("                                   AND CH_NAME = @pName                 ");
          _sql_operation.AppendLine("                                   AND CH_DRAWING = @pDrawing ))        ");

          _sql_operation.AppendLine(" IF EXISTS ( SELECT   1                                                 ");
          _sql_operation.AppendLine("               FROM   CHIPS_STOCK                                       ");
          _sql_operation.AppendLine("              WHERE   CHSK_CHIP_ID   = @ChipId )                        ");

          // Update
          _sql_operation.AppendLine("  UPDATE   CHIPS_STOCK                                                  ");

          // The same count-versus-delta rule as the currency branch applies, keyed on the resolved
          // chip id.
          if (OperationType == Cage.CageOperationType.CountCage)
          {
            _sql_operation.AppendLine("     SET  CHSK_QUANTITY     = @pQuantity                              ");
          }
          else
          {
            _sql_operation.AppendLine("     SET  CHSK_QUANTITY     = CHSK_QUANTITY + @pQuantity              ");
          }
          _sql_operation.AppendLine("   WHERE  CHSK_CHIP_ID        = @ChipId                                 ");

          //If is a cage amounts count and Is not a cancelling, the stock from cage must be equal to amount counted
          if (OperationType == Cage.CageOperationType.CountCage && !IsCancellMovement)
          {
            _sql_operation.AppendLine("   AND  CHSK_QUANTITY       = @pCashierQuantity                       ");
          }

          _sql_operation.AppendLine("  ELSE                                                                  ");

          // Insert
          _sql_operation.AppendLine("     INSERT INTO   CHIPS_STOCK                                          ");
          _sql_operation.AppendLine("                 ( CHSK_CHIP_ID                                         ");
          _sql_operation.AppendLine("                 , CHSK_QUANTITY                                        ");
          _sql_operation.AppendLine("                 )                                                      ");
          _sql_operation.AppendLine("          VALUES                                                        ");
          _sql_operation.AppendLine("                 ( @ChipId                                              ");
          _sql_operation.AppendLine("                 , @pQuantity                                           ");
          _sql_operation.AppendLine("                 )                                                      ");
        }

        return _sql_operation.ToString();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    } // GetSqlCommandUpdateCageStock

    /// <summary>
    /// Reverses movement rows by applying each one's quantity as a negative delta. It goes through
    /// GetSqlCommandUpdateCageStock with FromCashier and the cancel flag set, so the delta form is
    /// always built. Columns are read by position: 8 is turned into a quantity, 17 is the ISO code,
    /// 20 the denomination, 22 an optional chip id and 27 the currency type.
    /// </summary>
    public static Boolean UpdateUndoCageStock(DataTable TableUndoCurrency, SqlTransaction Trx)
    {
      String _update_cage_stock = String.Empty;
      DataRow[] _row;
      Decimal _quantity_without_tito_move;

      _quantity_without_tito_move = 0;

      try
      {
        // Only rows with a positive denomination, or with denomination -100 or -2, are reverted;
        // all others are left alone.
        _row = TableUndoCurrency.Select("    CM_CURRENCY_DENOMINATION > 0  OR CM_CURRENCY_DENOMINATION =   " + (-100) + " OR CM_CURRENCY_DENOMINATION =   " + (-2));

        //update CageStock with currency values
        foreach (DataRow _dr in _row)
        {
          // A chip-type row with denomination -100 gets an empty command back and is skipped.
          _update_cage_stock = GetSqlCommandUpdateCageStock(FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_dr[27]), (decimal)_dr[20], Cage.CageOperationType.FromCashier, true);
          if (!String.IsNullOrEmpty(_update_cage_stock))
          {
            using (SqlCommand _cmd = new SqlCommand(_update_cage_stock, Trx.Connection, Trx))
            {
              _cmd.Parameters.Add("@pISOCode", SqlDbType.NVarChar, 3).Value = _dr[17].ToString();
              _cmd.Parameters.Add("@pISOType", SqlDbType.Int).Value = _dr[27];
              _cmd.Parameters.Add("@pDenomination", SqlDbType.Money).Value = _dr[20];
              //To identify chips, needed parameters to find chip id
              _cmd.Parameters.Add("@pColor", SqlDbType.Int).Value = DBNull.Value;
              _cmd.Parameters.Add("@pName", SqlDbType.NVarChar, 50).Value = DBNull.Value;
              _cmd.Parameters.Add("@pDrawing", SqlDbType.NVarChar, 50).Value = DBNull.Value;
              // A non-null chip id in column 22 goes to the chip branch of the SQL, which then
              // uses it directly. The NULL colour, name and drawing only matter when this is NULL.
              _cmd.Parameters.Add("@pChipId", SqlDbType.BigInt).Value = _dr[22] != DBNull.Value ? _dr[22] : DBNull.Value;
              //---
              if ((CageCurrencyType)_dr[27] == CageCurrencyType.Others)
              {
                // Currency type Others is bound as 0; every other type is bound as its value from
                // column 27.
                _cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = 0;
              }
              else
              {
                _cmd.Parameters.Add("@pCurrencyType", SqlDbType.Int).Value = _dr[27].ToString();
              }

              // For denominations -100 and -2, column 8 is moved as it stands. Otherwise it is
              // divided into pieces, so 150 at denomination 50 gives 3.
              if ((decimal)_dr[20] == -100 || (decimal)_dr[20] == -2)
              {
                _quantity_without_tito_move = (decimal)_dr[8];
              }
              else
              {
                _quantity_without_tito_move = (decimal)_dr[8] / (decimal)_dr[20];
              }

              // The sign is forced negative whatever the stored sign, so 3 and -3 both become -3
              // and the undo never raises the stock.
              _quantity_without_tito_move = Math.Abs(_quantity_without_tito_move) * -1;

              // Chip quantities are bound as Money and keep fractions. Currency quantities are
              // cast to int, which drops the fraction toward zero, so -3.5 becomes -3.
              if (FeatureChips.IsCurrencyExchangeTypeChips((CurrencyExchangeType)_dr[27]))
              {
                _cmd.Parameters.Add("@pQuantity", SqlDbType.Money).Value = _quantity_without_tito_move;
              }
              else
              {
                _cmd.Parameters.Add("@pQuantity", SqlDbType.Int).Value = (int)_quantity_without_tito_move;
              }

              // Update Cage Stock
              _cmd.ExecuteNonQuery();
            }
          }
        }

        // True means every selected row ran without an exception; the row count from
        // ExecuteNonQuery is not checked.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateUndoCageStock        
  }
}
