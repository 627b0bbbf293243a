/*
 * Shows an existing property in a property grid under a display name, description and category the
 * caller supplies. The base constructor call takes the property's name from the wrapped
 * descriptor, so only the texts shown to the user change. Component type, property type, read-only
 * state and every value operation (get, set, reset, serialize) go straight to the wrapped
 * descriptor, so the grid reads and edits the component's real property.
 */
using System;
using System.ComponentModel;

namespace WELVOLIA.Common
{
  // GamingTablePropertyDescriptor: wraps a gaming table property's own descriptor and shows it in
  // the property grid under a localized name, description and category; reading and writing the
  // value go to the wrapped descriptor.
  internal class GamingTablePropertyDescriptor : PropertyDescriptor
  {
    /// <summary>
    /// Every override except the three texts delegates to this descriptor.
    /// </summary>
    private PropertyDescriptor m_base_descriptor;
    private String m_display_name;
    private String m_description;
    private String m_category;

    public GamingTablePropertyDescriptor(PropertyDescriptor BaseDescriptor, String DisplayName, String Description, String Category)
      : base(BaseDescriptor)
    {
      m_base_descriptor = BaseDescriptor;
      m_display_name = DisplayName;
      m_description = Description;
      m_category = Category;
    } // GamingTablePropertyDescriptor

    /// <summary>
    /// Replaces only the shown label; Name still comes from the wrapped descriptor, so lookups by
    /// name keep matching.
    /// </summary>
    public override String DisplayName
    {
      get { return m_display_name; }
    }

    public override String Description
    {
      get { return m_description; }
    }

    public override String Category
    {
      get { return m_category; }
    }

    public override Type ComponentType
    {
      get { return m_base_descriptor.ComponentType; }
    }

    public override Boolean IsReadOnly
    {
      get { return m_base_descriptor.IsReadOnly; }
    }

    public override Type PropertyType
    {
      get { return m_base_descriptor.PropertyType; }
    }

    public override Boolean CanResetValue(Object Component)
    {
      return m_base_descriptor.CanResetValue(Component);
    } // CanResetValue

    public override Object GetValue(Object Component)
    {
      return m_base_descriptor.GetValue(Component);
    } // GetValue

    public override void ResetValue(Object Component)
    {
      m_base_descriptor.ResetValue(Component);
    } // ResetValue

    /// <summary>
    /// Goes through the wrapped descriptor, so the component's own property value changes.
    /// </summary>
    public override void SetValue(Object Component, Object Value)
    {
      m_base_descriptor.SetValue(Component, Value);
    } // SetValue

    public override Boolean ShouldSerializeValue(Object Component)
    {
      return m_base_descriptor.ShouldSerializeValue(Component);
    } // ShouldSerializeValue
  } // GamingTablePropertyDescriptor
}
