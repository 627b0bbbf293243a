using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Country row
  /// </summary>
  public class Country : ISelectableOption
  {
    /// <summary>
    /// Country Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Country name
    /// </summary>
    public String Name { get; set; }
  }
}
