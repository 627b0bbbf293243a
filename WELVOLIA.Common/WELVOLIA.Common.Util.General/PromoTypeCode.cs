// PromoTypeCode: the PM_TYPE codes of the promotions an account's promotion query (in Promotion) names,
// taken from PROMOTION_TYPE (its older numbers: manual 0, preassigned 9, multisite 110, multisite preassigned 111).
using System;
using PROMOTION_TYPE = Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE;

namespace WELVOLIA.Common.Util.General
{
  public static class PromoTypeCode
  {
    public const Int32 Manual = (Int32)PROMOTION_TYPE.MANUAL;
    public const Int32 Preassigned = (Int32)PROMOTION_TYPE.PREASSIGNED;
    public const Int32 MultiSite = (Int32)PROMOTION_TYPE.MULTISITE_PROMOTION;
    public const Int32 MSPreassigned = (Int32)PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;
    public const Int32 Pacin = (Int32)PROMOTION_TYPE.PACIN;
  } // PromoTypeCode
}
