using System;
using System.Collections.Generic;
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
    private static readonly Object m_gp_lock = new Object();

    // Adds the given "Group.Subject" values to the process-wide general params (keeping the others).
    private static void SetGeneralParams(IDictionary<String, String> Values)
    {
      lock (m_gp_lock)
      {
        GeneralParamDictionary _params = new GeneralParamDictionary();
        foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
        {
          _params[_pair.Key] = _pair.Value;
        }
        foreach (KeyValuePair<String, String> _pair in Values)
        {
          _params[_pair.Key] = _pair.Value;
        }
        GeneralParam.ReloadGPFromPromobox(_params);
        GeneralParam.SetDataAvaiable();
      }
    }

    [Fact]
    public void SplitReadsBothCompaniesFromTheCashierParams()
    {
      SetGeneralParams(new Dictionary<String, String>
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
      SetGeneralParams(new Dictionary<String, String>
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

      SetGeneralParams(new Dictionary<String, String> { { "Cashier.TITOTaxWaiver.Mode", ((Int32)TITOTaxWaiverMode.USA).ToString() } });
      Assert.True(_controller.TaxBusinessLogic.EnableTitoTaxWaiver(true));
      Assert.False(_controller.TaxBusinessLogic.EnableTitoTaxWaiver(false));

      SetGeneralParams(new Dictionary<String, String> { { "Cashier.TITOTaxWaiver.Mode", "0" } });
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
    public void MovementTypesKeepTheNumbersTheCashierSqlFiltersOn()
    {
      // AccountsRedeem filters the prize taxes as "CM_TYPE = 6 OR CM_TYPE = 14" and "AM_TYPE = 4 OR AM_TYPE = 13";
      // OperationUndo sums the custody provision as "CM_TYPE=583"; CageMeters reads concepts as 1000000/2000000 + id.
      Assert.Equal(6, (Int32)CASHIER_MOVEMENT.TAX_ON_PRIZE1);
      Assert.Equal(14, (Int32)CASHIER_MOVEMENT.TAX_ON_PRIZE2);
      Assert.Equal(583, (Int32)CASHIER_MOVEMENT.TAX_PROVISIONS);
      Assert.Equal(4, (Int32)MovementType.TaxOnPrize1);
      Assert.Equal(13, (Int32)MovementType.TaxOnPrize2);
      Assert.True((Int32)CASHIER_MOVEMENT.CONCEPT_INI < (Int32)CASHIER_MOVEMENT.CONCEPT_CLOSING_INI);
      Assert.True((Int32)CASHIER_MOVEMENT.CONCEPT_CLOSING_INI < (Int32)CASHIER_MOVEMENT.CONCEPT_END);
    }

    [Fact]
    public void PerTerminalCashierModeIsTheModeSessionsOpenPerCashier()
    {
      // CashierMode maps the GP value "PerTerminal" to PerTable, and Sessions opens a session by cashier
      // terminal for PER_CASHIER: both must be the one mode; an unread mode (NONE) is UNKNOWN.
      Assert.Equal(BankMode.PerTerminal, BankMode.PerTable);
      Assert.Equal(BankMode.PER_CASHIER, BankMode.PerTable);
      Assert.Equal(BankMode.PerUser, BankMode.PER_USER);
      Assert.NotEqual(BankMode.PerUser, BankMode.PerTable);
      Assert.Equal(BankMode.UNKNOWN, BankMode.NONE);
    }

    [Fact]
    public void PendingTransfersAreTheSentOnes()
    {
      // The pending-transfer queries of CashierTransferReceive and CollectorTransferReceive filter CST_STATUS on
      // PENDING and on 1: a transfer waits to be received while it is Sent.
      Assert.Equal(1, (Int32)CashierSessionTransferStatus.PENDING);
      Assert.Equal(CashierSessionTransferStatus.Sent, CashierSessionTransferStatus.PENDING);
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
      SetGeneralParams(new Dictionary<String, String>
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
  }
}
