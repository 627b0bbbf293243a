/*
 * Same codes as the other scanner's list: 999 is success and zero is FAIL_OPEN_DEVICE, so a zero
 * result here means failure.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums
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
        DATA_OUT_OF_RANGE = -100,
    }
}
