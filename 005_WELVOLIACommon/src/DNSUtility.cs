using System;
using System.Net;
using System.Net.Sockets;
using WELVOLIA.Common;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static helpers that pick one address of the local host by resolving the machine's own host
  /// name through DNS.
  /// </summary>
  public class DNSUtility
  {
    /// <summary>
    /// Returns the first IPv4 address that is not loopback, in the order DNS lists them.
    /// </summary>
    public static IPAddress GetFirstIP()
    {
      foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
      {
        if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
        {
          return ip;
        }
      }

      return IPAddress.None;
    }

    /// <summary>
    /// Gets an IP Address with private class
    /// </summary>
    /// <returns></returns>
    public static String GetPrivateIPAddress()
    {
      IPAddress[] _addresses;

      //Getting address List
      _addresses = Dns.GetHostAddresses(Dns.GetHostName());
      {
        //Loop trought ip Addresses
        for (Int32 _as_index = _addresses.Length - 1; _as_index >= 0; _as_index--)
        {
          //Parse string
          String _str_address;
          // The list is walked from the end, so when several private addresses exist the last one
          // DNS listed is the one returned.
          _str_address = _addresses[_as_index].ToString();

          //Split
          String[] _str_addr_array;
          Int32 _second_octet;

          // IPv6 text has no dots, so the split yields one element that never equals "10", "172"
          // or "192"; index [1] is read only after one of those matched, so IPv6 entries are
          // skipped without an out-of-range read.
          _str_addr_array = _str_address.Split('.');

          //Validate class
          // 0.0.0.0   RFC 822   127.0.[0-255].[0-255] 	      Addresses with this format are reserved for loopback. They send IP packets back to the same machine. On computers running Microsoft Windows, they are typically associated with localhost
          // 10.[0-255].[0-255].[0-255]   RFC1918 	            Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
          // 172.[16-31].[0-255].[0-255]  RFC1918 	            Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
          // 192.168.[0-255].[0-255]      RFC1918  	          Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
          // 169.254.0-255.0-255 [3]      Microsoft operating  these addresses are sometimes assigned by Ms Windows when failing to retrieve an IP address from a WINS server or DHCP server
          // 192.0.0.0                    RFC 2544  	          This is defined as a block for use as a benchmark network for testing - it is locally reachable though and is not translated with NAT
          // 198.18.0.0                   RFC 3330             This is defined as a block for use as a benchmark network for testing - it is locally reachable though and is not translated with NAT
          if (_str_addr_array[0] == "10" ||
              _str_addr_array[0] == "172" && Int32.TryParse(_str_addr_array[1], out _second_octet) && _second_octet >= 16 && _second_octet <= 31 ||
              _str_addr_array[0] == "192" && _str_addr_array[1] == "168")
          {
            return _str_address;
          }
        }
      }

      // Empty string, never null, when no address falls in the three private ranges.
      return "";
    } // GetPrivateIPAddress

    /// <summary>
    /// Gets a public IP Address
    /// </summary>
    /// <returns></returns>
    public static String GetPublicIPAddress()
    {
      // Unlike the private lookup, this walks forward and returns the first qualifying address.
      IPAddress[] _addresses;

      //Getting address List
      _addresses = Dns.GetHostAddresses(Dns.GetHostName());

      //Loop trought ip Addresses
      foreach (IPAddress _address in _addresses)
      {
        //Parse string
        String _str_address;
        _str_address = _address.ToString();

        //Split
        String[] _str_addr_array;
        Int32 _second_octet;

        // The address family test comes first in the condition, so IPv6 entries are rejected
        // before any octet index is read.
        _str_addr_array = _str_address.Split('.');

        //Validate class
        // 0.0.0.0   RFC 822   127.0.[0-255].[0-255] 	      Addresses with this format are reserved for loopback. They send IP packets back to the same machine. On computers running Microsoft Windows, they are typically associated with localhost
        // 10.[0-255].[0-255].[0-255]   RFC1918 	            Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
        // 172.[16-31].[0-255].[0-255]  RFC1918 	            Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
        // 192.168.[0-255].[0-255]      RFC1918  	          Networks of this form are intended to be used with private networks and are not directly reachable from the Internet.
        // 169.254.0-255.0-255 [3]      Microsoft operating  these addresses are sometimes assigned by Ms Windows when failing to retrieve an IP address from a WINS server or DHCP server
        // 192.0.0.0                    RFC 2544  	          This is defined as a block for use as a benchmark network for testing - it is locally reachable though and is not translated with NAT
        // 198.18.0.0                   RFC 3330             This is defined as a block for use as a benchmark network for testing - it is locally reachable though and is not translated with NAT
        if (_address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(_address) &&
            !(_str_addr_array[0] == "169" && _str_addr_array[1] == "254") &&
            _str_addr_array[0] != "10" &&
            !(_str_addr_array[0] == "172" && Int32.TryParse(_str_addr_array[1], out _second_octet) && _second_octet >= 16 && _second_octet <= 31) &&
            !(_str_addr_array[0] == "192" && _str_addr_array[1] == "168"))
        {
          // Excluded are loopback, 169.254.x.x and the three private ranges; every other IPv4
          // address is returned as public.
          return _str_address;
        }

      }

      // Empty string when only excluded or IPv6 addresses exist.
      return "";
    } // GetPublicIPAddress
  } // DNSUtility
}
