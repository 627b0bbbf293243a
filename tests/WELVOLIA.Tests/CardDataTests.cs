using System;
using System.Collections;
using System.Collections.Generic;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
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
  // Accounts and card data: the redeem's amounts with the external control check, the block and unblock
  // of an account, the recharge, the card track data, and the redeem's cash-out vouchers, each as far as it goes
  // without a database.
  [Collection("Core")]
  public class CardDataTests
  {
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
    public void BlockSetsTheSourcesReasonAndTheSameSourceUnblocks()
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
    }

    // A cashier recharge, booked as the gaming tables tournament books a payment: nothing to pay only warns; a session
    // whose gaming day is over is refused before the account is read.
    [Fact]
    public void CashierRechargeOfNothingOnlyWarns_AndOfASessionWhoseGamingDayIsOverIsRefused()
    {
      CashierOperations.TYPE_CARD_CASH_IN _cash_in = new CashierOperations.TYPE_CARD_CASH_IN();
      CashierSessionInfo _session = new CashierSessionInfo();
      CardData _card;
      RechargeOutputParameters _output;
      Boolean _warning_zero;
      String _sales_limit_text;
      String _error_text;

      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String> { { "GamingDay.Enabled", "1" } });
      _card = new CardData();
      _card.AccountId = 7;
      _session.UserType = GU_USER_TYPE.USER;
      _session.GamingDay = DateTime.Today.AddDays(-2);

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          Assert.False(Accounts.CommonRecharge(_cash_in, _card, null, ParticipateInCashDeskDraw.Default, _session, _db_trx, 77, null,
                                               out _output, out _warning_zero, out _sales_limit_text, out _error_text));
          Assert.True(_warning_zero);
          Assert.Equal("", _error_text);

          _cash_in.amount_to_pay = 100;
          Assert.False(Accounts.CommonRecharge(_cash_in, _card, null, ParticipateInCashDeskDraw.Default, _session, _db_trx, 77, null,
                                               out _output, out _warning_zero, out _sales_limit_text, out _error_text));
          Assert.False(_warning_zero);
          Assert.Equal(RECHARGE_ERROR_CODE.ERROR_RECHARGE_OUT_GAMING_DAY, _output.ErrorCode);
        }
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "GamingDay.Enabled", null } });
      }
    }

    // An account whose row can't be read (here: no database) is not reported as read with the default data.
    [Fact]
    public void AnAccountWhoseRowCannotBeReadIsNotReportedAsRead()
    {
      TestGeneralParams.Set(new Dictionary<String, String>());
      Assert.False(CardData.DB_CardGetAllData(7, new CardData(), false));
    }

    // Card track data: the internal track data (site and sequence) of a card turns into the 20 digits of its external
    // track data and back, with the card type; only a card of this site reads as correct, and a digit changed does not read.
    [Fact]
    public void CardTrackDataTurnsExternalAndBack_AndOnlyTheCardsOfTheSiteAreCorrect()
    {
      String _external;
      String _internal;
      Int32 _card_type;

      TestGeneralParams.Set(new Dictionary<String, String> { { "Site.Identifier", "12" } });

      try
      {
        Assert.True(CardNumber.TrackDataToExternal(out _external, CardNumber.MakeInternalTrackData(12, 345), (Int32)CardTrackData.CardsType.MOBILE_BANK));
        Assert.Matches("^[0-9]{20}$", _external);
        Assert.True(CardNumber.TrackDataToInternal(_external, out _internal, out _card_type));
        Assert.Equal("0012000000345", _internal);
        Assert.Equal((Int32)CardTrackData.CardsType.MOBILE_BANK, _card_type);
        Assert.True(CardNumber.ExternalTrackDataBelongToSite(12, _external));
        Assert.False(CardNumber.TrackDataToInternal(_external.Substring(0, 19) + (_external[19] == '0' ? "1" : "0"), out _internal));

        // A card of site 13 reads, but is not a card of this site.
        Assert.True(CardNumber.TrackDataToExternal(out _external, CardNumber.MakeInternalTrackData(13, 345), (Int32)CardTrackData.CardsType.PLAYER));
        Assert.False(CardNumber.TrackDataToInternal(_external, out _internal));
        Assert.Equal("0013000000345", _internal);
        Assert.False(CardNumber.ExternalTrackDataBelongToSite(12, _external));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.Identifier", null } });
      }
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

    // A holder's player tracking data cloned (as the account edit does before saving) keeps the third address's
    // federal entity and the Facebook account.
    [Fact]
    public void PlayerTrackingCloneKeepsTheThirdAddressStateAndFacebook()
    {
      CardData.PlayerTrackingData _data;
      CardData.PlayerTrackingData _copy;

      _data = new CardData.PlayerTrackingData();
      _data.HolderThirdAddressFedEntity = 9;
      _data.HolderFacebook = "holder.fb";

      _copy = (CardData.PlayerTrackingData)_data.Clone();

      Assert.Equal(9, _copy.HolderThirdAddressFedEntity);
      Assert.Equal("holder.fb", _copy.HolderFacebook);
    }
  }
}
