/*
 * Reads hardware identifiers through WMI: a logical disk volume serial, a network adapter's MAC
 * address and the first processor's id, each returned as a string. The methods share no state.
 * GetHardDriveSerial queries a remote scope with credentials taken from environment variables, and
 * the others query the local machine.
 */
using System;
using System.Data.SqlClient;
using System.Management;
using Bralavia.Logger;

namespace Bralavia.CommonExtended
{
  public class GetInfo
  {

    /// <summary>
    /// Returns the serial of the first logical disk that reports one, or an empty string when none
    /// does; connection failures reach the caller.
    /// </summary>
    public string GetHardDriveSerial()
    {
      ConnectionOptions oConn = new ConnectionOptions();
      oConn.Username = Environment.GetEnvironmentVariable("BRALAVIA_WMI_USERNAME") ?? @"CORPDOMAIN\Administrator";
      oConn.Password = Environment.GetEnvironmentVariable("BRALAVIA_WMI_PASSWORD") ?? "<password>";
      ManagementScope oMs = new ManagementScope(@"\\wmi-host.example\root\cimv2", oConn);
      oMs.Connect();

      //Get logical HD serial no
      ManagementObjectSearcher oDriveSearcher = new ManagementObjectSearcher("SELECT * FROM win32_logicaldisk");
      oDriveSearcher.Scope = oMs;

      foreach (ManagementObject oDrive in oDriveSearcher.Get())
      {
        if (oDrive["VolumeSerialNumber"] != null)
        {
          return oDrive["VolumeSerialNumber"].ToString();
        }
      }

      return "";
    }

    public string GetVolumeSerial(string strDriveLetter)
    {
      // A null or empty letter falls back to drive C; the letter is given without a colon.
      if (strDriveLetter == "" || strDriveLetter == null) { strDriveLetter = "C"; }
      ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveLetter + @":""");
      disk.Get();
      return disk["VolumeSerialNumber"].ToString();
    }

    /// <summary>
    /// Takes the first adapter with a MAC, an IP address and IP enabled, and returns its MAC
    /// hyphenated, e.g. AA:BB:CC:DD:EE:FF becomes AA-BB-CC-DD-EE-FF. Failures are logged and give
    /// an empty string.
    /// </summary>
    public String GetMACAddress()
    {
      try
      {
        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
        foreach (ManagementObject q in searcher.Get())
        {
          if (q["MacAddress"] != null && q["IPAddress"] != null && (Boolean)q["IPEnabled"] == true && q["MacAddress"] != null)
          {
            return q["MacAddress"].ToString().Replace(":", "-");
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("GetMacAddress: not found.");
      }

      return "";
    }

    /// <summary>
    /// MacToCheck must use the hyphenated form and the comparison is case-sensitive; adapters
    /// without a MAC throw inside the try and are skipped.
    /// </summary>
    public bool IsMACAddressPresent(string MacToCheck)
    {
      ManagementClass objClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
      ManagementObjectCollection colInterfaces = objClass.GetInstances();
      foreach (ManagementObject objInterface in colInterfaces)
      {
        try
        {
          if (objInterface["MacAddress"].ToString().Replace(":", "-") == MacToCheck)
          {
            return true;
          }
        }
        catch { }
      }
      return false;
    }

    public string GetCPUId()
    {
      string cpuInfo = string.Empty;

      ManagementClass mc = new ManagementClass("Win32_Processor");
      ManagementObjectCollection moc = mc.GetInstances();

      foreach (ManagementObject mo in moc)
      {
        if (cpuInfo == string.Empty)
        {
          //Get only the first CPU's ID
          cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
        }
      }
      return cpuInfo;
    }
  }
}
