/*
 * Plain data holders for player club tiers: a level with a visibility flag, and a gift tied to a
 * tier with its point cost.
 */
using WELVOLIA.Common.Entrances.Entities;

namespace WELVOLIA.Common
{
  public class TierStatu
  {
    public int LevelId { get; set; }
    public bool Show { get; set; }
  }

  public class GiftByLevel
  {
    public TierStatu Tier { get; set; }
    public int LevelColor { get; set; }
    public string LevelName { get; set; }
    public long GiftId { get; set; }
    public string GiftName { get; set; }
    public int CostInPoints { get; set; }
  }
}
