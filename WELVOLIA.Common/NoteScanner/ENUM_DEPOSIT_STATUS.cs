/*
 * States that ContextManager compares with DepositStatus; Open requires at least NO_STATUS.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum ENUM_DEPOSIT_STATUS
    {
        DEVICE_ONLINE_WAITING_TRANS = 104,
        DEVICE_ONLINE_TRANS_ONLINE = 101,
        DEVICE_TRANS_ENDED = 107,
        DEVICE_OFFLINE_TRANS_ENDED = 106,
        ERROR_STATUS = -2,
        NO_STATUS = 0
    }
}
