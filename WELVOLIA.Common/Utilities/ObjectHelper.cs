/*
 * Sets and reads object properties by reflection, matching properties and enum members through
 * their DescriptionResource attribute text rather than their code names. SetProperty converts an
 * incoming value to the property's type. For an enum property, it treats the value as a
 * description, which GetEnumValue resolves through EnumHelper.ToDictionary. GetFields collects
 * every public property that has the attribute, with its column name and current value. GetField
 * and GetPropertyName search properties by their description, comparing trimmed text without
 * regard to case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using WELVOLIA.Common.Utilities.Attributes.Enums;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Utilities
{
    public static class ObjectHelper
    {
        /// <summary>
        /// The property name must match exactly; an unknown name leaves _prop null, and the next
        /// line throws.
        /// </summary>
        public static void SetProperty<T>(T instance, String propertyName, Object propertyValue)
        {
            PropertyInfo _prop;
            Type _propType;
            Type _innerType;

            _prop = instance.GetType().GetProperty(propertyName);
            _propType = _prop.PropertyType;
            _innerType = IsNullableType(_prop.PropertyType) ? Nullable.GetUnderlyingType(_prop.PropertyType) : _prop.PropertyType;
            
            // The underlying type is tested, so a nullable enum also takes the enum branch.
            if (_innerType.IsEnum)
            {
                // PropertyValue from Description ( DB Resource )
                propertyValue = GetEnumValue(_innerType, propertyValue.ToString());
                
                // If no member description matches, the property keeps its old value; a null
                // propertyValue has already thrown at ToString.
                if (propertyValue != null)
                {
                    // The matched member's ToString gives its name, which Enum.Parse turns into a
                    // value of _innerType before it is assigned.
                    _prop.SetValue(instance, Enum.Parse(_innerType, propertyValue.ToString()), null);    
                }
            }
            else
            {
                // Convert.ChangeType targets the underlying type, so a nullable int property
                // receives a converted int; null clears a nullable property.
                propertyValue = propertyValue == null && IsNullableType(_propType) ? null : Convert.ChangeType(propertyValue, _innerType, CultureInfo.InvariantCulture);
                // The invariant culture makes "3.5" convert to 3.5 for a double property whatever
                // the thread culture. Passing null to a non-nullable value-type property makes
                // ChangeType throw InvalidCastException.
                _prop.SetValue(instance, propertyValue, null);
            }
        }

        /// <summary>
        /// Returns the code name of the first public property whose first DescriptionResource
        /// attribute has a matching description. A null or empty description, or no match, gives
        /// null.
        /// </summary>
        public static String GetPropertyName<T>(T instance, String propertyDescription)
        {
            object[] _property_attr;
            String _property_name;

            _property_name = null;

            if (!String.IsNullOrEmpty(propertyDescription))
            {
                foreach (PropertyInfo _prop in instance.GetType().GetProperties())
                {
                    _property_attr = _prop.GetCustomAttributes(typeof(DescriptionResourceAttribute), false);
                    if (_property_attr.Length > 0)
                    {
                        if (((DescriptionResourceAttribute)_property_attr[0]).Description.Trim().ToLowerInvariant() == propertyDescription.Trim().ToLowerInvariant())
                        {
                            _property_name = _prop.Name;
                            break;
                        }
                    }
                }
            }

            return _property_name;
        }

        /// <summary>
        /// Each value is read when this method runs, so a DataBaseFieldResource holds the value
        /// current at that moment. Properties without the attribute are left out.
        /// </summary>
        public static IList<DataBaseFieldResource> GetFields<T>(T instance)
        {
            IList<DataBaseFieldResource> _fields;
            object[] _property_attr;
            DescriptionResourceAttribute _attr;

            _fields = new List<DataBaseFieldResource>();

            foreach (PropertyInfo _prop in instance.GetType().GetProperties())
            {
                _property_attr = _prop.GetCustomAttributes(typeof(DescriptionResourceAttribute), false); 
                if (_property_attr.Length > 0)
                {
                    _attr = (DescriptionResourceAttribute)_property_attr[0];
                    if (_attr != null)
                    {
                        _fields.Add(DataBaseFieldResourceFactory.Create(_attr.ColumnName, _attr.Description, _prop.Name, _prop.PropertyType, _prop.GetValue(instance, null)));
                    }
                }
            }

            return _fields;
        }

        /// <summary>
        /// Returns the first field whose description matches after trimming and lower-casing, or
        /// null if none does; a null description throws on Trim.
        /// </summary>
        public static DataBaseFieldResource GetField<T>(T instance, String propertyDescription)
        {
            Type _type;
            DataBaseFieldResource _field;

            _type = instance.GetType();
            _field = null;

            foreach (DataBaseFieldResource _prop in GetFields(instance))
            {
                if (_prop.Description.Trim().ToLower() == propertyDescription.Trim().ToLower())
                {
                    _field = _prop;
                    break;
                }
            }

            return _field;
        }

        /// <summary>
        /// Every entry is compared, and the loop does not stop at a match. Keys come from
        /// descriptions, or from the numeric text of members without the attribute, so "2" finds a
        /// member with value 2 that has no description. No match returns null.
        /// </summary>
        public static Enum GetEnumValue(Type targetType, String description)
        {
            Enum _value;

            _value = null;

            foreach (KeyValuePair<String, Enum> _value_pair in EnumHelper.ToDictionary(targetType))
            {
                if (_value_pair.Key.ToLowerInvariant().Trim() == description.ToLowerInvariant().Trim())
                {
                    _value = _value_pair.Value;
                }
            }

            return _value;
        }

        /// <summary>
        /// True only for a closed Nullable&lt;T&gt; such as int?; reference types and plain value
        /// types give false.
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }
    }
}
