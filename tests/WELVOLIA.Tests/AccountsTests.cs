using System;
using System.Collections.Generic;
using WELVOLIA.Common;
using WELVOLIA.Common.AccountMovements;
using WELVOLIA.Common.AccountMovements.Interface;
using WELVOLIA.Common.CustomerCardPrice;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Constants.Legacy.CustomerCardPrice;
using Xunit;

namespace WELVOLIA.Tests
{
  // Accounts and customers: the reasons a C2GO unlock leaves, and the configuration of the
  // account movements that holder data changes write.
  public class AccountsTests
  {
    private class ConfigurationDao : IAccountMovementDao
    {
      public Boolean Fail;

      public List<AccountMovementConfigurationDto> GetAccountMovementConfiguration()
      {
        if (Fail)
        {
          throw new InvalidOperationException("no database");
        }

        return new List<AccountMovementConfigurationDto>
        {
          new AccountMovementConfigurationDto { ParamaterName = "Name", GroupDescription = "Holder", Visible = true },
          new AccountMovementConfigurationDto { ParamaterName = "Passport", GroupDescription = "Documents", DocumentId = 21, MovementTypeUpdate = 7, Visible = true },
        };
      }
    }

    // Asked with scanned documents, each Documents row is followed by two hidden ScannedDocs rows
    // (image and expiration date) of the same document; without, the list is the DAO's.
    [Fact]
    public void MovementConfiguration_AddsTwoHiddenScannedRowsAfterEachDocument()
    {
      AccountMovementBusiness _business;
      List<AccountMovementConfigurationDto> _list;

      _business = new AccountMovementBusiness(new ConfigurationDao());

      Assert.Equal(2, _business.GetAccountMovementConfiguration(false).Count);

      _list = _business.GetAccountMovementConfiguration(true);
      Assert.Equal(4, _list.Count);
      Assert.Equal("Passport", _list[1].ParamaterName);
      Assert.Equal("Passport (Image)", _list[2].ParamaterName);
      Assert.Equal("Passport (Expiration Date)", _list[3].ParamaterName);
      Assert.All(_list.GetRange(2, 2), _row =>
      {
        Assert.Equal("ScannedDocs", _row.GroupDescription);
        Assert.False(_row.Visible);
        Assert.Equal(21, _row.DocumentId);
        Assert.Equal(7, _row.MovementTypeUpdate);
      });
    }

    // A C2GO card unlocked by the casino integration loses its credit limit and integration reasons only, and stays
    // blocked by the others; a reason number of the old form in the low byte of AC_BLOCK_REASON (2: the maximum
    // balance) is read as its bit. The unlock is then booked as an operation of its cashier session, read from the
    // database, which fails here.
    [Fact]
    public void C2GoUnlockFromTheCasinoKeepsTheOtherReasons_AnOldReasonNumberAsItsBit()
    {
      CardData _card;
      CardData _out;

      // A card reads the cashier's smallest cashable amount.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.MinCashableCents", null } });
      _card = new CardData();
      _card.AccountId = 7;
      _card.IsCardC2Go = true;
      _card.Blocked = true;
      _card.BlockReason = (AccountBlockReason)2 | AccountBlockReason.CREDIT_LIMIT | AccountBlockReason.CASINO_INTEGRATION_ERROR | AccountBlockReason.REQUESTED_REVIEW;

      Assert.False(new AccountBlockUnblock(_card, AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION, "", false, C2GOLockAction.UNLOCK)
                     .ProceedToBlockUnblockAccount(new CashierSessionInfo(), null, out _out));
      Assert.True(_card.Blocked);
      Assert.Equal(AccountBlockReason.MAX_BALANCE | AccountBlockReason.REQUESTED_REVIEW, _card.BlockReason);
    }

    // A failing DAO is logged and gives an empty list, never null.
    [Fact]
    public void MovementConfiguration_DaoErrorGivesAnEmptyList()
    {
      AccountMovementBusiness _business;

      _business = new AccountMovementBusiness(new ConfigurationDao { Fail = true });

      Assert.Empty(_business.GetAccountMovementConfiguration(true));
    }
  }

  // Customer preferences and card price levels: the preference lists of the reception, and
  // the card prices of each level read from the cashier's general params.
  [Collection("Core")]
  public class CustomerPreferencesAndCardPriceTests
  {
    // A preference counts for the reception only when it is active and has values; one without a
    // catalog option has none (and asks no catalog), and its value list is just the blank choice.
    [Fact]
    public void PreferenceLists_WithoutCatalogValuesHaveNoEnabledItems_AndOnlyTheBlankChoice()
    {
      CustomerPreferences _preference = new CustomerPreferences();
      _preference.Status = true;
      _preference.AvailableIn = PREF_CUSTOMER_AVAILABLE_IN.SiteAndGcm;

      Assert.True(_preference.IsNew);
      Assert.False(WELVOLIA.Common.CustomerPreferencesMethods.ExtensionMethods.HasEnabledItems(new List<CustomerPreferences> { _preference }, PREF_CUSTOMER_AVAILABLE_IN.CASHIER));
      Assert.False(WELVOLIA.Common.CustomerPreferencesMethods.ExtensionMethods.HasEnabledItems(null, PREF_CUSTOMER_AVAILABLE_IN.CASHIER));

      Dictionary<Int64, String> _values = WELVOLIA.Common.CustomerPreferencesMethods.ExtensionMethods.PreferenceValues(_preference);
      Assert.Single(_values);
      Assert.Equal(String.Empty, _values[0]);
    }

    // Every level has the card prices of the cashier; a level with its own replacement price keeps
    // it, the others take the personal one; only level 0 reads whether the card is refundable.
    [Fact]
    public void CardPriceLevels_TakeTheirOwnReplacementPriceOrThePersonalOne()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.CardPrice", "5" },
        { "Cashier.PersonalCardPrice", "10" },
        { "Cashier.PersonalCardReplacementPrice", "3" },
        { "Cashier.Level02.CardReplacementPrice", "1" },
        { "Cashier.Level02.CardReplacement.RequestPin", "1" },
        { "Cashier.CardRefundable", ((Int32)AnonymousCardDeposit.None).ToString() },
        { "Cashier.PlayerCard.ConceptName", "Player card" },
      });

      CustomerCardPriceLevel _level0 = new CustomerCardPriceLevel(0);
      CustomerCardPriceLevel _level1 = new CustomerCardPriceLevel(1);
      CustomerCardPriceLevel _level2 = new CustomerCardPriceLevel(2);

      Assert.Equal(5m, (Decimal)_level1.AnonymousCardPrice);
      Assert.Equal(10m, (Decimal)_level1.PersonalCardPrice);
      Assert.Equal(3m, (Decimal)_level1.CardReplacementPrice);
      Assert.Equal(1m, (Decimal)_level2.CardReplacementPrice);
      Assert.True(_level2.PinRequired);
      Assert.False(_level1.PinRequired);
      Assert.Equal(AnonymousCardDeposit.None, _level0.CardRefundable);
      Assert.Equal(2, _level2.Id);
      // The card concept name a level shows is the one its save writes.
      Assert.Equal("Player card", _level1.CardConceptName);
    }
  }
}
