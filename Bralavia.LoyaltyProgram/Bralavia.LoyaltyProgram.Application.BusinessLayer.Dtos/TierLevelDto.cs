// TierLevelDto: a level (tier) of the loyalty program.
using System;
using System.Drawing;

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos
{
  public class TierLevelDto
  {
    public Color Color { get; set; }
    public Int32 Icon { get; set; }
    public Int32 Id { get; set; }
    public String Name { get; set; }
    public Decimal PointsToEnter { get; set; }
    public Int32 UpgradeDowngradeAction { get; set; }
  } // TierLevelDto
}
