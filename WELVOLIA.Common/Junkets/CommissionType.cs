/*
 * Seven bases a junket commission can be computed on, numbered zero to six.
 */
namespace WELVOLIA.Common.Junkets
{
  public enum CommissionType
  {
    ByCostumer = 0,
    ByVisit = 1,
    ByEnrolled = 2,
    ByCoinIn = 3,
    ByTheoricalNetwin = 4,
    ByBuyIn = 5,
    ByPoints = 6,
  };
}
