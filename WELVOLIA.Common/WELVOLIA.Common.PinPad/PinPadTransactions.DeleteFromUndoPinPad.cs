// PinPadTransactions.DeleteFromUndoPinPad with the state of the cancellation: drops a queued cancellation
// whose retries never started.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.PinPad
{
  public partial class PinPadTransactions
  {
    // A NOT_STARTED state removes the queued cancellation only while no cancel retry ran on it (UPPT_CANCEL_RETRIES = 0).
    public static Boolean DeleteFromUndoPinPad(String ControlNumber, STATUS_CANCEL CancelStatus, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("DELETE FROM  UNDO_PIN_PAD_TRANSACTION                 ");
        _sb.AppendLine("      WHERE  UPPT_CONTROL_NUMBER  =  @pControlNumber  ");
        if (CancelStatus == STATUS_CANCEL.NOT_STARTED_APPROVED)
        {
          _sb.AppendLine("        AND  UPPT_CANCEL_RETRIES  =  0                ");
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pControlNumber", SqlDbType.NVarChar).Value = ControlNumber;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("DeleteFromUndoPinPad not saved Control Number = " + ControlNumber + ", cancel status = " + CancelStatus.ToString());
        Log.Exception(ex);
      }

      return false;
    } // DeleteFromUndoPinPad
  } // PinPadTransactions
}
