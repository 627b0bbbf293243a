/*
 * Builds lists of gaming-hall terminals to refill, reads earlier refill movements for a cashier
 * session and venue, and hands refills to TerminalCashierCollection. The static helpers merge
 * terminals into a list the caller owns, keyed by TerminalId, and report back which ones were
 * newly added. The query methods come in pairs: one opens its own DB_TRX and delegates to the
 * overload that takes a SqlTransaction. CheckBeforeRefill gives its verdict through a
 * ProcessResult code, and TranslateRefillResult turns those codes into resource text. Most methods
 * catch and log exceptions and return false, so true means the work ran without throwing, not that
 * the business check passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;
using Bralavia.Logger;
using Bralavia.Enums;

namespace WELVOLIA.CommonA.GamingHall
{
  public class GamingHallRefillBL
  {
    /// <summary>
    /// Adds the terminal only when it is non-null, has a positive TerminalId and is not already in
    /// TerminalsList. Items receives the same terminal, so it holds either that one terminal or
    /// nothing. The method returns true even when nothing was added.
    /// </summary>
    public static Boolean AddTerminalToList(GamingHallTerminalRefill TerminalRefill, Int64 CashierSessionId, ref List<GamingHallTerminalRefill> TerminalsList, out List<GamingHallTerminalRefill> Items)
    {
      Items = new List<GamingHallTerminalRefill>();

      try
      {
        // Example: TerminalsList already holds TerminalId 7 and the refill has id 7, so both lists
        // stay unchanged, Items is empty and the result is true. A null TerminalRefill stops the
        // check before Find is reached.
        if ((TerminalRefill != null) && TerminalRefill.TerminalId > 0 && TerminalsList.Find(t => t.TerminalId == TerminalRefill.TerminalId) == null)
        {
          TerminalsList.Add(TerminalRefill);
          Items.Add(TerminalRefill);
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Loads terminals for the provider, session, user and venue inside its own transaction, then
    /// appends to TerminalsList only those whose TerminalId it does not already hold. Items is then
    /// narrowed to just the terminals that were appended.
    /// </summary>
    public static Boolean AddTerminalRangeToList(String Provider, ref List<GamingHallTerminalRefill> TerminalsList, Int64 CashierSessionId, Int32 userId, String venueExternalId, out List<GamingHallTerminalRefill> Items)
    {
      Items = new List<GamingHallTerminalRefill>();

      try
      {
        // The transaction is only used for the load and is disposed before the merge, which works
        // purely in memory.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          GamingHallCollections PsaCollection = new GamingHallCollections();

          Items = PsaCollection.GetTerminalRangeCollectionData(Provider, CashierSessionId, userId, venueExternalId, _db_trx);
        }

        if (Items.Count > 0)
        {
          List<Int32> itemsToRemove = new List<Int32>();
          // Example: TerminalsList holds id 3 and the load returns ids 3 and 4. Only 4 is
          // appended, itemsToRemove becomes [3], and Items ends up as [4].
          foreach (var item in Items) // Remove duplicated items
          {
            if (TerminalsList.Find(t => t.TerminalId == item.TerminalId) == null)
            {
              TerminalsList.Add(item);
            }
            else
            {
              itemsToRemove.Add(item.TerminalId);
            }
          }

          // Filtering happens after the loop because removing entries from Items while enumerating
          // it with foreach would throw.
          Items = Items.FindAll(t => !itemsToRemove.Contains(t.TerminalId));
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Opens its own DB_TRX and delegates to the transactional overload. LastRefill is replaced by
    /// that overload's table even when it returns false.
    /// </summary>
    public Boolean GetRefills(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, String VenueId, out DataTable LastRefill)
    {
      LastRefill = new DataTable();

      try
      {
        using (DB_TRX DbTrx = new DB_TRX())
        {
          if (!GetRefills(CashierMovement, CashierSessionId, OperationCode, VenueId, DbTrx.SqlTransaction, out LastRefill)) { return false; }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Returns cashier movements of the given type for operations with the given code in this
    /// cashier session, at the venue whose external id matches, newest first. TERMINAL_ID and
    /// PROVIDER come back as empty-string columns, so the table has them even though the query has
    /// no per-terminal data.
    /// </summary>
    public Boolean GetRefills(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, String VenueId, SqlTransaction Trx, out DataTable LastRefill)
    {
      LastRefill = new DataTable();

      try
      {
        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine("     SELECT   '' AS TERMINAL_ID                             ");
        _sql.AppendLine("            , M.CM_DATE                                     ");
        _sql.AppendLine("            , U.GU_USERNAME                                 ");
        _sql.AppendLine("            , '' AS PROVIDER                                ");
        _sql.AppendLine("            , M.CM_CASHIER_NAME                             ");
        _sql.AppendLine("            , M.CM_ADD_AMOUNT                               ");
        _sql.AppendLine("       FROM   CASHIER_MOVEMENTS M                           ");
        // The session and operation-code filters apply to the account operation linked through
        // CM_RELATED_ID, not to columns of the movement itself.
        _sql.AppendLine(" INNER JOIN   ACCOUNT_OPERATIONS AO                         ");
        _sql.AppendLine("         ON   AO.AO_OPERATION_ID = M.CM_RELATED_ID          ");
        _sql.AppendLine(" INNER JOIN   GUI_USERS U                                   ");
        _sql.AppendLine("         ON   U.GU_USER_ID = M.CM_USER_ID                   ");
        _sql.AppendLine(" INNER JOIN   VENUES V                                      ");
        _sql.AppendLine("         ON   V.VE_VENUE_ID = M.CM_VENUE_ID                 ");
        _sql.AppendLine("      WHERE   CM_TYPE = @pType                              ");
        _sql.AppendLine("        AND   AO.AO_CODE = @pAoCode                         ");
        _sql.AppendLine("        AND   AO.AO_CASHIER_SESSION_ID = @pCashierSessionId ");
        _sql.AppendLine("        AND   V.VE_EXTERNAL_VENUE_ID = @pVenueId            ");
        _sql.AppendLine("      ORDER   BY  M.CM_DATE DESC                            ");

        // The command runs on Trx's connection inside Trx, so the caller must pass an open
        // transaction.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = (Int64)CashierMovement;
          _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.NVarChar).Value = (String)VenueId;
          _sql_cmd.Parameters.Add("@pAoCode", SqlDbType.BigInt).Value = (Int64)OperationCode;
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = (Int64)CashierSessionId;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
          {
            // Fill leaves the table with zero rows when nothing matches, and the method still
            // returns true.
            _sql_adap.Fill(LastRefill);

            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    public Boolean GetRowKioskRefillHopperWithTicketPaid(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, String VenueId, out DataTable LastRefill)
    {
      LastRefill = new DataTable();

      try
      {
        using (DB_TRX DbTrx = new DB_TRX())
        {
          if (!GetRowKioskRefillHopperWithTicketPaid(CashierMovement, CashierSessionId, OperationCode, VenueId, DbTrx.SqlTransaction, out LastRefill)) { return false; }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Same column shape as GetRefills, but the movement is linked to its operation through
    /// cm_operation_id and must also join a ticket and the cashier terminal of that ticket's last
    /// action. The date comes from the ticket, and the amount is CM_SUB_AMOUNT renamed to
    /// CM_ADD_AMOUNT.
    /// </summary>
    public Boolean GetRowKioskRefillHopperWithTicketPaid(CASHIER_MOVEMENT CashierMovement, Int64 CashierSessionId, OperationCode OperationCode, String VenueId, SqlTransaction Trx, out DataTable LastRefill)
    {
      LastRefill = new DataTable();

      try
      {
        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine("     SELECT   '' AS TERMINAL_ID                                              ");
        _sql.AppendLine("            , T.ti_last_action_datetime AS CM_DATE                           ");
        _sql.AppendLine("            , U.GU_USERNAME                                                  ");
        _sql.AppendLine("            , '' AS PROVIDER                                                 ");
        // Example: cashier name CASHIER1 with terminal KIOSK2 becomes "CASHIER1 (KIOSK2)". Under
        // SQL Server's default settings, a NULL terminal name makes the whole value NULL.
        _sql.AppendLine("            , M.CM_CASHIER_NAME + ' (' + CT.CT_NAME + ')' AS CM_CASHIER_NAME ");
        _sql.AppendLine("            , M.CM_SUB_AMOUNT AS CM_ADD_AMOUNT                               ");
        _sql.AppendLine("       FROM   CASHIER_MOVEMENTS M                                            ");
        _sql.AppendLine(" INNER JOIN   ACCOUNT_OPERATIONS AO                                          ");
        _sql.AppendLine("         ON   AO.AO_OPERATION_ID = M.cm_operation_id                         ");
        _sql.AppendLine(" INNER JOIN  TICKETS T                                                       ");
        _sql.AppendLine("         ON  T.TI_TRANSACTION_ID = AO.AO_OPERATION_ID                         ");
        _sql.AppendLine(" INNER JOIN  CASHIER_TERMINALS CT                                            ");
        _sql.AppendLine("         ON  CT.CT_CASHIER_ID = T.TI_LAST_ACTION_TERMINAL_ID                  ");
        _sql.AppendLine(" INNER JOIN   GUI_USERS U                                                    ");
        _sql.AppendLine("         ON   U.GU_USER_ID = M.CM_USER_ID                                    ");
        _sql.AppendLine(" INNER JOIN   VENUES V                                                       ");
        _sql.AppendLine("         ON   V.VE_VENUE_ID = M.CM_VENUE_ID                                  ");
        _sql.AppendLine("      WHERE   CM_TYPE = @pType                                               ");
        _sql.AppendLine("        AND   AO.AO_CODE = @pAoCode                                          ");
        _sql.AppendLine("        AND   AO.AO_CASHIER_SESSION_ID = @pCashierSessionId                  ");
        _sql.AppendLine("        AND   V.VE_EXTERNAL_VENUE_ID = @pVenueId                             ");
        _sql.AppendLine("        AND   T.TI_STATUS = 2                                                ");
        _sql.AppendLine("      ORDER   BY  M.CM_DATE DESC                                             ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pType", SqlDbType.BigInt).Value = (Int64)CashierMovement;
          _sql_cmd.Parameters.Add("@pVenueId", SqlDbType.NVarChar).Value = (String)VenueId;
          _sql_cmd.Parameters.Add("@pAoCode", SqlDbType.BigInt).Value = (Int64)OperationCode;
          _sql_cmd.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = (Int64)CashierSessionId;

          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
          {
            _sql_adap.Fill(LastRefill);

            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// An empty or null list returns false without contacting the collection, leaving Voucher null
    /// and Result ERROR. Otherwise the result, voucher and status come straight from
    /// TerminalsRefillHopperThroughCashier. The list of refills that were not executed is
    /// discarded.
    /// </summary>
    public Boolean RefillHoppersThroughCashier(List<GamingHallTerminalRefill> Refills, CashierSessionInfo CashierSessionInfo, out VoucherTerminalsRefill Voucher, out ProcessResult Result)
    {
      Voucher = null;
      Result = ProcessResult.ERROR;

      if (Refills == null || Refills.Count == 0)
      {
        return false;
      }

      TerminalCashierCollection _terminal_cashier = new TerminalCashierCollection(CashierSessionInfo);

      // Refills is passed by ref to this method's own parameter, so if the collection replaces the
      // list, the caller does not see the new reference.
      return _terminal_cashier.TerminalsRefillHopperThroughCashier(ref Refills, out List<GamingHallTerminalRefill> _not_executed, out Voucher, out Result);
    }

    /// <summary>
    /// Works inside the caller's SqlTrx and opens no transaction of its own, so committing or
    /// rolling back is left to the caller. A null Refill returns false with Result ERROR.
    /// </summary>
    public Boolean TerminalsRefillHopperWithoutCashierMovements(GamingHallTerminalRefill Refill, CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx, out ProcessResult Result)
    {
      Result = ProcessResult.ERROR;
      if (Refill == null)
      {
        return false;
      }

      TerminalCashierCollection terminalCashier = new TerminalCashierCollection(CashierSessionInfo);

      return terminalCashier.TerminalsRefillHopperWithoutCashierMovements(Refill, SqlTrx, out Result);
    }


    /// <summary>
    /// True only means the checks ran; the verdict is in Result. The checks run in order: an empty
    /// list gives ERROR, an unusable amount gives PARTIAL_EXECUTED, a short cashier balance gives
    /// NOT_EXECUTED, and otherwise CheckEGMsInProgress decides. TerminalsInProgress stays null for
    /// every early exit.
    /// </summary>
    public Boolean CheckBeforeRefill(List<GamingHallTerminalRefill> TerminalsRefill, CashierSessionInfo CashierSessionInfo, out ProcessResult Result, out List<String> TerminalsInProgress)
    {
      Decimal _total_terminals = 0;
      List<Int32> _terminal_ids = new List<Int32>();

      TerminalsInProgress = null;
      Result = ProcessResult.ERROR;
      try
      {
        using (DB_TRX DbTrx = new DB_TRX())
        {
          if (TerminalsRefill == null || TerminalsRefill.Count == 0)
          {
            Result = ProcessResult.ERROR;

            return true;
          }

          // Any terminal with a missing, empty or zero denomination total stops the check.
          // Example: three terminals where one totals 0 give PARTIAL_EXECUTED before any balance
          // is read.
          if (TerminalsRefill.FindAll(t => t.DenominationsCollect == null || t.DenominationsCollect.IsEmpty || t.DenominationsCollect.Total == Decimal.Zero).Count > 0)
          {
            Result = ProcessResult.PARTIAL_EXECUTED;

            return true;
          }

          _terminal_ids.AddRange(TerminalsRefill.ConvertAll(t => t.TerminalId));

          // The balance comparison applies only when refills are drawn from the cashier; otherwise
          // it goes straight to the in-progress check.
          if (GamingHallBL.IsRefillToCashier())
          {
            foreach (var terminal in TerminalsRefill)
            {
              _total_terminals += terminal.DenominationsCollect.Total;
            }

            // The summed totals are compared with the value UpdateSessionBalance returns, called
            // with a zero amount. Example: totals 100 and 250 give 350, so a returned value of 300
            // yields NOT_EXECUTED.
            if (Cashier.UpdateSessionBalance(DbTrx.SqlTransaction, CashierSessionInfo.CashierSessionId, 0, "", null, GU_USER_TYPE.GUI) < _total_terminals)
            {
              Result = ProcessResult.NOT_EXECUTED;

              return true;
            }
          }
        }

        // This runs after the DB_TRX has been disposed, so the in-progress check is not part of
        // that transaction.
        return GamingHallBL.CheckEGMsInProgress(_terminal_ids, out Result, out TerminalsInProgress);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Maps each ProcessResult to its resource string. Any code not listed, including ERROR, falls
    /// through to the generic error text. Several messages receive Environment.NewLine as a format
    /// argument.
    /// </summary>
    public Boolean TranslateRefillResult(ProcessResult Result, out String Message)
    {
      Message = String.Empty;

      try
      {
        switch (Result)
        {
          case ProcessResult.OK:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_OK");
            break;

          case ProcessResult.PARTIAL_EXECUTED:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_RESULT_AMOUNT_NOT_POPULATE");
            break;

          case ProcessResult.NOT_EXECUTED:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_RESULT_ENOUGH_MONEY_CAGE");
            break;

          case ProcessResult.CONTINUE:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_CONTINUE", Environment.NewLine);
            break;

          case ProcessResult.EGMS_IN_PROGRESS:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_TERMINALS_IN_PROGRESS", Environment.NewLine);
            break;

          default:
            Message = Resource.String("STR_UC_GAMINGHALL_REFILL_ERROR", Environment.NewLine);
            break;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }
  }
}
