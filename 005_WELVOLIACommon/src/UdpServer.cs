/*
 * Runs a background thread that owns a UDP socket bound to the given port and hands each accepted
 * datagram to the subclass's ProcessDataReceived. The thread keeps one asynchronous receive open
 * at a time and waits on either the stop event or the receive's wait handle, then completes the
 * receive itself, so the async callback does nothing. Socket failures close the client and rebuild
 * it after 30 seconds, while a port already in use ends the process. Pause, Continue and Stop
 * drive two manual-reset events read by the thread, and Send replies through the same socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public abstract class UdpServer
  {
    private Encoding m_encoding = Encoding.UTF8;
    private int m_udp_port;
    /// <summary>
    /// Set by Stop and never reset, so after Stop the listener loops exit and do not resume.
    /// </summary>
    private readonly ManualResetEvent m_ev_stop = new ManualResetEvent(false);
    /// <summary>
    /// Signalled means running. Pause resets it, and DataReceivedCallback drops datagrams while it
    /// is reset.
    /// </summary>
    private readonly ManualResetEvent m_ev_continue = new ManualResetEvent(true);
    private readonly Thread m_thread;
    /// <summary>
    /// Created by the listener thread and also used by Send, so Send does nothing until the socket
    /// exists.
    /// </summary>
    private UdpClient m_udp_client;
    private IAsyncResult m_iar_recv;

    public UdpServer(Int32 PortNumber)
    {
      m_udp_port = PortNumber;
      m_thread = new Thread(new ThreadStart(UDP_ListenerThread));
    } // UdpServer

    protected abstract void ProcessDataReceived(IPEndPoint RemoteIPEndPoint, Byte[] ReceivedData);

    /// <summary>
    /// The outer loop rebuilds the socket after any failure. The first pass starts immediately, and
    /// later ones wait 30 seconds, a wait that Stop cuts short.
    /// </summary>
    private void UDP_ListenerThread()
    {
      Int32 _sleep;

      _sleep = 0;
      Tools.GetTickCount();
      while (!StopRequested)
      {
        Sleep(_sleep);

        _sleep = 30000;

        try
        {
          m_udp_client = new UdpClient(m_udp_port);
          m_udp_client.EnableBroadcast = true;

          m_iar_recv = null;

          while (!StopRequested)
          {
            // Dummy exists only because BeginReceive needs a callback; completion is detected
            // through AsyncWaitHandle and finished on this thread.
            m_iar_recv = m_udp_client.BeginReceive(Dummy, null);
            // A false result means Stop was set. The loop condition then ends the inner loop, and
            // the finally closes the socket with the receive still pending.
            if (WaitForIncomingData(m_iar_recv))
            {
              ProcessIncomingData(m_iar_recv);
            }
          }
        }
        catch (SocketException _ex)
        {
          if (_ex.ErrorCode == 10048) // UDP Port already in use.
          {
            Log.Message("UDP Port " + m_udp_port + " already in use.");
            Log.Close();
            // Closes the log and exits the whole process with code 0 rather than retrying.
            System.Environment.Exit(0);
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        finally
        {
          if (m_udp_client != null)
          {
            try
            {
              m_udp_client.Close();
            }
            catch
            { }
          }
        }
      } // while
    } // UDP_ListenerThread

    /// <summary>
    /// Waits on the stop event instead of Thread.Sleep, so Stop interrupts the delay at once.
    /// </summary>
    private void Sleep(Int32 Timeout)
    {
      m_ev_stop.WaitOne(Timeout);
    } // Sleep

    private void Dummy(IAsyncResult IAR)
    {
    }

    private void ProcessIncomingData(IAsyncResult IAR)
    {
      IAsyncResult _iar;

      _iar = IAR;
      // Cleared before completing, so the field no longer refers to a finished receive.
      m_iar_recv = null;

      if (_iar != null)
      {
        DataReceivedCallback(_iar);
      }
    }

    private Boolean WaitForIncomingData(IAsyncResult IAR)
    {
      Int32 _index;

      // Index 0 is the stop event. When both handles are signalled, WaitAny reports the lowest
      // index, so stop wins and the datagram is left uncompleted.
      _index = WaitHandle.WaitAny(new WaitHandle[] { m_ev_stop, IAR.AsyncWaitHandle });
      if (_index == 1)
      {
        // Incoming data received...
        return true;
      }

      // Stop or any other...
      return false;
    }

    private Boolean WaitForContinue()
    {
      Int32 _index;

      _index = WaitHandle.WaitAny(new WaitHandle[] { m_ev_stop, m_ev_continue });
      if (_index == 1)
      {
        // Continue...
        return true;
      }
      // Stop or any other...
      return false;
    }

    protected Boolean StopRequested
    {
      get
      {
        // A zero-timeout wait tests the event without blocking.
        return m_ev_stop.WaitOne(0);
      }
    }

    protected Boolean Paused
    {
      get
      {
        return !m_ev_continue.WaitOne(0);
      }
    }

    protected Encoding Encoding
    {
      get
      {
        return m_encoding;
      }

      set
      {
        m_encoding = value;
      }
    }

    public void Pause()
    {
      m_ev_continue.Reset();
    }

    public void Continue()
    {
      m_ev_continue.Set();
    }

    public void Start()
    {
      m_thread.Start();
    } // Start

    /// <summary>
    /// Pauses first, so a datagram completing during shutdown is dropped instead of processed.
    /// </summary>
    public void Stop()
    {
      Pause();
      m_ev_stop.Set();
    } // Stop

    /// <summary>
    /// Encodes the text with the Encoding property and sends it from the listener's socket, so
    /// replies leave from the service port. Null targets and null or empty text are ignored, and
    /// errors are logged, not thrown.
    /// </summary>
    public void Send(IPEndPoint TargetIPEndPoint, String DataToSend)
    {
      Byte[] _bytes_to_send;

      if (TargetIPEndPoint == null)
      {
        return;
      }
      if (String.IsNullOrEmpty(DataToSend))
      {
        return;
      }

      try
      {
        // Convert caracter stream to bytes
        _bytes_to_send = Encoding.GetBytes(DataToSend);

        if (_bytes_to_send.Length == 0)
        {
          return;
        }

        if (m_udp_client != null)
        {
          m_udp_client.Send(_bytes_to_send, _bytes_to_send.Length, TargetIPEndPoint);
        }
      }
      catch (SocketException _ex_sock)
      {
        // Workaround to avoid "sendto reported an error. Code 10065"
        if (_ex_sock.ErrorCode == 10065)
        {
          // Silently ignore this error
          return;
        }

        Log.Exception(_ex_sock);
        Log.Warning("Send failed. WSAError=" + _ex_sock.ErrorCode.ToString()
                    + " TargetIP=" + TargetIPEndPoint.ToString());
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning("Send failed. TargetIP=" + TargetIPEndPoint.ToString());
      }
    } // Send

    /// <summary>
    /// Completes the receive, then applies the filters in order: paused, empty, no sender, loopback
    /// sender, then the optional address mask. Only datagrams that pass every filter reach
    /// ProcessDataReceived, and any exception discards the datagram.
    /// </summary>
    private void DataReceivedCallback(IAsyncResult AsyncResult)
    {
      IPEndPoint _ep;
      Byte[] _datagram;
      IPAddress _acceptableMask;

      _ep = null;
      _datagram = null;
      _acceptableMask = IPAddress.Parse("255.255.255.255");
      try
      {
        // EndReceive runs even while paused, so the pending receive is completed before the
        // datagram is dropped.
        _datagram = m_udp_client.EndReceive(AsyncResult, ref _ep);

        // If Paused --> silently ignore message
        if (Paused)
        {
          return;
        }

        if (_datagram == null)
        {
          return;
        }

        if (_datagram.Length == 0)
        {
          return;
        }

        if (_ep == null)
        {
          return;
        }

        IPAddress _address;

        _address = _ep.Address;

        if (IPAddress.IsLoopback(_address))
        {
          return;
        }

        Boolean _filter;

        _filter = false;

        try
        {
          String _filter_aux;

          _filter_aux = null;
          // Read anew for each datagram; when unset, _filter stays false and the all-ones default
          // mask is never applied.
          _filter_aux = Environment.GetEnvironmentVariable("DIRECTORY_SERVICE_IP_FILTER");

          if (_filter_aux != null)
          {
            _acceptableMask = IPAddress.Parse(_filter_aux);
            _filter = true;
          }
        }
        catch (Exception)
        {

        }

        if (_filter)
        {
          Byte[] _addressBytes;
          Byte[] _acceptableMaskBytes;
          IPAddress _filterAddress;

          _addressBytes = _address.GetAddressBytes();
          _acceptableMaskBytes = _acceptableMask.GetAddressBytes();

          for (int _i = 0; _i < _addressBytes.Length; _i++)
          {
            _acceptableMaskBytes[_i] = (Byte)(_acceptableMaskBytes[_i] & _addressBytes[_i]);
          }

          _filterAddress = new IPAddress(_acceptableMaskBytes);

          if (!_address.Equals(_filterAddress))
          {
            return;
          }
        }

        ProcessDataReceived(_ep, _datagram);
      }
      catch
      {
      }
    }
  }
}
