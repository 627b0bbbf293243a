// PartialCollection: the rules of a soft count collected in parts (MC_PARTIAL_TYPE): the collection
// is complete once both parts, the bills' file and the tickets' file, were imported.
using Bralavia.Constants.Legacy.FileCollection;

namespace WELVOLIA.Common.CollectionImport
{
  public static class PartialCollection
  {
    /// <summary>
    /// True when both parts of a partial collection were imported (Both); a full collection, or a
    /// collection that keeps one side of its import, is not a completed partial collection.
    /// </summary>
    public static bool IsPartialCollectionComplete(PartialCollectionType PartialType)
    {
      return PartialType == PartialCollectionType.Both;
    } // IsPartialCollectionComplete
  } // PartialCollection
}
