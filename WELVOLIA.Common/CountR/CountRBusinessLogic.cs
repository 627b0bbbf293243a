//------------------------------------------------------------------------------
//   MODULE NAME: CountRBusinessLogic.cs
// 
//   DESCRIPTION: CountR database interaction
//------------------------------------------------------------------------------

using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.TITO;
using System.Transactions;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Drawings.Application;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.LPS.DataAccess.DAO;
using Bralavia.LPS.Domain.Dto;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.CommonExtended;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.DataAccess.Operations;
using Bralavia.Taxes.Application;
using Bralavia.Vouchers.Application.Builders.Helpers;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using static Bralavia.Constants.Legacy.CountRBusinessLogic;

namespace WELVOLIA.Common.CountR
{
  /// <summary>
  /// Static entry points for a CountR kiosk: opening and closing its cashier and CountR sessions,
  /// paying tickets out (CheckTicket, StartPayment, EndPayment), issuing tickets charged to an
  /// account (GetValidAccountNumber, ChargeAccount) and registering kiosk events as alarms.
  /// Database work runs on the caller's SqlTransaction except where a method opens its own DB_TRX.
  /// No method here commits or rolls back the caller's transaction, so a false result can leave
  /// earlier writes pending in it.
  /// </summary>
  public class CountRBusinessLogic
  {
    /// <summary>
    /// Last operation id, held in a plain static and so shared by every caller and thread.
    /// CheckTicket and ChargeAccount overwrite it with the id returned by InsertOperation.
    /// EndPayment copies it into its redeem params and passes it by ref to DB_CardCreditRedeem,
    /// which may replace it. EndPayment therefore works with whatever value the latest writer left.
    /// </summary>
    private static Int64 m_out_operationID = 0;
    public const int CLOSE_KIOSK_SESSION_RETRIES = 0;
    /// <summary>
    /// ThreadStatic gives each thread its own copy. ChargeAccount fills it through
    /// Common_CreateTicket and reads its TicketID and Amount on the same thread. A thread that has
    /// never issued a ticket sees null.
    /// </summary>
    [ThreadStatic]
    public static WELVOLIA.CommonA.Ticket m_current_ticket;
    /// <summary>
    /// Built once, when the class is first used, and shared by CheckTicket and ChargeAccount to
    /// insert operations.
    /// </summary>
    private static IOperationsController operationsController = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

    /// <summary>
    /// Get countR sessions by countR session id (wrapper)
    /// </summary>
    public static Boolean GetCountRSessionsById(Int64 CountRSessionId, out CountRSession CountRSession, SqlTransaction SqlTrx)
    {
      CountRSession = null;
      CashierSessionInfo _cashier_session_info = null;

      // The cashier session info found by the lookup is dropped; the overload below returns it as
      // well.
      return CountRSession.GetCountRSessionById(CountRSessionId, out CountRSession, out _cashier_session_info, SqlTrx);
    }
    /// <summary>
    /// Same lookup as the wrapper above, but it also returns the cashier session the CountR session
    /// belongs to.
    /// </summary>
    public static Boolean GetCountRSessionsById(Int64 CountRSessionId, out CountRSession CountRSession, out CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      CountRSession = null;
      CashierSessionInfo = null;

      return CountRSession.GetCountRSessionById(CountRSessionId, out CountRSession, out CashierSessionInfo, SqlTrx);
    }
    /// <summary>
    /// Returns the cashier session of a CountR, opening one if needed, and the matching CountR
    /// session in CRS. It returns null, with CRS null, when the CountR is disabled or no cashier
    /// session id above zero is obtained. When LpsThreadConnected is true, both sessions come from
    /// Cashier and CountRSession directly. Otherwise they come from the live operation session
    /// records through the two private Lps helpers, and the session info is assembled here.
    /// </summary>
    public static CashierSessionInfo GetorOpenCountRSessions(CountR CountR, SqlTransaction SqlTrx, out CountRSession CRS)
    {
      Int64 _cashier_session_id;
      Boolean _newly_created;
      CashierSessionInfo _csi = null;
      CRS = null;
      
      if (CountR.Enabled)
      {
        _csi = new CashierSessionInfo();

        // The id may be null. The branch taken when LpsThreadConnected is false reads .Value, so
        // that path needs the CountR to have an associated cashier terminal.
        int? iAssociatedCashierTerminalId = CountR.GetAssociatedCashierTerminalId(CountR.Id, SqlTrx);
        if (LocalPaymentSystem.LpsThreadConnected)
        {
          Cashier.GetOrOpenSystemCashierSession(GU_USER_TYPE.SYS_COUNTR, CountR.Name, out _cashier_session_id, out _newly_created, SqlTrx, iAssociatedCashierTerminalId, CountR.BankId); 
        }
        else
        {
          GetOrOpenCountSystemCashierSessionLps(iAssociatedCashierTerminalId.Value, CountR, out _cashier_session_id, out _newly_created, SqlTrx);
        }

        // A session id of zero or less means no session could be obtained, and null is returned.
        if (_cashier_session_id > 0)
        {
          if (LocalPaymentSystem.LpsThreadConnected)
          {
            Cashier.GetCashierSessionById(_cashier_session_id, out _csi, SqlTrx);
          }
          else
          {
            int _cage_user_id;
            string _cage_user_name;

            // Without a full session read, the info is assembled from the SYS_COUNTR system user,
            // the associated terminal, the CountR name and the LPS venue.
            Cashier.GetSystemUser(GU_USER_TYPE.SYS_COUNTR, SqlTrx, out _cage_user_id, out _cage_user_name);

            _csi = new CashierSessionInfo
            {
              CashierSessionId = _cashier_session_id,
              TerminalId = iAssociatedCashierTerminalId.Value,
              UserId = _cage_user_id,
              TerminalName = CountR.Name,
              UserName = _cage_user_name,
              VenueId = LocalPaymentSystem.VenueId
            };
          }

          // If no info came back, CRS stays null and null is returned.
          if (_csi != null)
          {
            CRS = LocalPaymentSystem.LpsThreadConnected
              ? CountRSession.GetorOpenCountRSession(CountR.Id, _csi, SqlTrx)
              : GetOrOpenCountRSessionLps(CountR, _csi, SqlTrx);

            // Only a cashier session opened by this call gets its balance seeded with the CountR
            // session's InitialAmount, and only on the connected path. A reused session keeps its
            // balance.
            if (_newly_created && LocalPaymentSystem.LpsThreadConnected)
            {
              Cashier.UpdateSessionBalance(SqlTrx, _cashier_session_id, CRS.InitialAmount, GU_USER_TYPE.SYS_COUNTR);
            }
          }
        }
        else
        {
          _csi = null;
        }
      }

      return _csi;
    }

    /// <summary>
    /// Finds the cashier terminal linked to the CountR and that terminal's live operation session.
    /// With no live session, the CountR session is opened or read on SqlTrxLps. With one, a
    /// CountRSession object is built in memory holding only the live session's cashier session id
    /// and the kiosk id, and nothing is written.
    /// </summary>
    private static CountRSession GetOrOpenCountRSessionLps(CountR CountR, CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrxLps)
    {
      LiveOperationSession _liveOperationSession = new LiveOperationSession();
      Int32 associatedCashierTerminalId = _liveOperationSession.GetCashierTerminalIdFromCountrId(CountR.Id, SqlTrxLps);
      
      CountRSession _countRSession;
      LiveOperationSessionDto _dto = _liveOperationSession.GetLiveOperationSession(associatedCashierTerminalId, SqlTrxLps);
      if (_dto == null)
      {
        using (DB_TRX _sqlTrx = new DB_TRX(default(SNAPSHOT_SCOPE_TRX)))
        {
          _countRSession = CountRSession.GetorOpenCountRSession(CountR.Id, CashierSessionInfo, SqlTrxLps);
        }
      }
      else
      {
        _countRSession = new CountRSession {CashierSesionId = _dto.CashierSessionId, KioskId = CountR.Id};
      }

      return _countRSession;
    }

