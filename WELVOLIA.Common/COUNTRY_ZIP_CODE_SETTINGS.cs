/*
 * One member, COUNTRY_LIST, explicitly numbered 1, so 0 matches no member.
 */
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common
{
  public enum COUNTRY_ZIP_CODE_SETTINGS
  {
    COUNTRY_LIST = 1

  } // COUNTRY_ZIP_CODE_SETTINGS
}
