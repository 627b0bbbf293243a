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
    // Names ImportedSoftCounts.cs and Cummins.cs use: a new import (0, as Incomplete) and an import
    // whose machines are still to be matched.
    Imported = Incomplete,
    WaitingMatches = 4,
  }
}
