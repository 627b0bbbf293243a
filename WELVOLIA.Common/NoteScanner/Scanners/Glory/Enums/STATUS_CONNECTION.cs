/*
 * Main connection state; it has RESETED beyond the open and closed states of the sub connection.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
{
    public enum STATUS_CONNECTION
    {
        NONE = 0,
        OPENED = 1,
        CLOSED = 2,
        RESETED = 3
    }
}
