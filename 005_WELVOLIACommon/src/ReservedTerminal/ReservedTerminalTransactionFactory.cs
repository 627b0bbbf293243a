/*
 * Builds ReservedTerminalTransaction objects in two ways. One creates a new reservation from
 * request keys and a minute limit, stamps it with the current local time and that time in UTC, and
 * marks it Reserved. The other rebuilds a transaction from the current SqlDataReader row by column
 * name.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.ReservedTerminal
{
    public class ReservedTerminalTransactionFactory
    {
        public static ReservedTerminalTransaction Create(ReservedTerminalReservedRequest keys, int maxMinutes)
        {
            ReservedTerminalTransaction reservedTransaction = new ReservedTerminalTransaction()
                                                              {
                                                                  Keys = keys,
                                                                  MaxMinutes = maxMinutes,
                                                                  StartReserved = DateTime.Now
                                                              };
            // Derived from StartReserved rather than a second clock read, so both stamps describe
            // the same instant.
            reservedTransaction.StartUtc = reservedTransaction.StartReserved.ToUniversalTime();
            reservedTransaction.Status = ReservedStatusType.Reserved;
            return reservedTransaction;
        }

        public static ReservedTerminalTransaction Create(SqlDataReader read)
        {
            ReservedTerminalTransaction reservedTransaction = new ReservedTerminalTransaction();
            // Direct casts require non-null values of matching types: bigint for the IDs, int for
            // the terminal and minutes, and datetime for the dates. A DBNull value throws
            // InvalidCastException.
            reservedTransaction.ID   = (Int64)read["RTT_TRANSACTION_ID"];
            reservedTransaction.Keys = new ReservedTerminalReservedRequest();
            reservedTransaction.Keys.AccountID  = (Int64)read["RTT_ACCOUNT_ID"];
            reservedTransaction.Keys.TerminalID = (int)read["RTT_TERMINAL_ID"];
            reservedTransaction.StartReserved   = (DateTime)read["RTT_START_RESERVED"];
            reservedTransaction.StartUtc        = (DateTime)read["RTT_START_UTC"];
            reservedTransaction.MaxMinutes      = (int)read["RTT_MAX_MINUTES"];
            // Unboxes straight to the enum, so the column value must box to the enum's underlying
            // type. Numbers with no named member are not rejected.
            reservedTransaction.Status          = (ReservedStatusType)read["RTT_STATUS"];
            return reservedTransaction;
        }
    }
}
