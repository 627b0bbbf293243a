using System;
using WELVOLIA.Common.BaseResponse;
using static WELVOLIA.Common.BaseResponse.CommonResponses;

namespace WELVOLIA.Common.CardEncode
{
  /// <summary>
  /// Reads and saves card settings; every call returns its result inside a response wrapper.
  /// </summary>
  public interface ICardSettingService
  {
    /// <summary>
    /// Get the parameters for the settings provider in the cashier.
    /// </summary>
    BaseReponse<CardSettingDTO> Read();

    /// <summary>
    /// Saves the settings from the request; the result tells whether it succeeded.
    /// </summary>
    BaseReponse<Boolean> Update(BaseRequest<CardSettingDTO> request);

    /// <summary>
    /// Set the printer name for cash desk voucher printing.
    /// </summary>
    BaseReponse<Boolean> SetCardPrinterName(BaseRequest<CashierPrinterDTO> request);
    
    /// <summary>
    /// Returns the name of the printer to use to print cash desk vouchers.
    /// </summary>
    /// <returns>The name of the printer.</returns>
    BaseReponse<CashierPrinterDTO> GetCardPrinterName(Int32 cashierID);
  }
}
