using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bralavia.Constants.Legacy;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.AutoPrint.BusinessLogic;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Xunit;

namespace WELVOLIA.Tests
{
  // Vouchers and printing (issue 7), the parts that run without SQL Server: the voucher business logic's mappers
  // (what the factories hand the vouchers) and the header, footer and print flag it gives a voucher type, and the
  // auto print settings and pending draw-ticket list of the auto print threads. The cashier vouchers themselves wait in their constructor for the per-operation voucher
  // parameters that only the database gives (OperationVoucherParams), so their HTML is not built here.
  [Collection("Core")]
  public class VouchersTests
  {
    [Fact]
    public void VoucherTemplate_ShipsInTheResourceWithExactlyThePlaceholdersItsVoucherFills()
    {
      WELVOLIA.Common.Voucher _voucher;

      // What WELVOLIA.CommonA.VoucherTerminalsWithdrawMoneyDetail does: its template from the embedded resource,
      // then its two fields.
      Resource.Init("en-US");
      _voucher = new WELVOLIA.Common.Voucher();
      _voucher.VoucherHTML = Resource.String("VoucherTerminalsWithdrawMoneyDetail");
      Assert.Contains("@VOUCHER_TERMINAL_WITHDRAW_MONEY_NAME", _voucher.VoucherHTML);

      Assert.True(_voucher.AddString("VOUCHER_TERMINAL_WITHDRAW_MONEY_NAME", "EGM <07>"));
      Assert.True(_voucher.AddCurrency("VOUCHER_WITHDRAW_MONEY_AMOUNT", (Currency)250m));

      Assert.Contains("EGM &lt;07&gt;", _voucher.VoucherHTML);
      Assert.Contains("250", _voucher.VoucherHTML);
      Assert.Empty(new Regex("@[A-Z][A-Z0-9_]*").Matches(_voucher.VoucherHTML));
    }

    [Fact]
    public void DrawResultMapper_GivesTheVoucherTheNumbersAmountsAndEachTaxInItsPlace()
    {
      Result _result;
      Bralavia.Vouchers.Application.CashdeskDrawResult _mapped;

      _result = new Result();
      _result.m_draw_id = 77;
      _result.m_bet_numbers = new List<Int32> { 3, 17, 42 };
      _result.m_winning_combination = new List<Int32> { 5, 17, 40 };
      _result.m_is_winner = true;
      _result.m_re_awarded = 150;
      _result.m_participation_amount = 10m;
      _result.m_ure_tax1 = 1;
      _result.m_ure_tax2 = 2;
      _result.m_ure_tax3 = 3;
      _result.CashPrizeMode.Tax1.TaxName = "Federal";

      _mapped = new ResultMapper().Map(_result);

      Assert.Equal(77, _mapped.DrawId);
      Assert.Equal("03-17-42", _result.FormatNumbers(_mapped.BetNumbers));
      Assert.Equal("05-17-40", _result.FormatNumbers(_mapped.WinningCombination));
      Assert.True(_mapped.IsWinner);
      Assert.Equal(150m, (Decimal)_mapped.ReAwarded);
      Assert.Equal(10m, _mapped.ParticipationAmount);
      Assert.Equal(1m, (Decimal)_mapped.UreTax1);
      Assert.Equal(2m, (Decimal)_mapped.UreTax2);
      Assert.Equal(3m, (Decimal)_mapped.UreTax3);
      Assert.Equal("Federal", _mapped.CashPrizeMode.Tax1.TaxName);
      // A result without a prize category prints as no prize.
      Assert.Equal(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Nothing, _mapped.PrizeType);
    }

    [Fact]
    public void SplitsMapper_CopiesBothCompaniesForTheVoucherHeadersAndFooters()
    {
      TypeSplitsDto _dto;
      Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits _splits;

      _dto = new TypeSplitsDto();
      _dto.EnabledB = true;
      _dto.TextPromo = "PROMO";
      _dto.CompanyA = new TypeSplitElementDto { Name = "Casino", Header = "HA", Footer = "FA", TaxName = "VAT" };
      _dto.CompanyB = new TypeSplitElementDto { Name = "Promotions", Header = "HB" };
      _dto.SplitConcept = new TypeSplitElementDto();

      _splits = new TypeSplitsMapper().Map(_dto);

      Assert.True(_splits.EnabledB);
      Assert.Equal("PROMO", _splits.TextPromo);
      Assert.Equal("Casino", _splits.CompanyA.Name);
      Assert.Equal("HA", _splits.CompanyA.Header);
      Assert.Equal("FA", _splits.CompanyA.Footer);
      Assert.Equal("VAT", _splits.CompanyA.TaxName);
      Assert.Equal("Promotions", _splits.CompanyB.Name);
      Assert.Equal("HB", _splits.CompanyB.Header);
      Assert.Throws<NullReferenceException>(() => new TypeSplitsMapper().Map(null));
    }

