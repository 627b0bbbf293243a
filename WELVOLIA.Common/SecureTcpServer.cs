/*
 * Listens for TCP connections, wraps each in a SecureTcpClient and, for subclasses that set XML
 * parameters, cuts the received text into messages delivered through XmlMesageReceived. It keeps
 * two lists under separate reader-writer locks: m_connections holds every accepted client and
 * drives idle timeouts and Stop, while clients holds only clients that finished authentication and
 * drives message delivery, session replacement and IsConnected. Accepts chain themselves, each
 * callback queuing the next, and a background thread started by the constructor drains message
 * queues and checks timeouts. Keep-alive settings apply to clients accepted after they are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public class SecureTcpServer
  {
    internal TcpListener m_tcp_listener;
    internal System.Collections.ArrayList m_connections;
    private ReaderWriterLock m_connections_lock;
    internal X509Certificate2 m_certificate;
    /// <summary>
    /// Authenticated clients; the XML thread, CloseOldSessions and IsConnected read it under
    /// clients_lock, and ClientConnected and ClientDisconnected change it under the writer lock.
    /// </summary>
    private System.Collections.ArrayList clients;
    private ReaderWriterLock clients_lock;
    private WorkerPool m_authenticate_pool;

    private const Int32 RCV_BUFFER_SIZE = 32 * 1024;
    private const Int32 SND_BUFFER_SIZE = 32 * 1024;
    /// <summary>
    /// Size of each client's receive buffer, so one read delivers at most 8192 bytes; a longer
    /// message is rebuilt across reads by XmlProcess.
    /// </summary>
    private const Int32 APP_BUFFER_SIZE = 8 * 1024;
    private const Int32 RCV_TIMEOUT = 120 * 1000; //     2 min = 120 * 1000
    private const Int32 SND_TIMEOUT = 120 * 1000; //     2 min = 120 * 1000
    private const Int32 CONNECTION_TIMEOUT = 180 * 1000; //  3 min = 180 * 1000
    private Int32 m_last_connection_timeout_tick = Tools.GetTickCount();

    private String m_xml_str_tag = "";
    private String m_xml_end_tag = "";
    private Boolean m_xml_server = false;
    private Int32 m_xml_max_len = 0;
    private System.Text.Encoding m_xml_encoding = null;
    private AutoResetEvent m_xml_rcvd_event = new AutoResetEvent(false);

    private Boolean m_keep_alive_enabled = false;
    private UInt32 m_keep_alive_time = 5000;
    private UInt32 m_keep_alive_interval = 1000;

    private Boolean _useSSL;

    public Int32 ReceiveBufferSize
    {
      get { return RCV_BUFFER_SIZE; }
    }

    public Int32 SendBufferSize
    {
      get { return SND_BUFFER_SIZE; }
    }

    public Int32 ApplicationBufferSize
    {
      get { return APP_BUFFER_SIZE; }
    }

    public Int32 ReceiveTimeout
    {
      get { return RCV_TIMEOUT; }
    }

    public Int32 SendTimeout
    {
      get { return SND_TIMEOUT; }
    }

    private void TimeoutConnections()
    {
      ArrayList _to_delete;

      // The scan runs at most once per 18 s even though the XML thread calls this about every
      // second.
      if (Tools.GetElapsedTicks(m_last_connection_timeout_tick) <= 18 * 1000)
      {
        // 18 seconds
        return;
      }

      try
      {
        _to_delete = new ArrayList();

        m_connections_lock.AcquireReaderLock(-1);
        try
        {
          try
          {
            foreach (SecureTcpClient _connection in m_connections)
            {
              if (Tools.GetElapsedTicks(_connection.m_tick_last_activity) >= CONNECTION_TIMEOUT)
              {
                _to_delete.Add(_connection);
              }
            }
          }
          catch { }
        }
        finally
        {
          m_connections_lock.ReleaseReaderLock();
        }

        // Closing happens after the reader lock is released; Close only shuts the stream, and the
        // client's pending read then ends and removes it from both lists.
        foreach (SecureTcpClient _to_close in _to_delete)
        {
          _to_close.Close();
        }

        _to_delete.Clear();

        return;
      }
      catch
      {; }
      finally
      {
        m_last_connection_timeout_tick = Tools.GetTickCount();
      }
    }

    internal void CloseOldSessions(Int32 InternalId, Int64 UniqueID)
    {
      ArrayList _to_close;

      _to_close = new ArrayList();
      try
      {
        clients_lock.AcquireReaderLock(-1);

        foreach (SecureTcpClient _client in clients)
        {
          // Only older sessions (smaller m_id) with the same internal id are closed, so the client
          // that just set it is kept; closing happens outside the lock.
          if (_client.InternalId == InternalId && _client.m_id < UniqueID)
          {
            _to_close.Add(_client);
          }
        }
      }
      finally
      {
        clients_lock.ReleaseReaderLock();
      }

      foreach (SecureTcpClient _client in _to_close)
      {
        _client.Close();
      }
    }

    private void XmlMsgReceivedThread()
    {
      while (true)
      {
        try
        {
          // 1.- Do connection's Timeout verification
          TimeoutConnections();
          // 2.- Wait for Event
          if (!m_xml_rcvd_event.WaitOne(1000, false))
          {
            // Returning to the top at least once a second keeps the timeout check running when no
            // messages arrive.
            continue;
          }

          String _msg;
          Int64 _num_msgs;

          _num_msgs = 0;
          clients_lock.AcquireReaderLock(-1);

          try
          {
            // Each pass takes at most one message per client, so one busy client cannot hold back
            // the others; messages left in any queue are counted below.
            foreach (SecureTcpClient _client in clients)
            {
              if (_client.m_msg_rcvd.Count == 0)
              {
                continue;
              }

              try
              {
                _msg = (String)_client.m_msg_rcvd.Dequeue();

                XmlMesageReceived(_client, _msg);
              }
              catch (Exception _ex)
              {
                Log.Exception(_ex);
              }
              finally
              {
                _num_msgs += _client.m_msg_rcvd.Count;
              }
            }// foreach
          }
          finally
          {
            clients_lock.ReleaseReaderLock();
          }

          // Setting the event again when messages remain makes the next WaitOne return at once, so
          // the rest are handled on following passes without waiting for new data.
          if (_num_msgs > 0)
          {
            m_xml_rcvd_event.Set();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    }

    /// <summary>
    /// Turns on XML splitting in DataReceived; until a subclass calls this, received data is
    /// ignored. The start and end tags frame each message, and XmlMaxLength caps the unfinished
    /// text kept per client.
    /// </summary>
    protected void SetXmlServerParameters(String XmlStartTag, String XmlEndTag, Int32 XmlMaxLength, System.Text.Encoding Encoding)
    {
      m_xml_server = true;

      m_xml_str_tag = XmlStartTag;
      m_xml_end_tag = XmlEndTag;
      m_xml_max_len = XmlMaxLength;
      m_xml_encoding = Encoding;
    }

    public void AuthenticateClient(SecureTcpClient Client)
    {
      // Handshakes run on the pool (10 workers unless SSL_WORKERS is set) instead of on the accept
      // callback, so a slow client does not delay new accepts.
      m_authenticate_pool.EnqueueTask(new AuthenticateTask(Client));
    }

    public System.Collections.ArrayList Clients
    {
      get { return clients; }
    }

    /// <summary>
    /// Exposes the lock guarding Clients; the class itself reads Clients only while holding it.
    /// </summary>
    public System.Threading.ReaderWriterLock m_clients_rw_lock
    {
      get { return clients_lock; }
    }

    public Boolean IsConnected(WELVOLIA.Common.SecureTcpClient SecureClient)
    {
      try
      {
        clients_lock.AcquireReaderLock(-1);

        if (clients.Contains(SecureClient))
        {
          return SecureClient.IsConnected;
        }

        return false;
      }
      finally
      {
        clients_lock.ReleaseReaderLock();
      }
    }

    public virtual void DataReceived(SecureTcpClient SecureClient, Int32 DataLength, Byte[] Data)
    {
      if (m_xml_server)
      {
        XmlProcess(SecureClient, DataLength, Data);
        return;
      }
    }

    /// <summary>
    /// Default does nothing; it runs on the XML thread while the clients reader lock is held, so
    /// each message delays delivery to every other client until it returns.
    /// </summary>
    public virtual void XmlMesageReceived(SecureTcpClient SecureClient, String XmlMessage)
    {
    }

    protected void XmlProcess(SecureTcpClient SecureTcpClient, Int32 DataLength, Byte[] Data)
    {
      String _str;
      String _str_msg;
      Int32 _pos;
      Int32 _pos2;
      Int32 _len;
      Char[] _chars;

      // The client's decoder keeps the first bytes of a character split across two reads until the
      // next read brings the rest.
      if (SecureTcpClient.m_decoder == null)
      {
        SecureTcpClient.m_decoder = m_xml_encoding.GetDecoder();
      }
      _chars = new Char[SecureTcpClient.m_decoder.GetCharCount(Data, 0, DataLength)];
      SecureTcpClient.m_decoder.GetChars(Data, 0, DataLength, _chars, 0);
      _str = SecureTcpClient.AppendString(new String(_chars));

      try
      {
        while (true)
        {
          // Example with tags "<M>" and "</M>": buffer "ab<M>1</M><M>2" yields message "<M>1</M>"
          // with the leading "ab" dropped, then "<M>2" has no end tag and is kept for the next
          // read; text with no start tag at all is kept whole.
          _pos = _str.IndexOf(m_xml_str_tag);

          if (_pos < 0)
          {
            // Start tag not found
            return;
          }

          _pos2 = _pos + m_xml_str_tag.Length;

          _len = _str.IndexOf(m_xml_end_tag, _pos2, _str.Length - _pos2);

          if (_len < 0)
          {
            if (_pos > 0)
            {
              // Text before an unfinished message's start tag is dropped so the buffer begins at
              // that tag.
              _str = _str.Substring(_pos);
              _pos = 0;
            }

            // tag end not fond
            return;
          }

          _pos2 = _len + m_xml_end_tag.Length;
          _str_msg = _str.Substring(_pos, _pos2 - _pos);
          _str = _str.Substring(_pos2);

          // Each complete message is queued on the client and the event wakes the XML thread;
          // delivery happens there, not on this read thread.
          SecureTcpClient.m_msg_rcvd.Enqueue(_str_msg);
          SecureTcpClient.m_server.m_xml_rcvd_event.Set();
        }// while

      }
      finally
      {
        // Runs on every exit, including the returns inside the loop: the leftover text becomes the
        // client's buffer, unless it has reached XmlMaxLength, in which case it is logged and
        // dropped.
        if (_str.Length >= m_xml_max_len)
        {
          Log.Warning("Message-OVERFLOW " + _str.Length + " ---> " + _str);
          _str = "";
        }

        SecureTcpClient.StringBuffer = _str;
      }

    }

    public virtual void ClientConnected(SecureTcpClient SecureClient)
    {
      clients_lock.AcquireWriterLock(-1);

      try
      {
        clients.Add(SecureClient);
      }
      finally
      {
        clients_lock.ReleaseWriterLock();
      }
    }

    public virtual void ClientDisconnected(SecureTcpClient SecureClient)
    {
      clients_lock.AcquireWriterLock(-1);

      try
      {
        clients.Remove(SecureClient);
      }
      finally
      {
        clients_lock.ReleaseWriterLock();
      }
    }

    public IPEndPoint LocalEndpoint
    {
      get
      {
        return (IPEndPoint)m_tcp_listener.LocalEndpoint;
      }
    }

    /// <summary>
    /// Affects only clients accepted after the call, since SetKeepAlive runs in each
    /// SecureTcpClient constructor.
    /// </summary>
    public void SetKeepAliveParameters(Boolean Enabled, UInt32 KeepaLiveTime, UInt32 KeepaLiveInterval)
    {
      m_keep_alive_enabled = Enabled;
      m_keep_alive_time = KeepaLiveTime;            // Default values: 5000 ms time keep-alive, 1000 ms interval
      m_keep_alive_interval = KeepaLiveInterval;
    }

    public void SetKeepAlive(TcpClient TcpClient)
    {
      if (m_keep_alive_enabled)
      {
        TcpKeepAlive.SetKeepAliveValues(TcpClient.Client, true, m_keep_alive_time, m_keep_alive_interval);
      }
    }

    protected SecureTcpServer(IPEndPoint IPEndPoint, Boolean useSSL = true)
    {
      Int32 _num_workers;

      _useSSL = useSSL;
      m_tcp_listener = new TcpListener(IPEndPoint);
      m_connections = new ArrayList(100);
      m_connections_lock = new ReaderWriterLock();
      try
      {
        // If the certificate can't be loaded the error is logged, m_certificate stays null and
        // construction goes on.
        m_certificate = new X509Certificate2("WCP_ServerCertificate.pfx", "<CERTIFICATE_PASSWORD>");
      }
      catch (Exception _ex)
      {
        Log.Error(" Security Certificate file was not found");
        Log.Exception(_ex);
      }

      clients = new System.Collections.ArrayList();
      clients_lock = new ReaderWriterLock();

      _num_workers = 10;
      if (System.Environment.GetEnvironmentVariable("SSL_WORKERS") != null)
      {
        Int32.TryParse(System.Environment.GetEnvironmentVariable("SSL_WORKERS"), out _num_workers);
      }

      m_authenticate_pool = new WorkerPool("SSL-Auth", _num_workers);

      // Thread that process XML received events
      Thread _xml_rcvd_thread = new System.Threading.Thread(XmlMsgReceivedThread);
      // Background thread, so it does not keep the process alive; it loops for the life of the
      // process.
      _xml_rcvd_thread.IsBackground = true;
      _xml_rcvd_thread.Start();
    }

    public void Start()
    {
      try
      {
        m_tcp_listener.Start();
      }
      catch (Exception _ex)
      {
        Log.Message(" Configuration file does not have a valid Vendor IP address.");
        Log.Exception(_ex);

        // If the listener can't start, the error is logged and no accept is queued.
        return;
      }

      NetLog.Add(NetEvent.Started, m_tcp_listener.LocalEndpoint.ToString(), "");
      // Only the first accept is queued here; each AcceptTcpClient call queues the next.
      m_tcp_listener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), this);
    }

    public void Stop()
    {
      try
      {
        m_tcp_listener.Stop();
        NetLog.Add(NetEvent.Stopped, m_tcp_listener.LocalEndpoint.ToString(), "");

        m_connections_lock.AcquireReaderLock(-1);

        try
        {
          foreach (SecureTcpClient _client in m_connections)
          {
            // Close only shuts each stream; removal from the lists is left to each client's read
            // callback.
            _client.Close();
          }
        }
        finally
        {
          m_connections_lock.ReleaseReaderLock();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        // After Stop, AcceptTcpClient still runs for the pending accept; it finds the listener
        // closed or null and queues no further accept.
        m_tcp_listener = null;
      }
    }

    internal void Remove(SecureTcpClient SecureTcpClient)
    {
      m_connections_lock.AcquireWriterLock(-1);

      try
      {
        m_connections.Remove(SecureTcpClient);
      }
      finally
      {
        m_connections_lock.ReleaseWriterLock();
      }
    }

    private static void AcceptTcpClient(IAsyncResult AsyncResult)
    {
      SecureTcpServer _secure_tcp_server;

      SecureTcpClient _secure_tcp_client;
      TcpClient _tcp_client;

      _secure_tcp_server = (SecureTcpServer)AsyncResult.AsyncState;
      _tcp_client = null;
      _secure_tcp_client = null;

      try
      {
        _tcp_client = _secure_tcp_server.m_tcp_listener.EndAcceptTcpClient(AsyncResult);
        _secure_tcp_client = new SecureTcpClient(_secure_tcp_server, _tcp_client, _secure_tcp_server._useSSL);

        // Add to the server internal list
        _secure_tcp_server.m_connections_lock.AcquireWriterLock(-1);
        try
        {
          // The client goes into m_connections at once, so timeouts and Stop cover it during
          // authentication; it joins clients only after authentication succeeds.
          _secure_tcp_server.m_connections.Add(_secure_tcp_client);
        }
        finally
        {
          _secure_tcp_server.m_connections_lock.ReleaseWriterLock();
        }

        _secure_tcp_client.Start();
      }
      catch (Exception _ex)
      {
        try
        {
          NetLog.Add(NetEvent.StartFailed, _secure_tcp_server.m_tcp_listener.LocalEndpoint.ToString(), "");
        }
        catch
        {
          // Listener is stopped (null, or its socket already closed by Stop)
        }
        Log.Exception(_ex);
      }
      finally
      {
        _tcp_client = null;
        _secure_tcp_client = null;

        try
        {
          Int32 _delay;

          _delay = 0;
          // SSL_ACCEPT_DELAY, in milliseconds, pauses this callback before the next accept is
          // queued, spacing out new connections; unset or non-positive means no pause.
          if (System.Environment.GetEnvironmentVariable("SSL_ACCEPT_DELAY") != null)
          {
            Int32.TryParse(System.Environment.GetEnvironmentVariable("SSL_ACCEPT_DELAY"), out _delay);
          }

          if (_delay > 0)
          {
            Thread.Sleep(_delay);
          }
        }
        catch
        { }

        try
        {
          // Re-arming in finally keeps accepting after a failed connection.
          _secure_tcp_server.m_tcp_listener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), _secure_tcp_server);
        }
        catch
        {
          // Listener is stopped: no further accepts
        }

        _secure_tcp_server = null;
      }
    }

  }
}
