/*
 * Works with public properties through reflection and DescriptionResourceAttribute. GetFields
 * turns every tagged property into a DataBaseFieldResource holding its column name, resource
 * description, name, type and current value. GetField and GetPropertyName find a property by
 * comparing its resource description, without regard to case or surrounding spaces. SetProperty
 * writes a value into a property by name; it turns enum descriptions back into enum values through
 * GetEnumValue and EnumHelper.ToDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WELVOLIA.Common.Utilities.Attributes.Enums;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Utilities
{
  public class DataBaseFieldResource
  {
    #region Properties
    public string ColumnName { get; set; }
    public string Description { get; set; }
    public string PropertyName { get; set; }
    public Type DataType { get; set; }
    public Object ObjectValue { get; set; }
    #endregion Properties

  }

  public class DataBaseFieldResourceFactory
  {
    #region Methods
    public static DataBaseFieldResource Create(String columnName, String description, String propertyName, Type dataType, Object objectValue)
    {
      return new DataBaseFieldResource
      {
        ColumnName = columnName,
        Description = description,
        PropertyName = propertyName,
        DataType = dataType,
        ObjectValue = objectValue
      };
    }

    #endregion  Methods
  }

  public static class ObjectHelper
  {
    #region Methods

    #region ObjectSetProperty
    /// <summary>
    /// The property is looked up by its exact name on the runtime type; an unknown name leaves
    /// propertyInfo null, and the next line then throws.
    /// </summary>
    public static void SetProperty<T>(T instance, String propertyName, Object propertyValue)
    {
      PropertyInfo propertyInfo = instance.GetType().GetProperty(propertyName);
      Type propertyType = propertyInfo.PropertyType;

      // Nullable<T> properties are converted to their underlying T, so "5" is written to an int?
      // property as 5.
      Type targetType = IsNullableType(propertyInfo.PropertyType) ? Nullable.GetUnderlyingType(propertyInfo.PropertyType) : propertyInfo.PropertyType;
      if (targetType.IsEnum)
      {
        // Enum values arrive as descriptions; when no description matches, GetEnumValue returns
        // null and the property is left unchanged.
        propertyValue = GetEnumValue(targetType, propertyValue.ToString());
        if (propertyValue != null)
        {
          propertyInfo.SetValue(instance, Enum.Parse(targetType, propertyValue.ToString()), null);
        }
      }
      else
      {
        // Null is written straight into a Nullable property; otherwise Convert.ChangeType converts
        // with the invariant culture, so "3.5" becomes 3.5 whatever the machine's culture is, and
        // null for a non-nullable value type throws.
        propertyValue = propertyValue == null && IsNullableType(propertyType) ? null : Convert.ChangeType(propertyValue, targetType, System.Globalization.CultureInfo.InvariantCulture);
        propertyInfo.SetValue(instance, propertyValue, null);
      }
    }
    #endregion

    #region ObjectGetPropertyName
    /// <summary>
    /// Only the first DescriptionResourceAttribute on each property is compared; the first property
    /// that matches wins, and an empty or null description, or no match, gives null.
    /// </summary>
    public static String GetPropertyName<T>(T instance, String propertyDescription)
    {
      String result = null;
      if (!String.IsNullOrEmpty(propertyDescription))
      {
        foreach (PropertyInfo Property in instance.GetType().GetProperties())
        {
          Object[] Attributes = Property.GetCustomAttributes(typeof(DescriptionResourceAttribute), false);
          if (Attributes.Length != 0)
            if (((DescriptionResourceAttribute)Attributes[0]).Description.Trim().ToLowerInvariant() == propertyDescription.Trim().ToLowerInvariant())
            {
              result = Property.Name;
              break;
            }
        }
      }
      return result;
    }
    #endregion

    #region ObjectGetFields

    /// <summary>
    /// Values are read when this runs, so the list is a snapshot of the instance; properties
    /// without the attribute are left out.
    /// </summary>
    public static IList<DataBaseFieldResource> GetFields<T>(T instance)
    {
      IList<DataBaseFieldResource> result = new List<DataBaseFieldResource>();

      foreach (PropertyInfo Property in instance.GetType().GetProperties())
      {
        Object[] Attributes = Property.GetCustomAttributes(typeof(DescriptionResourceAttribute), false);
        if (Attributes.Length != 0)
        {
          DescriptionResourceAttribute Attribute = ((DescriptionResourceAttribute)Attributes[0]);
          if (Attribute != null)
            result.Add(DataBaseFieldResourceFactory.Create(Attribute.ColumnName, Attribute.Description, Property.Name, Property.PropertyType, Property.GetValue(instance, null)));
        }
      }
      return result;
    }


    #endregion

    #region ObjectSetColumnName

    /// <summary>
    /// Matches the same way as GetPropertyName but returns the whole field; a null
    /// propertyDescription throws, and ToLower here follows the current culture.
    /// </summary>
    public static DataBaseFieldResource GetField<T>(T instance, String propertyDescription)
    {
      instance.GetType();
      DataBaseFieldResource field = null;
      foreach (DataBaseFieldResource dataBaseFieldResource in GetFields(instance))
      {
        if (dataBaseFieldResource.Description.Trim().ToLower() == propertyDescription.Trim().ToLower())
        {
          field = dataBaseFieldResource;
          break;
        }
      }
      return field;
    }
    #endregion


    #region GetEnumValue
    /// <summary>
    /// Dictionary keys are upper-cased descriptions and both sides are lowered before comparing, so
    /// "Active" matches the key "ACTIVE"; null means no match.
    /// </summary>
    public static Enum GetEnumValue(Type targetType, String description)
    {
      Enum item = null;
      Dictionary<String, Enum> dictionary = EnumHelper.ToDictionary(targetType);
      foreach (KeyValuePair<String, Enum> keyValuePair in dictionary)
      {
        if (keyValuePair.Key.ToLowerInvariant().Trim() == description.ToLowerInvariant().Trim())
        {
          item = keyValuePair.Value;
        }
      }

      return item;
    }
    #endregion

    #region IsNullableType
    private static Boolean IsNullableType(Type type)
    {
      return (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)));
    }
    #endregion

    #endregion

  }
}
