/*
 * Picks the printer object: a null printer when asked for one, otherwise one chosen by the vendor
 * IDs of the printers found in the registry. Connected printers are searched first, then all
 * enumerated ones. In each pass, vendor "0613" is checked before "0F0F".
 */
using System;

using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class TitoPrinter_Selector
  {
    #region Public Methods
    public static ITitoPrinter FirstConnectedPrinter(Boolean useNullPrinter)
    {
      if (useNullPrinter)
      {
        return new TitoPrinter_Null();
      }

      TitoPrinterList _printers;
      TitoPrinterList _filtered_list;

      _printers = TitoPrinter_Finder.TitoPrinterFind();
      Log.Message("Found TITOPrinters: " + _printers.ToString());

      for (int i = 0; i < 2; i++) // 2 = 2 different filters (only connected, then all enumerated)
      {
        _filtered_list = (i == 0) ? _printers.Connected() : _printers;

        if (_filtered_list.FilterVendorId("0613").Count > 0)
        {
          Log.Message("TITO Printer Epic950 initialized.");

          return new TitoPrinter_Epic950();
        }


        if (_filtered_list.FilterVendorId("0F0F").Count > 0)
        {
          Log.Message("TITO Printer Nanoptix initialized.");

          return new TitoPrinter_Nanoptix();
        }
      }

      // Default value
      Log.Message("TITO Printer Default (Epic950) initialized.");
      // Reached when no printer matches either vendor ID in either pass, including when no printer
      // was found at all.
      return new TitoPrinter_Epic950();
    }
    #endregion  
  }
}
