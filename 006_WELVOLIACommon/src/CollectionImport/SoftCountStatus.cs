namespace WELVOLIA.Common.CollectionImport
{
  public enum SoftCountStatus
  {
    /// <summary>
    /// Zero is the default, so new soft counts start as incomplete.
    /// </summary>
    Incomplete = 0,
    PendingCollection = 1,
    Collected = 2,
    Deleted = 3,
  }
}
