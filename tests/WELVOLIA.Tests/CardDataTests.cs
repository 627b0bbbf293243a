using System;
using System.Collections;
using System.Collections.Generic;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Taxes.Application.Controllers;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Xunit;
using AccountBalance = WELVOLIA.Common.MultiPromos.AccountBalance;
using PromoBalance = WELVOLIA.Common.MultiPromos.PromoBalance;
using VoucherInformationBase = Bralavia.Vouchers.Application.VoucherInformationBase;

namespace WELVOLIA.Tests
{
  // Accounts and card data (issue 21): the card read's chips check, the redeem's amounts with the anti money
  // laundering and external control checks, the block and unblock of an account, the
  // recharge, and the redeem's cash-out vouchers, each as far as it goes without a database.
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
    public void TotalRedeemPaysTheCashInBackAndTaxesThePrizeWhichAloneIsCheckedUnderExternalControl()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.Split.A.CashInPct", "100" },
        { "Cashier.Split.A.DevolutionPct", "100" },
        { "Cashier.Tax.OnPrize.1.Pct", "10" },
        { "Cashier.MinCashableCents", "1" },
        { "AntiMoneyLaundering.ExternalControl.Enabled", "1" },
      });

      TypeSplitsDto _splits = new SplitController(Log.GetLogger()).SplitBusinessLogic.ReadSplitParameters().DataOut;
      CardData _card = new CardData();
      PromoBalance _final;
      TYPE_CASH_REDEEM _ab;
      TYPE_CASH_REDEEM _a;
      TYPE_CASH_REDEEM _b;

      _card.AccountId = 7;
      _card.MaxDevolution = 100;

      // 300 on the account, 100 of them cashed in: the kept promotions (buffet) leave no promotion to read.
      Assert.True(new CashAmount().CalculateCashAmount(CASH_MODE.TOTAL_REDEEM, _splits, new PromoBalance(new AccountBalance(300, 0, 0), 0), 300,
                                                       false, true, false, _card, ENUM_TAX_TYPE.CASHIER_TAX, out _final, out _ab, out _a, out _b,
                                                       null, 0, null, true));

      Assert.Equal(100m, (Decimal)_ab.devolution);
      Assert.Equal(200m, (Decimal)_ab.prize);
      Assert.Equal(20m, (Decimal)_ab.tax1);
      Assert.Equal(0m, _final.Balance.Redeemable);

      // Under external control the limits see the prize only; else the money that leaves the cashier.
      Assert.Equal(200m, (Decimal)Accounts.AmountByExternalControl(_ab));
      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.ExternalControl.Enabled", "0" } });
      Assert.Equal(280m, (Decimal)Accounts.AmountByExternalControl(_ab));

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "Cashier.Split.A.CashInPct", null },
        { "Cashier.Split.A.DevolutionPct", null },
        { "Cashier.Tax.OnPrize.1.Pct", null },
        { "Cashier.MinCashableCents", null },
        { "AntiMoneyLaundering.ExternalControl.Enabled", null },
      });
    }

    [Fact]
    public void AntiMoneyLaunderingReadsNothingOutsideTheLimitsOfItsDirection()
    {
      ENUM_ANTI_MONEY_LAUNDERING_LEVEL _level;
      Boolean _report;
      Boolean _identified;

      // No limit of the prizes set: nothing to check, nothing read.
      Assert.True(Accounts.CheckAntiMoneyLaunderingFilters(7, ENUM_CREDITS_DIRECTION.FROM_CARD_TO_EXTERNAL, 5000, null,
                                                           out _level, out _report, out _identified));
      Assert.Equal(ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None, _level);
      Assert.False(_report);

      // A limit of the recharges does not put the prizes under control.
      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.Recharge.Identification.Limit", "1000" } });
      Assert.True(Accounts.CheckAntiMoneyLaunderingFilters(7, ENUM_CREDITS_DIRECTION.FROM_CARD_TO_EXTERNAL, 5000, null,
                                                           out _level, out _report, out _identified));
      Assert.False(_report);

      TestGeneralParams.Set(new Dictionary<String, String> { { "AntiMoneyLaundering.Recharge.Identification.Limit", null } });
    }

    [Fact]
    public void BlockSetsTheSourcesReasonAndAnUnlockFromTheCasinoKeepsTheOtherReasons()
    {
      CardData _card = new CardData();
      CardData _out;

      _card.AccountId = 7;

      // A block asked at the account form with the blacklist; the account can't be written without a database.
      Assert.False(new AccountBlockUnblock(_card, AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK, "lost", true)
                     .ProceedToBlockUnblockAccount(new CashierSessionInfo(), null, out _out));
      Assert.True(_card.Blocked);
      Assert.Equal(AccountBlockReason.REQUESTED_CUSTOMER | AccountBlockReason.GENERAL_BLACKLIST, _card.BlockReason);
      Assert.Equal("lost", _card.BlockDescription);

      // The same source unblocks: no reason is left.
      new AccountBlockUnblock(_card, AccountBlockUnblockSource.FROM_ACCOUNT_BLOCKUNBLOCK, "", false)
        .ProceedToBlockUnblockAccount(new CashierSessionInfo(), null, out _out);
      Assert.False(_card.Blocked);
      Assert.Equal(AccountBlockReason.NONE, _card.BlockReason);

      // A C2GO card unlocked by the casino integration loses its credit limit and integration reasons only (its
      // operation then needs the cashier session from the database, which fails here).
      _card.IsCardC2Go = true;
      _card.Blocked = true;
      _card.BlockReason = AccountBlockReason.CREDIT_LIMIT | AccountBlockReason.CASINO_INTEGRATION_ERROR | AccountBlockReason.REQUESTED_REVIEW;
      Record.Exception(() => new AccountBlockUnblock(_card, AccountBlockUnblockSource.BLOCK_FROM_CASINO_INTEGRATION, "", false, C2GOLockAction.UNLOCK)
                               .ProceedToBlockUnblockAccount(new CashierSessionInfo(), null, out _out));
      Assert.True(_card.Blocked);
      Assert.Equal(AccountBlockReason.REQUESTED_REVIEW, _card.BlockReason);
    }

    [Fact]
    public void RechargeOfASessionWhoseGamingDayIsOverIsRefusedBeforeTheAccountIsRead()
    {
      CashierSessionInfo _session = new CashierSessionInfo();
      RechargeInputParameters _input = new RechargeInputParameters();
      RechargeOutputParameters _output;

      TestGeneralParams.Set(new Dictionary<String, String> { { "GamingDay.Enabled", "1" } });

      _session.UserType = GU_USER_TYPE.USER;
      _session.GamingDay = DateTime.Today.AddDays(-2);
      _input.AccountId = 7;

      Assert.False(Accounts.DB_CardCreditAdd(_input, 1, new AccountMovementsTable(_session), new CashierMovementsTable(_session), 100, 0, 0, 0, 0,
                                             null, ParticipateInCashDeskDraw.No, OperationCode.CASH_IN, null, null, out _output));
      Assert.Equal(RECHARGE_ERROR_CODE.ERROR_RECHARGE_OUT_GAMING_DAY, _output.ErrorCode);

      TestGeneralParams.Set(new Dictionary<String, String> { { "GamingDay.Enabled", null } });
    }

    [Fact]
    public void CashierRechargeOfNothingOnlyWarns()
    {
      CashierOperations.TYPE_CARD_CASH_IN _cash_in = new CashierOperations.TYPE_CARD_CASH_IN();
      RechargeOutputParameters _output;
      Boolean _warning_zero;
      String _sales_limit_text;
      String _error_text;

      _cash_in.amount_to_pay = 0;
      _cash_in.reward = 0;

      Assert.False(Accounts.CommonRecharge(_cash_in, new CardData(), null, ParticipateInCashDeskDraw.No, new CashierSessionInfo(), null, 1, null,
                                           out _output, out _warning_zero, out _sales_limit_text, out _error_text));
      Assert.True(_warning_zero);
      Assert.Equal("", _error_text);
    }

    [Fact]
    public void CashOutVouchersOfALocalPaymentSystemReprintTakeTheReprintedVouchersId()
    {
      VoucherBuilderCashOutFactory _factory;
      VoucherCashOutEntity _entity;
      VoucherBuilderCashOutDto _dto;
      ArrayList _vouchers;
      VoucherCashOut _voucher;

      Resource.Init("en-US");
      // A multisite center takes the voucher parameters' defaults and asks no mobile bank user of the database.
      TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", "1" } });
      WELVOLIA.CommonA.OperationVoucherParams.LoadData = true;
      Assert.True(WELVOLIA.CommonA.OperationVoucherParams.LoadOperationVoucherParameters());

      try
      {
        // A redeem's entity, previewed (nothing saved).
        _entity = new VoucherCashOutEntity();
        _entity.OperationId = 77;
        _entity.OperationCode = OperationCode.CASH_OUT;
        _entity.Mode = PrintMode.Preview;
        _entity.VoucherAccountInfo = new String[] { "Account 42" };
        _entity.AccountId = 42;
        _entity.BalanceBeforeCashOut = 300;
        _entity.SplitInformation = new TYPE_SPLITS { company_a = new TYPE_SPLIT_ELEMENT { header = "", footer = "" } };
        _entity.PayOrder = new PaymentOrder();
        _entity.CashPayment = 280;

        // The redeem's factory keeps the entity on its DTO before it reads the handpay's terminal, which needs the database.
        _factory = new VoucherBuilderCashOutFactory();
        Assert.Throws<Exception>(() => _factory.Create(_entity.Mode, _entity, null));
        _dto = _factory.VoucherInformation;

        // On the data thread the redeem reprints the local payment system's voucher 5501: the cash-out voucher is that one.
        ((VoucherInformationBase)_dto).VoucherId = 5501;
        ((VoucherInformationBase)_dto).WorkMode = (Int32)VoucherMode.RePrintMode;
        _vouchers = VoucherBuilder.CashOut(_dto, null);

        _voucher = Assert.IsType<VoucherCashOut>(Assert.Single(_vouchers));
        Assert.Equal(5501L, _voucher.VoucherId);
        Assert.Contains(Resource.String("STR_VOUCHER_VOUCHER_ID") + ": 5501", _voucher.VoucherHTML);
        Assert.Contains("Account 42", _voucher.VoucherHTML);

        // A new print keeps the voucher's own id (none in a preview), whatever id the DTO holds.
        _dto.WorkMode = (Int32)VoucherMode.PrintMode;
        Assert.Equal(0L, ((VoucherCashOut)Assert.Single(VoucherBuilder.CashOut(_dto, null))).VoucherId);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", null } });
      }
    }
  }
}
