using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cashier, taxes and operations: the split of the cashier amounts between companies and the TITO tax
  // waiver, as the prize computation (DevolutionPrizeParts) takes them, the tax custody and the cashier's cards.
  [Collection("Core")]
  public class CashierTests
  {
    [Fact]
    public void PrizeCouponTakesCompanyBsShareOfTheSplitOnlyWhileItIsEnabled()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.PrizeCoupon", "1" },
        { "Cashier.TaxCustody.Mode", "0" },
        { "Cashier.Split.B.Enabled", "1" },
        { "Cashier.Split.A.CashInPct", "60" },
        { "Cashier.Split.B.CashInPct", "40" },
      });
      try
      {
        // 60 of each 100 paid in go to company A (the recharge) and 40 to company B (the prize coupon).
        DevolutionPrizeParts _parts = new DevolutionPrizeParts(ENUM_TAX_TYPE.CASHIER_TAX);

        Assert.True(_parts.PrizeCouponEnabled);
        Assert.Equal(100m / 60m, _parts.RechargeRatio);
        Assert.Equal(40m / 60m, _parts.PrizeCouponRatio);

        // Company B's configured share does not count while it is disabled.
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.Split.B.Enabled", "0" } });
        Assert.Equal(0m, new DevolutionPrizeParts(ENUM_TAX_TYPE.CASHIER_TAX).PrizeCouponRatio);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "Cashier.PrizeCoupon", null },
          { "Cashier.TaxCustody.Mode", null },
          { "Cashier.Split.B.Enabled", null },
          { "Cashier.Split.A.CashInPct", null },
          { "Cashier.Split.B.CashInPct", null },
        });
      }
    }

    [Fact]
    public void TitoTaxWaiverReturnsTheDepositAndTaxesThePrizeBelowItsThreshold()
    {
      // Prizes are computed without devolution and taxed 10% above 2000.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.PrizeComputationMode", "2" },
        { "Cashier.Tax.OnPrize.1.Pct", "10" },
        { "Cashier.Tax.OnPrize.1.Threshold", "2000" },
        { "Cashier.TITOTaxWaiver.Mode", ((Int32)TITOTaxWaiverMode.USA).ToString() },
      });
      try
      {
        DevolutionPrizeParts _parts = new DevolutionPrizeParts(ENUM_TAX_TYPE.CASHIER_TAX);

        // Under the waiver the 400 deposit goes back and the 600 prize is taxed whatever its threshold...
        _parts.Compute(1000m, 400m, true, true, false, null);
        Assert.Equal(400m, (Decimal)_parts.Devolution);
        Assert.Equal(600m, (Decimal)_parts.Prize);
        Assert.Equal(60m, (Decimal)_parts.Taxes[0].TaxAmount);
        // ... by an operation that applies taxes only.
        _parts.Compute(1000m, 400m, false, true, false, null);
        Assert.Equal(0m, (Decimal)_parts.Taxes[0].TaxAmount);

        // Without it the whole 1000 is prize, below the threshold.
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TITOTaxWaiver.Mode", "0" } });
        _parts.Compute(1000m, 400m, true, true, false, null);
        Assert.Equal(1000m, (Decimal)_parts.Prize);
        Assert.Equal(0m, (Decimal)_parts.Taxes[0].TaxAmount);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "Cashier.PrizeComputationMode", null },
          { "Cashier.Tax.OnPrize.1.Pct", null },
          { "Cashier.Tax.OnPrize.1.Threshold", null },
          { "Cashier.TITOTaxWaiver.Mode", null },
        });
      }
    }

    [Fact]
    public void TournamentPrizePayoutReturnsNoDepositSoTheWholeAmountIsPrize()
    {
      // Prizes are otherwise computed with devolution.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PrizeComputationMode", "0" } });
      try
      {
        DevolutionPrizeParts _parts = new DevolutionPrizeParts(false, OperationCode.GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT);

        // A tournament prize of 1000 with a 400 deposit allowance: nothing goes back as deposit.
        _parts.Compute(1000m, 400m, false, false);
        Assert.Equal(0m, (Decimal)_parts.Devolution);
        Assert.Equal(1000m, (Decimal)_parts.Prize);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PrizeComputationMode", null } });
      }
    }

    [Fact]
    public void BankCardIsReadFromTheFirstTrackOfItsStripe()
    {
      // The TPV/bank card payments read the card from its stripe: the first track must be a bank track ('B'),
      // its fields are number, holder (separators become ", ") and expiry (YYMM).
      MagneticStripeBankCard _card;

      Assert.True(MagneticStripeBankCard.TryParse("%b4111111111111111^DOE/JOHN^25121010000?;4111111111111111=2512?", out _card));
      Assert.Equal("4111111111111111", _card.CardNumber);
      Assert.Equal("DOE, JOHN", _card.HolderName);
      Assert.Equal("2512", _card.ExpirationYYMM);

      // A track that is not a bank track, or a bank track without a number, is refused.
      Assert.False(MagneticStripeBankCard.TryParse("%A4111111111111111^DOE/JOHN^2512?", out _card));
      Assert.False(MagneticStripeBankCard.TryParse("%B?", out _card));
      Assert.NotNull(_card);
    }

    [Fact]
    public void BankCardNumbersAreGroupedByTheFormatsParam()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "BankCard.Formats", "16:4-4-4-4, 15:4-6-5" },
      });

      Assert.Equal("4111111111111111", MagneticStripeBankCard.UndecorateCardNumber("4111-1111 1111.1111"));
      Assert.Equal("4111-1111-1111-1111", MagneticStripeBankCard.DecorateCardNumber("4111 1111 1111 1111"));
      Assert.Equal("3782-822463-10005", MagneticStripeBankCard.DecorateCardNumber("378282246310005"));
      // No format for 13 digits: the number is returned as given.
      Assert.Equal("4222 2222 22222", MagneticStripeBankCard.DecorateCardNumber("4222 2222 22222"));
      Assert.Equal(String.Empty, MagneticStripeBankCard.DecorateCardNumber(null));
    }

    [Fact]
    public void PrizeTaxesRoundByTheirModeAndSumTheirSplits()
    {
      Assert.Equal(3m, (Decimal)TaxParameters.RoundValue(2.01m, eRoundMode.ROUND_UP));
      Assert.Equal(2m, (Decimal)TaxParameters.RoundValue(2.5m, eRoundMode.ROUND_NEAREST));
      Assert.Equal(4m, (Decimal)TaxParameters.RoundValue(3.5m, eRoundMode.ROUND_NEAREST));
      Assert.Equal(2.01m, (Decimal)TaxParameters.RoundValue(2.01m, eRoundMode.DO_NOT_ROUND));

      // A tax split into parts (one per ticket) rounds the sum of its parts.
      TaxParameter _tax = new TaxParameter();
      _tax.TaxPct = 0.16m;
      _tax.TaxRoundingMode = eRoundMode.ROUND_UP;
      _tax.SplitedAmounts = new List<TaxParameter>();
      _tax.SplitedAmounts.Add(new TaxParameter { TaxAmount = 16.2m, TaxBase = 101.25m });
      _tax.SplitedAmounts.Add(new TaxParameter { TaxAmount = 8.1m, TaxBase = 50.63m });
      TaxParameters.RoundTax(ref _tax);
      Assert.Equal(25m, (Decimal)_tax.TaxAmountRounded);
    }

    [Fact]
    public void PrizeTaxYearListIsEmptyWhileNoPreviousYearIsSet()
    {
      // At the default of 0 years the list is empty, without building a query that has no SELECT.
      TestGeneralParams.Set(new Dictionary<String, String> { { "1099MiscIncomeTaxForm.NumberOfPreviousYear", "0" } });

      DataTable _years = WELVOLIA.Common.IRS.PrizeTax.GetAvailableYears();

      Assert.Equal(0, _years.Rows.Count);
    }

    [Fact]
    public void CageCountsCoinsWithTheBillsOfTheirCurrency()
    {
      CageDenominationsItems.CageDenominationsDictionary _stock = new CageDenominationsItems.CageDenominationsDictionary();
      CageDenominationsItems.CageDenominationsItem _bills = new CageDenominationsItems.CageDenominationsItem();
      _bills.TotalAmount = 1500m;
      _bills.TotalUnits = 3;
      _stock.Add("MXN", CageCurrencyType.Bill, _bills);

      // Coins share the bills' entry: found, read and written through it.
      Assert.True(_stock.ContainsKey("MXN", CageCurrencyType.Coin));
      Assert.Equal(1500m, _stock["MXN", CageCurrencyType.Coin].TotalAmount);
      CageDenominationsItems.CageDenominationsItem _coins = _stock["MXN", CageCurrencyType.Coin];
      _coins.TotalAmount += 20m;
      _stock["MXN", CageCurrencyType.Coin] = _coins;
      Assert.Equal(1520m, _stock.GetValue("MXN", CageCurrencyType.Bill).TotalAmount);
      Assert.Single(_stock);

      // So a second entry for the coins of the same currency is refused; another currency is not found.
      Assert.Throws<ArgumentException>(() => _stock.Add("MXN", CageCurrencyType.Coin, new CageDenominationsItems.CageDenominationsItem()));
      Assert.False(_stock.ContainsKey("USD", CageCurrencyType.Bill));
    }

    [Fact]
    public void TaxCustodyOnACashInIsItsPctOfTheBaseTheModeGives()
    {
      // Mode 2 (tax on deposit): the custody is the Pct of the amount without the custody itself.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.TaxCustody.Mode", "2" },
        { "Cashier.TaxCustody.Pct", "5" },
        { "Cashier.Split.A.Tax.Pct", "16" },
      });
      TaxCustody _custody = new TaxCustody(false);

      Assert.Equal(TaxCustody.TaxCustodyMode.TaxOnDeposit, _custody.CustodyMode);
      Assert.Equal(5m, _custody.ComputeForSplitA(1050m));

      // The old mode 3 (tax on prize) is reported as tax on deposit, but its base still takes off the cashier
      // tax (IEPS) too.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "3" } });
      _custody = new TaxCustody(false);

      Assert.Equal(TaxCustody.TaxCustodyMode.TaxOnDeposit, _custody.CustodyMode);
      Assert.Equal(5m, _custody.ComputeForSplitA(1218m));

      // An unknown mode takes no custody.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "6" } });
      _custody = new TaxCustody(false);

      Assert.Equal(TaxCustody.TaxCustodyMode.None, _custody.CustodyMode);
      Assert.Equal(0m, _custody.ComputeForSplitA(1050m));
    }

    [Fact]
    public void TaxCustodyIsReturnedOnADevolutionByTheReturnRuleUpToItsLimit()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.TaxCustody.Mode", "2" },
        { "Cashier.TaxCustody.Pct", "5" },
        { "Cashier.TaxCustody.DevolutionPct", "5" },
        { "Cashier.TaxCustody.Return", ((Int32)TaxCustody.TaxCustodyReturn.ReturnOnlyWinner).ToString() },
      });
      TaxCustody _custody = new TaxCustody(false);

      // 1045 paid back is what is left of 1050 after its custody of 5: the 5 go back to a winner.
      Assert.Equal(5m, _custody.ComputeForDevolution(1045m, 100m, 100m, 1045m));
      // Never more than the custody still held.
      Assert.Equal(3m, _custody.ComputeForDevolution(1045m, 100m, 3m, 1045m));
      // Only winners get it back.
      Assert.Equal(0m, _custody.ComputeForDevolution(1045m, 0m, 100m, 1045m));

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Return", ((Int32)TaxCustody.TaxCustodyReturn.None).ToString() } });
      Assert.Equal(0m, new TaxCustody(false).ComputeForDevolution(1045m, 100m, 100m, 1045m));

      // The custody given back and its limit (from the max devolution) are both scaled by DevolutionPct / Pct:
      // half of it at 2.5 of 5 pct, and half of that for half of that devolution.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.TaxCustody.DevolutionPct", "2.5" },
        { "Cashier.TaxCustody.Return", ((Int32)TaxCustody.TaxCustodyReturn.ReturnAll).ToString() },
      });
      _custody = new TaxCustody(false);
      Assert.Equal(2.5m, _custody.ComputeForDevolution(1045m, 100m, 100m, 1045m));
      Assert.Equal(1.25m, _custody.ComputeForDevolution(1045m, 100m, 100m, 522.5m));
    }

    [Fact]
    public void SpecialTaxesOfACashInCarryItsCustody()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "2" }, { "Cashier.TaxCustody.Pct", "10" } });
      try
      {
        // 1100 in at 10% on deposit: 1000 of cash in and 100 of custody, on the taxes and on the custody itself.
        Tax.SpecialTaxes _taxes = new Tax.SpecialTaxes(1100m);

        Assert.Equal(100m, (Decimal)_taxes.CustodyTax.TaxAmount);
        Assert.Equal(100m, (Decimal)_taxes.TaxAmount);
        Assert.Equal(1000m, (Decimal)_taxes.NetAmount);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", null }, { "Cashier.TaxCustody.Pct", null } });
      }
    }

    [Fact]
    public void PointsImportRowWithoutAnAccountIsReportedAsSuch()
    {
      AccountImportPoints _import = new AccountImportPoints();
      DataTable _rows = new DataTable();
      DataSet _accounts;

      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      _import.OnRowUpdated += (Sender, Args) => { };
      _rows.Columns.Add("Account", typeof(Int64));
      _rows.Columns.Add("Points", typeof(Decimal));
      _rows.Rows.Add(DBNull.Value, 10m);

      // The empty account cell of the sheet's first data row (row 2) is its error.
      Assert.True(_import.GetPoints(_rows, false, out _accounts));
      Assert.Equal(2, _accounts.Tables["Errors"].Rows[0]["row"]);
      Assert.Equal("Ac import points format not correct: the account is empty", _accounts.Tables["Errors"].Rows[0]["message"]);
    }

    [Fact]
    public void TaxCustodyAppliesOnlyToTheOperationsOfItsType()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.TaxCustody.Mode", "2" },
        { "Cashier.TaxCustody.Type", ((Int32)TaxCustody.TaxCustodyType.OnlyMachines).ToString() },
      });

      Assert.Equal(TaxCustody.TaxCustodyMode.TaxOnDeposit, TaxCustody.ApplyCustodyConfigurationCalculateRatio(false));
      // A chips (gaming table) operation takes none.
      Assert.Equal(TaxCustody.TaxCustodyMode.None, TaxCustody.ApplyCustodyConfigurationCalculateRatio(true));

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "0" } });
      Assert.Equal(TaxCustody.TaxCustodyMode.None, TaxCustody.ApplyCustodyConfigurationCalculateRatio(false));
    }

    [Fact]
    public void JackpotTaxFormsAreUsedOnlyForTaxableHandpaysInTitoMode()
    {
      String _old_mode;

      GeneralParam.m_params.TryGetValue("Site.SystemMode", out _old_mode);
      try
      {
        // A gaming hall site runs in TITO mode.
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "JackpotTax.Enabled", "1" },
          { "Site.SystemMode", "3" },
        });

        Assert.True(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(1));
        // Handpay types 0, 2, 999, 1000 and 1010 never take the jackpot tax forms.
        Assert.False(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(0));
        Assert.False(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(1010));
        // Nor does a handpay already confirmed.
        Assert.False(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(1, (Int32)WxB.SAS_ACCOUNTING.CONFIRMED));
        Assert.True(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(1, 0));

        TestGeneralParams.Set(new Dictionary<String, String> { { "JackpotTax.Enabled", "0" } });
        Assert.False(WELVOLIA.Common.IRS.JackpotTax.UseJackpotTaxes(1));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", _old_mode } });
      }
    }

    [Fact]
    public void TaxCustodyModesFourAndFiveAreReportedAsTaxOnDeposit()
    {
      // Modes 4 (tax on payment) and 5 (percentage on amount) are variants of the deposit mode, as mode 3 is.
      String _old_mode;

      GeneralParam.m_params.TryGetValue("Cashier.TaxCustody.Mode", out _old_mode);
      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "4" } });
        Assert.Equal(TaxCustody.TaxCustodyMode.TaxOnDeposit, new TaxCustody(false).CustodyMode);

        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", "5" } });
        Assert.Equal(TaxCustody.TaxCustodyMode.TaxOnDeposit, new TaxCustody(false).CustodyMode);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TaxCustody.Mode", _old_mode } });
      }
    }

    // A tax cloned for each ticket keeps the rounding mode of the tax it was cloned from.
    [Fact]
    public void ClonedPrizeTaxRoundsByTheModeOfItsTax()
    {
      TaxParameter _tax = new TaxParameter();
      _tax.TaxPct = 0.16m;
      _tax.TaxRoundingMode = eRoundMode.ROUND_UP;
      _tax.TaxAmount = 16.2m;

      TaxParameter _clone = _tax.Clone();
      TaxParameters.RoundTax(ref _clone);

      Assert.Equal(17m, (Decimal)_clone.TaxAmountRounded);
    }
  }
}
