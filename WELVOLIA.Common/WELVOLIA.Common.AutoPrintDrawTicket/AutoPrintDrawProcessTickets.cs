/*
 * Runs one endless background thread. Each pass finds accounts with recent activity, generates
 * their draw tickets in one transaction, then copies every ticket still pending print into
 * AutoPrintDrawTickets.m_queue_draw_tickets, which the printer threads read. Init starts the
 * thread, and each further call starts another and overwrites the field. Each pass first waits the
 * sleep chosen by the previous pass: 60 s when neither an electronic drawing exists nor auto print
 * is enabled, 1 s when this service isn't principal, otherwise the configured period. A failing
 * step logs, skips the rest of the pass and waits that period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Reflection;
using System.Text;
using System.Threading;
using WELVOLIA.Common.ElectronicDrawing;
using WELVOLIA.Common.ElectronicDrawing.DB;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.AutoPrintDrawTicket
{
  // Uses the AutoPrintDrawTickets queue (m_queue_draw_tickets), ticket entry, status names and the
  // Draws.CommonGenerateTickets overload (not a PromoBox generation).
  /// <summary>
  /// Background producer. It finds recently active accounts, generates their draw tickets and puts
  /// pending-print tickets on the shared queue that the printer threads read from.
  /// </summary>
  public static class AutoPrintDrawProcessTickets
  {
    #region Const

    private const String DT_COLUMN_ACCOUNT_ID = "ACCOUNT_ID";
    private const String DT_COLUMN_AUTO_PRINT_STATUS_PENDING = "AUTO_PRINT_STATUS_PENDING";
    private const String DT_COLUMN_AUTO_PRINT_STATUS_NONE = "AUTO_PRINT_STATUS_NONE";
    private const String EXCEPTION_WCP_PROCESS_AUTOPRINT_STATUS_TASK = @"Exception into class AutoPrintDrawProcessTickets.";
    private const String EXCEPTION_WCP_AUTOPRINT_TASK = @"Exception into class AutoPrintDrawTickets.";
    private const String EXCEPTION_MESSAGE = ". Message: ";

    #endregion Const

    #region Attributes

    //Thread
    static Thread m_thread_create_tickets;

    #endregion Attributes

    #region Public methods

    public static void Init()
    {
      try
      {
        // The thread runs MainProcessCreateTickets with no exit condition. An exception while
        // creating or starting it is only logged, and Init returns normally.
        m_thread_create_tickets = new Thread(MainProcessCreateTickets);
        m_thread_create_tickets.SetApartmentState(ApartmentState.STA);
        m_thread_create_tickets.Name = "DrawAutoPrintProcessTicketsThread";
        m_thread_create_tickets.Start();
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    #endregion Public methods

    #region Private methods

    private static void MainProcessCreateTickets()
    {
      Int32 _sleep_time;
      List<CardData> _accounts;
      List<AutoPrintDrawVoucherTickets> _internal_account;
      IDataBaseRepository _db_repository;

      // Starting at 0 makes the first pass check right away.
      _sleep_time = 0;
      _accounts = new List<CardData>();
      _internal_account = new List<AutoPrintDrawVoucherTickets>();
      _db_repository = new DataBaseRepository();
      while (true)
      {
        try
        {
          // The sleep comes first in the loop, so every continue below still waits the value set
          // just before it.
          Thread.Sleep(_sleep_time);

          // The long 60 s wait is taken only when both checks fail. Either an existing electronic
          // drawing or the auto print setting lets the pass go on.
          if (!_db_repository.ExistElectronicDrawing() && !AutoPrintDrawTickets.IsAutoPrintDrawTicketEnabled())
          {
            _sleep_time = 60000;

            continue;
          }

          // Only the principal WCP service generates and queues tickets; other instances recheck
          // every second.
          if (!Services.IsPrincipal("WCP"))
          {
            _sleep_time = 1000;

            continue;
          }

          // Converts seconds to milliseconds. A period of 30 gives a 30000 ms wait before the next
          // pass, and that wait also applies after a failed step below.
          _sleep_time = 1000 * GeneralParam.GetInt32("AutoprintDrawticket", "TimeSecondsPeriodForGetTickets", 30, 15, 300);

          // Generation comes before queueing, so the pending read at the end sees the tickets this
          // pass has just committed.
          if (!GetAccountsByPlaySessionStatus(out _accounts))
          {
            Log.Error(String.Format("AutoPrintDraw Error: Error in GetAccountsByPlaySessionStatus()"));

            continue;
          }

          if (!ProcessTicketsByAccounts(_accounts))
          {
            Log.Error(String.Format("AutoPrintDraw Error: Error in ProcessTicketsByAccounts()"));

            continue;
          }

          if (!EnqueueDrawTickets())
          {
            Log.Error(String.Format("AutoPrintDraw Error: Error in EnqueueDrawTickets()"));
          }
        }
        catch (Exception _ex)
        {
          // An exception ends only this pass; the loop keeps running with the sleep time last set.
          Log.Exception(_ex);
          Log.Warning(String.Format("Exception into class AutoPrintDrawProcessTickets.DrawAutoPrintProcessTicketsThread. Message: {0} - {1} .", _ex.Message, WGDB.Now));
        }
      }
    }


    /// <summary>
    /// Get Accounts with play session status opened
    /// </summary>
    /// <param name="AccountsList"></param>
    /// <returns></returns>
    private static Boolean GetAccountsByPlaySessionStatus(out List<CardData> AccountsList)
    {
      StringBuilder _sb;
      DataTable _temp_dt;
      DateTime _minimum_last_play_session;

      _temp_dt = new DataTable();
      AccountsList = new List<CardData>();

      CardData _temp_account;
      _temp_account = null;

      // Math.Abs and then "* -1" make the offset negative whatever sign the parameter has. For
      // example, 2 gives a cutoff two minutes before WGDB.Now.
      _minimum_last_play_session = WGDB.Now.AddMinutes(Math.Abs(GeneralParam.GetInt32("AutoprintDrawticket", "TimeMinutesOffSetGetAccounts", 2, 1, 60)) * -1);

      try
      {
        _sb = new StringBuilder();
        // Only AC_LAST_ACTIVITY is tested, with an index hint. Every account active at or after
        // the cutoff is read.
        _sb.AppendLine("SELECT  AC_ACCOUNT_ID                                ");
        _sb.AppendLine("  FROM  ACCOUNTS WITH (INDEX( IX_AC_LAST_ACTIVITY) ) ");
        _sb.AppendLine(" WHERE  AC_LAST_ACTIVITY >= @pLastActivity           ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pLastActivity", SqlDbType.DateTime).Value = _minimum_last_play_session;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              // All ids are read in one Fill, then each account is loaded in full by its own
              // DB_CardGetAllData call.
              _sql_da.Fill(_temp_dt);

              foreach (DataRow _row in _temp_dt.Rows)
              {
                _temp_account = new CardData();

                // An account that fails to load is logged and left out, and the method still
                // returns true for the rest.
                if (!CardData.DB_CardGetAllData((Int64)_row["AC_ACCOUNT_ID"], _temp_account))
                {
                  Log.Error(String.Format("AutoPrintDraw Error: Error in GetAccountsByPlaySessionStatus(). AccountId: {0}", (Int64)_row["AC_ACCOUNT_ID"]));
                }
                else
                {
                  AccountsList.Add(_temp_account);
                }

              }
            }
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
    /// Create Tickets for NotificationAutoPrint Account
    /// </summary>
    /// <param name="CardDataList"></param>
    /// <returns></returns>
    private static Boolean ProcessTicketsByAccounts(List<CardData> CardDataList)
    {
      DrawNumberList _draw_number_list;
      List<DrawTicket> _draws_tickets;
      Int64 _result_id;
      CashierSessionInfo _cashier_session_info;
      Boolean _tickets_created = false;

      _draws_tickets = null;
      _cashier_session_info = null;

      try
      {

        // Tickets are generated under the system cashier session. Without one, nothing is
        // generated and the pass stops here with false.
        _cashier_session_info = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        if (_cashier_session_info == null)
        {
          Log.Error(String.Format("AutoPrintDraw Error: Error in GetSystemCashierSessionInfo()"));

          return false;
        }

        // All accounts share one transaction, committed once after the loop. An exception before
        // Commit skips it and returns false, so no account's tickets from this pass are committed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          foreach (CardData _card_data in CardDataList)
          {
            _draws_tickets = null;

            // A failed account is logged and the loop moves on, so one bad account doesn't stop
            // ticket generation for the others.
            if (!Draws.CommonGenerateTickets(_card_data,
                                               false,
                                               null,
                                               _cashier_session_info.CashierSessionId,
                                               true,
                                               _db_trx.SqlTransaction,
                                               out _draw_number_list,
                                               out _draws_tickets,
                                               out _result_id,
                                               false))
            {
              Log.Error(String.Format("AutoPrintDraw Error: Error in CommonGenerateTickets(). AccountId: {0}", _card_data.AccountId));
            }
            else
            {
              _tickets_created = !_tickets_created && _draws_tickets != null && _draws_tickets.Count > 0;
            }
          }

          _db_trx.Commit();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    // Queues the tickets still pending print for the printer threads (the name AutoPrintDrawTickets calls).
    public static Boolean DrawTicketPendingPrintEnqueue()
    {
      // Runs the same query and enqueue as the thread's last step, for callers outside the loop,
      // and returns its result.
      return EnqueueDrawTickets();
    } // DrawTicketPendingPrintEnqueue

    /// <summary>
    /// Encolar Tickets de Cuentas Conectadas.
    /// </summary>
    private static Boolean EnqueueDrawTickets()
    {
      StringBuilder _sb;
      DataTable _draw_tickets;
      AutoPrintDrawVoucherTickets _voucher_printer_ticket;

      _draw_tickets = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("    SELECT   DT_ID                                    ");
        _sb.AppendLine("           , DT_ACCOUNT_ID                            ");
        _sb.AppendLine("           , DT_AUTO_PRINT_STATUS                     ");
        _sb.AppendLine("           , CV_HTML                                  ");
        _sb.AppendLine("           , DR_AUTO_PRINT                            ");
        _sb.AppendLine("      FROM   DRAW_TICKETS                             ");
        _sb.AppendLine("INNER JOIN   CASHIER_VOUCHERS                         ");
        _sb.AppendLine("        ON   DT_VOUCHER_ID        = CV_VOUCHER_ID     ");
        _sb.AppendLine("INNER JOIN   DRAWS                                    ");
        _sb.AppendLine("        ON   DT_DRAW_ID        = DR_ID                ");
        // The inner joins mean a pending ticket with no matching voucher or draw row is not read.
        // Every pending ticket is read, not only those of the accounts handled in this pass.
        _sb.AppendLine("     WHERE   DT_AUTO_PRINT_STATUS = @pAutoPrintStatus ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {

            _cmd.Parameters.Add("@pAutoPrintStatus", SqlDbType.TinyInt).Value = Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus.Pending;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              _sql_da.Fill(_draw_tickets);

              foreach (DataRow _row in _draw_tickets.Rows)
              {
                _voucher_printer_ticket = new AutoPrintDrawVoucherTickets(
                                                              (Int64)_row["DT_ID"]
                                                            , (Int64)_row["DT_ACCOUNT_ID"]
                                                            , (Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus)Enum.Parse(typeof(Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus), _row["DT_AUTO_PRINT_STATUS"].ToString())
                                                            , (Bralavia.Constants.Legacy.Draws.DrawEntryType)_row["DR_AUTO_PRINT"]
                                                           );
                // The same pending tickets are read again on each pass while they stay pending. A
                // ticket is enqueued only when Contains finds no equal item already in the queue.
                if (!AutoPrintDrawTickets.m_queue_draw_tickets.Contains(_voucher_printer_ticket))
                {
                  AutoPrintDrawTickets.m_queue_draw_tickets.Enqueue(_voucher_printer_ticket);
                }
              }

            }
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

    #endregion Private methods
  }
}
