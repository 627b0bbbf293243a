// System type of a catalog (CAT_SYSTEM_TYPE); numbered as the copy in 005 Catalog.cs.
namespace Bralavia.Constants.Legacy
{
  public enum CatalogSystemType
  {
    Default = 0,
    ApplyTax = 1,
    RemoveTax = 2,
    ContractType = 3,
    AFIP_GamingTablesType = 4,
    MultiSeatMachineType = 5,
    Vendors = 6,
    ClassType = 7,
    GameDescription = 8,
    NumReelsType = 9,
    NumberOfReels = 10,
    PrefCustomerCatalogGroup = 11,
    ProgressiveType = 12,
    WAP = 13,
    WYSIWYG = 14
  } // CatalogSystemType
}
