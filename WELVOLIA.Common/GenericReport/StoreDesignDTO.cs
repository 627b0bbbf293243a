using System;
using System.Data;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Report Tool Store Procedure Parameters
  /// </summary>
  public class ReportToolParameterStoredProcedure
  {
    /// <summary>
    /// ParameterName
    /// </summary>
    public String Name { get; set; }
    /// <summary>
    /// ParameterValue Type
    /// </summary>
    public SqlDbType Type { get; set; }
  }
  /// <summary>
  /// C# Representation of a Store procedure Property.
  /// </summary>
  public class Property
  {
    /// <summary>
    /// Property Name
    /// </summary>
    public String Name { get; set; }
    /// <summary>
    /// Property Value
    /// </summary>
    public String Value { get; set; }
  }

  /// <summary>
  /// C# Representation of a SQl Server Store procedure Method.
  /// </summary>
  public class Method
  {
    /// <summary>
    /// Method Name
    /// </summary>
    public String Name { get; set; }
    /// <summary>
    /// Method Parameters
    /// </summary>
    public String Parameters { get; set; }
  }

}
