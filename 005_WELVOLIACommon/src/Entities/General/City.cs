using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// City row
  /// </summary>
  public class City : ISelectableOption
  {
    /// <summary>
    /// City id
    /// </summary>
    public Int32 Id { get; set; }
    /// <summary>
    /// City name
    /// </summary>
    public String Name { get; set; }
  }
}