    /// <summary>
    /// Reuses the cashier session of the terminal's live operation session when there is one, and
    /// reports IsNewSession false. Otherwise it opens the system cashier session in its own DB_TRX
    /// and commits that transaction. Only then does it record the session as the terminal's live
    /// operation session for the SYS_COUNTR user type and the LPS venue. The cashier session is
    /// therefore committed separately from SqlTrxLps.
    /// </summary>
    private static void GetOrOpenCountSystemCashierSessionLps(int AssociatedCashierTerminalId, CountR CountR, out Int64 CashierSessionId, out bool IsNewSession, SqlTransaction SqlTrxLps)
    {
      LiveOperationSession _liveOperationSession = new LiveOperationSession();
      LiveOperationSessionDto _dto = _liveOperationSession.GetLiveOperationSession(AssociatedCashierTerminalId, SqlTrxLps);

      if (_dto == null)
      {
        using (DB_TRX _sqlTrx = new DB_TRX(default(SNAPSHOT_SCOPE_TRX)))
        {
          Cashier.GetOrOpenSystemCashierSession(GU_USER_TYPE.SYS_COUNTR, CountR.Name, out CashierSessionId, out IsNewSession, _sqlTrx.SqlTransaction, AssociatedCashierTerminalId, CountR.BankId);
          _sqlTrx.Commit();
        }
        _liveOperationSession.SetLiveOperationSession(AssociatedCashierTerminalId, (int)GU_USER_TYPE.SYS_COUNTR, CashierSessionId, LocalPaymentSystem.VenueId);
      }
      else
      {
        CashierSessionId = _dto.CashierSessionId;
        IsNewSession = false;
      }
    }
    /// <summary>
    /// Writes one cashier movement of the given type for a kiosk session, and only when automatic
    /// kiosk session closing is enabled; otherwise it does nothing. The movement is added with
    /// amount zero, then its initial and final balances and its aux amount are all set to Amount.
    /// For example, Amount 250 gives a zero-amount movement with balances 250 and 250 and aux
    /// amount 250.
    /// </summary>
    public static void CreateKioskRedemptionCashierMovement(CashierSessionInfo CSI, CASHIER_MOVEMENT CashierMovement, Decimal Amount, SqlTransaction SqlTrx)
    {
      int _sys_redemption_id;
      string _sys_redemption_name;

      if (WELVOLIA.CommonA.Misc.IsKioskAutomaticCloseSessionsEnabled()) 
      {
        // Get System User
        Cashier.GetSystemUser(GU_USER_TYPE.SYS_COUNTR, SqlTrx, out _sys_redemption_id, out _sys_redemption_name);

        // These writes change the caller's CSI object, which keeps the SYS_COUNTR user as
        // authorizer after the call.
        CSI.AuthorizedByUserId = _sys_redemption_id;
        CSI.AuthorizedByUserName = _sys_redemption_name;

        var _cashier_mov_table = new CashierMovementsTable(CSI);

        _cashier_mov_table.Add(0, CashierMovement, Decimal.Zero, 0, string.Empty);
        _cashier_mov_table.SetInitialAndFinalBalanceAmountInLastMov(Amount, Amount);
        _cashier_mov_table.SetAuxAmountInLastMov(Amount);
        _cashier_mov_table.Save(SqlTrx);
      }
    }
    /// <summary>
    /// Counts the open cashier sessions on the same bank as the given session. Only sessions that
    /// are not per terminal (CS_SESSION_BY_TERMINAL 0) and not collector sessions (collector flag
    /// null) are counted. The CTE yields the bank only while the given session is open. A closed or
    /// unknown id therefore gives zero, and a logged exception also gives zero.
    /// </summary>
    public static Int32 GetCountOpenSessionsByBankId(long CashierSessionId, SqlTransaction Trx)
    {
      Int32 _num_rows_affected; // Number of rows that were affected by the query
      StringBuilder _sql_str_builder;

      _sql_str_builder = new StringBuilder();
      _sql_str_builder.AppendLine(" WITH CTE_BANK AS (                                        ");
      _sql_str_builder.AppendLine("      SELECT   CT_BANK_ID AS BANKID                        ");
      _sql_str_builder.AppendLine("        FROM   CASHIER_SESSIONS                            ");
      _sql_str_builder.AppendLine("  INNER JOIN   CASHIER_TERMINALS                           ");
      _sql_str_builder.AppendLine("          ON   CT_CASHIER_ID = CS_CASHIER_ID               ");
      _sql_str_builder.AppendLine("       WHERE   1 = 1                                       ");
      // The given session must itself be open for its bank to be found.
      _sql_str_builder.AppendLine("         AND   CS_STATUS = @pStatus                        ");
      _sql_str_builder.AppendLine("         AND   CS_SESSION_ID = @pCashierSessionId          ");
      _sql_str_builder.AppendLine(" )                                                         ");
      _sql_str_builder.AppendLine("      SELECT  COUNT(1)                                     ");
      _sql_str_builder.AppendLine("        FROM  CASHIER_SESSIONS                             ");
      _sql_str_builder.AppendLine("  INNER JOIN  CASHIER_TERMINALS                            ");
      _sql_str_builder.AppendLine("          ON  CT_CASHIER_ID = CS_CASHIER_ID                ");
      _sql_str_builder.AppendLine("  INNER JOIN  CTE_BANK                                     ");
      _sql_str_builder.AppendLine("          ON  BANKID = CT_BANK_ID                          ");
      _sql_str_builder.AppendLine("       WHERE  1 = 1                                        ");
      _sql_str_builder.AppendLine("         AND  CS_STATUS = @pStatus                         ");
      _sql_str_builder.AppendLine("         AND  CS_SESSION_BY_TERMINAL = @pSessionByTerminal ");
      _sql_str_builder.AppendLine("         AND  CS_IS_SESSION_COLLECTOR IS NULL              ");
      
      try
      {
        using (SqlCommand _sql_command = new SqlCommand(_sql_str_builder.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          // Both the CTE and the outer query filter on this OPEN status value.
          _sql_command.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = CASHIER_SESSION_STATUS.OPEN;
          _sql_command.Parameters.Add("@pSessionByTerminal", SqlDbType.Bit).Value = false;

          using (SqlDataReader _sql_read = _sql_command.ExecuteReader())
          {
            // An aggregate without GROUP BY returns one row, so this branch only guards an empty
            // reader.
            if (!_sql_read.Read()) { return 0; }

            return _sql_read.GetInt32(0);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _num_rows_affected = 0;
      }

      return _num_rows_affected;
    }

    /// <summary>
    /// Schedules a cashier session for automatic closing by inserting, or refreshing, its
    /// SESSIONS_PENDING_CLOSE row with status OPEN. The close time is WGDB.Now plus the configured
    /// delay; a delay of 300 seconds puts it five minutes ahead. An existing OPEN row for the
    /// session gets its close time reset and its retries set back to zero, so no duplicate is made.
    /// An exception is logged and returns false.
    /// </summary>
    public static Boolean InsertSessionsPendingClose(long CashierSessionId, SqlTransaction Trx)
    {
      Int32 _num_rows_affected; // Number of rows that were affected by the query
      StringBuilder _sql_str_builder;
      DateTime _date_to_close;

      try
      {
      _date_to_close = WGDB.Now.AddSeconds(WELVOLIA.CommonA.Misc.AutomaticCloseSessionsDelaySecondsToClose());
      _sql_str_builder = new StringBuilder();

      _sql_str_builder.AppendLine(" IF NOT EXISTS   ( SELECT   1                                          ");
      _sql_str_builder.AppendLine("                    FROM   SESSIONS_PENDING_CLOSE                      ");
      // The existence test and the UPDATE both match on session id and status OPEN, so a row with
      // another status does not stop a new insert.
      _sql_str_builder.AppendLine("                   WHERE   SPC_CASHIER_SESSION_ID = @pCashierSessionId "); 
      _sql_str_builder.AppendLine("                     AND   SPC_STATUS = @pStatus )                     ");
      _sql_str_builder.AppendLine("   BEGIN                                                               ");
      _sql_str_builder.AppendLine("     INSERT INTO   SESSIONS_PENDING_CLOSE                              ");
      _sql_str_builder.AppendLine("                 ( SPC_CASHIER_SESSION_ID                              ");
      _sql_str_builder.AppendLine("                 , SPC_DATE_TO_CLOSE                                   ");
      _sql_str_builder.AppendLine("                 , SPC_STATUS                                          ");
      _sql_str_builder.AppendLine("                 , SPC_RETRIES )                                       ");
      _sql_str_builder.AppendLine("          VALUES                                                       ");
      _sql_str_builder.AppendLine("                 ( @pCashierSessionId                                  ");
      _sql_str_builder.AppendLine("                 , @pDateToClose                                       ");
      _sql_str_builder.AppendLine("                 , @pStatus                                            ");
      _sql_str_builder.AppendLine("                 , @pRetries )                                         ");
      _sql_str_builder.AppendLine("   END                                                                 ");
      _sql_str_builder.AppendLine(" ELSE                                                                  ");
      _sql_str_builder.AppendLine("   BEGIN                                                               ");
      _sql_str_builder.AppendLine("          UPDATE   SESSIONS_PENDING_CLOSE                              ");
      _sql_str_builder.AppendLine("             SET   SPC_DATE_TO_CLOSE = @pDateToClose                   ");
      _sql_str_builder.AppendLine("                 , SPC_RETRIES = @pRetries                             ");
      _sql_str_builder.AppendLine("           WHERE   SPC_CASHIER_SESSION_ID = @pCashierSessionId         ");
      _sql_str_builder.AppendLine("             AND   SPC_STATUS = @pStatus                               ");
      _sql_str_builder.AppendLine(" END                                                                   ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_str_builder.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_command.Parameters.Add("@pStatus", SqlDbType.BigInt).Value = CASHIER_SESSION_STATUS.OPEN;
          _sql_command.Parameters.Add("@pDateToClose", SqlDbType.DateTime).Value = _date_to_close;
          _sql_command.Parameters.Add("@pRetries", SqlDbType.BigInt).Value = (Int32)0;

          // The count comes from whichever branch ran; an INSERT or the UPDATE of a single
          // matching row gives 1. If several OPEN rows already exist for the session, the UPDATE
          // touches all of them and false is returned.
          _num_rows_affected = _sql_command.ExecuteNonQuery();
          if (_num_rows_affected == 1)
          {
            return true;
          }
          else
          {
            return false;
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
    /// Resolves the area of the given open session's bank through fn_GetBankAreaVenueInfo. It then
    /// returns, in one column, the CS_SESSION_ID of every open cashier session whose terminal is
    /// linked to a CountR in that area. The table is empty when the given session is not open.
    /// After a logged exception, the table as far as it was filled is returned.
    /// </summary>
    public static DataTable GetOpenSessionKioskByBankId(Int64 CashierSessionId, SqlTransaction Trx)
    {

      DataTable _dataTable = new DataTable();
      StringBuilder _sql_str_builder;
      _sql_str_builder = new StringBuilder();

      _sql_str_builder.AppendLine(" WITH CTE_AREA_ID AS (                               ");
      _sql_str_builder.AppendLine("      SELECT   AR_AREA_ID                            ");
      _sql_str_builder.AppendLine("        FROM   CASHIER_SESSIONS                      ");
      _sql_str_builder.AppendLine("  INNER JOIN   CASHIER_TERMINALS                     ");
      _sql_str_builder.AppendLine("          ON   CT_CASHIER_ID = CS_CASHIER_ID         ");
      _sql_str_builder.AppendLine("  INNER JOIN   [DBO].[fn_GetBankAreaVenueInfo](NULL) ");
      _sql_str_builder.AppendLine("          ON   BK_BANK_ID= CT_BANK_ID                ");
      _sql_str_builder.AppendLine("       WHERE   CS_STATUS = @pStatusId                ");
      _sql_str_builder.AppendLine("         AND   CS_SESSION_ID = @pSessionId           ");
      _sql_str_builder.AppendLine(" )                                                   ");
      _sql_str_builder.AppendLine("      SELECT   CS_SESSION_ID                         ");
      _sql_str_builder.AppendLine("        FROM   CASHIER_SESSIONS                      ");
      _sql_str_builder.AppendLine("  INNER JOIN   CASHIER_TERMINALS                     ");
      _sql_str_builder.AppendLine("          ON   CT_CASHIER_ID = CS_CASHIER_ID         ");
      // Only terminals carrying a CountR id qualify. The given session appears in the result only
      // if its own terminal is such a kiosk terminal in that area.
      _sql_str_builder.AppendLine("         AND   CT_COUNTR_ID IS NOT NULL              ");
      _sql_str_builder.AppendLine("  INNER JOIN   COUNTR                                ");
      _sql_str_builder.AppendLine("          ON   CR_COUNTR_ID = CT_COUNTR_ID           ");
      _sql_str_builder.AppendLine("  INNER JOIN   CTE_AREA_ID                           ");
      _sql_str_builder.AppendLine("          ON   AR_AREA_ID = CR_AREA_ID               ");
      _sql_str_builder.AppendLine("       WHERE   CS_STATUS = @pStatusId                ");

      try
      {
        
        using (SqlCommand _sql_command = new SqlCommand(_sql_str_builder.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = CashierSessionId;
          _sql_command.Parameters.Add("@pStatusId", SqlDbType.BigInt).Value = CASHIER_SESSION_STATUS.OPEN;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_command))
          {

            _sql_command.CommandText = _sql_str_builder.ToString();
            _sql_command.Connection = Trx.Connection;
            _sql_command.Transaction = Trx;

            // Fill runs the command inside the caller's transaction because the command carries
            // Trx.
            _sql_da.Fill(_dataTable);
          }
        }

      return _dataTable;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return _dataTable;
      }
    }

  /// <summary>
  /// Overload for ExistOpenCountRSession
  /// </summary>
    public static Boolean ExistOpenCountRSession(int CountRId, Boolean Enabled)
    {
      // Opens a DB_TRX of its own for the lookup and disposes it on return without committing.
      using (DB_TRX _sqlTrx = new DB_TRX())
      {
        return ExistOpenCountRSession(CountRId, Enabled, _sqlTrx.SqlTransaction);
      }
    }
    
    public static Boolean ExistOpenCountRSession(int CountRId, Boolean Enabled, SqlTransaction SqlTrx)
    {
      // A disabled CountR counts as having no open session, and the && skips the database lookup.
      return Enabled && CountRSession.ExistOpenCountRSession(CountRId, SqlTrx);
    }

    /// <summary>
    /// Closes a CountR's cashier and CountR sessions for a GUI user and reports the first failing
    /// step. The codes, in order, are: ERROR_CLOSING_SESSION for a CountR id of zero or less,
    /// DISABLED, NO_SESSION when the session cannot be loaded, PENDING_COLLECTION,
    /// CAGE_METER_ERROR, and finally OK or ERROR_CLOSING_SESSION from the close itself. Steps done
    /// before a failure stay in SqlTrx; the caller decides whether to keep them.
    /// </summary>
    public static CLOSE_SESSION_RC CloseCountRSessions(Int64 CashierSessionId, CountR CountR, int UserID, string UserName, SqlTransaction SqlTrx)
    {
      CashierSessionInfo _cashier_session;
      CountRSession _countR_session;

      if (CountR.Id <= 0)
      {
        return CLOSE_SESSION_RC.ERROR_CLOSING_SESSION;
      }

      if (!CountR.Enabled)
      {
        return CLOSE_SESSION_RC.DISABLED;
      }

      // CashierSessionId serves as the id for both the CountR session lookup and the cashier info
      // lookup inside GetCashierSessionInfoByIdWithGUIUser.
      if (!GetCashierSessionInfoByIdWithGUIUser(CashierSessionId, UserID, UserName, SqlTrx, out _cashier_session, out _countR_session))
      {
        return CLOSE_SESSION_RC.NO_SESSION;
      }

      // The money collection moves to pending closing before the cage meters are updated and
      // before the sessions are closed.
      if (!ClosePendingMoneyCollection(_cashier_session, SqlTrx))
      {
        return CLOSE_SESSION_RC.PENDING_COLLECTION;
      }


      if (!CashierSessionClose_UpdateCageMeters(_cashier_session.CashierSessionId, SqlTrx))
      {
        return CLOSE_SESSION_RC.CAGE_METER_ERROR;
      }

      if (CloseCashierAndCountRSession(CountR, _countR_session, _cashier_session, SqlTrx))
      {
        return CLOSE_SESSION_RC.OK;
      }

      return CLOSE_SESSION_RC.ERROR_CLOSING_SESSION;
    }

    /// <summary>
    /// Reads the cashier id of the session and passes Crs.CollectedAmount to CashierSessionClose.
    /// Only after that succeeds is the CountR session closed. The voucher list produced by the
    /// close is dropped. Any failing step returns false without undoing earlier steps.
    /// </summary>
    public static Boolean CloseCashierAndCountRSession(CountR CountR, CountRSession Crs, CashierSessionInfo Csi, SqlTransaction SqlTrx)
    {
      ArrayList _voucher_list;
      int _cashier_id;

      if (!Cashier.GetCashierInfoBySession(Csi.CashierSessionId, SqlTrx, out _cashier_id))
      {
        return false;
      }

      if (Cashier.CashierSessionClose(Crs.CollectedAmount, Csi, _cashier_id, true, out _voucher_list, SqlTrx) != CASHIER_SESSION_CLOSE_STATUS.OK)
      {
        return false;
      }

      if (!CountRSession.CloseCountRSession(Crs.Id, SqlTrx))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// When the cage is disabled, true is returned without touching the meters.
    /// </summary>
    public static Boolean CashierSessionClose_UpdateCageMeters(Int64 CashierSessionId, SqlTransaction SqlTrx)
    {
      if (Misc_Database.IsCageEnabled())
      {
        if (!CageMeters.CashierSessionClose_UpdateCageSystemMeters(CashierSessionId, SqlTrx))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Only in TITO mode: the session must have a money collection, and it is switched to pending
    /// closing. Outside TITO mode nothing is done and true is returned.
    /// </summary>
    private static Boolean ClosePendingMoneyCollection(CashierSessionInfo Csi, SqlTransaction SqlTrx)
    {
      Int64 _money_collection_id;
      MoneyCollection _money_collection;

      if (WELVOLIA.Common.TITO.Utils.IsTitoMode())
      {
        if (!MoneyCollection.GetCashierMoneyCollectionId(Csi.CashierSessionId, out _money_collection_id, SqlTrx))
        {
          return false;
        }

        _money_collection = MoneyCollection.DB_Read(_money_collection_id, SqlTrx);

        if (!_money_collection.DB_ChangeStatusToPendingClosing(SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Validates a ticket for this kiosk without an amount check and without creating an operation
    /// or CountR transaction. The ticket and CountR found are dropped. Any status change made in
    /// memory during validation is not saved.
    /// </summary>
    public static Boolean CheckAccount(Int32 CountRCode, String TicketNumber, out ACKRedeemKiosk Response, SqlTransaction SqlTrx)
    {
      WELVOLIA.CommonA.Ticket _ticket;
      CountR _countR;

      return CheckTicket(CountRCode, TicketNumber, 0, false, false, out Response, out _ticket, out _countR, SqlTrx);
    }

    /// <summary>
    /// First half of a kiosk payout. CheckTicket validates the ticket, requires Amount in cents to
    /// match, and inserts an operation and a CountR transaction. It also moves the in-memory status
    /// to a pending payment status. The ticket is then stamped with this kiosk as last action and
    /// saved. EndPayment accepts only the two pending payment statuses, so it must follow a
    /// successful StartPayment.
    /// </summary>
    public static Boolean StartPayment(Int32 CountRCode, String TicketNumber, Int64 Amount, out ACKRedeemKiosk Response, SqlTransaction SqlTrx)
    {
      WELVOLIA.CommonA.Ticket _ticket;
      CountR _countR;

      if (!CheckTicket(CountRCode, TicketNumber, Amount, true, true, out Response, out _ticket, out _countR, SqlTrx))
      {
        return false;
      }

      _ticket.LastActionTerminalID = _countR.Id;
      _ticket.LastActionTerminalName = _countR.Name;
      _ticket.LastActionTerminalType = (Int32)TITO_TERMINAL_TYPE.COUNTR;
      _ticket.LastActionDateTime = WGDB.Now;

      // This save persists the pending payment status set inside CheckTicket, together with the
      // kiosk stamp.
      if (!UpdateTicketStatus(_ticket, SqlTrx))
      {
        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.GENERAL_ERROR;
        return false;
      }

      // Taxes are computed into the ticket's Taxes list after the save, so the save above does not
      // see them.
      AmountTaxes(_ticket);

      return true;
    }

    /// <summary>
    /// Second half of a kiosk payout. It reloads the kiosk and opens or reuses its sessions, then
    /// checks the ticket's status, amount and kiosk limits. It then redeems the ticket, debits the
    /// kiosk's virtual cashier account and completes the pending CountR transaction. Finally it
    /// adds the net amount to the CountR session and clears any redeemable balance left on the
    /// virtual account. Each failing step logs, sets Response and returns false; earlier writes
    /// stay in SqlTrx.
    /// </summary>
    public static Boolean EndPayment(Int32 CountRCode, String TicketNumber, Int64 Amount, out ACKRedeemKiosk Response, SqlTransaction SqlTrx)
    {
      Response = new ACKRedeemKiosk();
      CountR _countR;
      CashierSessionInfo _csi;
      CountRSession _crs;
      int _user_id;
      string _user_name;
      CardData _cd;
      TITO_VALIDATION_TYPE _val_type;
      long _validation_number;
      WELVOLIA.CommonA.Ticket _ticket;
      ParamsTicketOperation _params;
      CountRTransaction _countR_transaction;
      MultiPromos.AccountBalance _new_balance;
      MultiPromos.AccountBalance _old_balance;
      Currency _taxes;
      ArrayList _voucher_list;
      Boolean _redeem_flag;
      string _error_string;


      try
      {
        // Get CountR
        _countR = new CountR();
        // An unknown kiosk code is reported as REJECTED, unlike the later failures.
        if (!CountR.DB_GetCountRByCode(CountRCode, out _countR, SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment: Redeem Kiosk not found");
          Response.Ack = Ack.Ack_REJECTED;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Get CashierSessionInfo
        _csi = new CashierSessionInfo();
        // Also returns _crs, which later receives the paid amount. The CashierSessionInfo created
        // on the line above is replaced.
        _csi = GetorOpenCountRSessions(_countR, SqlTrx, out _crs);
        
        if (_csi == null)
        {
          Log.Error("CountRBusinessLogic EndPayment: CashierSessionInfo not found");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // Get Cage User
        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_COUNTR, SqlTrx, out _user_id, out _user_name))
        {
          Log.Message("CountRBusinessLogic EndPayment.GetSystemUser: Error getting the user (SYS_Redemption) for the Redeem Kiosk");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // The SYS_COUNTR user becomes the authorizer on the session info handed to RedeemTicket
        // and DB_CardCreditRedeem.
        _csi.AuthorizedByUserId = _user_id;
        _csi.AuthorizedByUserName = _user_name;

        // Get Ticket Data
        _validation_number = WELVOLIA.CommonA.TITO.ValidationNumberManager.UnFormatValidationNumber(TicketNumber, out _val_type);        
        
        // A zero result is treated as an unreadable validation number.
        if (_validation_number == 0)
        {
          Response.Ack = Ack.Ack_INVALID;
          Response.AckExtended = AckExtended.TICTAC_VALIDATIONNUM;
          return false;
        }

        // Matches against the encrypted stored validation number. SelectTicketByCondition returns
        // a blank ticket with TicketID 0 when no row, or more than one, matches.
        _ticket = SelectTicketByCondition(" TI_VALIDATION_NUMBER = DBO.ENCRYPT('" + _validation_number.ToString() + "') ", SqlTrx);
        
        if (_ticket.TicketID == 0)
        {          
          Response.Ack = Ack.Ack_INVALID;
          Response.AckExtended = AckExtended.TICTAC_NOTFOUND;
          return false;
        }

        // Only tickets moved to a pending payment status by a prior StartPayment may be paid. Any
        // other status, including VALID, is refused.
        switch (_ticket.Status)
        {
          case TITO_TICKET_STATUS.PENDING_PAYMENT:
          case TITO_TICKET_STATUS.PENDING_PAYMENT_AFTER_EXPIRATION:
            break;

          default:
            Response.Ack = Ack.Ack_INVALID;
            Response.AckExtended = AckExtended.TICTAC_WRONGSTATUS;
            return false;
        }

        // Amount is in cents. The ticket amount is scaled by 100 and truncated toward zero, so a
        // 12.50 ticket needs Amount 1250.
        if (decimal.ToInt64(_ticket.Amount * 100) != Amount)
        {
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_WRONGAMOUNT;
          return false;
        }
        // MinPayment is a lower bound, and a MaxPayment of zero or less removes the upper bound.
        // With Min 1 and Max 0, any ticket of 1 or more passes.
        if (_ticket.Amount < _countR.MinPayment || (_countR.MaxPayment > 0 && _ticket.Amount > _countR.MaxPayment))
        {
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_WRONGAMT_LIMIT;
          return false;
        }

        // Get Card Data
        _cd = new CardData();
        // The payout is made from the virtual cashier account named after the session's terminal.
        if (!CardData.DB_VirtualCardGetAllData(_csi.TerminalName, AccountType.VIRTUAL_CASHIER, _cd))
        {
          Log.Message("CountRBusinessLogic EndPayment.DB_VirtualCardGetAllData. Error");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // Update Ticket Status
        _params = new ParamsTicketOperation();
        // The same devolution limit, computed from the ticket amount, is set on the card data and
        // on the params.
        _cd.MaxDevolution = WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount(_ticket.Amount);
        _params.in_account = _cd;
        _params.session_info = _csi;
        _params.cashier_terminal_id = _csi.TerminalId;
        _params.tito_terminal_types = TITO_TERMINAL_TYPE.COUNTR;
        _params.in_cash_amount = _ticket.Amount;
        _params.in_cash_amt_0 = _ticket.Amount;
        _params.cash_redeem_total_paid = _ticket.Amount;
        _params.max_devolution = WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount(_ticket.Amount);
        _params.validation_numbers = new List<VoucherValidationNumber>();
        // Carries the operation id left by the latest CheckTicket or ChargeAccount call into the
        // redeem.
        _params.out_operation_id = m_out_operationID;

        // Taxes are recomputed because this method loads a fresh ticket rather than reusing the
        // one from StartPayment.
        AmountTaxes(_ticket);
        
        // RedeemTicket marks the ticket redeemed and adjusts the session's collection
        // expectations. For non-handpay tickets it also credits the ticket amount to the virtual
        // account and writes the movements. All of this happens before the account is debited
        // below.
        if (!RedeemTicket(_ticket, OperationCode.CASH_REQUEST, ref _params, SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment.RedeemTicketList. Error updating ticket data on redeemption of ticket list.");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        if (_ticket != null)
        {
          // Describes the redeemed ticket for the params' voucher list.
          var _vvn = new VoucherValidationNumber();

          _vvn.ValidationNumber = _ticket.ValidationNumber;
          _vvn.Amount = _ticket.Amount;
          _vvn.ValidationType = _ticket.ValidationType;
          _vvn.TicketType = _ticket.TicketType;
          _vvn.CreatedTerminalName = _ticket.CreatedTerminalName;
          _vvn.CreatedPlaySessionId = _ticket.CreatedPlaySessionId;
          _vvn.CreatedAccountId = _ticket.CreatedAccountID;
          _vvn.TicketId = _ticket.TicketID;
          _vvn.CreatedTerminalType = _ticket.CreatedTerminalType;

          _params.validation_numbers.Add(_vvn);
        }

        // is_apply_tax is the inverse of ApplyTaxCollectionTicketPayment. It drives both the
        // redeem call and the net amount booked to the session below.
        _params.is_apply_tax = !Tax.ApplyTaxCollectionTicketPayment();

        // Redeem Card Balance
        if (!AccountsRedeem.DB_CardCreditRedeem(_cd.AccountId, 
                                                null,  
                                                new PaymentOrder(), 
                                                _ticket.Amount, 
                                                CASH_MODE.TOTAL_REDEEM, 
                                                null, 
                                                CreditRedeemSourceOperationType.None,
                                                _cd, 
                                                OperationCode.CASH_REQUEST, 
                                                SqlTrx, 
                                                _params.is_apply_tax,
                                                _csi,
                                                out _taxes,
                                                out _voucher_list,
                                                out _redeem_flag,
                                                out _error_string,
                                                ref m_out_operationID))
        {
          Log.Error("CountRBusinessLogic EndPayment.DB_CardCreditRedeem. Error updating");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // The lookup asks for a PENDING transaction by validation number, and the status is
        // checked again before DB_Update.
        if (!CountRTransaction.DB_GetByTicketAndStatus(_ticket.ValidationNumber.ToString(), Bralavia.Constants.Legacy.CountR.TRANSACTION_STATUS.PENDING, out _countR_transaction, SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment  DB_GetTransactionByTicket: Error get Redeem Kiosk transaction");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        if (_countR_transaction.Status != Bralavia.Constants.Legacy.CountR.TRANSACTION_STATUS.PENDING)
        {
          Log.Error("CountRBusinessLogic EndPayment:  Redeem Kiosk Transaction Status Not PENDING ");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        if (!_countR_transaction.DB_Update(SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment  DB_Insert: Error creating Redeem Kiosk transaction");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Update Session
        Decimal _ticket_total;

        // Net amount for the CountR session. With tax applied, a 100.00 ticket with 10.00 taxes
        // gives 90.00; otherwise the full ticket amount is used.
        if (_params.is_apply_tax)
          _ticket_total = _ticket.Amount - (Decimal)_taxes;
        else
          _ticket_total = _ticket.Amount;

        // MoneyOutAmount and TicketsInsertedAmount both receive the same net amount.
        if (!_crs.UpdateSession(new CountRSessionDeltas { MoneyOutAmount = _ticket_total, TicketsInsertedAmount = _ticket_total }, SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment  DB_Insert: Error updating Redeem Kiosk session");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Update Account Balance
        if (!WELVOLIA.CommonA.TITO.Utils.AccountBalanceIn(_cd.AccountId, MultiPromos.AccountBalance.Zero, out _new_balance, out _old_balance, SqlTrx))
        {
          Log.Error("CountRBusinessLogic EndPayment.AccountBalanceIn. Error updating");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // Any redeemable balance left is removed by applying its negative. Redeemable 20 and promo
        // redeemable 5 give the delta -20, -5, 0, bringing both parts to zero.
        if (_old_balance.TotalRedeemable > 0)
        {
          MultiPromos.AccountBalance _account_balance = new MultiPromos.AccountBalance(-_old_balance.Redeemable, -_old_balance.PromoRedeemable, 0);

          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_cd.AccountId, _account_balance, out _old_balance, SqlTrx))
          {
            Log.Error("CountRBusinessLogic EndPayment.DB_CardCreditRedeem. Error updating ticket data on redeemption of ticket list.");
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
            return false;
          }
        }

        // Ok          
        Response.Ack = Ack.Ack_OK;
        Response.AckExtended = AckExtended.NO_ERROR;

        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and reported as GENERAL_ERROR_DB.
        Log.Error("CountRBusinessLogic EndPayment");
        Log.Exception(_ex);

        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
      }

      return false;
    }
    
    public static bool GetValidAccountNumber(Int32 CountRCode, out ACKRedeemKiosk Response, out Int64 SeqId, SqlTransaction SqlTrx)
    {
      // Passes zero as the explicit number, so a new number is composed from the terminal's
      // sequence.
      return GetValidAccountNumber(CountRCode, out Response, out SeqId, 0, SqlTrx);
    }
    
    /// <summary>
    /// Provides the validation number a kiosk prints on a new ticket. The kiosk must exist and be
    /// allowed to create tickets, and a cashier terminal id above zero must be found for it. With
    /// explicitValidationNumber zero, a number is composed from the terminal's sequence and SeqId
    /// returns the sequence id. With a nonzero value, that number is used as given and SeqId stays
    /// zero.
    /// </summary>
    public static bool GetValidAccountNumber(Int32 CountRCode, out ACKRedeemKiosk Response, out Int64 SeqId, long explicitValidationNumber, SqlTransaction SqlTrx)
    {
      Response = new ACKRedeemKiosk();
      Int64 _validation_number;
      CountR _countR;
      Int32 _cashier_terminal_id;

      Int64 _seq_id = 0;

      // SeqId is zero on every failure path; it is set to the sequence id only just before
      // success.
      SeqId = _seq_id;

      try
      {
        // Get CountR
        _countR = new CountR();
        if (!CountR.DB_GetCountRByCode(CountRCode, out _countR, SqlTrx))
        {
          Log.Error("CountRBusinessLogic GetValidAccountNumber: CountR not found: " + CountRCode);
          Response.Ack = Ack.Ack_REJECTED;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Kiosks not configured to create tickets are refused before any terminal lookup.
        if (!_countR.CreateTicket)
        {
          Log.Error(String.Format("CountRBusinessLogic GetValidAccountNumber: Redeem Kiosk {0} is unable to create tickets", _countR.Name));
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Get Cashier TerminalId
        Log.Message("CountRBusinessLogic GetValidAccountNumber Cashier.ReadTerminalID:" + _countR.Name);
        // Connected: the terminal is read by the CountR's name through CashierController. Not
        // connected: the terminal linked in the LPS live operations data is used; if there is
        // none, it is created from the main database. Without a main connection only a warning is
        // logged, and the id stays zero, which fails below.
        if (LocalPaymentSystem.LpsThreadConnected)
        {
          ICashierController _cashier_controller = new CashierController(Log.GetLogger());
          var _response = _cashier_controller.CashierBusinessLogic.ReadTerminalId(_countR.Name, GU_USER_TYPE.SYS_COUNTR, null, SqlTrx);

          _cashier_terminal_id = _response.TerminalIdResponse;
        }
        else
        {
          _cashier_terminal_id = new LiveOperationsSessionsDao().GetCashierTerminalIdFromCountrId(_countR.Id, SqlTrx);
          if (_cashier_terminal_id == 0)
          {
            if (WGDB.IsMainDatabaseConnected)
            {
              using (DB_TRX _sqlTrx = new DB_TRX(default(SNAPSHOT_SCOPE_TRX)))
              {
                Cashier.InsertBralaviaOneCashierTerminalByCountRIdInLps(_countR.Id, out _cashier_terminal_id, _sqlTrx.SqlTransaction, SqlTrx);
              }
            }
            else
            {
              Log.Warning(String.Format("Main connection needed to update into LPS Database CountR & CashierTerminal related information for CountR: {0}.", _countR.Id));
            }
          }
        }
        
        // Covers both an unknown terminal and one that could not be created.
        if (_cashier_terminal_id <= 0)
        {
          Log.Error("CountRBusinessLogic GetValidAccountNumber: Cashier Terminal not found");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Compose Validation Number
        _validation_number = (explicitValidationNumber == 0) ? Cashier.Common_ComposeValidationNumber(out _seq_id, SqlTrx, _cashier_terminal_id) : explicitValidationNumber;        

        // A composed number of zero or less means no number could be generated.
        if (_validation_number <= 0)
        {
          Log.Error("CountRBusinessLogic GetValidAccountNumber: Unable to generate validation number");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Sent as an 18-character string with leading zeros; 12345 becomes thirteen zeros followed
        // by 12345.
        Response.ValidationNumberSeq = _validation_number.ToString().PadLeft(18, '0');
        Response.TicketPetitionDate = WGDB.Now;
      
        Response.Ack = Ack.Ack_OK;
        Response.AckExtended = AckExtended.NO_ERROR;
        SeqId = _seq_id;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("CountRBusinessLogic GetValidAccountNumber: An unexpected error has ocurred");
        Log.Exception(_ex);

        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.GENERAL_ERROR;
      }
      return false;
    }

    public static Boolean ChargeAccount(Int32 CountRCode, String TicketNumber, Decimal Amount, TITO_TICKET_TYPE TicketType, Int64 AccountID, Int64 SeqId,
        out ACKRedeemKiosk Response, SqlTransaction SqlTrx)
    {
      // Non-extended form: the operation uses CASH_REQUEST and the ticket is created without the
      // LPS path.
      return ChargeAccount(CountRCode, TicketNumber, Amount, TicketType, AccountID, SeqId, out Response, SqlTrx, false);
    }

    /// <summary>
    /// Issues a kiosk ticket of Amount cents charged to an account. AccountID -1 selects the
    /// virtual cashier account of the kiosk's terminal; any other id loads that account. Then, in
    /// order: an operation is inserted (only when connected), the credit movements are added, the
    /// ticket is created, a CountR transaction is recorded, any redeemable balance left is cleared,
    /// and, when connected, the CountR session is updated. Failures log, set Response and return
    /// false, leaving earlier writes in SqlTrx.
    /// </summary>
    public static Boolean ChargeAccount(Int32 CountRCode, String TicketNumber, Decimal Amount, TITO_TICKET_TYPE TicketType, Int64 AccountID, Int64 SeqId,
      out ACKRedeemKiosk Response, SqlTransaction SqlTrx, Boolean Extended, Boolean isTicketLPS = false)
    {
      Response = new ACKRedeemKiosk();
      CountR _countR;
      CashierSessionInfo _csi;
      CountRSession _crs;
      Int32 _user_id;
      String _user_name;
      CardData _cd = null;
      Currency _amount_currency;
      ParamsTicketOperation _params;
      RechargeInputParameters _input_params;
      AccountMovementsTable _am;
      CashierMovementsTable _cm;
      RechargeOutputParameters _output_params;
      MultiPromos.AccountBalance _new_balance;
      MultiPromos.AccountBalance _old_balance;
      _amount_currency = 0;
      OperationCode _operation_code = OperationCode.CASH_REQUEST;



      try
      {        
        _countR = new CountR();
        // An unknown kiosk code is reported as REJECTED.
        if (!CountR.DB_GetCountRByCode(CountRCode, out _countR, SqlTrx))
        {
          Log.Error("CountRBusinessLogic_CreateTicket DB_GetCountRByCode: Redeem Kiosk not found. Code: " + CountRCode);
          Response.Ack = Ack.Ack_REJECTED;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        if (!_countR.CreateTicket)
        {
          Log.Error(String.Format("CountRBusinessLogic GetValidAccountNumber: Redeem Kiosk {0} is unable to create tickets", _countR.Name));
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Opens or reuses the kiosk's cashier and CountR sessions; _crs is updated at the end on
        // the connected path.
        _csi = GetorOpenCountRSessions(_countR, SqlTrx, out _crs);

        if (_csi == null)
        {
          Log.Message("CountRBusinessLogic_CreateTicket GetorOpenCountRSessions: Error getting the CashierSessionInfo for Redeem Kiosk: " + _countR.Code);
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }
        
        // Get Cage User        
        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_COUNTR, SqlTrx, out _user_id, out _user_name))
        {
          Log.Message("CountRBusinessLogic_CreateTicket GetSystemUser: Error getting the user (SYS_Redemption) for Redeem Kiosk: " + _countR.Name);
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        _csi.AuthorizedByUserId = _user_id;
        _csi.AuthorizedByUserName = _user_name;

        _cd = new CardData();

        if (AccountID == -1)
        {
          if (!CardData.DB_VirtualCardGetAllData(_csi.TerminalName, AccountType.VIRTUAL_CASHIER, _cd, SqlTrx))
          {
            Log.Error("CountRBusinessLogic_CreateTicket DB_VirtualCardGetAllData: CardData not found for " + _csi.TerminalName);
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR;
            return false;
          }
        }
        else
        {
          // A failed account load returns false without setting Response.Ack.
          if (!CardData.DB_CardGetAllData(AccountID, _cd))
          {
            Log.Error(String.Format("CountRBusinessLogic_CreateTicket DB_CardGetAllData. Error loading Account data from Id {0}.", AccountID));
            return false;
          }

          // A loaded account with no track data ends the call with true and Ack_INVALID.
          // AckExtended keeps its initial value, and nothing has been written yet.
          if (string.IsNullOrEmpty(_cd.TrackData))
          {
            Response.Ack = Ack.Ack_INVALID;
            return true;
          }
        }

        // Amount is in cents: 2550 becomes 25.50. Zero and negative amounts are refused.
        _amount_currency = (Currency)((Currency)Amount / 100);

        if (!(_amount_currency > 0))
        {
          Log.Error("CountRBusinessLogic_CreateTicket Currency Amount: Currency Amount equal or less than 0");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_WRONGAMOUNT;
          return false;
        }

        // Params
        _params = new ParamsTicketOperation();

        _params.in_account = _cd;
        _params.ticket_type = TicketType;

        // Extended selects CASH_IN for the inserted operation. DB_CardCreditAdd below is called
        // with CASH_IN in either case.
        _operation_code = Extended ? OperationCode.CASH_IN : OperationCode.CASH_REQUEST;

        // Database Movements
        if (LocalPaymentSystem.LpsThreadConnected)
        {
          InsertOperationRequestDto _operationDto = CommonOperationsFactory.Create(_csi.CashierSessionId).Create(
            _operation_code, _params.in_account.AccountId, _csi.CashierSessionId,
            0L, _params.out_promotion_id, 0, 0, 0, _params.AccountOperationReasonId,
            _params.AccountOperationComment);

          ResponseDto<long> response = operationsController.OperationsBusinessLogic.InsertOperation(_operationDto, SqlTrx);
          // The id is stored before Success is checked, so a failed insert still overwrites the
          // shared value.
          m_out_operationID = response.DataOut;
          if (!response.Success)
          {
            Log.Error("CountRBusinessLogic_CreateTicket DB_InsertOperation: Error creating operation.");
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR;
            return false;
          }
        }

        _output_params = new RechargeOutputParameters();
        // Both movement tables are tied to the kiosk's session info and filled by
        // DB_CardCreditAdd.
        _am = new AccountMovementsTable(_csi);
        _cm = new CashierMovementsTable(_csi);

        // Account Movements
        _input_params = new RechargeInputParameters();
        // Replaces the object created on the line above. IsKiosk is set after GetInputParameters
        // so it is not overwritten.
        _input_params = GetInputParameters(_cd);
        _input_params.IsKiosk = true;

        // Account Movements and Cashier Movements
        _params.session_info = _csi;
        _params.cashier_terminal_id = _csi.TerminalId;
        _params.tito_terminal_types = TITO_TERMINAL_TYPE.COUNTR;
        _params.out_cash_amount = _amount_currency;
        _params.in_cash_amt_0 = _amount_currency;
        _params.out_operation_id = m_out_operationID;
        _params.validation_numbers = new List<VoucherValidationNumber>();
        // The amount is marked as gross for the ticket creation.
        _params.is_gross_amount = true;

        VoucherValidationNumber _vvn = new VoucherValidationNumber();

        // TicketNumber must parse as an Int64; leading zeros are accepted, and other characters
        // make the call fail.
        if (!Int64.TryParse(TicketNumber, out _vvn.ValidationNumber))
        {
          Log.Error("CountRBusinessLogic_CreateTicket  DB_CardCreditAdd: unable to convert Ticket Number");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_VALIDATIONNUM;
          return false;
        }

        // SeqId ties the new ticket to the sequence entry that produced its number.
        _vvn.SequenceId = SeqId;
        _params.validation_numbers.Add(_vvn);

        // Adds the amount to the account with CASH_IN and fills the account and cashier movement
        // tables with the resulting movements.
        if (!Accounts.DB_CardCreditAdd(_input_params,
                                       m_out_operationID,
                                       _am,
                                       _cm,
                                       _params.out_cash_amount,
                                       _params.out_promotion_id,
                                       0,
                                       0,
                                       0,
                                       null,
                                       ParticipateInCashDeskDraw.Default,
                                       OperationCode.CASH_IN,
                                       SqlTrx,
                                       null,
                                       out _output_params))
        {
          Log.Error("CountRBusinessLogic_CreateTicket  DB_CardCreditAdd: Error creating movements");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // For LPS tickets, the existing ticket is loaded in a separate READ_COMMITTED transaction.
        // It is given the operation id and VALID status in memory, then passed to
        // Common_CreateTicket. A missing ticket, or one with a validation number of zero or less,
        // returns false without changing Response.
        if (LocalPaymentSystem.LpsThreadConnected && isTicketLPS)
        {
          WELVOLIA.CommonA.Ticket _ticket;
          using (DB_TRX _db_trx = new DB_TRX(SNAPSHOT_SCOPE_TRX.READ_COMMITTED))
          {
            _ticket = WELVOLIA.CommonA.Ticket.LoadTicketByValidationNumber(_vvn.ValidationNumber, _db_trx.SqlTransaction);
            if (_ticket == null || _ticket.ValidationNumber <= 0)
            {
              Log.Error("CountRBusinessLogic_ChargeAccount  Error getting Ticket in LPS");
              return false;
            }
            _ticket.TransactionId = _params.out_operation_id;
            _ticket.Status = TITO_TICKET_STATUS.VALID;
          }

          if (!Cashier.Common_CreateTicket(_params, true, (Decimal) _amount_currency, out m_current_ticket, SqlTrx, _ticket))
          {
            Log.Error("CountRBusinessLogic_CreateTicket  DB_CardCreditAdd: Error creating Ticket");
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR;
            return false;
          }
        }
        else if (!Cashier.Common_CreateTicket(_params, true, (Decimal)_amount_currency, out m_current_ticket, SqlTrx))
        {
          Log.Error("CountRBusinessLogic_CreateTicket  DB_CardCreditAdd: Error creating Ticket");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Database Insert CountRTransaction
        CountRTransaction _countR_transaction = new CountRTransaction();
        // m_current_ticket is per thread and holds the ticket this call just issued.
        _countR_transaction.OperationId = m_out_operationID;
        _countR_transaction.NewTicketId = m_current_ticket.TicketID;
        _countR_transaction.NewTicketAmount = m_current_ticket.Amount;
        _countR_transaction.CountrId = _countR.Id;
        _countR_transaction.CashierSessionId = _csi.CashierSessionId;
       
        // Records the issued ticket with its id, amount, kiosk and cashier session under the
        // operation id.
        if (!_countR_transaction.DB_Insert(SqlTrx))
        {
          Log.Error("CountRBusinessLogic_CreateTicket  DB_Insert: Error creating Redeem Kiosk transaction");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Update Account Balance
         if (!WELVOLIA.CommonA.TITO.Utils.AccountBalanceIn(_cd.AccountId, MultiPromos.AccountBalance.Zero, out _new_balance, out _old_balance, SqlTrx))
        {
          Log.Error("CountRBusinessLogic_CreateTicket  AccountBalanceIn: Error updating account balance in");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Redeemable balance left on the account is removed by applying its negative, so both
        // redeemable parts end at zero.
        if (_old_balance.TotalRedeemable > 0)
        {
          MultiPromos.AccountBalance _account_balance = new MultiPromos.AccountBalance(-_old_balance.Redeemable, -_old_balance.PromoRedeemable, 0);

          if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(_cd.AccountId, _account_balance, out _old_balance, SqlTrx))
          {
            Log.Error("CountRBusinessLogic_CreateTicket  Trx_UpdateAccountBalance: Error updating account balance");
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR;
            return false;
          }
        }       

        // Only the connected path books the amount on the CountR session: TicketIncrement and
        // MoneyInAmount both receive it, and withdrawals stay zero.
        if (LocalPaymentSystem.LpsThreadConnected)
        {
          // Update Session
          if (!_crs.UpdateSession(new CountRSessionDeltas { WithdrawalIncrement = 0, TicketIncrement = _amount_currency, MoneyInAmount = _amount_currency }, SqlTrx))
          {
            Log.Error("CountRBusinessLogic_CreateTicket  UpdateSession_Movement: Error updating kiosk session deposit movement");
            Response.Ack = Ack.Ack_ERROR;
            Response.AckExtended = AckExtended.GENERAL_ERROR;
            return false;
          }
        }

        // Ok
        Response.Ack = Ack.Ack_OK;
        Response.AckExtended = AckExtended.NO_ERROR;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.GENERAL_ERROR;
      }

      return false;
    }
    
    /// <summary>
    /// Marks a paid ticket redeemed and books it. It updates the ticket, raises the session's money
    /// collection expectations by ticket type, registers handpays, and credits non-handpay tickets
    /// to the paying account with account and cashier movements. Params.session_info and
    /// Params.in_account must be set. Steps stop at the first failure and return false, with
    /// earlier writes left in SqlTrx.
    /// </summary>
    public static Boolean RedeemTicket(WELVOLIA.CommonA.Ticket PaidTicket, OperationCode OperationCode, ref ParamsTicketOperation Params, SqlTransaction SqlTrx)
    {
      Int64 _money_collection_id = 0;
      MultiPromos.AccountBalance _final_balance;
      MultiPromos.AccountBalance _final_nr_balance = new MultiPromos.AccountBalance();
      MoneyCollection _money_collection;
      CashierSessionInfo _cashier_session;
      AccountMovementsTable _account_mov_table;
      CashierMovementsTable _cashier_mov_table;
      VoucherValidationNumber _voucher_validation_number;
      CardData _card_data = null;
      MovementType _overrided_movement_type;
      CASHIER_MOVEMENT _overrided_cashier_movement;
      Handpays.HandpayRegisterOrCancelParameters _handpay_params;

      // The ticket is tied to the money collection of the paying cashier session. Without one,
      // nothing is changed.
      if (!MoneyCollection.GetCashierMoneyCollectionId(Params.session_info.CashierSessionId, out _money_collection_id, SqlTrx))
      {
        Log.Error("ReedemTicketList: Error getting collection id. Session Id:" + Params.session_info.CashierSessionId);

        return false;
      }

      _cashier_session = Params.session_info;
      _account_mov_table = new AccountMovementsTable(_cashier_session);
      _cashier_mov_table = new CashierMovementsTable(_cashier_session);
      _money_collection = MoneyCollection.DB_Read(_money_collection_id, SqlTrx);

      // Update Ticket Status
      PaidTicket.Status = (PaidTicket.Status == TITO_TICKET_STATUS.PENDING_PAYMENT_AFTER_EXPIRATION ? TITO_TICKET_STATUS.CANCELLED_REDEEMED : TITO_TICKET_STATUS.REDEEMED);
      PaidTicket.LastActionDateTime = WGDB.Now;
      PaidTicket.LastActionTerminalID = _cashier_session.TerminalId;
      PaidTicket.LastActionTerminalType = (Int32)TITO_TERMINAL_TYPE.COUNTR;
      // The last action account is the account that created the ticket, not the paying account.
      PaidTicket.LastActionAccountID = PaidTicket.CreatedAccountID;
      PaidTicket.Amt_1 = PaidTicket.Amount;
      // The money collection id is written to the ticket so the ticket can be matched to that
      // collection.
      PaidTicket.MoneyCollectionID = _money_collection_id;   // Here we use the collection id

      // The ticket is saved before any type-specific step, so a later failure leaves the new
      // status in SqlTrx.
      if (!WELVOLIA.CommonA.Ticket.DB_UpdateTicket(PaidTicket, SqlTrx))
      {
        return false;
      }

      switch (PaidTicket.TicketType)
      {
        // Handpay and jackpot tickets count in the RE expectations and go through handpay
        // registration. They get no account credit and no movements in this method.
        case TITO_TICKET_TYPE.HANDPAY:
        case TITO_TICKET_TYPE.JACKPOT:
          {
            // Handpay Ticket
            long _handpay_id;
            Int16 _error_code;

            _handpay_params = new Handpays.HandpayRegisterOrCancelParameters();

            _money_collection.ExpectedRETicketAmount += PaidTicket.Amount;
            _money_collection.ExpectedRETicketCount += 1;

            // Only a ticket whose handpay is NotDone may be paid; any other handpay status returns
            // false.
            if (HandPay.GetTicketHandpayStatus((Ticket)PaidTicket, out _handpay_params, SqlTrx) != HandPay.HandpayStatus.NotDone)
            {
              Log.Message("RedeemTicketList: HasValidHandPay: Ticket [" + PaidTicket.TicketID + "] hasn't a valid handpay.");

              return false;
            }

            // _card_data is null on entry to this branch, so the paying account is loaded here.
            // Its balance is reported as zero to the handpay registration.
            if (_card_data == null)
            {
              _card_data = new CardData();
              CardData.DB_CardGetAllData(Params.in_account.AccountId, _card_data, false);
              _card_data.AccountBalance = MultiPromos.AccountBalance.Zero;
            }

            _handpay_params.CardData = _card_data;

            _voucher_validation_number = new VoucherValidationNumber();
            _voucher_validation_number.Amount = PaidTicket.Amount;
            _voucher_validation_number.CreatedTerminalName = _handpay_params.TerminalName;
            _voucher_validation_number.TicketId = PaidTicket.TicketID;
            _voucher_validation_number.TicketType = PaidTicket.TicketType;
            _voucher_validation_number.ValidationNumber = PaidTicket.ValidationNumber;
            _voucher_validation_number.ValidationType = PaidTicket.ValidationType;
            _voucher_validation_number.CreatedTerminalType = PaidTicket.CreatedTerminalType;

            // Params.out_operation_id is passed by ref, so the caller sees any id the registration
            // assigns.
            if (!Handpays.RegisterOrCancel(_handpay_params, _cashier_session,
                                               false,
                                               _voucher_validation_number,
                                               OperationCode,
                                               ref Params.out_operation_id,
                                               out _handpay_id,
                                               out _error_code,
                                               SqlTrx,
                                               false,
                                               0,
                                               false))
            {
              Log.Message("RedeemTicketList: RegisterOrCancel: Ticket [" + PaidTicket.TicketID + "] unable to register handpay.");

              return false;
            }

            // Links the ticket to the registered handpay through its play session field.
            if (!HandPay.DB_SetTicketPlaySessionId(PaidTicket.TicketID, _handpay_id, SqlTrx))
            {
              Log.Message("RedeemTicketList: DB_SetTicketPlaySessionId: Ticket [" + PaidTicket.TicketID + "] unable to update play session.");

              return false;
            }
          }
          break;
        default:
          // Promotional redeem tickets count in the promo RE expectations, and cashable and
          // chips-sale tickets in the RE expectations. Other types change neither.
          switch (PaidTicket.TicketType)
          {
            case TITO_TICKET_TYPE.PROMOTIONAL_REDEEM:
              _money_collection.ExpectedPromoRETicketAmount += PaidTicket.Amount;
              _money_collection.ExpectedPromoRETicketCount += 1;
              break;

            case TITO_TICKET_TYPE.CASHABLE:
            case TITO_TICKET_TYPE.CHIPS_SALE:
              _money_collection.ExpectedRETicketAmount += PaidTicket.Amount;
              _money_collection.ExpectedRETicketCount += 1;
              break;
          }

          // Credits the ticket amount to the paying account. The two balances returned feed the
          // account movement below.
          if (!WELVOLIA.CommonA.TITO.Utils.AccountBalanceIn(Params.in_account.AccountId, PaidTicket.Amount, out _final_balance, out _final_nr_balance, SqlTrx))
          {
            return false;
          }


          // Account Movement
          if (PaidTicket.TicketType != TITO_TICKET_TYPE.CHIPS_SALE)
          {
            if (PaidTicket.TicketType == TITO_TICKET_TYPE.CASHABLE)
            {
              if (PaidTicket.Status == TITO_TICKET_STATUS.CANCELLED_REDEEMED)
              {
                _overrided_movement_type = MovementType.TitoTicketRedeemed_CashableCancelled;
                _overrided_cashier_movement = CASHIER_MOVEMENT.REDEEM_TICKET_CASHABLE_PAID_CANCELLED;
              }
              else
              {
                _overrided_movement_type = MovementType.TitoTicketRedeemed_Cashable;
                _overrided_cashier_movement = CASHIER_MOVEMENT.REDEEM_TICKET_CASHABLE_PAID;
              }
            }
            else
            {
              if (PaidTicket.Status == TITO_TICKET_STATUS.CANCELLED_REDEEMED)
              {
                _overrided_movement_type = MovementType.TitoTicketRedeemed_PromotionalCancelled;
                _overrided_cashier_movement = CASHIER_MOVEMENT.REDEEM_TICKET_PROMOTIONAL_PAID_CANCELLED;
              }
              else
              {
                _overrided_movement_type = MovementType.TitoTicketRedeemed_Promotional;
                _overrided_cashier_movement = CASHIER_MOVEMENT.REDEEM_TICKET_PROMOTIONAL_PAID;
              }
            }

            // Account Movement
            _account_mov_table.Add(Params.out_operation_id,
                                   Params.in_account.AccountId,
                                   _overrided_movement_type,
                                   _final_balance.TotalBalance,
                                   0,
                                   PaidTicket.Amount,
                                   _final_nr_balance.TotalBalance);

            // Cashier Movement
            _cashier_mov_table.Add(Params.out_operation_id,
                                   _overrided_cashier_movement,
                                   PaidTicket.Amount,
                                   Params.in_account.AccountId,
                                   Params.in_account.TrackData,
                                   "");

            // In gaming hall mode, a normally paid cashable ticket stored as a gross amount
            // carries its tax amount as the cashier movement's aux amount.
            if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled() && _overrided_cashier_movement == CASHIER_MOVEMENT.REDEEM_TICKET_CASHABLE_PAID && PaidTicket.IsGrossAmount)
            {
              _cashier_mov_table.SetAuxAmountInLastMov(PaidTicket.TaxAmount);
            }
          }
          break;
      }

      // Every ticket type, handpays included, raises the overall expectations. A 50.00 cashable
      // ticket adds 50.00 to ExpectedTicketAmount and 1 to ExpectedTicketCount, on top of its RE
      // increment.
      _money_collection.ExpectedTicketAmount += PaidTicket.Amount;
      _money_collection.ExpectedTicketCount += 1;

      // Update Expected Values In Money Collection
      if (!_money_collection.DB_UpdateExpectedValues(SqlTrx))
      {
        return false;
      }

      // Do Save Account Movements
      if (!_account_mov_table.Save(SqlTrx))
      {
        return false;
      }

      // Do Save Cashier Movements
      if (!_cashier_mov_table.Save(SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Send CountR events and subevents
    /// </summary>
    public static Boolean SendEvent(Int32 CountRCode, String CountRName, Event CountREvent, SubEvent CountRSubEvent, Mode CountRMode, out ACKRedeemKiosk Response, SqlTransaction SqlTrx)
    {
      // Maps the event, sub-event and mode to an alarm code and registers it as an Info alarm.
      // Combinations not listed, such as INSERTED with a mode other than BEGIN or END, keep
      // CountR_Generic.
      Response = new ACKRedeemKiosk();
      AlarmCode _alarm_code = AlarmCode.CountR_Generic;

      try
      {
        switch (CountREvent)
        {
          case Event.INSERTED:
            switch (CountRSubEvent)
            {
              case SubEvent.CASH:
                switch (CountRMode)
                {
                  case Mode.BEGIN:
                    _alarm_code = AlarmCode.CountR_InsertedCashBegin;
                    break;
                  case Mode.END:
                    _alarm_code = AlarmCode.CountR_InsertedCashEnd;
                    break;
                }
                break;
              case SubEvent.TICKET:
                switch (CountRMode)
                {
                  case Mode.BEGIN:
                    _alarm_code = AlarmCode.CountR_InsertedTicketBegin;
                    break;
                  case Mode.END:
                    _alarm_code = AlarmCode.CountR_InsertedTicketEnd;
                    break;
                }
                break;
            }
            break;
          case Event.CONNECTED:
            switch (CountRMode)
            {
              case Mode.AS_USER:
                _alarm_code = AlarmCode.CountR_ConnectedAsUser;
                break;
              case Mode.AS_TECNICIAN:
                _alarm_code = AlarmCode.CountR_ConnectedAsTecnician;
                break;
              case Mode.AS_CASHIER:
                _alarm_code = AlarmCode.CountR_ConnectedAsCashier;
                break;
              case Mode.AS_SERVICE:
                _alarm_code = AlarmCode.CountR_ConnectedAsService;
                break;
            }
            break;
          case Event.DISCONNECTED:
            switch (CountRMode)
            {
              case Mode.AS_USER:
                _alarm_code = AlarmCode.CountR_DisconnectedAsUser;
                break;
              case Mode.AS_TECNICIAN:
                _alarm_code = AlarmCode.CountR_DisconnectedAsTecnician;
                break;
              case Mode.AS_CASHIER:
                _alarm_code = AlarmCode.CountR_DisconnectedAsCashier;
                break;
              case Mode.AS_SERVICE:
                _alarm_code = AlarmCode.CountR_DisconnectedAsService;
                break;
            }
            break;
          case Event.DOOR_OPEN:
            switch (CountRSubEvent)
            {
              case SubEvent.CASHBOX:
                switch (CountRMode)
                {
                  case Mode.FAIL:
                    _alarm_code = AlarmCode.CountR_DoorOpenCashboxFail;
                    break;
                  case Mode.OK:
                    _alarm_code = AlarmCode.CountR_DoorOpenCashboxOk;
                    break;
                  case Mode.TIMEOUT:
                    _alarm_code = AlarmCode.CountR_DoorOpenCashboxTimeout;
                    break;
                }
                break;
              case SubEvent.BILLVALIDATOR:
                switch (CountRMode)
                {
                  case Mode.FAIL:
                    _alarm_code = AlarmCode.CountR_DoorOpenBillValidatorFail;
                    break;
                  case Mode.OK:
                    _alarm_code = AlarmCode.CountR_DoorOpenBillValidatorOk;
                    break;
                  case Mode.TIMEOUT:
                    _alarm_code = AlarmCode.CountR_DoorOpenBillValidatorTimeout;
                    break;
                }
                break;
            }
            break;
          default:
            _alarm_code = AlarmCode.CountR_Generic;
            break;
        }

        // Register Alarm
        if (!Alarm.Register(AlarmSourceCode.CountR, 0, CountRCode + "@" + CountRName, (UInt32)_alarm_code, "", AlarmSeverity.Info, WGDB.Now, SqlTrx))
        {
          return false;
        }

        // Ok
        Response.Ack = Ack.Ack_OK;
        Response.AckExtended = AckExtended.NO_ERROR;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("CountRBusinessLogic SendEvent");
        Log.Exception(_ex);

        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
      }

      return false;
    }

    /// <summary>
    /// Determine if a Cashier Terminal is associated to CountR
    /// </summary>
    public static Boolean IsCountRByCashierTerminalId(int CashierTerminalId, out int CountRId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // ISNULL turns a terminal without a CountR link into -1.
      _sb.AppendLine(" SELECT   ISNULL(CT_COUNTR_ID, -1)    ");
      _sb.AppendLine("   FROM   CASHIER_TERMINALS           ");
      _sb.AppendLine("  WHERE   CT_CASHIER_ID = @pCashierId ");

      // Preset so that an id with no row returns -1.
      CountRId = -1;

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashierId", SqlDbType.Int).Value = CashierTerminalId;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              CountRId = _reader.GetInt32(0);

              // True only when a row exists and its CountR id is zero or more. A null link sets -1
              // and returns false.
              if (CountRId > -1)
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    #region CountR Light

    /// <summary>
    /// Opens or reuses the kiosk sessions, then replaces Csi with the info
    /// SetCashierInformation_GUIUser builds for the GUI user on the same cashier session. Crs stays
    /// the CountR session from GetorOpenCountRSessions. False only when no session could be
    /// obtained.
    /// </summary>
    public static Boolean GetOrOpenCashierSessionInfoWithGUIUser(CountR CountR, Int32 UserID, String UserName, SqlTransaction SqlTrx, out CashierSessionInfo Csi, out CountRSession Crs)
    {
      Csi = GetorOpenCountRSessions(CountR, SqlTrx, out Crs);

      if (Csi == null)
      {
        return false;
      }

      CommonCashierInformation.SetCashierInformation_GUIUser(Csi.CashierSessionId, UserID, UserName, SqlTrx, out Csi);

      return true;
    }

    /// <summary>
    /// The same id is used to load the CountR session and the cashier info. SetCashierInformation
    /// stores the cashier data in CommonCashierInformation, and CashierSessionInfo() reads it back,
    /// so the two calls must stay in this order. The resulting info carries UserType ANY.
    /// </summary>
    public static Boolean GetCashierSessionInfoByIdWithGUIUser(Int64 CountRSessionId, Int32 UserID, String UserName, SqlTransaction SqlTrx, out CashierSessionInfo Csi, out CountRSession Crs)
    {
      Crs = null;
      Csi = null;
      Int32 _authorized_by_user_id = -1;
      String _authorized_by_user_name = String.Empty;
      Int32 _user_id = -1;
      String _user_name = String.Empty;
      Currency _initial_balance = 0;

      if (!GetCountRSessionsById(CountRSessionId, out Crs, SqlTrx))
      {
        return false;
      }

      if (!Cashier.GetCashierInfo(CountRSessionId, SqlTrx, out _authorized_by_user_id, out _authorized_by_user_name, out _user_id, out _user_name, out _initial_balance))
      {
        return false;
      }
      CommonCashierInformation.SetCashierInformation(CountRSessionId, _authorized_by_user_id, _authorized_by_user_name, _user_id, _user_name);
      Csi = CommonCashierInformation.CashierSessionInfo();
      Csi.UserType = GU_USER_TYPE.ANY;

      return true;
    }

    #endregion // CountR Light

    #region private methods

    //------------------------------------------------------------------------------
    // PURPOSE : Check if ticket has expired or their grace period apply
    //
    //  PARAMS :
    //      - INPUT : PayTicket, Response
    //
    //      - OUTPUT : PayTicket, Response
    //
    // RETURNS :
    //      - true:  ticket has expired
    //      - false: ticket isn't expired
    private static Boolean IsExpiredTicket(ref WELVOLIA.CommonA.Ticket PayTicket, ref ACKRedeemKiosk Response)
    {
      Boolean _is_valid_ticket = true;

      // A ticket past its expiration is still accepted while WGDB.Now is before the grace limit
      // from CheckGracePeriod; a MinValue limit means no grace.
      if (PayTicket.ExpirationDateTime < WGDB.Now)
      {
        _is_valid_ticket = false;

        DateTime _date_limit;
        CheckGracePeriod(PayTicket.ExpirationDateTime, out _date_limit);

        if (_date_limit != DateTime.MinValue && WGDB.Now < _date_limit)
        {
          _is_valid_ticket = true;
        }
      }

      // Expired: only AckExtended is set to TICTAC_EXPIRED, and Ack keeps its previous value.
      if (!_is_valid_ticket)
      {
        Response.AckExtended = AckExtended.TICTAC_EXPIRED;
        return true;
      }
      else
      {
        Response.Ack = Ack.Ack_OK;
        // Within date, VALID moves to PENDING_PAYMENT and EXPIRED moves to
        // PENDING_PAYMENT_AFTER_EXPIRATION with TICTAC_RCG. Only the in-memory ticket changes.
        switch (PayTicket.Status)
        {
          case TITO_TICKET_STATUS.VALID:
            Response.AckExtended = AckExtended.NO_ERROR;
            PayTicket.Status = TITO_TICKET_STATUS.PENDING_PAYMENT;
            break;
          case TITO_TICKET_STATUS.EXPIRED:
            Response.AckExtended = AckExtended.TICTAC_RCG;
            PayTicket.Status = TITO_TICKET_STATUS.PENDING_PAYMENT_AFTER_EXPIRATION;
            break;
        }
      }

      return false;
    }

    /// <summary>
    /// Validates a ticket for kiosk payment and can start the payment. In order: kiosk lookup,
    /// ticket lookup by validation number, type and status checks (which may move the in-memory
    /// status to a pending payment status), amount and limit checks when CheckAmount is set, and,
    /// when CreateOperation is set, a new operation plus a CountR transaction for the paid ticket.
    /// The ticket itself is not saved here.
    /// </summary>
    public static Boolean CheckTicket(Int32 CountRCode, String TicketNumber, Int64 Amount, Boolean CheckAmount, Boolean CreateOperation, out ACKRedeemKiosk Response, out WELVOLIA.CommonA.Ticket PayTicket, out CountR PayCountR, SqlTransaction SqlTrx)
    {
      Response = new ACKRedeemKiosk();
      PayCountR = new CountR();
      PayTicket = new WELVOLIA.CommonA.Ticket();
      TITO_VALIDATION_TYPE _val_type;
      long _validation_number;
      String _where;
      CashierSessionInfo _csi;
      CountRSession _countR_session;
      int _user_id;
      string _user_name;
      CardData _cd;
      ParamsTicketOperation _params;

      // Read once before any check; PendingPrint.AllowToRedeem defaults to true.
      var _allow_pendingprint_ticket = GeneralParam.GetBoolean("TITO", "PendingPrint.AllowToRedeem", true);

      // Get CountR
      if (!CountR.DB_GetCountRByCode(CountRCode, out PayCountR, SqlTrx))
      {
        Log.Error(String.Format("CountRBusinessLogic.CheckTicket: Redeem Kiosk {0} not found", CountRCode));

        Response.Ack = Ack.Ack_REJECTED;
        Response.AckExtended = AckExtended.GENERAL_ERROR;

        return false;
      }

      // Get Ticket Data      
      _validation_number = WELVOLIA.CommonA.TITO.ValidationNumberManager.UnFormatValidationNumber(TicketNumber, out _val_type);

      if (_validation_number == 0)
      {
        Response.Ack = Ack.Ack_INVALID;
        Response.AckExtended = AckExtended.TICTAC_VALIDATIONNUM;

        return false;
      }

      _where = " TI_VALIDATION_NUMBER = DBO.ENCRYPT('" + _validation_number.ToString() + "') ";
      PayTicket = SelectTicketByCondition(_where, SqlTrx);

      // SelectTicketByCondition returns a blank ticket when nothing, or more than one row,
      // matched.
      if (PayTicket.TicketID <= 0)
      {
        Response.Ack = Ack.Ack_INVALID;
        Response.AckExtended = AckExtended.TICTAC_NOTFOUND;

        return false;
      }

      // Non-redeemable promotional tickets are refused before the status check.
      if (PayTicket.TicketType == TITO_TICKET_TYPE.PROMOTIONAL_NONREDEEM)
      {
        Response.Ack = Ack.Ack_ERROR;
        Response.AckExtended = AckExtended.TICTAC_RCG;
        return false;
      }

      // Check Ticket Status
      switch (PayTicket.Status)
      {
        case TITO_TICKET_STATUS.VALID:
          if (IsExpiredTicket(ref PayTicket, ref Response))
          {
            return false;
          }
          break;
        case TITO_TICKET_STATUS.PENDING_CANCEL:
          // PendingCancel.AllowToRedeem defaults to false. When it is false, the ticket is
          // rejected with a wrong status.
          if (GeneralParam.GetBoolean("TITO", "PendingCancel.AllowToRedeem", false))
          {
            PayTicket.Status = TITO_TICKET_STATUS.PENDING_PAYMENT;

            Response.Ack = Ack.Ack_OK;
            Response.AckExtended = AckExtended.NO_ERROR;
          }
          else
          {
            Response.Ack = Ack.Ack_INVALID;
            Response.AckExtended = AckExtended.TICTAC_WRONGSTATUS;

            return false;
          }
          break;
        case TITO_TICKET_STATUS.EXPIRED:
          if (IsExpiredTicket(ref PayTicket, ref Response))
          {
            return false;
          }
          break;
        case TITO_TICKET_STATUS.PENDING_PRINT:
          // When the parameter is false, the ticket is rejected with a wrong status. The log line
          // is written in both cases.
          if (_allow_pendingprint_ticket)
          {
            PayTicket.Status = TITO_TICKET_STATUS.PENDING_PAYMENT;

            Response.Ack = Ack.Ack_OK;
            Response.AckExtended = AckExtended.NO_ERROR;
          }

          Log.Message(String.Format("CountRBusnessLogic CheckTicket: Ticket {0} status is PENDING PRINTING", PayTicket.ValidationNumber));

          if (!_allow_pendingprint_ticket)
          {
            Response.Ack = Ack.Ack_INVALID;
            Response.AckExtended = AckExtended.TICTAC_WRONGSTATUS;

            return false;
          }
          break;
        default:
          Response.Ack = Ack.Ack_INVALID;
          Response.AckExtended = AckExtended.TICTAC_WRONGSTATUS;

          return false;
      }

      // Cents, truncated toward zero: 12.345 gives 1234. Set for every ticket that passes the
      // status checks.
      Response.AmountCents = decimal.ToInt64(PayTicket.Amount * 100);

      if (CheckAmount)
      {
        if (Amount != Response.AmountCents)
        {
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_WRONGAMOUNT;
          return false;
        }

        // Same limits as in EndPayment: a MaxPayment of zero or less removes the upper bound.
        if (PayTicket.Amount < PayCountR.MinPayment || (PayCountR.MaxPayment > 0 && PayTicket.Amount > PayCountR.MaxPayment))
        {
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.TICTAC_WRONGAMT_LIMIT;
          return false;
        }
      }

      // Unlike ChargeAccount, this inserts the operation whatever the value of LpsThreadConnected.
      if (CreateOperation)
      {
        // Get CashierSessionInfo
        _csi = new CashierSessionInfo();
        _csi = GetorOpenCountRSessions(PayCountR, SqlTrx, out _countR_session);

        if (_csi == null)
        {
          Log.Error("CountRBusinessLogic CheckTicket: CashierSessionInfo not found");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // Get Cage User
        if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_COUNTR, SqlTrx, out _user_id, out _user_name))
        {
          Log.Message("CountRBusinessLogic CheckTicket.GetSystemUser: Error getting the user (SYS_COUNTR) for the CountR");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        _csi.AuthorizedByUserId = _user_id;
        _csi.AuthorizedByUserName = _user_name;

        // Get Card Data
        _cd = new CardData();
        if (!CardData.DB_VirtualCardGetAllData(_csi.TerminalName, AccountType.VIRTUAL_CASHIER, _cd))
        {
          Log.Message("CountRBusinessLogic CheckTicket.DB_VirtualCardGetAllData: Error");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR_DB;
          return false;
        }

        // Update Ticket Status
        _params = new ParamsTicketOperation();
        _cd.MaxDevolution = WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount(PayTicket.Amount);
        _params.in_account = _cd;
        _params.session_info = _csi;
        _params.cashier_terminal_id = _csi.TerminalId;
        _params.tito_terminal_types = TITO_TERMINAL_TYPE.COUNTR;
        _params.in_cash_amount = PayTicket.Amount;
        _params.in_cash_amt_0 = PayTicket.Amount;
        _params.cash_redeem_total_paid = PayTicket.Amount;
        _params.max_devolution = WELVOLIA.CommonA.TITO.Utils.MaxDevolutionAmount(PayTicket.Amount);
        _params.validation_numbers = new List<VoucherValidationNumber>();
        _params.out_operation_id = m_out_operationID;

        var _operations_dto = CommonOperationsFactory.Create(_csi.CashierSessionId).Create(
          OperationCode.CASH_REQUEST, _params.in_account.AccountId, _csi.CashierSessionId,
          0L, _params.out_promotion_id, 0, 0, 0, _params.AccountOperationReasonId,
          _params.AccountOperationComment);

        ResponseDto<long> response = operationsController.OperationsBusinessLogic.InsertOperation(_operations_dto, SqlTrx);
        // The new id overwrites the shared static before Success is checked; EndPayment later
        // reads it.
        m_out_operationID = response.DataOut;
        if (!response.Success)
        {
          Log.Error("CountRBusinessLogic CheckTicket.DB_InsertOperation: Error creating operation.");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }

        // Database Insert CountRTransaction
        CountRTransaction _countR_transaction = new CountRTransaction();
        // Records the paid ticket, with the full ticket amount as both the paid and the cash-paid
        // amount.
        _countR_transaction.PaidTicketId = PayTicket.TicketID;
        _countR_transaction.OperationId = m_out_operationID;
        _countR_transaction.PaidAmount = PayTicket.Amount;
        _countR_transaction.CashPaidAmount = PayTicket.Amount;
        _countR_transaction.CountrId = PayCountR.Id;
        _countR_transaction.CashierSessionId = _csi.CashierSessionId;

        if (!_countR_transaction.DB_Insert(SqlTrx))
        {
          Log.Error("CountRBusinessLogic CheckTicket.DB_Insert: Error creating CountR transaction");
          Response.Ack = Ack.Ack_ERROR;
          Response.AckExtended = AckExtended.GENERAL_ERROR;
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Computes the prize taxes for the ticket amount and replaces Ticket.Taxes with three entries,
    /// Tax1 to Tax3 in that order, each with amount, name and percentage. Returns true.
    /// </summary>
    public static Boolean AmountTaxes(WELVOLIA.CommonA.Ticket Ticket)
    {
      DevolutionPrizeParts _dpp = new DevolutionPrizeParts(false);
      CountRTaxes _taxes = new CountRTaxes();

      _dpp.Prize = Ticket.Amount;
      _dpp.Compute(Ticket.Amount, 0, false, false);

      _taxes.Amount = _dpp.Tax1.TaxAmount;
      _taxes.TaxName = _dpp.Tax1.TaxName;
      _taxes.Percentage = (Decimal)_dpp.Tax1.TaxPct;
      Ticket.Taxes = new List<CountRTaxes>();
      Ticket.Taxes.Add(_taxes);


      _taxes = null;
      _taxes = new CountRTaxes();
      _taxes.Amount = _dpp.Tax2.TaxAmount;
      _taxes.TaxName = _dpp.Tax2.TaxName;
      _taxes.Percentage = (Decimal)_dpp.Tax2.TaxPct;
      Ticket.Taxes.Add(_taxes);


      _taxes = null;
      _taxes = new CountRTaxes();
      _taxes.Amount = _dpp.Tax3.TaxAmount;
      _taxes.TaxName = _dpp.Tax3.TaxName;
      _taxes.Percentage = (Decimal)_dpp.Tax3.TaxPct;
      Ticket.Taxes.Add(_taxes);

      return true;
    }

    /// <summary>
    /// Loads the tickets matching a raw SQL condition and maps only a single-row result. A failed
    /// load, no match or several matches yield a new, empty ticket, so callers test TicketID.
    /// </summary>
    public static WELVOLIA.CommonA.Ticket SelectTicketByCondition(String GeneralCondition, SqlTransaction SqlTrx)
    {
      DataTable _dt = new DataTable();
      WELVOLIA.CommonA.Ticket _ticket = new WELVOLIA.CommonA.Ticket();
      Boolean _success = true;

      if (!WELVOLIA.CommonA.Ticket.LoadTicketsByCondition(GeneralCondition, ref _dt, SqlTrx))
      {
        _success = false;
      }
      if (_dt.Rows.Count == 0 || _dt.Rows.Count > 1)
      {
        _success = false;
      }
      if (_success)
      {
        _ticket = GetTicket(_dt.Rows[0]);
      }

      return _ticket;
    }

    /// <summary>
    /// Gives the last moment an expired ticket may still be paid. A numeric grace setting adds that
    /// many days to the expiration, so 30 gives 30 days later. A date setting keeps only its month
    /// and day, placed in the expiration's year. With no setting, the result is one year after
    /// DateTime.MinValue, which is long past, so IsExpiredTicket treats the ticket as expired.
    /// </summary>
    public static void CheckGracePeriod(DateTime ExpirationDate, out DateTime DateLimit)
    {
      Object _db_TITO_gp;
      DateTime _db_gracePeriod_date;
      _db_TITO_gp = WELVOLIA.CommonA.Misc.GetTITOPaymentGracePeriod();

      _db_gracePeriod_date = DateTime.MinValue;

      if (_db_TITO_gp != null)
      {
        if (_db_TITO_gp is Int32)
        {
          _db_gracePeriod_date = ExpirationDate.AddDays((Int32)_db_TITO_gp);
        }
        else if (_db_TITO_gp is DateTime)
        {
          DateTime _db_gracePeriod_aux;

          _db_gracePeriod_aux = (DateTime)_db_TITO_gp;
          _db_gracePeriod_date = new DateTime(ExpirationDate.Year,
                                              _db_gracePeriod_aux.Month,
                                              _db_gracePeriod_aux.Day);
        }
      }

      // When the expiration is already past the computed date, the limit moves a year later. This
      // also covers a negative day count, which lands before the expiration.
      if (ExpirationDate > _db_gracePeriod_date)
      {
        DateLimit = _db_gracePeriod_date.AddYears(1);
      }
      else
      {
        DateLimit = _db_gracePeriod_date;
      }
    }

    /// <summary>
    /// Saves the whole ticket through DB_UpdateTicket; returns false on a failed save or on a
    /// logged exception.
    /// </summary>
    public static Boolean UpdateTicketStatus(WELVOLIA.CommonA.Ticket Ticket, SqlTransaction SqlTrx)
    {
      try
      {
        if (WELVOLIA.CommonA.Ticket.DB_UpdateTicket(Ticket, SqlTrx))
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Error(String.Format("CountRBusinessLogic.UpdateTicketStatus -> Ticket {0}", Ticket.ValidationNumber));
      }
      return false;
    }

    /// <summary>
    /// Runs SP_IsTicketPaymentRestricted with the restriction mask. A non-zero output means
    /// restricted and returns false; zero or a null output returns true.
    /// </summary>
    public static Boolean CheckPaymentRestriction(Int64 TicketId, Int32 Restriction, SqlTransaction SqlTrx)
    {
      Int32 _restricted;

      _restricted = 0;

      try
      {
        using (SqlCommand _sql_command = new SqlCommand("SP_IsTicketPaymentRestricted", SqlTrx.Connection, SqlTrx))
        {
          _sql_command.CommandType = CommandType.StoredProcedure;
          _sql_command.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = TicketId;
          _sql_command.Parameters.Add("@pRestrictionMask", SqlDbType.Int).Value = Restriction;
          _sql_command.Parameters.Add("@pRestricted", SqlDbType.Int).Direction = ParameterDirection.Output;
          _sql_command.ExecuteNonQuery();

          if (_sql_command.Parameters["@pRestricted"].Value != DBNull.Value)
          {
            _restricted = Convert.ToInt32(_sql_command.Parameters["@pRestricted"].Value);
          }
        }

        if (_restricted != 0)
        {
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return true;
    }

    /// <summary>
    /// Maps a ticket row column by column. Nullable columns (handpay terminal name, expiration,
    /// last action time, AMT1, CUR1) are guarded and left at their defaults; the rest are cast
    /// directly. A failing cast logs and returns the ticket filled up to that column.
    /// </summary>
    private static WELVOLIA.CommonA.Ticket GetTicket(DataRow RowTicket)
    {
      WELVOLIA.CommonA.Ticket _ticket = new WELVOLIA.CommonA.Ticket();

      try
      {
        _ticket.TicketID = (Int64)RowTicket["TI_TICKET_ID"];
        _ticket.ValidationNumber = (Int64)RowTicket["TI_VALIDATION_NUMBER"];
        _ticket.ValidationType = (TITO_VALIDATION_TYPE)RowTicket["TI_VALIDATION_TYPE"];
        _ticket.Amount = (Decimal)RowTicket["TI_AMOUNT"];
        _ticket.Status = (TITO_TICKET_STATUS)RowTicket["TI_STATUS"];
        _ticket.TicketType = (TITO_TICKET_TYPE)RowTicket["TI_TYPE_ID"];
        _ticket.CreatedDateTime = (DateTime)RowTicket["TI_CREATED_DATETIME"];
        _ticket.CreatedTerminalId = (Int32)RowTicket["TI_CREATED_TERMINAL_ID"];
        _ticket.CreatedTerminalName = (String)RowTicket["TERMINAL_NAME"];
        _ticket.CreatedTerminalType = (Int32)RowTicket["TI_CREATED_TERMINAL_TYPE"];
        _ticket.TransactionId = (Int64)RowTicket["TI_TRANSACTION_ID"];
        _ticket.CreatedPlaySessionId = (Int64)RowTicket["TI_CREATED_PLAY_SESSION_ID"];
        _ticket.AccountOperationId = (Int64)RowTicket["TI_ACCOUNT_OPERATION_ID"];
        _ticket.TaxAmount = (Decimal)RowTicket["TI_PRIZE_TAX_AMOUNT"];
        _ticket.TaxPct = (Decimal)RowTicket["TI_PRIZE_TAX_PCT"];
        _ticket.TerminalNameHandpay = (RowTicket["TERMINAL_HANDPAY"] != null && RowTicket["TERMINAL_HANDPAY"] != DBNull.Value) ? (String)RowTicket["TERMINAL_HANDPAY"] : String.Empty;
        if (RowTicket["TI_EXPIRATION_DATETIME"] != null && RowTicket["TI_EXPIRATION_DATETIME"] != DBNull.Value)
        {
          _ticket.ExpirationDateTime = (DateTime)RowTicket["TI_EXPIRATION_DATETIME"];
        }
        _ticket.MoneyCollectionID = (Int64)RowTicket["MONEY_COLLECTION"];
        _ticket.CreatedAccountID = (Int64)RowTicket["CREATED_ACCOUNT_ID"];
        _ticket.LastActionTerminalID = (Int32)RowTicket["LAST_TERMINAL_ID"];
        _ticket.LastActionTerminalName = (String)RowTicket["LAST_TERMINAL_NAME"];
        if (RowTicket["TI_LAST_ACTION_DATETIME"] != null && RowTicket["TI_LAST_ACTION_DATETIME"] != DBNull.Value)
        {
          _ticket.LastActionDateTime = (DateTime)RowTicket["TI_LAST_ACTION_DATETIME"];
        }
        _ticket.LastActionAccountID = (Int64)RowTicket["LAST_ACCOUNT_ID"];
        _ticket.LastActionTerminalType = (Int32)RowTicket["LAST_TERMINAL_TYPE"];
        _ticket.PromotionID = (Int64)RowTicket["PROMOTION"];
        _ticket.CollectedMoneyCollection = (Int64)RowTicket["COLLECTED"];
        _ticket.MachineTicketNumber = (Int32)RowTicket["TI_MACHINE_NUMBER"];
        _ticket.Amt_0 = (Decimal)RowTicket["TI_AMT0"];
        _ticket.Cur_0 = (String)RowTicket["TI_CUR0"];
        if (RowTicket["TI_AMT1"] != null && RowTicket["TI_AMT1"] != DBNull.Value)
        {
          _ticket.Amt_1 = (Decimal)RowTicket["TI_AMT1"];
        }
        if (RowTicket["TI_CUR1"] != null && RowTicket["TI_CUR1"] != DBNull.Value)
        {
          _ticket.Cur_1 = (String)RowTicket["TI_CUR1"];
        }
        _ticket.FormattedTicketNumber = (String)RowTicket["TI_FORMATTED_TICKET_NUMBER"];
        _ticket.IsGrossAmount = (Boolean)RowTicket["TI_TAX_APPLIED"];
        _ticket.VenueId = (Int32)RowTicket["VENUE_ID"];
      }
      catch (Exception _ex)
      {
        Log.Error("CountRBusinessLogic GetTicket");
        Log.Exception(_ex);
      }

      return _ticket;
    }

    /// <summary>
    /// Builds recharge inputs from the card data, with cash desk draws, chip sale register and
    /// vouchers switched off; the caller sets IsKiosk afterwards. An exception logs and returns the
    /// parameters filled so far.
    /// </summary>
    private static RechargeInputParameters GetInputParameters(CardData CardData)
    {
      RechargeInputParameters _input_params = new RechargeInputParameters();

      try
      {
        _input_params.AccountId = CardData.AccountId;
        _input_params.AccountLevel = CardData.PlayerTracking.CardLevel;
        _input_params.CardPaid = CardData.CardPaid;
        _input_params.CardPrice = Accounts.CardDepositToPay(CardData);
        _input_params.ExternalTrackData = CardData.TrackData;
        _input_params.VoucherAccountInfo = CardData.VoucherAccountInfo();
        _input_params.ParticipateInCashDeskDraw = ParticipateInCashDeskDraw.No;
        _input_params.ChipSaleRegister = false;
        _input_params.GenerateVouchers = false;
      }
      catch (Exception _ex)
      {
        Log.Error("CountRBusiness GetInputParameters");
        Log.Exception(_ex);
      }

      return _input_params;
    }
    #endregion
  }
}
