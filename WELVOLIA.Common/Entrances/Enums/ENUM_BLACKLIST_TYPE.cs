/*
 * Blacklist kinds; NONE at 0 is what an unset value holds.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
  public enum ENUM_BLACKLIST_TYPE
  {
    NONE = 0,
    BARRED = 1,
    BANNED = 2,
    SCJ = 3,
    CUSTOM = 4
  }
}
