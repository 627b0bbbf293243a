/*
 * Builds the text of one SQL batch that activates a pre-assigned account promotion and returns its
 * balance data. The batch copies the matching ACCOUNT_PROMOTIONS rows into a table variable, then
 * updates those rows, then selects the copy, so the caller gets a single result set. The caller
 * must bind every @p parameter used in the text. The method only chooses which SET clauses go into
 * the UPDATE, based on the pending-draw flag and the promotion type held in the row.
 */
using System;
using System.Data;
using System.Text;
using Bralavia.Constants.Legacy;
using Promotions = Bralavia.Constants.Legacy.Promotions;

namespace WELVOLIA.Common
{
  public class ActivePreasignedPromotionQuery : IActivePromotionQuery
  {

    #region IActivePromotionQuery

    /// <summary>
    /// Returns the batch text only; nothing is run here. The promotion type test reads column index
    /// 7 of accountPromotion, and only when the row's table has an ACP_PROMO_TYPE column.
    /// </summary>
    public string GetQuery(DataRow accountPromotion, Boolean isPendingTerminalDraw, Boolean isRedeemAndTransfer)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // @Now is read once, so the expiry test, the activation time and ACP_UPDATED all use the
      // same instant throughout the batch.
      _sb.AppendLine("  DECLARE @Now AS DATETIME     ");
      _sb.AppendLine("      SET @Now = GETDATE()    ");

      // The columns follow the same order as the SELECT below, because INSERT ... SELECT matches
      // columns by position.
      _sb.AppendLine("  DECLARE @Balance table(      ");
      _sb.AppendLine("  ACP_BALANCE MONEY,           ");
      _sb.AppendLine("  ACP_CREDIT_TYPE INT,         ");
      _sb.AppendLine("  ACP_PROMO_ID BIGINT,         ");
      _sb.AppendLine("  ACP_OPERATION_ID BIGINT,     ");
      _sb.AppendLine("  ACP_STATUS INT,              ");
      _sb.AppendLine("  ACP_PROMO_TYPE INT,          ");
      _sb.AppendLine("  ACP_PROMO_NAME NVARCHAR(50), ");
      _sb.AppendLine("  ACP_PRIZE_TYPE INT,          ");
      _sb.AppendLine("  ACP_PRIZE_GROSS MONEY,       ");
      _sb.AppendLine("  ACP_PRIZE_TAX1 MONEY,        ");
      _sb.AppendLine("  ACP_PRIZE_TAX2 MONEY,        ");
      _sb.AppendLine("  ACP_PRIZE_TAX3 MONEY        )");

