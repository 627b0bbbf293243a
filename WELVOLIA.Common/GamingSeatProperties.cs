//------------------------------------------------------------------------------
// 
// MODULE NAME:   GamingSeatProperties.cs
// 
// DESCRIPTION:   Class about gaming seat properties
// 
//-------------------------------------------------------------------------------- 
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds one seat's layout, look and player-tracking values. Only members without XmlIgnore reach
  /// the XML: RelativeLocationX/Y, Enabled, NextToAutoExclude, CounterUpdateBet and SeatPosition.
  /// Everything else is runtime state, either defaulted by the constructor or left at its type
  /// default.
  /// </summary>
  [Serializable()]
  [XmlRoot("GamingSeatProperties")]
  [TypeConverter(typeof(PropertyTypeConverter))]
  public class GamingSeatProperties
  {
    /// <summary>
    /// Fresh for each instance; GamingSeatObject either adopts it or overwrites it with its own new
    /// id.
    /// </summary>
    private Guid     m_id;
    private Int64    m_seat_id;
    private GraphicsPath m_path;
    private int      m_width;
    private int      m_height;
    private int      m_location_x;
    private int      m_location_y;
    private int      m_relative_location_x;
    private int      m_relative_location_y;
    private Color    m_border_outer_color;
    private Color    m_border_middle_color;
    private Color    m_border_interior_color;
    private float    m_border_outer_size;
    private float    m_border_middle_size;
    private float    m_border_interior_size;
    private Color    m_gradient_center_color;
    private Color    m_gradient_outer_color;
    private float    m_rotate_angle;
    private Boolean  m_enabled;
    private Boolean  m_is_next_to_autoexclude;
    private Int32    m_counter_update_bet;
    /// <summary>
    /// Display strings that are neither serialized nor shown; AccountName starts empty, while both
    /// label lines start null.
    /// </summary>
    private String   m_account_name;
    private String   m_bottom_label_first_line;
    private String   m_bottom_label_second_line;

    private SEAT_STATUS_PLAYER_TRACKING m_seat_status;
    /// <summary>
    /// Null only until SeatPosition is first assigned; from then on the setter keeps it within 0 to
    /// 9999.
    /// </summary>
    private Nullable<Int32>  m_seat_position;
    private Nullable<Int64> m_plays;
    private Nullable<Int64> m_in_session_last_play;
    private Nullable<Int64> m_plays_count_in_table;
    /// <summary>
    /// Not persisted; seeded from a general parameter in the constructor.
    /// </summary>
    private int m_table_idle_plays;

    /// <summary>
    /// Nullable, so an absent amount can be told apart from a zero one.
    /// </summary>
    private Nullable<Currency>  m_current_bet;
    private Nullable<Currency>  m_table_min_bet;
    private Nullable<Currency>  m_table_max_bet;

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
    public Int64 SeatId
    {
      get
      {
        return m_seat_id;
      }
      set
      {
        m_seat_id = value;
      }
    }

    /// <summary>
    /// Runtime geometry only, never serialized or shown in the property grid.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public GraphicsPath Path
    {
      get { return m_path; }
      set { m_path = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public int Width
    {
      set { m_width = value; }
      get { return m_width; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public int Height
    {
      set { m_height = value; }
      get { return m_height; }
    }

    /// <summary>
    /// Editable in the property grid under Location through CustomTypeConverter, but marked
    /// XmlIgnore; the coordinates written to XML are RelativeLocationX/Y.
    /// </summary>
    [XmlIgnore]
    [XmlElement(ElementName = "LocationX")]
    [Category("Location")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int LocationX
    {
      set { m_location_x = value; }
      get { return m_location_x; }
    }

    [XmlIgnore]
    [XmlElement(ElementName = "LocationY")]
    [Category("Location")]
    [TypeConverter(typeof(CustomTypeConverter))]
    [ReadOnly(false)]
    public int LocationY
    {
      set { m_location_y = value; }
      get { return m_location_y; }
    }

    /// <summary>
    /// Serialized but hidden from the grid, the reverse of LocationX and LocationY.
    /// </summary>
    [XmlElement(ElementName = "RelativeLocationX")]
    [Category("RelativeLocation")]
    [Browsable(false)]
    public int RelativeLocationX
    {
      set { m_relative_location_x = value; }
      get { return m_relative_location_x; }
    }

    [XmlElement(ElementName = "RelativeLocationY")]
    [Category("RelativeLocation")]
    [Browsable(false)]
    public int RelativeLocationY
    {
      set { m_relative_location_y = value; }
      get { return m_relative_location_y; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Color BorderOuterColor
    {
      set { m_border_outer_color = value; }
      get { return m_border_outer_color; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Color BorderMiddleColor
    {
      set { m_border_middle_color = value; }
      get { return m_border_middle_color; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Color BorderInteriorColor
    {
      set { m_border_interior_color = value; }
      get { return m_border_interior_color; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public float BorderOuterSize
    {
      set { m_border_outer_size = value; }
      get { return m_border_outer_size; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public float BorderMiddleSize
    {
      set { m_border_middle_size = value; }
      get { return m_border_middle_size; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public float BorderInteriorSize
    {
      set { m_border_interior_size = value; }
      get { return m_border_interior_size; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Color GradientCenterColor
    {
      set { m_gradient_center_color = value; }
      get { return m_gradient_center_color; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Color GradientOuterColor
    {
      set { m_gradient_outer_color = value; }
      get { return m_gradient_outer_color; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public float RotateAngle
    {
      set { m_rotate_angle = value; }
      get { return m_rotate_angle; }
    }

    /// <summary>
    /// Serialized; GamingSeatObject reads it at construction to choose DISABLED or NONE as the
    /// starting status.
    /// </summary>
    [XmlElement(ElementName = "Enabled")]
    public Boolean Enabled
    {
      set { m_enabled = value; }
      get { return m_enabled; }
    }

    /// <summary>
    /// The XML element name is spelled as shown and must stay that way for XML written under this
    /// name to keep loading into the property.
    /// </summary>
    [XmlElement(ElementName = "NextoToAutoExclude")]
    public Boolean NextToAutoExclude
    {
      set { m_is_next_to_autoexclude = value; }
      get { return m_is_next_to_autoexclude; }
    }

    [XmlElement(ElementName = "CounterUpdateBet")]
    public int CounterUpdateBet
    {
      set { m_counter_update_bet = value; }
      get { return m_counter_update_bet; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public String AccountName
    {
      get { return this.m_account_name; }
      set { this.m_account_name = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public String BottomLabelFirstLine
    {
      get { return this.m_bottom_label_first_line; }
      set { this.m_bottom_label_first_line = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public String BottomLabelSecondLine
    {
      get { return this.m_bottom_label_second_line; }
      set { this.m_bottom_label_second_line = value; }
    }

    /// <summary>
    /// Not persisted; both GamingSeatObject constructors set it from Enabled.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public SEAT_STATUS_PLAYER_TRACKING SeatStatus
    {
      get { return this.m_seat_status; }
      set { this.m_seat_status = value; }
    }

    [XmlElement(ElementName = "SeatPosition")]
    [TypeConverter(typeof(CustomTypeConverter))]
    public Nullable<Int32> SeatPosition
    {
      // Only values from 0 to 9999 are stored. Anything else, including null (lifted comparisons
      // with null are false), leaves the old value. If that leaves no value at all, the field
      // becomes 9999. So setting 12000 on a new instance gives 9999, while setting 12000 after 4
      // keeps 4.
      set
      {
        if (0 <= value && value <= 9999)
        {
          m_seat_position = value;
        }

        if (!m_seat_position.HasValue)
        {
          m_seat_position = 9999;
        }
      }
      // Returns null only if the setter has never run, as straight after construction.
      get { return m_seat_position; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Int64> Plays
    {
      get { return this.m_plays; }
      set { this.m_plays = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Int64> InSessionLastPlay
    {
      get { return this.m_in_session_last_play; }
      set { this.m_in_session_last_play = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Int64> PlaysCountInTable
    {
      get { return this.m_plays_count_in_table; }
      set { this.m_plays_count_in_table = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public int TableIdlePlays
    {
      get { return m_table_idle_plays; }
      set { this.m_table_idle_plays = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Currency> CurrentBet
    {
      get { return this.m_current_bet; }
      set { this.m_current_bet = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Currency> TableMinBet
    {
      get { return this.m_table_min_bet; }
      set { this.m_table_min_bet = value; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public Nullable<Currency> TableMaxBet
    {
      get { return this.m_table_max_bet; }
      set { this.m_table_max_bet = value; }
    }

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public GamingSeatProperties()
    {
      // Defaults give a 50 by 50 seat with white borders of 3, 3 and 4 and a flat black gradient.
      // SeatStatus and SeatPosition are not set here and keep their type defaults;
      // GamingSeatObject assigns the status.
      this.Id = Guid.NewGuid();

      this.Width = 50;
      this.Height = 50;
      this.BorderMiddleColor = Color.White;
      this.BorderInteriorColor = Color.White;
      this.BorderOuterColor = Color.White;

      this.BorderOuterSize = 3.0f;
      this.BorderMiddleSize = 3.0f;
      this.BorderInteriorSize = 4.0f;

      this.GradientCenterColor = Color.Black;
      this.GradientOuterColor = Color.Black;
      this.AccountName = String.Empty;

      // Same parameter, with the same 5 as last argument, that GamingTableProperties reads for its
      // own TableIdlePlays.
      this.TableIdlePlays = GeneralParam.GetInt32("GamingTable.PlayerTracking", "CurrentBetWarningElapsedPlays", 5);
      // Because of this default, a seat built by GamingSeatObject(Parent) starts with status NONE.
      this.Enabled = true;
      this.NextToAutoExclude = false;
    } // Constructor
  } // GamingSeatProperties
}
