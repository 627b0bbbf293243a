using System;
using System.Collections.Generic;
using System.Linq;
using Bralavia.Constants.Legacy.Buckets;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Promotions, points and buckets: the levels of a gaming day bucket.
  public class PromotionsTests
  {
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
  }

  // Promotions, the rules that run without SQL Server: the tiers, levels and gifts by level read from the
  // general params.
  [Collection("Core")]
  public class PromotionsRulesTests
  {
    // Three named tiers (level 4 unnamed).
    private static void SetThreeTiers()
    {
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "PlayerTracking.Level01.Name", "Silver" },
        { "PlayerTracking.Level02.Name", "Gold" },
        { "PlayerTracking.Level03.Name", "Platinum" },
        { "PlayerTracking.Level04.Name", "" },
      });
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

    // Tiers and levels: with the anonymous level first, a level's value is read from its own row, and the
    // audit keeps the enabled flag first, then one entry per row.
    [Fact]
    public void LevelsList_WithTheAnonymousLevelReadsEachLevelsOwnRow()
    {
      LevelsList _list;
      String[] _audits;

      SetThreeTiers();

      _list = new LevelsList(true);
      _list.Enabled = true;
      _list.Values.Rows[2]["Value"] = 250;
      Assert.Equal(0m, _list.Value(1));
      Assert.Equal(250m, _list.Value(2));

      _audits = _list.Audits();
      Assert.Equal(5, _audits.Length);
      Assert.Equal(Resource.String("STR_OPTIONS_BTN_OSK_ENABLE") + " = " + Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES"), _audits[0]);
      Assert.Equal(Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS") + " = 0", _audits[1]);
      Assert.Equal("Gold = 250", _audits[3]);
    }

    // The next tier's colour is given as "#RRGGBB", six digits, without the alpha byte.
    [Fact]
    public void AccountNextLevel_GivesTheNextTierColourInSixDigits()
    {
      SetThreeTiers();
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "PlayerTracking.Levels.DaysCountingPoints", "30" },
        { "PlayerTracking.Level02.TierColor", "#FF0000" },
      });

      WELVOLIA.CommonA.AccountNextLevel _next = new WELVOLIA.CommonA.AccountNextLevel();
      _next.SetLevel(100, 0, 1);

      Assert.Equal("Gold", _next.LevelName);
      Assert.Equal("#FF0000", _next.LevelTierColor);
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "PlayerTracking.Levels.DaysCountingPoints", null },
        { "PlayerTracking.Level02.TierColor", null },
      });
    }
  }
}
