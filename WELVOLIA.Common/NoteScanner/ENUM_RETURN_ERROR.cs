/*
 * Codes compared with CommPointContext.ErrorCode. Most members reuse ENUM_RETURN_VALUE numbers,
 * and NO_ERROR is 999 so it cannot equal any of them.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ENUM_RETURN_ERROR
    {
        NO_ERROR = 999,
        FAIL_OPEN_DEVICE = (int)ENUM_RETURN_VALUE.OK,
        INVALID_HANDLE = (int)ENUM_RETURN_VALUE.INVALID_HANDLE,
        FAILED_IMPROPER_MACHINE_STATE = (int)ENUM_RETURN_VALUE.FAILED_IMPROPER_MACHINE_STATE,
        COMMUNICATION_ERROR = (int)ENUM_RETURN_VALUE.COMMUNICATION_ERROR,
        /// <summary>
        /// Derived from the return values: -3 - 1 gives -4 here, and -2 - 3 gives -5 on the next
        /// line.
        /// </summary>
        COMMUNICATION_DEVICE_PARAMETER_SET_ERROR = (int)ENUM_RETURN_VALUE.COMMUNICATION_ERROR - 1,
        FAILED_IMPROPER_MACHINE_STATE_2 = (int)ENUM_RETURN_VALUE.FAILED_IMPROPER_MACHINE_STATE - 3,
        DATA_OUT_OF_RANGE = (int)ENUM_RETURN_VALUE.DATA_OUT_OF_RANGE
    }
}
