using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Mappers;
using Bralavia.Constants.Legacy.Buckets;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;
using Xunit;

namespace WELVOLIA.Tests
{
  // Promotions, points and buckets (issue 5): the account balance a promotion moves (redeemable,
  // promotional redeemable and not redeemable) and the movements won buckets create.
  public class PromotionsTests
  {
    // Totals and arithmetic of the balance a promotion credits or takes.
    [Fact]
    public void AccountBalance_TotalsAndArithmetic()
    {
      AccountBalance _balance;
      AccountBalance _sum;
      AccountBalance _diff;

      _balance = new AccountBalance(100, 20, 5);
      Assert.Equal(120m, _balance.TotalRedeemable);
      Assert.Equal(5m, _balance.TotalNotRedeemable);
      Assert.Equal(125m, _balance.TotalBalance);

      _sum = _balance + new AccountBalance(-30, 0, 10);
      Assert.Equal(70m, _sum.Redeemable);
      Assert.Equal(15m, _sum.PromoNotRedeemable);
      Assert.Equal(new AccountBalance(100, 20, 5), _balance);

      _diff = _balance - _balance;
      Assert.Equal(AccountBalance.Zero, _diff);
    }

    // Negating the playable balance also releases its reserved part, never more than the redeemable.
    [Fact]
    public void AccountBalance_NegateReleasesTheReservedPart()
    {
      AccountBalance _playable;
      AccountBalance _to_add;

      _playable = new AccountBalance(30, 10, 0, 80, true, 0, 0, 0, 0, false);
      Assert.Equal(40m, _playable.GetOnlyReserved);

      _to_add = AccountBalance.Negate(_playable, _playable.GetOnlyReserved);
      Assert.Equal(-30m, _to_add.Redeemable);
      Assert.Equal(-10m, _to_add.PromoRedeemable);
      Assert.Equal(-40m, _to_add.Reserved);
    }

    // A promotion's balance with its points: a copy of the account balance, summed part by part.
    [Fact]
    public void PromoBalance_CopiesTheBalanceAndSumsWithPoints()
    {
      AccountBalance _balance;
      PromoBalance _promo;
      PromoBalance _total;

      _balance = new AccountBalance(0, 20, 5);
      _promo = new PromoBalance(_balance, 100);
      _balance.PromoRedeemable = 999;
      Assert.Equal(20m, _promo.Balance.PromoRedeemable);

      _total = PromoBalance.Zero;
      _total += _promo;
      _total += new PromoBalance(new AccountBalance(0, 0, 5), 50) { FunCredits = 3 };
      Assert.Equal(150m, _total.Points);
      Assert.Equal(10m, _total.Balance.PromoNotRedeemable);
      Assert.Equal(3m, _total.FunCredits);
    }

    // The buckets won in a gaming day become movements: value before, value won and value after.
    [Fact]
    public void BucketsMapper_WonBucketsBecomeMovements()
    {
      IList<CreateMovementsItemDto> _movements;

      _movements = new BucketsMapper().Map(new List<BucketItemDto>
      {
        new BucketItemDto { AccountId = 7, BucketId = BucketId.RedemptionPoints, WonValue = 25, InitialBalance = 100, PpsSessionId = 3, PpsTerminalId = 12, TerminalName = "T12" },
      });

      Assert.Single(_movements);
      Assert.Equal(7, _movements[0].AccountId);
      Assert.Equal(BucketId.RedemptionPoints, _movements[0].BucketId);
      Assert.Equal(100m, _movements[0].InitialBalance);
      Assert.Equal(25m, _movements[0].AddAmount);
      Assert.Equal(125m, _movements[0].FinalBalance);
      Assert.Equal(12, _movements[0].TerminalId);

      Assert.Empty(new BucketsMapper().Map(null));
    }

    private static BucketGamingDayLevel Level(Decimal Percentage, Decimal FromRange, Decimal ToRange)
    {
      return new BucketGamingDayLevel { Percentage = Percentage, FromRange = FromRange, ToRange = ToRange };
    }

