/*
 * Point award states; Default is zero and the values 3 to 5 are unassigned.
 */
namespace WELVOLIA.Common
{
  public enum AwardPointsStatus
  {
    Default = 0,
    CalculatedAndReward = 1,
    Pending = 2,
    Manual = 6,
    ManualCalculated = 7
  }
}
