// Menu of the single-site GUI that shows a report tool report (REPORT_TOOL_CONFIG.RTC_LOCATION_MENU,
// an int; LocationMenuMultiSite is its multisite twin). The code casts and compares it by number
// and names no member.
namespace WELVOLIA.Common.GenericReport
{
  public enum LocationMenu
  {
  } // LocationMenu
}
