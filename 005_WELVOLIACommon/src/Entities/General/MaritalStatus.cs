using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// MaritalStatus row
  /// </summary>
  public class MaritalStatus : ISelectableOption
  {
    /// <summary>
    /// MaritalStatus's Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// MaritalStatus's name
    /// </summary>
    public String Name { get; set; }
  }
}
