using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.DataAccess.DAO
{
  // LiveOperationsSessionsDao: the user and cashier session each cashier terminal of the local payment system
  // works under (one row per cashier terminal; no table for it in the first commit's SQL), and the lookups
  // that find a terminal's cashier terminal.
  public class LiveOperationsSessionsDao
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The session row of the cashier terminal, and its writes. The first commit's SQL names no table
    //          for these rows: they throw NotSupportedException (no row can be read or written).
    //
    public LiveOperationSessionDto GetByTerminalId(int CashierTerminalId, IDbTransaction DbTransaction)
    {
      throw TableUnknown("GetByTerminalId");
    } // GetByTerminalId

    public bool Add(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      throw TableUnknown("Add");
    } // Add

    public bool Update(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      throw TableUnknown("Update");
    } // Update

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier terminal (CASHIER_TERMINALS.CT_CASHIER_ID) of a terminal, 0 when it has none.
    //
    public int GetCashierTerminalIdFromTerminalId(int TerminalId, IDbTransaction DbTransaction)
    {
      return ReadInt32("SELECT TOP 1 CT_CASHIER_ID FROM CASHIER_TERMINALS WHERE CT_TERMINAL_ID = @pId", TerminalId, DbTransaction);
    } // GetCashierTerminalIdFromTerminalId

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier terminal of a note counter (CASHIER_TERMINALS.CT_COUNTR_ID), 0 when it has none.
    //
    public int GetCashierTerminalIdFromCountrId(int CountrId, IDbTransaction DbTransaction)
    {
      return ReadInt32("SELECT TOP 1 CT_CASHIER_ID FROM CASHIER_TERMINALS WHERE CT_COUNTR_ID = @pId", CountrId, DbTransaction);
    } // GetCashierTerminalIdFromCountrId

    //------------------------------------------------------------------------------
    // PURPOSE: The terminal type of a terminal (TERMINALS.TE_TERMINAL_TYPE), 0 when it doesn't exist.
    //
    public int GetTerminalTypeByTerminalId(int TerminalId, IDbTransaction DbTransaction)
    {
      return ReadInt32("SELECT TE_TERMINAL_TYPE FROM TERMINALS WHERE TE_TERMINAL_ID = @pId", TerminalId, DbTransaction);
    } // GetTerminalTypeByTerminalId

    //------------------------------------------------------------------------------
    // PURPOSE: The open cashier session of a cashier terminal, the newest one; 0 when none is open.
    //
    public long GetOpenCashierSessionIdByCashierTerminalId(int CashierTerminalId, IDbTransaction DbTransaction)
    {
      Object _obj;

      using (SqlCommand _cmd = NewCommand("SELECT TOP 1 CS_SESSION_ID FROM CASHIER_SESSIONS WHERE CS_CASHIER_ID = @pId AND CS_STATUS = @pStatusOpen ORDER BY CS_SESSION_ID DESC", DbTransaction))
      {
        _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = CashierTerminalId;
        _cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
        _obj = _cmd.ExecuteScalar();
      }

      return (_obj == null || _obj == DBNull.Value) ? 0 : Convert.ToInt64(_obj);
    } // GetOpenCashierSessionIdByCashierTerminalId

    private static NotSupportedException TableUnknown(string Member)
    {
      return new NotSupportedException("LiveOperationsSessionsDao." + Member + ": no table of the live operation sessions is known to the first commit's SQL.");
    } // TableUnknown

    private static int ReadInt32(string Sql, int Id, IDbTransaction DbTransaction)
    {
      Object _obj;

      using (SqlCommand _cmd = NewCommand(Sql, DbTransaction))
      {
        _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
        _obj = _cmd.ExecuteScalar();
      }

      return (_obj == null || _obj == DBNull.Value) ? 0 : Convert.ToInt32(_obj);
    } // ReadInt32

    private static SqlCommand NewCommand(string Sql, IDbTransaction DbTransaction)
    {
      SqlTransaction _trx;

      _trx = (SqlTransaction)DbTransaction;

      return new SqlCommand(Sql, _trx.Connection, _trx);
    } // NewCommand
  } // LiveOperationsSessionsDao
}
