/*
 * Runs a TLS-over-TCP server that accepts clients, authenticates each one on a worker pool and
 * reads their data asynchronously. In XML mode, it splits each client's text stream into
 * start-tag/end-tag messages and hands them to a virtual handler. An accepted socket is wrapped in
 * a SecureTcpClient and added to m_connections. AuthenticateTask then performs the TLS handshake,
 * starts the read loop and adds the client to clients. ReadCallback passes each chunk to
 * DataReceived, which in XML mode queues complete messages per client and signals a background
 * thread. That thread dispatches the messages to XmlMesageReceived and also closes idle
 * connections. A read or handshake failure removes the client from both lists and closes it.
 */
using System;
using System.Xml;
using System.Runtime;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Collections;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Policy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Work item queued by AuthenticateClient, so the blocking TLS handshake runs on the
  /// authentication pool instead of the accept callback.
  /// </summary>
  public class AuthenticateTask : Task
  {
    SecureTcpClient client;

    public AuthenticateTask(SecureTcpClient Client)
    {
      this.client = Client;
    }

    public override void Execute()
    {
      SecureTcpClient.SecureTcpClientAuthenticateServer(this.client);
    }
  }

  /// <summary>
  /// One accepted connection: it owns the TcpClient, its NetworkStream and the SslStream over it,
  /// the receive buffer, the undecoded-text buffer and the queue of complete XML messages.
  /// </summary>
  public class SecureTcpClient
  {
    /// <summary>
    /// Shared by all clients and incremented atomically in the constructor, so each connection gets
    /// a larger m_id than every earlier one; CloseOldSessions relies on that ordering.
    /// </summary>
    private static long m_sequence_id;  // unique ID for increasing the Session ID

    internal long m_id;          // id of connection
    internal SecureTcpServer m_server;
    /// <summary>
    /// Synchronized because XmlProcess enqueues on the read-callback thread while
    /// XmlMsgReceivedThread dequeues.
    /// </summary>
    internal Queue m_msg_rcvd = Queue.Synchronized(new Queue());
    /// <summary>
    /// Tick of the last read or write; TimeoutConnections closes the client once this is at least
    /// CONNECTION_TIMEOUT old.
    /// </summary>
    internal int m_tick_last_activity = Misc.GetTickCount();

    TcpClient m_tcp_client;
    NetworkStream m_tcp_stream;
    SslStream m_ssl_stream;
    internal byte[] m_rcv_buffer;

    IPEndPoint m_end_point;
    String m_friendly_name;      // Peer's Endpoint
    Int32 m_internal_id;         // Internal Peer's id
    internal Int64 m_session_id; // unique ID for identifying the Peer in the CashDesk
    internal TerminalTypes m_terminal_type;
    /// <summary>
    /// Guards the stream fields. Close nulls them under this lock, and ReadCallback, Send and the
    /// handshake test for null under it, so they never use a stream mid-close.
    /// </summary>
    private Object m_lock = new Object();
    /// <summary>
    /// Holds decoded text that has not yet formed a complete message, carried from one read to the
    /// next.
    /// </summary>
    StringBuilder m_str_builder = new StringBuilder();
    internal Decoder m_decoder;
    Int32 m_diff_datetime_milliseconds;

    public long UniqueID { get { return this.m_id; } }
    public String Identity
    {
      get { return m_friendly_name; }
      set
      {
        // Setting the same name does nothing; a real change is logged with the old and new names.
        if (m_friendly_name.Equals(value))
        {
          return;
        }

        NetLog.Add(NetEvent.IdentityChange, m_friendly_name, "from now on: " + value);
        m_friendly_name = value;
      }
    }

    public Int32 InternalId
    {
      get { return m_internal_id; }
      set
      {
        if (this.m_internal_id == value)
        {
          return;
        }

        this.m_internal_id = value;

        // A non-zero id closes every other listed client with the same id and a smaller m_id, so
        // the newest session for an id survives; assigning zero closes nothing.
        if (this.m_internal_id != 0 && m_server != null)
        {
          this.m_server.CloseOldSessions(m_internal_id, this.m_id);
        }
      }
    }

    public TerminalTypes TerminalType
    {
      get { return this.m_terminal_type; }
      set { m_terminal_type = value; }
    }

    public Boolean IsConnected
    {
      get
      {
        // Any exception from the socket is reported as not connected.
        try
        {
          if (this.m_tcp_client == null) return false;
          if (this.m_tcp_client.Client == null) return false;

          return this.m_tcp_client.Client.Connected;
        }
        catch
        {
          return false;
        }
      }
    }

    public long SessionId
    {
      get { return m_session_id; }
      set
      {
        if (m_session_id.Equals(value))
        {
          return;
        }

        m_session_id = value;
      }
    }

    /// <summary>
    /// Returns the whole accumulated text, not just the appended part.
    /// </summary>
    public String AppendString(String Value)
    {
      this.m_str_builder.Append(Value);
      return this.m_str_builder.ToString();
    }

    public String StringBuffer
    {
      get
      {
        return this.m_str_builder.ToString();
      }
      set
      {
        // The setter replaces the contents; XmlProcess stores the unconsumed tail here after each
        // read.
        this.m_str_builder.Length = 0;
        this.m_str_builder.Append(value);
      }
    }

    public IPEndPoint RemoteEndPoint
    {
      get
      {
        // Reads the live socket, so it cannot be used after Close has nulled m_tcp_client;
        // m_end_point keeps the address captured at construction.
        return (IPEndPoint)this.m_tcp_client.Client.RemoteEndPoint;
      }
    }
    public int DiffDatetimeMilliSeconds
    {
      get { return m_diff_datetime_milliseconds; }
      set { m_diff_datetime_milliseconds = value; }
    }

    internal SecureTcpClient(SecureTcpServer Server, TcpClient TcpClient)
    {
      this.m_id = Interlocked.Increment(ref m_sequence_id);
      this.m_server = Server;
      this.m_tcp_client = TcpClient;

      this.m_tcp_stream = m_tcp_client.GetStream();
      // false means closing the SslStream also closes the NetworkStream beneath it.
      this.m_ssl_stream = new SslStream(m_tcp_stream, false);
      this.m_server.SetKeepAlive(TcpClient);
      // Leaves Nagle's algorithm enabled.
      this.m_tcp_client.NoDelay = false;
      this.m_tcp_client.ReceiveTimeout = m_server.ReceiveTimeout;
      this.m_tcp_client.ReceiveBufferSize = m_server.ReceiveBufferSize;
      this.m_tcp_client.SendTimeout = m_server.SendTimeout;
      this.m_tcp_client.SendBufferSize = m_server.SendBufferSize;

      this.m_end_point = (IPEndPoint)this.m_tcp_client.Client.RemoteEndPoint;
      this.m_friendly_name = m_end_point.ToString();
      // The buffer is ApplicationBufferSize (8 * 1024), so one read delivers at most 8192 bytes.
      this.m_rcv_buffer = new byte[m_server.ApplicationBufferSize];
    }

    /// <summary>
    /// Only queues the handshake; reading starts after authentication succeeds.
    /// </summary>
    internal void Start()
    {
      // Support Authentication Completion in Thread Task
      m_server.AuthenticateClient(this);
    }

    private Int32 MaxToBeRead
    {
      get
      {
        return this.m_rcv_buffer.Length;
      }
    }

    /// <summary>
    /// BeginRead completion. On success it hands the bytes to the server and issues the next read
    /// with this same callback, so each client has at most one read outstanding.
    /// </summary>
    private static void ReadCallback(IAsyncResult AsyncResult)
    {
      SecureTcpClient _this = (SecureTcpClient)AsyncResult.AsyncState;
      int _recv_length;
      SecureTcpServer _server;

      _server = _this.m_server;
      _recv_length = 0;
      Boolean _disconnected;
      _disconnected = true;

      try
      {
        lock (_this.m_lock)
        {
          // A null stream means Close already ran; returning with _disconnected still true lets
          // the finally block do the list cleanup.
          if (_this.m_ssl_stream == null)
          {
            return;
          }

          // Read the first message from the connected client.
          _recv_length = _this.m_ssl_stream.EndRead(AsyncResult);
        }

        // Zero bytes means the peer closed the connection, and the cleanup below runs.
        if (_recv_length <= 0)
        {
          return;
        }

        _this.m_tick_last_activity = Misc.GetTickCount();
        // Runs outside the lock so other threads can Send or Close meanwhile. The next BeginRead
        // reuses the same buffer after this returns, so a handler must copy any bytes it keeps.
        _server.DataReceived(_this, _recv_length, _this.m_rcv_buffer);

        lock (_this.m_lock)
        {
          if (_this.m_ssl_stream == null)
          {
            return;
          }

          // Continue listening for clients.
          _this.m_ssl_stream.BeginRead(_this.m_rcv_buffer, 0, _this.MaxToBeRead, new AsyncCallback(ReadCallback), _this);

          // Set only once the next read is issued; every early return or exception leaves it true.
          _disconnected = false;
        }
      }
      catch
      {
        // Assume the tcp_stream has been disposed
      }
      finally
      {
        if (_disconnected)
        {
          _server.ClientDisconnected(_this);
          _server.Remove(_this);
          _this.Close();
        }
      }
    }

    /// <summary>
    /// Runs on a pool thread through AuthenticateTask, taking the client as Object.
    /// </summary>
    internal static void SecureTcpClientAuthenticateServer(Object SecureTcpClient)
    {
      SecureTcpClient _this = (SecureTcpClient)SecureTcpClient;
      SecureTcpServer _server = _this.m_server;
      SslStream _ssl_stream;
      Boolean _authenticated;

      lock (_this.m_lock)
      {
        // The stream is fetched under the lock, but the handshake below runs outside it, so a slow
        // handshake does not block Close.
        _ssl_stream = _this.m_ssl_stream;
      }

      _authenticated = false;
 
      try
      {
        if (_ssl_stream == null)
        {
          return;
        }

        // Presents the server certificate, requires no client certificate, allows TLS 1.0 to 1.2
        // and skips revocation checks. If m_certificate failed to load, this throws and the client
        // is dropped.
        _ssl_stream.AuthenticateAsServer(_server.m_certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);

        if (_ssl_stream.IsAuthenticated)
        {
          // Both stream timeouts are copied from the socket, 2 * 60 * 1000 ms each.
          _ssl_stream.ReadTimeout = _this.m_tcp_client.ReceiveTimeout;
          _ssl_stream.WriteTimeout = _this.m_tcp_client.SendTimeout;
          _ssl_stream.BeginRead(_this.m_rcv_buffer, 0, _this.MaxToBeRead, new AsyncCallback(ReadCallback), _this);

          // Only authenticated clients join clients, the list scanned by XmlMsgReceivedThread and
          // CloseOldSessions; m_connections already holds every accepted socket.
          _server.ClientConnected(_this);
          _authenticated = true;       
        }
      }
      catch
      {
      }
      finally
      {
        // Failure, an exception or an already-closed stream all land here.
        if (!_authenticated)
        {
          _server.ClientDisconnected(_this);
          _server.Remove(_this);
          _this.Close();
        }
      }
    }

    /// <summary>
    /// Always encodes as UTF-8, whatever encoding was given to SetXmlServerParameters.
    /// </summary>
    public Boolean Send(String Xml)
    {
      try
      {
        Byte[] _bytes_xml;
        _bytes_xml = System.Text.Encoding.UTF8.GetBytes(Xml);

        return this.Send(_bytes_xml, 0, _bytes_xml.Length);
      }
      catch
      {
      }

      return false;
    }

    protected internal Boolean Send(Byte[] Buffer, Int32 Offset, Int32 Count)
    {
      try
      {
        lock (this.m_lock)
        {
          if (this.m_ssl_stream == null)
          {
            return false;
          }
          // A synchronous write under the lock, so concurrent Sends cannot interleave their bytes;
          // it blocks for at most WriteTimeout.
          this.m_ssl_stream.Write(Buffer, Offset, Count);
          // A successful write also counts as activity for the idle timeout.
          this.m_tick_last_activity = Misc.GetTickCount();

          return true;
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Repeat calls do nothing, because each field is nulled after it is closed. Close does not
    /// touch the server lists: the pending read then completes, finds the stream null, and
    /// ReadCallback removes the client.
    /// </summary>
    internal void Close()
    {
      try
      {
        lock (this.m_lock)
        {
          if (m_ssl_stream != null)
          {
            m_ssl_stream.Close();
            m_ssl_stream.Dispose();
            m_ssl_stream = null;
          }

          if (m_tcp_stream != null)
          {
            m_tcp_stream.Close();
            m_tcp_stream.Dispose();
            m_tcp_stream = null;
          }

          if (m_tcp_client != null)
          {
            m_tcp_client.Close();
            m_tcp_client = null;
          }
        }
      }
      catch
      {
      }
    }
  } //end of class SecureTcpClient

  /// <summary>
  /// Base class for a TLS server: a subclass calls the protected constructor, optionally
  /// SetXmlServerParameters and SetKeepAliveParameters, then Start.
  /// </summary>
  public class SecureTcpServer
  {
    private const Int32 RCV_BUFFER_SIZE = 32 * 1024;
    private const Int32 SND_BUFFER_SIZE = 32 * 1024;
    private const Int32 APP_BUFFER_SIZE = 8 * 1024;
    /// <summary>
    /// 2 * 60 * 1000 = 120000 ms.
    /// </summary>
    private const Int32 RCV_TIMEOUT = 2 * 60 * 1000;
    private const Int32 SND_TIMEOUT = 2 * 60 * 1000;
    /// <summary>
    /// 180000 ms of inactivity before TimeoutConnections closes a connection.
    /// </summary>
    private const Int32 CONNECTION_TIMEOUT = 3 * 60 * 1000;

    internal TcpListener m_tcp_listener;
    /// <summary>
    /// Every accepted connection, authenticated or not; guarded by m_connections_lock.
    /// </summary>
    internal ArrayList m_connections;
    private ReaderWriterLock m_connections_lock;
    internal X509Certificate2 m_certificate;
    /// <summary>
    /// Only authenticated clients; guarded by clients_lock.
    /// </summary>
    ArrayList clients;
    ReaderWriterLock clients_lock;
    WorkerPool m_authenticate_pool;

    private Boolean m_xml_server = false;
    private Int32 m_last_connection_timeout_tick = Misc.GetTickCount();

    private String m_xml_str_tag = "";
    private String m_xml_end_tag = "";
    private Int32 m_xml_max_len;
    private Encoding m_xml_encoding;
    /// <summary>
    /// Set whenever a message is queued; it wakes XmlMsgReceivedThread.
    /// </summary>
    private AutoResetEvent m_xml_rcvd_event = new AutoResetEvent(false);

    public Int32 ReceiveBufferSize 
    {
      get 
      {
        return RCV_BUFFER_SIZE;
      } 
    }

    public Int32 SendBufferSize 
    {
      get
      {
        return SND_BUFFER_SIZE;
      }
    }

    public Int32 ApplicationBufferSize
    {
      get
      {
        return APP_BUFFER_SIZE;
      }
    }

    public Int32 ReceiveTimeout 
    {
      get
      {
        return RCV_TIMEOUT;
      }
    }

    public Int32 SendTimeout
    {
      get
      {
        return SND_TIMEOUT;
      }
    }

    /// <summary>
    /// Runs at most once every CONNECTION_TIMEOUT / 10 = 18000 ms and closes each connection idle
    /// for 180000 ms or more.
    /// </summary>
    private void TimeoutConnections()
    {
      SecureTcpClient _client;
      ArrayList _to_close;

      if (Misc.GetElapsedTicks(this.m_last_connection_timeout_tick) <= CONNECTION_TIMEOUT / 10) return;

      try
      {
        _to_close = new ArrayList();

        // Candidates are collected under the reader lock but closed after it is released. Their
        // ReadCallback cleanup then calls Remove, which needs the writer lock, and is not left
        // waiting on this scan.
        this.m_connections_lock.AcquireReaderLock(Timeout.Infinite);

        try
        {
          foreach (Object _object in this.m_connections)
          {
            _client = (SecureTcpClient)_object;

            if (Misc.GetElapsedTicks(_client.m_tick_last_activity) >= CONNECTION_TIMEOUT)
            {
              _to_close.Add(_client);
            }
          }
        }
        catch
        {
        }
        finally
        {
          this.m_connections_lock.ReleaseReaderLock();
        }

        foreach (Object _object in _to_close)
        {
          _client = (SecureTcpClient)_object;
          _client.Close();
        }

        _to_close.Clear();

      }
      catch 
      {
      }
      finally 
      {
        // Reset even after an exception, so the next scan waits another 18000 ms.
        this.m_last_connection_timeout_tick = Misc.GetTickCount();
      }
    }

    /// <summary>
    /// Closes the older sessions that share an internal id; removing them from the lists is left to
    /// their read callbacks.
    /// </summary>
    internal void CloseOldSessions(Int32 InternalId, Int64 UniqueID)
    {
      SecureTcpClient _client;
      ArrayList _to_close;

      _to_close = new ArrayList();

      try
      {
        this.clients_lock.AcquireReaderLock(Timeout.Infinite);

        foreach (Object _object in this.clients)
        {
          _client = (SecureTcpClient)_object;

          // If clients with m_id 3 and 7 both have InternalId 42, setting 42 on client 7 closes
          // client 3, while setting it on client 3 closes nothing. The caller itself, with m_id
          // equal to UniqueID, is never closed.
          if (_client.InternalId == InternalId
           && _client.m_id < UniqueID)
          {
            _to_close.Add(_client);
          }
        }
      }
      finally
      {
        this.clients_lock.ReleaseReaderLock();
      }

      foreach (Object _object in _to_close)
      {
        _client = (SecureTcpClient)_object;
        _client.Close();
      }
    }

    /// <summary>
    /// Background loop: each pass runs the idle check, then waits up to 1000 ms for a queued
    /// message.
    /// </summary>
    private void XmlMsgReceivedThread()
    {
      while (true)
      {
        try
        {
          TimeoutConnections();

          if (!m_xml_rcvd_event.WaitOne(1000 /* Milliseconds */))
          {
            continue;
          }

          String _msg;
          long _total_msgs = 0;

          this.clients_lock.AcquireReaderLock(Timeout.Infinite);

          try
          {
            // Dispatches at most one message per client per pass, so one busy client cannot hold
            // up the others.
            foreach (SecureTcpClient _stc in clients)
            {
              if (_stc.m_msg_rcvd.Count != 0)
              {
                try
                {
                  _msg = (String)_stc.m_msg_rcvd.Dequeue();
                  this.XmlMesageReceived(_stc, _msg);
                }
                catch (Exception _ex)
                {
                  // A throwing handler loses only that message; the loop continues with the next
                  // client.
                  Log.Exception(_ex);
                }

                // If client A had 3 queued messages, 2 remain after this pass, so the event is set
                // again and the next pass runs without waiting.
                _total_msgs += _stc.m_msg_rcvd.Count;
              }
            } // for
          }
          finally
          {
            this.clients_lock.ReleaseReaderLock();
          }

          if (_total_msgs > 0)
          {
            m_xml_rcvd_event.Set();
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    } // XmlMsgReceivedThread

    /// <summary>
    /// Switches on XML mode; until this is called, DataReceived discards incoming bytes.
    /// XmlMaxLength caps the unconsumed text XmlProcess may keep per client.
    /// </summary>
    protected void SetXmlServerParameters(String XmlStartTag, String XmlEndTag, Int32 XmlMaxLength, Encoding Encoding)
    {
      this.m_xml_server = true;

      this.m_xml_str_tag = XmlStartTag;
      this.m_xml_end_tag = XmlEndTag;
      this.m_xml_max_len = XmlMaxLength;
      this.m_xml_encoding = Encoding;
    }

    // Support Authentication Completion in Thread Task
    public void AuthenticateClient(SecureTcpClient Client)
    {
      // Returns at once; the handshake runs on the SSL-Auth worker pool.
      this.m_authenticate_pool.EnqueueTask(new AuthenticateTask(Client));
    }

    /// <summary>
    /// This list changes under clients_lock, exposed as m_clients_rw_lock; take its reader lock
    /// while enumerating.
    /// </summary>
    public ArrayList Clients
    {
      get
      {
        return clients;
      }
    }

    public ReaderWriterLock m_clients_rw_lock
    {
      get { return clients_lock; }
    }

    public Boolean IsConnected(SecureTcpClient SecureClient)
    {
      try
      {
        this.clients_lock.AcquireReaderLock(Timeout.Infinite);

        if (this.clients.Contains(SecureClient))
        {
          return SecureClient.IsConnected;
        }

        return false;
      }
      finally
      {
        this.clients_lock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// By default, bytes are used only in XML mode. The Data buffer is reused once this returns.
    /// </summary>
    public virtual void DataReceived(SecureTcpClient SecureClient, Int32 DataLength, byte[] Data)
    {
      if (this.m_xml_server)
      {
        this.XmlProcess(SecureClient, DataLength, Data);

        return;
      }
    }

    /// <summary>
    /// Called on XmlMsgReceivedThread, one message at a time, with the start and end tags included.
    /// </summary>
    public virtual void XmlMesageReceived(SecureTcpClient SecureClient, String XmlMessage)
    {
    }

    protected void XmlProcess(SecureTcpClient SecureTcpClient, Int32 DataLength, byte[] Data)
    {
      String _xml;
      Char[] _chars;

      // The client's decoder keeps the first bytes of a character split across two reads.
      if (SecureTcpClient.m_decoder == null)
      {
        SecureTcpClient.m_decoder = m_xml_encoding.GetDecoder();
      }
      _chars = new Char[SecureTcpClient.m_decoder.GetCharCount(Data, 0, DataLength)];
      SecureTcpClient.m_decoder.GetChars(Data, 0, DataLength, _chars, 0);
      _xml = SecureTcpClient.AppendString(new String(_chars));

      try
      {
        while (true)
        {
          int _start_pos;

          // With tags <m> and </m>, the buffer "xx<m>a</m><m>b" gives "<m>a</m>" on the first
          // pass. The second pass finds "<m>" at position 0 with no end tag, breaks, and keeps
          // "<m>b" for the next read.
          _start_pos = _xml.IndexOf(m_xml_str_tag);
          if (_start_pos < 0)
          {
            // With no start tag, the whole buffer is kept unchanged for the next read.
            return;
          }

          int _end_pos;
          int _callback_pos;

          _end_pos = _start_pos + m_xml_str_tag.Length;
          // The end tag is looked for only after the start tag.
          _callback_pos = _xml.IndexOf(m_xml_end_tag, _end_pos, _xml.Length - _end_pos);
          if (_callback_pos < 0)
          {
            // The start tag at position 0 means the message is incomplete, so the whole buffer
            // waits for more data.
            if (_start_pos <= 0)
            {
              break;
            }

            // The text before a later start tag is dropped, and the partial message is kept.
            _xml = _xml.Substring(_start_pos);

            return;
          }

          int _msg_end;
          String _msg;

          _msg_end = _callback_pos + m_xml_end_tag.Length;

          _msg = _xml.Substring(_start_pos, _msg_end - _start_pos);
          // Any text before the start tag is discarded together with the extracted message.
          _xml = _xml.Substring(_msg_end);

          SecureTcpClient.m_msg_rcvd.Enqueue(_msg);
          SecureTcpClient.m_server.m_xml_rcvd_event.Set();
        }
      }
      finally
      {
        // Counts characters: with a limit of 4096, a 5000-character leftover is logged and cleared
        // instead of being kept.
        if (_xml.Length >= m_xml_max_len)
        {
          Log.Warning("Message-OVERFLOW " + _xml.Length + " ---> " + _xml);
          _xml = "";
        }

        // Runs on every exit path, storing the unconsumed tail back into the client.
        SecureTcpClient.StringBuffer = _xml;
      }
    }

    public virtual void ClientConnected(SecureTcpClient SecureClient)
    {
      clients_lock.AcquireWriterLock(Timeout.Infinite);
      try
      {
        clients.Add(SecureClient);
      }
      finally
      {
        this.clients_lock.ReleaseWriterLock();
      }
    }

    /// <summary>
    /// ArrayList.Remove ignores an absent item, so both failure paths can call this for a client
    /// that never joined.
    /// </summary>
    public virtual void ClientDisconnected(SecureTcpClient SecureClient)
    {
      clients_lock.AcquireWriterLock(Timeout.Infinite);
      try
      {
        clients.Remove(SecureClient);
      }
      finally
      {
        this.clients_lock.ReleaseWriterLock();
      }
    }

    public IPEndPoint LocalEndpoint
    {
      get { return (IPEndPoint)m_tcp_listener.LocalEndpoint; }
    }

    /// <summary>
    /// Keep-alive is off unless SetKeepAliveParameters enables it. It applies only to sockets
    /// accepted afterwards, because the SecureTcpClient constructor calls SetKeepAlive.
    /// </summary>
    private uint m_keep_alive_time = 5000;
    private uint m_keep_alive_interval = 1000;
    private bool m_keep_alive_enabled = false;
    public void SetKeepAliveParameters(bool Enabled, uint KeepaLiveTime, uint KeepaLiveInterval)
    {
      m_keep_alive_enabled = Enabled;
      m_keep_alive_time = KeepaLiveTime;
      m_keep_alive_interval = KeepaLiveInterval;
    }

    public void SetKeepAlive(TcpClient TcpClient)
    {
      if (m_keep_alive_enabled)
      {
        TcpKeepAlive.SetKeepAliveValues(TcpClient.Client, true, m_keep_alive_time, m_keep_alive_interval);
      }
    }

    #region SERVER

    protected SecureTcpServer(IPEndPoint IPEndPoint)
    {
      this.m_tcp_listener = new TcpListener(IPEndPoint);
      this.m_connections = new ArrayList(100);
      this.m_connections_lock = new ReaderWriterLock();

      try
      {
        // Loaded from a path relative to the working directory; a failure is only logged and
        // leaves m_certificate null.
        this.m_certificate = new X509Certificate2("WCP_ServerCertificate.pfx", "<certificate-password>");
      }
      catch (Exception _ex)
      {
        Log.Error(" Security Certificate file was not found");
        Log.Exception(_ex);
      }

      clients = new ArrayList();
      clients_lock = new ReaderWriterLock();

      Int32 _worker_threads;

      // Defaults to 10 workers; SSL_WORKERS overrides this, and a non-numeric value makes TryParse
      // yield 0.
      _worker_threads = 10;
      if (Environment.GetEnvironmentVariable("SSL_WORKERS") != null)
      {
        Int32.TryParse(Environment.GetEnvironmentVariable("SSL_WORKERS"), out _worker_threads);
      }
      this.m_authenticate_pool = new WorkerPool("SSL-Auth", _worker_threads);

      Thread _xml_msg_rcvd_thread;

      // The dispatch thread starts here, before Start, and lives as long as the process as a
      // background thread.
      _xml_msg_rcvd_thread = new Thread(new ThreadStart(XmlMsgReceivedThread));
      _xml_msg_rcvd_thread.IsBackground = true;
      _xml_msg_rcvd_thread.Start();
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

        return;
      }
      NetLog.Add(NetEvent.ListenerStarted, m_tcp_listener.LocalEndpoint.ToString(), "");
      // One accept is outstanding at a time, and AcceptTcpClient re-arms it.
      m_tcp_listener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), this);
    }

    public void Stop()
    {
      try
      {
        // Stops listening first so no new clients arrive, then closes each connection; their read
        // callbacks remove them from the lists.
        this.m_tcp_listener.Stop();
        NetLog.Add(NetEvent.ListenerStopped, m_tcp_listener.LocalEndpoint.ToString(), "");

        this.m_connections_lock.AcquireReaderLock(Timeout.Infinite);
        try
        {
          foreach (SecureTcpClient _connection in this.m_connections)
          {
            _connection.Close();
          }
        }
        finally
        {
          this.m_connections_lock.ReleaseReaderLock();
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      finally
      {
        // With the listener null, a pending accept callback fails to re-arm and stops.
        this.m_tcp_listener = null;
      }
    }

    internal void Remove(SecureTcpClient SecureTcpClient)
    {
      this.m_connections_lock.AcquireWriterLock(Timeout.Infinite);
      try
      {
        this.m_connections.Remove(SecureTcpClient);
      }
      finally
      {
        this.m_connections_lock.ReleaseWriterLock();
      }
    }

    /// <summary>
    /// Accept completion: the connection joins m_connections before authentication, so Stop and the
    /// idle timeout cover it from the start.
    /// </summary>
    private static void AcceptTcpClient(IAsyncResult AsyncResult)
    {
      SecureTcpServer _this = (SecureTcpServer)AsyncResult.AsyncState;
      SecureTcpClient _ctc;
      TcpClient _tcp;

      try
      {
        _tcp = _this.m_tcp_listener.EndAcceptTcpClient(AsyncResult);
        _ctc = new SecureTcpClient(_this, _tcp);

        _this.m_connections_lock.AcquireWriterLock(Timeout.Infinite);
        try
        {
          _this.m_connections.Add(_ctc);
        }
        finally
        {
          _this.m_connections_lock.ReleaseWriterLock();
        }

        _ctc.Start();
      }
      catch (Exception _ex)
      {
        TcpListener _listener = _this.m_tcp_listener;
        if (_listener != null)
        {
          NetLog.Add(NetEvent.ListenerError, _listener.LocalEndpoint.ToString(), "");
        }
        Log.Exception(_ex);
      }
      finally
      {
        _tcp = null;
        _ctc = null;

        try
        {
          // Wait between Accepts.
          Int32 _tmp;
          _tmp = 0;
          // Optional pause in milliseconds before the next accept; unset, non-numeric or
          // non-positive values mean no delay, and "250" sleeps 250 ms on this callback thread.
          if (Environment.GetEnvironmentVariable("SSL_ACCEPT_DELAY") != null)
          {
            Int32.TryParse(Environment.GetEnvironmentVariable("SSL_ACCEPT_DELAY"), out _tmp);
          }

          if (_tmp > 0)
          {
            Thread.Sleep(_tmp);
          }
        }
        catch
        {
        }

        try
        {
          // Re-armed even after a failed accept, so one bad connection does not stop the listener.
          _this.m_tcp_listener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), _this);
        }
        catch
        {
          // Listener is stopped: no further accepts
        }
      }
    }

    #endregion
  } 
}
