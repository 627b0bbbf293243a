using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Constants.Legacy.GamingTablesTournament;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Xunit;

namespace WELVOLIA.Tests
{
  // Promotions, gifts, draws and tournaments, the parts that run without SQL Server: a promotion's rules
  // and the activation of its grant to an account, the customer buckets emptied once per gaming day, the vouchers
  // of a payment with points and of its cancellation, a gift's request, the draw numbers a cash-in earns and the
  // draw's filters, and the dates in which a gaming tables tournament takes enrollments and rebuys.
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

    // A promotion on Mondays 10:00 to 14:00 in March 2026, with the gaming day opening at 08:00.
    private static Promotion.TYPE_PROMOTION_DATA MondayPromotion()
    {
      Promotion.TYPE_PROMOTION_DATA _promo;

      _promo = new Promotion.TYPE_PROMOTION_DATA();
      _promo.Id = 5;
      _promo.enabled = true;
      _promo.date_start = new DateTime(2026, 3, 1);
      _promo.date_finish = new DateTime(2026, 3, 31, 23, 59, 59);
      _promo.schedule_weekdays = 0x01;
      _promo.schedule1_time_from = 10 * 3600;
      _promo.schedule1_time_to = 14 * 3600;
      _promo.credit_type = ACCOUNT_PROMO_CREDIT_TYPE.NR1;

      return _promo;
    }

    private static Promotion.PROMOTION_STATUS Applicable(Promotion.TYPE_PROMOTION_DATA Promo, Promotion.TYPE_ACCOUNT_DATA Account, DateTime When, DataTable AccountFlags = null)
    {
      Currency _cash_in = 100;
      Currency _min_cash_in = 0;
      Currency _reward;
      Currency _won_lock;
      Currency _spent_used;
      Currency _remaining;
      Int32 _num_tokens = 0;
      Int32 _quantity = 1;

      return Promotion.CheckPromotionApplicable(null, Promo.Id, 7, true, AccountFlags, ref _cash_in, ref _min_cash_in, 0, 0, 0, 0, ref _num_tokens,
                                                ref Promo, out _reward, out _won_lock, out _spent_used, out _remaining, When, When,
                                                ref _quantity, Account, null);
    }

