/*
 * Stores a terminal's funds transfer status and passes each change through a transition table.
 * DB_UpdateTerminalFundsTransferStatus does nothing unless the SasHost TransferFromCashier
 * parameter is on. It reads the current status with DB_GetTransferStatus inside the caller's
 * transaction and writes the new value only for listed transitions. Both methods log exceptions
 * and return false instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using Bralavia.Logger;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  public static class TerminalFundsTransfer
  {
    /// <summary>
    /// Values are stored in TE_TRANSFER_STATUS as integers and read back by cast, so they must keep
    /// their numbers.
    /// </summary>
    public enum TRANSFER_STATUS
    {
      READY = 0,                // Default status: Available for transfer

      TRANSFER_PENDING = 1,     // Transfer from Cashier requested
      NOTIFIED = 2,             // Terminal Notification SMIB or Cashier sending message
      TRANSFERRING = 3,         // Cashier transferring credit. SMIB transferring credit.
      TRANSFERRED = 4,          // Transfered SMIB
      CANCELED_BY_USER = 5,     // Transfer cancelled from Cashier window or app.
      CANCELED_BY_TERMINAL = 6  // Transfer cancelled from Terminal (Manual credit... several causes.)
    }

    public static Boolean DB_UpdateTerminalFundsTransferStatus(Int32 TerminalId, TRANSFER_STATUS NewStatus, SqlTransaction Trx)
    {
      try
      {
        // At Cashier (if not from SasHost, return)
        if (!GeneralParam.GetBoolean("SasHost", "TransferFromCashier", false))
        {
          return true;
        }

        // Check previous Status
        TRANSFER_STATUS _old_status;
        if (!DB_GetTransferStatus(TerminalId, out _old_status, Trx))
        {
          // A failed read becomes an exception, so the catch below logs it and returns false.
          throw new Exception("Error on DB_GetTransferStatus: TerminalId:" + TerminalId);
        }

        // _correct stays true for transitions not listed below. Listed pairs set it to false, and
        // only those reach the UPDATE. For example, TRANSFERRING to TRANSFERRED is written, while
        // TRANSFERRING to READY is refused.
        Boolean _correct = true;
        switch (_old_status)
        {
          case TRANSFER_STATUS.READY:
            if (NewStatus == TRANSFER_STATUS.TRANSFER_PENDING || NewStatus == TRANSFER_STATUS.READY)
            {
              _correct = false;
            }

            break;

          case TRANSFER_STATUS.TRANSFER_PENDING:
            if (NewStatus == TRANSFER_STATUS.NOTIFIED || NewStatus == TRANSFER_STATUS.CANCELED_BY_USER)
            {
              _correct = false;
            }

            break;

          case TRANSFER_STATUS.NOTIFIED:
            if (NewStatus == TRANSFER_STATUS.TRANSFERRING ||
                NewStatus == TRANSFER_STATUS.CANCELED_BY_USER ||
                NewStatus == TRANSFER_STATUS.NOTIFIED
                )
            {
              _correct = false;
            }
            break;

          case TRANSFER_STATUS.TRANSFERRING:
            if (NewStatus == TRANSFER_STATUS.TRANSFERRED || NewStatus == TRANSFER_STATUS.CANCELED_BY_TERMINAL)
            {
              _correct = false;
            }

            break;

          case TRANSFER_STATUS.TRANSFERRED:
            if (NewStatus == TRANSFER_STATUS.READY)
            {
              _correct = false;
            }

            break;

          case TRANSFER_STATUS.CANCELED_BY_USER:
            if (NewStatus == TRANSFER_STATUS.READY || NewStatus == TRANSFER_STATUS.TRANSFER_PENDING)
            {
              _correct = false;
            }

            break;

          case TRANSFER_STATUS.CANCELED_BY_TERMINAL:
            if (NewStatus == TRANSFER_STATUS.READY || NewStatus == TRANSFER_STATUS.TRANSFER_PENDING || NewStatus == TRANSFER_STATUS.CANCELED_BY_USER)
            {
              _correct = false;
            }

            break;
        }

        // From READY, an unlisted target returns true without writing, e.g. READY to NOTIFIED
        // leaves the row unchanged.
        if (_old_status == TRANSFER_STATUS.READY & _correct)
        {
          return true;
        }

        if (_correct)
        {
          // From any other status, an unlisted target is logged and refused, e.g. TRANSFERRED to
          // TRANSFERRING returns false.
          Log.Warning("DB_UpdateTerminalFundsTransferStatus: Incorrect status: TerminalId:" + TerminalId + " OldStatus: " + _old_status + " NewStatus:" + NewStatus);
          return false;
        }

        StringBuilder _sql_sb = new StringBuilder();

        _sql_sb.AppendLine("UPDATE   TERMINALS ");
        _sql_sb.AppendLine("   SET   TE_TRANSFER_STATUS  = @pFundsTransfer ");
        _sql_sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId ");

        // Runs on the caller's connection and transaction, so the write commits or rolls back with
        // the caller's work.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pFundsTransfer", SqlDbType.Int).Value = (Int32)NewStatus;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning("DB_UpdateTerminalFundsTransferStatus: Updating TerminalId:" + TerminalId + " Status:" + NewStatus);

        return false;
      }
    }

    public static Boolean DB_GetTransferStatus(Int32 TerminalId, out TRANSFER_STATUS TransferStatus, SqlTransaction Trx)
    {
      // READY is what the caller sees when no terminal row matches.
      TransferStatus = TRANSFER_STATUS.READY;
      try
      {
        Object _res;
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT TE_TRANSFER_STATUS FROM TERMINALS WHERE TE_TERMINAL_ID = @pTerminalId", Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _res = _sql_cmd.ExecuteScalar();

          if (_res != null)
          {
            // Unboxing cast: the column must come back as an Int32; DBNull or another type throws,
            // and the method returns false.
            TransferStatus = (TRANSFER_STATUS)_res;
          }
        }

        // Also true when no row was found; only an exception yields false.
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }


  }
}
