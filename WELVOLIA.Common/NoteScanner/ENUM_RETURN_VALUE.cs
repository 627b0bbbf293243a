/*
 * Zero means OK and negative numbers mean failures; ENUM_RETURN_ERROR reuses these numbers.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ENUM_RETURN_VALUE
    {
        OK = 0,
        INVALID_HANDLE = -1,
        FAILED_IMPROPER_MACHINE_STATE = -2,
        COMMUNICATION_ERROR = -3,
        DATA_OUT_OF_RANGE = -100
    }
}
