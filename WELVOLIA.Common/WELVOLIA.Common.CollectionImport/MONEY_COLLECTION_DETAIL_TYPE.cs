// MONEY_COLLECTION_DETAIL_TYPE: what a MONEY_COLLECTION_DETAILS row counts, written to its
// MCD_CAGE_CURRENCY_TYPE: MAIN, the bills of the site's currency (CageCurrencyType.Bill, 0).
namespace WELVOLIA.Common.CollectionImport
{
  public enum MONEY_COLLECTION_DETAIL_TYPE
  {
    MAIN = 0
  } // MONEY_COLLECTION_DETAIL_TYPE
}
