using System;
using System.Collections.Generic;
using Bralavia.Accounts.Application.BusinessLayer.Accounts;
using WELVOLIA.Common;
using WELVOLIA.Common.AccountMovements;
using WELVOLIA.Common.AccountMovements.Interface;
using WELVOLIA.Common.CustomerCardPrice;
using Bralavia.Constants.Legacy.CustomerCardPrice;
using Xunit;

namespace WELVOLIA.Tests
{
  // Accounts and customers (issue 4): the PIN rules of an account and the configuration of the
  // account movements that holder data changes write.
  public class AccountsTests
  {
    // The PIN check: a match (as numbers) is OK and resets the failures; a wrong PIN counts one more
    // failure and blocks the account when it reaches the attempts allowed, only when locking is on.
    [Fact]
    public void PinRules_MatchResetsFailures_WrongPinCountsAndBlocksAtTheLimit()
    {
      Int32 _failures;

      Assert.Equal(PinCheckStatus.OK, AccountsBusinessLogic.EvaluatePin("0123", "123", 2, 3, true, out _failures));
      Assert.Equal(0, _failures);

      Assert.Equal(PinCheckStatus.WRONG_PIN, AccountsBusinessLogic.EvaluatePin("1234", "4321", 0, 3, true, out _failures));
      Assert.Equal(1, _failures);

      Assert.Equal(PinCheckStatus.BLOCKED, AccountsBusinessLogic.EvaluatePin("1234", "4321", 2, 3, true, out _failures));
      Assert.Equal(3, _failures);

      // Without locking the failures keep counting and the result stays WRONG_PIN.
      Assert.Equal(PinCheckStatus.WRONG_PIN, AccountsBusinessLogic.EvaluatePin("1234", "4321", 5, 3, false, out _failures));
      Assert.Equal(6, _failures);
    }

    // Account block and unblock: an AC_BLOCK_REASON of the old form (a reason number in the low byte)
    // is read as the reason's bit, the bits above it stay; the C2GO unblock and the barred-list block
    // then ask the mask for each reason (NONE only in an empty mask).
    [Fact]
    public void BlockReasons_OldReasonNumberTurnsIntoItsBit_AndIsFoundInTheMask()
    {
      Int32 _mask;

      Assert.Equal((Int32)AccountBlockReason.FROM_CASHIER, Accounts.ConvertOldBlockReason(1));
      Assert.Equal((Int32)AccountBlockReason.FROM_GUI, Accounts.ConvertOldBlockReason(4));
      Assert.Equal(0, Accounts.ConvertOldBlockReason(0));

      _mask = Accounts.ConvertOldBlockReason(2 | (Int32)AccountBlockReason.BLACKLIST);
      Assert.Equal((Int32)(AccountBlockReason.MAX_BALANCE | AccountBlockReason.BLACKLIST), _mask);
      Assert.True(Accounts.ExistsBlockReasonInMask(AccountBlockReason.MAX_BALANCE, _mask));
      Assert.True(Accounts.ExistsBlockReasonInMask(AccountBlockReason.BLACKLIST, _mask));
      Assert.False(Accounts.ExistsBlockReasonInMask(AccountBlockReason.FROM_GUI, _mask));
      Assert.False(Accounts.ExistsBlockReasonInMask(AccountBlockReason.NONE, _mask));
      Assert.True(Accounts.ExistsBlockReasonInMask(AccountBlockReason.NONE, 0));

      // A mask already in the new form passes through unchanged.
      _mask = (Int32)(AccountBlockReason.FROM_GUI | AccountBlockReason.EMAIL_VALIDATION);
      Assert.Equal(_mask, Accounts.ConvertOldBlockReason(_mask));
    }

    // No PIN stored gives EMPTY; a PIN that is not a number is an ERROR and counts no failure.
    [Fact]
    public void PinRules_NoStoredPinIsEmpty_NonNumericPinIsError()
    {
      Int32 _failures;

      Assert.Equal(PinCheckStatus.EMPTY, AccountsBusinessLogic.EvaluatePin(null, "1234", 1, 3, true, out _failures));
      Assert.Equal(1, _failures);

      Assert.Equal(PinCheckStatus.ERROR, AccountsBusinessLogic.EvaluatePin("1234", "12a4", 1, 3, true, out _failures));
      Assert.Equal(1, _failures);
    }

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

    // A failing DAO is logged and gives an empty list, never null.
    [Fact]
    public void MovementConfiguration_DaoErrorGivesAnEmptyList()
    {
      AccountMovementBusiness _business;

      _business = new AccountMovementBusiness(new ConfigurationDao { Fail = true });

      Assert.Empty(_business.GetAccountMovementConfiguration(true));
    }

    // E-mail validation of holder data: the statuses are stored in AC_HOLDER_EMAIL_VALIDATION_STATUS,
    // where the accounts query of not validated e-mails excludes 23; only MailValidated passes the
    // promotions and gifts gate, the pending, received, expired and error stages do not.
    [Fact]
    public void HolderEmailValidation_OnlyTheStoredValidatedStatusCountsAsValidated()
    {
      Assert.True(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailValidated));

      Assert.False(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailUnknown));
      Assert.False(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailValidationPendingSend));
      Assert.False(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailValidationReceived));
      Assert.False(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailValidationExpired));
      Assert.False(WELVOLIA.CommonA.Misc.IsEmailValidated((Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailWrongFormat));
    }
  }

  // Customer preferences and card price levels (issue 4): what a customer chose, read back from its
  // record detail, the preference lists of the reception, and the card prices of each level read
  // from the cashier's general params.
  [Collection("Core")]
  public class CustomerPreferencesAndCardPriceTests
  {
    // The preferences detail holds each preference id with the value chosen; a text that is not that
    // list, or an id that is not a number, reads as nothing chosen.
    [Fact]
    public void SelectedPreferences_AreReadFromTheRecordDetail_AndABadDetailGivesNone()
    {
      SelectedCustomerPreferences _selected = new SelectedCustomerPreferences();

      Assert.True(_selected.Deserialization("<SelectedCustomerPreferences><Preference Id=\"3\">Gold</Preference><Preference Id=\"7\">Window seat</Preference></SelectedCustomerPreferences>"));
      Assert.Equal(2, _selected.SelectedForCustomer.Count);
      Assert.Equal("Gold", _selected.SelectedForCustomer[3]);
      Assert.Equal("Window seat", _selected.SelectedForCustomer[7]);

      Assert.False(_selected.Deserialization("<SelectedCustomerPreferences><Preference Id=\"x\">Gold</Preference></SelectedCustomerPreferences>"));
      Assert.Empty(_selected.SelectedForCustomer);
      Assert.False(_selected.Deserialization("not a list"));
      Assert.False(_selected.Deserialization(String.Empty));
    }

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
    }

    // The card concept name a level shows is the one its save writes (Cashier.PlayerCard.ConceptName).
    [Fact]
    public void CardPriceLevels_ReadTheConceptNameTheySave()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.PlayerCard.ConceptName", "Player card" },
      });

      CustomerCardPriceLevel _level1 = new CustomerCardPriceLevel(1);

      Assert.Equal("Player card", _level1.CardConceptName);
    }
  }
}
