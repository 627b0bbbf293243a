/*
 * Creates ReservedTerminalTransaction objects, either for a new reservation starting now or from
 * the current row of a database reader.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.ReservedTerminal
{
  /// <summary>
  /// Reserve Terminal Transaction Factory
  /// </summary>
  public class ReservedTerminalTransactionFactory
  {
    #region public methods

    /// <summary>
    /// Create instance of ReservedTerminalTransaction object
    /// </summary>
    /// <param name="keys"> </param>
    /// <param name="maxMinutes"></param>
    public static ReservedTerminalTransaction Create(ReservedTerminalReservedRequest keys, int maxMinutes)
    {
      ReservedTerminalTransaction _result;
      // StartReserved and StartUtc come from one DateTime.Now read, so both describe the same
      // instant; ID, end times and TotalMinutes keep their defaults, and Status starts as
      // Reserved.
      _result = new ReservedTerminalTransaction
      {
        Keys = keys
        , MaxMinutes = maxMinutes
        , StartReserved = DateTime.Now
      };

      _result.StartUtc = _result.StartReserved.ToUniversalTime();
      _result.Status = ReservedStatusType.Reserved;

      return _result;
    }

    /// <summary>
    /// Reads only the ID, account and terminal keys, start times, maximum minutes and status;
    /// TerminalName, end times and TotalMinutes keep their defaults, and each cast throws if its
    /// column is null or holds another type.
    /// </summary>
    public static ReservedTerminalTransaction Create(SqlDataReader read)
    {
      ReservedTerminalTransaction _result;

      _result = new ReservedTerminalTransaction
      {
        ID = (long) read["RTT_TRANSACTION_ID"],
        Keys = new ReservedTerminalReservedRequest
        {
          AccountID = (long) read["RTT_ACCOUNT_ID"],
          TerminalID = (int) read["RTT_TERMINAL_ID"]
        },
        StartReserved = (DateTime) read["RTT_START_RESERVED"],
        StartUtc = (DateTime) read["RTT_START_UTC"],
        MaxMinutes = (int) read["RTT_MAX_MINUTES"],
        Status = (ReservedStatusType) read["RTT_STATUS"]
      };

      return _result;
    }

    #endregion public methods
  }
}
