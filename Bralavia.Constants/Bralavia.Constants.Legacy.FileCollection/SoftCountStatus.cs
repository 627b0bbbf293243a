// Status of a soft count (SOFT_COUNTS.SC_STATUS): imported, then pending collection, collected or
// deleted (numbers of CollectionImport.SoftCountStatus: Incomplete 0, PendingCollection 1, ...).
namespace Bralavia.Constants.Legacy.FileCollection
{
  public enum SoftCountStatus
  {
    IMPORTED = 0,
    PENDING = 1,
    COLLECTED = 2,
    DELETED = 3
  } // SoftCountStatus
}
