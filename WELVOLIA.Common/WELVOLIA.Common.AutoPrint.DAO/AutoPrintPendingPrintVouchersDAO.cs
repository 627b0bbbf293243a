/*
 * Reads, adds and removes vouchers in the print queue, keyed by voucher id and type. Each call
 * runs on the caller's SqlTransaction, logs any exception and returns false instead of throwing.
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
  // Queue of vouchers waiting to be printed (AUTO_PRINT_PENDING_PRINT_VOUCHER), read with their HTML.
  public class AutoPrintPendingPrintVouchersDAO
  {
    // Reads at most AutoPrintConfig.CashoutBlockTop queued vouchers of the type, lowest id first.
    public Boolean GetVouchersToPrint(AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx, out List<ePendingPrintVoucher> ListPrintVouchers)
    {
      ePendingPrintVoucher _voucher;

      // Created first, so an empty queue or a failure still leaves a non-null list. After a
      // failure it holds the rows read before the exception.
      ListPrintVouchers = new List<ePendingPrintVoucher>();

      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingPrintVouchersSQL.GetSQLAutoPrintPendingPrintVouchers(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Type;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _voucher = new ePendingPrintVoucher();
              _voucher.VoucherId = _reader.GetInt64(0);
              // The stored integer is cast to VoucherType without a range check.
              _voucher.Type = (AutoPrintConfig.VoucherType)_reader.GetInt32(1);
              // A voucher whose HTML is NULL gets an empty string.
              _voucher.Html = _reader.IsDBNull(2) ? String.Empty : _reader.GetString(2);
              ListPrintVouchers.Add(_voucher);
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
    } // GetVouchersToPrint

    /// <summary>
    /// Delete and insert both need exactly one affected row. Deleting a voucher id and type pair
    /// that isn't queued returns false.
    /// </summary>
    public Boolean DeleteVouchersToPrint(Int64 VoucherId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingPrintVouchersSQL.GetSQLDeleteVouchersToPrint(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Type;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeleteVouchersToPrint

    /// <summary>
    /// A failed insert, for example one the database refuses, is logged and returns false; the
    /// transaction is left to the caller.
    /// </summary>
    public Boolean InsertVouchersToPrint(Int64 VoucherId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(AutoPrintPendingPrintVouchersSQL.GetSQLInsertVouchersToPrint(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Type;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // InsertVouchersToPrint
  } // AutoPrintPendingPrintVouchersDAO
}
