/*
 * Writes and updates rows of the cash out receipt report through parameterised commands on the
 * caller's transaction. Both methods catch any exception, log it and return false, so a caller
 * only sees a Boolean. Neither commits; that is left to whoever owns SqlTrx.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common.AutoPrint.Entities;
using WELVOLIA.Common.AutoPrint.SQL;

namespace WELVOLIA.Common.AutoPrint.DAO
{
  // Report rows of the generated cash out receipts (AUTO_PRINT_CASH_OUT_RECEIPT_REPORT) and their print status.
  public class AutoPrintCashOutReportDAO
  {
    /// <summary>
    /// True only when the insert affects exactly one row. A null SqlTrx throws on SqlTrx.Connection
    /// inside the try and ends as a logged false.
    /// </summary>
    public Boolean InsertCashOutReport(eCashOutReceiptData CashData, Int64 VoucherId, Int64 PlaySessionId, AutoPrintConfig.AutoPrintStatus Status, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintCashOutReportSQL.GetSQLInsertCashOutReport(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;
          _cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          // The voucher date is the local clock of this process at insert time, not a database
          // time.
          _cmd.Parameters.Add("@pVoucherDate", SqlDbType.DateTime).Value = DateTime.Now;
          // Null strings are sent as empty strings, so these report columns get '' rather than
          // NULL.
          _cmd.Parameters.Add("@pProvider", SqlDbType.NVarChar, 50).Value = CashData.Provider ?? String.Empty;
          _cmd.Parameters.Add("@pEgm", SqlDbType.NVarChar, 50).Value = CashData.EGM ?? String.Empty;
          _cmd.Parameters.Add("@pTransactionNumber", SqlDbType.BigInt).Value = CashData.TransactionNumber;
          _cmd.Parameters.Add("@pReceiptNumber", SqlDbType.BigInt).Value = CashData.ReceiptNumber;
          _cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = (Decimal)CashData.ReceiptValue;
          _cmd.Parameters.Add("@pProviderId", SqlDbType.NVarChar, 50).Value = CashData.Provider ?? String.Empty;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = CashData.AccountId;
          _cmd.Parameters.Add("@pAccountHolder", SqlDbType.NVarChar, 200).Value = CashData.PlayerName ?? String.Empty;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = CashData.TerminalID;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // InsertCashOutReport

    /// <summary>
    /// Sets the status on the rows of one voucher id.
    /// </summary>
    public Boolean UpdatePrintStatus(Int64 VoucherId, AutoPrintConfig.AutoPrintStatus Status, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintCashOutReportSQL.GetSQLUpdatePrintStatus(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Status;
          _cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;

          // Here ">= 1" accepts more than one row for the voucher id, while zero matching rows
          // returns false.
          return _cmd.ExecuteNonQuery() >= 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdatePrintStatus
  } // AutoPrintCashOutReportDAO
}
