// TaxCustody.TYPE: the "Cashier.TaxCustody" / "Type" values under the names the cashout prize voucher reads them
// (the register total for every operation, the redeem total only for chips, the prize coupon total only for
// machines: the same values as TaxCustodyType Both, OnlyGamingTables, OnlyMachines, compared with TaxCustody.Type()).
using System;

namespace WELVOLIA.Common
{
  public partial class TaxCustody
  {
    public static class TYPE
    {
      public const Int32 CHIPS_SALE_REGISTER_TOTAL = (Int32)TaxCustodyType.Both;
      public const Int32 ONLY_PRIZE_COUPON_TOTAL = (Int32)TaxCustodyType.OnlyMachines;
      public const Int32 ONLY_REDEEM_TOTAL = (Int32)TaxCustodyType.OnlyGamingTables;
    } // TYPE
  } // TaxCustody
}
