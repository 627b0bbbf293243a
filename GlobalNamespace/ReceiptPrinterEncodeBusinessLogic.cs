// ReceiptPrinterEncodeBusinessLogic: the receipt printer set for a cashier terminal (CASHIER_TERMINALS), which the
// voucher printer factories name in the global namespace.
using System;
using WELVOLIA.Common;
using WELVOLIA.Common.CardEncode;

public class ReceiptPrinterEncodeBusinessLogic
{
  /// <summary>
  /// The receipt printer name of the session's cashier terminal: empty when none is set or it can't be read
  /// (false then).
  /// </summary>
  public Boolean GetReceiptPrinterSetInCashier(CashierSessionInfo CashierSessionInfo, out String ReceiptPrinterName)
  {
    ReceiptPrinterSettingService _service;

    ReceiptPrinterName = String.Empty;

    if (CashierSessionInfo == null)
    {
      return false;
    }

    _service = new ReceiptPrinterSettingService();
    var _response = _service.GetReceiptPrinterName(CashierSessionInfo.TerminalId);

    if (_response.Result != null && _response.Result.ReceiptPrinterName != null)
    {
      ReceiptPrinterName = _response.Result.ReceiptPrinterName;
    }

    return _response.Success;
  } // GetReceiptPrinterSetInCashier
} // ReceiptPrinterEncodeBusinessLogic
