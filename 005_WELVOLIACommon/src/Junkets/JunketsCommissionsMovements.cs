/*
 * Prices a junket's commissions for one operation, stores them as pending rows in
 * JUNKETS_COMMISSIONS_MOVEMENTS, and reverses them when an operation is undone. Before Save, the
 * caller must add one Commission per wanted type to Commissions and set the account, flyer,
 * operation, terminal, Amount and Points. GetCommissionsByFlyerId then fills and prices each entry
 * from the flyer's junket rules and drops unmatched ones, and InsertMovements batch-inserts the
 * rest. UndoSave copies an operation's movements with negated amounts as new rows, then calls
 * JunketsBusinessLogic.UndoInsertedFlags. All queries run on the caller's SqlTransaction, and
 * nothing here commits.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common;


namespace WELVOLIA.Common.Junkets
{
  public class JunketsCommissionsMovements
  {
    #region Properties

    public Int64 AccountId { get; set; }

    public Int64 FlyerId { get; set; }

    public Int64 OperationId { get; set; }

    public Int32 TerminalId { get; set; }

    /// <summary>
    /// Created lazily by the Commissions getter, so that property never returns null and callers
    /// add entries through it.
    /// </summary>
    private List<Commission> m_list_commissions;

    public List<Commission> Commissions
    {
      get
      {
        if (m_list_commissions == null)
        {
          m_list_commissions = new List<Commission>();
        }
        return m_list_commissions;
      }
    }

    public Status Status { get; set; }

    /// <summary>
    /// Amount is the base for ByCoinIn, ByBuyIn and ByTheoricalNetwin pricing; Points multiplies
    /// the ByPoints fixed value.
    /// </summary>
    public decimal Amount { get; set; }

    public Int32 Points { get; set; }


    #endregion

    #region Constructors

    public JunketsCommissionsMovements()
    {
      OperationId = 0;
      Amount = 0;
      this.Points = 0;
    }

    #endregion

    /// <summary>
    /// Returns false when reading rules or inserting fails or anything throws. An empty list after
    /// matching counts as success with nothing written.
    /// </summary>
    public bool Save(SqlTransaction SqlTrx)
    {
      try
      {
        if (!GetCommissionsByFlyerId(SqlTrx))
        {
          return false;
        }

        // Reached when no requested type had a matching rule, because unmatched entries were
        // removed.
        if (Commissions.Count == 0)
        {
          return true;
        }

        if(!InsertMovements(SqlTrx))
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
    }

    /// <summary>
    /// Fills and prices the entries already in Commissions and never adds new ones. Types without a
    /// rule keep Id -1 and are removed at the end, even when the query returns no rows.
    /// </summary>
    private bool GetCommissionsByFlyerId(SqlTransaction SqlTrx)
    {
      try 
      {
        DataTable _dt = new System.Data.DataTable();

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   JC_ID                                         ");
        _sb.AppendLine("            , JC_TYPE                                       ");
        _sb.AppendLine("            , JC_FIXED_VALUE                                ");
        _sb.AppendLine("            , JC_VARIABLE_VALUE                             ");
        _sb.AppendLine("            , JC_DATE_FROM                                  ");
        _sb.AppendLine("            , JC_DATE_TO                                    ");
        _sb.AppendLine("            , JC_CREATION                                   ");
        _sb.AppendLine("            , JC_UPDATE                                     ");
        _sb.AppendLine("       FROM   JUNKETS_COMMISSIONS                           ");
        // The flyer filter sits in the join condition, so the WHERE only has to keep rules with a
        // positive fixed or variable value.
        _sb.AppendLine(" INNER JOIN   JUNKETS_FLYERS ON JC_JUNKET_ID = JF_JUNKET_ID ");
        _sb.AppendLine("        AND   JF_ID = @pFlyerId                             ");
        _sb.AppendLine("      WHERE   JC_FIXED_VALUE > 0                            ");
        _sb.AppendLine("         OR   JC_VARIABLE_VALUE > 0                         ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pFlyerId", SqlDbType.BigInt).Value = FlyerId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(_dt);

            if (_dt.Rows.Count > 0)
            {             
              foreach (Commission _commission in Commissions)
              {
                DataRow[] _rows;
                // When a junket has several rules of the same type, only the first returned row is
                // used.
                _rows = _dt.Select(string.Format(" JC_TYPE = {0} ", (Int32)_commission.Type));

                if (_rows.Length > 0)
                {
                  DataRow _dr;
                  _dr                         = _rows[0];
                  _commission.Id              = (Int64)_dr["JC_ID"];
                  _commission.FixedValue      = (decimal)_dr["JC_FIXED_VALUE"];
                  _commission.VariableValue   = (decimal)_dr["JC_VARIABLE_VALUE"];
                  _commission.DateFrom        = (DateTime)_dr["JC_DATE_FROM"];
                  _commission.DateTo          = (DateTime)_dr["JC_DATE_TO"];
                  _commission.Creation        = (DateTime)_dr["JC_CREATION"];
                  _commission.Update          = (DateTime)_dr["JC_UPDATE"];

                  // Worked prices: VariableValue 10 with Amount 500 gives 50 for ByCoinIn or
                  // ByBuyIn, and FixedValue 2 with Points 30 gives 60 for ByPoints. The fixed
                  // types take FixedValue as is. Any unlisted type keeps CommissionAmount 0 but is
                  // still inserted.
                  switch (_commission.Type)
                  {
                    case CommissionType.ByCostumer:
                    case CommissionType.ByVisit:
                    case CommissionType.ByEnrolled:
                      _commission.CommissionAmount = _commission.FixedValue;
                      break;
                    case CommissionType.ByCoinIn:
                    case CommissionType.ByBuyIn:
                      _commission.CommissionAmount = (_commission.VariableValue * Amount) / 100;
                      break;
                    case CommissionType.ByTheoricalNetwin:
                      _commission.CommissionAmount = (_commission.VariableValue * GetTheoricalNetWin(SqlTrx)) / 100;
                      break;
                    case CommissionType.ByPoints:
                      _commission.CommissionAmount = _commission.FixedValue * Points;
                      break;
                  }
                }
              }
            }

            // Drops requested types that matched no rule; this relies on both constructors setting
            // Id to -1.
            Commissions.RemoveAll(_com => _com.Id == -1);
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("JunketsCommissionsMovements.Save.GetCommissionsByFlyerId");
      }
      return false;
    }    

    /// <summary>
    /// Writes one movement per remaining commission in a single adapter Update. All rows share the
    /// account, flyer, operation, Pending status and current time; only type and amount vary.
    /// </summary>
    private bool InsertMovements(SqlTransaction SqlTrx)
    {
      try
      {
        // The table must expose TYPE and COMMISSIONAMOUNT columns with rows in Added state, since
        // the parameters below read those columns and Update inserts only added rows.
        DataTable _dt = Misc.ListToDataTable(Commissions);
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   JUNKETS_COMMISSIONS_MOVEMENTS ");
        _sb.AppendLine("             ( JCM_ACCOUNT_ID                ");
        _sb.AppendLine("             , JCM_FLYER_ID                  ");
        _sb.AppendLine("             , JCM_OPERATION_ID              ");
        _sb.AppendLine("             , JCM_TYPE                      ");
        _sb.AppendLine("             , JCM_STATUS                    ");
        _sb.AppendLine("             , JCM_AMOUNT                    ");
        _sb.AppendLine("             , JCM_CREATION                  ");
        _sb.AppendLine("             )                               ");
        _sb.AppendLine("      VALUES                                 ");
        _sb.AppendLine("             ( @pAccountId                   ");
        _sb.AppendLine("             , @pFlyerId                     ");
        _sb.AppendLine("             , @pOperationId                 ");
        _sb.AppendLine("             , @pType                        ");
        _sb.AppendLine("             , @pStatus                      ");
        _sb.AppendLine("             , @pAmount                      ");
        _sb.AppendLine("             , @pCreation                    ");
        _sb.AppendLine("             )                               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pFlyerId", SqlDbType.BigInt).Value = FlyerId;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).SourceColumn = "TYPE";
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = WELVOLIA.Common.Junkets.Status.Pending;
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).SourceColumn = "COMMISSIONAMOUNT";
          _cmd.Parameters.Add("@pCreation", SqlDbType.DateTime).Value = WGDB.Now;

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.InsertCommand = _cmd;
            // ADO.NET requires UpdatedRowSource None when UpdateBatchSize is above 1; up to 500
            // rows go per round trip.
            _da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            _da.UpdateBatchSize = 500;

            // Update returns the affected row count. On a shortfall, rows already sent stay in the
            // caller's transaction, which decides whether to roll back.
            if (_da.Update(_dt) != _dt.Rows.Count)
            {
              Log.Error("JunketsCommissionsMovements.Save.InsertMovements");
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
    }

    /// <summary>
    /// Returns Amount times one minus the terminal's theoretical payout. With a payout of 0.92 and
    /// Amount 1000 the result is 80, and a ByTheoricalNetwin VariableValue of 10 then prices the
    /// commission at 8.
    /// </summary>
    private decimal GetTheoricalNetWin(SqlTransaction SqlTrx)
    {
      try 
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("     SELECT   ISNULL(TE_THEORETICAL_PAYOUT, @pTerminalDefaultPayout) ");
        _sb.AppendLine("       FROM   TERMINALS                                              ");
        _sb.AppendLine("      WHERE   TE_TERMINAL_ID = @pTerminalId                          ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The PlayerTracking default is a percentage (95 unless set), so it is divided down to a
          // fraction such as 0.95. That fraction is used when the terminal's payout column is
          // NULL.
          _cmd.Parameters.Add("@pTerminalDefaultPayout", SqlDbType.Decimal).Value = (GeneralParam.GetDecimal("PlayerTracking", "TerminalDefaultPayout", 95) / 100);
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          Object _obj;
          _obj = _cmd.ExecuteScalar();

          if (_obj != null && _obj != System.DBNull.Value)
          {
            return Amount * (1 - (decimal)_obj);
          }
        }        
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("JunketsCommissionsMovements.Save.GetTheoricalNetWin");
      }

      // Reached when the terminal is not found or the query throws. This equals the result for a
      // 95 percent payout; for example, Amount 1000 gives 50.
      return Amount * 5 / 100;
    }

    /// <summary>
    /// Returns true without changes when junkets are disabled. Otherwise the three steps run in
    /// order and stop at the first failure, leaving earlier inserts to the caller's transaction.
    /// </summary>
    public static bool UndoSave(Int64 OperationId, SqlTransaction SqlTrx)
    {
      if (!JunketsBusinessLogic.IsJunketsEnabled())
      {
        return true;
      }

      DataTable _dt;
      if (!GetUndoOperation(OperationId, out _dt, SqlTrx))
      {
        return false;
      }

      if (!InsertUndoMovements(_dt, SqlTrx))
      {
        return false;
      }

      if (!JunketsBusinessLogic.UndoInsertedFlags(OperationId, SqlTrx))
      {
        return false;
      }
      
      return true;
    }

    /// <summary>
    /// Fills Data with the operation's movements, amounts negated, and marks every row Added. An
    /// operation without movements yields an empty table and true.
    /// </summary>
    public static bool GetUndoOperation(Int64 OperationId, out DataTable Data, SqlTransaction SqlTrx)
    {
      Data = new DataTable();

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   JCM_ACCOUNT_ID                   ");
        _sb.AppendLine("        , JCM_FLYER_ID                     ");
        _sb.AppendLine("        , JCM_OPERATION_ID                 ");
        _sb.AppendLine("        , JCM_TYPE                         ");
        _sb.AppendLine("        , JCM_STATUS                       ");
        // Negating here makes each inserted copy cancel its original: an original 50 becomes -50.
        _sb.AppendLine("        , JCM_AMOUNT * -1   AS JCM_AMOUNT  ");
        _sb.AppendLine("        , JCM_CREATION                     ");
        _sb.AppendLine("   FROM   JUNKETS_COMMISSIONS_MOVEMENTS    ");
        _sb.AppendLine("  WHERE   JCM_OPERATION_ID = @pOperationId ");

        using (SqlCommand SqlCmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          using (SqlDataAdapter SqlDa = new SqlDataAdapter(SqlCmd))
          {
            SqlDa.SelectCommand = SqlCmd;
            SqlDa.Fill(Data);

            foreach (DataRow dr in Data.Rows)
            {
              // Fill leaves rows Unchanged, which the adapter would skip; SetAdded makes Update
              // send each row through InsertCommand.
              dr.SetAdded();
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
    /// Inserts every Added row of Data, copying account, flyer, operation, type and the negated
    /// amount, with status 0 and the current time.
    /// </summary>
    private static bool InsertUndoMovements(DataTable Data, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   JUNKETS_COMMISSIONS_MOVEMENTS ");
        _sb.AppendLine("             ( JCM_ACCOUNT_ID                ");
        _sb.AppendLine("             , JCM_FLYER_ID                  ");
        _sb.AppendLine("             , JCM_OPERATION_ID              ");
        _sb.AppendLine("             , JCM_TYPE                      ");
        _sb.AppendLine("             , JCM_STATUS                    ");
        _sb.AppendLine("             , JCM_AMOUNT                    ");
        _sb.AppendLine("             , JCM_CREATION                  ");
        _sb.AppendLine("             )                               ");
        _sb.AppendLine("      VALUES                                 ");
        _sb.AppendLine("             ( @pAccountId                   ");
        _sb.AppendLine("             , @pFlyerId                     ");
        _sb.AppendLine("             , @pOperationId                 ");
        _sb.AppendLine("             , @pType                        ");
        _sb.AppendLine("             , @pStatus                      ");
        _sb.AppendLine("             , @pAmount                      ");
        _sb.AppendLine("             , @pCreation                    ");
        _sb.AppendLine("             )                               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).SourceColumn = "JCM_ACCOUNT_ID";
          _cmd.Parameters.Add("@pFlyerId", SqlDbType.BigInt).SourceColumn = "JCM_FLYER_ID";
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).SourceColumn = "JCM_OPERATION_ID";
          _cmd.Parameters.Add("@pType", SqlDbType.Int).SourceColumn = "JCM_TYPE";
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = 0;
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).SourceColumn = "JCM_AMOUNT";
          _cmd.Parameters.Add("@pCreation", SqlDbType.DateTime).Value = WGDB.Now;

          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.InsertCommand = _cmd;
            _da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            _da.UpdateBatchSize = 500;

            // An empty Data gives 0 against 0, so undoing an operation without movements succeeds.
            if (_da.Update(Data) != Data.Rows.Count)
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
    }
  }
}
