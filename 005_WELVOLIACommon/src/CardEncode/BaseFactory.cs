using WELVOLIA.Common.CardEncode.DTO;
using WELVOLIA.Common.CardEncode.Business.Service.Interface;
using WELVOLIA.Common.CardEncode.Business.Service;

namespace WELVOLIA.Common.CardEncode
{
  #region BaseRequestFactory

  /// <summary>
  /// A static generic class to create a base request
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public static class BaseRequestFactory<T> where T : new ()
  {
    /// <summary>
    /// Wraps the given DTO in a request. Passing null replaces the default instance, so MetaDTO
    /// becomes null.
    /// </summary>
    public static BaseRequest<T> Create(T dto)
    {
      return new BaseRequest<T>() { MetaDTO = dto };
    }
  }
  #endregion

  #region CashierPrinterDTOFactory

  /// <summary>
  /// A factory to create cashier printer dto
  /// </summary>
  public static class CashierPrinterDTOFactory
  {
    /// <summary>
    /// Builds the DTO from a cashier id and printer name; no validation is done on either value.
    /// </summary>
    public static CashierPrinterDTO Create(int cashierID, string cardPrinterName) 
    {
      return new CashierPrinterDTO() { CashierID = cashierID,  CardPrinterName = cardPrinterName };
    }
  }
  #endregion

  #region CardSettingServiceFactory

  public  class CardSettingServiceFactory
  {
    /// <summary>
    /// Returns a new CardSettingService on every call; no instance is shared.
    /// </summary>
    public  static ICardSettingService Create()
    {
      return new CardSettingService();
    }
  }
  #endregion
}
