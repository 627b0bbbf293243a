using System;
using System.Net;
using System.Net.Sockets;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Helpers that pick a local IPv4 address of this machine by resolving its own host name.
  /// </summary>
  public class DNSUtility
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Read-out the first IP4 address
    // 
    // RETURNS: 
    //  IPAddress: If doesn't exist returns IPAddress.None
    //
    public static IPAddress GetFirstIP()
    {
      IPAddress[] _ip_address;

      _ip_address = Dns.GetHostAddresses(Dns.GetHostName());

      // The first IPv4 address in resolver order that is not loopback wins; IPv6 addresses are
      // skipped.
      foreach (IPAddress _ip in _ip_address)
      {
        if (_ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(_ip))
        {
          return _ip;
        }
      }

      return IPAddress.None;
    } // GetFirstIP

    //------------------------------------------------------------------------------
    // PURPOSE: Read-out the private IP address
    // 
    // RETURNS: 
    //  IP Address: String with IP Address if exists, else an empty string
    //
    public static String GetPrivateIPAddress()
    {
      IPAddress[] _ip_address;
      String[] _ip_str;
      String _str;
      Int32 _second_octet;

      _ip_address = Dns.GetHostAddresses(Dns.GetHostName());

      // Scans from the last address back to the first, so when several private addresses exist the
      // last one listed is returned.
      for (Int32 i = _ip_address.Length - 1; i >= 0; i--)
      {
        _str = _ip_address[i].ToString();
        _ip_str = _str.Split('.');
        // The check looks only at the first two octets, so "172.16.x.x" to "172.31.x.x" match.
        // An IPv6 address has no '.', so it never matches the first octet.
        if (_ip_str[0] == "10" || _ip_str[0] == "172" && Int32.TryParse(_ip_str[1], out _second_octet) && _second_octet >= 16 && _second_octet <= 31 || _ip_str[0] == "192" && _ip_str[1] == "168")
        {
          // Private IP Address
          return _str;
        }
      }

      return "";
    } // GetPrivateIPAddress

    //------------------------------------------------------------------------------
    // PURPOSE: Read-out the public IP address
    // 
    // RETURNS: 
    //  IP Address: String with IP Address if exists, else an empty string
    //
    public static String GetPublicIPAddress()
    {
      IPAddress[] _ip_address;
      String[] _ip_str;
      String _str;
      Int32 _second_octet;

      _ip_address = Dns.GetHostAddresses(Dns.GetHostName());

      foreach (IPAddress _ip in _ip_address)
      {
        _str = _ip.ToString();
        _ip_str = _str.Split('.');

        // The scan runs forward, so the first IPv4 address that is not loopback, link-local
        // (169.254) or private is returned.
        if (_ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(_ip) && (_ip_str[0] != "169" || _ip_str[1] != "254") &&
            _ip_str[0] != "10" && !(_ip_str[0] == "172" && Int32.TryParse(_ip_str[1], out _second_octet) && _second_octet >= 16 && _second_octet <= 31) && (_ip_str[0] != "192" || _ip_str[1] != "168"))
        {
          // Public IP Address
          return _str;
        }
      }

      return "";
    } // GetPublicIPAddress

  } // DNSUtility
}
