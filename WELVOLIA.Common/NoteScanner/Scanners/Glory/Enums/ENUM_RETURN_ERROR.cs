/*
 * Device call outcomes where success is 999 and zero is FAIL_OPEN_DEVICE, so a zero result means
 * failure here, unlike in ENUM_RETURN_VALUE; other failures are negative.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums
{
    public enum ENUM_RETURN_ERROR
    {
        NO_ERROR = 999,
        FAIL_OPEN_DEVICE = 0,
        INVALID_HANDLE = -1,
        FAILED_IMPROPER_MACHINE_STATE = -2,
        COMMUNICATION_ERROR = -3,
        COMMUNICATION_DEVICE_PARAMETER_SET_ERROR = -4,
        FAILED_IMPROPER_MACHINE_STATE_2 = -5,
        DATA_OUT_OF_RANGE = -100
    }
}
