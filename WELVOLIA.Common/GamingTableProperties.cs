//------------------------------------------------------------------------------
// 
// MODULE NAME:   GamingTableProperties.cs
// 
// DESCRIPTION:   Class about gaming table properties
// 
//-------------------------------------------------------------------------------- 
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Xml.Serialization;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds a table's design settings. Members without XmlIgnore form the saved XML: type, size,
  /// colours, border sizes, NumSides, RotateAngle and the seat layout values. Id, path, location,
  /// centre point, idle plays and code are runtime only.
  /// </summary>
  [Serializable()]
  [XmlRoot("GamingTableProperties")]
  [TypeConverter(typeof(PropertyTypeConverter))]
  public class GamingTableProperties
  {
    private GamingTableDesign.GT_Design_Type m_table_type;
    private Guid m_id;
    private GraphicsPath m_path;
    /// <summary>
    /// Centre of the drawn table in panel coordinates, set by the constructor and again on each
    /// GamingTableObject.DrawObject call.
    /// </summary>
    private Point      m_table_center_point;
    private int        m_width;
    private int        m_height;
    private int        m_location_x;
    private int        m_location_y;
    private Color      m_border_outer_color;
    private Color      m_border_middle_color;
    private Color      m_border_interior_color;
    private float      m_border_outer_size;
    private float      m_border_middle_size;
    private float      m_border_interior_size;
    private Color      m_gradient_center_color;
    private Color      m_gradient_outer_color;
    /// <summary>
    /// Used only by the Type3 shape; drawing treats values outside 3 to 49 as an ellipse.
    /// </summary>
    private int        m_num_sides;
    /// <summary>
    /// Degrees; converted to radians when the Type3 vertices are placed.
    /// </summary>
    private int        m_rotate_angle;
    private int        m_seat_distance;
    private Boolean    m_auto_location_seats;
    private int        m_rotate_angle_seats;
    private int        m_dealer_angle;
    private int        m_table_idle_plays;
    private String     m_table_code;

    #region Properties

    [XmlIgnore]
    [Browsable(false)]
    public Guid Id
    {
      get
      {
        return m_id;
      }
      set
      {
        m_id = value;
      }
    }

    [XmlIgnore]
    [Browsable(false)]
    public GraphicsPath Path
    {
      get { return this.m_path; }
      set { this.m_path = value; }
    }

    [XmlIgnore] 
    [Browsable(false)]
    public Point TableCenterPoint
    {
      get { return this.m_table_center_point; }
      set { this.m_table_center_point = value; }
    }


    /// <summary>
    /// Besides storing the type, the setter passes false to SetPropertiesReadOnly for NumSides only
    /// for Type3, and true for every other type. RefreshProperties.All makes the grid re-read all
    /// properties after a change. The setter runs on XML load too.
    /// </summary>
    [XmlElement(ElementName = "TableType")]
    [RefreshProperties(RefreshProperties.All)]
    public GamingTableDesign.GT_Design_Type TableType
    {
      set 
      { 
        m_table_type = value;

        // Enable or disable num_sides
        if (value == GamingTableDesign.GT_Design_Type.Type3)
        {
          UtilsDesign.SetPropertiesReadOnly("NumSides", false, this);
        }
        else
        {
          UtilsDesign.SetPropertiesReadOnly("NumSides", true, this);
        }
      }

      get { return m_table_type; }
    }

    /// <summary>
    /// Serialized and editable; DrawObject derives the location from it, so a change also moves the
    /// table on the next paint.
    /// </summary>
    [XmlElement(ElementName = "Width")]
    [Category("Size")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public int Width
    {
      set { m_width = value; }
      get { return m_width; }
    }

    [XmlElement(ElementName = "Height")]
    [Category("Size")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public int Height
    {
      set { m_height = value; }
      get { return m_height; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public int LocationX
    {
      set { m_location_x = value; }
      get { return m_location_x; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public int LocationY
    {
      set { m_location_y = value; }
      get { return m_location_y; }
    }

    /// <summary>
    /// Colours are written through the XmlColor type named here rather than as Color directly.
    /// </summary>
    [XmlElement(ElementName = "BorderOuterColor", Type = typeof(XmlColor))]
    [Category("Outer Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Color BorderOuterColor
    {
      set { m_border_outer_color = value; }
      get { return m_border_outer_color; }
    }

    [XmlElement(ElementName = "BorderMiddleColor", Type = typeof(XmlColor))]
    [Category("Middle Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Color BorderMiddleColor
    {
      set { m_border_middle_color = value; }
      get { return m_border_middle_color; }
    }

    [XmlElement(ElementName = "BorderInteriorColor", Type = typeof(XmlColor))]
    [Category("Interior Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Color BorderInteriorColor
    {
      set { m_border_interior_color = value; }
      get { return m_border_interior_color; }
    }

    /// <summary>
    /// DrawObject adds the sizes together: the outer size alone, middle plus outer, and interior
    /// plus middle plus outer.
    /// </summary>
    [XmlElement(ElementName = "BorderOuterSize")]
    [Category("Outer Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public float BorderOuterSize
    {
      set { m_border_outer_size = value; }
      get { return m_border_outer_size; }
    }

    [XmlElement(ElementName = "BorderMiddleSize")]
    [Category("Middle Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public float BorderMiddleSize
    {
      set { m_border_middle_size = value; }
      get { return m_border_middle_size; }
    }

    [XmlElement(ElementName = "BorderInteriorSize")]
    [Category("Interior Border")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public float BorderInteriorSize
    {
      set { m_border_interior_size = value; }
      get { return m_border_interior_size; }
    }

    [XmlElement(ElementName = "GradientCenterColor", Type = typeof(XmlColor))]
    [Category("Gradient")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Color GradientCenterColor
    {
      set { m_gradient_center_color = value; }
      get { return m_gradient_center_color; }
    }

    [XmlElement(ElementName = "GradientOuterColor", Type = typeof(XmlColor))]
    [Category("Gradient")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Color GradientOuterColor
    {
      set { m_gradient_outer_color = value; }
      get { return m_gradient_outer_color; }
    }

    [XmlElement(ElementName = "NumSides")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int NumSides
    {
      set { m_num_sides = value; }
      get { return m_num_sides; }
    }

    [XmlElement(ElementName = "RotateAngle")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public int RotateAngle
    {
      set { m_rotate_angle = value; }
      get { return m_rotate_angle; }
    }

    [XmlElement(ElementName = "SeatsDistance")]
    [Category("Seats")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int SeatsDistance
    {
      set { m_seat_distance = value; }
      get { return m_seat_distance; }
    }

    /// <summary>
    /// The setter passes the negated value as the read-only flag, so true makes SeatsDistance,
    /// DealerAngle and RotateAngleSeats editable and false locks them.
    /// </summary>
    [XmlElement(ElementName = "AutoLocationSeats")]
    [Category("Seats")]
    [RefreshProperties(RefreshProperties.All)]
    public Boolean AutoLocationSeats
    {
      set
      {
        m_auto_location_seats = value;

        UtilsDesign.SetPropertiesReadOnly("SeatsDistance", !value, this);
        UtilsDesign.SetPropertiesReadOnly("DealerAngle",   !value, this);
        UtilsDesign.SetPropertiesReadOnly("RotateAngleSeats", !value, this);
      }
      get { return m_auto_location_seats; }
    }

    [XmlElement(ElementName = "DealerAngle")]
    [Category("Seats")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int DealerAngle
    {
      set { m_dealer_angle = value; }
      get { return m_dealer_angle; }
    }

    [XmlElement(ElementName = "RotateAngleSeats")]
    [Category("Seats")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int RotateAngleSeats
    {
      set { m_rotate_angle_seats = value; }
      get { return m_rotate_angle_seats; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public int TableIdlePlays
    {
      get { return this.m_table_idle_plays; }
      set { this.m_table_idle_plays = value; }
    }

    /// <summary>
    /// Not serialized or shown; the constructor starts it empty.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public String TableCode
    {
      get { return this.m_table_code; }
      set { this.m_table_code = value; }
    }

    /// <summary>
    /// Computed on every read from the gradient centre colour; it has no backing field and is not
    /// serialized.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public Color TextColor
    {
      get { return UtilsDesign.TextContrastColor(this.m_gradient_center_color); }
    }

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public GamingTableProperties()
    {
      // Defaults give a 500 by 250 green table with white borders of 3, 4 and 3, centred in an 870
      // by 400 area at (185, 75). TableType and NumSides are not set here, so the TableType setter
      // does not run and both keep their type defaults.
      this.Id = Guid.NewGuid();

      this.Width = 500;
      this.Height = 250;
      this.BorderMiddleColor = Color.White;
      this.BorderInteriorColor = Color.White;
      this.BorderOuterColor = Color.White;

      this.BorderOuterSize = 3.0f;
      this.BorderMiddleSize = 4.0f;
      this.BorderInteriorSize = 3.0f;

      this.GradientCenterColor = Color.FromArgb(33, 139, 46);   // Green Gradient
      this.GradientOuterColor = Color.FromArgb(33, 139, 46);    // Green Gradient

      this.SeatsDistance = 50;
      // Assigned through the property so the setter's read-only toggling runs as well.
      this.AutoLocationSeats = true;        // Activate auto location by default

      this.DealerAngle = 0;
      this.RotateAngleSeats = 0;
      this.LocationX = (870 - Width) / 2;
      this.LocationY = (400 - Height) / 2;

      // Same parameter and argument that GamingSeatProperties reads.
      this.TableIdlePlays = GeneralParam.GetInt32("GamingTable.PlayerTracking", "CurrentBetWarningElapsedPlays", 5);

      // Middle of the 870 by 400 area, matching the location computed above.
      this.TableCenterPoint = new Point(435, 200);

      this.TableCode = "";
    } // Constructor

  } // GamingTableProperties
}