      // Insert to new temporary table ACP_BALANCE to return later who had before update
      _sb.AppendLine("  INSERT INTO @Balance                                             ");
      _sb.AppendLine("  SELECT   ACP_BALANCE                                             ");
      _sb.AppendLine("         , ACP_CREDIT_TYPE                                         ");
      _sb.AppendLine("         , ACP_PROMO_ID                                            ");
      _sb.AppendLine("         , ACP_OPERATION_ID                                        ");
      // The copy stores the status the UPDATE computes, not the row's current status. Example: an
      // expiration date already past gives Expired. Otherwise, redeemable or point credit gives
      // Redeemed, gift credit gives Awarded, and any other credit type gives Active.
      _sb.AppendLine("         ,(CASE WHEN @pExpirationDate <= @Now                       ");
      _sb.AppendLine("           THEN @pStatusExpired                                    ");
      _sb.AppendLine("           ELSE (CASE WHEN ACP_CREDIT_TYPE IN ( @pCreditRedeemable ");
      _sb.AppendLine("                                              , @pCreditPoint )    ");
      _sb.AppendLine("                      THEN @pStatusRedeemed                        ");
      _sb.AppendLine("                      WHEN ACP_CREDIT_TYPE = @pCreditGift          ");
      _sb.AppendLine("                      THEN @pStatusAwarded                         ");
      _sb.AppendLine("                      ELSE @pStatusActive                          ");
      _sb.AppendLine("                 END)                                              ");
      _sb.AppendLine("           END) ACP_STATUS                                         ");
      _sb.AppendLine("         , ACP_PROMO_TYPE                                          ");
      _sb.AppendLine("         , ACP_PROMO_NAME                                          ");
      // Null prize values come back as 0, so readers of the result set always get numbers.
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TYPE,  0) ACP_PRIZE_TYPE              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_GROSS, 0) ACP_PRIZE_GROSS             ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX1,  0) ACP_PRIZE_TAX1              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX2,  0) ACP_PRIZE_TAX2              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX3,  0) ACP_PRIZE_TAX3              ");
      _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS                                      ");
      _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                             ");
      // This filter includes NOT_AWARDED rows only for the PACIN type, the same as the UPDATE.
      _sb.AppendLine("     AND   ( (ACP_STATUS     in (@pStatusAwarded, @pStatusPreAssigned,");
      _sb.AppendLine("                              @pStatusPendingDraw, @pStatusBought) ) ");
      _sb.AppendLine("     OR      (ACP_STATUS     = @pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin) )  ");

      // Insert/Update ACCOUNT_PROMOTIONS
      _sb.AppendLine("   UPDATE  ACCOUNT_PROMOTIONS ");
      _sb.AppendLine("      SET                     ");


      // With a pending terminal draw the stored ACP_STATUS is left as it is, although the copy
      // still reports the computed status.
      if (!isPendingTerminalDraw)
      {
        _sb.AppendLine("       ACP_STATUS     = (CASE WHEN @pExpirationDate <= @Now                     ");
        _sb.AppendLine("                                THEN @pStatusExpired                            ");
        _sb.AppendLine("                                ELSE (CASE WHEN ACP_CREDIT_TYPE IN ( @pCreditRedeemable");
        _sb.AppendLine("                                                                   , @pCreditPoint ) ");
        _sb.AppendLine("                                           THEN @pStatusRedeemed                  ");
        _sb.AppendLine("                                           WHEN ACP_CREDIT_TYPE = @pCreditGift    ");
        _sb.AppendLine("                                           THEN @pStatusAwarded                   ");
        _sb.AppendLine("                                           ELSE @pStatusActive                    ");
        _sb.AppendLine("                                      END)                                        ");
        _sb.AppendLine("                           END)                                                   ");
        // This comma is emitted only together with the status clause, so ACP_ACTIVATION is still a
        // valid first assignment when the status clause is skipped.
        _sb.AppendLine("       ,                                                                          ");
      }
      // An expired promotion gets a null activation time; any other gets @Now.
      _sb.AppendLine("      ACP_ACTIVATION  = (CASE WHEN @pExpirationDate <= @Now   ");
      _sb.AppendLine("                                  THEN NULL                   ");
      _sb.AppendLine("                                  ELSE @Now                   ");
      _sb.AppendLine("                             END)                             ");
      _sb.AppendLine("         , ACP_UPDATED    = @Now                              ");

      // Manual promotions also take the expiration date bound by the caller.
      if (accountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE")
        && (Promotions.PROMOTION_TYPE) accountPromotion[7] == Promotions.PROMOTION_TYPE.MANUAL)
      {
        _sb.AppendLine("         , ACP_EXPIRATION    = @pExpirationDate     ");
      }

      // Play-session coupons that come from a manual promotion take both the expiration date and
      // the redeeming site.
      if (accountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE")
        && (Promotions.PROMOTION_TYPE)accountPromotion[7] == Promotions.PROMOTION_TYPE.PLAY_SESSION_WITH_COUPON_FROM_MANUAL_PROMOTION)
      {
        _sb.AppendLine("         , ACP_EXPIRATION    = @pExpirationDate     ");
        _sb.AppendLine("         , ACP_SITE_REDEEMED    = @pSiteRedeemed     ");
      }

      // This is the same filter as the copy above, so the returned rows are the rows this UPDATE
      // changes.
      _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                                                    ");
      _sb.AppendLine("     AND   ( (ACP_STATUS     in (@pStatusAwarded, @pStatusPreAssigned, @pStatusPendingDraw, @pStatusBought) ) ");
      _sb.AppendLine("     OR      (ACP_STATUS     = @pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin) )  ");

      // Return balance data
      
	  _sb.AppendLine("   SELECT * FROM @Balance ");

      return _sb.ToString();

    }

    #endregion

  }
}
