/*
 * Card settings service: reads or updates settings and sets or gets a cashier's card printer name,
 * with every result wrapped in BaseReponse.
 */
namespace WELVOLIA.Common.CardEncode
{
  public interface ICardSettingService
  {
    BaseReponse<CardSettingDTO> Read();
    BaseReponse<bool> Update(BaseRequest<CardSettingDTO> request);    
    BaseReponse<bool> SetCardPrinterName(BaseRequest<CashierPrinterDTO > request);
    BaseReponse<CashierPrinterDTO> GetCardPrinterName(int cashierID);
  }
}