    [Fact]
    public void Promotion_RulesRefuseItByStateDatesGamingDayTimeSlotAndAccount()
    {
      Promotion.TYPE_PROMOTION_DATA _promo;
      Promotion.TYPE_ACCOUNT_DATA _blocked;
      Promotion.TYPE_ACCOUNT_DATA _anonymous;

      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });
      _blocked = new Promotion.TYPE_ACCOUNT_DATA { id = 7, blocked = true, holder_level = 1 };
      _anonymous = new Promotion.TYPE_ACCOUNT_DATA { id = 7, blocked = false, holder_level = 0 };
      _promo = MondayPromotion();

      // Monday 2 March 11:00 passes every rule of the promotion; the blocked account is refused.
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED, Applicable(_promo, _blocked, new DateTime(2026, 3, 2, 11, 0, 0)));
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_OUT_OF_DATE, Applicable(_promo, _blocked, new DateTime(2026, 4, 6, 11, 0, 0)));
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_OUT_OF_WEEKDAY, Applicable(_promo, _blocked, new DateTime(2026, 3, 3, 11, 0, 0)));
      // Tuesday 07:00 still belongs to Monday's gaming day: the weekday passes, the time slot does not.
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_OUT_OF_TIME, Applicable(_promo, _blocked, new DateTime(2026, 3, 3, 7, 0, 0)));
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_OUT_OF_TIME, Applicable(_promo, _blocked, new DateTime(2026, 3, 2, 15, 0, 0)));

      // The second time slot, when enabled, is the other chance.
      _promo.schedule2_enabled = true;
      _promo.schedule2_time_from = 15 * 3600;
      _promo.schedule2_time_to = 16 * 3600;
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED, Applicable(_promo, _blocked, new DateTime(2026, 3, 2, 15, 0, 0)));

      // NR2 credit is not given to an anonymous account (level 0).
      _promo.credit_type = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_ACCT_BLOCKED, Applicable(_promo, _anonymous, new DateTime(2026, 3, 2, 11, 0, 0)));

      // A disabled promotion is refused before anything else.
      _promo.enabled = false;
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_DISABLED, Applicable(_promo, _anonymous, new DateTime(2026, 3, 2, 11, 0, 0)));
    }

    [Fact]
    public void Promotion_InTitoModeAnAnonymousAccountPassesALevelFilterThatAdmitsAnonymousPlayers()
    {
      Promotion.TYPE_PROMOTION_DATA _promo;
      Promotion.TYPE_ACCOUNT_DATA _anonymous;
      String _old_mode;

      GeneralParam.m_params.TryGetValue("Site.SystemMode", out _old_mode);
      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" }, { "Site.SystemMode", "3" } });
        _anonymous = new Promotion.TYPE_ACCOUNT_DATA { id = 7, holder_level = 0, holder_gender = Promotion.ACCOUNT_HOLDER_GENDER.ACCOUNT_HOLDER_GENDER_MALE };
        _promo = MondayPromotion();
        _promo.nationality_list = new NationalityList();
        // Filter 15 admits anonymous players and levels 1 to 3: the level passes and the women-only filter refuses.
        _promo.level_filter = 15;
        _promo.gender_filter = Promotion.PROMOTION_GENDER_FILTER.PROMOTION_GENDER_FILTER_WOMEN;
        Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_GENDER_FILTER, Applicable(_promo, _anonymous, new DateTime(2026, 3, 2, 11, 0, 0)));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", _old_mode } });
      }
    }

    // Flags as the promotion (PF_*) and the account (AF_*, as GetActiveFlags reads them) hold them.
    private static DataTable Flags(String Prefix, params Int32[] IdAndCount)
    {
      DataTable _table;

      _table = new DataTable();
      _table.Columns.Add(Prefix + "_FLAG_ID", typeof(Int64));
      _table.Columns.Add(Prefix == "PF" ? "PF_FLAG_COUNT" : "AF_COUNT", typeof(Int32));
      for (Int32 _idx = 0; _idx + 1 < IdAndCount.Length; _idx += 2)
      {
        _table.Rows.Add((Int64)IdAndCount[_idx], IdAndCount[_idx + 1]);
      }

      return _table;
    }

    [Fact]
    public void Promotion_RequiredFlagsAreAllOfThemOrAnyOneByTheFlagRequirement()
    {
      Promotion.TYPE_PROMOTION_DATA _promo;
      Promotion.TYPE_ACCOUNT_DATA _account;
      DataTable _held;
      DateTime _monday;

      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });
      _account = new Promotion.TYPE_ACCOUNT_DATA { id = 7, holder_level = 1 };
      _monday = new DateTime(2026, 3, 2, 11, 0, 0);
      _promo = MondayPromotion();
      _promo.nationality_list = new NationalityList();
      _promo.level_filter = 1 << 1;
      // The promotion asks flag 10 twice and flag 20 once; the account holds 10 once and 20 three times.
      _promo.flags_required = Flags("PF", 10, 2, 20, 1);
      _held = Flags("AF", 10, 1, 20, 3);

      // All of them (PM_FLAG_REQUIRE off): flag 10 is short, so the account is refused.
      _promo.FlagRequire = false;
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_LEVEL_FILTER, Applicable(_promo, _account, _monday, _held));
      // Any one of them: flag 20 is enough.
      _promo.FlagRequire = true;
      Assert.NotEqual(Promotion.PROMOTION_STATUS.PROMOTION_LEVEL_FILTER, Applicable(_promo, _account, _monday, _held));
      // Flags required and none held is refused either way.
      Assert.Equal(Promotion.PROMOTION_STATUS.PROMOTION_LEVEL_FILTER, Applicable(_promo, _account, _monday, Flags("AF")));
    }

    [Fact]
    public void Buckets_EmptyBucketsAreClearedOncePerGamingDay()
    {
      DateTime _done;
      DateTime _after_opening;

      // The gaming day opens at 23:00: a stamp after the last opening is today, even on yesterday's date.
      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "23" } });
      _after_opening = WELVOLIA.CommonA.Misc.TodayOpening().AddMinutes(30);
      _done = _after_opening;
      Assert.True(Buckets.BucketsEmpty(ref _done));
      Assert.Equal(_after_opening, _done);
    }

    [Fact]
    public void Buckets_DeviceVisibilityIsClearedAsWellAsSet()
    {
      UInt64 _visible;
      UInt64 _hidden;

      // Visible on the cashier and on the Promobox, then hidden from the cashier alone.
      _visible = Buckets.SetDeviceVisibility(0, Bralavia.Constants.Legacy.Buckets.BucketVisibility.Cashier, true);
      _visible = Buckets.SetDeviceVisibility(_visible, Bralavia.Constants.Legacy.Buckets.BucketVisibility.Promobox, true);
      _hidden = Buckets.SetDeviceVisibility(_visible, Bralavia.Constants.Legacy.Buckets.BucketVisibility.Cashier, false);
      Assert.False(Buckets.ReadDeviceVisibility((Int64)_hidden, Bralavia.Constants.Legacy.Buckets.BucketVisibility.Cashier));
      Assert.True(Buckets.ReadDeviceVisibility((Int64)_hidden, Bralavia.Constants.Legacy.Buckets.BucketVisibility.Promobox));
    }

    [Fact]
    public void Pyramization_TheLastPointOfAHundredIsDrawn()
    {
      Pyramization _pyramid;
      Boolean _last_drawn;

      // Points 1 to 99 pay nothing; point 100, the last level, pays a fixed 7.
      _pyramid = new Pyramization(100m, "<Levels><Level><Probability>99</Probability><Fix>0</Fix><Pct>0</Pct></Level>"
                                      + "<Level><Probability>1</Probability><Fix>7</Fix><Pct>0</Pct></Level></Levels>");
      _last_drawn = false;
      for (Int32 _draw = 0; _draw < 3000 && !_last_drawn; _draw++)
      {
        _last_drawn = _pyramid.Calculate() == 7m;
      }
      Assert.True(_last_drawn);
    }

    // The voucher parameters of each operation: a multisite center takes its defaults without reading the database.
    private static void LoadCenterVoucherParams()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", "1" } });
      WELVOLIA.CommonA.OperationVoucherParams.LoadData = true;
      Assert.True(WELVOLIA.CommonA.OperationVoucherParams.LoadOperationVoucherParameters());
      TestGeneralParams.Set(new Dictionary<String, String> { { "MultiSite.IsCenter", null } });
    }

    [Fact]
    public void PaymentWithPoints_VouchersPrintThePointsSpentAndGivenBack()
    {
      VoucherPaymentWithPointsDto _payment;
      VoucherPaymentWithPointsDto _cancellation;
      String _html;

      Resource.Init("en-US");
      LoadCenterVoucherParams();

      // As CreatePaymentWithPointsFactory builds it: the account's points before the payment and the points spent.
      _payment = new VoucherPaymentWithPointsFactory().Create(0, PrintMode.Preview, new String[] { "Account 42" }, OperationCode.CASHIER_SALE,
                                                              1500m, 400m, "88001234", "Dinner for two", 2, null);
      _html = new VoucherPaymentWithPoints(_payment, null).VoucherHTML;

      Assert.Contains("Dinner for two", _html);
      Assert.Contains("88001234", _html);
      Assert.Contains("Account 42", _html);
      Assert.Contains(Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_TITLE"), _html);
      // 1,500 points before, 400 spent, 1,100 left; every placeholder is filled.
      Assert.Contains(((Points)1500m).ToString(), _html);
      Assert.Contains(((Points)1100m).ToString(), _html);
      Assert.DoesNotContain("@VOUCHER_POINTS_FINAL", _html);
      Assert.DoesNotContain("@VOUCHER_PAYMENT_WITH_POINTS_UNITS", _html);

      // The cancellation gives the 400 points back: 1,100 before, 1,500 after.
      _cancellation = new VoucherPaymentWithPointsCancellationFactory().Create(0, PrintMode.Preview, new String[] { "Account 42" }, OperationCode.CASHIER_SALE,
                                                                               1100m, 400m, "Dinner for two", null);
      _html = new VoucherPaymentWithPointsCancellation(_cancellation, null).VoucherHTML;

      Assert.Contains(Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_CANCELLATION_TITLE"), _html);
      Assert.Contains(Resource.String("STR_VOUCHER_POINTS_RETURNED"), _html);
      Assert.Contains(((Points)1500m).ToString(), _html);
      Assert.DoesNotContain(((Points)700m).ToString(), _html);
      Assert.DoesNotContain("@VOUCHER_POINTS_RETURNED", _html);
    }

    // A gift row as the gift lists give it.
    private static Gift GiftOf(GIFT_TYPE Type, Decimal Points)
    {
      DataTable _table;

      _table = new DataTable("GIFTS");
      _table.Columns.Add("GI_GIFT_ID", typeof(Int64));
      _table.Columns.Add("GI_NAME", typeof(String));
      _table.Columns.Add("GI_TYPE", typeof(Int32));
      _table.Columns.Add("GI_POINTS", typeof(Decimal));
      _table.Columns.Add("GIFT_SOURCE", typeof(Int32));
      _table.Columns.Add("GI_NON_REDEEMABLE", typeof(Decimal));
      _table.Columns.Add("GI_EXTERNAL_IDENTIFIER", typeof(Int64));
      foreach (String _limit in new String[] { "GI_ACCOUNT_DAILY_LIMIT", "GI_ACCOUNT_MONTHLY_LIMIT", "GI_GLOBAL_DAILY_LIMIT", "GI_GLOBAL_MONTHLY_LIMIT" })
      {
        _table.Columns.Add(_limit, typeof(Int32));
      }

      return new Gift(_table.Rows.Add(9L, "Watch", (Int32)Type, Points, 0, 0m, 0L, 1, 5, 10, 50));
    }

    [Fact]
    public void GiftRequest_NeedsAnUnlockedCardWithTheGiftsPointsAndTellsEachLimitReached()
    {
      CardData _card;
      Gift _gift;
      Gift.GIFT_MSG _msg;
      GiftRequest.GIFT_REQUEST_INFO _info;
      String _message;
      MessageBoxButtons _buttons;

      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String>());
      _card = new CardData();
      _card.AccountId = 42;
      _card.PlayerTracking.HolderName = "ANA";
      _card.PlayerTracking.CurrentPoints = 500m;

      // Exactly the points the gift costs are enough; a gift from the list is in stock.
      _gift = GiftOf(GIFT_TYPE.OBJECT, 500m);
      Assert.True(_gift.CheckGiftRequest(_card, true, out _msg));
      Assert.False(GiftOf(GIFT_TYPE.OBJECT, 501m).CheckGiftRequest(_card, true, out _msg));
      Assert.Equal(Gift.GIFT_MSG.NOT_ENOUGH_POINTS, _msg);
      _card.IsLocked = true;
      Assert.False(_gift.CheckGiftRequest(_card, true, out _msg));
      Assert.Equal(Gift.GIFT_MSG.CARD_ERROR, _msg);

      // Outside the cashier the message names the account and the gift.
      Assert.True(_gift.GetMessage(Gift.GIFT_MSG.NOT_ENOUGH_POINTS, _card, out _message, out _buttons));
      Assert.Equal(Resource.String("STR_FRM_ACCOUNT_POINTS_012", new String[] { "42 - ANA", "Watch", "", "", "", "" }), _message);

      // At the cashier a reached limit lists each limit reached on its own line.
      _info = new GiftRequest.GIFT_REQUEST_INFO { AccountLimitWorkingdayReached = true, GlobalLimitMonthlyReached = true };
      Assert.True(_gift.GetMessage(true, Gift.GIFT_MSG.GIFT_REDEEM_LIMIT_EXCEEDED, _card, _info, out _message, out _buttons));
      Assert.Equal(Resource.String("STR_FRM_ACCOUNT_POINTS_037",
                                   new String[] { "\n·" + Resource.String("STR_FRM_ACCOUNT_POINTS_038") + "\n·" + Resource.String("STR_FRM_ACCOUNT_POINTS_041"), "", "", "", "", "" }),
                   _message);

      // Too little stock for the whole request asks whether to take what there is.
      _info = new GiftRequest.GIFT_REQUEST_INFO { RequestedUnits = 3, Stock = 2 };
      Assert.True(_gift.GetMessage(true, Gift.GIFT_MSG.NOT_ENOUGH_STOCK_FOR_ENTIRE_REQUEST, _card, _info, out _message, out _buttons));
      Assert.Equal(MessageBoxButtons.YesNo, _buttons);
      Assert.Equal(Resource.String("STR_FRM_ACCOUNT_POINTS_036", new String[] { "3", "2", "", "", "", "" }), _message);
    }

    [Fact]
    public void Draws_CashInsEarnNumbersPerGamingDayByPriceOfferAndLimit()
    {
      DrawTicket _draw;
      GenerateTicketsAccountInfo _woman;
      GenerateTicketsAccountInfo _man;
      DataTable _tracking;
      Dictionary<DateTime, NumbersPerDay> _numbers;

      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });

      // One number per 100 of cash-in, at most 3 per cash-in, once half of the 200 minimum cash-in was played;
      // women of level 1 get two for one on Mondays 10:00 to 14:00.
      _draw = new DrawTicket();
      _draw.NumberPrice = 100m;
      _draw.MinCashIn = 200m;
      _draw.MinPlayedPct = 50m;
      _draw.LimitPerOperation = 3;
      _draw.DrawOfferList.AddOffer(2, 1, DrawGenderFilter.WOMEN, 1 << (Int32)DayOfWeek.Monday, DateTime.MinValue, 10 * 3600, 14 * 3600,
                                   DRAW_OFFER_SOURCE.SLOT, 1 << 1);
      _woman = new GenerateTicketsAccountInfo { AccountId = 42, HolderGender = 2, CardLevel = 1 };
      _man = new GenerateTicketsAccountInfo { AccountId = 43, HolderGender = 1, CardLevel = 1 };

      _tracking = new DataTable("TRACKING");
      _tracking.Columns.Add("DATETIME", typeof(DateTime));
      _tracking.Columns.Add("RECHARGE", typeof(Decimal));
      _tracking.Columns.Add("PLAYED", typeof(Decimal));
      _tracking.Columns.Add("SPENT", typeof(Decimal));
      _tracking.Rows.Add(new DateTime(2026, 3, 2, 11, 0, 0), 250m, 150m, 0m);  // Monday in the offer: 2 x 2, cut to 3
      _tracking.Rows.Add(new DateTime(2026, 3, 2, 15, 0, 0), 250m, 150m, 0m);  // Monday after it: 2
      _tracking.Rows.Add(new DateTime(2026, 3, 3, 7, 0, 0), 100m, 100m, 0m);   // Monday's gaming day still: 1
      _tracking.Rows.Add(new DateTime(2026, 3, 3, 12, 0, 0), 300m, 100m, 0m);  // Tuesday: 3
      _tracking.Rows.Add(new DateTime(2026, 3, 3, 13, 0, 0), 500m, 99m, 0m);   // Tuesday, too little played: none

      _numbers = Draws.GetNumbersCashInPosteriori(_draw, _woman, _tracking);
      Assert.Equal(2, _numbers.Count);
      Assert.Equal(6, _numbers[new DateTime(2026, 3, 2, 8, 0, 0)].NumNumbers);
      Assert.Equal(3, _numbers[new DateTime(2026, 3, 3, 8, 0, 0)].NumNumbers);

      // The offer is for women: the same cash-ins give a man 2 + 2 + 1 on Monday.
      _numbers = Draws.GetNumbersCashInPosteriori(_draw, _man, _tracking);
      Assert.Equal(5, _numbers[new DateTime(2026, 3, 2, 8, 0, 0)].NumNumbers);
    }

    [Fact]
    public void Draws_FiltersTakeTheLevelGenderVipAndTheCashInConditionsOfTheAccountsLevel()
    {
      DrawTicket _draw;
      GenerateTicketsAccountInfo _account;

      // Levels 1 and 2, women, VIP only; the account filter is already applied (no segment to read).
      TestGeneralParams.Set(new Dictionary<String, String>());
      _draw = new DrawTicket();
      _draw.DrawId = 3;
      _draw.LevelFilter = (1 << 1) | (1 << 2);
      _draw.GenderFilter = DrawGenderFilter.WOMEN;
      _draw.IsVIP = true;
      _draw.AccountFiltered = true;
      _draw.NumberPrice = 100m;
      _account = new GenerateTicketsAccountInfo { AccountId = 42, HolderGender = 2, CardLevel = 1, HolderIsVIP = true };

      Assert.True(Draws.CheckDrawFilters(_account, _draw, null));
      _account.CardLevel = 3;
      Assert.False(Draws.CheckDrawFilters(_account, _draw, null));
      _account.CardLevel = 2;
      _account.HolderGender = 1;
      Assert.False(Draws.CheckDrawFilters(_account, _draw, null));
      _account.HolderGender = 2;
      _account.HolderIsVIP = false;
      Assert.False(Draws.CheckDrawFilters(_account, _draw, null));
      _account.HolderIsVIP = true;

      // With cash-in conditions only the levels that have one take part, at that level's number price.
      _draw.CashInConditionList.AddCashInCondition(2, 50m, 10, 0, 150, false);
      Assert.True(Draws.CheckDrawFilters(_account, _draw, null));
      Assert.Equal(50m, _draw.NumberPrice);
      Assert.Equal(150m, _draw.MinCashIn);
      _account.CardLevel = 1;
      Assert.False(Draws.CheckDrawFilters(_account, _draw, null));
    }

    // A draw ticket's voucher (VoucherCardDraw) in bingo format: each number of the ticket goes under its
    // B-I-N-G-O column of the draw's 75 numbers.
    [Fact]
    public void DrawTicketVoucher_InBingoFormatPutsEachNumberUnderItsColumn()
    {
      VoucherCardDraw _voucher;

      Resource.Init("en-US");
      LoadCenterVoucherParams();
      _voucher = new VoucherCardDraw(0, PrintMode.Preview, null);

      Assert.True(_voucher.AddStringNumbers("VOUCHER_CARD_DRAW_NUMBERS", 14, 16, 75, true));
      Assert.Contains(">B 14<", _voucher.VoucherHTML);
      Assert.Contains(">B 15<", _voucher.VoucherHTML);
      Assert.Contains(">I 16<", _voucher.VoucherHTML);
    }

    [Fact]
    public void DrawNumbers_AreGroupedByDrawWithTodaysDrawDefinition()
    {
      DrawTicket _yesterday_draw;
      DrawTicket _today_draw;
      DrawTicket _other_draw;
      DrawNumberList _list;
      DrawNumberList _grouped;
      DateTime _today;

      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });
      _today = WELVOLIA.CommonA.Misc.TodayOpening();
      _yesterday_draw = new DrawTicket { DrawId = 1, DrawName = "March draw (old)" };
      _today_draw = new DrawTicket { DrawId = 1, DrawName = "March draw" };
      _other_draw = new DrawTicket { DrawId = 2, DrawName = "Other" };

      _list = new DrawNumberList();
      _list.Update(_yesterday_draw, _today.AddDays(-1), 2, 1, 5, 0);
      _list.Update(_other_draw, _today, 1, 1, 1, 0);
      _list.Update(_today_draw, _today, 3, 3, 4, 1);
      // The same draw and day again replaces its counts.
      _list.Update(_today_draw, _today, 4, 2, 6, 1);
      Assert.Equal(3, _list.Count);
      Assert.Equal(7, _list.NumPendingNumbers);

      _grouped = _list.GroupByDraw();
      Assert.Equal(2, _grouped.Count);
      Assert.Equal(1, _grouped[0].Draw.DrawId);
      Assert.Equal("March draw", _grouped[0].Draw.DrawName);
      Assert.Equal(6, _grouped[0].PendingNumbers);
      Assert.Equal(11, _grouped[0].TotalAwardedNumbers);
      // The list grouped is a copy: the first day's counts are unchanged.
      Assert.Equal(2, _list[0].PendingNumbers);
      Assert.Equal(11, _grouped.TotalNumbers(1, _today.AddDays(-1)));
      Assert.Equal(0, _grouped.TotalNumbers(1, _today));
    }

    // Grouping the days of a draw sums their POS pending numbers too, so the grouped total takes off the
    // past POS pending numbers of every day, not only those of the first day.
    [Fact]
    public void DrawNumbers_GroupedByDrawSumThePosPendingNumbersOfEveryDay()
    {
      DrawTicket _draw;
      DrawNumberList _list;
      DrawNumberList _grouped;
      DateTime _today;

      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });
      _today = WELVOLIA.CommonA.Misc.TodayOpening();
      _draw = new DrawTicket { DrawId = 1, DrawName = "March draw" };

      _list = new DrawNumberList();
      _list.Update(_draw, _today.AddDays(-1), 2, 2, 5, 0);
      _list.Update(_draw, _today, 3, 3, 4, 0);
      _list[1].PosPendingPast = 2;
      _list[1].PosPendingToday = 1;

      _grouped = _list.GroupByDraw();
      Assert.Equal(2, _grouped[0].PosPendingPast);
      Assert.Equal(1, _grouped[0].PosPendingToday);
      Assert.Equal(7, _grouped.TotalNumbers(1, _today.AddDays(-1)));
    }

    [Fact]
    public void Tournament_EnrollOnlyInItsInscriptionWindowAndRebuyOnlyDuringTheEvent()
    {
      GamingTablesTournamentEnrollmentsBusinessLogic _enrollments;
      eGamingTablesTournament _tournament;
      String _message;
      DateTime _now;

      Resource.Init("en-US");
      _now = Bralavia.Database.WGDB.Now;
      _enrollments = new GamingTablesTournamentEnrollmentsBusinessLogic();

      // Inscriptions open now; the event starts tomorrow.
      _tournament = new eGamingTablesTournament();
      _tournament.Enabled = true;
      _tournament.InscriptionStartDate = _now.AddHours(-1);
      _tournament.InscriptionFinishDate = _now.AddHours(1);
      _tournament.EventStartDate = _now.AddDays(1);
      _tournament.EventFinishDate = _now.AddDays(2);
      _tournament.Rebuy = 2;

      Assert.True(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL, _tournament, out _message));
      Assert.False(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, _tournament, out _message));
      Assert.Equal(Resource.String("STR_TOURNAMENT_ERROR_REBUY_DATE_NOT_IN_RANGE"), _message);

      // During the event: rebuys, but no more enrollments.
      _tournament.InscriptionFinishDate = _now.AddHours(-1);
      _tournament.EventStartDate = _now.AddMinutes(-30);
      Assert.True(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, _tournament, out _message));
      Assert.False(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL, _tournament, out _message));
      Assert.Equal(Resource.String("STR_TOURNAMENT_ERROR_ENROLL_DATE_NOT_IN_RANGE"), _message);

      // No rebuys allowed; a disabled tournament takes nothing.
      _tournament.Rebuy = 0;
      Assert.False(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.REBUY, _tournament, out _message));
      Assert.Equal(Resource.String("STR_GENERIC_ERROR_TOURNAMENT_REBUY_FORBIDDEN"), _message);
      _tournament.Enabled = false;
      _tournament.InscriptionFinishDate = _now.AddHours(1);
      Assert.False(_enrollments.CheckTournamentInfo(GAMING_TABLES_TOURNAMENT_OPERATION.ENROLL, _tournament, out _message));
      Assert.Equal(Resource.String("STR_TOURNAMENT_ERROR_ENROLL_IN_DISABLED_TOURNAMENT"), _message);
    }

    [Fact]
    public void BirthdayPromotion_AppliesOnceAYear()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });

      // Last run in February; at noon on March 30 it has already run this year (no February 30 is built).
      Assert.False(AccountPromotion.HaveToApply(PROMOTION_TYPE.BIRTHDAY, new DateTime(2026, 2, 10, 12, 0, 0), new DateTime(2026, 3, 30, 12, 0, 0)));
      // Last run in January; two months later it is still the same year.
      Assert.False(AccountPromotion.HaveToApply(PROMOTION_TYPE.BIRTHDAY, new DateTime(2026, 1, 5, 12, 0, 0), new DateTime(2026, 3, 5, 12, 0, 0)));
      // Last run in December; in January it applies again.
      Assert.True(AccountPromotion.HaveToApply(PROMOTION_TYPE.BIRTHDAY, new DateTime(2025, 12, 20, 12, 0, 0), new DateTime(2026, 1, 15, 12, 0, 0)));
    }

    [Fact]
    public void GrantedPromotion_ActivationCopiesOnlyTheRowsItUpdatesAndTakesANullType()
    {
      DataRow _row;
      String _query;
      String _copy;

      // The copy returned to the caller takes not-awarded rows only for the PACIN type, as the UPDATE does.
      foreach (IActivePromotionQuery _builder in new IActivePromotionQuery[] { new ActivePromotionQuery(), new ActivePreasignedPromotionQuery() })
      {
        _query = _builder.GetQuery(AccountPromotionRow(PROMOTION_TYPE.PACIN), false, false);
        _copy = _query.Substring(0, _query.IndexOf("UPDATE  ACCOUNT_PROMOTIONS"));
        Assert.Contains("@pStatusNotAwarded AND ACP_PROMO_TYPE = @pPromotionTypePacin", _copy);
      }

      // A row whose promotion type is null is read from the database like a normal one.
      _row = AccountPromotionRow(PROMOTION_TYPE.PACIN);
      _row["ACP_PROMO_TYPE"] = DBNull.Value;
      _query = new ActivePromotionQuery().GetQuery(_row, false, false);
      Assert.DoesNotContain("ACP_SITE_REDEEMED", _query);
    }

    [Fact]
    public void GrantedPromotion_ExpiresByItsDaysWhenNoMustExpireDateIsSet()
    {
      AccountPromotion _promo;
      DataTable _promotions;
      DateTime _opening;

      // Three days to expire, an expiration limit in ten days and no must-expire date.
      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "8" } });
      _opening = WELVOLIA.CommonA.Misc.TodayOpening();
      _promo = new AccountPromotion();
      _promo.Id = 5;
      _promo.type = PROMOTION_TYPE.NOT_SET;
      _promo.credit_type = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
      _promo.expiration_type = Promotion.EXPIRATION_TYPE.EXPIRATION_TYPE_DAYS;
      _promo.expiration_value = 3;
      _promo.expiration_limit = _opening.AddDays(10);
      _promotions = AccountPromotion.CreateAccountPromotionTable();

      Assert.True(AccountPromotion.AddPromotionToAccount(0, 7, 1, 0, 0, true, 100, _promo, _promotions));
      Assert.Equal(_opening.AddDays(3), (DateTime)_promotions.Rows[0]["ACP_EXPIRATION"]);
    }
  }
}
