using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Nationality row
  /// </summary>
  public class Nationality : ISelectableOption
  {
    /// <summary>
    /// Nationality Id
    /// </summary>
    public Int32 Id { get; set; }
    
    /// <summary>
    /// Nationality name
    /// </summary>
    public String Name { get; set; }
  }
}
