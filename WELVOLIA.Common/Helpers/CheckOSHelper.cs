/*
 * Reports the installed runtime level and the operating system version, reading the Windows
 * registry and Environment.OSVersion. GetNetInstalled compares the Release value under the NDP v4
 * Full key with NetValue. GetOperatingSystemIsCompatible judges the NT version number and, for one
 * case, consults the registry product name from GetOperatingSystemName.
 * GetOperatingSystemInstalled formats that name with the version and service pack.
 */
using System;
using System.Linq;
using WELVOLIA.Common;
using Bralavia;
using Bralavia.Logger;
using System.Security.Principal;
using Microsoft.Win32;

namespace WELVOLIA.Common.Helpers
{
  public class CheckOSHelper
  {
    public const string NetString = "4.8";
    public const int NetValue = 528040;

    public CheckOSHelper()
    {

    }

    // Check the .NET versions available
    public string GetNetInstalled()
    {
      try
      {

        // Returns NetString when Release is at least NetValue. Returns an empty string when the
        // key or value is absent or lower, and "?" when reading the key or the int cast throws.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
        {
          if (key != null && key.GetValue("Release") != null)
          {
            if (IsInstalled((int)key.GetValue("Release")))
            {
              return NetString;
            }
            else
            {
              return "";
            }
          }
          else
          {
            return "";
          }
        }
      }
      catch
      {
        return "?";
      }
    }

    private bool IsInstalled(int version)
    {
      return (version >= NetValue);
    }

    // Check the OS version
    public Boolean GetOperatingSystemIsCompatible()
    {
      OperatingSystem _OS = Environment.OSVersion;
      Version _OSVersion = _OS.Version;
      Int32 _build;

      try
      {
        _build = (System.Convert.ToInt32(_OSVersion.Revision));
      }
      catch (System.Exception)
      {

      }

      // Non-NT platforms are incompatible. On NT, majors 1 to 5 and version 6.0 fail, other 6.x
      // versions pass except 6.2 whose product name contains "8", and 7 or above pass. Example:
      // 6.1 gives true.
      if (_OS.Platform == PlatformID.Win32NT)
      {
        switch (_OSVersion.Major)
        {
          case 1:
          case 2:
          case 3:
          case 4:
          case 5:
            return false;
          case 6:
            if (_OSVersion.Minor == 0)
            {
              return false;
            }
            else
            {
              // Compatibility Id for Windows 8.1 is 6.2.
              if (_OSVersion.Minor == 2 && GetOperatingSystemName().Contains("8"))
              {
                return false;
              }

              return true;
            }
          default:
            return true;
        }
      }

      return false;
    }

    private String GetOperatingSystemName()
    {
      RegistryKey _rk;
      String _product_name;

      // Returns the ProductName value, or an empty string when the key cannot be opened.
      _rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

      if (_rk != null)
      {
        _product_name = (String)_rk.GetValue(@"ProductName");

        return _product_name;
      }

      return "";
    }

    public String GetOperatingSystemInstalled()
    {
      try
      {
        OperatingSystem _os = System.Environment.OSVersion;
        String _osversion;

        _osversion = string.Format("{0} ({1}) {2}", GetOperatingSystemName(), _os.Version, _os.ServicePack);

        return _osversion;
      }
      catch
      {

        return ("Require permission");
      }
    }
  }
}
