using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// State row
  /// </summary>
  public class State : ISelectableOption
  {
    /// <summary>
    /// State Id
    /// </summary>
    public Int32 Id { get; set; }
    /// <summary>
    /// State name
    /// </summary>
    public String Name { get; set; }
  }
}
