/*
 * Reads the printer-class device interfaces listed under HKEY_LOCAL_MACHINE in the Windows
 * registry and builds a TitoPrinterItem for each USB-looking entry. A subkey is considered only if
 * its uppercased name contains both "VID" and "PID". It is kept only if it has a "#\Device
 * Parameters" subkey, whose values fill in the item's port data. If the class key is missing, the
 * result is an empty list rather than an error.
 */
using System;
using Microsoft.Win32;

namespace WELVOLIA.Common
{
  public class TitoPrinter_Finder
  {
    #region Constants

    private const String rkDeviceClasses = "SYSTEM\\CurrentControlSet\\Control\\DeviceClasses";
    private const String rkPrintersGUID = "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
    private const String rkPrinters = "SYSTEM\\CurrentControlSet\\Control\\DeviceClasses\\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";

    #endregion

    #region Public Methods

    public static TitoPrinterList TitoPrinterFind()
    {
      TitoPrinterList _found_printers;
      RegistryKey _print_class;

      _found_printers = new TitoPrinterList();

      _print_class = Registry.LocalMachine.OpenSubKey(rkPrinters, false);
      if (_print_class == null)
      {
        return _found_printers;
      }

      foreach (String _device_path in _print_class.GetSubKeyNames())
      {
        String _device_path_upper;

        // The uppercased copy is used for matching and for cutting out the VID and PID. DevicePath
        // is built from the name in its original case.
        _device_path_upper = _device_path.ToUpperInvariant();

        if (_device_path_upper.Contains("VID") && _device_path_upper.Contains("PID"))
        {
          RegistryKey _print_device;
          RegistryKey _print_device_params;

          _print_device = _print_class.OpenSubKey(_device_path, false);
          _print_device_params = _print_device.OpenSubKey("#\\Device Parameters");

          if (_print_device_params != null)
          {
            Boolean _recyclable;
            TitoPrinterItem _printer_item;

            _recyclable = false;
            _printer_item = new TitoPrinterItem();

            _printer_item.RegistryPath = _print_device.Name;
            _printer_item.DevicePath = _device_path.Replace(@"##?#USB", @"\\?\usb");
            // IndexOf finds the first "VID", and +4 skips "VID" plus one separator. For
            // "...VID_0613&PID_..." this gives "0613".
            _printer_item.VID = _device_path_upper.Substring(_device_path_upper.IndexOf("VID") + 4, 4);
            _printer_item.PID = _device_path_upper.Substring(_device_path_upper.IndexOf("PID") + 4, 4);
            _printer_item.PortNumber = -1;
            _printer_item.Connected = false;

            foreach (String _value_name in _print_device_params.GetValueNames())
            {
              // A value whose stored type does not match the cast is skipped here, and the field
              // keeps its earlier value.
              try
              {
                switch (_value_name)
                {
                  case "Base Name":
                    _printer_item.BaseName = (String)_print_device_params.GetValue(_value_name, "");
                    break;

                  case "Interface Number":
                    // A stored DWORD unboxes to Int32. The "0" default applies only if the value
                    // disappears between listing and reading.
                    _printer_item.InterfaceNumber = (Int32)_print_device_params.GetValue(_value_name, "0");
                    break;

                  case "Port Description":
                    _printer_item.PortDescription = (String)_print_device_params.GetValue(_value_name, "");
                    break;

                  case "Port Number":
                    _printer_item.PortNumber = (Int32)_print_device_params.GetValue(_value_name, "-1");
                    break;

                  case "recyclable":
                    _recyclable = true;
                    break;

                  case "Serial Number":
                    _printer_item.SerialNumber = (String)_print_device_params.GetValue(_value_name, "");
                    break;
                }
              }
              catch { }
            }

            // Example: BaseName "USB", PortNumber 1 and no "recyclable" value give Connected true
            // and PortName "USB001". With no "Port Number" value, PortNumber stays -1, so the item
            // is not connected and PortName is empty.
            _printer_item.Connected = (_printer_item.PortNumber >= 0) && (_printer_item.BaseName == "USB") && !_recyclable;
            _printer_item.PortName = _printer_item.PortNumber >= 0 ? _printer_item.BaseName + _printer_item.PortNumber.ToString("000") : String.Empty;

            // Items that are not connected are still added, so the selector's second pass can
            // consider them.
            _found_printers.Add(_printer_item);
          }
        }
      }

      return _found_printers;
    }

    #endregion
  }
}
