using System.Drawing;
using System.Drawing.Drawing2D;
using System;

namespace WELVOLIA.Common
{
  // This interface describes all needed methods and properties needed
  // for our graphics objects to work properly with the GamingTablePanel
  public interface IDrawGamingTablePanelObject
  {
    // Property that points to the panel
    GamingTablePanel Parent { get; set; }

    // Property for a has Guid containing the object's id
    Guid Id { get; set; }

    // Property to indicate whether object has been selected by the user
    bool IsSelected { get; set; }

    // Method to draw the object.  Should take into account the current
    // transformation Matrix for zoom
    void DrawObject(Graphics gr, Matrix TransformMatrix);
  }
}