    // The levels of a gaming day bucket: an ascending ladder, each level starting one cent after the
    // previous one ends, passes every check of the validation.
    [Fact]
    public void BucketGamingDayLevels_AscendingLadderPassesEveryCheck()
    {
      BucketGamingDayValidation _validation;
      IList<BucketGamingDayLevel> _levels;

      _validation = new BucketGamingDayValidation();
      _levels = new List<BucketGamingDayLevel> { Level(10, 0, 100), Level(20, 100.01m, 200), Level(20, 200.01m, 300) };

      Assert.True(_validation.IsValid(_validation.CheckZeros(_levels)));
      Assert.True(_validation.IsValid(_validation.CheckFromToRange(_levels)));
      Assert.True(_validation.IsValid(_validation.CheckOverlapSequence(_levels)));
      Assert.True(_validation.IsValid(_validation.CheckGapSequence(_levels)));
      Assert.True(_validation.IsValid(_validation.CheckPercentageAscendent(_levels)));
      Assert.Equal(0, _validation.CheckGapSequence(_levels).Position);
    }

    // Each broken rule is reported with the level where it is found.
    [Fact]
    public void BucketGamingDayLevels_EachBrokenRuleNamesItsLevel()
    {
      BucketGamingDayValidation _validation;
      BucketValidateResult _result;

      _validation = new BucketGamingDayValidation();

      _result = _validation.CheckZeros(new List<BucketGamingDayLevel> { Level(10, 0, 100), Level(0, 0, 0) });
      Assert.Equal(BucketValidateType.ZerosFound, _result.ValidateType);
      Assert.Equal(1, _result.Position);
      Assert.False(_validation.IsValid(_result));

      _result = _validation.CheckFromToRange(new List<BucketGamingDayLevel> { Level(10, 0, 100), Level(20, 150, 150) });
      Assert.Equal(BucketValidateType.FromToRangeError, _result.ValidateType);
      Assert.Equal(1, _result.Position);

      // Touching bounds overlap; the earlier level of the pair is named.
      _result = _validation.CheckOverlapSequence(new List<BucketGamingDayLevel> { Level(10, 0, 100), Level(20, 100, 200) });
      Assert.Equal(BucketValidateType.FromToOverlaped, _result.ValidateType);
      Assert.Equal(0, _result.Position);

      // A step of more than 0.10 between levels is a gap; the later level is named.
      _result = _validation.CheckGapSequence(new List<BucketGamingDayLevel> { Level(10, 0, 100), Level(20, 100.5m, 200) });
      Assert.Equal(BucketValidateType.FromToGap, _result.ValidateType);
      Assert.Equal(1, _result.Position);

      // A lower percentage on a higher level fails; equal percentages pass.
      _result = _validation.CheckPercentageAscendent(new List<BucketGamingDayLevel> { Level(20, 0, 100), Level(20, 100.01m, 200), Level(10, 200.01m, 300) });
      Assert.Equal(BucketValidateType.PercentageDescendency, _result.ValidateType);
      Assert.Equal(2, _result.Position);
    }
  

    // A promotion row of the account promotions table holds a promo game when its promo game id is
    // set beyond the default 1.
    [Fact]
    public void AccountPromotionTable_RowHoldsAPromoGameByItsPromoGameId()
    {
      System.Data.DataTable _table;
      System.Data.DataRow _row;

      _table = AccountPromotion.CreateAccountPromotionTable();
      _row = _table.NewRow();
      _row[AccountPromotion.SQL_COLUMN_ACP_PROMOGAME_ID] = 7L;
      Assert.True(AccountPromotion.ContainsPromoGamePromotion(_row));

      _row[AccountPromotion.SQL_COLUMN_ACP_PROMOGAME_ID] = 1L;
      Assert.False(AccountPromotion.ContainsPromoGamePromotion(_row));
    }
}

  // Promotions (issue 5), the rules that run without SQL Server: the flags a promotion requires (all of them or any
  // one, PM_FLAG_REQUIRE), the window its play and recharges are read over, and the tiers, levels and gifts by level
  // read from the general params.
  [Collection("Core")]
  public class PromotionsRulesTests
  {
    private static System.Data.DataTable Flags(String IdColumn, String CountColumn, params Int64[] IdAndCount)
    {
      System.Data.DataTable _table;

      _table = new System.Data.DataTable();
      _table.Columns.Add(IdColumn, typeof(Int64));
      _table.Columns.Add(CountColumn, typeof(Int32));
      for (Int32 _idx = 0; _idx + 1 < IdAndCount.Length; _idx += 2)
      {
        _table.Rows.Add(IdAndCount[_idx], (Int32)IdAndCount[_idx + 1]);
      }

      return _table;
    }

