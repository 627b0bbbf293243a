/*
 * Inspects the local machine. GetNetInstalled compares the .NET Framework Release value in the
 * registry with NetValue, GetOperatingSystemIsCompatible accepts or rejects the Windows version
 * from Environment.OSVersion, and GetOperatingSystemInstalled formats a readable OS description
 * using the registry product name.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace WELVOLIA.Common.Helpers
{
  public class CheckOSHelper
  {
    public const String NetString = "4.8";
    public const Int32 NetValue = 528040;

    public CheckOSHelper()
    {
    }

    /// <summary>
    /// Returns NetString when Release is at least NetValue, and an empty string when it is lower or
    /// when the key or value is absent. It returns "?" when any exception occurs, for example when
    /// Release is not stored as an integer and the unboxing cast fails.
    /// </summary>
    public String GetNetInstalled()
    {
      RegistryKey ndpKey;
      int ver;

      try
      {
        using (ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
        {
          if (ndpKey != null && ndpKey.GetValue("Release") != null)
          {
            // Checking the version using >= enables forward compatibility.
            ver = (int)ndpKey.GetValue("Release");
            if (IsInstalled(ver))
              return NetString;
            else
              return "";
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

    private Boolean IsInstalled(Int32 version)
    {
      return (version >= NetValue);

    }

    public Boolean GetOperatingSystemIsCompatible()
    {
      var version = Environment.OSVersion;
      var v = version.Version;
      // Try to convert version revision number: Example Vista -->6.0.666.12   
      try
      {
        var test = Convert.ToInt32(v.Revision);
      }
      catch (Exception)
      {
      }

      // Only Win32NT platforms can pass. Major versions up to 5 fail; major 6 fails for minor 0,
      // and for minor 2 when the registry product name contains 8, and passes otherwise; majors
      // above 6 pass.
      if (version.Platform == PlatformID.Win32NT)
      {
        switch (v.Major)
        {
          case 1:
          case 2:
          case 3:
          case 4:
          case 5:
            return false;
          case 6:
            if (v.Minor == 0) return false;
            else if (v.Minor == 2 && GetOperatingSystemName().Contains("8")) return false;
            return true;
          default:
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Get the Operating System name from Windows Registry
    /// </summary>
    private String GetOperatingSystemName()
    {
      RegistryKey _os_registry_key;

      _os_registry_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
      if (_os_registry_key != null)
      {
        return (String)_os_registry_key.GetValue("ProductName");
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Yields "product (version) service pack"; any exception, such as denied registry access,
    /// returns "Require permission" instead.
    /// </summary>
    public String GetOperatingSystemInstalled()
    {
      try
      {
        var version = Environment.OSVersion;

        return String.Format("{0} ({1}) {2}", GetOperatingSystemName(), version.Version, version.ServicePack);
      }
      catch
      {
        return "Require permission";
      }
    }
  }
}
