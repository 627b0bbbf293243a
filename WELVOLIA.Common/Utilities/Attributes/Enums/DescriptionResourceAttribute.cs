/*
 * Attribute that carries a resource key and an optional column name, which stays null with the
 * one-argument constructor. Its Description is looked up through Resource.String each time it is
 * read, not when the attribute is built.
 */
using System;

namespace WELVOLIA.Common.Utilities.Attributes.Enums
{
  public class DescriptionResourceAttribute : Attribute
  {
    private string m_key;

    public DescriptionResourceAttribute(String key)
    {
      m_key = key;
      ColumnName = null;
    }

    public DescriptionResourceAttribute(String key, string columnName)
    {
      m_key = key;
      ColumnName = columnName;
    }

    public string Description
    {
      get { return Resource.String(m_key); }
    }

    public string ColumnName { get; }
  }
}
