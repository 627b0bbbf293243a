/*
 * Describes the printer devices found on the machine and filters lists of them. TitoPrinterItem
 * holds one device's identifiers and port data, and renders them as one "Name: value" line each.
 * TitoPrinterList is a List of these items. Its Connected, FilterVendorId and FilterProductId
 * methods each return a new list of the matching items in their original order, so calls can be
 * chained without changing the source list. Its ToString wraps each item's text in numbered
 * XML-like tags.
 */
using System;
using System.Text;
using System.Collections.Generic;

// Ticket Printers
namespace WELVOLIA.Common
{
  public class TitoPrinterItem
  {
    public String RegistryPath;
    public String VID;
    public String PID;
    public Int32  PortNumber;
    public String PortName;
    public String SerialNumber;
    /// <summary>
    /// The finder sets this true only for a USB base name with a non-negative port number and no
    /// recyclable mark; the class itself stores it without checks.
    /// </summary>
    public Boolean Connected;
    public String PortDescription;
    public String BaseName;
    public Int32 InterfaceNumber;
    public String DevicePath;

    public override String ToString()
    {
      StringBuilder _description;

      _description = new StringBuilder();

      _description.AppendLine("BaseName:        " + this.BaseName);
      _description.AppendLine("Connected:       " + this.Connected.ToString());
      _description.AppendLine("DevicePath:      " + this.DevicePath);
      _description.AppendLine("InterfaceNumber: " + this.InterfaceNumber.ToString());
      _description.AppendLine("PID:             " + this.PID);
      _description.AppendLine("VID:             " + this.VID);
      _description.AppendLine("PortDescription: " + this.PortDescription);
      _description.AppendLine("PortName:        " + this.PortName);
      _description.AppendLine("PortNumber:      " + this.PortNumber.ToString());
      _description.AppendLine("RegistryPath:    " + this.RegistryPath);
      _description.AppendLine("SerialNumber:    " + this.SerialNumber);

      return _description.ToString();
    }
  }

  public class TitoPrinterList : List<TitoPrinterItem>
  {
    public TitoPrinterList Connected()
    {
      TitoPrinterList _connected_printers;
      // The new list holds references to the same item objects, so changing an item through either
      // list changes it in both.
      _connected_printers = new TitoPrinterList();

      foreach (TitoPrinterItem _printer in this)
      {
        if (_printer.Connected)
        {
          _connected_printers.Add(_printer);
        }
      }

      return _connected_printers;
    }

    public TitoPrinterList FilterVendorId(String VID)
    {
      TitoPrinterList _printers;

      _printers = new TitoPrinterList();

      foreach (TitoPrinterItem _printer in this)
      {
        // String == is an ordinal, case-sensitive comparison, so the ID passed must match the
        // stored case; the finder stores uppercase IDs such as "0613".
        if (_printer.VID == VID)
        {
          _printers.Add(_printer);
        }
      }

      return _printers;
    }

    public TitoPrinterList FilterProductId(String PID)
    {
      TitoPrinterList _printers;

      _printers = new TitoPrinterList();

      foreach (TitoPrinterItem _printer in this)
      {
        if (_printer.PID == PID)
        {
          _printers.Add(_printer);
        }
      }

      return _printers;
    }

    public override String ToString()
    {
      StringBuilder _description;
      int i = 0;

      _description = new StringBuilder();

      _description.AppendLine("<TitoPrinters>");
      foreach (TitoPrinterItem _printer in this)
      {
        // i starts at 0, so the first item gets Index="0"; an empty list yields only the opening
        // and closing tags.
        _description.AppendLine(String.Format("<TitoPrinter Index=\"{0}\">", i++));
        _description.AppendLine(_printer.ToString());
        _description.AppendLine("</TitoPrinter>");
      }
      _description.AppendLine("</TitoPrinters>");

      return _description.ToString();
    }
  }
}
