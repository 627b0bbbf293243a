/*
 * Blacklist states with implicit values; NONE is zero, so it is the default value.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
    public enum ENUM_BLACKLIST_TYPE
    {
        NONE,
        BARRED,
        BANNED
    }
}
