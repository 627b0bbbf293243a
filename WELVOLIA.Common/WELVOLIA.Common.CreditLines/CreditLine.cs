/*
 * Loads an account's credit line from CREDIT_LINES into one object, lets callers change its spent
 * amount and builds the action record that logs such a change. DB_GetByAccountId fills the fields
 * and sets Exists, and UpdateSpent then writes by the loaded Id. CreateCreditLineActions expects
 * the card's credit line to already hold the new spent amount and gets the old one by subtraction.
 * HasGetMarker looks for the credit line marker type in a movements table. The database methods
 * run on the caller's SqlTransaction and its connection, and report errors by logging and
 * returning false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy.CreditLines;
using Bralavia.Logger;

namespace WELVOLIA.Common.CreditLines
{
  // CreditLine: an account's credit line (CREDIT_LINES): its limit, the extension (TTO) over it and what
  // the account has spent of it.
  public class CreditLine
  {
    /// <summary>
    /// Stays 0 until a row is read. UpdateSpent matches on it, so it must come from
    /// DB_GetByAccountId.
    /// </summary>
    public Int64 Id { get; set; }
    public Decimal LimitAmount { get; set; }
    public Decimal ExtensionAmount { get; set; }
    public Decimal SpentAmount { get; set; }
    public StatusDefinition Status { get; set; }
    /// <summary>
    /// Tells a row that was read from the defaults, since a missing line and a line whose amounts
    /// are all 0 would otherwise look alike.
    /// </summary>
    public Boolean Exists { get; set; }

    // What is left of the limit, without the extension
    public Decimal AvailableAmountNoTTO
    {
      // Clamped at 0 so that overspending never shows as negative. A limit of 1000 with 300 spent
      // gives 700, and with 1200 spent gives 0; the extension is not counted.
      get { return Math.Max(0, this.LimitAmount - this.SpentAmount); }
    }

    public CreditLine()
    {
      this.Id = 0;
      this.Status = StatusDefinition.Pending;
      this.Exists = false;
    } // CreditLine

    public CreditLine Clone()
    {
      // A shallow copy, which is still independent here because every field is a number, an enum
      // or a flag.
      return (CreditLine)this.MemberwiseClone();
    } // Clone

    // Reads the credit line of the account; without one, Exists is false and the amounts are 0
    public Boolean DB_GetByAccountId(Int64 AccountId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // Reset before the query so no value from an earlier read survives a missing row or a
      // failure.
      this.Id = 0;
      this.LimitAmount = 0;
      this.ExtensionAmount = 0;
      this.SpentAmount = 0;
      this.Status = StatusDefinition.Pending;
      this.Exists = false;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   CL_ID              ");
        _sb.AppendLine("       , CL_LIMIT_AMOUNT    ");
        _sb.AppendLine("       , CL_TTO_AMOUNT      ");
        _sb.AppendLine("       , CL_SPENT_AMOUNT    ");
        _sb.AppendLine("       , CL_STATUS          ");
        _sb.AppendLine("  FROM   CREDIT_LINES       ");
        _sb.AppendLine(" WHERE   CL_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is read if there are several. NULL amounts become 0 and a NULL
            // status becomes Pending.
            if (_reader.Read())
            {
              this.Id = _reader.GetInt64(0);
              this.LimitAmount = _reader.IsDBNull(1) ? 0 : _reader.GetDecimal(1);
              this.ExtensionAmount = _reader.IsDBNull(2) ? 0 : _reader.GetDecimal(2);
              this.SpentAmount = _reader.IsDBNull(3) ? 0 : _reader.GetDecimal(3);
              this.Status = _reader.IsDBNull(4) ? StatusDefinition.Pending : (StatusDefinition)_reader.GetInt32(4);
              this.Exists = true;
            }
          }
        }

        // Returns true even when no row was found; Exists, not the return value, tells whether the
        // account has a credit line.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetByAccountId

    // Stores the new spent amount of this credit line and keeps it
    public Boolean UpdateSpent(Decimal NewSpentAmount, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   CREDIT_LINES                   ");
        _sb.AppendLine("   SET   CL_SPENT_AMOUNT = @pSpentAmount ");
        _sb.AppendLine(" WHERE   CL_ID           = @pId          ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSpentAmount", SqlDbType.Money).Value = NewSpentAmount;
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = this.Id;

          // With Id still 0 no row matches and this returns false. The new amount is written as
          // given, with no check against the limit or the extension.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        // The in-memory amount changes only after the row has changed.
        this.SpentAmount = NewSpentAmount;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSpent

    // True when the account movements (AM_TYPE) hold a credit line marker
    public Boolean HasGetMarker(DataTable AccountMovements)
    {
      if (AccountMovements == null || !AccountMovements.Columns.Contains("AM_TYPE"))
      {
        return false;
      }

      foreach (DataRow _row in AccountMovements.Rows)
      {
        // Deleted rows are skipped because reading their values throws. The unboxing cast expects
        // AM_TYPE to hold Int32 values.
        if (_row.RowState != DataRowState.Deleted
            && _row["AM_TYPE"] != DBNull.Value
            && (Int32)_row["AM_TYPE"] == (Int32)MovementType.CreditLine_GetMarker)
        {
          return true;
        }
      }

      return false;
    } // HasGetMarker

    // The logged change of Card's credit line after Amount was added to its spent amount (SpentAmount
    // already holds the new value)
    public static Boolean CreateCreditLineActions(CardData Card, Decimal Amount, CashierSessionInfo CashierSession,
                                                  CreditLineMovementType MovementType, CurrencyExchangeResult CurrencyExchange,
                                                  out CreditLineActions Actions)
    {
      CreditLineAction _action;

      Actions = null;

      // No action is built for a card without a loaded, existing credit line; Actions stays null
      // and false is returned.
      if (Card == null || Card.CreditLineData == null || !Card.CreditLineData.Exists)
      {
        return false;
      }

      _action = new CreditLineAction();
      _action.MovementType = MovementType;
      // Example: 500 spent after adding 200 gives an OldValue of "300" and a NewValue of "500".
      // Both strings use the current culture's decimal format.
      _action.OldValue = (Card.CreditLineData.SpentAmount - Amount).ToString();
      _action.NewValue = Card.CreditLineData.SpentAmount.ToString();
      _action.CreationUser = (CashierSession == null) ? String.Empty : CashierSession.UserName;

      Actions = new CreditLineActions();
      Actions.Action = ActionType.GetMarker;
      Actions.Actions = new List<CreditLineAction>();
      Actions.Actions.Add(_action);
      Actions.CreditLineId = Card.CreditLineData.Id;
      Actions.AccountId = Card.AccountId;
      Actions.CardTrackData = Card.TrackData;
      // Both amounts take the same current available value, because the spent amount has already
      // been updated.
      Actions.AvailableAmount = Card.CreditLineData.AvailableAmountNoTTO;
      Actions.FinalAmount = Card.CreditLineData.AvailableAmountNoTTO;
      Actions.AddSubAmount = Amount;
      Actions.CurrencyExchange = CurrencyExchange;

      return true;
    } // CreateCreditLineActions
  } // CreditLine
}