    // Three named tiers (level 4 unnamed), the second one red and worth 500 points to enter.
    private static void SetThreeTiers()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "PlayerTracking.Level01.Name", "Silver" },
        { "PlayerTracking.Level02.Name", "Gold" },
        { "PlayerTracking.Level03.Name", "Platinum" },
        { "PlayerTracking.Level04.Name", "" },
        { "PlayerTracking.Level02.TierColor", "#FF0000" },
        { "PlayerTracking.Level02.PointsToEnter", "500" },
      });
    }

    // Promotions: with "all" (PM_FLAG_REQUIRE off) every required flag must be held its count of times and all of
    // them are spent; with "any" the first one held is enough and only that one is spent.
    [Fact]
    public void RequiredFlags_AllNeedsEveryFlag_AnyTakesTheFirstOneHeld()
    {
      System.Data.DataTable _required;
      System.Data.DataTable _held;
      System.Data.DataTable _met;

      _required = Flags("PF_FLAG_ID", "PF_FLAG_COUNT", 10, 2, 20, 1);
      _held = Flags("AF_FLAG_ID", "AF_COUNT", 10, 1, 20, 3);

      Assert.False(Promotion.CheckRequiredPromotionFlags(_required, _held, false, out _met));
      Assert.Equal(0, _met.Rows.Count);
      Assert.False(Promotion.CheckAccountFlagsPromoFilter(1, _required, _held, false, null));

      Assert.True(Promotion.CheckRequiredPromotionFlags(_required, _held, true, out _met));
      Assert.Equal(1, _met.Rows.Count);
      Assert.Equal(20L, _met.Rows[0]["PF_FLAG_ID"]);
      Assert.True(Promotion.CheckAccountFlagsPromoFilter(1, _required, _held, true, null));

      _held = Flags("AF_FLAG_ID", "AF_COUNT", 10, 2, 20, 1);
      Assert.True(Promotion.CheckRequiredPromotionFlags(_required, _held, false, out _met));
      Assert.Equal(2, _met.Rows.Count);

      // No required flag always passes; flags required but none held never does.
      Assert.True(Promotion.CheckRequiredPromotionFlags(Flags("PF_FLAG_ID", "PF_FLAG_COUNT"), null, true, out _met));
      Assert.False(Promotion.CheckAccountFlagsPromoFilter(1, _required, null, true, null));
    }

    // Promotions: play and recharges count from the lower limit; with a period of study, inside the study period
    // (and the second one when enabled), from the lower limit unless accumulated, and in the day schedules when set.
    [Fact]
    public void RemainingDataWindow_FollowsThePeriodOfStudy()
    {
      PeriodOfStudyDateFilter _dates;
      String _where;

      Assert.Equal("(PS_FINISHED >= @pLowerLimit)", Promotion.WindowWhere("PS_FINISHED", new PeriodOfStudyDateFilter()));

      _dates = new PeriodOfStudyDateFilter { PeriodOfStudyEnabled = true, StudyPeriodAccumulated = true };
      _where = Promotion.WindowWhere("AO_DATETIME", _dates);
      Assert.Contains("AO_DATETIME >= @pStudyFrom1 AND AO_DATETIME < @pStudyTo1", _where);
      Assert.DoesNotContain("@pStudyFrom2", _where);
      Assert.DoesNotContain("@pLowerLimit", _where);
      Assert.DoesNotContain("@pScheduleFrom1", _where);

      _dates.StudyPeriod2Enabled = true;
      _dates.StudyPeriodAccumulated = false;
      _dates.ScheduleFrom1 = new DateTime(2020, 1, 1, 10, 0, 0);
      _dates.ScheduleTo1 = new DateTime(2020, 1, 1, 14, 0, 0);
      _where = Promotion.WindowWhere("AO_DATETIME", _dates);
      Assert.Contains("OR (AO_DATETIME >= @pStudyFrom2 AND AO_DATETIME < @pStudyTo2)", _where);
      Assert.Contains("AO_DATETIME >= @pLowerLimit", _where);
      Assert.Contains("CAST(AO_DATETIME AS TIME) >= @pScheduleFrom1", _where);
      Assert.DoesNotContain("@pScheduleFrom2", _where);
    }

    // Tiers and levels: a level reads its name, colour and points from the general params (an unnamed level is named
    // by its number); the defined levels are the named ones, listed without or with the anonymous level 0.
    [Fact]
    public void TierLevels_ReadFromTheGeneralParams()
    {
      Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.LoyaltyProgramLevelsBusinessLogic _logic;
      IList<Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto> _all;
      IList<Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto> _levels;
      TierLevel _gold;

      SetThreeTiers();

      _gold = new TierLevel(2);
      Assert.Equal("Gold", _gold.Name);
      Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), _gold.Color.ToArgb());
      Assert.Equal(500, _gold.PointsToEnter);
      Assert.Equal("04", new TierLevel(4).Name);

      _logic = new Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.LoyaltyProgramLevelsBusinessLogic(Bralavia.Logger.Log.GetLogger());
      Assert.Equal(3, _logic.GetBralaviaGeneralParams().DefinedLevels);

      _all = _logic.GetInitialTierLevelList();
      _levels = _logic.GetLevels(_all);
      Assert.Equal(new[] { 1, 2, 3 }, _levels.Select(_l => _l.Id).ToArray());
      Assert.Equal(new[] { "Silver", "Gold", "Platinum" }, _levels.Select(_l => _l.Name).ToArray());
      Assert.Equal(new[] { 3, 2, 1, 0 }, _logic.GetDefinedLevelList(true, 1, _all).Select(_l => _l.Id).ToArray());
    }

    // Gifts by level: one gift per defined tier; the audit names the mode, then each tier's gift and its cost in
    // points; in global mode only the first gift, for all levels.
    [Fact]
    public void GiftsByLevel_OneGiftPerTierAndItsAudit()
    {
      List<GiftByLevel> _tiers;
      GiftsByLevel _by_level;
      GiftsByLevel _global;
      String[] _audits;

      SetThreeTiers();

      _tiers = GiftsByLevel.GetTiers();
      Assert.Equal(new[] { 1, 2, 3 }, _tiers.Select(_g => _g.Tier.LevelId).ToArray());
      Assert.Equal("Gold", _tiers[1].LevelName);

      _tiers[1].GiftName = "Dinner";
      _tiers[1].CostInPoints = 300;
      _by_level = GiftsByLevelFactory.Create(GiftsByLevel.EnumGiftBy.Level, _tiers, new List<TierStatu>());
      _audits = _by_level.Audits();
      Assert.Equal(4, _audits.Length);
      Assert.Equal(String.Format("Gold = Dinner, {0} = 300", Resource.String("STR_COST_IN_POINTS")), _audits[2]);
      Assert.Equal(Resource.String("STR_GROUPS_ALL"), _by_level.LevelDescription(-1));
      Assert.Equal("---", _by_level.LevelDescription(99));

      _global = GiftsByLevelFactory.Create(GiftsByLevel.EnumGiftBy.Global, new List<GiftByLevel> { _tiers[1], _tiers[0] }, new List<TierStatu>());
      _audits = _global.Audits();
      Assert.Equal(2, _audits.Length);
      Assert.Equal(String.Format("{0} = Dinner, {1} = 300", Resource.String("STR_GROUPS_ALL"), Resource.String("STR_COST_IN_POINTS")), _audits[1]);
    }

    // Tiers and levels: a levels list holds one value per defined level (level 0 first when the anonymous holder is
    // added), goes to XML and back, reads a level's value by its number and audits each level by its tier name.
    [Fact]
    public void LevelsList_OneValuePerDefinedLevelThroughXmlAndAudit()
    {
      LevelsList _list;
      LevelsList _copy;
      String[] _audits;

      SetThreeTiers();

      Assert.Equal(new[] { 0, 1, 2, 3 }, new LevelsList(true).Values.Rows.Cast<System.Data.DataRow>().Select(_r => (Int32)_r["LevelId"]).ToArray());

      _list = new LevelsList();
      _list.Enabled = true;
      _list.Values.Rows[1]["Value"] = 250;
      _copy = new LevelsList(_list.ToXml());
      Assert.True(_copy.Enabled);
      Assert.Equal(3, _copy.Values.Rows.Count);
      Assert.Equal(250m, _copy.Value(2));
      Assert.Equal(0m, _copy.Value(3));

      _audits = _copy.Audits();
      Assert.Equal(4, _audits.Length);
      Assert.Equal(Resource.String("STR_OPTIONS_BTN_OSK_ENABLE") + " = " + Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES"), _audits[0]);
      Assert.Equal("Gold = 250", _audits[2]);
      Assert.Equal(Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS"), _copy.Description(0));
    }
  }
}
