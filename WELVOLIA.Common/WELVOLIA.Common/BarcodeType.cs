// Kind of a barcode, and the filters a keyboard-wedge listener registers with. Barcode encodes the
// kinds 0 to 99 in the code's last two digits, and builds the TITO validation numbers only for kinds
// outside that range, so the TITO kinds start at 100 and the listener filters at 200. The default
// value (Unknown) is a listener without filter.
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
    TitoStandardValidation = 100,
    TitoSecureEnhancedValidation = 101,
    TitoSystemValidation = 102,
    FilterAny = 200,
    FilterAnyBarcode = 201,
    FilterAnyTito = 202,
    FilterTrackData = 203,
    FilterBankCard = 204,
    Flyer = 205
  } // BarcodeType
}
