/*
 * Reads machine identifiers through WMI: a volume serial number from a remote host or from a local
 * drive, the MAC address of the first enabled network adapter, whether a given MAC is present, and
 * the first processor's ID. Each method builds its own WMI query and returns the first matching
 * value as a string. When nothing matches, it returns an empty string or false. The methods share
 * no state, so they can be called in any order.
 */
using System;
using System.Management;

namespace WELVOLIA.Common
{
	public class GetInfo
	{
    public string GetHardDriveSerial()
    {
      string _end_result = "";

      ConnectionOptions _conn_options = new ConnectionOptions();
      // Credentials come from environment variables, with fixed fallbacks when the variables are
      // unset.
      _conn_options.Username = Environment.GetEnvironmentVariable("BRALAVIA_WMI_USERNAME") ?? @"EXAMPLEDOMAIN\Administrator";
      _conn_options.Password = Environment.GetEnvironmentVariable("BRALAVIA_WMI_PASSWORD") ?? "<password>";

      ManagementScope _man_scope = new ManagementScope(@"\\wmihost.example\root\cimv2", _conn_options);
      // Connect opens the remote scope before the query runs; a connection or access failure
      // throws out of this method, since nothing here catches it.
      _man_scope.Connect();

      ManagementObjectSearcher _obj_search = new ManagementObjectSearcher("SELECT * FROM win32_logicaldisk");

      // assign the scope through the options associated with the network location
      _obj_search.Scope = _man_scope;

      // get the serial number
      foreach (ManagementObject _wmi_hd in _obj_search.Get())
      {
        // Disks whose serial is null are skipped, and the first disk in enumeration order that
        // reports one wins.
        if (_wmi_hd["VolumeSerialNumber"] != null)
        {
          return _wmi_hd["VolumeSerialNumber"].ToString();
        }
      }

      // Reached only when no disk reports a serial, so the caller gets an empty string.
      return _end_result;
    } // GetHardDriveSerial

		public string GetVolumeSerial(string strDriveLetter)
		{
			// Null or empty falls back to drive C, so the object path becomes deviceid="C:".
			if(strDriveLetter == "" || strDriveLetter == null)
				strDriveLetter = "C";

			ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
			disk.Get();
			return disk["VolumeSerialNumber"].ToString();
		}

    public string GetMACAddress()
    {
      try
      {
        ManagementObjectSearcher _obj_search = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
        foreach (ManagementObject _wmi_network in _obj_search.Get())
        {
          // An adapter qualifies only with a MAC, at least one IP address and IPEnabled true; the
          // first qualifying adapter in enumeration order wins.
          if (((_wmi_network["MacAddress"] != null)) && ((_wmi_network["IPAddress"] != null)) && ((bool)_wmi_network["IPEnabled"]) && ((_wmi_network["MacAddress"] != null)))
          {
            // Colons become dashes, so 00:1A:2B:3C:4D:5E is returned as 00-1A-2B-3C-4D-5E, the
            // form IsMACAddressPresent compares against.
            return _wmi_network["MacAddress"].ToString().Replace(":", "-");
          }
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        Log.Error("GetMacAddress: not found.");
      }

      // The empty string covers both no qualifying adapter and a failed query.
      return "";
    } // GetMACAddress

    public bool IsMACAddressPresent(string MacToCheck)
    {
      ManagementClass _mgmt_class = new ManagementClass("Win32_NetworkAdapterConfiguration");

      foreach (ManagementObject _wmi_network in _mgmt_class.GetInstances())
      {
        try
        {
          // Adapters without a MAC make ToString throw and the catch skips them; the comparison is
          // exact and case-sensitive against the dash-separated form.
          if (_wmi_network["MacAddress"].ToString().Replace(":", "-") == MacToCheck)
          {
            return true;
          }
        }
        catch
        {
          continue;
        }
      }

      return false;
    } // IsMACAddressPresent

		
    public string GetCPUId()
    {
      string cpuInfo =string.Empty;

      ManagementClass mc = new ManagementClass
        ("Win32_Processor");

      // Later processors are still enumerated but ignored once cpuInfo is set.
      foreach (ManagementObject mo in mc.GetInstances())
      {
        if (cpuInfo == string.Empty)
        {// only return cpuInfo from first CPU
          cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
        }
      }

      return cpuInfo;
    }
	}
}
