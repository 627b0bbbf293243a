/*
 * Declares a callback type that runs database work under a given SQL transaction and reports
 * success, plus named starting CRC values.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public delegate Boolean DbFunction(SqlTransaction Trx);

  public enum InitialCrcValue
  {
    Zeros = 0,
    NonZero1 = 0xFFFF,
    NonZero2 = 0x1D0F
  }
}
