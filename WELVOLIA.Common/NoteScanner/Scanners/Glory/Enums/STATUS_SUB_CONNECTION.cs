/*
 * Sub-device connection state; unlike STATUS_CONNECTION it has no reset state.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
{
    public enum STATUS_SUB_CONNECTION
    {
        NONE = 0,
        OPENED = 1,
        CLOSED = 2
    }
}
