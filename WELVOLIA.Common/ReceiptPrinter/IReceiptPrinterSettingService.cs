using WELVOLIA.Common.ReceiptPrinterEncode;

namespace WELVOLIA.Common.ReceiptPrinter
{
  /// <summary>
  /// Printer names are stored per cashier, as the read method is keyed by cashier ID.
  /// </summary>
  public interface IReceiptPrinterSettingService
  {
    /// <summary>
    /// Save ReceiptPrinter name in the ReceiptPrinter table
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    BaseReponse<bool> SetReceiptPrinterName(BaseRequest<ReceiptPrinterDTO> request);

    /// <summary>
    /// Get ReceiptPrinter name in the ReceiptPrinter table
    /// </summary>
    /// <param name="cashierID"></param>
    /// <returns></returns>
    BaseReponse<ReceiptPrinterDTO> GetReceiptPrinterName(int cashierID);
  }
}
