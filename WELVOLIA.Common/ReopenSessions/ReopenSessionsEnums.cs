namespace WELVOLIA.Common.ReopenSessions
{
  /// <summary>
  /// Enumerate session reopen types
  /// </summary>
  public enum EnumSessionReopenType
  {
    /// <summary>
    /// Selects whether a cashier session or a gambling table session is being reopened.
    /// </summary>
    REOPEN_CASHIER_STATUS = 0,
    REOPEN_GAMBLING_TABLE = 1,
  }

  /// <summary>
  /// Enumerate reasons for which a session cannot be reopened
  /// </summary>
  public enum EnumSessionCanReopenCheckStatus
  {
    /// <summary>
    /// Only zero allows the reopen; every other value names the single reason it was refused.
    /// </summary>
    SESSION_CAN_BE_REOPENED = 0,
    INVALID_SESSION = 1,
    CAGE_SESSION_IS_CLOSED = 2,
    CASHIER_SESSION_IS_OPEN = 3,
    ALREADY_EXISTS_CLOSED_COLLECTION_MOVEMENTS = 4,
    CURRENT_USER_DID_NOT_CLOSE_THE_SESSION = 5,
    TIME_TO_REOPEN_SESSION_HAS_EXPIRED = 6,
    GAMING_DAY_HAS_CHANGED = 7,
    DROPBOX_MOVEMENT_IS_NOT_PENDING = 8,
    DROPBOX_MOVEMENT_IS_NOT_COLLECTED = 9,
    CAGE_MOVEMENT_IS_NOT_COLLECTED = 10,
    CAGE_MOVEMENT_IS_NOT_PENDING = 11,
    INTEGRATED_CASHIER_IS_CHANGE = 12
  }
}
