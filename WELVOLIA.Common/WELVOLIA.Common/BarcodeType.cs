// Kind of a barcode (as Barcode encodes it), and the filters a keyboard-wedge listener registers with.
// The default value (Unknown) is a listener without filter.
namespace WELVOLIA.Common
{
  public enum BarcodeType
  {
    Unknown = 0,
    Account = 1,
    Handpay = 2,
    Gift = 3,
    PayOrder = 4,
    Reception = 5,
    TitoStandardValidation = 6,
    TitoSecureEnhancedValidation = 7,
    TitoSystemValidation = 8,
    Flyer = 9,
    FilterAny = 10,
    FilterAnyBarcode = 11,
    FilterAnyTito = 12,
    FilterTrackData = 13,
    FilterBankCard = 14
  } // BarcodeType
}
