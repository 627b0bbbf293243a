/*
 * Transaction progress: none, started, then ended or cancelled.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
{
    public enum STATUS_TRANSACTION
    {
        NONE = 0,
        STARTED = 1,
        ENDED = 2,
        CANCELLED = 3
    }
}
