namespace WELVOLIA.Common.CollectionImport
{
  public enum TypeImportedFiles
  {
    /// <summary>
    /// Numbering starts at 1, so a default zero matches no member.
    /// </summary>
    SoftCount = 1
  }
}
