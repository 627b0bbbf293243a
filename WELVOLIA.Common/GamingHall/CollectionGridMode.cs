namespace WELVOLIA.Common.GamingHall
{
  /// <summary>
  /// No explicit values, so members are numbered 0 to 3 in the order written; reordering changes
  /// them.
  /// </summary>
  public enum CollectionGridMode
  {
    OPEN,
    PENDING,
    COLLECTED,
    // Visualized as the "open" state with "collection in progress" icon
    COLLECTION_IN_PROGRESS
  }
}
