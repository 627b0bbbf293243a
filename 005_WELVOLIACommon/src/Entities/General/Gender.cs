using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Gender row
  /// </summary>
  public class Gender : ISelectableOption
  {
    /// <summary>
    /// Gender Id
    /// </summary>
    public Int32 Id { get; set; }
    
    /// <summary>
    /// Gender name
    /// </summary>
    public String Name { get; set; }
  }
}
