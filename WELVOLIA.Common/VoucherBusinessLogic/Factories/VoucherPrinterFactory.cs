/*
 * Wraps a VoucherPrinter instance, either newly created or supplied by the caller. Each Create
 * stamps it with the receipt printer set for the current cashier session and returns that same
 * instance, so repeated calls reuse one object.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public class VoucherPrinterFactory<T> where T : VoucherPrinter, new()
    {
        #region Constructors

        public T VoucherPrinter { get; set; }

        public VoucherPrinterFactory() : this(new T())
        {
        }

        public VoucherPrinterFactory(
            T voucherPrinter)
        {
            VoucherPrinter = voucherPrinter;
        }

        #endregion

        #region Public Methods

        public T Create()
        {
            string receiptPrinterName = string.Empty;

            var receiptPrinterEncodeBusinessLogic = new global::ReceiptPrinterEncodeBusinessLogic();
            // The printer name comes back through the out parameter and replaces the empty
            // default.
            receiptPrinterEncodeBusinessLogic.GetReceiptPrinterSetInCashier(CommonCashierInformation.CashierSessionInfo(), out receiptPrinterName);

            VoucherPrinter.PrinterName = receiptPrinterName;

            return VoucherPrinter;
        }

        #endregion
    }
}
