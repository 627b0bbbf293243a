using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using WELVOLIA.Common.TITO;

// Cashier, part: the cashier terminal a kiosk (CountR) is bound to (CASHIER_TERMINALS.CT_COUNTR_ID), and the
// validation number of a ticket a cashier terminal issues, from its own ticket sequence (CT_SEQUENCE_ID).
namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    //------------------------------------------------------------------------------
    // PURPOSE : The cashier terminal (CT_CASHIER_ID) bound to a kiosk.
    //
    // RETURNS : True: found. False: the kiosk has no cashier terminal yet, or database error.
    //
    public static Boolean GetCashierTerminalIdFromCountR(Int32 CountRId, out Int32 CashierTerminalId, SqlTransaction Trx)
    {
      Int32? _cashier_terminal_id;

      _cashier_terminal_id = new WELVOLIA.Common.CountR.CountR().GetAssociatedCashierTerminalId(CountRId, Trx);
      CashierTerminalId = _cashier_terminal_id ?? 0;

      return _cashier_terminal_id.HasValue;
    } // GetCashierTerminalIdFromCountR

    //------------------------------------------------------------------------------
    // PURPOSE : Steps the cashier terminal's ticket sequence (back to 1 past Ticket.MAX_CASHIER_SEQUENCE_ID) and
    //           composes the cashier validation number of the new value (SystemValidationNumber).
    //
    // RETURNS : The validation number, SequenceId the sequence value; 0 when the terminal is unknown or on error.
    //
    public static Int64 Common_ComposeValidationNumber(out Int64 SequenceId, SqlTransaction Trx, Int32 CashierTerminalId)
    {
      StringBuilder _sb;
      Object _obj;

      SequenceId = 0;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   CASHIER_TERMINALS                                                         ");
        _sb.AppendLine("    SET   CT_SEQUENCE_ID = CASE WHEN ISNULL(CT_SEQUENCE_ID, 0) >= @pMaxSequence     ");
        _sb.AppendLine("                                THEN 1 ELSE ISNULL(CT_SEQUENCE_ID, 0) + 1 END       ");
        _sb.AppendLine(" OUTPUT   INSERTED.CT_SEQUENCE_ID                                                   ");
        _sb.AppendLine("  WHERE   CT_CASHIER_ID  = @pCashierId                                              ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = CashierTerminalId;
          _cmd.Parameters.Add("@pMaxSequence", SqlDbType.BigInt).Value = Ticket.MAX_CASHIER_SEQUENCE_ID;

          _obj = _cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == DBNull.Value)
        {
          return 0;
        }

        SequenceId = Convert.ToInt64(_obj);

        return SystemValidationNumber.ValidationNumber(true, SequenceId);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;
    } // Common_ComposeValidationNumber
  } // Cashier
}
