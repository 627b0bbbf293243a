using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Report Tool Container Item
  /// </summary>
  public class Item
  {
    /// <summary>
    /// Identifier
    /// </summary>
    public Int32 Id { get; set; }
    /// <summary>
    /// Text Control
    /// </summary>
    public ReporToolItemText Text { get; set; }
  }
}
