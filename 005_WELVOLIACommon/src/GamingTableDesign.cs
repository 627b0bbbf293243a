/*
 * Provides fixed sizes for the table design panel and builds a default table design as an XML
 * string. The default design is one table object followed by `NumSeats` seat objects.
 * `UtilsDesign` first positions these objects within the panel's width and height, then turns them
 * into XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Clase que almacena el diseño de las mesas
  /// </summary>
  public class GamingTableDesign
  {
    //Constantes
    public const int BottomMarginGamingTable = 50;
    public const int PanelWidth = 870;
    public const int PanelHeight = 400;
    public const int TableMaxWidht = 550;
    public const int TableMaxHeight = 260;
    public const int TableMinWidht = 50;
    public const int TableMinHeight = 50;

    public const int SeatPositionMinValue = 0;
    public const int SeatPositionMaxValue = 9999;

    //Colores
    public static Color ColorTimerLastUpdatedSeat = Color.White;

    public enum GT_Design_Type
    {
      Type1 = 0,
      Type2 = 1,
      Type3 = 2
    }

    /// <summary>
    /// Gets a default design in string XML format.
    /// </summary>
    public static bool DefaultGamingTableXml(int NumSeats, out string TableDesignXml)
    {
      TableDesignXml = String.Empty;

      List<IDrawGamingTablePanelObject> _objects = new List<IDrawGamingTablePanelObject>();

      // The table object always comes first in the list, ahead of every seat.
      _objects.Add(new GamingTableObject(null));

      for (int _i = 0; _i < NumSeats; _i++)
      {
        GamingSeatObject _seat = new GamingSeatObject(null);
        // Seat positions are 1-based, so `NumSeats` = 3 gives positions 1, 2 and 3. A zero or
        // negative count produces the table alone.
        _seat.SeatProperties.SeatPosition = _i + 1;
        _objects.Add(_seat);
      }

      UtilsDesign.AutoLocationSeats(_objects, GamingTableDesign.PanelWidth, GamingTableDesign.PanelHeight);

      UtilsDesign.GetXMLGamingTable(_objects, out TableDesignXml);


      // The result of `GetXMLGamingTable` is not checked, so true is returned whenever the method
      // completes.
      return true;
    } // DefaultGamingTableXml

  } // class GamingTableDesign


} // namespace WELVOLIA.Common
