namespace WELVOLIA.Common.CollectionImport
{
  public enum TypeSoftCounts
  {
    /// <summary>
    /// Numbering starts at 1, so a default zero matches no member.
    /// </summary>
    ImportedFiles = 1,
    // Name ImportedSoftCounts.cs gives the soft count type it stores.
    Concepts = 2
  }
}
