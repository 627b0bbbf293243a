/*
 * Holds a receipt printer ID, a cashier ID and a printer name.
 */
namespace WELVOLIA.Common.ReceiptPrinter
{

    public class ReceiptPrinterDTO
    {
        public int ReceiptPrinterID { get; set; }
        public int CashierID { get; set; }
        public string ReceiptPrinterName { get; set; }       
    }
}
