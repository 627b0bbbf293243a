/*
 * Builds the SQL for the AUTO_PRINT_PENDING_PRINT_VOUCHER queue. The select returns the next block
 * of queued vouchers of one type together with their HTML from CASHIER_VOUCHERS. The delete
 * removes one handled voucher, and the insert queues a voucher id under a type. Each statement
 * filters or inserts on both voucher id and type.
 */
namespace WELVOLIA.Common.AutoPrint.SQL
{
    using System.Text;
    using WELVOLIA.Common.AutoPrint.BusinessLogic;
    using Bralavia.Constants.Legacy;

    public class AutoPrintPendingPrintVouchersSQL
    {
        #region Methods

        /// <summary>
        /// Get SQL for Get List Pending Vouchers to Print
        /// </summary>
        public static string GetSQLAutoPrintPendingPrintVouchers()
        {
            StringBuilder _sb = new StringBuilder();

            // The TOP count is formatted into the text from AutoPrintConfig.CashoutBlockTop on
            // every call rather than bound as a parameter. With a value of 20, one run returns at
            // most 20 rows, lowest voucher id first.
            _sb.AppendLine(string.Format("     SELECT   TOP {0} APPPV_VOUCHER_ID		                                      ", AutoPrintConfig.CashoutBlockTop));
            _sb.AppendLine("                      		, APPPV_TYPE										                                        ");
            _sb.AppendLine("                       		, CV_HTML											                                          ");
            _sb.AppendLine("                     FROM   AUTO_PRINT_PENDING_PRINT_VOUCHER APPPV						                ");
            // Because this is an inner join, a queued voucher with no CASHIER_VOUCHERS row is
            // never selected and stays in the queue.
            _sb.AppendLine("               INNER JOIN   CASHIER_VOUCHERS CV ON CV.CV_VOUCHER_ID = APPPV.APPPV_VOUCHER_ID	");
            _sb.AppendLine("                    WHERE   APPPV_TYPE = @pType											                              ");
            _sb.AppendLine("                 ORDER BY   APPPV_VOUCHER_ID ASC										                              ");

            return _sb.ToString();
        } // GetSQLAutoPrintPendingPrintVouchers

        /// <summary>
        /// Get SQL for Delete Vouchers that have been printed
        /// </summary>
        public static string GetSQLDeleteVouchersToPrint()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" DELETE FROM   AUTO_PRINT_PENDING_PRINT_VOUCHER ");
            // Both id and type must match, so a voucher queued under two types is removed from one
            // queue at a time.
            _sb.AppendLine("       WHERE   APPPV_VOUCHER_ID = @pVoucherId   ");
            _sb.AppendLine("         AND   APPPV_TYPE	      = @pType        ");

            return _sb.ToString();
        } // GetSQLDeleteVouchersToPrint

        /// <summary>
        /// Get SQL for Insert Vouchers pending to print
        /// </summary>
        public static string GetSQLInsertVouchersToPrint()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" INSERT INTO   AUTO_PRINT_PENDING_PRINT_VOUCHER ");
            _sb.AppendLine("             ( APPPV_VOUCHER_ID                 ");
            _sb.AppendLine("             , APPPV_TYPE )                     ");
            _sb.AppendLine("      VALUES                                    ");
            _sb.AppendLine("             ( @pVoucherId                      ");
            _sb.AppendLine("             , @pType )                         ");
            return _sb.ToString();
        } // GetSQLInsertVouchersToPrint
        #endregion
    }
}
