/*
 * Commission bases with implicit values 0 to 6; reordering members changes the stored numbers.
 */
namespace WELVOLIA.Common.Junkets
{
  public enum CommissionType
  {
    ByCostumer,
    ByVisit,
    ByEnrolled,
    ByCoinIn,
    ByTheoricalNetwin,
    ByBuyIn,
    ByPoints
  }
}
