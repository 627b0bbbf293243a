using System;
using System.Collections.Generic;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos;
using Bralavia.CommonExtended;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Accounts and card data (issue 21): the chips bought and sold against the account's credit, the amount of a
  // redeem the anti money laundering limits check, and the new card track data of a card replacement.
  [Collection("Core")]
  public class CardDataTests
  {
    [Fact]
    public void IntegratedChipsOperationsNeedTheCashierChipsSaleAndARealAccount()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Features.GamingTables", "1" },
        { "Cage.Enabled", "1" },
        { "GamingTables.Mode", "1" },
        { "GamingTables.Cashier.Mode", "1" },
      });

      Assert.True(FeatureChips.IsIntegratedChipAndCreditOperations(false));
      // The anonymous cashier and terminal accounts never buy chips with credit.
      Assert.False(FeatureChips.IsIntegratedChipAndCreditOperations(true));

      TestGeneralParams.Set(new Dictionary<String, String> { { "GamingTables.Cashier.Mode", "0" } });
      Assert.False(FeatureChips.IsIntegratedChipAndCreditOperations(false));

      TestGeneralParams.Set(new Dictionary<String, String> { { "GamingTables.Cashier.Mode", "1" }, { "Cage.Enabled", "0" } });
      Assert.False(FeatureChips.IsIntegratedChipAndCreditOperations(false));

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Features.GamingTables", null },
        { "Cage.Enabled", null },
        { "GamingTables.Mode", null },
        { "GamingTables.Cashier.Mode", null },
      });
    }

    [Fact]
    public void RedeemChecksThePrizeUnderExternalControlAndThePaymentOtherwise()
    {
      TYPE_CASH_REDEEM _redeem = new TYPE_CASH_REDEEM();
      _redeem.devolution = 100;
      _redeem.prize = 50;
      _redeem.tax1 = 10;

      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.ExternalControl.Enabled", "1" } });
      Assert.Equal(50m, (Decimal)Accounts.AmountByExternalControl(_redeem));

      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.ExternalControl.Enabled", "0" } });
      // Devolution and prize less the taxes: what leaves the cashier.
      Assert.Equal(140m, (Decimal)Accounts.AmountByExternalControl(_redeem));

      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.ExternalControl.Enabled", null } });
    }

    [Fact]
    public void NewCardTrackDataFailsWithoutItsSequence()
    {
      CardNumberBusinessLogic _logic = new CardNumberBusinessLogic(Log.GetLogger());
      ResponseDto<CardTrackDataDto> _response;

      // Without a database the card sequence can't be taken, so no track data is made up.
      _response = _logic.CreateNewCardTrackData(null);

      Assert.False(_response.Success);
      Assert.Null(_response.DataOut);
      Assert.False(String.IsNullOrEmpty(_response.Message));
    }
  }
}
