/*
 * Finds or opens cashier sessions for human and system cashier user types, and reads session and
 * user rows from CASHIER_SESSIONS and GUI_USERS; every query shown here runs on the SqlTransaction
 * the caller passes in. GetOrOpenSystemCashierSession resolves the terminal and the system user
 * first. It then tries to reuse the session linked to a mobile bank account, then any OPEN session
 * for the user, and only when neither fits does it insert a new row and record an OPEN_SESSION
 * movement, an opening operation and a voucher. Each path that settles on a session stores it
 * through CommonCashierInformation, and later steps read that shared state, among them
 * CashierMovementsTable and IsUserGamingTable. The smaller helpers read an opened session, look up
 * the system user for a type, decide whether sessions are per terminal, and work out a sales limit
 * increment.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using WELVOLIA.Common.Utilities;
using System.Runtime.Remoting;
using WELVOLIA.CommonA;
using WELVOLIA.CommonA.GamingHall;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.Common.TelephonyBusinessLogic.Common.Dtos;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.ValidationNumber;
using static WELVOLIA.Common.PromoBOX;
using WELVOLIA.Common.CountR;
using Bralavia.Logger;
using Bralavia.Database;
using WELVOLIA.Common.TaxesReport;
using Bralavia.Common.Promotion;
using WELVOLIA.Common.Pools;
using Bralavia.Common.TITODrawTickets;
using WELVOLIA.Common.Entrances.Entities;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using Bralavia.CashierTerminal.Application.BusinessLayer.Cashier.Dtos;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    /// <summary>
    /// Get or create a Cashier Session for the specified user and terminal
    /// The cashier session does no exist is created  (initial balance = 0)
    /// </summary>
    /// <param name="Trx">SqlTransaction that must be already opened before using this function</param>
    /// <param name="UserType">Type of the cashier</param>
    /// <param name="NewCashierSessionId"> id of new created cashier session</param>
    /// <param name="IsNewSession">Returns TRUE if new cashier session created</param>
    /// <param name="Voucher">Returns VoucherCashDeskOpen</param>
    /// <returns>TRUE if ok</returns>
    public static Boolean GetOrOpenSystemCashierSession(GU_USER_TYPE UserType, String TerminalName, out Int64 NewCashierSessionId, out Boolean IsNewSession, out VoucherCashDeskOpen Voucher, SqlTransaction Trx, Int32? TerminalId = null, Int32? BankId = null, Boolean NotOpenSession = false)
    {
      // The using block wraps the whole body, so the meter is disposed on every exit, including
      // each early return false and the catch.
      using (var perf = new Bralavia.Logger.PerformanceLog.PerformanceMeter("getOrOpenSystemCashierSession", false, true))
      {
        String m_sql;
        SqlParameter m_sql_param_session_id;
        Terminal.TerminalInfo m_teminal_info = null;
        CashierMovementsTable movements;
        IOperationsBusinessLogic operationBusinessLogic;
        String isoCode = string.Empty;

        NewCashierSessionId = 0;
        IsNewSession = false;
        Int32 m_terminal_id;
        Int32 m_user_id;
        String m_user_name;
        String m_session_name;
        String m_cashier_session_name;
        Int64 m_session_id;
        Decimal m_chips_tax;
        String m_xml;
        Boolean m_session_by_terminal;
        Boolean m_not_closed = false;
        Int64 m_mb_cashier_session_id;
        String m_mb_track_data;
        Int64 m_mb_account_id;
        Boolean m_is_mobile_bank_user;
        CASHIER_SESSION_STATUS m_mb_status = CASHIER_SESSION_STATUS.CLOSED;
        Boolean m_session_by_terminal_aux = false;
        MB_USER_TYPE m_LkT_System_User_Type;
        VoucherCashDeskOpen m_voucher;

        DateTime m_gaming_day = DateTime.MinValue;
        DateTime m_aux_gaming_day;
        int gamingDayMinuteOpening;

        int cashierVenueId;

        Voucher = null;

        try
        {

          // This flag drives three later steps: the session name below, the matching rules for
          // reusing a session, and the CS_SESSION_BY_TERMINAL value of a new row.
          m_session_by_terminal = CashierSessionsByTerminal(UserType);
          // SYS_TITO and SYS_GAMING_HALL always use fixed session names. Other types use
          // TerminalName in by-terminal mode and the local machine name otherwise.
          switch (UserType)
          {
            case GU_USER_TYPE.SYS_TITO:
              m_session_name = "APP-WINUP";
              break;
            case GU_USER_TYPE.SYS_GAMING_HALL:
              m_session_name = "APP-C2GO";
              break;
            default:
              m_session_name = m_session_by_terminal
                                  ? TerminalName
                                  : Environment.MachineName;
              break;
          }
          // SYS_PROMOBOX overrides the default branch and always uses TerminalName, whatever the
          // by-terminal mode is.
          if (UserType == GU_USER_TYPE.SYS_PROMOBOX)
          {
            m_session_name = TerminalName;
          }

          ICashierController cashierController = new CashierController(Log.GetLogger());
          // TerminalIdResponse becomes CS_CASHIER_ID and is used for matching sessions.
          // TerminalIdOut is kept apart for the terminal info lookup, the CountR lookup and the
          // money collection further down.
          ReadTerminalIdResponseDto cashierBusinessLogicResponse = cashierController.CashierBusinessLogic.ReadTerminalId(m_session_name, UserType, BankId, Trx);
          m_terminal_id = cashierBusinessLogicResponse.TerminalIdResponse;
          Int32 m_terminal_id_out = cashierBusinessLogicResponse.TerminalIdOut;

          // The venue id is read before the terminal id is checked. In gaming hall mode it depends
          // on this terminal; otherwise it comes from the shared instance. It is written to the
          // new row only when venues are enabled.
          if (WELVOLIA.CommonA.Misc.IsGamingHallModeEnabled())
          {
            var cashierVenueInfo = new CashierVenueInfo(Trx, m_terminal_id);
            cashierVenueId = cashierVenueInfo.GetVenueId();
          }
          else
          {
            cashierVenueId = CashierVenueInfo.Instance.GetVenueId();
          }

          // A terminal id of 0 means the name was not resolved, so the method stops before any row
          // is read or written.
          if (m_terminal_id == 0)
          {
            Log.Error(String.Format("GetOrOpenSystemCashiserSession.ReadTerminalId: Error getting the Terminal Id. Terminal Name = {0}", m_session_name));

            return false;
          }

          if (!GetSystemUser(UserType, Trx, out m_user_id, out m_user_name))
          {
            Log.Error("GetOrOpenSystemCashierSession. Error getting the System User.");

            return false;
          }

          // Only user types that map to a mobile bank user go through the reuse check below, which
          // is tied to that account's linked session.
          m_LkT_System_User_Type = GetMobileBankUserType(UserType, out m_is_mobile_bank_user);

          if (m_is_mobile_bank_user)
          {
            if (!ReadMobileBankNoteUser(Trx, m_LkT_System_User_Type, out m_mb_account_id, out m_mb_track_data, out m_mb_cashier_session_id, TerminalName))
            {
              Log.Error("ReadMobileBank. Error reading Mobile Bank Card. Account type: System.");

              return false;
            }

            // A positive id means the account is already linked to a session. That session's
            // status and mode decide whether it is reused, closed or ignored.
            if (m_mb_cashier_session_id > 0)
            {
              m_sql = "  SELECT   CS_STATUS                                            " +
                      "         , CS_SESSION_BY_TERMINAL                               " +
                      "         , CS_GAMING_DAY                                   " +
                      "    FROM   CASHIER_SESSIONS                               " +
                      "   WHERE   CS_SESSION_ID = @pCashierSessionId           ";

              using (SqlCommand sql_command = new SqlCommand(m_sql, Trx.Connection, Trx))
              {
                sql_command.Parameters.Add("@pCashierSessionId", SqlDbType.BigInt).Value = m_mb_cashier_session_id;

                using (SqlDataReader sql_reader = sql_command.ExecuteReader())
                {
                  if (sql_reader.Read())
                  {
                    // The flag only records that the row was found. The status itself is checked
                    // separately below.
                    m_not_closed = true;
                    m_mb_status = (CASHIER_SESSION_STATUS)sql_reader.GetInt32(0);
                    m_session_by_terminal_aux = sql_reader.GetBoolean(1);
                    m_gaming_day = sql_reader.GetDateTime(2);
                  }
                }


              }
              if (m_not_closed)
              {
                // In the same mode, the linked session is reused if it is OPEN. It is also reused
                // if it is OPEN_PENDING_CLOSING, but only when sessions are not per terminal. Any
                // other status falls through to the general search.
                if (m_session_by_terminal_aux == m_session_by_terminal)
                {

                  if (m_mb_status == CASHIER_SESSION_STATUS.OPEN || (m_mb_status == CASHIER_SESSION_STATUS.OPEN_PENDING_CLOSING && !m_session_by_terminal))
                  {
                    // Update values in thread for Cashier Info
                    CommonCashierInformation.SetCashierInformation(m_mb_cashier_session_id, m_user_id, m_user_name, m_terminal_id, m_session_name, m_gaming_day);

                    NewCashierSessionId = m_mb_cashier_session_id;

                    return true;
                  }
                }
                else
                {
                  // When the stored mode differs and the session is pending closing, the terminal
                  // name follows the default naming rule for the opposite mode, which is the mode
                  // stored on that session. The session is then handed to
                  // CashierSessionPendingClosing.
                  if (m_mb_status == CASHIER_SESSION_STATUS.OPEN_PENDING_CLOSING)
                  {
                    int terminalId = 0;
                    String terminalName;

                    if (m_session_by_terminal)
                    {
                      terminalName = Environment.MachineName;
                    }
                    else
                    {
                      terminalName = TerminalName;
                    }
                    terminalId = cashierController.CashierBusinessLogic.ReadTerminalId(terminalName, UserType, null, Trx).TerminalIdResponse;
                    if (terminalId == 0)
                    {
                      Log.Error(String.Format("GetOrOpenSystemCashierSession.ReadTerminalId: Error getting the Terminal Id. Terminal Name = {0}", terminalName));

                      return false;
                    }

                    // Update values in thread for Cashier Info
                    CommonCashierInformation.SetCashierInformation(m_mb_cashier_session_id, m_user_id, m_user_name, terminalId, terminalName, null);

                    // After a successful pending-closing call the method does not return. It goes
                    // on to look for, or open, a session in the current mode.
                    if (!CashierSessionPendingClosing(m_mb_account_id, TerminalName, Trx))
                    {
                      return false;
                    }
                  }
                }
              }
            }
          }

          // Only OPEN sessions are matched here. The cashier id filter is added only in
          // by-terminal mode, so outside it a user with an open session on any terminal gets that
          // same session back.
          m_sql = "  SELECT   CS_SESSION_ID " +
                  "         , CS_GAMING_DAY " +
                  " FROM   CASHIER_SESSIONS " +
                  " WHERE   CS_STATUS  = @pStatusOpen " +
                  " AND   CS_USER_ID = @pUserId " +
                  " AND   CS_SESSION_BY_TERMINAL = @pSessionByTerminal ";

          if (m_session_by_terminal)
          {
            m_sql = m_sql + " AND   CS_CASHIER_ID = @pCashierId ";
          }

          using (SqlCommand sql_command = new SqlCommand(m_sql, Trx.Connection, Trx))
          {
            sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
            sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = m_user_id;
            sql_command.Parameters.Add("@pSessionByTerminal", SqlDbType.Bit).Value = m_session_by_terminal;
            // @pCashierId is always bound, but the SQL text refers to it only when the by-terminal
            // filter was appended.
            sql_command.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = m_terminal_id;

            using (SqlDataReader reader = sql_command.ExecuteReader())
            {
              // The first row read is reused. The query has no ORDER BY, so if several rows match,
              // which one comes back is not defined.
              if (reader.Read())
              {
                m_session_id = reader.GetInt64(0);
                m_gaming_day = reader.GetDateTime(1);
                // Update values in thread for Cashier Info
                CommonCashierInformation.SetCashierInformation(m_session_id, m_user_id, m_user_name, m_terminal_id, m_session_name, m_gaming_day);

                NewCashierSessionId = m_session_id;

                return true;
              }
            }
          }

          // With NotOpenSession the call only probes: when no open session exists it returns true
          // with NewCashierSessionId 0 and IsNewSession false, and nothing is inserted.
          if (NotOpenSession)
          {
            return true;
          }

          // The gaming day moves to the next opening once the current time is within the
          // configured minutes before it. For example, with an opening at 08:00 and 60 minutes, a
          // session opened at 07:30 gets tomorrow's 08:00 as its gaming day, while one opened at
          // 06:59 gets today's opening.
          DateTime opening_time = WGDB.Now;
          m_aux_gaming_day = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(1);
          gamingDayMinuteOpening = GeneralParam.GetInt32("GamingDay", "CashOpening.Select.MinutesBeforeTodayOpening");

          if (opening_time >= m_aux_gaming_day.AddMinutes(-gamingDayMinuteOpening))
          {
            m_gaming_day = m_aux_gaming_day;
          }
          else
          {
            m_gaming_day = WELVOLIA.CommonA.Misc.TodayOpening();
          }

          // The ISO code is chosen only when either dual currency flag is on. USER takes the
          // terminal's currency, falling back to the national one. SYS_ACCEPTOR takes its CountR
          // record's code and fails if that record is missing. SYS_SYSTEM and SYS_SELLEVAN take
          // the national currency. Every other type keeps an empty code.
          if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
          {
            if (UserType == GU_USER_TYPE.USER)
            {
              Terminal.Trx_GetTerminalInfo(m_terminal_id_out, out m_teminal_info, Trx);

              if (string.IsNullOrEmpty(m_teminal_info.CurrencyCode))
              {
                m_teminal_info.CurrencyCode = CurrencyExchange.GetNationalCurrency();
              }

              isoCode = m_teminal_info.CurrencyCode;
            }
            else if (UserType == GU_USER_TYPE.SYS_ACCEPTOR)
            {
              CountR.CountR countR;
              if (!CountR.CountR.DB_GetCountR(m_terminal_id_out, out countR, Trx))
              {
                Log.Error(string.Format("Error in GetOrOpenSystemCashierSession() => DB_GetCountR(). TerminalId:{0}", m_terminal_id_out.ToString()));

                return false;
              }

              isoCode = countR.IsoCode;
            }
            else if (UserType == GU_USER_TYPE.SYS_SYSTEM || UserType == GU_USER_TYPE.SYS_SELLEVAN)
            {
              isoCode = CurrencyExchange.GetNationalCurrency();
            }
          }

          // The parameters bound below must match the column list built by
          // GetSqlInsertCashierSession. That includes @VenueId, which both places add only when
          // IsVenueEnabled is true.
          using (SqlCommand sql_command = new SqlCommand(GetSqlInsertCashierSession(), Trx.Connection, Trx))
          {
            // The name is the user name, a space, and the current time in dd/MMM/yyyy HH:mm form,
            // then upper-cased, so the month abbreviation is upper case too.
            m_cashier_session_name = m_user_name + " " + WGDB.Now.ToString("dd/MMM/yyyy HH:mm");
            m_cashier_session_name = m_cashier_session_name.ToUpper();

            sql_command.Parameters.Add("@pName", SqlDbType.NVarChar).Value = m_cashier_session_name;
            sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = m_user_id;
            sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = m_terminal_id;
            // INITIALIZE SPLIT A AND B
            m_chips_tax = GeneralParam.GetDecimal("Cashier", "Split.A.Tax.Pct", -1);
            // A negative value, with -1 as the default, means the split tax is not configured, and
            // the parameter is then passed as NULL.
            if (m_chips_tax >= 0)
            {
              sql_command.Parameters.Add("@pTax_a_pct", SqlDbType.Decimal).Value = m_chips_tax;
            }
            else
            {
              sql_command.Parameters.Add("@pTax_a_pct", SqlDbType.Decimal).Value = DBNull.Value;
            }
            m_chips_tax = GeneralParam.GetDecimal("Cashier", "Split.B.Tax.Pct", -1);
            if (m_chips_tax >= 0)
            {
              sql_command.Parameters.Add("@pTax_b_pct", SqlDbType.Decimal).Value = m_chips_tax;
            }
            else
            {
              sql_command.Parameters.Add("@pTax_b_pct", SqlDbType.Decimal).Value = DBNull.Value;
            }

            sql_command.Parameters.Add("@pSessionByTerminal", SqlDbType.Bit).Value = m_session_by_terminal;
            sql_command.Parameters.Add("@pGamingDay", SqlDbType.DateTime).Value = m_gaming_day;
            if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
            {
              sql_command.Parameters.Add("@VenueId", SqlDbType.BigInt).Value = cashierVenueId;
            }

            if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
            {
              if ((UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.SYS_ACCEPTOR || UserType == GU_USER_TYPE.SYS_SYSTEM) && !string.IsNullOrEmpty(isoCode))
              {
                sql_command.Parameters.Add("@pCurrentIsoCode", SqlDbType.NVarChar).Value = isoCode;
              }
              else
                sql_command.Parameters.Add("@pCurrentIsoCode", SqlDbType.NVarChar).Value = string.Empty;
            }
            else
              sql_command.Parameters.Add("@pCurrentIsoCode", SqlDbType.NVarChar).Value = string.Empty;

            // This output parameter is filled by the statement's final SET @pSessionId =
            // SCOPE_IDENTITY(), which returns the identity of the row just inserted.
            m_sql_param_session_id = sql_command.Parameters.Add("@pSessionId", SqlDbType.BigInt);
            m_sql_param_session_id.Direction = ParameterDirection.Output;

            // The insert must report exactly one affected row; any other count is treated as a
            // failure.
            if (sql_command.ExecuteNonQuery() != 1)
            {
              Log.Error("GetOrOpenSystemCashierSession. Error creating new session");

              return false;
            }
          }

          // The BigInt output parameter yields an Int64, which becomes both the returned id and
          // the id used for the movements, the operation and the voucher.
          m_session_id = (Int64)m_sql_param_session_id.Value;

          NewCashierSessionId = m_session_id;
          IsNewSession = true;

          // Update values in thread for Cashier Info
          CommonCashierInformation.SetCashierInformation(m_session_id, m_user_id, m_user_name, m_terminal_id, m_session_name, m_gaming_day, cashierVenueId);

          // Create Cashier Movements Table
          movements = new CashierMovementsTable(CommonCashierInformation.CashierSessionInfo());

          // The ISO-coded OPEN_SESSION movement checks only IsFloorDualCurrencyEnabled, not the
          // LKT variant. SYS_ACCEPTOR adds no movement at all, so for that type Save runs on an
          // empty table.
          if (CashierInfo.IsFloorDualCurrencyEnabled() && UserType == GU_USER_TYPE.USER)
            movements.Add(0, CASHIER_MOVEMENT.OPEN_SESSION, 0, 0, "", "", isoCode);
          else if (UserType != GU_USER_TYPE.SYS_ACCEPTOR)
            movements.Add(0, CASHIER_MOVEMENT.OPEN_SESSION, 0, 0, "");
          
          if (!movements.Save(Trx))
          {
            Log.Error("GetOrOpenSystemCashierSession. Error saving cashier movements");

            return false;
          }

          // The voucher currency is the national one unless dual currency is on and one of the
          // three types that store a code has a non-empty ISO code.
          String m_national_currency = CurrencyExchange.GetNationalCurrency();

          if (CashierInfo.IsFloorDualCurrencyEnabled() || CashierInfo.IsFloorDualCurrencyEnabledLKT())
          {
            if ((UserType == GU_USER_TYPE.USER || UserType == GU_USER_TYPE.SYS_ACCEPTOR || UserType == GU_USER_TYPE.SYS_SYSTEM) && !string.IsNullOrEmpty(isoCode))
            {
              m_national_currency = isoCode;
            }
          }


          CurrencyIsoType isoType = new CurrencyIsoType { IsoCode = m_national_currency, Type = CurrencyExchangeType.CURRENCY };

          // The operation code is GAMING_TABLES_OPEN when the session belongs to a gaming table or
          // to the SYS_GT user, and CASH_OPEN otherwise. The zero amounts reflect the zero opening
          // balance.
          InsertOperationRequestDto insertOperationRequest = CommonOperationsFactory.Create(m_session_id)
            .Create(IsUserGamingTable(CommonCashierInformation.CashierSessionInfo(), Trx) ? OperationCode.GAMING_TABLES_OPEN :
            OperationCode.CASH_OPEN, 0, m_session_id, 0, 0, Currency.Zero(), Currency.Zero(), 0, 0, String.Empty);

          operationBusinessLogic = operationsController.OperationsBusinessLogic;

          var inserOperationResponse = operationBusinessLogic.InsertOperation(insertOperationRequest, Trx);

          // DataOut is the new operation id. The voucher is created with it and saved under it,
          // which links the two.
          Int64 voucherOperationId = inserOperationResponse.DataOut;

          var vCashDeskOpenFactory = new VoucherCashDeskOpenFactory();
          m_voucher = new VoucherCashDeskOpen
              (vCashDeskOpenFactory.Create(voucherOperationId, PrintMode.Print, CASHIER_MOVEMENT.OPEN_SESSION, Trx), Trx);
          var voucherCashDeskOpenBody = new VoucherCashDeskOpenBody(
            new VoucherCashDeskOpenBodyFactory().Create(CASHIER_MOVEMENT.OPEN_SESSION, isoType, Currency.Zero(), Currency.Zero(), true, false));

          m_voucher.SetParameterValue("@VOUCHER_CASH_DESK_OPEN_BODY", voucherCashDeskOpenBody.VoucherHTML);
          m_voucher.AddString("VOUCHER_CASH_DESK_OPEN_BODY", "");

          if (!m_voucher.Save(voucherOperationId, Trx))
          {
            Log.Error("GetOrOpenSystemCashierSession. Error saving voucher. Session id: " + m_session_id);

            return false;
          }

          // Voucher is handed out only after it has been saved, so any failure before this point
          // leaves the out value null.
          Voucher = m_voucher;

          // A terminal money collection is created only for SYS_WIN and SYS_GAMEGATEWAY sessions,
          // and only when the cage is enabled.
          if (UserType == GU_USER_TYPE.SYS_WIN || UserType == GU_USER_TYPE.SYS_GAMEGATEWAY)
          {
            Int64 m_collection_id;

            if (Misc_Database.IsCageEnabled())
            {
              if (!MoneyCollection.DB_CreateTerminalMoneyCollection(m_terminal_id_out, 0, 0, NewCashierSessionId, out m_collection_id, Trx))
              {
                Log.Error("GetOrOpenSystemCashierSession. DB_CreateMoneyCollection failed.");
                // A TerminalIdOut of 0 means the session is global rather than tied to a terminal,
                // and this extra log line records that case.
                if (m_terminal_id_out == 0)
                  Log.Error("GetOrOpenSystemCashierSession: USER_TYPE: " + UserType + ", Global cashier sessions not supported when cage is enabled.");

                return false;
              }
            }
          }
          return true;
        }
        catch (Exception ex)
        {
          // Any exception is logged and the method returns false. Nothing here rolls back, so
          // undoing the work done so far is left to the caller that owns Trx.
          Log.Exception(ex);

          return false;
        }
      }
    }

    #region Gaming Tables

    /// <summary>
    /// Returns false on a center. Otherwise it returns true if the session's terminal is a gaming
    /// table, or if the current cashier user is the SYS_GT system user.
    /// </summary>
    public static Boolean IsUserGamingTable(CashierSessionInfo CashierSessionInfo, SqlTransaction SqlTrx)
    {
      if (WELVOLIA.CommonA.Misc.IsCenter())
        return false;

      // This call fills the static GamingTablesSessions.GamingTableInfo, which the next line
      // reads. That only works if the call is made first.
      GamingTablesSessions.GetGamingTableInfo(CashierSessionInfo.TerminalId, SqlTrx);

      if (GamingTablesSessions.GamingTableInfo.IsGamingTable)
      {
        return true;
      }

      Int32 _system_user_id;
      String _system_user_name;

      // If no SYS_GT user exists, the id becomes 0 and the check compares the current user id with
      // 0.
      if (!GetSystemUser(GU_USER_TYPE.SYS_GT, SqlTrx, out _system_user_id, out _system_user_name))
      {
        _system_user_id = 0;
        _system_user_name = String.Empty;
      }
      // The user is taken from CommonCashierInformation, not from the CashierSessionInfo argument,
      // so it reflects whichever session was last stored there.
      return CommonCashierInformation.UserId == _system_user_id;
    }


    #endregion

    #region Private
    private static String GetSqlInsertCashierSession()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("INSERT INTO   CASHIER_SESSIONS               ");
      _sb.AppendLine("            ( CS_NAME                        ");
      _sb.AppendLine("            , CS_USER_ID                     ");
      _sb.AppendLine("            , CS_CASHIER_ID                  ");
      _sb.AppendLine("            , CS_TAX_A_PCT                   ");
      _sb.AppendLine("            , CS_TAX_B_PCT                   ");
      _sb.AppendLine("            , CS_SESSION_BY_TERMINAL         ");
      _sb.AppendLine("            , CS_GAMING_DAY                  ");
      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        _sb.AppendLine("            , CS_VENUE_ID                  ");
      }
      _sb.AppendLine("            , CS_CURRENT_ISO_CODE            ");
      _sb.AppendLine("            )                                ");
      _sb.AppendLine("     VALUES                                  ");
      _sb.AppendLine("            ( @pName                         ");
      _sb.AppendLine("            , @pUserId                       ");
      _sb.AppendLine("            , @pTerminalId                   ");
      _sb.AppendLine("            , @pTax_a_pct                    ");
      _sb.AppendLine("            , @pTax_b_pct                    ");
      _sb.AppendLine("            , @pSessionByTerminal            ");
      _sb.AppendLine("            , @pGamingDay                    ");
      if (WELVOLIA.CommonA.Misc.IsVenueEnabled())
      {
        _sb.AppendLine("\t\t\t\t\t\t, @VenueId\t\t\t\t\t\t\t\t  \t ");
      }
      _sb.AppendLine("            , @pCurrentIsoCode               ");
      _sb.AppendLine("            )                                ");
      _sb.AppendLine("        SET   @pSessionId = SCOPE_IDENTITY() ");

      return _sb.ToString();
    }

    /// <summary>
    /// Determine if the cashier mantain session by terminal
    /// </summary>
    /// <param name="UserType">Type of the cashier</param>
    /// <returns>True if the cashier mantain session by terminal</returns>
    public static Boolean CashierSessionsByTerminal(GU_USER_TYPE UserType)
    {
      // Only these user types read the by-terminal mode from general parameters. GT, acceptor and
      // SELLEVAN are always by terminal, and every other type never is.
      switch (UserType)
      {
        case GU_USER_TYPE.SYS_WIN:
        case GU_USER_TYPE.USER:
          // USER and SYS_WIN share the SasHost setting, while SYS_GAMEGATEWAY reads its own kiosk
          // setting.
          return GeneralParam.GetBoolean("SasHost", "NoteAcceptor.CashierSessionsByTerminal");

        case GU_USER_TYPE.SYS_GAMEGATEWAY:
          return GeneralParam.GetBoolean("BralaviaKiosk", "NoteAcceptor.CashierSessionsByTerminal");

        case GU_USER_TYPE.SYS_GT:
        case GU_USER_TYPE.SYS_ACCEPTOR:
        case GU_USER_TYPE.SYS_SELLEVAN:
          return true;

        default:
          return false;
      }
    }

    /// <summary>
    /// This overload calls the fuller one below and discards the profile id.
    /// </summary>
    public static Boolean DB_ReadOpenedCashierSession(Int64 SessionId,
                                               SqlTransaction Trx,
                                               out Int32 UserId,
                                               out String UserName,
                                               out Int32 TerminalId,
                                               out String TerminalName,
                                               out Currency CashierBalance,
                                               out DateTime GamingDay)
    {
      return DB_ReadOpenedCashierSession(SessionId, Trx
                                        , out UserId, out UserName, out TerminalId, out TerminalName
                                        , out CashierBalance, out GamingDay, out Int32? ProfileId);
    } // DB_ReadOpenedCashierSession

    /// <summary>
    /// Read an opened cashier session
    /// </summary>
    /// <param name="SessionId">Cashier Session identifier</param>
    /// <param name="Trx">Database SqlTransaction</param>
    /// <param name="UserId">User identifier</param>
    /// <param name="UserName">User name</param>
    /// <param name="TerminalId">Terminal identifier</param>
    /// <param name="TerminalName">Terminal name</param>
    /// <param name="CashierBalance">Balance in the Cashier Session</param>
    /// <param name="GamingDay">Day where the Cashier Session was opened</param>
    /// <returns>True if the session is read</returns>
    public static Boolean DB_ReadOpenedCashierSession(Int64 SessionId, 
                                               SqlTransaction Trx, 
                                               out Int32 UserId,
                                               out String UserName,
                                               out Int32 TerminalId,
                                               out String TerminalName,
                                               out Currency CashierBalance,
                                               out DateTime GamingDay,
                                               out Int32? ProfileId)
    {
      // The out values start at defaults, so a missing row or an exception returns false with
      // these values. ProfileId defaults to 0, not null.
      UserId = 0;
      UserName = "";
      TerminalId = 0;
      TerminalName = "";
      CashierBalance = 0;
      GamingDay = DateTime.MinValue;
      ProfileId = 0;
      try
      {
        String _sql;

        // The session's user is read first only to choose between the two queries. It is 0 when
        // the session is not found.
        int _cashierUser = GetCashierUserIdBySession(SessionId, Trx);

        // The collector query wraps ct_name in ISNULL(..., ''). In the other query, a NULL ct_name
        // makes the (String) cast throw, and the catch turns that into false.
        if (Misc.IsGamingHallMode() && GamingHallBL.isCollector(_cashierUser, Trx))
        {
          _sql = " SELECT cs_user_id " +
                 "      , gu_username " +
                 "      , cs_cashier_id " +
                 "      , ISNULL(ct_name, '') AS ct_name" +
                 "      , cs_balance " +
                 "      , cs_gaming_day " +
                 "      , gu_profile_id " +
                 "   FROM cashier_sessions, gui_users, cashier_terminals" +
                 "  WHERE cs_session_id  = @CashierSessionID " +
                 "    AND cs_user_id     = gu_user_id" +
                 "    AND cs_cashier_id  = ct_cashier_id " +
                 "    AND cs_status     IN (@pStatusOpen," +
                 "                          @pStatusOpenPending) ";
        }
        else
        {
          _sql = " SELECT cs_user_id " +
                 "      , gu_username " +
                 "      , cs_cashier_id " +
                 "      , ct_name" +
                 "      , cs_balance " +
                 "      , cs_gaming_day " +
                 "      , gu_profile_id " +
                 "   FROM cashier_sessions, gui_users, cashier_terminals" +
                 "  WHERE cs_session_id  = @CashierSessionID " +
                 "    AND cs_cashier_id  = ct_cashier_id " +
                 "    AND cs_user_id     = gu_user_id" +
                 "    AND cs_status     IN (@pStatusOpen," +
                 "                          @pStatusOpenPending) ";
        }

        using (SqlCommand _sql_command = new SqlCommand(_sql, Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@CashierSessionID", SqlDbType.BigInt, 8, "cs_session_id").Value = SessionId;
          // Both OPEN and OPEN_PENDING_CLOSING count as opened here, unlike the OPEN-only search
          // in GetOrOpenSystemCashierSession.
          _sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;
          _sql_command.Parameters.Add("@pStatusOpenPending", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN_PENDING_CLOSING;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            UserId = (Int32)_reader[0];
            UserName = (String)_reader[1];
            TerminalId = (Int32)_reader[2];
            TerminalName = (String)_reader[3];
            // cs_balance is read as SqlMoney and converted to Currency on assignment.
            CashierBalance = _reader.GetSqlMoney(4);
            GamingDay = _reader.GetDateTime(5);
            ProfileId = (Int32)_reader[6];

            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning("Exception throw: Error reading Cashier Session. cs_session_id: " + SessionId);
      }

      return false;
    } // DB_ReadOpenedCashierSession

    /// <summary>
    /// Returns the session's cs_user_id, or 0 when the row does not exist or the query throws.
    /// </summary>
    public static int GetCashierUserIdBySession(Int64 SessionId, SqlTransaction SqlTrx)
    {
      int _cashierUser = 0;
      try
      {
        String _sql = " SELECT   cs_user_id " +
                      "   FROM   cashier_sessions " +
                      "  where cs_session_id = @pSessionId ";

        using (SqlCommand _sql_command = new SqlCommand(_sql, SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pSessionId", SqlDbType.BigInt).Value = SessionId;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {
            if (_reader.Read())
            {
              _cashierUser = _reader.GetInt32(0);

            }
          }

        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

      }
      return _cashierUser;
    }

    /// <summary>
    /// Return information on a system user
    /// </summary>
    public static Boolean GetSystemUser(GU_USER_TYPE UserType, SqlTransaction SqlTrx, out Int32 UserId, out String UserName)
    {
      // On failure UserId stays -1. Callers that need a sentinel, such as IsUserGamingTable,
      // replace it themselves.
      UserId = -1;
      UserName = "";

      try
      {
        using (SqlCommand _sql_command = new SqlCommand(" SELECT   GU_USER_ID " +
                                                        "         , GU_USERNAME" +
                                                        "    FROM   GUI_USERS" +
                                                        "   WHERE   GU_USER_TYPE = @pUserType ", SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pUserType", SqlDbType.Int).Value = UserType;

          using (SqlDataReader _reader = _sql_command.ExecuteReader())
          {
            // The first GUI_USERS row with the given type is used. With no ORDER BY, which row
            // that is when several share the type is not defined.
            if (_reader.Read())
            {
              UserId = _reader.GetInt32(0);
              UserName = _reader.GetString(1);

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetSystemUser

    /// <summary>
    /// Works out how much of a deposit can be added to the sales limit. With auto renew off it adds
    /// 0; with auto renew on but the sales limit off it adds the full amount; otherwise it adds the
    /// smaller of the amount and the remaining session limit.
    /// </summary>
    public static Boolean GetSalesLimitAutoIncrement(Int32 UserId, Int64 SessionId, Currency AmountToDeposit, out Currency SalesLimitIncrement)
    {
      Currency _current_sales_limit;
      Int32 _automatic_renew_limit;
      Int32 _sales_limit_enabled;

      SalesLimitIncrement = 0;

      try
      {
        // A missing or unparsable setting counts as 1, so auto renew is on by default.
        if (!Int32.TryParse(GeneralParam.Value("MobileBank", "AutomaticRenewLimitAfterDeposit"), out _automatic_renew_limit))
        {
          _automatic_renew_limit = 1;
        }

        // AutomaticRenewLimitAfterDeposit is disable
        if (_automatic_renew_limit != 1)
        {
          SalesLimitIncrement = 0;

          return true;
        }

        // A missing or unparsable setting counts as 0, so the sales limit is off by default and
        // the whole deposit is returned.
        if (!Int32.TryParse(GeneralParam.Value("MobileBank", "SalesLimit.Enabled"), out _sales_limit_enabled))
        {
          _sales_limit_enabled = 0;
        }

        // SalesLimitEnabled is disable
        if (_sales_limit_enabled != 1)
        {
          SalesLimitIncrement = AmountToDeposit;

          return true;
        }

        // If the remaining limit cannot be read, the method returns false with SalesLimitIncrement
        // still at 0.
        if (!GetRemainingSalesLimit(UserId, SessionId, SalesLimitType.SessionRemaining, out _current_sales_limit, false))
        {
          return false;
        }

        // For example, depositing 500 with 200 remaining gives an increment of 200, and depositing
        // 100 with 200 remaining gives 100.
        SalesLimitIncrement = Math.Min(AmountToDeposit, _current_sales_limit);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetSalesLimitAutoIncrement

    /// <summary>
    /// Resolves a terminal id from TerminalName when the name is non-empty and fails if that lookup
    /// fails. An empty name leaves the id at 0. It then delegates to GetOrCreateMobileBankNoteUser,
    /// which fills the account, the track data and the linked cashier session id.
    /// </summary>
    public static Boolean ReadMobileBankNoteUser(SqlTransaction Trx,
                                                 MB_USER_TYPE MobileBankType,
                                                 out Int64 MbAccountId,
                                                 out String MbTrackData,
                                                 out Int64 CashierSessionId,
                                                 String TerminalName)
    {
      MbAccountId = 0;
      MbTrackData = "";
      CashierSessionId = 0;
      String m_nameUserType;
      GetGUIUserType(MobileBankType, out m_nameUserType);
      // The flag is true when TerminalName is null or empty, so the lookup below runs only for a
      // non-empty name.
      Boolean isTerminalSpecified = string.IsNullOrEmpty(TerminalName);
      int terminalId = 0;
      if (!isTerminalSpecified)
      {
        Terminal.TerminalInfo terminalInfo;
        if (!Terminal.Trx_GetTerminalInfo(TerminalName, out terminalInfo, Trx))
        {
          return false;
        }
        terminalId = terminalInfo.TerminalId;
      }
      return GetOrCreateMobileBankNoteUser(Trx,
                                           MobileBankType,
                                           out MbAccountId,
                                           out MbTrackData,
                                           out CashierSessionId,
                                           terminalId,
                                           "");
    } // ReadMobileBankNoteUser
    #endregion
  }
}
