namespace WELVOLIA.Common
{
  /// <summary>
  /// PENDING and UPDATED are in-progress states; FINISHED and CANCELLED end the operation.
  /// </summary>
  public enum GetCreditStatus
  {
    PENDING = 0,
    UPDATED = 1,
    FINISHED = 2,
    CANCELLED = 3,

    // The states WcpCommands writes to and compares by name with GCM_RESPONSE (each its own number, so
    // ToString gives its name).
    Pending = 4,
    Requested = 5,
    Done = 6,
    Timeout = 7,
  }
}
