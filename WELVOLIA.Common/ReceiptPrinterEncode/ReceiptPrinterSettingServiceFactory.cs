/*
 * Each call creates a new CardEncode.ReceiptPrinterSettingService, returned as
 * IReceiptPrinterSettingService.
 */
using WELVOLIA.Common.ReceiptPrinter;

namespace WELVOLIA.Common.ReceiptPrinterEncode
{
    public class ReceiptPrinterSettingServiceFactory
    {
        public static IReceiptPrinterSettingService Create()
        {
            return new CardEncode.ReceiptPrinterSettingService();           
        }

    }
}
