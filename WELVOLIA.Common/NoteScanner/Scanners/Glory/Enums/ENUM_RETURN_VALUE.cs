/*
 * Device call results where zero is OK; the failures are negative and share their values with
 * ENUM_RETURN_ERROR.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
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
