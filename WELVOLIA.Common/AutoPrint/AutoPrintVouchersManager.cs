/*
 * Lazily creates and hands out three business-logic objects for automatic voucher printing: one
 * for vouchers pending print, one for cash-out receipt reports and one for vouchers pending
 * generation. Each property builds its object on first read and keeps it in a private field. Later
 * reads through the same manager then return that same instance.
 */
namespace WELVOLIA.Common.AutoPrint
{
    using WELVOLIA.Common.AutoPrint.BusinessLogic;

    public class AutoPrintVouchersManager
    {
        #region Members

        private AutoPrintPendingPrintVouchersBL m_auto_print_pending_print_vouchers_BL;
        private AutoPrintCashOutReportBL m_auto_print_cash_out_report_BL;
        private AutoPrintPendingGenerationVouchersBL m_auto_print_pending_generation_vouchers_BL;
        #endregion

        #region Properties

        public AutoPrintPendingPrintVouchersBL PendingPrintVouchers
        {
            get
            {
                // The first read creates the object and caches it here, so every later read of
                // this property returns the same instance instead of a fresh one.
                if (this.m_auto_print_pending_print_vouchers_BL == null)
                {
                    this.m_auto_print_pending_print_vouchers_BL = new AutoPrintPendingPrintVouchersBL();
                }
                return this.m_auto_print_pending_print_vouchers_BL;
            }
        }

        public AutoPrintCashOutReportBL CashOutReport
        {
            get
            {
                if (this.m_auto_print_cash_out_report_BL == null)
                {
                    this.m_auto_print_cash_out_report_BL = new AutoPrintCashOutReportBL();
                }
                return this.m_auto_print_cash_out_report_BL;
            }
        }

        public AutoPrintPendingGenerationVouchersBL PendingGenerationVouchers
        {
            get
            {
                if (this.m_auto_print_pending_generation_vouchers_BL == null)
                {
                    this.m_auto_print_pending_generation_vouchers_BL = new AutoPrintPendingGenerationVouchersBL();
                }
                return this.m_auto_print_pending_generation_vouchers_BL;
            }
        }
        #endregion

    }
}
