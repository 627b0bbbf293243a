/*
 * Whether the stacker is empty or still holds notes.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
{
    public enum ENUM_STACKER_STATUS
    {
        STATUS_EMPTY = 0,
        STATUS_REMAIN = 1
    }
}
