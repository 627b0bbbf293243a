/*
 * Marks a member with a resource key, whose text is fetched from Resource.String on each read of
 * Description, and an optional column name.
 */
using System;

namespace WELVOLIA.Common.Utilities.Attributes.Enums
{
  public class DescriptionResourceAttribute : Attribute
  {
    String m_key;

    public DescriptionResourceAttribute(String key)
    {
      m_key = key;
      ColumnName = null;
    }

    public DescriptionResourceAttribute(String key, String columnName)
    {
      m_key = key;
      ColumnName = columnName;
    }
    public String Description
    {
      get
      {
        return Resource.String(m_key);
      }
    }
    public String ColumnName { get; }
  }
}
