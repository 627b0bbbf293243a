using System;
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Mappers;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Draws: the certified random number generator of the cash desk draw, the ticket codes of the
  // terminal draws, a draw's offers and schedules, and the prize of a cash desk draw.
  [Collection("Core")]
  public class DrawsTests
  {
    // CERTIFIED_RNG reads its range from the general params, which wait until they are loaded.
    private static void LoadGeneralParams()
    {
      GeneralParamDictionary _params = new GeneralParamDictionary();
      foreach (KeyValuePair<String, String> _pair in GeneralParam.m_params)
      {
        _params[_pair.Key] = _pair.Value;
      }
      GeneralParam.ReloadGPFromPromobox(_params);
      GeneralParam.SetDataAvaiable();
    }

    [Fact]
    public void CertifiedRng_DrawsEveryNumberOfTheRangeAndNothingOutsideIt()
    {
      Boolean[] _seen;

      LoadGeneralParams();
      _seen = new Boolean[6];

      for (Int32 _i = 0; _i < 3000; _i++)
      {
        UInt64 _n = CERTIFIED_RNG.GetRandomNumber((UInt64)6);
        Assert.True(_n < 6);
        _seen[_n] = true;
      }

      Assert.All(_seen, _s => Assert.True(_s));
    }

    [Fact]
    public void CertifiedRng_HitIsSureWithRangeOneAndFalseWithRangeZero()
    {
      LoadGeneralParams();

      // Range 1 always draws 0, which is 1 / 2; range 0 throws inside and reports no hit.
      Assert.True(CERTIFIED_RNG.Hit(1));
      Assert.False(CERTIFIED_RNG.Hit(0));
    }

    [Fact]
    public void GeneratorCodeBuilder_MakesNumericCodesByDefaultAndAlphanumericOnRequest()
    {
      String _default;
      String _alpha;

      _default = new GeneratorCodeBuilder().Generate();
      _alpha = new GeneratorCodeBuilder().SetLen(40).SetOnlyNumber(false).Generate();

      Assert.Equal(7, _default.Length);
      Assert.Matches("^[0-9]{7}$", _default);
      Assert.Matches("^[0-9A-Z]{40}$", _alpha);
      Assert.Equal(String.Empty, new GeneratorCodeBuilder().SetLen(0).Generate());
    }

    // Draw offers (DrawOfferList): an offer N for M on a weekday mask or on one date, within a time range
    // (seconds from midnight), kept as the XML a promotion stores and read back by the draw engine's mapper.
    [Fact]
    public void DrawOffers_XmlOfAPromotionIsReadBackOfferByOffer()
    {
      DrawOfferList _list;
      IList<DrawOfferDto> _offers;
      String _key;

      _list = new DrawOfferList();
      // Sunday (1) and Saturday (64), 10:00 to 14:00, double numbers for cash-in offers, levels 1 and 2.
      _key = _list.AddOffer(2, 1, Bralavia.Constants.Legacy.Draws.DrawGenderFilter.ALL, 65, DateTime.MinValue,
                            36000, 50400, Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.NONE, 6);
      Assert.NotNull(_key);
      // The same offer again is refused.
      Assert.Null(_list.AddOffer(2, 1, Bralavia.Constants.Legacy.Draws.DrawGenderFilter.ALL, 65, DateTime.MinValue,
                                 36000, 50400, Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.NONE, 6));
      _list.AddOffer(3, 2, Bralavia.Constants.Legacy.Draws.DrawGenderFilter.WOMEN, 0, new DateTime(2026, 3, 8),
                     0, 0, Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.NONE, 0);

      _offers = new DrawOfferXmlMapper().MapDrawOfferListFromXml(_list.ToXml());

      Assert.Equal(2, _offers.Count);
      Assert.Equal(_key, _offers[0].Key);
      Assert.Equal(2, _offers[0].N);
      Assert.Equal(65, _offers[0].Weekday);
      Assert.Equal(36000, _offers[0].TimeFrom);
      Assert.Equal(6, _offers[0].LevelTierMask);
      Assert.Equal(Bralavia.Constants.Legacy.Draws.DrawGenderFilter.WOMEN, _offers[1].GenderFilter);
      Assert.Equal(new DateTime(2026, 3, 8), _offers[1].Day);
      // A promotion without offers stores NULL: no offers.
      Assert.Empty(new DrawOfferXmlMapper().MapDrawOfferListFromXml(null));
    }

    // Cash-in conditions of a draw (DrawOfferCashInConditionList) read from the XML the draw stores: the
    // list holds the conditions loaded, not those added before the load.
    [Fact]
    public void DrawCashInConditions_ListHoldsTheConditionsLoadedFromXml()
    {
      DrawOfferCashInConditionList _stored;
      DrawOfferCashInConditionList _loaded;

      _stored = new DrawOfferCashInConditionList();
      _stored.AddCashInCondition(2, 50m, 10, 0, 150, false);
      _stored.AddCashInCondition(3, 40m, 0, 5, 0, true);

      _loaded = new DrawOfferCashInConditionList();
      _loaded.AddCashInCondition(1, 10m, 0, 0, 0, false);
      _loaded.FromXml(_stored.ToXml());

      Assert.Equal(2, _loaded.ToList().Count);
      Assert.Equal(2, _loaded.ToList()[0].Level_Id);
      Assert.Equal(50m, _loaded.ToList()[0].Number_Price);
      Assert.Equal(150, _loaded.ToList()[0].Min_Cash_In);
      Assert.True(_loaded.ToList()[1].First_Cash_In);
      Assert.Equal(_stored.ToList()[1].Key, _loaded.ToList()[1].Key);
    }

    // Draw schedules (DrawScheduleList over its DrawSchedule periods, as Draws.GetPosStudyPeriod reads them):
    // the first period whose earning or activation window (dates, weekday mask, time range) holds the
    // moment gives it; outside every window the period it falls between still gives its id.
    [Fact]
    public void DrawSchedule_FirstPeriodHoldingTheMomentGivesItsWindow()
    {
      DrawScheduleList _list;
      Int64 _pos_id;

      _list = new DrawScheduleList();
      // 10: earning March 1 to 10, every day, 10:00 to 14:00; activation March 11 to 12, all day.
      Assert.True(_list.AddSchedule(10, new DateTime(2026, 3, 1), new DateTime(2026, 3, 10), 36000, 50400, 0x7F,
                                    new DateTime(2026, 3, 11), new DateTime(2026, 3, 12), 0, 0, 0x7F));
      // 20: earning on Mondays only, activation every day, both March 5 to 20 all day.
      Assert.True(_list.AddSchedule(20, new DateTime(2026, 3, 5), new DateTime(2026, 3, 20), 0, 0, 0x01,
                                    new DateTime(2026, 3, 5), new DateTime(2026, 3, 20), 0, 0, 0x7F));
      // The same id twice is refused.
      Assert.False(_list.AddSchedule(20, new DateTime(2026, 3, 5), new DateTime(2026, 3, 20), 0, 0, 0x01,
                                     new DateTime(2026, 3, 5), new DateTime(2026, 3, 20), 0, 0, 0x7F));

      Assert.Equal(ENUM_PERIOD_OF_STUDY.Earning, _list.CheckSchedule(new DateTime(2026, 3, 3, 11, 0, 0), out _pos_id));
      Assert.Equal(10, _pos_id);
      // Tuesday 15:00: no window is open, but the moment lies within period 10.
      Assert.Equal(ENUM_PERIOD_OF_STUDY.None, _list.CheckSchedule(new DateTime(2026, 3, 3, 15, 0, 0), out _pos_id));
      Assert.Equal(10, _pos_id);
      // Wednesday the 11th: period 10 (first in order) is active although 20 is too.
      Assert.Equal(ENUM_PERIOD_OF_STUDY.Activation, _list.CheckSchedule(new DateTime(2026, 3, 11, 9, 0, 0), out _pos_id));
      Assert.Equal(10, _pos_id);
      // Monday the 16th: both windows of period 20.
      Assert.Equal(ENUM_PERIOD_OF_STUDY.Both, _list.CheckSchedule(new DateTime(2026, 3, 16, 9, 0, 0), out _pos_id));
      Assert.Equal(20, _pos_id);
      Assert.Equal(ENUM_PERIOD_OF_STUDY.None, _list.CheckSchedule(new DateTime(2026, 4, 1), out _pos_id));
      Assert.Equal(-1, _pos_id);
    }

    // A cash desk draw's prize of fixed 50 + 10 % of the 100 played, drawn from its only category, as
    // CalculateCashDeskDrawPrize computes it: RE or NR by the credit the configured prize type pays in.
    private static Boolean CashDeskDrawPrize(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType PrizeType, out Currency RE, out Currency NR)
    {
      SinglePrizeCategory _drawn;
      Currency _re_gross;

      return CashDeskDrawBusinessLogic.CalculateCashDeskDrawPrize(100, 0, 0, new List<SinglePrizeCategory> { new SinglePrizeCategory(new Currency(50), 10, 100, 1, PrizeType, true) },
                                                                  0, 0, out _drawn, out RE, out NR, out _re_gross);
    }

    [Fact]
    public void CashDeskDraw_EachConfiguredPrizeTypeComputesItsPrize()
    {
      Currency _re;
      Currency _nr;

      // Promotion mode; prizes in kind pay a 10 % tax on their gross.
      TestGeneralParams.Set(new Dictionary<String, String> { { "CashDesk.Draw.AccountingMode", "0" }, { "Cashier.Tax.OnPrizeInKind.1.Pct", "10" },
                                                             { "Cashier.Tax.OnPrizeInKind.2.Pct", "0" }, { "Cashier.Tax.OnPrizeInKind.3.Pct", "0" } });

      // The winner's cash is redeemable.
      Assert.True(CashDeskDrawPrize(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_Winner, out _re, out _nr));
      Assert.Equal(60m, _re.Decimal);
      Assert.Equal(0m, _nr.Decimal);
      // The loser's cash, NR2 and coins are non-redeemable.
      foreach (Bralavia.Constants.Legacy.CashDeskDraw.PrizeType _type in new[] { Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Cash_NotWinner,
                                                                                 Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NR2,
                                                                                 Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Coin })
      {
        Assert.True(CashDeskDrawPrize(_type, out _re, out _nr));
        Assert.Equal(60m, _nr.Decimal);
        Assert.Equal(0m, _re.Decimal);
      }
      // RE2 is redeemable in kind: the gross whose 10 % tax leaves the 60.
      Assert.True(CashDeskDrawPrize(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.RE2, out _re, out _nr));
      Assert.Equal(66.67m, _re.Decimal);
      // No prize pays nothing.
      Assert.True(CashDeskDrawPrize(Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NoPrize, out _re, out _nr));
      Assert.Equal(0m, _re.Decimal + _nr.Decimal);
    }

    // Prize taxes in kind that add up to 100 % (60 + 40) leave no net to gross a prize up to: AddPrizeUNR refuses
    // them at once instead of searching for a gross for ever.
    [Fact]
    public void CashDeskDraw_PrizeTaxesInKindOfAHundredPercentAreRefused()
    {
      System.Threading.Tasks.Task<Boolean> _added;

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.Tax.OnPrizeInKind.1.Pct", "60" },
                                                             { "Cashier.Tax.OnPrizeInKind.2.Pct", "40" }, { "Cashier.Tax.OnPrizeInKind.3.Pct", "0" } });

      _added = System.Threading.Tasks.Task.Run(() =>
      {
        Currency _gross;
        Currency _tax1;
        Currency _tax2;
        Currency _tax3;

        return CashDeskDrawBusinessLogic.AddPrizeUNR(true, 60, out _gross, out _tax1, out _tax2, out _tax3);
      });

      Assert.True(_added.Wait(10000));
      Assert.False(_added.Result);
    }

    // The last moment of a draw's activation (DrawScheduleList.GetLastActivationDate over its DrawSchedule): the
    // last selected weekday on or before the period's end, at its closing time; a weekday that never falls in the
    // range leaves the start day, and closing time 0 means the whole day.
    [Fact]
    public void DrawSchedule_LastActivationIsTheLastSelectedWeekdayAtItsClosingTime()
    {
      DrawScheduleList _list;

      _list = new DrawScheduleList();
      // Activation March 1 to 20 2026 on Mondays (bit 1), until 22:00.
      Assert.True(_list.AddSchedule(10, new DateTime(2026, 3, 1), new DateTime(2026, 3, 10), 0, 0, 0x7F,
                                    new DateTime(2026, 3, 1), new DateTime(2026, 3, 20), 0, 79200, 0x02));

      Assert.Equal(new DateTime(2026, 3, 16, 22, 0, 0), _list.GetLastActivationDate(0));
      // Monday 2 to Tuesday 3 has no Sunday (bit 0).
      Assert.Equal(new DateTime(2026, 3, 2, 23, 59, 59), _list.GetLastDate(new DateTime(2026, 3, 2), new DateTime(2026, 3, 3), 0x01, 0));
    }
  }
}
