using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Enums;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.DataAccess.DAO
{
  // LiveOperationsSessionsDao: the user and cashier session each cashier terminal of the local payment system
  // works under (one row per cashier terminal in LIVE_OPERATIONS_SESSIONS, the LOS_ columns named after
  // LiveOperationSessionDto), and the lookups that find a terminal's cashier terminal.
  public class LiveOperationsSessionsDao
  {
    //------------------------------------------------------------------------------
    // PURPOSE: The session row of the cashier terminal (LIVE_OPERATIONS_SESSIONS, keyed by
    //          LOS_CASHIER_TERMINAL_ID); null when the terminal has none.
    //
    public LiveOperationSessionDto GetByTerminalId(int CashierTerminalId, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   LOS_CASHIER_TERMINAL_ID, LOS_USER_ID, LOS_CASHIER_SESSION_ID, LOS_VENUE_ID ");
      _sb.AppendLine("   FROM   LIVE_OPERATIONS_SESSIONS                                                  ");
      _sb.AppendLine("  WHERE   LOS_CASHIER_TERMINAL_ID = @pCashierTerminalId                             ");

      using (SqlCommand _cmd = NewCommand(_sb.ToString(), DbTransaction))
      {
        _cmd.Parameters.Add("@pCashierTerminalId", SqlDbType.Int).Value = CashierTerminalId;

        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          if (!_reader.Read())
          {
            return null;
          }

          return new LiveOperationSessionDto
          {
            CashierTerminalId = Convert.ToInt32(_reader["LOS_CASHIER_TERMINAL_ID"]),
            UserId = _reader["LOS_USER_ID"] == DBNull.Value ? 0 : Convert.ToInt32(_reader["LOS_USER_ID"]),
            CashierSessionId = _reader["LOS_CASHIER_SESSION_ID"] == DBNull.Value ? 0 : Convert.ToInt64(_reader["LOS_CASHIER_SESSION_ID"]),
            VenueId = _reader["LOS_VENUE_ID"] == DBNull.Value ? 0 : Convert.ToInt32(_reader["LOS_VENUE_ID"]),
          };
        }
      }
    } // GetByTerminalId

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the session row of a cashier terminal.
    //
    public bool Add(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   LIVE_OPERATIONS_SESSIONS                                                    ");
      _sb.AppendLine("             ( LOS_CASHIER_TERMINAL_ID, LOS_USER_ID, LOS_CASHIER_SESSION_ID, LOS_VENUE_ID ) ");
      _sb.AppendLine("      VALUES ( @pCashierTerminalId, @pUserId, @pCashierSessionId, @pVenueId )              ");

      return ExecuteSession(_sb.ToString(), Session, DbTransaction);
    } // Add

    //------------------------------------------------------------------------------
    // PURPOSE: Rewrites the user, cashier session and venue of a cashier terminal's session row;
    //          false when the terminal has no row.
    //
    public bool Update(LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   LIVE_OPERATIONS_SESSIONS                          ");
      _sb.AppendLine("    SET   LOS_USER_ID             = @pUserId                ");
      _sb.AppendLine("        , LOS_CASHIER_SESSION_ID  = @pCashierSessionId      ");
      _sb.AppendLine("        , LOS_VENUE_ID            = @pVenueId               ");
      _sb.AppendLine("  WHERE   LOS_CASHIER_TERMINAL_ID = @pCashierTerminalId     ");

      return ExecuteSession(_sb.ToString(), Session, DbTransaction);
    } // Update

    private static bool ExecuteSession(String Sql, LiveOperationSessionDto Session, IDbTransaction DbTransaction)
    {
      using (SqlCommand _cmd = NewCommand(Sql, DbTransaction))
      {
        _cmd.Parameters.Add("@pCashierTerminalId", SqlDbType.Int).Value = Session.CashierTerminalId;
        _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = Session.UserId;
        _cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = Session.CashierSessionId;
        _cmd.Parameters.Add("@pVenueId", SqlDbType.Int).Value = Session.VenueId;

        return _cmd.ExecuteNonQuery() == 1;
      }
    } // ExecuteSession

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
