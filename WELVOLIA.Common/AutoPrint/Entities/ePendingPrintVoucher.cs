/*
 * Holds one voucher queued for automatic printing: its id, voucher type, print status and HTML
 * text. The constructor sets the status to Pending.
 */
namespace WELVOLIA.Common.AutoPrint.Entities
{
    using Bralavia.Constants.Legacy;
    public class ePendingPrintVoucher
    {
        #region properties

        public long VoucherId { get; set; }
        public AutoPrintConfig.VoucherType  Type { get; set; }
        public AutoPrintConfig.AutoPrintStatus Status { get; set; }
        public string Html { get; set; }

        #endregion

        #region constructor

        public ePendingPrintVoucher()
        {
            this.Status = AutoPrintConfig.AutoPrintStatus.Pending;
        }
        #endregion
    }
}
