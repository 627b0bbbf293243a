// CardData (promotion amounts of an account): counts the active non-redeemable promotions and cover
// coupons by credit type and sums the won-lock part, as CardData.PromotionRemoveAllowed reads them.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    // ACP_PROMO_TYPE of the cover coupons (the number MultiPromos and Accounts.DB_Recharge give)
    private const Int32 PROMO_TYPE_COVER_COUPON = 2;

    /// <summary>
    /// Fills NumberOfPromosByCreditType, NumberOfCoverCouponByCreditType, NonRedeemableWonLock and
    /// WonLockExists of CardInfo from the active NR1/NR2 promotions of the account.
    /// </summary>
    private static Boolean CalculatePromotionsAmount(Int64 AccountId, CardData CardInfo, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      ACCOUNT_PROMO_CREDIT_TYPE _credit_type;

      CardInfo.NumberOfPromosByCreditType.Clear();
      CardInfo.NumberOfCoverCouponByCreditType.Clear();
      CardInfo.NonRedeemableWonLock = 0;
      CardInfo.WonLockExists = false;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   ACP_CREDIT_TYPE ");
        _sb.AppendLine("       , COUNT(*) ");
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN ACP_PROMO_TYPE = @pPromoCoverCoupon THEN 1 ELSE 0 END), 0) ");
        _sb.AppendLine("       , ISNULL(SUM(CASE WHEN ACP_WONLOCK IS NOT NULL THEN ACP_BALANCE ELSE 0 END), 0) ");
        _sb.AppendLine("  FROM   ACCOUNT_PROMOTIONS ");
        _sb.AppendLine(" WHERE   ACP_ACCOUNT_ID  = @pAccountId ");
        _sb.AppendLine("   AND   ACP_STATUS      = @pStatusActive ");
        _sb.AppendLine("   AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2) ");
        _sb.AppendLine(" GROUP BY ACP_CREDIT_TYPE ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _cmd.Parameters.Add("@pPromoCoverCoupon", SqlDbType.Int).Value = PROMO_TYPE_COVER_COUPON;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)_reader.GetInt32(0);

              CardInfo.NumberOfPromosByCreditType[_credit_type] = _reader.GetInt32(1);
              CardInfo.NumberOfCoverCouponByCreditType[_credit_type] = _reader.GetInt32(2);
              CardInfo.NonRedeemableWonLock += _reader.GetDecimal(3);
            }
          }
        }

        // Any NR balance held by won-lock promotions lets the cashier withhold or discount it.
        CardInfo.WonLockExists = CardInfo.NonRedeemableWonLock > 0;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CalculatePromotionsAmount
  } // CardData
}
