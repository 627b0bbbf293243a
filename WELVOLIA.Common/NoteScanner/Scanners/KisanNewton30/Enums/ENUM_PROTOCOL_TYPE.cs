/*
 * Protocol variants for this counter; COMMON is zero, so it is the default.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums
{
    public enum ENUM_PROTOCOL_TYPE
    {
        COMMON = 0,
        COMPASS = 1,
        MXN = 2
    }
}
