// CashierMovementsTable: the cashier movements of one cashier session, kept in a table with the
// CASHIER_MOVEMENTS columns and written to CASHIER_MOVEMENTS in one go by Save.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class CashierMovementsTable
  {
    private const Decimal NO_AUX_AMOUNT = -1;

    private DataTable m_table;
    private String m_terminal_name;

    public CashierSessionInfo CashierSessionInfo { get; private set; }

    // A table read elsewhere (e.g. the movements of an operation being undone) that Save writes
    // instead of the movements added here.
    public DataTable DataTableToSave { get; set; }

    public DataRowCollection Rows
    {
      get { return m_table.Rows; }
    } // Rows

    public CashierMovementsTable(CashierSessionInfo CashierSessionInfo)
    {
      this.CashierSessionInfo = CashierSessionInfo;
      m_terminal_name = CashierSessionInfo != null ? CashierSessionInfo.TerminalName : String.Empty;
      InitSchema();
    } // CashierMovementsTable

    public CashierMovementsTable(CashierSessionInfo CashierSessionInfo, String TerminalName)
      : this(CashierSessionInfo)
    {
      if (!String.IsNullOrEmpty(TerminalName))
      {
        m_terminal_name = TerminalName;
      }
    } // CashierMovementsTable

    private void InitSchema()
    {
      m_table = new DataTable("CASHIER_MOVEMENTS");
      m_table.Columns.Add("CM_OPERATION_ID", typeof(Int64));
      m_table.Columns.Add("CM_TYPE", typeof(Int32)).AllowDBNull = false;
      m_table.Columns.Add("CM_INITIAL_BALANCE", typeof(Decimal)).AllowDBNull = false;
      m_table.Columns.Add("CM_ADD_AMOUNT", typeof(Decimal)).AllowDBNull = false;
      m_table.Columns.Add("CM_SUB_AMOUNT", typeof(Decimal)).AllowDBNull = false;
      m_table.Columns.Add("CM_FINAL_BALANCE", typeof(Decimal)).AllowDBNull = false;
      m_table.Columns.Add("CM_ACCOUNT_ID", typeof(Int64));
      m_table.Columns.Add("CM_CURRENCY_ISO_CODE", typeof(String));
      m_table.Columns.Add("CM_CURRENCY_DENOMINATION", typeof(Decimal));
      m_table.Columns.Add("CM_RELATED_ID", typeof(Int64));
      m_table.Columns.Add("CM_GAMING_TABLE_SESSION_ID", typeof(Int64));
      m_table.Columns.Add("CM_AUX_AMOUNT", typeof(Decimal));
      m_table.Columns.Add("CM_CAGE_CURRENCY_TYPE", typeof(Int32));
      m_table.Columns.Add("CM_CHIP_ID", typeof(Int64));
    } // InitSchema

    public DataTable getTable()
    {
      return m_table;
    } // getTable

    //------------------------------------------------------------------------------
    // PURPOSE: Adds one movement. A positive Amount enters the cashier (CM_ADD_AMOUNT), a negative
    //          one leaves it (CM_SUB_AMOUNT); sub_amount adds an amount that leaves with the
    //          movement, card_deposit the card deposit charged with it. A swap (is_swap) moves the
    //          amount in and out at once and leaves the balance as it was. aux_amount -1, denomination,
    //          related id, gaming table session and chip 0 or null are written as NULL.
    //
    public Boolean Add(Int64 operation_id, CASHIER_MOVEMENT type, Decimal amount, Int64 account_id,
                       String track_data = "", String other_description = "", String iSOCode = "",
                       Decimal denomination = 0, Int64 related_id = 0, Int64 gaming_table_session_id = 0,
                       Decimal aux_amount = NO_AUX_AMOUNT, CurrencyExchangeType currency_type = CurrencyExchangeType.CURRENCY,
                       CageCurrencyType? cage_currency_type = null, Int64? chip_id = null, Boolean is_swap = false,
                       Decimal card_deposit = 0, Decimal sub_amount = 0)
    {
      DataRow _row;
      Decimal _add;
      Decimal _sub;

      _add = amount >= 0 ? amount : 0;
      _sub = amount < 0 ? -amount : 0;
      _add += card_deposit;
      _sub += sub_amount;
      if (is_swap)
      {
        _sub += _add;
      }

      _row = m_table.NewRow();
      _row["CM_OPERATION_ID"] = operation_id;
      _row["CM_TYPE"] = (Int32)type;
      _row["CM_INITIAL_BALANCE"] = 0m;
      _row["CM_ADD_AMOUNT"] = _add;
      _row["CM_SUB_AMOUNT"] = _sub;
      _row["CM_FINAL_BALANCE"] = _add - _sub;
      _row["CM_ACCOUNT_ID"] = account_id != 0 ? (Object)account_id : DBNull.Value;
      _row["CM_CURRENCY_ISO_CODE"] = String.IsNullOrEmpty(iSOCode) ? (Object)DBNull.Value : iSOCode;
      _row["CM_CURRENCY_DENOMINATION"] = denomination != 0 ? (Object)denomination : DBNull.Value;
      _row["CM_RELATED_ID"] = related_id != 0 ? (Object)related_id : DBNull.Value;
      _row["CM_GAMING_TABLE_SESSION_ID"] = gaming_table_session_id != 0 ? (Object)gaming_table_session_id : DBNull.Value;
      _row["CM_AUX_AMOUNT"] = aux_amount != NO_AUX_AMOUNT ? (Object)aux_amount : DBNull.Value;
      _row["CM_CAGE_CURRENCY_TYPE"] = cage_currency_type.HasValue ? (Object)(Int32)cage_currency_type.Value : DBNull.Value;
      _row["CM_CHIP_ID"] = chip_id.HasValue && chip_id.Value != 0 ? (Object)chip_id.Value : DBNull.Value;
      m_table.Rows.Add(_row);

      return true;
    } // Add

    public Boolean Add(Int64 OperationId, CASHIER_MOVEMENT Type, Decimal Amount, Int64 AccountId, String TrackData,
                       String Details, String IsoCode, Boolean IsSwap)
    {
      return Add(OperationId, Type, Amount, AccountId, TrackData, Details, IsoCode, is_swap: IsSwap);
    } // Add

    //------------------------------------------------------------------------------
    // PURPOSE: The movement of the exchange with which a credit line is paid back in another
    //          currency or payment type: the amount in the currency it came in, with the net amount
    //          in the national currency as aux amount.
    //
    public Boolean AddExchangeCreditLine(Int64 OperationId, Int64 AccountId, String TrackData, CurrencyExchangeResult Exchange, Decimal Amount)
    {
      return Add(OperationId, CASHIER_MOVEMENT.CURRENCY_EXCHANGE, Amount, AccountId, TrackData, String.Empty,
                 Exchange.InCurrencyCode, aux_amount: Exchange.NetAmount, currency_type: Exchange.InType);
    } // AddExchangeCreditLine

    //------------------------------------------------------------------------------
    // PURPOSE: The movement of the currency exchange a recharge is paid with (Accounts.DB_Recharge): the
    //          amount in the currency and payment type it came in, the net amount in the national currency
    //          as aux amount, the tax as an amount that leaves with it, the operation's code as its detail.
    //
    public Boolean AddExchange(Int64 OperationId, Int64 AccountId, String TrackData, CurrencyExchangeResult Exchange, Decimal Tax, OperationCode OpCode)
    {
      return Add(OperationId, CASHIER_MOVEMENT.CURRENCY_EXCHANGE, Exchange.InAmount, AccountId, TrackData, OpCode.ToString(),
                 Exchange.InCurrencyCode, aux_amount: Exchange.NetAmount, currency_type: Exchange.InType, sub_amount: Tax);
    } // AddExchange

    private DataRow LastRow()
    {
      if (m_table.Rows.Count == 0)
      {
        throw new InvalidOperationException("CashierMovementsTable: no movement added yet.");
      }

      return m_table.Rows[m_table.Rows.Count - 1];
    } // LastRow

    private static void UpdateFinalBalance(DataRow Row)
    {
      Row["CM_FINAL_BALANCE"] = (Decimal)Row["CM_INITIAL_BALANCE"] + (Decimal)Row["CM_ADD_AMOUNT"] - (Decimal)Row["CM_SUB_AMOUNT"];
    } // UpdateFinalBalance

    // The date of the last movement (CM_DATE, written by Save instead of the current date).
    public void SetDateInLastMov(DateTime Date)
    {
      if (!m_table.Columns.Contains("CM_DATE"))
      {
        m_table.Columns.Add("CM_DATE", typeof(DateTime));
      }

      LastRow()["CM_DATE"] = Date;
    } // SetDateInLastMov

    public Int32 RowsCount()
    {
      return m_table.Rows.Count;
    } // RowsCount

    public void AddRelatedIdInLastMov(Int64 RelatedId)
    {
      LastRow()["CM_RELATED_ID"] = RelatedId;
    } // AddRelatedIdInLastMov

    public void AddSubAmountInLastMov(Decimal SubAmount)
    {
      DataRow _row;

      _row = LastRow();
      _row["CM_SUB_AMOUNT"] = (Decimal)_row["CM_SUB_AMOUNT"] + SubAmount;
      UpdateFinalBalance(_row);
    } // AddSubAmountInLastMov

    public void SetAddAmountInLastMov(Decimal AddAmount)
    {
      DataRow _row;

      _row = LastRow();
      _row["CM_ADD_AMOUNT"] = AddAmount;
      UpdateFinalBalance(_row);
    } // SetAddAmountInLastMov

    public void SetAuxAmountInLastMov(Decimal AuxAmount)
    {
      LastRow()["CM_AUX_AMOUNT"] = AuxAmount;
    } // SetAuxAmountInLastMov

    public void SetInitialBalanceInLastMov(Decimal InitialBalance)
    {
      DataRow _row;

      _row = LastRow();
      _row["CM_INITIAL_BALANCE"] = InitialBalance;
      UpdateFinalBalance(_row);
    } // SetInitialBalanceInLastMov

    public void SetInitialAndFinalBalanceAmountInLastMov(Decimal InitialBalance, Decimal FinalBalance)
    {
      DataRow _row;

      _row = LastRow();
      _row["CM_INITIAL_BALANCE"] = InitialBalance;
      _row["CM_FINAL_BALANCE"] = FinalBalance;
    } // SetInitialAndFinalBalanceAmountInLastMov

    public Boolean Save(SqlTransaction Trx)
    {
      return Save(Trx, false, true);
    } // Save

    //------------------------------------------------------------------------------
    // PURPOSE: Writes the movements (or DataTableToSave) to CASHIER_MOVEMENTS, stamped with this
    //          table's cashier session, cashier and user. IsUndo: the rows come from another
    //          operation and take this session over theirs. ApplyGapCash false leaves out the
    //          cash gap movements (GAP__* and UNDO_GAP__*).
    //
    public Boolean Save(SqlTransaction Trx, Boolean IsUndo, Boolean ApplyGapCash)
    {
      DataTable _table;
      List<String> _columns;
      StringBuilder _sb;

      _table = DataTableToSave ?? m_table;
      if (_table.Rows.Count == 0)
      {
        return true;
      }

      _columns = new List<String>();
      foreach (DataColumn _column in _table.Columns)
      {
        switch (_column.ColumnName.ToUpperInvariant())
        {
          case "CM_MOVEMENT_ID":
          case "CM_SESSION_ID":
          case "CM_CASHIER_ID":
          case "CM_USER_ID":
          case "CM_USER_NAME":
          case "CM_CASHIER_NAME":
          case "CM_DATE":
            break;
          default:
            _columns.Add(_column.ColumnName);
            break;
        }
      }

      _sb = new StringBuilder();
      _sb.AppendLine("INSERT INTO   CASHIER_MOVEMENTS ");
      _sb.AppendLine("            ( CM_SESSION_ID, CM_CASHIER_ID, CM_USER_ID, CM_USER_NAME, CM_CASHIER_NAME, CM_DATE ");
      foreach (String _column in _columns)
      {
        _sb.AppendLine("            , " + _column);
      }
      _sb.AppendLine("            ) ");
      _sb.AppendLine("     VALUES ( @pSessionId, @pCashierId, @pUserId, @pUserName, @pCashierName, ");
      _sb.AppendLine(IsUndo || !_table.Columns.Contains("CM_DATE") ? "              GETDATE() " : "              ISNULL(@pDate, GETDATE()) ");
      for (Int32 _idx = 0; _idx < _columns.Count; _idx++)
      {
        _sb.AppendLine("            , @p" + _idx);
      }
      _sb.AppendLine("            ) ");

      try
      {
        foreach (DataRow _row in _table.Rows)
        {
          if (_row.RowState == DataRowState.Deleted)
          {
            continue;
          }
          if (!ApplyGapCash && IsGapCash((CASHIER_MOVEMENT)Convert.ToInt32(_row["CM_TYPE"])))
          {
            continue;
          }

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionValue(_row, "CM_SESSION_ID", IsUndo, CashierSessionInfo == null ? (Object)null : CashierSessionInfo.CashierSessionId);
            _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = SessionValue(_row, "CM_CASHIER_ID", IsUndo, CashierSessionInfo == null ? (Object)null : CashierSessionInfo.TerminalId);
            _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = SessionValue(_row, "CM_USER_ID", IsUndo, CashierSessionInfo == null ? (Object)null : CashierSessionInfo.UserId);
            _cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar, 50).Value = SessionValue(_row, "CM_USER_NAME", IsUndo, CashierSessionInfo == null ? null : CashierSessionInfo.UserName);
            _cmd.Parameters.Add("@pCashierName", SqlDbType.NVarChar, 50).Value = SessionValue(_row, "CM_CASHIER_NAME", IsUndo, m_terminal_name);
            if (!IsUndo && _table.Columns.Contains("CM_DATE"))
            {
              _cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = _row["CM_DATE"];
            }
            for (Int32 _idx = 0; _idx < _columns.Count; _idx++)
            {
              _cmd.Parameters.AddWithValue("@p" + _idx, _row[_columns[_idx]]);
            }

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
      }

      return false;
    } // Save

    // The row's own value, unless this is an undo (or the row has none): then this table's session.
    private static Object SessionValue(DataRow Row, String Column, Boolean IsUndo, Object SessionValue)
    {
      if (!IsUndo && Row.Table.Columns.Contains(Column) && Row[Column] != DBNull.Value)
      {
        return Row[Column];
      }

      return SessionValue ?? DBNull.Value;
    } // SessionValue

    public static Boolean IsGapCash(CASHIER_MOVEMENT Type)
    {
      String _name;

      _name = Type.ToString();

      return _name.StartsWith("GAP__") || _name.StartsWith("UNDO_GAP__");
    } // IsGapCash
  } // CashierMovementsTable
}
