using System;
using System.Net;
using System.Net.Sockets;

namespace Bralavia.Database
{
  /// <summary>
  /// Helpers that pick a local IPv4 address from the addresses the host name resolves to.
  /// </summary>
  public class DNSUtility
  {
    public static IPAddress GetFirstIP()
    {
      IPAddress[] addresses;

      // Returns the first non-loopback IPv4 address in resolver order, or IPAddress.None if there
      // is none.
      addresses = Dns.GetHostAddresses(Dns.GetHostName());

      foreach (IPAddress ip in addresses)
      {
        if (ip.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString() && !IPAddress.IsLoopback(ip))
        {
          return ip;
        }
      }

      return IPAddress.None;
    }

    public static string GetPrivateIPAddress()
    {
      IPAddress[] addresses;
      string localIp;
      string[] ipTokens;

      addresses = Dns.GetHostAddresses(Dns.GetHostName());
      // Walks the list from the end, so the last matching address wins. The checks compare text
      // tokens, so "172.16" matches but "172.17" does not.
      for (int i = addresses.Length - 1; i >= 0; i--)
      {
        localIp = addresses[i].ToString();
        ipTokens = localIp.Split('.');

        if (ipTokens[0] == "10" ||
            ipTokens[0] == "172" && ipTokens[1] == "16"  ||
            ipTokens[0] == "192" && ipTokens[1] == "168")
        {
          return localIp;
        }
      }

      return "";
    }
    
    public static string GetPublicIPAddress()
    {
      IPAddress[] addresses;
      string localIp;
      string[] ipTokens;

      addresses = Dns.GetHostAddresses(Dns.GetHostName());
      // Returns the first IPv4 address that is not loopback, link-local (169.254) or in the listed
      // private prefixes.
      foreach (IPAddress addr in addresses)
      {
        localIp = addr.ToString();
        ipTokens = localIp.Split('.');

        if (addr.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr) &&
            !(ipTokens[0] == "169" && ipTokens[1] == "254") &&
            ipTokens[0] != "10" &&
            !(ipTokens[0] == "172" && ipTokens[1] == "16") &&
            !(ipTokens[0] == "192" && ipTokens[1] == "168"))
        {
          return localIp;
        }
      }

      return "";
    }
  }
}
