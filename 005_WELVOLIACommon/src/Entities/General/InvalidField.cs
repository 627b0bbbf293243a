using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Representation of a invalid field
  /// </summary>
  public class InvalidField
  {
    /// <summary>
    /// Identificator of Field
    /// </summary>
    public String Id { get; set; }

    /// <summary>
    /// Reason of error
    /// </summary>
    public String Reason { get; set; }
  }
}
