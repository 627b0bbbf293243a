/*
 * Declares shared types: a delegate for work run within a SQL transaction, starting values for a
 * CRC register, and frame type and status codes.
 */
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Transactions;
using WELVOLIA.Common;
using WELVOLIA.Common.CountRPlayed;
using Bralavia.Utilities;


namespace Bralavia.Database
{
  public delegate bool DbFunction(SqlTransaction Trx);


  public enum InitialCrcValue
  {
    Zeros = 0,
    NonZero1 = 0xFFFF,
    NonZero2 = 7439,
  }

  public enum PERU_FRAME_TYPE
  {
    TYPE_ECONOMICAL = 1,
    TYPE_TECHNICAL = 2,
  } ;

  public enum PERU_FRAME_STATUS
  {
    /// <summary>
    /// Zero is the enum's default, so an unassigned status reads as pending.
    /// </summary>
    STATUS_PENDING = 0,
    STATUS_SENT = 1,
    STATUS_ERROR = 2,
  } ;
}
