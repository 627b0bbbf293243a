/*
 * Keeps the queue of play sessions whose cash out receipt is still to be generated. Sessions are
 * inserted with a voucher type, read back per type with the fields their receipt shows, and
 * deleted per session and type once handled. Every method runs on the caller's transaction, logs
 * and swallows any exception, and reports success only as a Boolean.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common.AutoPrint.Entities;
using WELVOLIA.Common.AutoPrint.SQL;

namespace WELVOLIA.Common.AutoPrint.DAO
{
  // Play sessions whose cash out receipt is still to be generated (AUTO_PRINT_PENDING_GENERATION_VOUCHER).
  public class AutoPrintPendingPrintGenerationVouchersDAO
  {
    /// <summary>
    /// True only for exactly one inserted row; any other count or an exception gives false.
    /// </summary>
    public Boolean InsertSessionId(Int64 SessionId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingGenerationVouchersSQL.GetSQLInsertAutoPrintPendingPrintGenerationVouchers(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pVoucherType", SqlDbType.Int).Value = (Int32)Type;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // InsertSessionId

    // Removes the queued row of the session for the given type only.
    public Boolean DeleteSessionId(Int64 SessionId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingGenerationVouchersSQL.GetSQLDeleteAutoPrintPendingPrintGenerationVouchers(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.Add("@pVoucherType", SqlDbType.Int).Value = (Int32)Type;
          // The affected row count is ignored, so deleting a session that isn't queued still
          // returns true.
          _cmd.ExecuteNonQuery();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteSessionId

    // Reads the queued sessions of the type with the data their receipt prints, oldest id first.
    public Boolean GetSessionIds(AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx, out List<eCashOutReceiptData> ListReceipts)
    {
      eCashOutReceiptData _receipt;
      DateTime _finished;

      // The list is created before the query runs. On an empty queue the caller gets an empty
      // list, and on failure it gets the rows read before the exception, never null.
      ListReceipts = new List<eCashOutReceiptData>();

      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingGenerationVouchersSQL.GetSQLGetAutoPrintPendingPrintGenerationVouchers(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pVoucherType", SqlDbType.Int).Value = (Int32)Type;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _receipt = new eCashOutReceiptData();
              // Ordinals follow the column order of the SELECT. Columns 0, 1, 7 and 9 are read
              // with no DBNull check, so a NULL there throws and the method returns false.
              _receipt.SessionId = _reader.GetInt64(0);
              _receipt.Type = _reader.GetInt32(1);
              // A NULL finish time falls back to the current local time. Date and Time are strings
              // in the current culture's short date and time patterns.
              _finished = _reader.IsDBNull(2) ? DateTime.Now : _reader.GetDateTime(2);
              _receipt.Date = _finished.ToShortDateString();
              _receipt.Time = _finished.ToShortTimeString();
              // NULL amount becomes 0, and NULL provider, EGM and player name become empty
              // strings.
              _receipt.ReceiptValue = _reader.IsDBNull(3) ? 0 : _reader.GetDecimal(3);
              _receipt.Provider = _reader.IsDBNull(4) ? String.Empty : _reader.GetString(4);
              _receipt.EGM = _reader.IsDBNull(5) ? String.Empty : _reader.GetString(5);
              _receipt.PlayerName = _reader.IsDBNull(6) ? String.Empty : _reader.GetString(6);
              _receipt.TerminalID = _reader.GetInt32(7);
              _receipt.TerminalName = _reader.IsDBNull(8) ? String.Empty : _reader.GetString(8);
              _receipt.AccountId = _reader.GetInt64(9);
              ListReceipts.Add(_receipt);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetSessionIds
  } // AutoPrintPendingPrintGenerationVouchersDAO
}
