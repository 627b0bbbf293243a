/*
 * Supplies DataTables about kiosks: a kiosk's cashier movements and tickets, the enabled kiosks
 * sharing a venue with a cashier session or belonging to a given venue, and a bulk change of a
 * hidden flag on tickets. Each public method opens a DB_TRX and hands its SqlTransaction to a
 * private overload of the same name, which builds the SQL, runs it and reports success as a
 * Boolean. Errors are logged and converted to false at both levels, so callers see no exception.
 * Only the hidden-flag update commits anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallKiosksBL
  {
    /// <summary>
    /// Column names of the tables returned by GetKiosksByCashierSessionId and GetKiosksByVenueId,
    /// so callers can address kiosk name, kiosk id, venue id and bank id without repeating
    /// literals; they must stay in step with the SELECT lists of those queries.
    /// </summary>
    public const string KioskDisplayMember = "CR_NAME";
    public const string KioskValueMember = "CR_COUNTR_ID";
    public const string KioskAreaId = "VE_VENUE_ID";
    public const string KioskBankId = "BK_BANK_ID";

    /// <summary>
    /// The out table is created before the try so the caller receives a non-null DataTable whether
    /// the result is true or false.
    /// </summary>
    public bool GetLastMovements(int KioskId, out DataTable LastMovements)
    {
      LastMovements = new DataTable();
      try
      {
        // The read runs inside this transaction and nothing is committed; the transaction only
        // bounds the query and is released when the using block ends.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!GetLastMovements(KioskId, _db_trx.SqlTransaction, out LastMovements))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Same pattern as GetLastMovements: a non-null table on every path, and false after a logged
    /// failure.
    /// </summary>
    public bool GetLastTickets(int KioskId, out DataTable LastTickets)
    {
      LastTickets = new DataTable();
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!GetLastTickets(KioskId, _db_trx.SqlTransaction, out LastTickets))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    public bool GetKiosksByCashierSessionId(Int64 CashierSessionId, out DataTable Kiosks)
    {
      Kiosks = new DataTable();
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!GetKiosksByCashierSessionId(CashierSessionId, _db_trx.SqlTransaction, out Kiosks))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    public bool GetKiosksByVenueId(Int64 VenueId, out DataTable Kiosks)
    {
      Kiosks = new DataTable();
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!GetKiosksByVenueId(VenueId, _db_trx.SqlTransaction, out Kiosks))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Builds the movement list for a kiosk. The first CTE finds the kiosk's WRKP_SESSIONS rows in
    /// OPEN status, the second takes the cashier movements of those sessions' cashier sessions, and
    /// the final SELECT returns date, user, type, an empty description and an amount, newest first.
    /// No row limit is applied, so every matching movement of every open session is returned.
    /// </summary>
    private bool GetLastMovements(Int32 KioskId, SqlTransaction Trx, out DataTable LastMovements)
    {
      LastMovements = new DataTable();
      try
      {
        StringBuilder _sql_str = new StringBuilder();

        _sql_str.AppendLine("       WITH CTE_KIOSK_SESSION AS(                                                                    ");
        _sql_str.AppendLine("     SELECT   *                                                                                      ");
        _sql_str.AppendLine("       FROM   WRKP_SESSIONS                                                                          ");
        _sql_str.AppendLine("      WHERE   WS_KIOSK_ID = @kioskId                                                                 ");
        _sql_str.AppendLine("        AND   WS_STATUS = @status                                                                    ");
        _sql_str.AppendLine("          ) ,                                                                                        ");
        _sql_str.AppendLine("              CTE_MOVS AS(                                                                           ");
        _sql_str.AppendLine("     SELECT   *                                                                                      ");
        _sql_str.AppendLine("       FROM   CASHIER_MOVEMENTS                                                                      ");
        _sql_str.AppendLine(" INNER JOIN   CTE_KIOSK_SESSION                                                                      ");
        _sql_str.AppendLine("         ON   WS_CASHIER_SESSION_ID = CM_SESSION_ID                                                  ");
        // Only the four movement types bound below survive; any other movement of the session is
        // dropped here.
        _sql_str.AppendLine("        AND   CM_TYPE IN (@cm_refill, @cm_withdrawal, @cm_open_session, @cm_automatic_open_session)  ");
        _sql_str.AppendLine("          )                                                                                          ");
        _sql_str.AppendLine("                                                                                                     ");
        _sql_str.AppendLine("     SELECT   CM_DATE                                                                                ");
        _sql_str.AppendLine("            , CM_USER_NAME                                                                           ");
        _sql_str.AppendLine("            , CM_TYPE                                                                                ");
        // CM_TYPE_DESC always comes back as an empty string; it only makes sure the DataTable has
        // a column of that name.
        _sql_str.AppendLine("            , '' AS  CM_TYPE_DESC                                                                    ");
        // Automatic reopen rows report CM_INITIAL_BALANCE, and every other type reports add amount
        // plus sub amount.
        _sql_str.AppendLine("            , CASE WHEN CM_TYPE = @cm_automatic_open_session THEN CM_INITIAL_BALANCE                 ");
        _sql_str.AppendLine("              ELSE SUM(CM_ADD_AMOUNT +CM_SUB_AMOUNT) END AS AMOUNT                                   ");
        _sql_str.AppendLine("       FROM   CTE_MOVS                                                                               ");
        // Because CM_ADD_AMOUNT and CM_SUB_AMOUNT are grouping columns, SUM only merges movements
        // identical in all six grouped values: two movements with the same date, user and type,
        // each with add 10 and sub 0, become one row with AMOUNT 20, while add 10 and add 15 stay
        // as two rows.
        _sql_str.AppendLine("   GROUP BY   CM_DATE                                                                                ");
        _sql_str.AppendLine("            , CM_USER_NAME                                                                           ");
        _sql_str.AppendLine("            , CM_TYPE                                                                                ");
        _sql_str.AppendLine("            , CM_ADD_AMOUNT                                                                          ");
        _sql_str.AppendLine("            , CM_SUB_AMOUNT                                                                          ");
        _sql_str.AppendLine("            , CM_INITIAL_BALANCE                                                                     ");
        _sql_str.AppendLine("   ORDER BY   CM_DATE DESC                                                                           ");

        using (SqlCommand _sql_comm = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_comm.Parameters.Add("@kioskId", SqlDbType.Int).Value = KioskId;
          // WS_STATUS is compared with the OPEN value of the cashier-session status enum.
          _sql_comm.Parameters.Add("@status", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
          // These four values decide which movement types CTE_MOVS keeps; the last one also drives
          // the CASE that picks the initial balance.
          _sql_comm.Parameters.Add("@cm_refill", SqlDbType.Int).Value = CASHIER_MOVEMENT.WELVOLIA_TICKET_EMISSION;
          _sql_comm.Parameters.Add("@cm_withdrawal", SqlDbType.Int).Value = CASHIER_MOVEMENT.WELVOLIA_TICKET_TITO_PAYMENT;
          _sql_comm.Parameters.Add("@cm_open_session", SqlDbType.Int).Value = CASHIER_MOVEMENT.OPEN_SESSION;
          _sql_comm.Parameters.Add("@cm_automatic_open_session", SqlDbType.Int).Value = CASHIER_MOVEMENT.CLOSING_AUTOMATIC_REOPEN;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_comm))
          {
            // Fill creates the result columns in the empty table; a kiosk with no matching
            // movements still returns true with zero rows.
            _sql_adap.Fill(LastMovements);
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns the ticket list produced by SP_LastKioskTickets for the kiosk, passing it the kiosk
    /// id and four localized texts looked up through Resource.String on each call.
    /// </summary>
    private bool GetLastTickets(Int32 KioskId, SqlTransaction Trx, out DataTable LastTickets)
    {
      LastTickets = new DataTable();

      StringBuilder _sql_str = new StringBuilder();
      _sql_str.AppendLine("EXEC SP_LastKioskTickets @pkioskId, @STR_TICKETCREATION, @STR_TYPE_AWARDPAYMENT, @STR_TYPE_AWARDPAYMENT_REFILL, @STR_TYPE_AWARDPAYMENT_REFUND");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_comm = new SqlCommand(_sql_str.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_comm.Parameters.Add("@pkioskId", SqlDbType.Int).Value = KioskId;
            // The VarChar parameters are given no explicit size, so SqlClient derives it from each
            // string's length.
            _sql_comm.Parameters.Add("@STR_TICKETCREATION", SqlDbType.VarChar).Value = Resource.String("STR_FRM_GAMING_HALL_KIOSKS_LASTTICKETS_DATAGRID_TYPE_TICKETCREATION");
            _sql_comm.Parameters.Add("@STR_TYPE_AWARDPAYMENT", SqlDbType.VarChar).Value = Resource.String("STR_FRM_GAMING_HALL_KIOSKS_LASTTICKETS_DATAGRID_TYPE_AWARDPAYMENT");
            _sql_comm.Parameters.Add("@STR_TYPE_AWARDPAYMENT_REFILL", SqlDbType.VarChar).Value = Resource.String("STR_FRM_GAMING_HALL_KIOSKS_LASTTICKETS_DATAGRID_TYPE_AWARDPAYMENT_REFILL");
            _sql_comm.Parameters.Add("@STR_TYPE_AWARDPAYMENT_REFUND", SqlDbType.VarChar).Value = Resource.String("STR_FRM_GAMING_HALL_KIOSKS_LASTTICKETS_DATAGRID_TYPE_AWARDPAYMENT_REFUND");

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_comm))
            {
              _sql_adap.Fill(LastTickets);
            }
            // True as soon as the fill completes, with or without rows.
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Lists the enabled kiosks whose bank lies in the same venue as the cashier terminal of the
    /// given session. The first CTE resolves session to cashier terminal to bank to venue through
    /// FN_GETBANKAREAVENUEINFO. The second joins each enabled COUNTR row to its venue and keeps the
    /// matches. An unknown session id leaves the first CTE empty, so the result is an empty table
    /// with true.
    /// </summary>
    private bool GetKiosksByCashierSessionId(Int64 CashierSessionId, SqlTransaction Trx, out DataTable Kiosks)
    {
      Kiosks = new DataTable();
      try
      {
        StringBuilder _sql_str = new StringBuilder();
        // Obtains the venues of the kiosks and the cashiers 
        _sql_str.AppendLine("       WITH   CTE_CASHIER_BANK_ID AS(                             ");
        _sql_str.AppendLine("     SELECT   VE_VENUE_ID                                         ");
        _sql_str.AppendLine("       FROM   CASHIER_SESSIONS                                    ");
        _sql_str.AppendLine(" INNER JOIN   CASHIER_TERMINALS                                   ");
        _sql_str.AppendLine("         ON   CS_CASHIER_ID = CT_CASHIER_ID                       ");
        _sql_str.AppendLine(" INNER JOIN   DBO.FN_GETBANKAREAVENUEINFO(NULL)                   ");
        _sql_str.AppendLine("         ON   BK_BANK_ID = CT_BANK_ID                             ");
        _sql_str.AppendLine("      WHERE   CS_SESSION_ID = @pCashierSessionId                  ");
        _sql_str.AppendLine("         ),                                                       ");
        _sql_str.AppendLine("              CTE_KIOSKS AS(                                      ");
        // COUNTR.* is extended with the venue and bank ids from the function; the outer SELECT
        // then narrows to the four columns named by the class constants.
        _sql_str.AppendLine("     SELECT   COUNTR.*, INFO.VE_VENUE_ID, INFO.BK_BANK_ID         ");
        _sql_str.AppendLine("       FROM   COUNTR                                              ");
        _sql_str.AppendLine(" INNER JOIN   DBO.FN_GETBANKAREAVENUEINFO(NULL) INFO              ");
        _sql_str.AppendLine("         ON   BK_BANK_ID = CR_BANK_ID                             ");
        _sql_str.AppendLine(" INNER JOIN   CTE_CASHIER_BANK_ID                                 ");
        _sql_str.AppendLine("         ON   CTE_CASHIER_BANK_ID.VE_VENUE_ID = INFO.VE_VENUE_ID  ");
        // Disabled kiosks are left out even when their venue matches.
        _sql_str.AppendLine("      WHERE   CR_ENABLED=1                                        ");
        _sql_str.AppendLine("          )                                                       ");
        _sql_str.AppendLine("    SELECT   CR_COUNTR_ID                                         ");
        _sql_str.AppendLine("           , CR_NAME                                              ");
        _sql_str.AppendLine("           , VE_VENUE_ID                                          ");
        _sql_str.AppendLine("           , BK_BANK_ID                                           ");
        _sql_str.AppendLine("       FROM   CTE_KIOSKS                                          ");
        _sql_str.AppendLine("  ORDER BY   CR_NAME                                              ");

        using (SqlCommand _sql_comm = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_comm.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_comm))
          {
            _sql_adap.Fill(Kiosks);
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Same result shape as GetKiosksByCashierSessionId, but the venue is given directly and
    /// filtered in a single CTE; a venue with no enabled kiosks gives an empty table and true.
    /// </summary>
    private bool GetKiosksByVenueId(Int64 VenueId, SqlTransaction Trx, out DataTable Kiosks)
    {
      Kiosks = new DataTable();
      try
      {
        StringBuilder _sql_str = new StringBuilder();
        // Obtains the kiosks from an Venue Id
        _sql_str.AppendLine("       WITH   CTE_KIOSKS AS(                                      ");
        _sql_str.AppendLine("     SELECT   COUNTR.*, INFO.VE_VENUE_ID, INFO.BK_BANK_ID         ");
        _sql_str.AppendLine("       FROM   COUNTR                                              ");
        _sql_str.AppendLine(" INNER JOIN   DBO.FN_GETBANKAREAVENUEINFO(NULL) INFO              ");
        _sql_str.AppendLine("         ON   BK_BANK_ID = CR_BANK_ID                             ");
        _sql_str.AppendLine("      WHERE   CR_ENABLED=1 AND INFO.VE_VENUE_ID = @pVenueId        ");
        _sql_str.AppendLine("          )                                                       ");
        _sql_str.AppendLine("    SELECT   CR_COUNTR_ID                                         ");
        _sql_str.AppendLine("           , CR_NAME                                              ");
        _sql_str.AppendLine("           , VE_VENUE_ID                                          ");
        _sql_str.AppendLine("           , BK_BANK_ID                                           ");
        _sql_str.AppendLine("       FROM   CTE_KIOSKS                                          ");
        _sql_str.AppendLine("  ORDER BY   CR_NAME                                              ");

        using (SqlCommand _sql_comm = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_comm.Parameters.Add("@pVenueId", SqlDbType.BigInt).Value = VenueId;
          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_comm))
          {
            _sql_adap.Fill(Kiosks);
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Update Hidden row by Ticket Id
    /// </summary>
    /// <param name="TicketsId"></param>
    /// <param name="Hidden"></param>
    /// <returns></returns>
    public bool UpdateHiddenRowByTicketId(List<long> TicketsId, bool Hidden)
    {
      // The commit happens inside the private overload and only when a row changed, so false also
      // covers the case where none of the ids exists. A null list throws while the SQL is built,
      // outside the private overload's try, and is logged here.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!UpdateHiddenRowByTicketId(TicketsId, Hidden, _db_trx.SqlTransaction))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // UpdateHiddenRowByTicketId

    /// <summary>
    /// Update Hidden row by Ticket Id
    /// </summary>
    /// <param name="TicketsId"></param>
    /// <param name="Hidden"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private bool UpdateHiddenRowByTicketId(List<long> TicketsId, bool Hidden, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_str = new StringBuilder();
      _sql_str.AppendLine("UPDATE    TICKETS                                                                                      ");
      _sql_str.AppendLine("   SET    TI_HIDDEN_ROW = @pHidden                                                                     ");
      // The ids are written directly into the SQL text: for [5, 12] the clause reads IN (5,12). An
      // empty list produces IN (), which SQL Server rejects; the SqlException is logged as a
      // warning and false is returned.
      _sql_str.AppendLine(" WHERE    TI_TICKET_ID IN (" + string.Join(",", TicketsId.ConvertAll(t => t.ToString()).ToArray()) + ")");
      try
      {
        using (SqlCommand _sql_comm = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_comm.Parameters.Add("@pHidden", SqlDbType.Bit).Value = Hidden;
          // Commits only when ExecuteNonQuery reports at least one updated row; with zero rows
          // nothing is committed here and false is returned.
          if (_sql_comm.ExecuteNonQuery() > 0)
          {
            SqlTrx.Commit();
            return true;
          }
        }
      }
      catch (System.Data.SqlClient.SqlException _sql_ex)
      {
        // Timeouts (number -2) return false without a log entry.
        if (_sql_ex.Number != -2)
        {
          Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // UpdateHiddenRowByTicketId
  }
}
