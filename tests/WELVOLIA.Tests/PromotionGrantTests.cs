using System;
using System.Data;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using Bralavia.Constants.Legacy.Promotions;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using Xunit;

namespace WELVOLIA.Tests
{
  // Promotions, gifts, draws and tournaments (issue 25), the parts that run without SQL Server: the activation of
  // a promotion granted to an account (the status its rules give it, kept for a pending terminal draw) and the
  // texts a gaming tables tournament gives its enrollment, rebuy and prize operations.
  [Collection("Core")]
  public class PromotionGrantTests
  {
    // One ACCOUNT_PROMOTIONS row as the grant reads it: the promotion type stands at position 7.
    private static DataRow AccountPromotionRow(PROMOTION_TYPE PromotionType)
    {
      DataTable _table;

      _table = new DataTable("ACCOUNT_PROMOTIONS");
      foreach (String _column in new String[] { "ACP_UNIQUE_ID", "ACP_ACCOUNT_ID", "ACP_PROMO_ID", "ACP_CREDIT_TYPE",
                                                "ACP_BALANCE", "ACP_STATUS", "ACP_EXPIRATION" })
      {
        _table.Columns.Add(_column, typeof(Int64));
      }
      _table.Columns.Add("ACP_PROMO_TYPE", typeof(Int32));

      return _table.Rows.Add(1L, 2L, 3L, 0L, 0L, 0L, 0L, (Int32)PromotionType);
    }

    [Fact]
    public void GrantedPromotion_ActivationSetsItsStatusUnlessATerminalDrawIsPending()
    {
      ActivePromotionQuery _query;
      String _granted;
      String _pending_draw;
      String _bingo;

      _query = new ActivePromotionQuery();
      _granted = _query.GetQuery(AccountPromotionRow(PROMOTION_TYPE.PACIN), false, false);
      _pending_draw = _query.GetQuery(AccountPromotionRow(PROMOTION_TYPE.PACIN), true, false);
      _bingo = _query.GetQuery(AccountPromotionRow(PROMOTION_TYPE.BINGO_DEVICE_TRANSACTION), false, false);

      // Granted: the status follows the credit type (expired, redeemed, awarded or active) and the activation is now.
      Assert.Contains("ACP_STATUS     = (CASE WHEN ACP_EXPIRATION <= @Now", _granted);
      Assert.Contains("ACP_ACTIVATION = (CASE WHEN ACP_EXPIRATION <= @Now", _granted);
      Assert.Contains("ACP_STATUS     = @pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin", _granted);
      Assert.DoesNotContain("ACP_SITE_REDEEMED", _granted);

      // A pending terminal draw keeps the status and only moves the activation.
      Assert.DoesNotContain("ACP_STATUS     = (CASE", _pending_draw);
      Assert.Contains("ACP_ACTIVATION = (CASE WHEN ACP_EXPIRATION <= @Now", _pending_draw);

      // A bingo device transaction also records the site that redeemed it.
      Assert.Contains("ACP_SITE_REDEEMED    = @pSiteRedeemed", _bingo);
    }

    [Fact]
    public void Tournament_EnrollRebuyAndPrizeGiveTheirOwnTextsAndUndoTexts()
    {
      Resource.Init("en-US");

      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_ENROLL"),
                   GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerEnroll, false));
      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_ENROLL"),
                   GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnroll, true));
      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_UNDO_REBUY"),
                   GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerRebuy, true));
      // The prize awarded to the ranking and the prize paid to the player are told apart.
      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_AWARD"),
                   GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PrizePayment, false));
      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_PAYMENT"),
                   GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PrizePaymentToPlayer, false));
      Assert.NotEqual(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_AWARD"), Resource.String("STR_GENERIC_ERROR_TOURNAMENT_PRIZE_PAYMENT"));
      // An undo rebuy is asked as a rebuy with IsUndo.
      Assert.Throws<ArgumentException>(() => GamingTablesTournamentsManageResources.GetGenericErrorOperationMessage(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoRebuy, true));

      Assert.Equal("STR_TOURNAMENT_PLAYER_REBUY_SUCCESS",
                   GamingTablesTournamentsManageResources.GetCompletedSuccessfullyResourceNameFromOperation(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerRebuy));
      Assert.Equal("STR_TOURNAMENT_PLAYER_UNDO_ENROLL_SUCCESS",
                   GamingTablesTournamentsManageResources.GetCompletedSuccessfullyResourceNameFromOperation(GAMING_TABLES_TOURNAMENT_OPERATION.PlayerUndoEnrollFromEditWindow));
      Assert.Throws<ArgumentException>(() => GamingTablesTournamentsManageResources.GetCompletedSuccessfullyResourceNameFromOperation(GAMING_TABLES_TOURNAMENT_OPERATION.PrizePayment));
    }
  }
}
