/*
 * Exit reasons with explicit values; NONE is zero and therefore the default.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
    public enum ENUM_EXIT_REASON
    {
        NONE = 0,
        RECEPTION = 1,
        DISABLED = 2,
    }
}
