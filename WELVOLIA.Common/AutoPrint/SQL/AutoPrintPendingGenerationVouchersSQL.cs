/*
 * Supplies the SQL for the AUTO_PRINT_PENDING_GENERATION_VOUCHER queue, whose rows pair a play
 * session id with a voucher type. The insert enqueues a session for one type and the delete
 * dequeues exactly that pair. The select lists the queued sessions of one type, joined with their
 * play session, terminal and account data. All three bind @pVoucherType, so queues for different
 * types are read and cleared independently.
 */
using System.Text;

namespace WELVOLIA.Common.AutoPrint.SQL
{
    public class AutoPrintPendingGenerationVouchersSQL
    {
        /// <summary>
        /// Get SQL for insert a session an voucher type 
        /// </summary>
        public static string GetSQLInsertAutoPrintPendingPrintGenerationVouchers()
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" INSERT INTO   AUTO_PRINT_PENDING_GENERATION_VOUCHER ");
            _sb.AppendLine("             ( APPGV_SESSION_ID                      ");
            _sb.AppendLine("             , APPGV_TYPE )                          ");
            _sb.AppendLine("    VALUES   (                                       ");
            _sb.AppendLine("                @pSessionId                          ");
            _sb.AppendLine("             ,  @pVoucherType )                      ");

            return _sb.ToString();
        } // GetSQLInsertAutoPrintPendingPrintGenerationVouchers


        /// <summary>
        /// Get SQL for delete a session an voucher type 
        /// </summary>
        public static string GetSQLDeleteAutoPrintPendingPrintGenerationVouchers()
        {
            StringBuilder _sb = new StringBuilder();

            // Removes only the queued row for the session and the given voucher type.
            _sb.AppendLine(" DELETE FROM   AUTO_PRINT_PENDING_GENERATION_VOUCHER ");
            _sb.AppendLine("       WHERE   APPGV_SESSION_ID = @pSessionId        ");
            _sb.AppendLine("         AND   APPGV_TYPE = @pVoucherType            ");

            return _sb.ToString();
        } // GetSQLDeleteAutoPrintPendingPrintGenerationVouchers

        /// <summary>
        /// Get SQL for Get Sessions with vouchers to geberate pendings
        /// </summary>
        public static string GetSQLGetAutoPrintPendingPrintGenerationVouchers()
        {
            StringBuilder _sb = new StringBuilder();

            // Rows come back in this column order: session id, type, finished, final balance,
            // provider id, serial number, holder name, terminal id, terminal name, account id. Any
            // reader that reads by ordinal must follow it.
            _sb.AppendLine("        SELECT   APPGV.APPGV_SESSION_ID                                        ");
            _sb.AppendLine("               , APPGV.APPGV_TYPE                                              ");
            _sb.AppendLine("               , PS.PS_FINISHED                                                ");
            _sb.AppendLine("               , PS.PS_FINAL_BALANCE                                           ");
            _sb.AppendLine("               , TE.TE_PROVIDER_ID                                             ");
            _sb.AppendLine("               , TE.TE_SERIAL_NUMBER                                           ");
            _sb.AppendLine("               , AC.AC_HOLDER_NAME                                             ");
            _sb.AppendLine("               , TE.TE_TERMINAL_ID                                             ");
            _sb.AppendLine("               , TE.TE_NAME                                                    ");
            _sb.AppendLine("               , AC.AC_ACCOUNT_ID                                              ");
            _sb.AppendLine("          FROM   AUTO_PRINT_PENDING_GENERATION_VOUCHER APPGV                   ");
            // Inner joins mean a queued row is returned only if its play session, that session's
            // terminal and its account all have matching rows.
            _sb.AppendLine("    INNER JOIN   PLAY_SESSIONS PS ON PS.PS_PLAY_SESSION_ID = APPGV_SESSION_ID  ");
            _sb.AppendLine("    INNER JOIN   TERMINALS TE ON TE.TE_TERMINAL_ID = PS.PS_TERMINAL_ID         ");
            _sb.AppendLine("    INNER JOIN   ACCOUNTS AC ON AC_ACCOUNT_ID = PS.PS_ACCOUNT_ID               ");
            _sb.AppendLine("         WHERE   APPGV.APPGV_TYPE = @pVoucherType                              ");
            // Lowest session id first, so the output order is stable for the same queue contents.
            _sb.AppendLine("      ORDER BY   APPGV.APPGV_SESSION_ID ASC 					                      ");

            return _sb.ToString();
        } // GetSQLGetAutoPrintPendingPrintGenerationVouchers
    }
}