    [Fact]
    public void AutoPrint_ReadsTheEnabledVoucherTypesAndPrintersFromGeneralParams()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "AutoPrintVoucher.CashOut.Print.Enabled", "1" },
        { "AutoPrintVoucher.PaymentTicket.Print.Enabled", "0" },
        { "AutoPrintVoucher.CashOut.EnabledPrinters", "PRN-A|| PRN-B " },
      });

      Assert.Equal(new List<AutoPrintConfig.VoucherType> { AutoPrintConfig.VoucherType.CashOutReceipt }, AutoPrintConfig.TypesEnabled);
      Assert.Equal(new List<String> { "PRN-A", "PRN-B" }, AutoPrintConfig.GetPrintersByTypeVoucher(AutoPrintConfig.VoucherType.CashOutReceipt));
      Assert.Empty(AutoPrintConfig.SplitPrinters(""));
    }

    [Fact]
    public void VoucherBusinessLogic_PicksTheHeaderAndFooterOfTheVoucherTypeAndThePrintFlag()
    {
      String _header;
      String _footer;
      Boolean _print;
      String _env_print;

      // Card vouchers read the texts of the company the card price goes to; an empty text falls back to the
      // plain one. A cash desk open reads the mobile bank deposit texts. The environment's print flag, when
      // set, wins over the general param.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.PlayerCard.AmountToCompanyB", "1" },
        { "Cashier.Voucher.Voucher.A.Header", "Casino A" },
        { "Cashier.Voucher.Voucher.B.Header", "Casino B" },
        { "Cashier.Voucher.Voucher.B.Footer", "" },
        { "Cashier.Voucher.Footer", "Thank you" },
        { "Cashier.Voucher.MobileBank.Deposit.Header", "Deposit" },
        { "Cashier.Voucher.Print", "1" },
      });
      _env_print = Environment.GetEnvironmentVariable("CASHIER_VOUCHER_PRINT");

      try
      {
        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", null);
        WELVOLIA.CommonA.VoucherBusinessLogic.GetVoucherInformation(null, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.CardAdd, out _header, out _footer, out _print);

        Assert.Equal("Casino B", _header);
        Assert.Equal("Thank you", _footer);
        Assert.True(_print);

        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", "0");
        WELVOLIA.CommonA.VoucherBusinessLogic.GetVoucherInformation(null, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.CashDeskOpen, out _header, out _footer, out _print);

        Assert.Equal("Deposit", _header);
        Assert.Equal("Thank you", _footer);
        Assert.False(_print);
      }
      finally
      {
        Environment.SetEnvironmentVariable("CASHIER_VOUCHER_PRINT", _env_print);
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.PlayerCard.AmountToCompanyB", "0" } });
      }
    }

    [Fact]
    public void AutoPrintOfDrawTickets_KnowsAPendingTicketByItsDrawTicketId()
    {
      List<AutoPrintVoucherTickets> _pending;

      _pending = new List<AutoPrintVoucherTickets>();
      _pending.Add(new AutoPrintVoucherTickets(10, 1, AutoPrintConfig.AutoPrintStatus.Pending, "<p>ticket 10</p>"));

      // The same ticket read again (another status or HTML) is already in the list; another ticket is not.
      Assert.Contains(new AutoPrintVoucherTickets(10, 2, AutoPrintConfig.AutoPrintStatus.Printed, ""), _pending);
      Assert.DoesNotContain(new AutoPrintVoucherTickets(11, 1, AutoPrintConfig.AutoPrintStatus.Pending, "<p>ticket 10</p>"), _pending);
      Assert.False(_pending[0].Equals(null));
    }
  }
}
