// Accounts.EvalOperationCode: the operation code of a
// promotion credited to an account, which DB_AddPromotion books.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Determine Recharge Operation to perform. 
    /// </summary>
    /// <returns></returns>
    public static OperationCode EvalOperationCode(Int64 promotion_id, SqlTransaction SqlTrx)
    {
      // The parameter defaults to enabled. Only a redeemable promotion flagged to apply tax gets
      // PROMOTION_WITH_TAXES; everything else is PROMOTION.
      if (GeneralParam.GetBoolean("Cashier", "Promotions.RE.Tax.Enabled", true))
      {
        Promotion.TYPE_PROMOTION_DATA _promotion;
        _promotion = new Promotion.TYPE_PROMOTION_DATA();
        Promotion.ReadPromotionData(SqlTrx, promotion_id, _promotion);
        if (_promotion.credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE && _promotion.apply_tax)
        {
          return OperationCode.PROMOTION_WITH_TAXES;
        }
      }

      return OperationCode.PROMOTION;
    }
  } // Accounts
}
