using WELVOLIA.Common.ReceiptPrinter;
namespace WELVOLIA.Common.ReceiptPrinterEncode
{
    /// <summary>
    /// Builds a receipt printer DTO for one cashier; ReceiptPrinterID is left at 0.
    /// </summary>
    public static class ReceiptPrinterDTOFactory
    {

        // <summary> Create a BaseRequest object </summary>
        // <returns> BaseRequestDTO object </returns>
        public static WELVOLIA.Common.ReceiptPrinter.ReceiptPrinterDTO Create(int cashierID, string receiptPrinterName)
        {
            return new WELVOLIA.Common.ReceiptPrinter.ReceiptPrinterDTO() { CashierID = cashierID, ReceiptPrinterName = receiptPrinterName };
        }
    }
}
