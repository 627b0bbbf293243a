// Mode type of a report tool report (REPORT_TOOL_CONFIG.RTC_MODE_TYPE, an int): the report tool
// filters and casts it by number; the code names no member.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_FEATURES
  {
  } // ENUM_FEATURES
}
