using System;
using System.Net.Sockets;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // The part of TcpKeepAlive that SecureTcpServer calls: TCP keep-alive on a socket with its time and
  // interval, sent as the 12-byte TcpKeepAliveStruct (SIO_KEEPALIVE_VALS).
  internal partial class TcpKeepAlive
  {
    // KeepAliveTime: ms of silence before the first probe; KeepAliveInterval: ms between probes.
    // Where the system takes no keep-alive values, keep-alive is still switched on or off.
    public static unsafe Boolean SetKeepAliveValues(Socket Socket, Boolean On, UInt32 KeepAliveTime, UInt32 KeepAliveInterval)
    {
      TcpKeepAliveStruct _values;
      Byte[] _in;
      Int32 _idx;

      _values = new TcpKeepAliveStruct();
      _values.On_Off = On ? 1u : 0u;
      _values.KeepaLiveTime = KeepAliveTime;
      _values.KeepaLiveInterval = KeepAliveInterval;

      _in = new Byte[12];
      for (_idx = 0; _idx < _in.Length; _idx++)
      {
        _in[_idx] = _values.Bytes[_idx];
      }

      try
      {
        Socket.IOControl(IOControlCode.KeepAliveValues, _in, null);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Warning("TcpKeepAlive: keep-alive values not taken (" + _ex.Message + "), keep-alive " + (On ? "on" : "off") + " only.");
      }

      try
      {
        Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, On);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SetKeepAliveValues
  } // TcpKeepAlive
}
