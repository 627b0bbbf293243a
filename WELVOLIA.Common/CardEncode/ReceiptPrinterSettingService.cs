/*
 * Reads and writes a cashier terminal's receipt printer name in CASHIER_TERMINALS, keyed by
 * cashier ID. Each call opens its own DB_TRX and parameterized command and shares no state.
 * Failures are logged and reported through the result rather than thrown.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.ReceiptPrinter;
using WELVOLIA.Common.ReceiptPrinterEncode;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.CardEncode
{
    public class ReceiptPrinterSettingService : IReceiptPrinterSettingService
    {

        #region IReceiptPrinterSettingService Members
        /// <summary>
        /// The outcome goes in Result, while Success keeps its default. Result becomes true before
        /// Commit, so a failing Commit still ends false. An update that matches no row still ends
        /// true, and a null MetaDTO throws inside the try and ends false.
        /// </summary>
        public ReceiptPrinterEncode.BaseReponse<bool> SetReceiptPrinterName(ReceiptPrinterEncode.BaseRequest<ReceiptPrinterDTO> request)
        {
            var result = new ReceiptPrinterEncode.BaseReponse<Boolean>();
            var sql = new StringBuilder();
            sql.AppendLine("UPDATE CASHIER_TERMINALS SET CT_RECEIPT_PRINTER_NAME = @pReceiptPrinterName WHERE CT_CASHIER_ID = @pCashierID ");
            try
            {
                using (var trx = new DB_TRX())
                {
                    using (var sql_command = new SqlCommand(sql.ToString(), trx.SqlTransaction.Connection, trx.SqlTransaction))
                    {
                        sql_command.Parameters.Add("@pReceiptPrinterName", System.Data.SqlDbType.NVarChar).Value = request.MetaDTO.ReceiptPrinterName;
                        sql_command.Parameters.Add("@pCashierID", System.Data.SqlDbType.Int).Value = request.MetaDTO.CashierID;
                        sql_command.ExecuteNonQuery();
                        result.Result = true;
                    }
                    trx.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                result.Result = false;
            }
            return result;
        }

        public ReceiptPrinterEncode.BaseReponse<ReceiptPrinterDTO> GetReceiptPrinterName(int cashierID)
        {
            var result = new ReceiptPrinterEncode.BaseReponse<ReceiptPrinterDTO>();
            // On a center installation it returns at once with Success false and CashierID unset.
            if (WELVOLIA.CommonA.Misc.IsCenter())
            {
                return result;
            }
            var sql = new StringBuilder();
            result.Result.CashierID = cashierID;
            sql.AppendLine("SELECT ISNULL(CT_RECEIPT_PRINTER_NAME,'')  FROM CASHIER_TERMINALS WHERE CT_CASHIER_ID = @pCashierID ");
            try
            {
                // With the main database disconnected, Success stays false and CashierID is
                // already set.
                if (WGDB.IsMainDatabaseConnected)
                {
                    using (var trx = new DB_TRX())
                    {
                        using (var sql_command = new SqlCommand(sql.ToString(), trx.SqlTransaction.Connection, trx.SqlTransaction))
                        {
                            sql_command.Parameters.Add("@pCashierID", System.Data.SqlDbType.Int).Value = cashierID;
                            // ISNULL maps a NULL column to an empty string, but with no matching
                            // row ExecuteScalar returns null and so does the name. No Commit
                            // follows, since the query only reads.
                            result.Result.ReceiptPrinterName = (string)sql_command.ExecuteScalar();
                            result.Success = true;

                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Exception(ex);
                result.Result.ReceiptPrinterName = string.Empty;
                result.Success = false;
            }
            return result;
        }
        #endregion
    }
}
