/*
 * Locates the endpoint of a named service by trying three sources in turn. First comes a
 * configuration file of protocol=host:port lines. Next come environment variables or the IPv4 DNS
 * server addresses of active local adapters. Last is a UDP broadcast request answered by the
 * service. Subclasses supply the protocol name, ports, request datagram and response parsing. The
 * shared m_ip_index, seeded from the caller's iteration number on each QueryService call, picks
 * which candidate is returned, so callers passing successive numbers rotate through the known
 * addresses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bralavia.Logger;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Bralavia.Utilities;
using System.IO;
namespace WELVOLIA.Common
{
  public abstract class UDP_QueryService
  {

    /// <summary>
    /// Port the broadcast request is sent to.
    /// </summary>
    protected abstract Int32 RequestToPortNumber();
    protected abstract String ProtocolName();
    /// <summary>
    /// Port placed in endpoints built from environment variables or adapter addresses; file entries
    /// carry their own port.
    /// </summary>
    protected abstract Int32 ServicePortNumber();
    /// <summary>
    /// Builds the request for each broadcast attempt. It receives the bound local socket endpoint,
    /// which is where the reply is awaited.
    /// </summary>
    protected abstract Byte[] GetRequestDatagram(IPEndPoint UdpListener);
    /// <summary>
    /// Turns the reply datagram into the service endpoint. An exception here is logged and counts
    /// as a failed attempt, so the next retry follows.
    /// </summary>
    protected abstract IPEndPoint GetResponseIPEndPoint(Byte[] Response);

    private void DataReceivedCallback(IAsyncResult AsyncResult)
    {
    }

    /// <summary>
    /// Round-robin cursor shared by both lookup methods. Each pick increments it, and QueryService
    /// resets it from its iteration argument.
    /// </summary>
    private Int32 m_ip_index = 0;
    
    /// <summary>
    /// Returns null when nothing is found or on any exception.
    /// </summary>
    private IPEndPoint GetServiceIPEndPointFromDns()
    {
      try
      {
        String _dns;
        IPAddress _one_ip;
        List<IPAddress> _list_ips;

        #region ENVIROMENT VARIABLE

        try
        {
          // LKT_<protocol>_SERVER_IP takes priority over LKT_REMOTE_SERVER_IP. Either may hold a
          // host name or an address literal, since both go through Dns.GetHostAddresses.
          _dns = Environment.GetEnvironmentVariable("LKT_" + ProtocolName() + "_SERVER_IP");
          if (String.IsNullOrEmpty(_dns))
          {
            _dns = Environment.GetEnvironmentVariable("LKT_REMOTE_SERVER_IP");
          }

          if (!String.IsNullOrEmpty(_dns))
          {
            try
            {
              IPAddress[] _addresses;

              _addresses = Dns.GetHostAddresses(_dns);

              if (_addresses.Length == 0)
              {
                return null;
              }
              // Goes at most once round the list starting at m_ip_index, advancing the cursor each
              // step and returning the first IPv4 address. Example: with three addresses and index
              // 4 it tries entries 1, 2, 0.
              for (Int32 _i = 0; _i < _addresses.Length; _i++)
              {
                _one_ip = _addresses[m_ip_index % _addresses.Length];

                m_ip_index++;

                if (_one_ip.AddressFamily == AddressFamily.InterNetwork)
                {
                  return new IPEndPoint(_one_ip, ServicePortNumber());
                }
              }
            }
            catch { }

            // Once a variable is set, a failed resolution or a list with no IPv4 entry yields null
            // here rather than falling back to the adapters, so QueryService goes on to the
            // broadcast.
            return null;
          }
        }
        catch { }

        #endregion // ENVIROMENT VARIABLE

        #region GET ALL ACTIVE LOCAL INTERFACES

        _list_ips = new List<IPAddress>();

        // Repeats every second until at least one non-loopback adapter is up, so this call can
        // block indefinitely with no active network. The list only gains entries on the pass that
        // ends the loop.
        for (; ; )
        {
          Int32 _num_up;

          _num_up = 0;
          foreach (NetworkInterface _adapter in NetworkInterface.GetAllNetworkInterfaces())
          {
            if (_adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
              // Ignore loopback
              continue;
            }
            if (_adapter.OperationalStatus != OperationalStatus.Up)
            {
              // Ignore non-operational adapter
              continue;
            }

            _num_up++;

            // Takes the DNS server addresses configured on the adapter, not the adapter's own
            // addresses, as candidates.
            foreach (IPAddress _ip in _adapter.GetIPProperties().DnsAddresses)
            {
              if (_ip.AddressFamily == AddressFamily.InterNetwork)
              {
                _list_ips.Add(_ip);
              }
            }
          }

          // At least one interface must be UP
          if (_num_up > 0)
          {
            break;
          }

          Thread.Sleep(1000);
        }
        #endregion // GET ALL ACTIVE LOCAL INTERFACES

        if (_list_ips.Count == 0)
        {
          return null;
        }

        // Example: two candidates and index 3 give entry 1.
        _one_ip = _list_ips[m_ip_index % _list_ips.Count];

        m_ip_index++;

        return new IPEndPoint(_one_ip, ServicePortNumber());
      }
      catch
      { }

      return null;
    } // GetServiceIPEndPointFromDns

    /// <summary>
    /// Endpoints for this protocol read from the file. Built on the first call that finds the file
    /// and not reloaded afterwards.
    /// </summary>
    private List<IPEndPoint> m_file_ip_end_point_list;


    /// <summary>
    /// Each line has the form PROTOCOL=host:port. Lines for other protocols, or that fail to split
    /// or parse, are skipped, and each IPv4 address the host resolves to becomes one entry. Returns
    /// null if the file is absent; an empty list makes the modulo throw, which the catch also turns
    /// into null.
    /// </summary>
    private IPEndPoint GetServiceIPEndPointFromFile()
    {
      try
      {
        if (m_file_ip_end_point_list == null)
        {

          // Checked only while no list is cached, so a file that appears later is still picked up.
          if (!File.Exists("CenterIpAddresses.cfg"))
          {
            return null;
          }

          String[] _lines;
          String _protocol;
          String _ip_address;
          String _port_string;

          Int32 _index;

          _lines = File.ReadAllLines("CenterIpAddresses.cfg");
          m_file_ip_end_point_list = new List<IPEndPoint>();


          foreach (String _line in _lines)
          {
            try
            {
              _protocol = "";
              _index = _line.IndexOf('=');
              _protocol = _line.Substring(0, _index);
              _ip_address = _line.Substring(1 + _index);

              if (ProtocolName() != _protocol)
              {
                continue;
              }
              // The text after '=' is split at the first ':' into the host, kept in _port_string,
              // and the port.
              _index = _ip_address.IndexOf(':');

              _port_string = _ip_address.Substring(0, _index);

              Int32 _port;

              _port = int.Parse(_ip_address.Substring(1 + _index));

              IPAddress[] _addresses;

              _addresses = Dns.GetHostAddresses(_port_string);

              if (_addresses.Length == 0)
              {
                continue;
              }


              for (Int32 _i = 0; _i < _addresses.Length; _i++)
              {
                IPAddress _one_ip;
                _one_ip = _addresses[_i];

                if (_one_ip.AddressFamily == AddressFamily.InterNetwork)
                {
                  IPEndPoint _ip;

                  _ip = new IPEndPoint(_one_ip, _port);
                  m_file_ip_end_point_list.Add(_ip);
                }
              }
            }
            catch { }

          }
        }

        IPEndPoint _end_point;

        _end_point = m_file_ip_end_point_list[m_ip_index % m_file_ip_end_point_list.Count];

        m_ip_index++;
        return _end_point;

      }
      catch
      {
      }


      return null;

    }
    /// <summary>
    /// Blocks until an endpoint is found or every source fails, returning null in that case. The
    /// broadcast makes three attempts, each waiting up to RequestPeriod milliseconds for a reply,
    /// with pauses of 1100 and 1200 ms before the second and third.
    /// </summary>
    public IPEndPoint QueryService(Int32 RequestPeriod, Int32 _idx_iteration)
    {
      UdpClient _udp_client;
      IPEndPoint _ep;
      Byte[] _request_datagram;
      Byte[] _response_datagram;
      IPEndPoint _response;
      IPAddress _broadcast_ip;
      Int32 _retries;
      String _env_var;

      _response = null;
      _udp_client = null;

      // Seeds the rotation, so for the same candidate list, iteration n picks entry n modulo the
      // list size.
      m_ip_index = _idx_iteration;

      try
      {
        try
        {
          _response = GetServiceIPEndPointFromFile();

          if (_response != null)
          {
            return _response;
          }
        }
        catch
        {
        }

        try
        {
          _response = GetServiceIPEndPointFromDns();

          if (_response != null)
          {
            return _response;
          }
        }
        catch
        {
        }

        _udp_client = new UdpClient();
        _udp_client.EnableBroadcast = true;
        _udp_client.Client.ReceiveTimeout = RequestPeriod;
        _udp_client.Client.SendTimeout = 1000; // 1 second
        // Binding to port 0 gets an ephemeral local port before LocalEndPoint is read for the
        // request.
        _udp_client.Client.Bind(new IPEndPoint(IPAddress.Any, 0));

        IPEndPoint _iep_local;
        IPAddress _bcast;

        _iep_local = (IPEndPoint)_udp_client.Client.LocalEndPoint;

        _bcast = IPAddress.Broadcast;

        try
        {
          _env_var = null;
          // LKT_BCAST_IP replaces the limited broadcast address; an unparsable value falls back to
          // 255.255.255.255.
          _env_var = Environment.GetEnvironmentVariable("LKT_BCAST_IP");

          if (_env_var != null)
          {
            _bcast = IPAddress.Parse(_env_var);
          }
        }
        catch
        {
          _bcast = IPAddress.Broadcast;
        }

        for (_retries = 0; _retries < 3; _retries++)
        {
          // Wait before each retry
          if (_retries > 0)
          {
            Thread.Sleep(1000 + (_retries * 100));
          }

          _request_datagram = GetRequestDatagram(_iep_local);

          _udp_client.Send(_request_datagram, _request_datagram.Length, new IPEndPoint(_bcast, RequestToPortNumber()));

          try
          {
            _ep = null;
            // The first datagram from any sender is taken as the reply; its source is not checked.
            _response_datagram = _udp_client.Receive(ref _ep);

            _response = GetResponseIPEndPoint(_response_datagram);

            // OK
            return _response;
          }
          catch (SocketException _s_ex)
          {
            //10060, "A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond"
            if (_s_ex.ErrorCode == 10060)
            {
              // A receive timeout goes straight to the next attempt without logging or the extra
              // 100 ms pause.
              continue;
            }

            Log.Exception(_s_ex);
            Thread.Sleep(100);
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
            Thread.Sleep(100);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Thread.Sleep(100);
      }
      finally
      {
        // Runs on every exit, including the early returns from the file and DNS lookups, where the
        // client is still null.
        if (_udp_client != null)
        {
          try
          {
            _udp_client.Client.Close();
          }
          catch
          { }

          try
          {
            _udp_client.Close();
          }
          catch
          { }

          _udp_client = null;
        }
      }

      // Still null when all three broadcast attempts failed.
      return _response;
    } // QueryService
  }
}
