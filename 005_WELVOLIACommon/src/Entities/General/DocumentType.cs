using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Document type row
  /// </summary>
  public class DocumentType : ISelectableOption
  {
    /// <summary>
    /// DocumentType's Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// DocumentType's name
    /// </summary>
    public String Name { get; set; }
  }
}
