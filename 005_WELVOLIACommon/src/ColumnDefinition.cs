/*
 * Holds per-column settings (SQL type, optional converters, required flag, length limit, default)
 * and stores them in a dictionary keyed by trimmed, uppercased name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace WELVOLIA.Common
{
  public class ColumnDefinition
  {
    public String ColumnName { get; set; }
    public String Alias { get; set; }
    public SqlDbType ColumnType { get; set; }
    public Func<String, Int32> EnumTranslation { get; set; }
    public Func<Int32, Int32> EnumIntTranslation { get; set; }
    public Func<XmlNodeList, Int32> FindNodesInt { get; set; }
    public Func<XmlNodeList, DateTime> FindNodesDateTime { get; set; }
    public Func<String, String> FormatString { get; set; }
    public Boolean Required { get; set; }
    public int MaxLength { get; set; }
    public Object DefaultValue { get; set; }
  }

  public class ColumnDictionary : Dictionary<String, ColumnDefinition>
  {
    #region Public Methods
    public void Add(String Key, ColumnDefinition Value)
    {
      // " id " is stored as "ID", so names differing only in case or padding collide and the base
      // Add throws; lookups must use that uppercased form, and a null key fails at Trim.
      base.Add(Key.Trim().ToUpper(), Value);
    }
    #endregion
  }
}
