// Stacker (TITO): a terminal's bill box, a row of STACKERS: its status, the terminal it is preassigned to and
// the terminal it is inserted in; assigned to a terminal when a stacker change inserts it, removed when it is
// taken out (TITO_ChangeStacker).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  public class Stacker
  {
    #region Properties

    // 0 for the empty stacker: the collection it opens has no stacker (MC_STACKER_ID NULL)
    public Int64 StackerId { get; set; }
    public TITO_STACKER_STATUS Status { get; set; }
    public Int32 TerminalPreassigned { get; set; }
    public Int32 InsertedTerminalId { get; set; }

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE : Marks the stacker inserted in the terminal.
    //
    // RETURNS : True: updated. False: no such stacker or database error.
    //
    public Boolean DB_AssignToTerminal(Int32 TerminalId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   STACKERS                       ");
        _sb.AppendLine("   SET   STK_STATUS   = @pStatus        ");
        _sb.AppendLine("       , STK_INSERTED = @pTerminalId    ");
        _sb.AppendLine(" WHERE   STK_STACKER_ID = @pStackerId   ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_STACKER_STATUS.INSERTED_TERMINAL;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _cmd.Parameters.Add("@pStackerId", SqlDbType.BigInt).Value = StackerId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("Stacker.DB_AssignToTerminal: not updated. Stacker={0}, Terminal={1}", StackerId, TerminalId));

            return false;
          }
        }

        Status = TITO_STACKER_STATUS.INSERTED_TERMINAL;
        InsertedTerminalId = TerminalId;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_AssignToTerminal

    //------------------------------------------------------------------------------
    // PURPOSE : Takes the stacker out of the terminal it is inserted in: available again, in no terminal.
    //
    // RETURNS : True: updated. False: no such stacker or database error.
    //
    public static Boolean DB_RemoveFromTerminal(Int64 StackerId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   STACKERS                       ");
        _sb.AppendLine("   SET   STK_STATUS   = @pStatus        ");
        _sb.AppendLine("       , STK_INSERTED = NULL            ");
        _sb.AppendLine(" WHERE   STK_STACKER_ID = @pStackerId   ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)TITO_STACKER_STATUS.AVAILABLE;
          _cmd.Parameters.Add("@pStackerId", SqlDbType.BigInt).Value = StackerId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("Stacker.DB_RemoveFromTerminal: not updated. Stacker={0}", StackerId));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_RemoveFromTerminal
  } // Stacker
}
