/*
 * Static helpers for a gaming-table layout designer: sizing and placing one table inside a panel,
 * arranging seats around it, drawing seats, and turning table and seat properties into XML and
 * back. AutoLocationSeats first passes the table through AdjustTableProperties, which sets
 * TableCenterPoint. It then puts each seat on an ellipse around that point and clamps it with
 * CheckMaxPosition. GetXMLGamingTable depends on the same center: it stores each seat relative to
 * it through CalculateSeatsRelativePositionFromPanel, and CalculateSeatsRelativePositionToPanel
 * reverses that. DrawSeatObject writes status colors, a square size and a clip path back into the
 * seat properties, and it adds seats to the shared BlinkingSeats list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds no instance state; the only shared state is the BlinkingSeats list, which is kept for
  /// the life of the process.
  /// </summary>
  public static class UtilsDesign
  {
    /// <summary>
    /// Backing list for BlinkingSeats; stays null until the getter is first read.
    /// </summary>
    static private List<Int64> m_blinking_seats;
    /// <summary>
    /// Seat ids that DrawSeatObject has flagged as idle or betting out of range; a seat is added
    /// once and nothing in this class removes it.
    /// </summary>
    public static List<Int64> BlinkingSeats
    {
      get
      {
        if (m_blinking_seats == null)
        {
          m_blinking_seats = new List<Int64>();

        }
        return m_blinking_seats;
      }
    }

    /// <summary>
    /// Converts whole degrees to radians as a float, e.g. 180 gives about 3.14159 and -90 gives
    /// about -1.5708.
    /// </summary>
    public static float DegreeToRadians(Int32 Degree)
    {
      return (float)(Degree * Math.PI / 180);
    }

    ////////////////////////////////////////////
    // Determines a color according to specified background color
    public static Color TextContrastColor(Color BackgroundColor)
    {
      // Weighs the channels by perceived brightness, so green counts most and blue least.
      Int32 colorResult = 0;
      Double calculateColor = 0;
      // Use the formula: [(0.299 x R) + (0.587 x G) + (0.114 x B)] / 255
      calculateColor = (0.299 * BackgroundColor.R + 0.587 * BackgroundColor.G + 0.114 * BackgroundColor.B) / 255;
      // Pure yellow (255,255,0) gives about 0.886 and gets black text; pure red (255,0,0) gives
      // about 0.299 and gets white text; a result of exactly 0.5 gets white.
      if (calculateColor > 0.5)
      {
        colorResult = 0; // bright colors - Use black color
      }
      else
      {
        colorResult = 255; // dark colors - Use white color
      } return Color.FromArgb(colorResult, colorResult, colorResult);
    }

    /// <summary>
    /// Float overload of the degree conversion, used when the angle is not a whole number.
    /// </summary>
    public static float DegreeToRadians(float Degree)
    {
      return (float)(Degree * Math.PI / 180);
    }

    /// <summary>
    /// Ignores the control's real size and lays the table out in a fixed 870 by 400 panel.
    /// </summary>
    public static GamingTableProperties AdjustTableProperties(GamingTableProperties TableProperties, Control Parent)
    {
      return AdjustTableProperties(TableProperties, 870, 400);
    }

    /// <summary>
    /// Changes the passed table object in place and returns that same reference; table types not
    /// listed in the switch keep their location and center point.
    /// </summary>
    public static GamingTableProperties AdjustTableProperties(GamingTableProperties TableProperties, Int32 PanelWidth, Int32 PanelHeight)
    {
      // Width is clamped to 50..550 and Height to 50..260; the minimum is below the maximum, so
      // the order of these checks does not change the result.
      if (TableProperties.Width > 550)
      {
        TableProperties.Width = 550;
      }
      if (TableProperties.Height > 260)
      {
        TableProperties.Height = 260;
      }
      if (TableProperties.Width < 50)
      {
        TableProperties.Width = 50;
      }
      if (TableProperties.Height < 50)
      {
        TableProperties.Height = 50;
      }

      // TableCenterPoint set here is the origin that seat placement and the relative seat
      // coordinates use.
      switch (TableProperties.TableType)
      {
        // Type1 centers the table horizontally, keeps its bottom edge 50 pixels above the panel
        // bottom, and uses the middle of that edge as the center. In an 870 by 400 panel with a
        // 550 by 260 table this gives location (160, 90) and center (435, 350).
        case GamingTableDesign.GT_Design_Type.Type1:
          TableProperties.LocationX = (PanelWidth - TableProperties.Width) / 2;
          TableProperties.LocationY = PanelHeight - TableProperties.Height - 50;
          // A dealer gap of at least 180 degrees keeps Type1 seats on the upper half of the ring
          // around the bottom-edge center.
          if (TableProperties.DealerAngle < 180)
          {
            TableProperties.DealerAngle = 180;
          }
          TableProperties.TableCenterPoint = new Point((PanelWidth / 2), PanelHeight - 50);
          break;
        // Type2 and Type3 center the table in both directions and use the panel center as the
        // table center.
        case GamingTableDesign.GT_Design_Type.Type2:
          TableProperties.LocationX = (PanelWidth - TableProperties.Width) / 2;
          TableProperties.LocationY = (PanelHeight - TableProperties.Height) / 2;
          TableProperties.TableCenterPoint = new Point((PanelWidth / 2), PanelHeight / 2);
          break;

        case GamingTableDesign.GT_Design_Type.Type3:
          TableProperties.LocationX = (PanelWidth - TableProperties.Width) / 2;
          TableProperties.LocationY = (PanelHeight - TableProperties.Height) / 2;
          TableProperties.TableCenterPoint = new Point((PanelWidth / 2), PanelHeight / 2);
          break;
      }

      return TableProperties;

    } // AdjustTableProperties

    /// <summary>
    /// The object passed in only supplies the type for the XmlSerializer and is replaced by the new
    /// object. On success it returns true; a null object returns false with nothing logged; a parse
    /// or type failure is logged and returns false, and the argument is then left as it was.
    /// </summary>
    public static Boolean DeserializeXml(String XmlStr, ref Object ObjectDeserialize)
    {
      try
      {
        if (ObjectDeserialize == null)
        {
          return false;
        }

        XmlSerializer _xmls;
        StringReader _sw;

        _sw = new StringReader(XmlStr);

        // The runtime type of the current object is used, so callers can pass a base-typed
        // reference and still get the concrete type back.
        _xmls = new XmlSerializer(ObjectDeserialize.GetType());

        ObjectDeserialize = _xmls.Deserialize(_sw);

        return true;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DeserializeXml

    /// <summary>
    /// XmlStr is empty whenever the method returns false. XML errors go to the console, while any
    /// other exception goes to the log.
    /// </summary>
    public static Boolean ObjectSerializableToXml(Object XmlObject, out String XmlStr)
    {
      XmlStr = "";
      try
      {
        StreamWriter _sw;
        StreamReader _sr;
        XmlSerializerNamespaces _xmlns;
        _xmlns = new XmlSerializerNamespaces();
        // Registering only the empty prefix and namespace stops the serializer from adding its
        // default xsi and xsd namespace declarations to the root element.
        _xmlns.Add(string.Empty, string.Empty);

        using (MemoryStream _mem_stream = new MemoryStream())
        {

          _sw = new StreamWriter(_mem_stream);
          _sr = new StreamReader(_mem_stream);
          XmlSerializer _x = new XmlSerializer(XmlObject.GetType());
          _x.Serialize(_sw, XmlObject, _xmlns);

          // Writer and reader share one memory stream, so the position is moved back to the start
          // before the text just written can be read.
          _mem_stream.Position = 0;

          XmlStr = _sr.ReadToEnd();
        }
        return true;

      }
      catch (XmlException _e)
      {
        Console.WriteLine(_e.Message);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Maps each public property name to its localized label. A type without SerializableAttribute
    /// gives an empty dictionary, and properties marked XmlIgnore are left out.
    /// </summary>
    public static Dictionary<String, String> GetSerializableProperties(Type Properties)
    {
      Dictionary<String, String> _result;
      IList<PropertyInfo> _properties;

      _result = new Dictionary<String, String>();
      _properties = new List<PropertyInfo>(Properties.GetProperties());
      if (Properties.IsDefined(typeof(SerializableAttribute), false))
      {
        foreach (PropertyInfo _prop in _properties)
        {
          if (!_prop.IsDefined(typeof(XmlIgnoreAttribute), false))
          {
            // Add throws on a repeated key, so each property name must occur only once in the list
            // the type returns.
            _result.Add(_prop.Name, GetPropertyResource(_prop.Name));
          }
        }
      }

      return _result;
    } // GetSerializableProperties

    /// <summary>
    /// Builds a label of the form "Category.Name" from two resource strings, e.g. "Width" becomes
    /// the size category text, a dot, then the width text.
    /// </summary>
    public static String GetPropertyResource(String PropertyName)
    {
      String _result = PropertyName;
      switch (PropertyName)
      {
        // The absolute and relative location properties share one label, so both show the same
        // text.
        case "RelativeLocationX":
        case "LocationX":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_LOCATION") + "." + Resource.String("GAMING_TABLE_PROPERTY_LOCATION_X");
          break;
        case "RelativeLocationY":
        case "LocationY":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_LOCATION") + "." + Resource.String("GAMING_TABLE_PROPERTY_LOCATION_Y");
          break;
        case "Enabled":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OTHERS") + "." + Resource.String("GAMING_TABLE_PROPERTY_ENABLED");
          break;
        case "SeatPosition":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OTHERS") + "." + Resource.String("GAMING_TABLE_PROPERTY_SEATPOSITION");
          break;
        case "TableType":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OTHERS") + "." + Resource.String("GAMING_TABLE_PROPERTY_TABLETYPE");
          break;
        case "Width":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SIZE") + "." + Resource.String("GAMING_TABLE_PROPERTY_WIDTH");
          break;
        case "Height":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SIZE") + "." + Resource.String("GAMING_TABLE_PROPERTY_HEIGHT");
          break;
        case "BorderOuterColor":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OUTER_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_COLOR");
          break;
        case "BorderMiddleColor":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_MIDDLE_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_COLOR");
          break;
        case "BorderInteriorColor":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_INNER_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_COLOR");
          break;
        case "BorderOuterSize":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OUTER_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_SIZE");
          break;
        case "BorderMiddleSize":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_MIDDLE_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_SIZE");
          break;
        case "BorderInteriorSize":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_INNER_BORDER") + "." + Resource.String("GAMING_TABLE_PROPERTY_SIZE");
          break;
        case "GradientCenterColor":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_GRADIENT") + "." + Resource.String("GAMING_TABLE_PROPERTY_GRADIENT_CENTER_COLOR");
          break;
        case "GradientOuterColor":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_GRADIENT") + "." + Resource.String("GAMING_TABLE_PROPERTY_GRADIENT_OUTER_COLOR");
          break;
        case "NumSides":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OTHERS") + "." + Resource.String("GAMING_TABLE_PROPERTY_NUM_SIDES");
          break;
        case "RotateAngle":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_OTHERS") + "." + Resource.String("GAMING_TABLE_PROPERTY_ROTATE_ANGLE");
          break;
        case "SeatsDistance":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SEATS") + "." + Resource.String("GAMING_TABLE_PROPERTY_SEATS_DISTANCE");
          break;
        case "AutoLocationSeats":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SEATS") + "." + Resource.String("GAMING_TABLE_PROPERTY_AUTO_LOCATION_SEATS");
          break;
        case "DealerAngle":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SEATS") + "." + Resource.String("GAMING_TABLE_PROPERTY_DEALER_ANGLE");
          break;
        case "RotateAngleSeats":
          _result = Resource.String("GAMING_TABLE_PROPERTY_CATEGORY_SEATS") + "." + Resource.String("GAMING_TABLE_PROPERTY_ROTATE_ANGLE_SEATS");
          break;
        // Any name not listed comes back unchanged, so the label is never null for a non-null
        // name.
        default:
          _result = PropertyName;
          break;
      }
      return _result;

    } // GetPropertyResource

    /// <summary>
    /// Moves seats only when the panel holds a table with AutoLocationSeats set. Even then, the
    /// table is still resized and its read-only flags are still updated. Any exception is caught
    /// and logged, and seats moved before the error keep their new positions.
    /// </summary>
    public static void AutoLocationSeats(List<IDrawGamingTablePanelObject> PanelObjects, Int32 PanelWidth, Int32 PanelHeight)
    {
      GamingTableProperties _table_prop;
      List<GamingSeatProperties> _seat_list;
      _seat_list = new List<GamingSeatProperties>();
      _table_prop = null;

      double _step;
      double _final_angle = 0;
      _step = 0;

      Double _x;
      Double _y;
      double _initial_angle;
      Point _final_pos = new Point(0, 0);
      double _table_width = 0;
      double _table_height = 0;

      try
      {
        // If the list holds more than one table, the last one found supplies the properties used
        // for placement.
        foreach (IDrawGamingTablePanelObject _obj in PanelObjects)
        {
          if (_obj.GetType() == typeof(GamingTableObject))
          {
            _table_prop = ((GamingTableObject)_obj).TableProperties;
            _table_prop = UtilsDesign.AdjustTableProperties(_table_prop, PanelWidth, PanelHeight);
            // Turning auto placement on unlocks the seat-spacing, dealer-angle and seat-rotation
            // properties and locks the seats' X and Y location; turning it off does the opposite.
            UtilsDesign.SetPropertiesReadOnly("SeatsDistance", !_table_prop.AutoLocationSeats, _table_prop);
            UtilsDesign.SetPropertiesReadOnly("DealerAngle", !_table_prop.AutoLocationSeats, _table_prop);
            UtilsDesign.SetPropertiesReadOnly("RotateAngleSeats", !_table_prop.AutoLocationSeats, _table_prop);
            // A new seat object is passed only for its type; the read-only flag is changed on the
            // shared attribute, so every seat is affected, not one instance.
            UtilsDesign.SetPropertiesReadOnly("LocationX", _table_prop.AutoLocationSeats, new GamingSeatProperties());
            UtilsDesign.SetPropertiesReadOnly("LocationY", _table_prop.AutoLocationSeats, new GamingSeatProperties());
          }
          if (_obj.GetType() == typeof(GamingSeatObject))
          {
            _seat_list.Add(((GamingSeatObject)_obj).SeatProperties);
          }
        }

        // Seats are gathered in list order, and that order decides which slot on the ring each
        // seat gets.
        if (_table_prop != null && _table_prop.AutoLocationSeats)
        {
          // The ring's radii are the seat distance plus half the table width across and, for
          // Type1, the full table height down, because that center sits on the table's bottom
          // edge.
          if (_table_prop.TableType == GamingTableDesign.GT_Design_Type.Type1)
          {
            _final_pos = new Point(PanelWidth / 2, PanelHeight - 50);
            _table_width = _table_prop.Width / 2;
            _table_height = _table_prop.Height;
            if (_table_prop.DealerAngle < 180)
            {
              _table_prop.DealerAngle = 180;
            }

          }
          else if (_table_prop.TableType == GamingTableDesign.GT_Design_Type.Type3 || _table_prop.TableType == GamingTableDesign.GT_Design_Type.Type2)
          {
            _final_pos = new Point(PanelWidth / 2, PanelHeight / 2);
            _table_width = _table_prop.Width / 2;
            _table_height = _table_prop.Height / 2;
          }

          // The start angle is -90 degrees less the seat rotation; because it is subtracted again
          // in the angle below, index 0 lands at +90 degrees, directly below the center in screen
          // coordinates.
          _initial_angle = DegreeToRadians(-90) - DegreeToRadians(_table_prop.RotateAngleSeats);
          _step = DegreeToRadians(360);

          // With a dealer gap, the arc left for seats is 360 minus the gap. It is split into
          // Count-1 steps so the first and last seats sit at the two edges of the gap, which is
          // centered below the table. For 4 seats and a 90 degree gap the step is 90 degrees, and
          // the seats land at 135, 225, 315 and 45 degrees.
          if (_table_prop.DealerAngle > 0)
          {
            _final_angle = DegreeToRadians(_table_prop.DealerAngle);
            _initial_angle -= _final_angle / 2;
            _step -= _final_angle;
            if (_seat_list.Count > 1)
            {
              _step /= _seat_list.Count - 1;
            }
          }
          else
          {
            // Without a gap the full circle is split evenly: 4 seats give a 90 degree step at 90,
            // 180, 270 and 0 degrees. With no seats the step is not divided and the loop below
            // does nothing.
            if (_seat_list.Count > 0)
            {
              _step /= _seat_list.Count;
            }
          }
          Int32 index = 0;

          foreach (GamingSeatProperties _seat_p in _seat_list)
          {
            // Cosine and sine scale the two radii independently, so seats follow an ellipse that
            // matches the table's proportions rather than a circle.
            _x = _final_pos.X + (_table_prop.SeatsDistance + _table_width) * (Double)Math.Cos((_step) * index - _initial_angle);
            _y = _final_pos.Y + (_table_prop.SeatsDistance + _table_height) * (Double)Math.Sin((_step) * index - _initial_angle);

            _seat_p.LocationX = (Int32)_x;
            _seat_p.LocationY = (Int32)_y;

            // Seat locations are top-left corners, so half the seat size is subtracted to center
            // the seat on the computed point.
            _seat_p.LocationX -= (_seat_p.Width / 2);
            _seat_p.LocationY -= (_seat_p.Height / 2);

            Point _check_seat_position = new Point();
            // Clamping keeps each seat inside the panel limits set by CheckMaxPosition, even when
            // the ring would extend past the panel edge.
            _check_seat_position = UtilsDesign.CheckMaxPosition(_seat_p, PanelWidth, PanelHeight);

            _seat_p.LocationX = _check_seat_position.X;
            _seat_p.LocationY = _check_seat_position.Y;

            index += 1;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("GamingTable.AutoLocationSeats() Error:" + _ex.Message);
      }
    } // AutoLocationSeats

    /// <summary>
    /// Returns false as soon as one object fails to serialize, and the output is then empty. On
    /// success the output is a TableDesign element holding the first table's XML followed by each
    /// seat's XML in list order.
    /// </summary>
    public static Boolean GetXMLGamingTable(List<IDrawGamingTablePanelObject> PanelObjects, out String XMLTableDesign)
    {
      XMLTableDesign = String.Empty;

      String _xml_str = String.Empty;

      XmlDocument _xml_tables = new XmlDocument();
      GamingTableProperties _table = null;
      XmlNode _ins;

      XmlDocument _xml_table_design = new XmlDocument();
      // The root is loaded without an XML declaration, so InnerXml at the end gives just the
      // element markup.
      _xml_table_design.LoadXml("<TableDesign></TableDesign>");

      // Read Tables
      foreach (IDrawGamingTablePanelObject _obj in PanelObjects)
      {
        // Only the first table is written; the break stops the scan after it.
        if (_obj.GetType() == typeof(GamingTableObject))
        {
          if (!UtilsDesign.ObjectSerializableToXml(((GamingTableObject)_obj).TableProperties, out _xml_str))
          {
            return false;
          }

          _xml_tables.LoadXml(_xml_str);
          // Each serialized object starts with an XML declaration, which is dropped so FirstChild
          // is the object's element, the node imported below.
          if (_xml_tables.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
          {
            _xml_tables.RemoveChild(_xml_tables.FirstChild);
          }
          
          _ins = _xml_table_design.ImportNode(_xml_tables.FirstChild, true);
          _xml_table_design.DocumentElement.AppendChild(_ins);
          _table = ((GamingTableObject)_obj).TableProperties;
          break;
        }
      }


      // Read Seats
      foreach (IDrawGamingTablePanelObject _obj in PanelObjects)
      {
        // Each seat needs _table, so when the list contains seats it must also contain a table.
        if (_obj.GetType() == typeof(GamingSeatObject))
        {
          // Stores the seat's offset from the table center in its relative properties before
          // serializing, which puts the relative location into the XML.
          CalculateSeatsRelativePositionFromPanel(_table, ((GamingSeatObject)_obj).SeatProperties);

          if (!UtilsDesign.ObjectSerializableToXml(((GamingSeatObject)_obj).SeatProperties, out _xml_str))
          {
            return false;
          }

          _xml_tables.LoadXml(_xml_str);
          if (_xml_tables.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
          {
            _xml_tables.RemoveChild(_xml_tables.FirstChild);
          }

          _ins = _xml_table_design.ImportNode(_xml_tables.FirstChild, true);
          _xml_table_design.DocumentElement.AppendChild(_ins);
        }
      }

      // The temporary document _xml_tables is reloaded for every object, so only the imported
      // copies remain in the result.
      XMLTableDesign = _xml_table_design.InnerXml.ToString();

      return true;

    } // GetXMLGamingTable

    /// <summary>
    /// Relative location equals the seat's top-left corner minus the table center. With the center
    /// at (435, 350) and the seat at (300, 200) it becomes (-135, -150).
    /// </summary>
    public static void CalculateSeatsRelativePositionFromPanel(GamingTableProperties Table, GamingSeatProperties Seat)
    {
      Point _new_center_table;
      Point _seat_location;
      _new_center_table = new Point(-Table.TableCenterPoint.X, -Table.TableCenterPoint.Y);

      _seat_location = new Point(_new_center_table.X + Seat.LocationX, _new_center_table.Y + Seat.LocationY);

      Seat.RelativeLocationX = _seat_location.X;
      Seat.RelativeLocationY = _seat_location.Y;
    }

    /// <summary>
    /// Reverses the offset: the center (435, 350) plus the relative (-135, -150) gives back the
    /// top-left corner (300, 200).
    /// </summary>
    public static void CalculateSeatsRelativePositionToPanel(GamingTableProperties Table, GamingSeatProperties Seat)
    {
      Point _new_center_table;
      _new_center_table = new Point(Table.TableCenterPoint.X + Seat.RelativeLocationX, Table.TableCenterPoint.Y + Seat.RelativeLocationY);

      Seat.LocationX = _new_center_table.X;
      Seat.LocationY = _new_center_table.Y;
    }

    /// <summary>
    /// Each status sets the interior border and both gradient colors to one flat color, so the seat
    /// shows no visible gradient; any status not listed falls through to red.
    /// </summary>
    public static void SetSeatColorByStatus(GamingSeatProperties SeatProperties)
    {

      if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.DISABLED)
      {
        // Grey
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#898989");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#898989");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#898989");
        return;
      }
      else if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.FREE)
      {
        // Green
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#278C47");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#278C47");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#278C47");
        return;
      }
      else if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.OCUPATED)
      {
        // Blue
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#23568B");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#23568B");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#23568B");
        return;
      }
      else if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.WALK)
      {
        // Orange
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#E06818 ");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#E06818 ");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#E06818 ");
        return;
      }
      else if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.AUTOPAUSED)
      {
        // Yellow
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#FFBC00 ");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#FFBC00 ");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#FFBC00 ");
        return;
      }
      else if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.MISSINGBUYIN)
      {
        // Violet
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#A54AFF ");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#A54AFF ");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#A54AFF ");
        return;
      }
      else
      {
        // Red
        SeatProperties.BorderInteriorColor = ColorTranslator.FromHtml("#FF0000");
        SeatProperties.GradientCenterColor = ColorTranslator.FromHtml("#FF0000");
        SeatProperties.GradientOuterColor = ColorTranslator.FromHtml("#FF0000");
      }
    } // SetSeatColorByStatus

    /// <summary>
    /// Changes the ReadOnlyAttribute instance that TypeDescriptor returns for the property of
    /// Type's runtime type, so the change applies to that type, not to the passed instance. It
    /// throws if the property name is missing or the property has no ReadOnlyAttribute.
    /// </summary>
    public static void SetPropertiesReadOnly(String Property, Boolean ReadOnly, Object Type)
    {
      ReadOnlyAttribute _attr;
      // The attribute object comes from TypeDescriptor; the flag is written through its private
      // field because the public IsReadOnly property has no setter.
      _attr = (ReadOnlyAttribute)TypeDescriptor.GetProperties(Type.GetType())[Property].Attributes[typeof(ReadOnlyAttribute)];
      // Mono keeps the flag in the auto-property field "<IsReadOnly>k__BackingField" instead of "isReadOnly".
      (_attr.GetType().GetField("isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic) ?? _attr.GetType().GetField("<IsReadOnly>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)).SetValue(_attr, ReadOnly);
    } // SetPropertiesReadOnly

    /// <summary>
    /// Draws one seat and also changes its properties: status colors, a square size, and a clip
    /// path stored in Path. Any exception is caught and only its message is logged.
    /// </summary>
    public static void DrawSeatObject(Graphics Gr, GamingSeatProperties SeatProperties, Boolean IsSelected, Matrix TransformMatrix)
    {
      try
      {
        using (GraphicsPath _SeatPath = new GraphicsPath())
        {
          Gr.SmoothingMode = SmoothingMode.AntiAlias;
          Pen _pen;
          Pen _pen_border;
          PathGradientBrush _gradient;
          GraphicsPath _gPath = new GraphicsPath();
          Size _size = new Size(120, 12);
          Size _size_bottom_first = new Size(120, 12);
          Size _size_bottom_second = new Size(120, 12);
          Rectangle _rect;
          Point _point;
          _point = new Point();

          RectangleF _rect_font;
          RectangleF _rect_font_bottom_first;
          RectangleF _rect_font_bottom_second;
          StringFormat _stringformat = new StringFormat();

          // Status colors are applied on every draw, so colors set on the seat by other code are
          // replaced here.
          UtilsDesign.SetSeatColorByStatus(SeatProperties);

          // Both sides become the smaller of the two, e.g. 40 by 30 becomes 30 by 30, so the
          // ellipse is always a circle.
          if (SeatProperties.Height > SeatProperties.Width)
          {
            SeatProperties.Height = SeatProperties.Width;
          }
          else
          {
            SeatProperties.Width = SeatProperties.Height;
          }


          // _rect is the circle's bounds; the seat number is centered in it later.
          _rect = new Rectangle(new Point(SeatProperties.LocationX, SeatProperties.LocationY), new Size((Int32)SeatProperties.Width, (Int32)SeatProperties.Height));
          _gPath.StartFigure();
          _gPath.AddEllipse(_rect);
          _gPath.CloseFigure();

          if (IsSelected)
          {
            _pen_border = new Pen(Color.Black);
          }
          else
          {
            _pen_border = new Pen(SeatProperties.BorderOuterColor);
          }
          _pen_border.Width = SeatProperties.BorderOuterSize;

          _pen = new Pen(SeatProperties.BorderInteriorColor);
          _pen.Width = SeatProperties.BorderInteriorSize;

          _gradient = new PathGradientBrush(_gPath);
          _gradient.CenterColor = SeatProperties.GradientCenterColor;
          _gradient.CenterPoint = new PointF(SeatProperties.Width / 2 + SeatProperties.LocationX, SeatProperties.Height / 2 + SeatProperties.LocationY);
          Color[] colors = { SeatProperties.GradientOuterColor };
          _gradient.SurroundColors = colors;

          // The three label boxes are 120 by 12 and are centered on the circle. With the seat at X
          // 100 and size 30, each box starts at X 55 and spans 55..175. The account box sits 14
          // pixels above the seat.
          _point.X = SeatProperties.LocationX - _size.Width / 2 + (SeatProperties.Height / 2);
          _point.Y = SeatProperties.LocationY - 14;

          _rect_font = new RectangleF(_point, new Size(_size.Width, _size.Height));

          // The two bottom label boxes are stacked directly under the seat with a 3 pixel gap, the
          // second 12 pixels below the first.
          _point.Y = SeatProperties.LocationY + SeatProperties.Height + 3;
          _rect_font_bottom_first = new RectangleF(_point, new Size(_size_bottom_first.Width, _size_bottom_first.Height));

          _point.Y += _size_bottom_first.Height;
          _rect_font_bottom_second = new RectangleF(_point, new Size(_size_bottom_second.Width, _size_bottom_second.Height));

          _SeatPath.StartFigure();
          // The clip circle is widened by the outer pen width on every side, so the outer border
          // stroke is not cut off.
          _SeatPath.AddEllipse(new Rectangle(new Point((Int32)(SeatProperties.LocationX - _pen_border.Width), (Int32)(SeatProperties.LocationY - _pen_border.Width)),
                                            new Size((Int32)(SeatProperties.Width + _pen_border.Width * 2), (Int32)(SeatProperties.Height + _pen_border.Width * 2))));
          _SeatPath.CloseFigure();

          _SeatPath.AddRectangle(_rect_font);

          _SeatPath.AddRectangle(_rect_font_bottom_first);

          _SeatPath.AddRectangle(_rect_font_bottom_second);

          // From here on, every fill and stroke on Gr is limited to the circle and the three label
          // boxes.
          Gr.SetClip(_SeatPath);

          // The fill and the interior ring are inset by half the interior pen width, so that
          // stroke lies inside the seat bounds; e.g. a pen 4 wide gives an inset of 2 and a size
          // reduced by 4.
          Gr.FillEllipse(_gradient, new Rectangle(new Point((Int32)(SeatProperties.LocationX + (_pen.Width / 2)),
                                                           (Int32)(SeatProperties.LocationY + (_pen.Width / 2))),
                                                 new Size((Int32)(SeatProperties.Width - _pen.Width),
                                                         (Int32)(SeatProperties.Height - _pen.Width))));

          Gr.DrawEllipse(_pen, new Rectangle(new Point((Int32)(SeatProperties.LocationX + (_pen.Width / 2)), 
                                                      (Int32)(SeatProperties.LocationY + (_pen.Width / 2))),
                                            new Size((Int32)(SeatProperties.Width - _pen.Width), 
                                                     (Int32)(SeatProperties.Height - _pen.Width))));

          // The outer border is drawn last on the full bounds, so it covers the edge of the
          // gradient fill.
          Gr.DrawEllipse(_pen_border, new Rectangle(new Point(SeatProperties.LocationX, SeatProperties.LocationY), new Size(SeatProperties.Width, SeatProperties.Height)));

          // Path keeps a copy of the outline and label boxes. When a matrix is given, the copy is
          // mapped through it; the drawing itself is not.
          SeatProperties.Path = (GraphicsPath)_SeatPath.Clone();
          if (TransformMatrix != null)
          {
            SeatProperties.Path.Transform(TransformMatrix);
          }

          _stringformat.LineAlignment = StringAlignment.Center;
          _stringformat.Alignment = StringAlignment.Center;
          _stringformat.FormatFlags = StringFormatFlags.NoWrap;
          _stringformat.Trimming = StringTrimming.EllipsisWord;

          using (GraphicsPath _path = new GraphicsPath())
          {
            // The seat number is drawn in white at 16 units, centered in the circle, on top of the
            // status color.
            _path.AddString(SeatProperties.SeatPosition.ToString(), FontFamily.GenericSansSerif, (Int32)FontStyle.Bold, 16f, _rect, _stringformat);
            Gr.FillPath(Brushes.White, _path);
          }

          // The account name is drawn only when present. It gets an outline in the timer color
          // when the seat is next to be auto excluded.
          if (!String.IsNullOrEmpty(SeatProperties.AccountName))
          {
            using (GraphicsPath _path = new GraphicsPath())
            {
              _path.AddString(SeatProperties.AccountName, FontFamily.GenericSansSerif, (Int32)FontStyle.Bold, 12f, _rect_font, _stringformat);
              if (SeatProperties.NextToAutoExclude)
              {
                Gr.DrawPath(new Pen(GamingTableDesign.ColorTimerLastUpdatedSeat, 1), _path);
              }
              Gr.FillPath(Brushes.Black, _path);
            }
          }

          if (!String.IsNullOrEmpty(SeatProperties.BottomLabelFirstLine))
          {
            // The bottom labels are drawn only for occupied, walk, auto-paused and missing buy-in
            // seats; free, disabled and other statuses show none.
            if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.OCUPATED ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.WALK ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.AUTOPAUSED ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.MISSINGBUYIN)
            {
              using (GraphicsPath _path = new GraphicsPath())
              {
                _path.AddString(SeatProperties.BottomLabelFirstLine, FontFamily.GenericSansSerif, (Int32)FontStyle.Bold, 10f, _rect_font_bottom_first, _stringformat);
                if (SeatProperties.NextToAutoExclude)
                {
                  Gr.DrawPath(new Pen(GamingTableDesign.ColorTimerLastUpdatedSeat, 1), _path);
                }
                // An out-of-range bet needs all three values. A maximum of zero means no upper
                // limit: with minimum 10 and maximum 0, a bet of 500 is in range and a bet of 5 is
                // not.
                Boolean _next_bet_is_out_of_range = (SeatProperties.CurrentBet.HasValue && SeatProperties.TableMinBet.HasValue && SeatProperties.TableMaxBet.HasValue)
                                                 && ((Decimal)SeatProperties.CurrentBet < (Decimal)SeatProperties.TableMinBet || (Decimal)SeatProperties.TableMaxBet != Decimal.Zero && (Decimal)SeatProperties.CurrentBet > (Decimal)SeatProperties.TableMaxBet);
                // A seat that reaches the idle-play count or bets out of range goes into
                // BlinkingSeats once; Contains keeps duplicates out.
                if (SeatProperties.CounterUpdateBet >= SeatProperties.TableIdlePlays || _next_bet_is_out_of_range)
                {
                  if (!BlinkingSeats.Contains(SeatProperties.SeatId))
                  {
                    BlinkingSeats.Add(SeatProperties.SeatId);
                  }
                  // No outline is drawn while the timer color is white.
                  if (GamingTableDesign.ColorTimerLastUpdatedSeat != Color.White)
                  {
                    Gr.DrawPath(new Pen(GamingTableDesign.ColorTimerLastUpdatedSeat, 1), _path);
                  }
                }
                Gr.FillPath(Brushes.Black, _path);
              }
            }
          }

          if (!String.IsNullOrEmpty(SeatProperties.BottomLabelSecondLine))
          {
            if (SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.OCUPATED ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.WALK ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.AUTOPAUSED ||
                SeatProperties.SeatStatus == SEAT_STATUS_PLAYER_TRACKING.MISSINGBUYIN)
            {
              using (GraphicsPath _path = new GraphicsPath())
              {
                _path.AddString(SeatProperties.BottomLabelSecondLine, FontFamily.GenericSansSerif, (Int32)FontStyle.Bold,
                                10f, _rect_font_bottom_second, _stringformat);
                if (SeatProperties.NextToAutoExclude)
                {
                  Gr.DrawPath(new Pen(GamingTableDesign.ColorTimerLastUpdatedSeat, 1), _path);
                }
                Gr.FillPath(Brushes.Black, _path);
              }
            }
          }

          // Dispose used objects
          _stringformat.Dispose();

          _SeatPath.Dispose();

          _gPath.Dispose();
          _pen.Dispose();
          _pen_border.Dispose();
          _gradient.Dispose();
        }
      }
      catch (Exception _ex)
      {
        Log.Message("GamingTableObject.DrawObject Error: " + _ex.Message);
      }
    } // DrawSeatObject

    /// <summary>
    /// The bitmap uses the seat's size as it is before drawing, and the seat is drawn at its own
    /// location with no transform. The caller owns the returned bitmap and must dispose it.
    /// </summary>
    public static System.Drawing.Bitmap GetDrawSeatImage(GamingSeatProperties SeatProperties)
    {
      Bitmap _bmp;
      _bmp = new Bitmap(SeatProperties.Width, SeatProperties.Height);

      using (Graphics _gr = Graphics.FromImage(_bmp))
      {
        DrawSeatObject(_gr, SeatProperties, false, null);
      }
      
      return _bmp;
    } // GetDrawSeatImage

    /// <summary>
    /// Clamps the seat's top-left corner using its width as the only unit. When the range is
    /// inverted on a narrow panel, the upper bound wins because it is applied last.
    /// </summary>
    public static Point CheckMaxPosition(GamingSeatProperties SeatProps, Int32 width, Int32 height)
    {
        Int32 _half_width;
        Point _out;
        Point _out_bef;

        _out = new Point();
        _out_bef = new Point();

        _out.X = SeatProps.LocationX;
        _out.Y = SeatProps.LocationY;
        _out_bef.X = SeatProps.LocationX;
        _out_bef.Y = SeatProps.LocationY;

        Int32 _width = SeatProps.Width;

        _half_width = _width / 2;

        // X is kept in 2h..width-4h, where h is half the seat width. For a 40 wide seat in an 870
        // panel that is 40..790.
        if (_out.X < _half_width * 2) { _out.X = _half_width * 2; }
        if (_out.X > width - _half_width * 4) { _out.X = (width - _half_width * 4); }

        // Y is kept in h..height-3h minus the outer border size. A 40 wide seat with border 2 in a
        // 400 panel gives 20..338.
        if (_out.Y < _half_width) { _out.Y = _half_width; }
        if (_out.Y > height - _half_width * 3 - (Int32)SeatProps.BorderOuterSize) { _out.Y = (height - _half_width * 3) - (Int32)SeatProps.BorderOuterSize; }

        // Both branches return the clamped point, which equals the original location when no limit
        // applied.
        if (_out != _out_bef)
        {
            return _out;
        }
        else
        {
            return _out_bef;
        }
    }
}
}
