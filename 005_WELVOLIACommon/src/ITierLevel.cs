/*
 * One loyalty tier level: its name, color, entry and keep points, day limits and icon, with Clone
 * and SaveLevel.
 */
using System.Drawing;

namespace WELVOLIA.Common
{
  public interface ITierLevel
  {
    int Id { get; set; }
    string Name { get; set; }
    Color Color { get; set; }
    int UpgradeDowngradeAction { get; set; }
    int DaysOnLevel { get; set; }
    int MaxDaysNoActivity { get; set; }
    int PointsToEnter { get; set; }
    int PointsToKeep { get; set; }
    int Icon { get; set; }
    decimal FunPlaysLimit { get; set; } // 006 TierLevel's fun plays limit, which SaveLevel writes

    ITierLevel Clone();

    /// <summary>
    /// Takes the level to store as an argument and returns a bool outcome.
    /// </summary>
    bool SaveLevel(ITierLevel TierLevel);
  }
}
