/*
 * Lays out a 12-byte block whose bytes overlap three unsigned 32-bit values at offsets 0, 4 and 8.
 * The fixed buffer means the project must allow unsafe code.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Net.Sockets;
  using System.Runtime.InteropServices;

  class TcpKeepAlive
  {
    public TcpKeepAlive() {}

    [StructLayout(LayoutKind.Explicit)]
    struct TcpKeepAliveStruct
    {
      /// <summary>
      /// Bytes covers the same memory as the three fields below, so writing a field changes the
      /// matching four bytes.
      /// </summary>
      [FieldOffset(0), MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
      public unsafe fixed byte Bytes[12];

      [FieldOffset(0)]
      public UInt32 On_Off;

      [FieldOffset(4)]
      public UInt32 KeepaLiveTime;

      [FieldOffset(8)]
      public UInt32 KeepaLiveInterval;
    }
  }
}
