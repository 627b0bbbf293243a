using System;

namespace WELVOLIA.Common.ReopenSessions
{
  /// <summary>
  ///  Session Reopen Type
  /// </summary>
  public enum EnumSessionReopenType
  {
    /// <summary>
    ///  Remove CASHIER_STATUS_CLOSED of cashier_session_id / CASHIER_STATUS_OPEN
    /// </summary>
    REOPEN_CASHIER_STATUS = 0,

    /// <summary>
    ///  Remove status CLOSED and update session_id of table money_operations
    /// </summary>
    REOPEN_GAMBLING_TABLE = 1
  }
}
