namespace WELVOLIA.Common
{
    /// <summary>
    /// Values are fixed numbers and may be stored or compared as integers, so existing ones must
    /// keep their numbers and new states go at the end.
    /// </summary>
    public enum ACCOUNT_PROMO_STATUS
    {
        UNKNOWN = 0,
        AWARDED = 1,
        ACTIVE = 2,
        EXHAUSTED = 3,
        EXPIRED = 4,
        REDEEMED = 5,
        NOT_AWARDED = 6,
        ERROR = 7,
        CANCELLED_NOT_ADDED = 8,
        CANCELLED = 9,
        CANCELLED_BY_PLAYER = 10,
        PREASSIGNED = 11,
        PENDING_PLAYER = 12,
        PENDING_DRAW = 13,
        BOUGHT = 14,
        NOT_GRANTED = 15,
        NOT_GRANTED_EXPIRED = 16,
        GRANTED_EXPIRED = 17,
        NOT_GRANTED_EXPIRED_RECALCULATE = 18,
        GRANTED_EXPIRED_RECALCULATE = 19,
        ACTIVE_ON_OTHERSITE = 20,
        // Other names callers use for the same states (CANCELED for CANCELLED, ACP_ prefixed);
        // an awarded promotion cancelled is one never added to the balance.
        CANCELED_NOT_ADDED = CANCELLED_NOT_ADDED,
        CANCELED = CANCELLED,
        CANCELED_BY_PLAYER = CANCELLED_BY_PLAYER,
        PRE_ASSIGNED = PREASSIGNED,
        ACP_ACTIVE = ACTIVE,
        ACP_AWARDED = AWARDED,
        ACP_EXPIRED = EXPIRED,
        ACP_REDEEMED = REDEEMED,
        ACP_CANCELED = CANCELLED,
        ACP_AWARDED_CANCELED = CANCELLED_NOT_ADDED,
        ACP_CANCELED_BY_PLAYER = CANCELLED_BY_PLAYER,
        ACP_PREASSIGNED = PREASSIGNED,
        ACP_PENDING_PLAYER = PENDING_PLAYER,
        ACP_PENDING_DRAW = PENDING_DRAW,
        ACP_BOUGHT = BOUGHT,
        PENDING = 21,
        // The states MultiPromos.Trx_AccountPromotionsAction sets (activation request, account redeem).
        PENDING_ACTIVATION = 22,
        USED = 23,
        // The numbers the terminal draw compares with ACP_PROMO_TYPE to find its cover coupon (2) and leave out
        // the covered promotion (11), the same filters Accounts.DB_Recharge writes ("ACP_PROMO_TYPE = 2", "<> 11").
        CALCULATED = 2,
        COVERED = 11,

    } // ACCOUNT_PROMO_STATUS

    /// <summary>
    /// Both = 3 equals Earning | Activation in value, though the type is not marked as flags.
    /// </summary>
    public enum ENUM_PERIOD_OF_STUDY
    {
        None = 0,
        Earning = 1,
        Activation = 2,
        Both = 3
    }

}
