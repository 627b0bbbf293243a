using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Delegation row
  /// </summary>
  public class Delegation : ISelectableOption
  {
    /// <summary>
    /// Delegation Id
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Delegation name
    /// </summary>
    public String Name { get; set; }
  }
}
