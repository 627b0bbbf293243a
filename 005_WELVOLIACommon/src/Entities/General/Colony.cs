using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Colony row
  /// </summary>
  public class Colony : ISelectableOption
  {
    /// <summary>
    /// Colony's Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Colony's name
    /// </summary>
    public String Name { get; set; }
  }
}
