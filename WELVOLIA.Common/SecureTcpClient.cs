/*
 * Wraps one accepted TCP connection, optionally over TLS, for the server that owns it. The
 * server's accept callback builds it and calls Start, which queues authentication on a worker
 * pool; once the stream is ready the client is added to the server's clients list and a chain of
 * asynchronous reads begins, each read handing bytes to the server and then starting the next.
 * m_lock guards the stream shared by reads, Send and Close, and a read that fails or reaches end
 * of stream unregisters and closes the client. Close only shuts the stream; the pending read then
 * ends and performs the unregistration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.IO;
using System.Linq;
using System.Collections;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public class SecureTcpClient
  {
    /// <summary>
    /// Shared counter for m_id: each new client takes the next value, starting at 1, so a larger id
    /// means a later connection; CloseOldSessions relies on this.
    /// </summary>
    private static long m_sequence_id;
    internal long m_id = 0;
    private object m_lock = new object();
    internal SecureTcpServer m_server = null;
    private TcpClient m_tcp_client;
    private Stream m_socket_stream;
    internal byte[] m_rcv_buffer;
    private System.Net.IPEndPoint m_end_point;
    private string m_friendly_name;
    private int m_internal_id = 0;
    internal long m_session_id = 0;
    internal TerminalTypes m_terminal_type = TerminalTypes.UNKNOWN;
    private StringBuilder m_str_builder = new StringBuilder();
    internal Decoder m_decoder = null;
    private int m_diff_datetime_milliseconds;
    /// <summary>
    /// Complete messages queued by XmlProcess on the read thread and dequeued by the server's XML
    /// thread; the synchronized wrapper lets both threads use it.
    /// </summary>
    internal System.Collections.Queue m_msg_rcvd = Queue.Synchronized(new Queue());
    /// <summary>
    /// Tick of the last read or successful send; the server closes the client once 180000 ms pass
    /// without either.
    /// </summary>
    internal int m_tick_last_activity = Tools.GetTickCount();
    internal int _numSessions;

    public long UniqueID
    {
      get { return m_id; }
    }

    public string Identity
    {
      get { return m_friendly_name; }
      set
      {
        if (m_friendly_name.Equals(value))
        {
          return;
        }

        // Logs the old and new name together before switching; setting the same name logs nothing.
        NetLog.Add(NetEvent.Authenticated, m_friendly_name, "from now on: " + value);

        m_friendly_name = value;
      }
    }

    public int InternalId
    {
      get { return m_internal_id; }
      set
      {
        if (m_internal_id == value)
        {
          return;
        }

        m_internal_id = value;

        // A nonzero id makes the server close every other registered client with the same id and a
        // smaller m_id, so only the newest session for that id stays open.
        if (m_internal_id != 0 && m_server != null)
        {
          m_server.CloseOldSessions(m_internal_id, m_id);
        }
      }
    }

    public TerminalTypes TerminalType
    {
      get { return m_terminal_type; }
      set
      {
        m_terminal_type = value;
      }
    }

    public Boolean IsConnected
    {
      get
      {
        try
        {
          if (m_tcp_client == null)
          {
            return false;
          }

          if (m_tcp_client.Client == null)
          {
            return false;
          }

          return m_tcp_client.Client.Connected;
        }
        catch
        {
          return false;
        }
      }
    }

    public long SessionId
    {
      get
      {
        return m_session_id;
      }
      set
      {
        if (m_session_id.Equals(value))
        {
          return;
        }

        m_session_id = value;
      }
    }

    public int SessionNumber
    {
      get { return _numSessions; }
      set { _numSessions = value; }
    }

    public string AppendString(string Value)
    {
      // Appends to the per-client text buffer and returns all text accumulated so far; XmlProcess
      // splits messages from this and writes the remainder back through StringBuffer.
      m_str_builder.Append(Value);

      return m_str_builder.ToString();
    }

    public string StringBuffer
    {
      get
      {
        return m_str_builder.ToString();
      }
      set
      {
        m_str_builder.Length = 0;
        m_str_builder.Append(value);
      }
    }

    public System.Net.IPEndPoint RemoteEndPoint
    {
      get { return (IPEndPoint)m_tcp_client.Client.RemoteEndPoint; }
    }

    public int DiffDatetimeMilliSeconds
    {
      get { return m_diff_datetime_milliseconds; }
      set { m_diff_datetime_milliseconds = value; }
    }

    public event SerializeEvent OnSerialize;

    internal SecureTcpClient(SecureTcpServer Server, TcpClient TcpClient, Boolean useSSL = true)
    {
      // Initialize
      m_id = Interlocked.Increment(ref m_sequence_id);
      m_server = Server;
      m_tcp_client = TcpClient;
      if (useSSL)
      {
        // The SslStream owns the network stream (leaveInnerStreamOpen is false), so closing it
        // also closes the socket stream; it is not authenticated until GetReadableStream runs.
        m_socket_stream = new SslStream(m_tcp_client.GetStream(), false);
      }
      else
      {
        m_socket_stream = m_tcp_client.GetStream();
      }
      

      // Server configures TcpClient properties 
      m_server.SetKeepAlive(TcpClient);
      m_tcp_client.NoDelay = false;              // keeps the Nagle algorithm enabled
      m_tcp_client.ReceiveTimeout = m_server.ReceiveTimeout;
      m_tcp_client.ReceiveBufferSize = m_server.ReceiveBufferSize;
      m_tcp_client.SendTimeout = m_server.SendTimeout;
      m_tcp_client.SendBufferSize = m_server.SendBufferSize;

      // Get Friendly name
      m_end_point = (IPEndPoint)m_tcp_client.Client.RemoteEndPoint;
      m_friendly_name = m_end_point.ToString();

      // One receive buffer of 8192 bytes, reused by every read of this client.
      m_rcv_buffer = new Byte[m_server.ApplicationBufferSize];
      SessionNumber = 0;
    }

    internal void Start()
    {
      m_server.AuthenticateClient(this);
    }

    int MaxToBeRead
    {
      get
      {
        return m_rcv_buffer.Length;
      }
    }

    static void ReadCallback(IAsyncResult AsyncResult)
    {
      SecureTcpClient _secure_tcp_client;
      SecureTcpServer _secure_tcp_server;
      Int32 _bytes_read;
      bool _close_client;

      _secure_tcp_client = (SecureTcpClient)AsyncResult.AsyncState;
      _secure_tcp_server = _secure_tcp_client.m_server;
      _bytes_read = 0;
      _close_client = true;

      try
      {
        // Required because the connection can be closed by the client
        lock (_secure_tcp_client.m_lock)
        {
          if (_secure_tcp_client.m_socket_stream == null)
          {
            return;
          }

          _bytes_read = _secure_tcp_client.m_socket_stream.EndRead(AsyncResult);
        }

        // Zero bytes means the peer ended the stream; returning leaves _close_client true, so the
        // finally block unregisters and closes the client.
        if (_bytes_read <= 0)
        {
          // Client closed connection
          return;
        }

        // Refresh last activy time
        _secure_tcp_client.m_tick_last_activity = Tools.GetTickCount();

        // DataReceived runs synchronously before the next BeginRead, so it has finished with
        // m_rcv_buffer before the buffer is filled again.
        _secure_tcp_server.DataReceived(_secure_tcp_client, _bytes_read, _secure_tcp_client.m_rcv_buffer);

        // Required because the connection can be closed by the client or return from AsyncReadCallback
        lock (_secure_tcp_client.m_lock)
        {
          if (_secure_tcp_client.m_socket_stream == null)
          {
            return;
          }

          _secure_tcp_client.m_socket_stream.BeginRead(_secure_tcp_client.m_rcv_buffer, 0, _secure_tcp_client.MaxToBeRead, new AsyncCallback(ReadCallback), _secure_tcp_client);
          _close_client = false;
        }
      }
      catch
      {
        // Any exception also leaves _close_client true, so the client is torn down in finally.
        return;
      }
      finally
      {
        if (_close_client)
        {
          _secure_tcp_server.ClientDisconnected(_secure_tcp_client);
          _secure_tcp_server.Remove(_secure_tcp_client);
          _secure_tcp_client.Close();
        }
      }
    }

    /// <summary>
    /// Gets the client's stream, authenticating it as server when it is an SslStream.
    /// </summary>
    /// <param name="client"></param>
    /// <returns>null if failed.</returns>
    private static Stream GetReadableStream(SecureTcpClient client)
    {
      Stream _readable_stream;

      lock (client.m_lock)
      {
        _readable_stream = client.m_socket_stream;
      }

      // Server can understand ssl and non-ssl connections
      // Check types to use ssl
      if (_readable_stream != null)
      {
        // Types are compared exactly: a plain NetworkStream is returned as is, an SslStream is
        // authenticated first, and any other stream gives null.
        if (_readable_stream.GetType() == typeof(NetworkStream))
        {
          return _readable_stream;
        }

        // Server-side TLS handshake with the server's certificate, no client certificate and no
        // revocation check, accepting TLS 1.0 to 1.2; it blocks this worker until done and throws
        // on failure, which the caller treats as a failed connection.
        if (_readable_stream.GetType() == typeof(SslStream))
        {
          ((SslStream)_readable_stream).AuthenticateAsServer(client.m_server.m_certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);

          if (((SslStream)_readable_stream).IsAuthenticated)
          {
            return _readable_stream;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Runs on an authentication pool worker. It authenticates the stream, registers the client
    /// and only then starts the first read; any failure removes and closes it.
    /// </summary>
    internal static void SecureTcpClientAuthenticateServer(object SecureTcpClient)
    {
      SecureTcpClient _secure_tcp_client;
      SecureTcpServer _secure_tcp_server;
      Stream _readable_stream;
      Boolean _ok;

      _secure_tcp_client = (SecureTcpClient)SecureTcpClient;
      _secure_tcp_server = _secure_tcp_client.m_server;
      _ok = false;

      try
      {
        _readable_stream = GetReadableStream(_secure_tcp_client);

        if (_readable_stream == null)
        {
          return;
        }

        // Both timeouts come from the TcpClient settings the constructor copied from the server,
        // 120000 ms each.
        _readable_stream.ReadTimeout = _secure_tcp_client.m_tcp_client.ReceiveTimeout;
        _readable_stream.WriteTimeout = _secure_tcp_client.m_tcp_client.SendTimeout;

        // The client is in the clients list before the first read starts, so the XML thread sees
        // a message that arrives at once.
        _secure_tcp_server.ClientConnected(_secure_tcp_client);
        _readable_stream.BeginRead(_secure_tcp_client.m_rcv_buffer, 0, _secure_tcp_client.MaxToBeRead, new AsyncCallback(ReadCallback), _secure_tcp_client);

        _ok = true;
      }
      catch
      {
        return;
      }
      finally
      {
        if (!_ok)
        {
          // ArrayList.Remove ignores items that are absent, so these calls have no effect for a
          // client that failed before ClientConnected.
          _secure_tcp_server.ClientDisconnected(_secure_tcp_client);
          _secure_tcp_server.Remove(_secure_tcp_client);
          _secure_tcp_client.Close();
        }
      }
    }

    public Boolean Send(string Xml)
    {
      try
      {
        Byte[] _buffer;

        if (OnSerialize != null)
        {
          // A subscriber to OnSerialize turns the text into bytes; without one the text is sent as
          // UTF-8. Any failure, including a null text, returns false.
          OnSerialize(this, Xml, out _buffer);
        }
        else
        {
          _buffer = Encoding.UTF8.GetBytes(Xml);
        }

        return Send(_buffer, 0, _buffer.Length);
      }
      catch
      { }

      return false;
    }

    protected internal Boolean Send(Byte[] Buffer, Int32 Offset, Int32 Count)
    {
      try
      {
        lock (m_lock)
        {
          if (m_socket_stream == null)
          {
            return false;
          }

          // The write is synchronous and under m_lock, so concurrent sends do not interleave bytes
          // and cannot run while Close disposes the stream.
          m_socket_stream.Write(Buffer, Offset, Count);
          m_tick_last_activity = Tools.GetTickCount();

          return true;
        }
      }
      catch
      { }

      return false;
    }

    internal void Close()
    {
      try
      {
        // Nulling both fields under m_lock makes a second Close do nothing, and makes reads and
        // sends that take the lock afterwards see a closed client.
        lock (m_lock)
        {
          if (m_socket_stream != null)
          {
            m_socket_stream.Close();
            m_socket_stream.Dispose();
            m_socket_stream = null;
          }
          if (m_tcp_client != null)
          {
            // Close must be called to release the client
            m_tcp_client.Close();
            m_tcp_client = null;
          }
        }
      }
      catch
      { }
    }
  }

  //------------------------------------------------------------------------------
  // PURPOSE: Encapsulates function AuthenticateServer to use delegates on WorkerPool EnqueueTask method
  //
  public class AuthenticateTask : Task
  {
    SecureTcpClient client;

    public AuthenticateTask(SecureTcpClient Client)
    {
      client = Client;    // SecureTcpClient to be authenticated
    }

    public override void Execute()
    {
      SecureTcpClient.SecureTcpClientAuthenticateServer(client);
    }
  }
}
