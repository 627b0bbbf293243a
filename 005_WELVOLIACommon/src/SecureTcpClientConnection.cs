/*
 * Holds one shared Timeout constant of 180000; being const, it is compiled into each caller.
 */
using System;

namespace WELVOLIA.Common
{
  public static class SecureTcpClientConnection
  {
    public const Int32 Timeout = 180000;
  }
}
