/*
 * Two property-grid helpers. CustomTypeConverter turns text typed into a grid cell into the type
 * of the property being edited. When the text cannot be parsed, it returns the cell's current
 * value instead. PropertyTypeConverter lets an object expand in the grid. It rebuilds the object's
 * property list, wrapping each recognised property name in a GamingTablePropertyDescriptor that
 * carries a display name and category from Resource.String, and passes every other descriptor
 * through unchanged. The two classes share no state and can be used on their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Picks the conversion from the type of the property being edited
  /// (context.PropertyDescriptor.PropertyType), not from the type of the incoming value. So the
  /// same text can become an int, a bool or a float depending on the target property.
  /// </summary>
  internal class CustomTypeConverter : TypeConverter
  {
    /// <summary>
    /// Only string sources are claimed here, which lets the grid accept typed text. Any other
    /// source type is left to the base converter's answer.
    /// </summary>
    public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
    {
      if ( sourceType == typeof( String ) )
      {
        return true;
      }

      return base.CanConvertFrom( context, sourceType );
    }

    /// <summary>
    /// Each branch tries to parse value.ToString() and returns the parsed value on success. On
    /// failure it casts context to GridItem and returns that item's current Value, so bad input
    /// leaves the property unchanged instead of raising an error. For example, typing "abc" into an
    /// int property returns the int already shown. Property types matched by no branch go to
    /// base.ConvertFrom.
    /// </summary>
    public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
    {
      // Converter for INT type
      if ( context.PropertyDescriptor.PropertyType == typeof( int ) )
      {
        int intValue;
        // The parse uses the thread's current culture, not the culture argument. For example, "12"
        // gives 12, while "12.5" or "abc" fail and keep the existing value.
        if ( !Int32.TryParse( value.ToString(), out intValue ) )
        {
          return ( (GridItem)context ).Value;
        }

        return intValue;
      }

      // Converter for nullable INT type
      if ( context.PropertyDescriptor.PropertyType == typeof( Nullable<int> ) )
      {
        int intValue;
        // Nullable int is parsed the same way as plain int. Empty text fails Int32.TryParse, so it
        // keeps the current value rather than setting the property to null.
        if ( !Int32.TryParse( value.ToString(), out intValue ) )
        {
          return ( (GridItem)context ).Value;
        }

        return intValue;
      }

      // Converter for STRING type
      if ( context.PropertyDescriptor.PropertyType == typeof( string ) )
      {
        // Text is always accepted as is, so a string property can never fall back to its old
        // value.
        return value.ToString();
      }

      // Converter for BOOL type
      if ( context.PropertyDescriptor.PropertyType == typeof( bool ) )
      {
        bool boolValue;
        // bool.TryParse accepts "True" or "False" in any letter case. Other words, and also "1",
        // "0" or "yes", keep the current value.
        if ( !bool.TryParse( value.ToString(), out boolValue ) )
        {
          return ( (GridItem)context ).Value;
        }

        return boolValue;
      }

      // Converter for FLOAT type
      if ( context.PropertyDescriptor.PropertyType == typeof( float ) )
      {
        float myfloatvalue;
        // float.TryParse also uses the current culture, not the culture argument. With a culture
        // whose decimal separator is a comma, "1,5" parses to 1.5, while "1.5" may be read
        // differently or fail.
        if ( !float.TryParse( value.ToString(), out myfloatvalue ) )
        {
          return ( (GridItem)context ).Value;
        }

        return myfloatvalue;
      }

      // Converter for COLORS type
      if ( context.PropertyDescriptor.PropertyType == typeof( System.Drawing.Color ) )
      {
        // Typed text is ignored for Color properties. This branch always returns the current
        // value, so a color is never changed through this conversion.
        return ( (GridItem)context ).Value;
      }

      // For the base TypeConverter, a plain string that reaches this call raises
      // NotSupportedException.
      return base.ConvertFrom( context, culture, value );
    }
  }

  /// <summary>
  /// Gives the object's properties localized names and groups them into categories in the grid,
  /// while still letting the object expand like any ExpandableObjectConverter.
  /// </summary>
  internal class PropertyTypeConverter : ExpandableObjectConverter
  {
    public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value, Attribute[] attributes )
    {
      // Starts from the descriptors the base converter finds for value and attributes. Output
      // order follows this collection, one entry out for each entry in.
      PropertyDescriptorCollection pdcollection = base.GetProperties( context, value, attributes );
      int Length = pdcollection.Count;
      // Capacity equals the input count because every case, default included, adds exactly one
      // descriptor.
      List<PropertyDescriptor> newProps = new List<PropertyDescriptor>( Length );

      foreach ( PropertyDescriptor descriptor in pdcollection )
      {
        // Matching is by exact, case-sensitive property name. A property whose name differs even
        // in letter case goes to default and keeps its own name and category.
        switch ( descriptor.Name )
        {
          case "LocationX":
            // Each wrapped descriptor gets the original descriptor, a display name from
            // Resource.String, an empty description and a category from Resource.String.
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_LOCATION_X" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_LOCATION" ) ) );

            break;

          case "LocationY":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_LOCATION_Y" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_LOCATION" ) ) );
            break;

          case "Enabled":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_ENABLED" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OTHERS" ) ) );
            break;

          case "SeatPosition":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_SEATPOSITION" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OTHERS" ) ) );
            break;

          case "TableType":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_TABLETYPE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OTHERS" ) ) );
            break;

          case "Width":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_WIDTH" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SIZE" ) ) );
            break;

          case "Height":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_HEIGHT" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SIZE" ) ) );
            break;

          // The three border colors all use the same display name key,
          // GAMING_TABLE_PROPERTY_COLOR. They are told apart only by their outer, middle and inner
          // border categories, so changing a category key can make two grid rows look identical.
          case "BorderOuterColor":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_COLOR" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OUTER_BORDER" ) ) );
            break;

          case "BorderMiddleColor":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_COLOR" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_MIDDLE_BORDER" ) ) );
            break;

          case "BorderInteriorColor":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_COLOR" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_INNER_BORDER" ) ) );
            break;

          // Border sizes follow the same pattern as the colors: one shared
          // GAMING_TABLE_PROPERTY_SIZE name, separated by the outer, middle and inner border
          // categories.
          case "BorderOuterSize":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_SIZE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OUTER_BORDER" ) ) );
            break;

          case "BorderMiddleSize":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_SIZE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_MIDDLE_BORDER" ) ) );
            break;

          case "BorderInteriorSize":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_SIZE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_INNER_BORDER" ) ) );
            break;

          case "GradientCenterColor":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_GRADIENT_CENTER_COLOR" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_GRADIENT" ) ) );
            break;

          case "GradientOuterColor":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_GRADIENT_OUTER_COLOR" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_GRADIENT" ) ) );
            break;

          case "NumSides":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_NUM_SIDES" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OTHERS" ) ) );
            break;

          case "RotateAngle":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_ROTATE_ANGLE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_OTHERS" ) ) );
            break;

          case "SeatsDistance":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_SEATS_DISTANCE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SEATS" ) ) );
            break;

          case "AutoLocationSeats":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_AUTO_LOCATION_SEATS" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SEATS" ) ) );
            break;

          case "DealerAngle":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_DEALER_ANGLE" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SEATS" ) ) );
            break;

          case "RotateAngleSeats":
            newProps.Add( new GamingTablePropertyDescriptor( descriptor,
                                                             Resource.String( "GAMING_TABLE_PROPERTY_ROTATE_ANGLE_SEATS" ),
                                                             "",
                                                             Resource.String( "GAMING_TABLE_PROPERTY_CATEGORY_SEATS" ) ) );
            break;

          // Unrecognised properties are added unchanged, so nothing in the base collection is
          // dropped.
          default:
            newProps.Add( descriptor );
            break;
        }
      }

      // The second argument, true, makes the returned collection read-only, so callers cannot add
      // or remove descriptors from it.
      return new PropertyDescriptorCollection( newProps.ToArray(), true );
    }
  }
}
