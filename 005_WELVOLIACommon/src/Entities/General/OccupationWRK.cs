using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// OccupationWRK row
  /// </summary>
  public class OccupationWRK : ISelectableOption
  {
    /// <summary>
    /// Occupation Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Occupation name
    /// </summary>
    public String Name { get; set; }
  }
}
