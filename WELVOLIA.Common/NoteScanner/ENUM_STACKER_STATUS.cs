/*
 * Stacker states; ContextManager's public Reset resets the device only at STATUS_EMPTY.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ENUM_STACKER_STATUS
    {
        STATUS_EMPTY = 0,
        STATUS_REMAIN = 1
    }
}
