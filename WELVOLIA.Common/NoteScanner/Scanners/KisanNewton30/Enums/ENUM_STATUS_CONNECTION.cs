/*
 * Connection state whose values match STATUS_CONNECTION, including the reset state.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums
{
    public enum ENUM_STATUS_CONNECTION
    {
        NONE = 0,
        OPENED = 1,
        CLOSED = 2,
        RESETED = 3,
    }
}
