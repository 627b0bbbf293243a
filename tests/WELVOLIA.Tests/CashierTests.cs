using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.CashierTerminal.Application.BusinessLayer.Cashier.Dtos;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cashier, taxes and operations (issue 6): the split of the cashier amounts between companies, the TITO tax
  // waiver, the cashier terminal lookup and the movement numbers the cashier SQL filters on.
  [Collection("Core")]
  public class CashierTests
  {
    [Fact]
    public void SplitReadsBothCompaniesFromTheCashierParams()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.Split.B.Enabled", "1" },
        { "Cashier.Split.A.Name", "Casino" },
        { "Cashier.Split.A.CashInPct", "60" },
        { "Cashier.Split.A.Tax.Pct", "0" },
        { "Cashier.Split.B.Name", "Promotions" },
        { "Cashier.Split.B.CashInPct", "40" },
        { "Cashier.Split.B.Tax.Pct", "16" },
      });

      ISplitController _controller = new SplitController(Log.GetLogger());
      ResponseDto<TypeSplitsDto> _response = _controller.SplitBusinessLogic.ReadSplitParameters();

      Assert.True(_response.Success);
      Assert.True(_response.DataOut.EnabledB);
      Assert.Equal("Casino", _response.DataOut.CompanyA.Name);
      Assert.Equal(60m, _response.DataOut.CompanyA.CashinPct);
      Assert.Equal("Promotions", _response.DataOut.CompanyB.Name);
      Assert.Equal(40m, _response.DataOut.CompanyB.CashinPct);
      Assert.Equal(16m, _response.DataOut.CompanyB.TaxPct);
      // The whole amount is split between the two companies.
      Assert.Equal(100m, _response.DataOut.CompanyA.CashinPct + _response.DataOut.CompanyB.CashinPct);
    }

    [Fact]
    public void SplitWithoutCompanyBLeavesNothingToCompanyB()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.Split.B.Enabled", "0" },
        { "Cashier.Split.A.CashInPct", "100" },
        { "Cashier.Split.B.CashInPct", "40" },
        { "Cashier.Split.B.ChipsSalePct", "40" },
      });

      ResponseDto<TypeSplitsDto> _response = new SplitController(Log.GetLogger()).SplitBusinessLogic.ReadSplitParameters();

      Assert.True(_response.Success);
      Assert.False(_response.DataOut.EnabledB);
      Assert.Equal(100m, _response.DataOut.CompanyA.CashinPct);
      // Company B's configured percentages do not count while it is disabled.
      Assert.Equal(0m, _response.DataOut.CompanyB.CashinPct);
      Assert.Equal(0m, _response.DataOut.CompanyB.ChipsSalePct);
    }

    [Fact]
    public void TitoTaxWaiverNeedsItsModeAndAnOperationThatAppliesTaxes()
    {
      ITaxController _controller = new TaxController(Log.GetLogger());

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TITOTaxWaiver.Mode", ((Int32)TITOTaxWaiverMode.USA).ToString() } });
      Assert.True(_controller.TaxBusinessLogic.EnableTitoTaxWaiver(true));
      Assert.False(_controller.TaxBusinessLogic.EnableTitoTaxWaiver(false));

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.TITOTaxWaiver.Mode", "0" } });
      Assert.False(_controller.TaxBusinessLogic.EnableTitoTaxWaiver(true));
    }

    [Fact]
    public void CashierTerminalWithoutANameIsNotLookedUp()
    {
      // No name: nothing is read or added (the transaction is not touched) and no terminal is given.
      ReadTerminalIdResponseDto _response = new CashierController(Log.GetLogger()).CashierBusinessLogic.ReadTerminalId(String.Empty, GU_USER_TYPE.USER, null, null);

      Assert.Equal(0, _response.TerminalIdResponse);
      Assert.Equal(0, _response.TerminalIdOut);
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
    public void CurrencyExchangeTakesTheRateAndItsCommission()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      WELVOLIA.CommonA.CurrencyExchange _usd = new WELVOLIA.CommonA.CurrencyExchange();
      _usd.CurrencyCode = "USD";
      _usd.Type = CurrencyExchangeType.CURRENCY;
      _usd.ChangeRate = 20.5m;
      _usd.Decimals = 2;
      _usd.VariableComission = 2m;
      _usd.FixedComission = 5m;
      CurrencyExchangeResult _result;

      // 100 USD at 20.5: 2050 MXN gross; the commission is 2% of it plus the fixed 5, all taken from the first split.
      Assert.True(_usd.ApplyExchange(100m, out _result));
      Assert.Equal(2050m, _result.GrossAmount);
      Assert.Equal(46m, _result.Comission);
      Assert.Equal(2004m, _result.NetAmountSplit1);
      Assert.Equal(0m, _result.NetAmountSplit2);
      Assert.Equal("USD", _result.InCurrencyCode);
      Assert.True(_result.WasForeingCurrency);

      // Nothing exchanged: no commission, not even the fixed part.
      Assert.True(_usd.ApplyExchange(0m, out _result));
      Assert.Equal(0m, _result.GrossAmount);
      Assert.Equal(0m, _result.Comission);
    }

    [Fact]
    public void PrizeTaxesRoundByTheirModeAndSumTheirSplits()
    {
      Assert.Equal(3m, (Decimal)TaxParameters.RoundValue(2.01m, eRoundMode.ROUND_UP));
      Assert.Equal(2m, (Decimal)TaxParameters.RoundValue(2.5m, eRoundMode.ROUND_NEAREST));
      Assert.Equal(4m, (Decimal)TaxParameters.RoundValue(3.5m, eRoundMode.ROUND_NEAREST));
      Assert.Equal(2.01m, (Decimal)TaxParameters.RoundValue(2.01m, eRoundMode.DO_NOT_ROUND));

      // A tax split into parts (one per ticket) is the sum of its parts; without a percentage it is off.
      TaxParameter _tax = new TaxParameter();
      Assert.False(_tax.TaxEnabled);
      _tax.TaxPct = 0.16m;
      _tax.TaxRoundingMode = eRoundMode.ROUND_UP;
      _tax.SplitedAmounts = new List<TaxParameter>();
      _tax.SplitedAmounts.Add(new TaxParameter { TaxAmount = 16.2m, TaxBase = 101.25m });
      _tax.SplitedAmounts.Add(new TaxParameter { TaxAmount = 8.1m, TaxBase = 50.63m });
      Assert.True(_tax.TaxEnabled);
      Assert.Equal(24.3m, (Decimal)_tax.TaxAmount);
      Assert.Equal(151.88m, (Decimal)_tax.TaxBase);
      TaxParameters.RoundTax(ref _tax);
      Assert.Equal(25m, (Decimal)_tax.TaxAmountRounded);
      Assert.Equal(24.3m, (Decimal)_tax.TaxAmount);

      // The part left after the tax of a tax provider.
      Split_Tax_Amount _split = new Split_Tax_Amount();
      _split.GrossAmount = 100m;
      _split.Tax = 15m;
      Assert.Equal(85m, (Decimal)_split.Base);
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
    public void MobileBankMovementIsNotInsertedWithoutATransaction()
    {
      MBMovementData _movement = new MBMovementData();
      Int64 _movement_id;

      _movement.CardId = 7;
      _movement.Type = Bralavia.Constants.Legacy.MBMovementType.CashDeposit;
      _movement.AddAmount = 100m;
      _movement.FinalBalance = 100m;

      Assert.False(MobileBank.DB_InsertMBCardMovement(_movement, out _movement_id, null));
      Assert.Equal(0, _movement_id);
    }

    [Fact]
    public void SplitConceptIsTakenFromTheOperationsOfItsPercentage()
    {
      // The concept takes a share of the cash ins only: a chips sale (an integrated one too) takes none.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.SplitConcept.Enabled", "1" },
        { "Cashier.Split.Concept.CashInPct", "5" },
        { "Cashier.Split.Concept.ChipsSalePct", "0" },
      });
      try
      {
        Assert.True(WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OperationCode.CASH_IN, CASHIER_MOVEMENT.UNASSIGNED));
        Assert.False(WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OperationCode.INTEGRATED_CHIPS_SALE, CASHIER_MOVEMENT.UNASSIGNED));
        // Asked for any operation of any session, as the cash desk overview does.
        Assert.True(WELVOLIA.CommonA.Misc.ApplySplitConcept(-1, OperationCode.NOT_SET, CASHIER_MOVEMENT.OPERATION));
        // The concept moves between the cash in splits only.
        Assert.True(WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OperationCode.CASH_IN, CASHIER_MOVEMENT.CASH_IN_SPLIT2));
        Assert.False(WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OperationCode.CASH_IN, CASHIER_MOVEMENT.CASH_IN_ALL_COMPANY_B));

        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.SplitConcept.Enabled", "0" } });
        Assert.False(WELVOLIA.CommonA.Misc.ApplySplitConcept(0, OperationCode.CASH_IN, CASHIER_MOVEMENT.UNASSIGNED));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "Cashier.SplitConcept.Enabled", null },
          { "Cashier.Split.Concept.CashInPct", null },
          { "Cashier.Split.Concept.ChipsSalePct", null },
        });
      }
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
    }

    [Fact]
    public void TaxCustodyDevolutionLimitTakesTheDevolutionPctToo()
    {
      // The custody given back and its limit (from the max devolution) are both scaled by DevolutionPct / Pct.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.TaxCustody.Mode", "2" },
        { "Cashier.TaxCustody.Pct", "5" },
        { "Cashier.TaxCustody.DevolutionPct", "2.5" },
        { "Cashier.TaxCustody.Return", ((Int32)TaxCustody.TaxCustodyReturn.ReturnAll).ToString() },
      });
      TaxCustody _custody = new TaxCustody(false);

      // 1045 back of 1050 held 5 of custody: half of it (2.5 of 5 pct) goes back.
      Assert.Equal(2.5m, _custody.ComputeForDevolution(1045m, 100m, 100m, 1045m));
      // Only half of that devolution allowed: half of that custody.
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
  }
}
