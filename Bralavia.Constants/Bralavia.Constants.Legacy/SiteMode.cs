// SiteMode: how the site runs: alone, as a multisite center, or in venue (with mobile agencies); read from Site.Venue.Enabled and MultiSite.IsCenter.
namespace Bralavia.Constants.Legacy
{
  public enum SiteMode
  {
    Undefined = 0,
    Site = 1,
    SiteAndMobileAgency = 2,
    MultiSiteMultiSite = 3,
    NOT_SET = 4,
    IN_VENUE = 5,
    INTEGRATED = 6
  } // SiteMode
}
