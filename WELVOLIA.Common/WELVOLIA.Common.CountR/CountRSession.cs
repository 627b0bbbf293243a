// CountRSession: the session of a redemption kiosk (COUNTR_SESSIONS), opened with the kiosk's
// system cashier session and sharing its id; it accumulates the kiosk's amounts until it closes.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.CountR
{
  public class CountRSession
  {
    #region Constants

    public const Int32 STATUS_OPEN = 0;
    public const Int32 STATUS_CLOSED = 1;

    #endregion

    #region Properties

    public Int64 Id { get; set; }
    public Int64 CashierSesionId { get; set; }
    public Int32 KioskId { get; set; }
    public Int32 Status { get; set; }
    public DateTime OpeningDate { get; set; }
    public Currency InitialAmount { get; set; }
    public Currency WithdrawalAmount { get; set; }
    public Currency DepositAmount { get; set; }
    public Currency TicketAmount { get; set; }
    public Currency CollectedAmount { get; set; }
    public Currency MoneyInAmount { get; set; }
    public Currency MoneyOutAmount { get; set; }
    public Currency TicketsInsertedAmount { get; set; }
    public Currency TicketsSwapAmount { get; set; }

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The kiosk session of an id (the id of its cashier session) with its cashier
    //          session; false when either is missing.
    //
    public static Boolean GetCountRSessionById(Int64 CountRSessionId, out CountRSession CountRSession, out CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      CashierSessionInfo = null;

      if (!DB_Read(" WHERE   CRS_SESSION_ID = @pId ", CountRSessionId, out CountRSession, SqlTrx))
      {
        return false;
      }

      return Cashier.GetCashierSessionById(CountRSession.CashierSesionId, out CashierSessionInfo, SqlTrx);
    } // GetCountRSessionById

    //------------------------------------------------------------------------------
    // PURPOSE: The open session of the kiosk, opened on the given cashier session when there is
    //          none; null on error.
    //
    public static CountRSession GetorOpenCountRSession(Int32 CountRId, CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      CountRSession _session;
      StringBuilder _sb;

      if (DB_Read(" WHERE   CRS_COUNTR_ID = @pId AND CRS_STATUS = " + STATUS_OPEN + " ", CountRId, out _session, SqlTrx))
      {
        return _session;
      }

      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   COUNTR_SESSIONS            ");
      _sb.AppendLine("             ( CRS_SESSION_ID             ");
      _sb.AppendLine("             , CRS_COUNTR_ID              ");
      _sb.AppendLine("             , CRS_STATUS                 ");
      _sb.AppendLine("             , CRS_OPENING_DATE           ");
      _sb.AppendLine("             , CRS_INITIAL_AMOUNT )       ");
      _sb.AppendLine("      VALUES ( @pSessionId                ");
      _sb.AppendLine("             , @pCountRId                 ");
      _sb.AppendLine("             , @pStatus                   ");
      _sb.AppendLine("             , GETDATE()                  ");
      _sb.AppendLine("             , 0 )                        ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionInfo.CashierSessionId;
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountRId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = STATUS_OPEN;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return null;
          }
        }

        if (DB_Read(" WHERE   CRS_SESSION_ID = @pId ", CashierSessionInfo.CashierSessionId, out _session, SqlTrx))
        {
          return _session;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetorOpenCountRSession

    public static Boolean ExistOpenCountRSession(Int32 CountRId, SqlTransaction SqlTrx)
    {
      CountRSession _session;

      return DB_Read(" WHERE   CRS_COUNTR_ID = @pId AND CRS_STATUS = " + STATUS_OPEN + " ", CountRId, out _session, SqlTrx);
    } // ExistOpenCountRSession

    public static Boolean CloseCountRSession(Int64 CountRSessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   COUNTR_SESSIONS                  ");
      _sb.AppendLine("    SET   CRS_STATUS       = @pClosed      ");
      _sb.AppendLine("        , CRS_CLOSING_DATE = GETDATE()     ");
      _sb.AppendLine("  WHERE   CRS_SESSION_ID   = @pSessionId   ");
      _sb.AppendLine("    AND   CRS_STATUS       = @pOpen        ");

      return Execute(_sb.ToString(), CountRSessionId, SqlTrx, new SqlParameter("@pClosed", STATUS_CLOSED), new SqlParameter("@pOpen", STATUS_OPEN));
    } // CloseCountRSession

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the deltas to the session's amounts, in the database and in this object.
    //
    public Boolean UpdateSession(CountRSessionDeltas Deltas, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   COUNTR_SESSIONS                                                                    ");
      _sb.AppendLine("    SET   CRS_WITHDRAWAL_AMOUNT       = ISNULL(CRS_WITHDRAWAL_AMOUNT, 0)       + @pWithdrawal  ");
      _sb.AppendLine("        , CRS_DEPOSIT_AMOUNT          = ISNULL(CRS_DEPOSIT_AMOUNT, 0)          + @pDeposit     ");
      _sb.AppendLine("        , CRS_TICKET_AMOUNT           = ISNULL(CRS_TICKET_AMOUNT, 0)           + @pTicket      ");
      _sb.AppendLine("        , CRS_COLLECTED_AMOUNT        = ISNULL(CRS_COLLECTED_AMOUNT, 0)        + @pCollected   ");
      _sb.AppendLine("        , CRS_MONEY_IN_AMOUNT         = ISNULL(CRS_MONEY_IN_AMOUNT, 0)         + @pMoneyIn     ");
      _sb.AppendLine("        , CRS_MONEY_OUT_AMOUNT        = ISNULL(CRS_MONEY_OUT_AMOUNT, 0)        + @pMoneyOut    ");
      _sb.AppendLine("        , CRS_TICKETS_INSERTED_AMOUNT = ISNULL(CRS_TICKETS_INSERTED_AMOUNT, 0) + @pInserted    ");
      _sb.AppendLine("        , CRS_TICKETS_SWAP_AMOUNT     = ISNULL(CRS_TICKETS_SWAP_AMOUNT, 0)     + @pSwap        ");
      _sb.AppendLine("  WHERE   CRS_SESSION_ID              = @pSessionId                                          ");

      if (!Execute(_sb.ToString(), this.Id, SqlTrx,
                   new SqlParameter("@pWithdrawal", (Decimal)Deltas.WithdrawalIncrement),
                   new SqlParameter("@pDeposit", (Decimal)Deltas.DepositIncrement),
                   new SqlParameter("@pTicket", (Decimal)Deltas.TicketIncrement),
                   new SqlParameter("@pCollected", (Decimal)Deltas.CollectedAmount),
                   new SqlParameter("@pMoneyIn", (Decimal)Deltas.MoneyInAmount),
                   new SqlParameter("@pMoneyOut", (Decimal)Deltas.MoneyOutAmount),
                   new SqlParameter("@pInserted", (Decimal)Deltas.TicketsInsertedAmount),
                   new SqlParameter("@pSwap", (Decimal)Deltas.TicketsSwapAmount)))
      {
        return false;
      }

      Apply(Deltas);

      return true;
    } // UpdateSession

    // The amounts of this object once the deltas are added.
    public void Apply(CountRSessionDeltas Deltas)
    {
      WithdrawalAmount += Deltas.WithdrawalIncrement;
      DepositAmount += Deltas.DepositIncrement;
      TicketAmount += Deltas.TicketIncrement;
      CollectedAmount += Deltas.CollectedAmount;
      MoneyInAmount += Deltas.MoneyInAmount;
      MoneyOutAmount += Deltas.MoneyOutAmount;
      TicketsInsertedAmount += Deltas.TicketsInsertedAmount;
      TicketsSwapAmount += Deltas.TicketsSwapAmount;
    } // Apply

    //------------------------------------------------------------------------------
    // PURPOSE: Undoes the collection of the session: its collected amount goes back to zero.
    //
    public Boolean UpdateSession_UndoCollected(SqlTransaction SqlTrx)
    {
      if (!Execute(" UPDATE COUNTR_SESSIONS SET CRS_COLLECTED_AMOUNT = 0 WHERE CRS_SESSION_ID = @pSessionId ", this.Id, SqlTrx))
      {
        return false;
      }

      CollectedAmount = 0;

      return true;
    } // UpdateSession_UndoCollected

    #endregion

    #region Private Methods

    private static Boolean Execute(String Sql, Int64 SessionId, SqlTransaction SqlTrx, params SqlParameter[] Parameters)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand(Sql, SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;
          _cmd.Parameters.AddRange(Parameters);

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Execute

    private static Boolean DB_Read(String Where, Int64 Id, out CountRSession Session, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      Session = null;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   TOP 1 CRS_SESSION_ID                   ");
      _sb.AppendLine("        , CRS_COUNTR_ID                          ");
      _sb.AppendLine("        , CRS_STATUS                             ");
      _sb.AppendLine("        , CRS_OPENING_DATE                       ");
      _sb.AppendLine("        , ISNULL(CRS_INITIAL_AMOUNT, 0)          ");
      _sb.AppendLine("        , ISNULL(CRS_WITHDRAWAL_AMOUNT, 0)       ");
      _sb.AppendLine("        , ISNULL(CRS_DEPOSIT_AMOUNT, 0)          ");
      _sb.AppendLine("        , ISNULL(CRS_TICKET_AMOUNT, 0)           ");
      _sb.AppendLine("        , ISNULL(CRS_COLLECTED_AMOUNT, 0)        ");
      _sb.AppendLine("        , ISNULL(CRS_MONEY_IN_AMOUNT, 0)         ");
      _sb.AppendLine("        , ISNULL(CRS_MONEY_OUT_AMOUNT, 0)        ");
      _sb.AppendLine("        , ISNULL(CRS_TICKETS_INSERTED_AMOUNT, 0) ");
      _sb.AppendLine("        , ISNULL(CRS_TICKETS_SWAP_AMOUNT, 0)     ");
      _sb.AppendLine("   FROM   COUNTR_SESSIONS                        ");
      _sb.AppendLine(Where);
      _sb.AppendLine(" ORDER BY CRS_SESSION_ID DESC                    ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            Session = new CountRSession();
            Session.Id = _reader.GetInt64(0);
            Session.CashierSesionId = Session.Id;
            Session.KioskId = Convert.ToInt32(_reader[1]);
            Session.Status = Convert.ToInt32(_reader[2]);
            Session.OpeningDate = _reader.IsDBNull(3) ? DateTime.MinValue : _reader.GetDateTime(3);
            Session.InitialAmount = Convert.ToDecimal(_reader[4]);
            Session.WithdrawalAmount = Convert.ToDecimal(_reader[5]);
            Session.DepositAmount = Convert.ToDecimal(_reader[6]);
            Session.TicketAmount = Convert.ToDecimal(_reader[7]);
            Session.CollectedAmount = Convert.ToDecimal(_reader[8]);
            Session.MoneyInAmount = Convert.ToDecimal(_reader[9]);
            Session.MoneyOutAmount = Convert.ToDecimal(_reader[10]);
            Session.TicketsInsertedAmount = Convert.ToDecimal(_reader[11]);
            Session.TicketsSwapAmount = Convert.ToDecimal(_reader[12]);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Read

    #endregion
  } // CountRSession
}
