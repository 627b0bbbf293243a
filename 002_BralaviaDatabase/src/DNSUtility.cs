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
      // Returns the first address outside the listed prefixes. A non-IPv4 address such as IPv6 has
      // no dots, so its single token passes the test and it can be returned.
      foreach (IPAddress addr in addresses)
      {
        localIp = addr.ToString();
        ipTokens = localIp.Split('.');

        if (ipTokens[0] != "10" &&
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
