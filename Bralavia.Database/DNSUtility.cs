/*
 * Finds this host's own addresses by resolving its host name through DNS, then picks one address
 * by a rule that differs per method: the first non-loopback IPv4 address, the last address in a
 * private range, or the first IPv4 address outside the loopback, link-local and private ranges.
 * The methods share no state, and each one resolves the name again.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Bralavia.Database
{
  public class DNSUtility
  {
    public static IPAddress GetFirstIP()
    {
      IPAddress[] addresses;

      addresses = Dns.GetHostAddresses(Dns.GetHostName());

      foreach (IPAddress ip in addresses)
      {
        // Both enums name their IPv4 member "InterNetwork", so this string test keeps only IPv4
        // addresses and skips IPv6 ones.
        if (ip.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString() && !IPAddress.IsLoopback(ip))
        {
          return ip;
        }
      }

      // When nothing matches, the result is IPAddress.None, not null, so callers must compare
      // against that value.
      return IPAddress.None;
    }

    public static string GetPrivateIPAddress()
    {
      IPAddress[] addresses;
      string localIp;
      string[] ipTokens;
      int secondOctet;

      addresses = Dns.GetHostAddresses(Dns.GetHostName());
      // Walks the list from the end, so the last matching address wins. "172.16" to "172.31"
      // match.
      for (int i = addresses.Length - 1; i >= 0; i--)
      {
        localIp = addresses[i].ToString();
        // An IPv6 string has no dots, so it stays one token that never equals "10", "172" or
        // "192". Index 1 is then never read for it.
        ipTokens = localIp.Split('.');

        if (ipTokens[0] == "10" ||
            ipTokens[0] == "172" && int.TryParse(ipTokens[1], out secondOctet) && secondOctet >= 16 && secondOctet <= 31 ||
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
      int secondOctet;

      addresses = Dns.GetHostAddresses(Dns.GetHostName());
      // Returns the first IPv4 address that is not loopback, link-local (169.254) or in the listed
      // private prefixes.
      foreach (IPAddress addr in addresses)
      {
        localIp = addr.ToString();
        ipTokens = localIp.Split('.');

        // The family check runs first and && short-circuits, so the token tests, including
        // ipTokens[1], only run on dotted IPv4 strings.
        if (addr.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr) &&
            !(ipTokens[0] == "169" && ipTokens[1] == "254") &&
            ipTokens[0] != "10" &&
            !(ipTokens[0] == "172" && int.TryParse(ipTokens[1], out secondOctet) && secondOctet >= 16 && secondOctet <= 31) &&
            !(ipTokens[0] == "192" && ipTokens[1] == "168"))
        {
          return localIp;
        }
      }

      return "";
    }
  }
}
