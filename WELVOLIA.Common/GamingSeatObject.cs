//------------------------------------------------------------------------------ 
// 
// MODULE NAME:   GamingSeatObject.cs 
// 
// DESCRIPTION:   Class about the information on the panel to draw a gaming seat
// 
//                          Parent_Drawable_Panel  
// 
//-------------------------------------------------------------------------------- 
using System;
using System.Drawing;
using System.Windows;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Drawable seat on a GamingTablePanel: it pairs a GamingSeatProperties instance with a panel, an
  /// id and a selection flag, and hands all painting to UtilsDesign.
  /// </summary>
  public class GamingSeatObject : IDrawGamingTablePanelObject
  {
    private GamingTablePanel m_parent;
    private GamingSeatProperties m_seat_propierties;
    private Guid m_id;
    private Boolean m_is_selected;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public GamingSeatProperties SeatProperties
    {
      get { return m_seat_propierties; }
      set { m_seat_propierties = value; }
    }

    public GamingTablePanel Parent
    {
      get
      {
        return m_parent;
      }
      set
      {
        m_parent = value;
      }
    }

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

    public Boolean IsSelected
    {
      get
      {
        return m_is_selected;
      }
      set
      {
        m_is_selected = value;
      }
    }

    /// <summary>
    /// Builds fresh default properties. Their constructor sets Enabled to true, so the status ends
    /// up NONE. The seat takes the id the properties generated. Colours stay at the property
    /// defaults because, unlike the other constructor, this one does not call SetSeatColorByStatus.
    /// </summary>
    public GamingSeatObject(GamingTablePanel Parent)
    {
      this.Parent = Parent;
      this.SeatProperties = new GamingSeatProperties();

      if (!SeatProperties.Enabled)
      {
        SeatProperties.SeatStatus = SEAT_STATUS_PLAYER_TRACKING.DISABLED;
      }
      else
      {
        SeatProperties.SeatStatus = SEAT_STATUS_PLAYER_TRACKING.NONE;
      }

      this.Id = SeatProperties.Id;
    }
    /// <summary>
    /// Wraps an existing properties object without copying it, so the id and status written here
    /// also change the caller's instance.
    /// </summary>
    public GamingSeatObject(GamingSeatProperties SeatProperties, GamingTablePanel Parent)
    {
      this.Id = Guid.NewGuid();
      this.Parent = Parent;
      this.SeatProperties = SeatProperties;
      // Keeps the seat and its properties on the same new Guid, replacing whatever id the
      // properties held.
      this.SeatProperties.Id = Id;

      if (!SeatProperties.Enabled)
      {
        SeatProperties.SeatStatus = SEAT_STATUS_PLAYER_TRACKING.DISABLED;
      }
      else
      {
        SeatProperties.SeatStatus = SEAT_STATUS_PLAYER_TRACKING.NONE;
      }

      // Called last so it sees the status chosen just above.
      UtilsDesign.SetSeatColorByStatus(SeatProperties);
    }

    public void DrawObject(Graphics gr, System.Drawing.Drawing2D.Matrix TransformMatrix)
    {
      // All geometry, colours and transform come from SeatProperties; IsSelected is the only state
      // of this object passed along.
      UtilsDesign.DrawSeatObject(gr, SeatProperties, IsSelected, TransformMatrix);
    }

    /// <summary>
    /// Update Object parent
    /// </summary>
    private void UpdateParent()
    {
      if (m_parent != null)
      {
        m_parent.Invalidate();
      }
    }
  }
}
