/*
 * Reads machine identifiers through WMI: a volume serial number from a remote host or from a local
 * drive, the MAC address of the first active network adapter, a check for whether a given MAC
 * exists, and the first processor's ID. Each method runs its own query on its own and returns an
 * empty string (or false) when nothing matches.
 */
using System;
using System.Management;

using WELVOLIA.Common;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class GetInfo
  {
    public string GetHardDriveSerial()
    {
      ConnectionOptions _co = new ConnectionOptions();

      // Credentials come from the environment variables when they are set, and otherwise from the
      // literal defaults. Connect throws if the remote connection fails, and nothing here catches
      // it.
      _co.Username = Environment.GetEnvironmentVariable("BRALAVIA_WMI_USERNAME") ?? "YOUR_DOMAIN\\YOUR_USER";
      _co.Password = Environment.GetEnvironmentVariable("BRALAVIA_WMI_PASSWORD") ?? "YOUR_PASSWORD";
      
      ManagementScope _ms = new ManagementScope("\\\\wmi-host.example\\root\\cimv2",_co); 
      _ms.Connect();
      
      ManagementObjectSearcher _mosPhysical = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
      ManagementObjectSearcher _mosLogical = new ManagementObjectSearcher("SELECT * FROM win32_logicaldisk");
      _mosLogical.Scope = _ms;
      
      // Only the logical-disk searcher is bound to the remote scope. The first disk that reports a
      // serial wins.
      foreach (ManagementObject wmi_HD in _mosLogical.Get())
      {
        if (wmi_HD["VolumeSerialNumber"] != null)
        {
          return wmi_HD["VolumeSerialNumber"].ToString();
        }
      }

      return "";
    } // GetHardDriveSerial

    public string GetVolumeSerial(string strDriveLetter)
    {
      // Null or empty input falls back to drive C, which gives the local WMI path
      // win32_logicaldisk.deviceid="C:".
      if (strDriveLetter == "" || strDriveLetter == null) strDriveLetter = "C";

      ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
      disk.Get();
      return disk["VolumeSerialNumber"].ToString();
    } // GetVolumeSerial

    public string GetMACAddress()
    {
      try
      {
        //  Create instance of Network Into.
        ManagementObjectSearcher _objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");

        foreach (ManagementObject _objMO in _objMOS.Get())
        {
          // An adapter qualifies only when it has a MAC, an IP list and IPEnabled set to true.
          // Colons become hyphens, which is the form IsMACAddressPresent compares against.
          if (_objMO["MacAddress"] != null && _objMO["IPAddress"] != null && (Boolean)_objMO["IPEnabled"] && _objMO["MacAddress"] != null)
          {
            return _objMO["MacAddress"].ToString().Replace(":", "-");
          }
        }
      }
      catch(Exception ex)
      {
        Log.Exception(ex);
        Log.Error("GetMacAddress: not found.");
      }

      return "";
    } // GetMacAddress

    public Boolean IsMACAddressPresent(String MacToCheck)
    {
      //  Create instance of Network Into.
      ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");

      foreach (ManagementObject mo in mc.GetInstances())
      {
        try
        {
          // An adapter with no MAC throws here and is skipped by the empty catch. MacToCheck must
          // use hyphens and the same letter case to match.
          if (mo["MacAddress"].ToString().Replace(":", "-") == MacToCheck)
          {
            return true;
          }
        }
        catch
        {
        }
      }

      return false;
    } // IsMACAddressPresent

    public string GetCPUId()
    {
      string cpuInfo = string.Empty;
      string temp = string.Empty;
      ManagementClass mc = new ManagementClass("Win32_Processor");


      foreach (ManagementObject mo in mc.GetInstances())
      {
        // Only the first non-empty ProcessorId is kept. If there are no processors, the result
        // stays empty.
        if (cpuInfo == string.Empty)
        {
          // only return cpuInfo from first CPU
          cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
        }
      }

      return cpuInfo;
    } // GetCPUId
  } // GetInfo
}
