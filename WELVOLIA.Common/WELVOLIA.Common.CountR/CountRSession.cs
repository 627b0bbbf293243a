// CountRSession: the session of a redemption kiosk (CountR), one COUNTR_SESSIONS row per kiosk cashier
// session (CRS_SESSION_ID = CS_SESSION_ID), holding the kiosk's running totals (CountRSessionDeltas).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.CountR
{
  /// <summary>
  /// Only the id, the kiosk, the initial amount and the collected amount are loaded into the
  /// object; the other running totals live only in the COUNTR_SESSIONS row and change only through
  /// UpdateSession's SQL.
  /// </summary>
  public class CountRSession
  {
    #region Properties

    public Int64 Id { get; set; }
    /// <summary>
    /// DB_Read sets this to the same value as Id, since a kiosk session row is keyed by its cashier
    /// session's id.
    /// </summary>
    public Int64 CashierSesionId { get; set; }
    public Int32 KioskId { get; set; }
    /// <summary>
    /// Set when the session is opened, from what the kiosk's latest closed session left; no method
    /// here changes it.
    /// </summary>
    public Currency InitialAmount { get; set; }
    /// <summary>
    /// Kept equal to the row's CRS_COLLECTED_AMOUNT by UpdateSession and
    /// UpdateSession_UndoCollected, but only once their UPDATE succeeded.
    /// </summary>
    public Currency CollectedAmount { get; set; }

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The kiosk session of an id (the cashier session id) and its cashier session;
    //          false when either can't be read.
    //
    public static Boolean GetCountRSessionById(Int64 Id, out CountRSession CountRSession, out CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      // Assigned first so the out value is null on the early return.
      CashierSessionInfo = null;

      // When the kiosk session can't be read, the cashier session is not looked up at all.
      if (!DB_Read(" WHERE   CRS_SESSION_ID = @pId ", Id, out CountRSession, SqlTrx))
      {
        return false;
      }

      // The result is that of the cashier session read, so CountRSession can be filled while the
      // method returns false.
      return Cashier.GetCashierSessionById(CountRSession.CashierSesionId, out CashierSessionInfo, SqlTrx);
    } // GetCountRSessionById

    //------------------------------------------------------------------------------
    // PURPOSE: The kiosk session of the kiosk's cashier session, opened when it has none yet;
    //          null on error.
    //
    public static CountRSession GetorOpenCountRSession(Int32 CountRId, CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      CountRSession _session;
      StringBuilder _sb;

      // The lookup is by cashier session id, so calling again for the same cashier session returns
      // the existing row as it is instead of inserting a second one.
      if (DB_Read(" WHERE   CRS_SESSION_ID = @pId ", CashierSessionInfo.CashierSessionId, out _session, SqlTrx))
      {
        return _session;
      }

      // A new session starts with the cash its kiosk's last closed session left in it (initial + deposits + money in - withdrawals - money out - collected).
      _sb = new StringBuilder();
      _sb.AppendLine(" INSERT INTO   COUNTR_SESSIONS                      ");
      _sb.AppendLine("             ( CRS_SESSION_ID                       ");
      _sb.AppendLine("             , CRS_COUNTR_ID                        ");
      _sb.AppendLine("             , CRS_STATUS                           ");
      _sb.AppendLine("             , CRS_OPENING_DATE                     ");
      _sb.AppendLine("             , CRS_INITIAL_AMOUNT                   ");
      _sb.AppendLine("             , CRS_COLLECTED_AMOUNT                 ");
      _sb.AppendLine("             , CRS_WITHDRAWAL_AMOUNT                ");
      _sb.AppendLine("             , CRS_DEPOSIT_AMOUNT                   ");
      _sb.AppendLine("             , CRS_TICKET_AMOUNT                    ");
      _sb.AppendLine("             , CRS_MONEY_IN_AMOUNT                  ");
      _sb.AppendLine("             , CRS_MONEY_OUT_AMOUNT                 ");
      _sb.AppendLine("             , CRS_TICKETS_INSERTED_AMOUNT          ");
      _sb.AppendLine("             , CRS_TICKETS_SWAP_AMOUNT )            ");
      _sb.AppendLine("      SELECT   @pSessionId                          ");
      _sb.AppendLine("             , @pCountRId                           ");
      _sb.AppendLine("             , @pStatusOpen                         ");
      _sb.AppendLine("             , @pNow                                ");
      // ISNULL gives 0 for a kiosk with no closed session, or when a column of that row is NULL,
      // since the sum is then NULL; for example initial 1000 + deposits 200 + money in 300 -
      // withdrawals 100 - money out 50 - collected 400 starts the new session at 950.
      _sb.AppendLine("             , ISNULL((SELECT   TOP 1 CRS_INITIAL_AMOUNT + CRS_DEPOSIT_AMOUNT + CRS_MONEY_IN_AMOUNT    ");
      _sb.AppendLine("                              - CRS_WITHDRAWAL_AMOUNT - CRS_MONEY_OUT_AMOUNT - CRS_COLLECTED_AMOUNT ");
      _sb.AppendLine("                         FROM   COUNTR_SESSIONS                                                    ");
      _sb.AppendLine("                        WHERE   CRS_COUNTR_ID = @pCountRId                                         ");
      _sb.AppendLine("                          AND   CRS_STATUS    = @pStatusClosed                                     ");
      _sb.AppendLine("                     ORDER BY   CRS_CLOSING_DATE DESC), 0)                                         ");
      // These eight zeros are, in order, collected, withdrawal, deposit, ticket, money in, money
      // out, tickets inserted and tickets swap.
      _sb.AppendLine("             , 0, 0, 0, 0, 0, 0, 0, 0               ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The kiosk session takes its cashier session's id as its own key.
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionInfo.CashierSessionId;
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountRId;
          _cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
          _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.CLOSED;
          _cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;

          // Anything other than one inserted row gives null; nothing here rolls back, which is
          // left to the owner of SqlTrx.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return null;
          }
        }

        // Read back so the returned object carries the initial amount computed in SQL.
        if (DB_Read(" WHERE   CRS_SESSION_ID = @pId ", CashierSessionInfo.CashierSessionId, out _session, SqlTrx))
        {
          return _session;
        }
      }
      catch (Exception _ex)
      {
        // Errors become a null result, so callers must check for null before using the session.
        Log.Exception(_ex);
      }

      return null;
    } // GetorOpenCountRSession

    //------------------------------------------------------------------------------
    // PURPOSE: Whether the kiosk has an open session.
    //
    public static Boolean ExistOpenCountRSession(Int32 CountRId, SqlTransaction SqlTrx)
    {
      try
      {
        // Counts open rows, so more than one open session also gives true.
        using (SqlCommand _cmd = new SqlCommand("SELECT COUNT(1) FROM COUNTR_SESSIONS WHERE CRS_COUNTR_ID = @pCountRId AND CRS_STATUS = @pStatus", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountRId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;

          return Convert.ToInt32(_cmd.ExecuteScalar()) > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // An error also gives false, the same answer as no open session.
      return false;
    } // ExistOpenCountRSession

    //------------------------------------------------------------------------------
    // PURPOSE: Closes an open kiosk session; false when there is no open session of that id.
    //
    public static Boolean CloseCountRSession(Int64 CountRSessionId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" UPDATE   COUNTR_SESSIONS                    ");
      _sb.AppendLine("    SET   CRS_STATUS       = @pStatusClosed  ");
      _sb.AppendLine("        , CRS_CLOSING_DATE = @pNow           ");
      _sb.AppendLine("  WHERE   CRS_SESSION_ID   = @pSessionId     ");
      // The status condition means a second close of the same session changes no row and returns
      // false; the closing date set here is what the open query orders by to find the latest
      // closed session.
      _sb.AppendLine("    AND   CRS_STATUS       = @pStatusOpen    ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CountRSessionId;
          _cmd.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.OPEN;
          _cmd.Parameters.Add("@pStatusClosed", SqlDbType.Int).Value = (Int32)CASHIER_SESSION_STATUS.CLOSED;
          _cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = WGDB.Now;

          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CloseCountRSession

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the deltas to the session's totals (and the collected amount to this object).
    //
    public Boolean UpdateSession(CountRSessionDeltas Deltas, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // The deltas are added to the stored values, not written over them, so each call must pass
      // only the change since the last one; passing a running total would count earlier amounts
      // again.
      _sb.AppendLine(" UPDATE   COUNTR_SESSIONS                                                             ");
      _sb.AppendLine("    SET   CRS_WITHDRAWAL_AMOUNT       = CRS_WITHDRAWAL_AMOUNT       + @pWithdrawal    ");
      _sb.AppendLine("        , CRS_DEPOSIT_AMOUNT          = CRS_DEPOSIT_AMOUNT          + @pDeposit       ");
      _sb.AppendLine("        , CRS_TICKET_AMOUNT           = CRS_TICKET_AMOUNT           + @pTicket        ");
      _sb.AppendLine("        , CRS_COLLECTED_AMOUNT        = CRS_COLLECTED_AMOUNT        + @pCollected     ");
      _sb.AppendLine("        , CRS_MONEY_IN_AMOUNT         = CRS_MONEY_IN_AMOUNT         + @pMoneyIn       ");
      _sb.AppendLine("        , CRS_MONEY_OUT_AMOUNT        = CRS_MONEY_OUT_AMOUNT        + @pMoneyOut      ");
      _sb.AppendLine("        , CRS_TICKETS_INSERTED_AMOUNT = CRS_TICKETS_INSERTED_AMOUNT + @pTicketsIn     ");
      _sb.AppendLine("        , CRS_TICKETS_SWAP_AMOUNT     = CRS_TICKETS_SWAP_AMOUNT     + @pTicketsSwap   ");
      _sb.AppendLine("  WHERE   CRS_SESSION_ID              = @pSessionId                                   ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = this.Id;
          // Each delta is cast to Decimal for a money parameter; a negative delta lowers that
          // total.
          _cmd.Parameters.Add("@pWithdrawal", SqlDbType.Money).Value = (Decimal)Deltas.WithdrawalIncrement;
          _cmd.Parameters.Add("@pDeposit", SqlDbType.Money).Value = (Decimal)Deltas.DepositIncrement;
          _cmd.Parameters.Add("@pTicket", SqlDbType.Money).Value = (Decimal)Deltas.TicketIncrement;
          _cmd.Parameters.Add("@pCollected", SqlDbType.Money).Value = (Decimal)Deltas.CollectedAmount;
          _cmd.Parameters.Add("@pMoneyIn", SqlDbType.Money).Value = (Decimal)Deltas.MoneyInAmount;
          _cmd.Parameters.Add("@pMoneyOut", SqlDbType.Money).Value = (Decimal)Deltas.MoneyOutAmount;
          _cmd.Parameters.Add("@pTicketsIn", SqlDbType.Money).Value = (Decimal)Deltas.TicketsInsertedAmount;
          _cmd.Parameters.Add("@pTicketsSwap", SqlDbType.Money).Value = (Decimal)Deltas.TicketsSwapAmount;

          // No row with this Id gives false and leaves CollectedAmount unchanged.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        // Mirrored only after the row changed; for example 100 collected plus a delta of 40 leaves
        // 140 in both places.
        this.CollectedAmount += Deltas.CollectedAmount;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSession

    //------------------------------------------------------------------------------
    // PURPOSE: Takes back the session's collected amount (a cancelled cage collection of the kiosk).
    //
    public Boolean UpdateSession_UndoCollected(SqlTransaction SqlTrx)
    {
      try
      {
        // Sets the collected amount to 0 whatever it was, rather than subtracting one collection;
        // since the opening formula subtracts CRS_COLLECTED_AMOUNT, this raises what the kiosk's
        // next session starts with, for example from 0 to 500 when initial and collected were both
        // 500.
        using (SqlCommand _cmd = new SqlCommand("UPDATE COUNTR_SESSIONS SET CRS_COLLECTED_AMOUNT = 0 WHERE CRS_SESSION_ID = @pSessionId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = this.Id;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        // Cleared only after the row was updated.
        this.CollectedAmount = 0;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateSession_UndoCollected

    #endregion

    #region Private Methods

    private static Boolean DB_Read(String Where, Int64 Id, out CountRSession CountRSession, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      CountRSession = null;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   CRS_SESSION_ID                 ");
      _sb.AppendLine("        , CRS_COUNTR_ID                  ");
      _sb.AppendLine("        , CRS_INITIAL_AMOUNT             ");
      _sb.AppendLine("        , CRS_COLLECTED_AMOUNT           ");
      _sb.AppendLine("   FROM   COUNTR_SESSIONS                ");
      _sb.AppendLine(Where);

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No matching row returns false with CountRSession still null.
            if (!_reader.Read())
            {
              return false;
            }

            CountRSession = new CountRSession();
            CountRSession.Id = _reader.GetInt64(0);
            // The cashier session id is taken from the same column as Id.
            CountRSession.CashierSesionId = CountRSession.Id;
            CountRSession.KioskId = Convert.ToInt32(_reader[1]);
            // A NULL amount throws here and ends in the catch, which returns false, though
            // CountRSession was already assigned at that point.
            CountRSession.InitialAmount = _reader.GetDecimal(2);
            CountRSession.CollectedAmount = _reader.GetDecimal(3);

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
