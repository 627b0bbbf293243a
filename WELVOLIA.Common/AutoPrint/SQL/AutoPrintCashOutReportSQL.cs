/*
 * Builds two parameterized SQL texts for the AUTO_PRINT_CASH_OUT_RECEIPT_REPORT table: an insert
 * of one receipt row and an update of the status of rows matching a voucher id. The methods only
 * return strings and open no connection. The caller must bind every named parameter before
 * executing.
 */
namespace WELVOLIA.Common.AutoPrint.SQL
{
    using System.Text;

    public class AutoPrintCashOutReportSQL
    {
        #region Methods

        /// <summary>
        /// Get SQL for insert new cash out report
        /// </summary>
        public static string GetSQLInsertCashOutReport()
        {
            StringBuilder _sb = new StringBuilder();

            // The column list and the VALUES list are matched by position, thirteen columns to
            // thirteen parameters. Adding or reordering a column needs the same change in both
            // lists.
            _sb.AppendLine(" INSERT INTO [DBO].[AUTO_PRINT_CASH_OUT_RECEIPT_REPORT] ");
            _sb.AppendLine("            ([APCURR_VOUCHER_ID]                        ");
            _sb.AppendLine("            ,[APCURR_PLAY_SESSION_ID]                   ");
            _sb.AppendLine("            ,[APCURR_STATUS]                            ");
            _sb.AppendLine("            ,[APCURR_DATETIME]                          ");
            _sb.AppendLine("            ,[APCURR_PROVIDER]                          ");
            _sb.AppendLine("            ,[APCURR_EGM]                               ");
            _sb.AppendLine("            ,[APCURR_TRANSACTION_NO]                    ");
            _sb.AppendLine("            ,[APCURR_RECEIPT_NO]                        ");
            _sb.AppendLine("            ,[APCURR_AMOUNT]                            ");
            _sb.AppendLine("            ,[APCURR_PROV_ID]                           ");
            _sb.AppendLine("            ,[APCURR_ACCOUNT_ID]                        ");
            _sb.AppendLine("            ,[APCURR_ACCOUNT_HOLDER]                    ");
            _sb.AppendLine("            ,[APCURR_TERMINAL_ID])                      ");
            _sb.AppendLine("     VALUES (                                           ");
            _sb.AppendLine(" 		         @pVoucherId                                ");
            _sb.AppendLine("            ,@pPlaySessionId                            ");
            _sb.AppendLine("            ,@pStatus                                   ");
            // Parameter names differ from column names here: @pVoucherDate fills APCURR_DATETIME,
            // and later @pProviderId fills APCURR_PROV_ID.
            _sb.AppendLine("            ,@pVoucherDate                              ");
            _sb.AppendLine("            ,@pProvider                                 ");
            _sb.AppendLine("            ,@pEgm                                      ");
            _sb.AppendLine("            ,@pTransactionNumber                        ");
            _sb.AppendLine("            ,@pReceiptNumber                            ");
            _sb.AppendLine("            ,@pAmount                                   ");
            _sb.AppendLine("            ,@pProviderId                               ");
            _sb.AppendLine("            ,@pAccountId                                ");
            _sb.AppendLine("            ,@pAccountHolder                            ");
            _sb.AppendLine("            ,@pTerminalId )							              ");

            return _sb.ToString();
        } // GetSQLInsertCashOutReport

        /// <summary>
        /// Get SQL for update the status to printed for one cash out report
        /// </summary>
        public static string GetSQLUpdatePrintStatus()
        {
            StringBuilder _sb = new StringBuilder();

            // Filters on voucher id alone, so every report row with that voucher id receives the
            // new status. An id with no row updates zero rows without an SQL error.
            _sb.AppendLine(" UPDATE   AUTO_PRINT_CASH_OUT_RECEIPT_REPORT ");
            _sb.AppendLine("    SET   APCURR_STATUS     = @pStatus      ");
            _sb.AppendLine("  WHERE   APCURR_VOUCHER_ID = @pVoucherId   ");

            return _sb.ToString();
        } // GetSQLUpdatePrintStatus

        #endregion
    }
}
