/*
 * Builds one T-SQL batch for a promotion unique id. The batch copies the matching
 * ACCOUNT_PROMOTIONS rows into a table variable, updates those same rows, then returns the copy.
 * The copy already carries the status the update computes, next to the balance, credit type and
 * prize amounts. The two flags and the promotion type in the passed row only choose which SET
 * clauses appear. Every value, the unique id included, arrives as an @p parameter that the caller
 * binds.
 */
using System.Data;
using System.Text;
using Bralavia.Constants;

namespace WELVOLIA.Common
{
  public class ActivePromotionQuery : IActivePromotionQuery
  {
    /// <summary>
    /// The returned text embeds no row values: accountPromotion only decides whether the site
    /// clause is added, so the same query can be run again with different parameter values.
    /// </summary>
    public string GetQuery(DataRow accountPromotion, bool isPendingTerminalDraw, bool isRedeemAndTransfer)
    {
      StringBuilder _sb = new StringBuilder();
      // A single @Now keeps the expiry test, the activation time and ACP_UPDATED on the same
      // instant.
      _sb.AppendLine("  DECLARE @Now AS DATETIME     ");
      _sb.AppendLine("      SET @Now = GETDATE()    ");

      // The INSERT below has no column list, so this column order must match its SELECT list
      // position by position.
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
      _sb.AppendLine("  INSERT INTO @Balance                                             ");
      _sb.AppendLine("  SELECT   ACP_BALANCE                                             ");
      _sb.AppendLine("         , ACP_CREDIT_TYPE                                         ");
      _sb.AppendLine("         , ACP_PROMO_ID                                            ");
      _sb.AppendLine("         , ACP_OPERATION_ID                                        ");
      // Expiry is tested before credit type, so a redeemable row whose ACP_EXPIRATION equals @Now
      // reports expired rather than redeemed, because the test is <=.
      _sb.AppendLine("         ,(CASE WHEN ACP_EXPIRATION <= @Now                        ");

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
      // Missing prize fields come back as 0, so readers of the result never meet NULL in these
      // five columns.
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TYPE,  0) ACP_PRIZE_TYPE              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_GROSS, 0) ACP_PRIZE_GROSS             ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX1,  0) ACP_PRIZE_TAX1              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX2,  0) ACP_PRIZE_TAX2              ");
      _sb.AppendLine("         , ISNULL (ACP_PRIZE_TAX3,  0) ACP_PRIZE_TAX3              ");
      _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS                                      ");
      _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                             ");
      // The copy takes the same rows as the UPDATE: not-awarded rows only for the PACIN type.
      _sb.AppendLine("     AND   ( (ACP_STATUS  in (@pStatusAwarded, @pStatusPreAssigned,");
      _sb.AppendLine("                              @pStatusPendingDraw, @pStatusBought) ) ");
      _sb.AppendLine("     OR      (ACP_STATUS  = @pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin) ) ");

      // The UPDATE runs after the INSERT, so the copy is filtered on each row's status before it
      // changes.
      _sb.AppendLine("   UPDATE  ACCOUNT_PROMOTIONS ");
      _sb.AppendLine("      SET                     ");
      // For a pending terminal draw or redeem-and-transfer, the status is left as it is. Only the
      // activation and update times change.
      if (!isPendingTerminalDraw && !isRedeemAndTransfer)
      {
        // This CASE repeats the one in the INSERT so that the returned ACP_STATUS equals the
        // stored one. When either flag is set, the copy still reports the computed status while
        // the row keeps its old status.
        _sb.AppendLine("       ACP_STATUS     = (CASE WHEN ACP_EXPIRATION <= @Now                               ");
        _sb.AppendLine("                                THEN @pStatusExpired                                      ");
        _sb.AppendLine("                                ELSE (CASE WHEN ACP_CREDIT_TYPE IN ( @pCreditRedeemable   ");
        _sb.AppendLine("                                                                   , @pCreditPoint      ) ");
        _sb.AppendLine("                                           THEN @pStatusRedeemed                          ");
        _sb.AppendLine("                                           WHEN ACP_CREDIT_TYPE = @pCreditGift            ");
        _sb.AppendLine("                                           THEN @pStatusAwarded                           ");
        _sb.AppendLine("                                           ELSE @pStatusActive                            ");
        _sb.AppendLine("                                      END)                                                ");
        _sb.AppendLine("                           END)                                                           ");
        // The trailing comma belongs to the status clause, so ACP_ACTIVATION follows correctly
        // whether or not that clause is present.
        _sb.AppendLine("       ,                                                                                  ");
      }
      _sb.AppendLine("       ACP_ACTIVATION = (CASE WHEN ACP_EXPIRATION <= @Now ");

      // An expired promotion gets a NULL activation rather than @Now.
      _sb.AppendLine("                                  THEN NULL                   ");
      _sb.AppendLine("                                  ELSE @Now                   ");
      _sb.AppendLine("                             END)                             ");

      // ACP_UPDATED is always written, with no trailing comma, so the optional site clause after
      // it opens with its own comma.
      _sb.AppendLine("         , ACP_UPDATED    = @Now                              ");
      // The column and null checks come before reading position 7, which is read as the promotion type.
      // @pSiteRedeemed is needed only when this branch adds it.
      if (accountPromotion.Table.Columns.Contains("ACP_PROMO_TYPE") && !accountPromotion.IsNull("ACP_PROMO_TYPE")
        && (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)accountPromotion[7] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.BINGO_DEVICE_TRANSACTION)
      {
        _sb.AppendLine("         , ACP_SITE_REDEEMED    = @pSiteRedeemed     ");
      }
      _sb.AppendLine("   WHERE   ACP_UNIQUE_ID  = @pUniqueId                                                    ");
      // This filter must stay identical to the one in the INSERT, or the returned rows would
      // differ from the updated ones.
      _sb.AppendLine("     AND   ( (ACP_STATUS     in (@pStatusAwarded, @pStatusPreAssigned, @pStatusPendingDraw, @pStatusBought) ) ");
      _sb.AppendLine("     OR      (ACP_STATUS     = @pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin) )  ");

      // This is the only result set in the batch. The DECLAREs, INSERT and UPDATE produce row
      // counts only, so a reader sees one row per updated promotion.
      _sb.AppendLine("   SELECT * FROM @Balance ");

      return _sb.ToString();
    }
  }
}
