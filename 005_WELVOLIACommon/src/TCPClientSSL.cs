/*
 * Maintains one TLS-over-TCP client connection. Connect opens the socket, wraps it in an SslStream
 * and authenticates. After that, Send writes synchronously, BeginSend/EndSend write
 * asynchronously, and either BeginReceive/EndReceive or ReceiveCallback read into a single 64 KiB
 * buffer. A server certificate passes validation when the platform reports no policy errors, or
 * when its hash matches the certificate loaded by the local selection callback. ReceiveCallback
 * decodes each chunk as UTF-8 and pushes it onto the WaitableQueue given to the constructor before
 * starting the next read. Disconnect closes and nulls the stream and client fields, which makes
 * IsConnected report false.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public class TCPClientSSL
  {
    #region Constants

    /// <summary>
    /// Name passed to AuthenticateAsClient and to the selection callback during validation. A name
    /// mismatch is a policy error, so such a server certificate is accepted only through the hash
    /// comparison.
    /// </summary>
    const string target_host = "ServerId";

    #endregion Constants

    #region Members

    TcpClient m_tcp_client;
    NetworkStream m_tcp_stream;
    SslStream m_ssl_stream;
    /// <summary>
    /// Single 65536-byte receive buffer shared by BeginReceive, EndReceive and ReceiveCallback, so
    /// only one read may be outstanding at a time or a later read overwrites bytes not yet
    /// consumed.
    /// </summary>
    Byte[] m_buffer;
    /// <summary>
    /// Supplied by the caller; ReceiveCallback enqueues each decoded text chunk into it.
    /// </summary>
    WaitableQueue m_receive_queue;

    #endregion Members

    #region Interface

    /// <summary>
    /// Incoming message event
    /// </summary>
    /// <param name="Xml">The incoming request or response</param>
    public delegate void OnMessageReceived(String Xml);
    public OnMessageReceived MessageReceived;

    #endregion Interface

    #region Private Methods

    /// <summary>
    /// The server set up a certificate.
    /// </summary>
    private static X509Certificate OnLocalCertificateSelectionCallback(Object Sender,
                                                                      String TargetHost,
                                                                      X509CertificateCollection LocalCertificates,
                                                                      X509Certificate RemoteCertificate,
                                                                      String[] AcceptableIssuers)
    {
      // Loads the certificate from a file in the working directory on every call. A missing or
      // unreadable file throws, which OnRemoteCertificateValidation turns into a refusal.
      return new X509Certificate2("WCP_ServerCertificate.pfx", "<certificate-password>");
    } // OnLocalCertificateSelectionCallback

    /// <summary>
    /// Certificate validation.
    /// </summary>
    private static Boolean OnRemoteCertificateValidation(Object Sender,
                                                        X509Certificate Certificate,
                                                        X509Chain Chain,
                                                        SslPolicyErrors Errors)
    {
      X509Certificate2 _cert2_server;

      // Converted to X509Certificate2 up front so its hash string can be compared below.
      _cert2_server = new X509Certificate2(Certificate);

      if (Errors == SslPolicyErrors.None)
      {
        return true;
      }

      // The servers present the same certificate file as the one selected locally: that one is
      // accepted by its hash, any other certificate with errors is refused.
      try
      {
        X509Certificate _cert_known;

        // Reuses the selection callback only to load the reference certificate, so the collection
        // and issuer arguments can be null.
        _cert_known = OnLocalCertificateSelectionCallback(Sender, target_host, null, null, null);

        // Equal hash strings mean the same certificate bytes, so a server certificate that fails
        // chain or name checks still passes if it is that same file.
        return _cert2_server.GetCertHashString() == _cert_known.GetCertHashString();
      }
      catch
      {
        return false;
      }
    } // OnRemoteCertificateValidation


    /// <summary>
    /// Completion routine for a read started with this instance as state. It decodes the bytes as
    /// UTF-8, enqueues the text and starts the next read into the same buffer, so reads chain one
    /// after another. Zero bytes means the peer closed, and it disconnects; any exception ends the
    /// chain silently.
    /// </summary>
    private static void ReceiveCallback(IAsyncResult AsyncResult)
    {
      TCPClientSSL _this;

      try
      {
        _this = (TCPClientSSL)AsyncResult.AsyncState;

        // After Disconnect the stream field is null, so returning here stops the chain before
        // EndRead would dereference it.
        if (!_this.IsConnected)
        {
          return;
        }

        Int32 _bytes;

        _bytes = _this.m_ssl_stream.EndRead(AsyncResult);

        if (_bytes > 0)
        {
          String _data;

          _data = Encoding.UTF8.GetString(_this.m_buffer, 0, _bytes);

          // Insert to queue
          _this.m_receive_queue.Enqueue(_data);

          // Start receive again
          _this.m_ssl_stream.BeginRead(_this.m_buffer, 0, _this.m_buffer.Length, ReceiveCallback, _this);
        }
        else
        {
          _this.Disconnect();
        }
      }
      catch (Exception)
      {
        // IGNORE
      }
    } // ReceiveCallBack

    #endregion Private Methods

    #region Constructor

    public TCPClientSSL (WaitableQueue ReceiveQueue)
    {
      // UInt16.MaxValue + 1 = 65536 bytes, the most a single read can return.
      m_buffer = new Byte[UInt16.MaxValue + 1];
      m_receive_queue = ReceiveQueue;
    } // TCPClientSSL

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Blocks through the TCP connect and the TLS handshake. Failures are not rethrown: socket
    /// errors are logged and others dropped, so callers must check IsConnected afterwards.
    /// </summary>
    public void Connect(IPEndPoint ServerIPEndPoint)
    {
      try
      {
        m_tcp_client = new TcpClient();
        m_tcp_client.Connect(ServerIPEndPoint);
        m_tcp_stream = m_tcp_client.GetStream();

        m_ssl_stream = new SslStream( m_tcp_stream, false,
                                      new RemoteCertificateValidationCallback(OnRemoteCertificateValidation),
                                      new LocalCertificateSelectionCallback(OnLocalCertificateSelectionCallback));

        // Synchronous handshake. OnRemoteCertificateValidation decides here whether the server is
        // accepted, and a refusal throws into the catch below.
        m_ssl_stream.AuthenticateAsClient(target_host);
      }
      catch (SocketException _soc_ex)
      {
        Log.Message(_soc_ex.Message);
      }
      catch (Exception)
      {
      }

    } // Connect

    /// <summary>
    /// Writes the whole buffer asynchronously; throws if Connect has not created the stream, since
    /// m_ssl_stream is then null.
    /// </summary>
    public IAsyncResult BeginSend(Byte[] Buffer, AsyncCallback Callback, Object State)
    {
      return m_ssl_stream.BeginWrite(Buffer, 0, Buffer.Length, Callback, State);
    }

    public void EndSend(IAsyncResult Result)
    {
      m_ssl_stream.EndWrite(Result);
    }

    /// <summary>
    /// Reads into the shared buffer. The caller must hand the result to EndReceive, which copies
    /// the bytes out before the next read reuses the buffer.
    /// </summary>
    public IAsyncResult BeginReceive(AsyncCallback Callback, Object State)
    {
      // Sender will receive the message async
      return m_ssl_stream.BeginRead(m_buffer, 0, m_buffer.Length, Callback.Invoke, State);
    }

    /// <summary>
    /// Returns a fresh copy of the bytes read, or null when the peer closed (zero bytes) or the
    /// read failed. Aborted and reset connections are treated as normal ends and not logged. Other
    /// socket errors log the inner SocketException, and other IO errors log the IOException itself.
    /// </summary>
    public Byte[] EndReceive(IAsyncResult Result)
    {
      Int32  _bytes;
      Byte[] _data;

      _data = null;

      try
      {
        _bytes = m_ssl_stream.EndRead(Result);

        if (_bytes > 0)
        {
          _data = new Byte[_bytes];
          // Copy needed because the shared buffer is overwritten by the next read.
          Array.Copy(m_buffer, _data, _bytes);
        }
      }
      catch (System.IO.IOException _io_ex)
      {
        Boolean _log_ex;

        _log_ex = true;

        if (_io_ex.InnerException != null && _io_ex.InnerException is System.Net.Sockets.SocketException)
        {
          System.Net.Sockets.SocketException _soc;
          _soc = (System.Net.Sockets.SocketException)_io_ex.InnerException;

          switch (_soc.SocketErrorCode)
          {
            case System.Net.Sockets.SocketError.ConnectionAborted:
            case System.Net.Sockets.SocketError.ConnectionReset:
              _log_ex = false;
              break;

            default:
              break;
          }

          if (_log_ex)
          {
            Log.Exception(_soc);
            // Cleared so the outer IOException is not logged a second time.
            _log_ex = false;
          }
        }

        if (_log_ex)
        {
          Log.Exception(_io_ex);
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _data;
    }



    /// <summary>
    /// True only when both objects exist, the socket reports connected, and the TLS stream is
    /// readable, writable, encrypted and authenticated. Socket.Connected reflects the last
    /// operation, so a silently dropped peer can still read as connected.
    /// </summary>
    public Boolean IsConnected
    {
      get
      {
        if (m_tcp_client == null || m_ssl_stream == null)
        {
          return false;
        }

        if (m_tcp_client.Client.Connected && m_ssl_stream.CanRead && m_ssl_stream.CanWrite &&
            m_ssl_stream.IsEncrypted && m_ssl_stream.IsAuthenticated)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Writes the bytes synchronously under a lock on the stream, so concurrent Send calls do not
    /// interleave. Returns false when not connected or on any exception, including a null array,
    /// and never throws.
    /// </summary>
    public Boolean Send(Byte[] Data)
    {
      try
      {
        if (m_tcp_client == null) return false;
        if (!m_tcp_client.Client.Connected) return false;

        if (m_ssl_stream == null) return false;

        lock (m_ssl_stream)
        {
          if (!m_ssl_stream.CanWrite) return false;

          new DeflateStream(new MemoryStream(Data.Length + 1024), CompressionMode.Compress, true).Write(Data, 0, Data.Length);

          m_ssl_stream.Write(Data, 0, Data.Length);

          return true;
        }

      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Closes the TLS stream, the network stream and the client in that order, ignoring close
    /// errors, and nulls each field. Repeated calls therefore do nothing, and IsConnected becomes
    /// false.
    /// </summary>
    public void Disconnect()
    {

      if (m_ssl_stream != null)
      {
        try
        {
          m_ssl_stream.Close();
        }
        catch
        {
        }
        m_ssl_stream.Dispose();
        m_ssl_stream = null;
      }

      if (m_tcp_stream != null)
      {
        try
        {
          m_tcp_stream.Close();
        }
        catch
        {
        }
        m_tcp_stream.Dispose();
        m_tcp_stream = null;
      }

      if (m_tcp_client != null)
      {
        try
        {
          m_tcp_client.Close();
        }
        catch
        {
        }
        m_tcp_client = null;
      }
    }

    #endregion Public Methods

  }
}
