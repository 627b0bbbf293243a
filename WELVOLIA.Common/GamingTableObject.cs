//------------------------------------------------------------------------------ 
// 
// MODULE NAME:   GamingTableObject.cs 
// 
// DESCRIPTION:   Class about the information on the panel to draw a gaming table
// 
//                          Parent_Drawable_Panel  
// 
//-------------------------------------------------------------------------------- 
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using WELVOLIA.Common;
using Bralavia.Logger;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Drawable table on a GamingTablePanel; unlike the seats, it builds its own outline in
  /// DrawObject from TableProperties.
  /// </summary>
  public class GamingTableObject : IDrawGamingTablePanelObject
  {
    private GamingTablePanel m_parent;
    private GamingTableProperties m_table_properties;
    private Guid m_id;
    private Boolean m_is_selected;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public GamingTableProperties TableProperties
    {
      get { return m_table_properties; }
      set { m_table_properties = value; }
    }

    public GamingTablePanel Parent
    {
      get { return m_parent; }
      set { m_parent = value; }
    }

    public Guid Id
    {
      get { return m_id; }
      set { m_id = value; }
    }

    public Boolean IsSelected
    {
      get { return m_is_selected; }
      set { m_is_selected = value; }
    }

    /// <summary>
    /// Takes the id generated by the new properties, then replaces TableProperties with whatever
    /// AdjustTableProperties returns for this panel.
    /// </summary>
    public GamingTableObject(GamingTablePanel Parent)
    {
      this.Parent = Parent;
      this.TableProperties = new GamingTableProperties();
      this.Id = TableProperties.Id;
      this.TableProperties = UtilsDesign.AdjustTableProperties(TableProperties, Parent);
    }
    /// <summary>
    /// Uses the caller's properties object rather than a copy, stamping a new Guid into it so
    /// object and properties share one id before adjustment.
    /// </summary>
    public GamingTableObject(GamingTableProperties TableProperties, GamingTablePanel Parent)
    {
      this.Id = Guid.NewGuid();
      this.Parent = Parent;
      this.TableProperties = TableProperties;
      this.TableProperties.Id = Id;
      this.TableProperties.TableIdlePlays = TableProperties.TableIdlePlays;
      this.TableProperties = UtilsDesign.AdjustTableProperties(TableProperties, Parent);
    }

    public void DrawObject(Graphics gr, System.Drawing.Drawing2D.Matrix TransformMatrix)
    {
      try
      {
        gr.SmoothingMode = SmoothingMode.AntiAlias;

        // To standarize before V3
        this.TableProperties.LocationX = (870 - TableProperties.Width) / 2;
        // Together with LocationX above, centres the bounding box in an 870 by 400 area on every
        // call, so edited locations do not survive a redraw. A 500 by 250 table lands at (185,
        // 75), and (435, 200) is that area's middle.
        this.TableProperties.LocationY = (400 - TableProperties.Height) / 2;
        this.TableProperties.TableCenterPoint = new Point(435, 200);

        Pen interior_pen;
        Pen middle_pen;
        Pen outer_pen;
        Pen delete_outer_pen;
        PathGradientBrush gradient_brush;
        GraphicsPath gr_path = new GraphicsPath();

        // Applied after the recentring; its result replaces TableProperties, and the Type1 branch
        // below overwrites the location once more.
        TableProperties = UtilsDesign.AdjustTableProperties(TableProperties, Parent);

        switch (TableProperties.TableType)
        {
          case GamingTableDesign.GT_Design_Type.Type2:

            // Draw a round rectangle
            Rectangle round_rec_arc_left = new Rectangle(new Point(TableProperties.LocationX, TableProperties.LocationY), new Size(TableProperties.Height, TableProperties.Height));
            // The right square starts at X + Width - Height. For a 500 by 250 table at (185, 75),
            // both squares are 250 wide, one at x 185 and one at x 435.
            Rectangle round_rec_arc_right = new Rectangle(new Point(TableProperties.Width - TableProperties.Height + TableProperties.LocationX, TableProperties.LocationY), new Size(TableProperties.Height, TableProperties.Height));

            gr_path.StartFigure();
            // GDI+ angles run clockwise from the x axis with y pointing down. From 90 the left arc
            // sweeps over the left side from bottom to top, and from -90 the right arc sweeps top
            // to bottom; CloseFigure supplies the bottom edge.
            gr_path.AddArc(round_rec_arc_left, 90, 180);
            gr_path.AddLine(new Point(TableProperties.Height / 2 + TableProperties.LocationX, TableProperties.LocationY), new Point(TableProperties.Width - TableProperties.Height + TableProperties.LocationY, TableProperties.LocationY));
            gr_path.AddArc(round_rec_arc_right, -90, 180);
            gr_path.CloseFigure();

            break;

          case GamingTableDesign.GT_Design_Type.Type3:

            // Draw the Polygon.
            List<Point> poly = new List<Point>();
            double angle = 0;
            double rotate_angle = UtilsDesign.DegreeToRadians(TableProperties.RotateAngle);

            gr_path.StartFigure();

            // Only 3 to 49 sides make a polygon; any other NumSides, such as 0, draws an ellipse
            // filling the box.
            if (TableProperties.NumSides > 2 && TableProperties.NumSides < 50)
            {
              // First find the middle of the ellipse
              Point ellipse_middle_point = new Point(TableProperties.Width / 2, TableProperties.Height / 2);

              // Properties for the figure.
              angle = (2 * Math.PI) / TableProperties.NumSides; // calculate the delta angle in radians

              // Vertices lie on the ellipse inscribed in the bounding box, starting at RotateAngle
              // and stepping 360/NumSides degrees. With 4 sides, angle 0 and the box at (185, 75)
              // of 500 by 250, the first two are (685, 200) and (435, 325).
              for (int i = 0; i < TableProperties.NumSides; i++)
              {
                // Calc the position and add a new point for a figure    
                Int32 x = (Int32)(ellipse_middle_point.X + ellipse_middle_point.X * (Math.Cos(angle * i + rotate_angle))) + TableProperties.LocationX;
                Int32 y = (Int32)(ellipse_middle_point.Y + ellipse_middle_point.Y * (Math.Sin(angle * i + rotate_angle)) + TableProperties.LocationY);
                poly.Add(new Point(x, y));
              }

              gr_path.AddPolygon(poly.ToArray());
            }
            else
            {
              // Otherwise, draw the circle
              gr_path.AddEllipse(new Rectangle(new Point(TableProperties.LocationX, TableProperties.LocationY), new Size(TableProperties.Width, TableProperties.Height)));
            }
            gr_path.CloseFigure();

            break;
          case GamingTableDesign.GT_Design_Type.Type1:

            // To standarize before V3
            this.TableProperties.LocationX = (870 - TableProperties.Width) / 2;
            this.TableProperties.LocationY = 400 - TableProperties.Height - 50;
            this.TableProperties.TableCenterPoint = new Point(435, 350);

            // Draw the half circle in the up
            Rectangle rec_arc_up = new Rectangle(new Point(TableProperties.LocationX, TableProperties.LocationY), new Size(m_table_properties.Width, 2 * m_table_properties.Height));

            gr_path.StartFigure();
            // The rectangle is twice the table's height, so the upper half of its ellipse, swept
            // from -180 through the top, is exactly Width by Height.
            gr_path.AddArc(rec_arc_up, -180, 180);
            gr_path.CloseFigure();
            break;
        }

        // Outer border
        outer_pen = new Pen(TableProperties.BorderOuterColor);
        outer_pen.Width = TableProperties.BorderOuterSize;

        // Middle border
        middle_pen = new Pen(TableProperties.BorderMiddleColor);
        // Pen widths accumulate so each is wider than the one drawn after it: with the defaults of
        // 3, 4 and 3, the interior, middle and outer pens are 10, 7 and 3.
        middle_pen.Width = TableProperties.BorderMiddleSize + TableProperties.BorderOuterSize;

        // Interior border
        interior_pen = new Pen(TableProperties.BorderInteriorColor);
        interior_pen.Width = TableProperties.BorderInteriorSize + TableProperties.BorderMiddleSize + TableProperties.BorderOuterSize;

        // Clean borders
        delete_outer_pen = new Pen(this.m_parent.BackColor);
        // Drawn last, one pixel wide in the panel's background colour, right over the outline.
        delete_outer_pen.Width = 1;

        // Gradient.
        gradient_brush = new System.Drawing.Drawing2D.PathGradientBrush(gr_path);
        gradient_brush.CenterColor = TableProperties.GradientCenterColor;
        // The gradient centre is the bottom middle of the bounding box, which for Type1 is the
        // middle of the flat edge.
        gradient_brush.CenterPoint = new Point(TableProperties.Width / 2 + TableProperties.LocationX, TableProperties.Height + TableProperties.LocationY);

        Color[] colors = { TableProperties.GradientOuterColor };
        // A single surround colour is used for the whole boundary.
        gradient_brush.SurroundColors = colors;

        // Set the Path to draw for the table.
        TableProperties.Path = (GraphicsPath)(gr_path.Clone());
        // The stored copy is mapped through TransformMatrix, while all drawing below uses the
        // untransformed gr_path.
        TableProperties.Path.Transform(TransformMatrix);

        // Clipping to the shape keeps only the inner half of every stroke. With the default sizes,
        // the pens below reach about 5, 3.5 and 1.5 pixels inside the outline.
        gr.Clip = new Region(gr_path);

        // Fill the path.
        gr.FillPath(gradient_brush, gr_path);

        // Draw the path.
        gr.DrawPath(interior_pen, gr_path);
        // Middle and outer follow the wider interior stroke, each painting over its inner part,
        // which leaves nested border bands.
        gr.DrawPath(middle_pen, gr_path);
        gr.DrawPath(outer_pen, gr_path);
        gr.DrawPath(delete_outer_pen, gr_path);

        middle_pen.Dispose();
        interior_pen.Dispose();
        outer_pen.Dispose();
        gradient_brush.Dispose();
      }
      catch (Exception ex)
      {
        // Any failure while building or painting is logged and swallowed, so the panel keeps
        // whatever was drawn up to that point.
        Log.Message("GamingTableObject.DrawObject Error: " + ex.Message);
      }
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
