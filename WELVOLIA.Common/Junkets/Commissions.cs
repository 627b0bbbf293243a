/*
 * Computes junket commissions for one operation, records them as movement rows, and can reverse
 * them. Commission carries one rule's fixed and variable values plus the computed
 * CommissionAmount. JunketsCommissionsMovements.Save works only on Commission entries the caller
 * has already put in Commissions. GetCommissionsByFlyerId fills each entry from the active rule of
 * the same type for the flyer's junket, computes its amount and drops entries with no rule, then
 * InsertMovements writes one pending movement per entry. UndoSave copies an operation's movements
 * back with negated amounts. Every query runs on the caller's SqlTransaction, and failures are
 * logged and returned as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common.Junkets
{
  public class Commission
  {
    public Int64 Id { get; set; }
    public CommissionType Type { get; set; }
    public Decimal FixedValue { get; set; }
    public Decimal VariableValue { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    public DateTime Creation { get; set; }
    public DateTime Update { get; set; }
    public Decimal CommissionAmount { get; set; }

    /// <summary>
    /// Id -1 means no database rule has been matched yet; GetCommissionsByFlyerId removes entries
    /// still at -1. Type keeps the enum default here.
    /// </summary>
    public Commission()
    {
      this.Id = -1;
      this.FixedValue = 0;
      this.VariableValue = 0;
      // Creation and Update start at WGDB.Now and are overwritten when a rule is matched.
      this.Creation = WGDB.Now;
      this.Update = WGDB.Now;
    } // Commission

    /// <summary>
    /// Used to request one commission type before Save; the other values are filled in from the
    /// matching rule.
    /// </summary>
    public Commission(CommissionType Type)
    {
      this.Id = -1;
      this.Type = Type;
      this.FixedValue = 0;
      this.VariableValue = 0;
      this.Creation = WGDB.Now;
      this.Update = WGDB.Now;
    } // Commission

  }

  public class JunketsCommissionsMovements
  {
    #region Members
    private List<Commission> m_list_commissions;
    #endregion

    #region Properties
    public Int64 AccountId { get; set; }
    public Int64 FlyerId { get; set; }
    public Int64 OperationId { get; set; }
    public Int32 TerminalId { get; set; }
    /// <summary>
    /// Created on first read so callers can add to it directly; Save reads, fills and prunes this
    /// same list.
    /// </summary>
    public List<Commission> Commissions
    {
      get
      {
        if (this.m_list_commissions == null)
        {
          this.m_list_commissions = new List<Commission>();
        }
        return this.m_list_commissions;
      }
    }
    /// <summary>
    /// Not read when inserting; new movements are written with Status.Pending.
    /// </summary>
    public Status Status { get; set; }
    /// <summary>
    /// Base for ByCoinIn, ByBuyIn and the theoretical net win; Points is the multiplier for
    /// ByPoints.
    /// </summary>
    public Decimal Amount { get; set; }
    public Int32 Points { get; set; }
    #endregion

    public JunketsCommissionsMovements()
    {
      this.OperationId = 0;
      this.Amount = 0;
      this.Points = 0;
    }

    /// <summary>
    /// Order matters: rules must be loaded and unmatched entries removed before inserting, because
    /// the insert writes every remaining entry. An empty list after loading returns true with
    /// nothing written.
    /// </summary>
    public Boolean Save(SqlTransaction SqlTrx)
    {
      try
      {
        if (!GetCommissionsByFlyerId(SqlTrx))
        {
          return false;
        }

        if (this.Commissions.Count == 0)
        {
          return true;
        }

        if (!InsertMovements(SqlTrx))
        {
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // Save

    #region PrivateMethods
    /// <summary>
    /// Loads the rules of the flyer's junket that have a positive fixed or variable value and whose
    /// date range includes now, then matches them to the requested types.
    /// </summary>
    private Boolean GetCommissionsByFlyerId(SqlTransaction SqlTrx)
    {
      try
      {
        DataTable _dataTable = new DataTable();
        StringBuilder _command = new StringBuilder();
        _command.AppendLine("     SELECT   JC_ID                                         ");
        _command.AppendLine("            , JC_TYPE                                       ");
        _command.AppendLine("            , JC_FIXED_VALUE                                ");
        _command.AppendLine("            , JC_VARIABLE_VALUE                             ");
        _command.AppendLine("            , JC_DATE_FROM                                  ");
        _command.AppendLine("            , JC_DATE_TO                                    ");
        _command.AppendLine("            , JC_CREATION                                   ");
        _command.AppendLine("            , JC_UPDATE                                     ");
        _command.AppendLine("       FROM   JUNKETS_COMMISSIONS                           ");
        _command.AppendLine(" INNER JOIN   JUNKETS_FLYERS ON JC_JUNKET_ID = JF_JUNKET_ID ");
        _command.AppendLine("        AND   JF_ID = @pFlyerId                             ");
        _command.AppendLine("      WHERE ( JC_FIXED_VALUE > 0                            ");
        _command.AppendLine("         OR   JC_VARIABLE_VALUE > 0 )                       ");
        _command.AppendLine("        AND   JC_DATE_FROM <= @pNow                         ");
        _command.AppendLine("        AND   JC_DATE_TO   >= @pNow                         ");

        DataRow _dataRow;
        DataRow[] _filteredRows;

        using (SqlCommand _sqlCommand = new SqlCommand(_command.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sqlCommand.Parameters.Add("@pFlyerId", SqlDbType.BigInt).Value = this.FlyerId;
          _sqlCommand.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;

          using (SqlDataAdapter _dataAdapter = new SqlDataAdapter(_sqlCommand))
          {
            _dataAdapter.Fill(_dataTable);

            // With no rows, no entry gets an Id, so the RemoveAll below empties the list.
            if (_dataTable.Rows.Count > 0)
            {
              foreach (Commission _commission in this.Commissions)
              {
                // If several rows match a type, only the first one is used. The casts below throw
                // on NULL columns, which ends in the catch and returns false.
                _filteredRows = _dataTable.Select(string.Format(" JC_TYPE = {0} ", (Int32)_commission.Type));
                if (_filteredRows.Length == 0)
                {
                  continue;
                }

                _dataRow = _filteredRows[0];

                _commission.Id = (Int64)_dataRow["JC_ID"];
                _commission.FixedValue = (Decimal)_dataRow["JC_FIXED_VALUE"];
                _commission.VariableValue = (Decimal)_dataRow["JC_VARIABLE_VALUE"];
                _commission.DateFrom = (DateTime)_dataRow["JC_DATE_FROM"];
                _commission.DateTo = (DateTime)_dataRow["JC_DATE_TO"];
                _commission.Creation = (DateTime)_dataRow["JC_CREATION"];
                _commission.Update = (DateTime)_dataRow["JC_UPDATE"];

                // Fixed types take FixedValue as is. ByCoinIn and ByBuyIn take a percentage of
                // Amount, e.g. 2.5 × 1000 / 100 = 25. ByTheoricalNetwin takes a percentage of the
                // estimated net win, e.g. 10 × 50 / 100 = 5. ByPoints gives FixedValue per point,
                // e.g. 0.1 × 300 = 30. Other types keep CommissionAmount at 0.
                switch (_commission.Type)
                {
                  case CommissionType.ByCostumer:
                  case CommissionType.ByVisit:
                  case CommissionType.ByEnrolled:
                    _commission.CommissionAmount = _commission.FixedValue;
                    break;
                  case CommissionType.ByCoinIn:
                  case CommissionType.ByBuyIn:
                    _commission.CommissionAmount = _commission.VariableValue * this.Amount / 100;
                    break;
                  case CommissionType.ByTheoricalNetwin:
                    // Runs a separate terminal query each time this type is processed.
                    _commission.CommissionAmount = _commission.VariableValue * this.GetTheoricalNetWin(SqlTrx) / 100;
                    break;
                  case CommissionType.ByPoints:
                    _commission.CommissionAmount = _commission.FixedValue * this.Points;
                    break;
                }
              } //foreach
            } //if

            // Remove if no existen
            this.Commissions.RemoveAll(_com => _com.Id == -1);
          } //using
        } //using
        // Returns true even when entries were removed; Save then checks the remaining count.
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("JunketsCommissionsMovements.Save.GetCommissionsByFlyerId");
      }
      return false;
    } // GetCommissionsByFlyerId

    /// <summary>
    /// Writes one JUNKETS_COMMISSIONS_MOVEMENTS row per entry in Commissions through a DataAdapter
    /// batch insert. Account, flyer, operation, status and creation time are the same for every
    /// row.
    /// </summary>
    private Boolean InsertMovements(SqlTransaction SqlTrx)
    {
      try
      {
        // Get commisionsDataTable
        DataTable _commissions = WELVOLIA.CommonA.Misc.ListToDataTable<Commission>(this.Commissions);

        StringBuilder _command = new StringBuilder();
        _command.AppendLine(" INSERT INTO   JUNKETS_COMMISSIONS_MOVEMENTS ");
        _command.AppendLine("             ( JCM_ACCOUNT_ID                ");
        _command.AppendLine("             , JCM_FLYER_ID                  ");
        _command.AppendLine("             , JCM_OPERATION_ID              ");
        _command.AppendLine("             , JCM_TYPE                      ");
        _command.AppendLine("             , JCM_STATUS                    ");
        _command.AppendLine("             , JCM_AMOUNT                    ");
        _command.AppendLine("             , JCM_CREATION                  ");
        _command.AppendLine("             )                               ");
        _command.AppendLine("      VALUES                                 ");
        _command.AppendLine("             ( @pAccountId                   ");
        _command.AppendLine("             , @pFlyerId                     ");
        _command.AppendLine("             , @pOperationId                 ");
        _command.AppendLine("             , @pType                        ");
        _command.AppendLine("             , @pStatus                      ");
        _command.AppendLine("             , @pAmount                      ");
        _command.AppendLine("             , @pCreation                    ");
        _command.AppendLine("             )                               ");

        using (SqlCommand _sqlCommand = new SqlCommand(_command.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sqlCommand.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = this.AccountId;
          _sqlCommand.Parameters.Add("@pFlyerId", SqlDbType.BigInt).Value = this.FlyerId;
          _sqlCommand.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = this.OperationId;
          // TYPE and COMMISSIONAMOUNT must match the column names ListToDataTable produces for
          // Type and CommissionAmount, since these two values are taken per row.
          _sqlCommand.Parameters.Add("@pType", SqlDbType.Int).SourceColumn = "TYPE";
          _sqlCommand.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status.Pending;
          _sqlCommand.Parameters.Add("@pAmount", SqlDbType.Money).SourceColumn = "COMMISSIONAMOUNT";
          _sqlCommand.Parameters.Add("@pCreation", SqlDbType.DateTime).Value = WGDB.Now;

          using (SqlDataAdapter _dataAdapter = new SqlDataAdapter())
          {
            _dataAdapter.InsertCommand = _sqlCommand;
            // Batching needs UpdatedRowSource set to None or OutputParameters. With None, nothing
            // is read back into the rows, and up to 500 inserts are sent per round trip.
            _dataAdapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            _dataAdapter.UpdateBatchSize = 500;

            // Update inserts only rows in the Added state. A count below the row count means some
            // rows were not inserted, and the method reports failure.
            if (_dataAdapter.Update(_commissions) != _commissions.Rows.Count)
            {
              Log.Error("JunketsCommissionsMovements.Save.InsertMovements");
              return false;
            }
          }// using
        }// using
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return false;
    } // InsertMovemnts

    /// <summary>
    /// Estimates net win as Amount × (1 − payout). The payout is the terminal's theoretical payout
    /// or, when that is NULL, the TerminalDefaultPayout parameter divided by 100. Example: Amount
    /// 1000 with a default of 95 gives 0.95 and a net win of 50.
    /// </summary>
    private Decimal GetTheoricalNetWin(SqlTransaction SqlTrx)
    {
      Decimal _terminal_default_payout;
      object _obj;
      try
      {
        StringBuilder _command = new StringBuilder();
        _command.AppendLine("     SELECT   ISNULL(TE_THEORETICAL_PAYOUT, @pTerminalDefaultPayout) ");
        _command.AppendLine("       FROM   TERMINALS                                              ");
        _command.AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_command.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _terminal_default_payout = GeneralParam.GetDecimal("PlayerTracking", "TerminalDefaultPayout", 95);
          // The stored terminal payout is used on the same 0 to 1 scale as this divided default,
          // because ISNULL returns either one.
          _terminal_default_payout = _terminal_default_payout / 100;
          _sql_cmd.Parameters.Add("@pTerminalDefaultPayout", SqlDbType.Decimal).Value = _terminal_default_payout;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = this.TerminalId;

          _obj = _sql_cmd.ExecuteScalar();

          if (_obj != null && _obj != DBNull.Value)
          {
            return this.Amount * (1 - ((Decimal)_obj));
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("JunketsCommissionsMovements.Save.GetTheoricalNetWin");
      }

      // Reached when the terminal row is missing or the query throws; it applies a fixed 5%, e.g.
      // an Amount of 1000 gives 50.
      return this.Amount * 5 / 100;
    } // GetTheoricalNetWin
    #endregion

    /// <summary>
    /// Returns true without changes when junkets are disabled. Otherwise the three steps run in
    /// order and the first failure returns false. Earlier steps are not undone here, so the
    /// caller's transaction decides what persists.
    /// </summary>
    public static Boolean UndoSave(Int64 OperationId, SqlTransaction SqlTrx)
    {
      if (!JunketsBusinessLogic.IsJunketsEnabled())
      {
        return true;
      }

      DataTable _dataTable;

      if (!GetUndoOperation(OperationId, out _dataTable, SqlTrx))
      {
        return false;
      }

      if (!InsertUndoMovements(_dataTable, SqlTrx))
      {
        return false;
      }

      if (!JunketsBusinessLogic.UndoInsertedFlags(OperationId, SqlTrx))
      {
        return false;
      }

      return true;
    } // UndoSave

    /// <summary>
    /// Data is set before the try, so callers get a non-null table even when false is returned.
    /// Amounts come back negated, e.g. 25 becomes -25, so inserting them offsets the originals.
    /// </summary>
    public static Boolean GetUndoOperation(Int64 OperationId, out DataTable Data, SqlTransaction SqlTrx)
    {
      Data = new DataTable();

      try
      {
        StringBuilder _command = new StringBuilder();
        _command.AppendLine(" SELECT   JCM_ACCOUNT_ID                   ");
        _command.AppendLine("        , JCM_FLYER_ID                     ");
        _command.AppendLine("        , JCM_OPERATION_ID                 ");
        _command.AppendLine("        , JCM_TYPE                         ");
        _command.AppendLine("        , JCM_STATUS                       ");
        _command.AppendLine("        , JCM_AMOUNT * -1   AS JCM_AMOUNT  ");
        _command.AppendLine("        , JCM_CREATION                     ");
        _command.AppendLine("   FROM   JUNKETS_COMMISSIONS_MOVEMENTS    ");
        _command.AppendLine("  WHERE   JCM_OPERATION_ID = @pOperationId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_command.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataAdapter _sql_data_adap = new SqlDataAdapter(_sql_cmd))
          {
            _sql_data_adap.SelectCommand = _sql_cmd;
            _sql_data_adap.Fill(Data);

            // Mark all new.
            foreach (DataRow _dr in Data.Rows)
            {
              // Fill leaves rows Unchanged, which Update would skip; SetAdded turns each one into
              // an insert. An operation with no movements yields an empty table, and the undo
              // still succeeds.
              _dr.SetAdded();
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
    } // GetUndoOperation

    /// <summary>
    /// Copies account, flyer, operation, type and the negated amount from each row. Status and
    /// creation are reset to Pending and the current time instead of the selected values.
    /// </summary>
    private static Boolean InsertUndoMovements(DataTable Data, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _command = new StringBuilder();
        _command.AppendLine(" INSERT INTO   JUNKETS_COMMISSIONS_MOVEMENTS ");
        _command.AppendLine("             ( JCM_ACCOUNT_ID                ");
        _command.AppendLine("             , JCM_FLYER_ID                  ");
        _command.AppendLine("             , JCM_OPERATION_ID              ");
        _command.AppendLine("             , JCM_TYPE                      ");
        _command.AppendLine("             , JCM_STATUS                    ");
        _command.AppendLine("             , JCM_AMOUNT                    ");
        _command.AppendLine("             , JCM_CREATION                  ");
        _command.AppendLine("             )                               ");
        _command.AppendLine("      VALUES                                 ");
        _command.AppendLine("             ( @pAccountId                   ");
        _command.AppendLine("             , @pFlyerId                     ");
        _command.AppendLine("             , @pOperationId                 ");
        _command.AppendLine("             , @pType                        ");
        _command.AppendLine("             , @pStatus                      ");
        _command.AppendLine("             , @pAmount                      ");
        _command.AppendLine("             , @pCreation                    ");
        _command.AppendLine("             )                               ");

        using (SqlCommand _sql_cmd = new SqlCommand(_command.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).SourceColumn = "JCM_ACCOUNT_ID";
          _sql_cmd.Parameters.Add("@pFlyerId", SqlDbType.BigInt).SourceColumn = "JCM_FLYER_ID";
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).SourceColumn = "JCM_OPERATION_ID";
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).SourceColumn = "JCM_TYPE";
          // GetHashCode of an enum returns its underlying integer, matching the Int parameter.
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status.Pending.GetHashCode();
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).SourceColumn = "JCM_AMOUNT";
          _sql_cmd.Parameters.Add("@pCreation", SqlDbType.DateTime).Value = WGDB.Now;

          using (SqlDataAdapter _dataAdapter = new SqlDataAdapter())
          {
            _dataAdapter.InsertCommand = _sql_cmd;
            _dataAdapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            _dataAdapter.UpdateBatchSize = 500;

            // As in InsertMovements, every Added row must be inserted for this to succeed; an
            // empty table gives 0 = 0 and returns true.
            if (_dataAdapter.Update(Data) != Data.Rows.Count)
            {
              Log.Error("JunketsCommissionsMovements.Save.InsertUndoMovements");
              return false;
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
    } // InsertUndoMovements
  }
} // WELVOLIA.Common.Junkets
