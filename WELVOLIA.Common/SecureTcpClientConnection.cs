using System;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Shared timeout for secure TCP client connections, in milliseconds.
  /// </summary>
  public static class SecureTcpClientConnection
  {
    // 180 seconds timeout for the connection
    public const Int32 Timeout = 3 * 60 * 1000;
  }
}
