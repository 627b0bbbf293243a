/*
 * Ad target categories numbered 0 to 5, with Other as 0.
 */
namespace WELVOLIA.Common
{

  public enum ADS_TARGET
  {
    Other = 0,
    Events = 1,
    Dining = 2,
    RecentWinners = 3,
    CasinoOffers = 4,
    Promotions = 5,
  };

}
