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
    CANCELLED = 3
  }
}
