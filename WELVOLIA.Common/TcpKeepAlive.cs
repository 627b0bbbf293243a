/*
 * Declares a 12-byte struct whose raw bytes and three 32-bit fields share the same memory.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Runtime.InteropServices;

  internal partial class TcpKeepAlive
  {

    [StructLayout(LayoutKind.Explicit, Size = 12)]
    private unsafe struct TcpKeepAliveStruct
    {
      /// <summary>
      /// Bytes spans offsets 0 to 11, so it covers On_Off, KeepaLiveTime and KeepaLiveInterval.
      /// </summary>
      [FieldOffset(0)]
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
      public fixed byte Bytes[12];

      [FieldOffset(0)]
      public UInt32 On_Off;

      [FieldOffset(4)]
      public UInt32 KeepaLiveTime;

      [FieldOffset(8)]
      public UInt32 KeepaLiveInterval;
    }
  }
}
