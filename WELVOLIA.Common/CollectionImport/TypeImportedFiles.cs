namespace WELVOLIA.Common.CollectionImport
{
  public enum TypeImportedFiles
  {
    /// <summary>
    /// Numbering starts at 1, so a default zero matches no member.
    /// </summary>
    SoftCount = 1,
    // Name ImportedSoftCounts.cs gives the file type it stores.
    MetersAndSoftCounts = 2
  }
}
