/*
 * Opens cashier sessions inside a SQL transaction supplied by the caller, and records manual
 * handpays against an existing session. CashierSessionOpen resolves the user and terminal and runs
 * the venue check. It then inserts the cashier_sessions row and rejects the open when more than
 * one open session is counted. After that it writes the open operation, cashier movements, the
 * opening voucher and the sales-limit counters, plus a money collection in TITO or WASS mode.
 * CashierMovementsApi resolves the user and account, rebuilds the per-thread session_info for the
 * given session id, registers the handpay, saves the movements and looks up the resulting movement
 * id. Neither method commits or rolls back, so on a false result any work already executed stays
 * pending in the caller's transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.ReopenSessions;
using WELVOLIA.CommonA.GamingHall;
using Bralavia.CommonExtended;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.OperationsBusiness.Interfaces;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.CashierTerminal.Application.Controllers;
using Bralavia.CashierTerminal.Application.Controllers.Interfaces;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.Domain.DTO;
using WELVOLIA.CommonA;
using System.Collections;
using System.Collections.Generic;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Static holder for cashier session opening and handpay registration. Its state lives in public
  /// static fields (sql_command, session_info, _VenueId, _BankMode), each kept per thread, so two
  /// calls running at once on different threads do not overwrite each other's values.
  /// </summary>
  public static class Sessions
  {
    /// <summary>
    /// Created once when the class is first initialized; it has no ThreadStatic mark, so every
    /// thread shares it. It inserts the session-open operations in CashierSessionOpen.
    /// </summary>
    private static IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());

    #region Public Methods

    /// <summary>
    /// Holds the command last built on this thread. CashierSessionOpen and
    /// CanOpenCloseCashSessionInVenue each assign a new command to it, so after a call it holds
    /// whichever statement ran last.
    /// </summary>
    [ThreadStatic]
    public static SqlCommand sql_command;

    // PURPOSE: Opens a new cashier session.
    //
    //  PARAMS:
    //     - INPUT:
    //           - UserName: user wich requested the open
    //           - TerminalName: 
    //           - SqlTrx: DB transaction
    //
    //     - OUTPUT:
    //           - CashierSessionId: session opened
    //
    // RETURNS:
    //     - true, false.
    //
    public static Boolean CashierSessionOpen (String UserName, String TerminalName, DateTime WorkingDay, SqlTransaction Trx, out Int64 CashierSessionId)
    {
      String str_sql;
      SqlDataReader reader;
      Int64 cs_session_id;
      String cs_name;
      Decimal decimalVal;
      Int32 status_6_sessions_num;
      String value;
      CurrencyIsoType _currency_iso_type;
      Int32 user_id;
      ArrayList voucher_list;
      Int32 terminal_id;
      Int32 venue_enabled_aux;
      SortedDictionary<CurrencyIsoType, Decimal> _opening_amounts = null;
      List<CurrencyDenomination> _current_stock;
      CageDenominationsItems.CageDenominationsDictionary _denominations;
      String _national_currency;
      Int64 _formated_cs_session;
      Decimal _mobile_bank_balance;
      VoucherCashDeskOpen _voucher_cash_desk_open;
      VoucherCashDeskOpenBody _voucher_cash_desk_open_body;

      // The out value stays 0 on every failure path except the already-open case, which sets it to
      // the existing session id before returning false.
      CashierSessionId = 0;
      cs_session_id = 0;

      // An unknown user name or a failed lookup ends the call before any terminal, currency or
      // session work is done.
      if (!GetUserId(UserName, Trx, out user_id))
      {
        return false;
      }

      if (_opening_amounts == null)
      {
        // GetOpeningAmount yields one entry: the currency returned by GetAllowedCurrencies, with
        // an amount of 0. That entry drives the foreign-currency movement and voucher loop further
        // down.
        _opening_amounts = GetOpeningAmount();
      }
      _current_stock = new List<CurrencyDenomination>();
      _denominations = new CageDenominationsItems.CageDenominationsDictionary();
      cs_name = String.Empty;
      value = "";
      _currency_iso_type = new CurrencyIsoType();
      voucher_list = new ArrayList();

      // A fresh CashierSessionInfo is stored in the thread-static field on every call. The cashier
      // movements table built later reads from it, so it must be filled before that point.
      session_info = new CashierSessionInfo();
      CashierSessionId = 0;
      _mobile_bank_balance = 0;

      try
      {
        //Get National Currency code
        _national_currency = CurrencyExchange.GetNationalCurrency();
        //Get terminal id
        ICashierController _cashier_controller = new CashierController(Log.GetLogger());
        // The terminal id is looked up by name inside the same transaction. It is written as
        // cs_cashier_id, used in the open-session count and passed to the venue check.
        terminal_id = _cashier_controller.CashierBusinessLogic.ReadTerminalId(TerminalName, GU_USER_TYPE.SYS_SYSTEM, null, Trx).TerminalIdResponse;

        //Get remaining balance from last cashier session with collection
        if (GamingHallBL.isGamingHallAndNotCollector(user_id))
        {
          ReopenCashierSession reopenCashier = new ReopenCashierSession();

          // For a gaming-hall user who is not a collector, the last session of this user on this
          // terminal supplies the stock left at its close. That stock becomes the carried-over
          // balance of the new session.
          CashierSessionInfo sessionInfo = reopenCashier.GetLastCashierSessionInfo(user_id, terminal_id, Trx, true);
          GamingHallBL.GetLastCashierCloseMovement(sessionInfo.CashierSessionId, out _current_stock, Trx);

          foreach (CurrencyDenomination denomination in _current_stock)
          {
            // Adds up the total of each denomination. For example, stock items totalling 100 and
            // 50 give a _mobile_bank_balance of 150, which is later passed to the gaming-hall
            // movements and shown on the voucher body.
            _mobile_bank_balance += denomination.Denomination.Total;

          }
        }



        // With gaming day enabled, a MinValue working day is rejected before anything is written.
        // Without it, @pGamingDay is NULL when no real date was passed.
        if (WELVOLIA.CommonA.Misc.IsGamingDayEnabled())
        {
          if (WorkingDay == DateTime.MinValue)
          {
            return false;
          }
        }

        // Must run before CheckVenueConfig, which tests _BankMode, and before the naming switch
        // and the open-session count, which also depend on it.
        _BankMode = CashierMode.ReadBankMode();
        // CheckVenueConfig sets _VenueId only when venues are enabled and the mode is per user.
        // The insert binds _VenueId in every case, so otherwise it carries whatever this thread
        // last stored, or 0 on a thread that never set it.
        if (!CheckVenueConfig(user_id, UserName, terminal_id, Trx))
        {
          return false;
        }

        // SCOPE_IDENTITY returns the identity generated in this batch's scope, so @p4 comes back
        // as the new cs_session_id.
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine("  INSERT INTO   cashier_sessions   ");
        _sb.AppendLine("   (                               ");
        _sb.AppendLine("     cs_name                       ");
        _sb.AppendLine("   , cs_user_id                    ");
        _sb.AppendLine("   , cs_cashier_id                 ");
        _sb.AppendLine("   , cs_tax_a_pct                  ");
        _sb.AppendLine("   , cs_tax_b_pct                  ");
        _sb.AppendLine("   , cs_gaming_day                 ");
        _sb.AppendLine("   , cs_venue_id                   ");
        _sb.AppendLine("   )                               ");
        _sb.AppendLine(" VALUES                            ");
        _sb.AppendLine("     (                             ");
        _sb.AppendLine("            @p1                   ");
        _sb.AppendLine("           , @p2                   ");
        _sb.AppendLine("           , @p3                   ");
        _sb.AppendLine("           , @tax_a_pct            ");
        _sb.AppendLine("           , @tax_b_pct            ");
        _sb.AppendLine("           , @pGamingDay           ");
        _sb.AppendLine("           , @pVenueId             ");
        _sb.AppendLine("     )                             ");
        _sb.AppendLine("   SET     @p4 = SCOPE_IDENTITY()  ");

        // The command needs both Trx.Connection and Trx, because SqlClient refuses to run a
        // command on a connection with a pending local transaction unless that transaction is
        // assigned.
        sql_command = new SqlCommand(_sb.ToString());
        sql_command.Connection = Trx.Connection;
        sql_command.Transaction = Trx;

        // Name
        switch (_BankMode)
        {
          // A per-user name combines a fixed prefix, the user name and the working day formatted
          // as dd/MMM/yyyy HH:mm, then uppercases it all, so the culture-dependent month
          // abbreviation ends up in upper case too.
          case BankMode.PER_USER:
            cs_name = "SYS-JACKPOTS " + UserName + " " + WorkingDay.ToString("dd/MMM/yyyy HH:mm");
            cs_name = cs_name.ToUpper();
            break;

          // A per-cashier name uses the terminal name instead; for example, terminal "till2"
          // becomes "TILL2 " followed by the formatted day in upper case.
          case BankMode.PER_CASHIER:
            cs_name = TerminalName + " " + WorkingDay.ToString("dd/MMM/yyyy HH:mm");
            cs_name = cs_name.ToUpper();
            break;

          default:
            // Any other bank mode returns false before the command runs, so no session row is
            // written.
            return false;
        }
        sql_command.Parameters.Add("@p1", SqlDbType.NVarChar, 50, "cs_name").Value = cs_name;

        // User Id
        sql_command.Parameters.Add("@p2", SqlDbType.Int, 4, "cs_user_id").Value = user_id;

        // Cashier Id
        sql_command.Parameters.Add("@p3", SqlDbType.Int, 4, "cs_cashier_id").Value = terminal_id;

        //  SPLIT A and B
        value = Misc.ReadGeneralParams("Cashier", "Split.A.Tax.Pct");
        // The stored text is converted to the local number format before Decimal.TryParse, which
        // uses the current culture. A missing parameter, or text that does not parse, stores NULL
        // for the percentage.
        if (value != null && Decimal.TryParse(Format.DBNumberToLocalNumber(value), out decimalVal))
        {
          sql_command.Parameters.Add("@tax_a_pct", SqlDbType.Decimal).Value = decimalVal;
        }
        else
        {
          sql_command.Parameters.Add("@tax_a_pct", SqlDbType.Decimal).Value = DBNull.Value;
        }

        value = Misc.ReadGeneralParams("Cashier", "Split.B.Tax.Pct");
        if (value != null && Decimal.TryParse(Format.DBNumberToLocalNumber(value), out decimalVal))
        {
          sql_command.Parameters.Add("@tax_b_pct", SqlDbType.Decimal).Value = decimalVal;
        }
        else
        {
          sql_command.Parameters.Add("@tax_b_pct", SqlDbType.Decimal).Value = DBNull.Value;
        }

        // With gaming day disabled, a MinValue working day reaches this point and is stored as
        // NULL.
        if (WorkingDay != DateTime.MinValue)
        {
          sql_command.Parameters.Add("@pGamingDay", SqlDbType.DateTime).Value = WorkingDay;
        }
        else
        {
          sql_command.Parameters.Add("@pGamingDay", SqlDbType.DateTime).Value = DBNull.Value;
        }

        //Venue Id
        sql_command.Parameters.Add("@pVenueId", SqlDbType.Int).Value = _VenueId;

        // Session Id
        SqlParameter param = sql_command.Parameters.Add("@p4", SqlDbType.BigInt, 8, "cs_session_id");
        param.Direction = ParameterDirection.Output;

        // Any affected-row count other than 1 throws. The catch below logs it and returns false,
        // with the out id still 0.
        if (sql_command.ExecuteNonQuery() != 1)
        {
          throw new Exception("CashierSessionOpen. Error creating new session");
        }

        // Read only after ExecuteNonQuery, because the output parameter is filled when the
        // statement completes.
        cs_session_id = (Int64)param.Value;

        // The new session's ids and names are copied into session_info, so the movements, vouchers
        // and sales-limit updates below attribute their rows to this session and user.
        session_info.CashierSessionId = cs_session_id;
        session_info.TerminalName = TerminalName;
        session_info.UserName = UserName;
        session_info.UserId = user_id;
        session_info.AuthorizedByUserName = UserName;
        session_info.AuthorizedByUserId = user_id;

        // Gaming-hall mode uses the count overload that also takes the bank mode. Either path
        // returns false if counting fails, leaving the inserted row pending in the transaction.
        if (Misc.IsGamingHallModeEnabled())
        {
          if (!SessionsCount.Count(terminal_id, CASHIER_SESSION_STATUS.OPEN, user_id, Trx, out status_6_sessions_num, _BankMode))
          {
            Log.Error("SessionsCount.Count: Error count num sessions opened. Cashier session id -> " + cs_session_id);

            return false;
          }
        } else
        {
          if (!SessionsCount.Count(terminal_id, CASHIER_SESSION_STATUS.OPEN, user_id, Trx, out status_6_sessions_num))
          {
            Log.Error("SessionsCount.Count: Error count num sessions opened. Cashier session id -> " + cs_session_id);

            return false;
          }
        }

        // If there are already two sessions open for this user, the creation of this session is not allowed!
        if (status_6_sessions_num > 1)
        {
          // Get the oldest opened session for the user
          str_sql = " SELECT TOP 1 CS_SESSION_ID, CT_NAME "
                  + " FROM   CASHIER_SESSIONS "
                  + "      INNER JOIN CASHIER_TERMINALS "
                  + "        ON CS_CASHIER_ID = CT_CASHIER_ID "
                  + "  ";
          // TOP 1 with ascending ORDER BY CS_SESSION_ID picks the oldest open session, filtered by
          // user in per-user mode or by terminal in per-cashier mode. The second switch must bind
          // the same parameter that the first switch placed in the WHERE clause.
          switch (_BankMode)
          {
            case BankMode.PER_USER:
              str_sql += "  WHERE   CS_USER_ID = @pUserId ";
              break;

            case BankMode.PER_CASHIER:
              str_sql += "  WHERE   CS_CASHIER_ID = @pTerminalId   ";
              break;

            default:
              Log.Message("CashierSessionOpen: Error CashierMode");

              return false;

          }

          // (Open Status only)
          str_sql += "   AND  CS_STATUS  = @pStatusOpen   "
                   + "ORDER BY CS_SESSION_ID            ";

          sql_command = new SqlCommand(str_sql, Trx.Connection, Trx);

          switch (_BankMode)
          {
            case BankMode.PER_USER:
              sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = user_id;
              break;

            case BankMode.PER_CASHIER:
              sql_command.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = terminal_id;
              break;

            default:
              Log.Message("CashierSessionOpen: Error CashierMode");
              // Прекращаем выполнение кода
              return false;
          }

          sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

          using (reader = sql_command.ExecuteReader())
          {
            // If the query finds no row, cs_session_id still holds the id of the session just
            // inserted, and that id is what the out parameter returns below.
            if (reader.HasRows)
            {
              reader.Read();
              cs_session_id = reader.GetInt64(0);
              cs_name = reader.GetString(1);

              // The session_info id is replaced with the oldest open session's id, and UserName
              // with the CT_NAME value from the second column.
              session_info.CashierSessionId = cs_session_id;
              session_info.UserName = cs_name;
            }
            Log.Warning("CashierSessionOpen: User " + UserName + " already has an open cashier session. SessionId: " + cs_session_id + ".");

            String _mode = String.Empty;
            switch (_BankMode)
            {
              case BankMode.PER_USER:
                _mode = "PerUser";
                break;
              case BankMode.PER_CASHIER:
                _mode = "PerTerminal";
                break;
              default:
                _mode = "Unknown";
                break;
            }

            // _mode only labels the warning; it does not change the outcome.
            Log.Warning(String.Format("CashierSessionOpen already has an open in: Mode:{0}, Cashier:{1}, User:{2} ", _mode, cs_name, UserName));

            // A false result with a nonzero out id therefore identifies an already open session,
            // unlike every other failure path.
            CashierSessionId = cs_session_id;

            return false;
          }

        }

        _currency_iso_type.IsoCode = _national_currency;
        _currency_iso_type.Type = CurrencyExchangeType.CURRENCY;

        Int64 operation_long_id = 0;

        // In gaming-hall mode the open operation is inserted before movements are built, because
        // MovementsforGHOpenSession takes operation_long_id. Outside that mode it is inserted
        // after the movements are saved, in the block further down. In gaming-hall mode the code
        // is the gaming-table variant when gaming tables are enabled.
        if (Misc.IsGamingHallModeEnabled() == true)
        {
          IOperationsFactory factory = CommonOperationsFactory.Create(cs_session_id);
          if (GamingHallBL.isCollector(user_id) == false)
          {
            InsertOperationRequestDto param_save_operation = factory.Create(
            IsGamingTable() ? OperationCode.CASHIER_GAMING_TABLE_SESSION_OPEN : OperationCode.CASHIER_SESSION_OPEN,
            0,
            cs_session_id,
            0,
            0,
            0,
            0,
            0,
            0,
            string.Empty);
            operation_long_id = operationsController.OperationsBusinessLogic.InsertOperation(param_save_operation, Trx).DataOut;
          } else
          {
            InsertOperationRequestDto param_save_operation = factory.Create(
            IsGamingTable() ? OperationCode.CASHIER_GAMING_TABLE_SESSION_OPEN : OperationCode.CASHIER_SESSION_OPEN,
            0,
            cs_session_id,
            0,
            0,
            0,
            0,
            0,
            0,
            string.Empty);
            operation_long_id = operationsController.OperationsBusinessLogic.InsertOperation(param_save_operation, Trx).DataOut;
          }
          
        }

        // Save cashier movements
        CashierMovementsTable cashier_movements = new CashierMovementsTable(session_info);
        if (GamingHallBL.isGamingHallAndNotCollector(user_id))
        {
          // The gaming-hall call fills cashier_movements, _denominations and voucher_list by
          // reference, using the carried-over balance computed at the top.
          GamingHallBL.MovementsforGHOpenSession(null, session_info, operation_long_id, Trx, 0, _mobile_bank_balance, ref cashier_movements, ref _denominations, ref voucher_list);
        } else
        {
           // Outside the gaming-hall non-collector case, a single zero-amount OPEN_SESSION
           // movement marks the open.
           cashier_movements.Add(0, CASHIER_MOVEMENT.OPEN_SESSION, 0, 0, "");
        }

        VoucherCashDeskOpenFactory _factoryVoucher = new VoucherCashDeskOpenFactory();
        // The voucher is created in Preview print mode and is saved only after the operation id is
        // known.
        _voucher_cash_desk_open = new VoucherCashDeskOpen(_factoryVoucher.Create(Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Preview, CASHIER_MOVEMENT.OPEN_SESSION, Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions.CashierVoucherType.OpenSession, Trx), Trx);
        VoucherCashDeskOpenBodyFactory _factory = new VoucherCashDeskOpenBodyFactory();
        // Each opening entry is handled on its own. With the single entry from GetOpeningAmount,
        // if its code differs from the national currency, a zero-amount foreign OPEN_SESSION
        // movement and a per-currency session record with zero amounts are added. If it is the
        // national currency, that step is skipped and only the voucher body is built.
        foreach (KeyValuePair<CurrencyIsoType, Decimal> _iso_code in _opening_amounts)
        {
          if (_iso_code.Key.IsoCode != _national_currency && _iso_code.Key.Type == CurrencyExchangeType.CURRENCY)
          {
            cashier_movements.Add(0, CASHIER_MOVEMENT.OPEN_SESSION, _iso_code.Value, 0, "", "", _iso_code.Key.IsoCode);
            Cashier.SetCashierSessionsByCurrency(cs_session_id, _iso_code.Key.IsoCode, _iso_code.Key.Type, 0, 0, Trx);
          }

          if (Misc.IsGamingHallModeEnabled())
          {
            // The collector check is made for the user opening the session.
            Boolean isCollector = GamingHallBL.isCollector(user_id);
            decimal partialAmountCollector;
            // verify, if it is a collector
            if (isCollector)
            {
               partialAmountCollector = _iso_code.Value;
            } else
            {
              partialAmountCollector = 0;
            }
            // In gaming-hall mode the body shows the carried-over balance; a collector also gets
            // the entry's amount as the partial amount, and a non-collector gets 0. Outside
            // gaming-hall mode the entry amount is passed with a zero balance.
            _voucher_cash_desk_open_body = new VoucherCashDeskOpenBody(_factory.Create(CASHIER_MOVEMENT.OPEN_SESSION, _iso_code.Key, _mobile_bank_balance, partialAmountCollector, true, isCollector));

          } else
          {
            _voucher_cash_desk_open_body = new VoucherCashDeskOpenBody(_factory.Create(CASHIER_MOVEMENT.OPEN_SESSION, _iso_code.Key, 0, _iso_code.Value, true, false));

          }

          _voucher_cash_desk_open.SetParameterValue("@VOUCHER_CASH_DESK_OPEN_BODY", _voucher_cash_desk_open_body.VoucherHTML);
        }
        //Include empty field to avoid label on voucher
        _voucher_cash_desk_open.AddString("VOUCHER_CASH_DESK_OPEN_BODY", "");

        // Movements are saved in one call after the voucher loop, so the foreign-currency
        // movements added inside the loop are included.
        if (!cashier_movements.Save(Trx))
        {
          Log.Error("CashierSessionOpen: Error saving cashier movement. SessionId: " + cs_session_id + ".");

          return false;
        }

        if (!Misc.IsGamingHallModeEnabled())
        {
          IOperationsFactory factory = CommonOperationsFactory.Create(cs_session_id);
          InsertOperationRequestDto param_save_operation = factory.Create(
            OperationCode.CASHIER_SESSION_OPEN,
            0,
            cs_session_id,
            0,
            0,
            0,
            0,
            0,
            0,
            string.Empty);
           operation_long_id = operationsController.OperationsBusinessLogic.InsertOperation(param_save_operation, Trx).DataOut;          
        }

        // Add vouchers
        voucher_list.Add(_voucher_cash_desk_open);
        // The voucher is tied to operation_long_id, which comes from whichever of the two
        // mode-specific operation inserts ran.
        _voucher_cash_desk_open.Save(operation_long_id, Trx);

        // Configure limit sales with config values
        if (!Int32.TryParse(GeneralParam.Value("Cashier", "SalesLimit.Enabled"), out venue_enabled_aux))
        {
          // A missing or non-integer setting counts as 0, and only the exact value 1 turns the
          // sales limits on.
          venue_enabled_aux = 0;
        }

        if (venue_enabled_aux == 1)
        {
          Currency sales_limit;
          Currency sales_limit_remaining;
          String national_code;

          national_code = _national_currency;
          if (CashierInfo.IsFloorDualCurrencyEnabled())
          {
            // With dual floor currency, the session's current ISO code replaces the national code
            // when it is set.
            national_code = (!string.IsNullOrEmpty(session_info.CurrentIsoCode)) ? session_info.CurrentIsoCode : national_code;
          }

          // Failures in reading or setting a limit are only logged, and the session open still
          // succeeds. The same read-then-set pair runs for cash-in and for the total chip sales
          // limit.
          if (!Cashier.SalesLimitEfective(user_id, Bralavia.Constants.Legacy.SalesLimitType.Cash_IN, national_code, out sales_limit, out sales_limit_remaining, false))
          {
            Log.Error("CashierSessionOpen. Error reading Cashier Sesion Limit Sales. SessionId: " + cs_session_id);
          }
          if (!Cashier.SetNewSalesLimit(user_id, cs_session_id, sales_limit, Bralavia.Constants.Legacy.SalesLimitType.Cash_IN, Trx))
          {
            Log.Error("CashierSessionOpen. Error updating Cashier Sesion Limit Sales. SessionId: " + cs_session_id);
          }

          if (!Cashier.SalesLimitEfective(user_id, Bralavia.Constants.Legacy.SalesLimitType.Chips_Sale_Total, national_code, out sales_limit, out sales_limit_remaining, false))
          {
            Log.Error("CashierSessionOpen. Error reading Cashier Sesion MB Limit Sales. SessionId: " + cs_session_id);
          }
          if (!Cashier.SetNewSalesLimit(user_id, cs_session_id, sales_limit, Bralavia.Constants.Legacy.SalesLimitType.Chips_Sale_Total, Trx))
          {
            Log.Error("CashierSessionOpen. Error updating Cashier Sesion MB Limit Sales. SessionId: " + cs_session_id);
          }
        }

        // Initialize Total Session Sold
        if (!Cashier.UpdateSessionTotalSold(session_info, cs_session_id, user_id, Bralavia.Constants.Legacy.SalesLimitType.Cash_IN, 0, Trx))
        {
          Log.Error("CashierSessionOpen. Error updating Cashier Sesion Total Sales. SessionId: " + cs_session_id);
        }
        // Both sold totals start at 0 for the new session. As with the limits, a failed update is
        // logged but does not fail the open.
        if (!Cashier.UpdateSessionTotalSold(session_info, cs_session_id, user_id, Bralavia.Constants.Legacy.SalesLimitType.Chips_Sale_Total, 0, Trx))
        {
          Log.Error("CashierSessionOpen. Error updating Cashier Sesion MB Total Sales. SessionId: " + cs_session_id);
        }

        // This check calls TITO.Utils.IsTitoMode directly, so it also holds in the case that the
        // private IsTitoMode excludes.
        if (TITO.Utils.IsTitoMode() || WELVOLIA.CommonA.Misc.IsWassMode())
        {
          // A failed money collection fails the open: false is returned and the out id stays 0.
          if (!MoneyCollection.DB_CreateCashierMoneyCollection(terminal_id, cs_session_id, out _formated_cs_session, Trx))
          {
            Log.Error("CashierSessionOpen. Error creating new money collection. SessionId: " + cs_session_id);

            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception from the steps above, including the row-count check, is logged and turned
        // into false, with the out id left at 0.
        Log.Exception(_ex);
        return false;
      }

      // Only the full success path reaches this assignment.
      CashierSessionId = cs_session_id;

      return true;
    } // CashierSessionOpen

    public static void SetUserSession(Int64 SessionId)
    {
      CommonCashierInformation.SetUserSession(SessionId);
    }

    /// <summary>
    /// Returns true without touching _VenueId when venues are disabled or the bank mode is not per
    /// user. In per-user venue mode it loads the terminal's venue into _VenueId and rejects a venue
    /// that differs from the user's open session, writing an audit record before returning false.
    /// Exceptions are logged and give false.
    /// </summary>
    private static Boolean CheckVenueConfig(Int32 UserId, String UserName, Int32 TerminalId, SqlTransaction Trx)
    {
      Int32 venue_id;

      venue_id = 0;

      try
      {
        if (WELVOLIA.CommonA.Misc.IsVenueEnabled() && _BankMode == BankMode.PER_USER)
        {
          _VenueId = Cashier.GetVenueIdFromCashierTerminal(TerminalId, Trx);

          // check that the session it is not been to open in a different venue from the latest closed session
          if (!CanOpenCloseCashSessionInVenue(UserId, TerminalId, _VenueId, Trx))
          {
            String audit_text = Resource.String("STR_CASHIER_LOCATIN_CHANGED_DURING_SESSION");
            // The audit text comes from the resource strings and is recorded against the user and
            // the local machine name.
            Auditor.Audit(Bralavia.Constants.Legacy.ENUM_GUI.CASHIER_SESSION, UserId, UserName, Environment.MachineName, 4, 5107, audit_text, "", "", "", "");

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

    // PURPOSE: Check if a venue id from a terminal for session id matches the param pass
   //
   //  PARAMS:
   //     - INPUT:
   //           - UserId: int
   //           - TerminalId: int
   //           - VenueId: int
   //           - Trx: sql transaction
   //     - OUTPUT:
   //           - none
   // RETURNS:
   //     - Check or not
   private static Boolean CanOpenCloseCashSessionInVenue(Int32 UserId, Int32 TerminalId, Int32 VenueId, SqlTransaction Trx)
    {
      // Holds -1 only until the query result is read.
      Int32 inVenueId = -1;

      try
      {

        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine(" SELECT   CS_VENUE_ID               ");
        _sql.AppendLine("   FROM   CASHIER_SESSIONS          ");
        // A gaming-hall non-collector is matched by cashier terminal and skips collector sessions,
        // where a NULL flag counts as non-collector. Everyone else is matched by user id.
        if (GamingHallBL.isGamingHallAndNotCollector(UserId))
        {
          _sql.AppendLine("  WHERE   CS_CASHIER_ID = @pCashierId   AND  (cs_is_session_collector is null or cs_is_session_collector=0)  ");
        } else
        {
          _sql.AppendLine("  WHERE   CS_USER_ID = @pUserId     ");
        }
        _sql.AppendLine("    AND   CS_STATUS = @pStatusOpen  ");

        sql_command = new SqlCommand(_sql.ToString());
        sql_command.Connection = Trx.Connection;
        sql_command.Transaction = Trx;

        if (GamingHallBL.isGamingHallAndNotCollector(UserId))
        {
          sql_command.Parameters.Add("@pCashierId", SqlDbType.Int).Value = TerminalId;
        } else
        {
          sql_command.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
        }
        sql_command.Parameters.Add("@pStatusOpen", SqlDbType.Int).Value = CASHIER_SESSION_STATUS.OPEN;

        // ExecuteScalar returns only the first column of the first row.
        Object _res = sql_command.ExecuteScalar();
        // No open session, or an open session with a NULL venue, allows the open.
        if (_res == DBNull.Value || _res == null)
        {
          return true;
        }

        // The unboxing cast needs CS_VENUE_ID to come back as an int; any other type throws, and
        // the catch turns that into false.
        inVenueId = (Int32)_res;

        // if the venue id send matches the last open session the function return true
        if (inVenueId == VenueId)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // A different venue and an exception both end here with false.
      return false;
    }

    private static Boolean IsGamingTable()
    {
      return GamingTableBusinessLogic.IsGamingTablesEnabled();
    }

    /// <summary>
    /// Looks up the id in GUI_USERS within the caller's transaction. A missing user or an exception
    /// returns false, with UserId left at -1.
    /// </summary>
    private static Boolean GetUserId(String UserName, SqlTransaction SqlTrx, out Int32 UserId)
    {
      UserId = -1;
      try
      {
        using (SqlCommand _sql_command = new SqlCommand(" SELECT   GU_USER_ID " +
                                                       "  FROM   GUI_USERS " +
                                                       " WHERE   GU_USERNAME = @pUserName ", SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pUserName", SqlDbType.VarChar).Value = UserName;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            // If more than one row shares the name, only the first one read is used.
            if (_sql_reader.Read())
            {
              UserId = (Int32)_sql_reader.GetInt32(0);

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
    } // GetUserId

    private static SortedDictionary<CurrencyIsoType, Decimal> GetOpeningAmount()
    {
      WELVOLIA.CommonA.CurrencyExchange _foreign_currency;
      List<CurrencyExchangeType> _allowed_type;
      List<WELVOLIA.CommonA.CurrencyExchange> _multiple_currency;

      _allowed_type = new List<CurrencyExchangeType>();
      _allowed_type.Add(CurrencyExchangeType.CURRENCY);

      // Asks for CURRENCY-type entries only; of the two outputs, only _foreign_currency is used.
      WELVOLIA.CommonA.CurrencyExchange.GetAllowedCurrencies(true, _allowed_type, false, out _foreign_currency, out _multiple_currency);
      // The dictionary is ordered by CurrencyIsoType.SortComparer and holds exactly one entry:
      // that currency, with an opening amount of 0.
      SortedDictionary<CurrencyIsoType, Decimal> openning = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer())
      {
        { new CurrencyIsoType(_foreign_currency.CurrencyCode, _foreign_currency.Type), 0 }
      };

      return openning;
    }

    /// <summary>
    /// Behaves like the full overload, with IsTaxable passed as null.
    /// </summary>
    public static Boolean CashierMovementsApi(Int64 HandpayId, Int64 CashierSessionId, String UserName, Int32 TerminalId, String TerminalProvider,
                                        String TerminalName, Int64 AccountId, Decimal Amount, DateTime HandpayDate,
                                        out Int64 OperationId, out Int64 MovementId, SqlTransaction Trx)
    {
      return CashierMovementsApi(HandpayId, CashierSessionId, UserName, TerminalId, TerminalProvider, TerminalName, AccountId, Amount, HandpayDate,
                                  null, out OperationId, out MovementId, Trx);
    }
    /// <summary>
    /// Registers a manual handpay for the given account and cashier session, then writes the
    /// matching cashier movements (plus account movements in TITO mode). It returns the id of the
    /// recent handpay movement found for the account. Everything runs in the caller's transaction
    /// and nothing is committed here.
    /// </summary>
    public static Boolean CashierMovementsApi(Int64 HandpayId, Int64 CashierSessionId, String UserName, Int32 TerminalId, String TerminalProvider,
                                        String TerminalName, Int64 AccountId, Decimal Amount, DateTime HandpayDate, Boolean? IsTaxable,
                                        out Int64 OperationId, out Int64 MovementId, SqlTransaction Trx)
    {
      Boolean _status;
      Int32 _user_id;
      Int64 _operation_id;
      CardData _card_data;

      //Inicialize parameters
      _status = false;
      _user_id = 0;
      _operation_id = 0;
      MovementId = 0;
      OperationId = 0;
      Int16 _int16_out;
      Int64 _int64_out;

      //Try/Catch begin
      try
      {
        // An unknown user returns false, with both out ids 0.
        if (!GetUserId(UserName, Trx, out _user_id))
        {
          return false;
        }

        if (AccountId == 0)
        {
          // An AccountId of 0 means no player account was given. The terminal's virtual account is
          // fetched or created and used for every later row.
          AccountId = Accounts.GetOrCreateVirtualAccount(TerminalId, AccountType.ACCOUNT_VIRTUAL_TERMINAL, Trx);
        }
        //Init _card_data
        _card_data = new CardData();
        CardData.DB_CardGetAllData(AccountId, _card_data, Trx);

        //Init _handpay_parameters
        Handpays.HandpayRegisterOrCancelParameters _handpay_parameters = new Handpays.HandpayRegisterOrCancelParameters();
        _handpay_parameters.CancelHandpay = false;
        _handpay_parameters.HandpayDate = HandpayDate;
        _handpay_parameters.HandpayAmount = Amount;
        _handpay_parameters.CardData = _card_data;
        _handpay_parameters.TerminalId = TerminalId;
        _handpay_parameters.TerminalProvider = TerminalProvider;
        _handpay_parameters.TerminalName = TerminalName;
        // Several fields are fixed: no progressive, level 0, and the whole amount in the national
        // currency, with a second-currency amount of 0 and a null code.
        _handpay_parameters.SessionPlayedAmount = -1;
        _handpay_parameters.DenominationStr = "";
        _handpay_parameters.DenominationValue = "";
        _handpay_parameters.ProgressiveId = 0;
        _handpay_parameters.HandpayId = HandpayId;
        _handpay_parameters.Level = 0;
        _handpay_parameters.HandpayAmount = Amount;
        _handpay_parameters.HandpayAmt0 = Amount;
        _handpay_parameters.HandpayCur0 = CurrencyExchange.GetNationalCurrency();
        _handpay_parameters.HandpayAmt1 = 0;
        _handpay_parameters.HandpayCur1 = null;
        _handpay_parameters.AccountOperationCommentHandPay = "Handpay Jackpot Xpress";
        // Uses the private IsTitoMode, so TITO handling applies only when TITO mode is on and
        // IsMico2 is false.
        _handpay_parameters.WorkMeHow = IsTitoMode() ? WORK_ME_HOW.ME_TITO : WORK_ME_HOW.SPECIAL_PERMISSIONS;
        _handpay_parameters.AccountId = AccountId;
        _handpay_parameters.UpdateAccountBalance = false;
        _handpay_parameters.IsTaxable = IsTaxable;

        //Init session_info
        _BankMode = CashierMode.ReadBankMode();
        // The line above refreshes _BankMode for this thread. session_info is then rebuilt from
        // the arguments, replacing any value this thread kept from CashierSessionOpen. Its
        // GamingDay is set from WGDB.Now rather than from HandpayDate.
        session_info = new CashierSessionInfo();
        session_info.AuthorizedByUserId = _user_id;
        session_info.AuthorizedByUserName = UserName;
        session_info.CashierSessionId = CashierSessionId;
        session_info.GamingDay = WGDB.Now;
        session_info.TerminalId = TerminalId;
        session_info.TerminalName = TerminalName;
        session_info.UserId = _user_id;
        session_info.UserName = UserName;
        session_info.UserType = GU_USER_TYPE.USER;
        session_info.m_status = CASHIER_SESSION_STATUS.OPEN;
        // Mobile Bank feature
        session_info.IsMobileBank = false;
        session_info.IsSessionFromApi = false;
        session_info.PermissionsMode = 0;
        session_info.RelatedDeviceDraw = 0;

        if (IsTitoMode())
        {
          // TITO handpays are registered as manual ticket-in imports; the non-TITO branch uses the
          // other-payment type.
          _handpay_parameters.HandpayType = HANDPAY_TYPE.TICKETIN_MANUAL_IMPORT;//For Tito Tickets

          //Call Handpay Register
          _status = Handpays.RegisterOrCancel(_handpay_parameters, session_info, true, null, OperationCode.HANDPAY, null, ref _operation_id, out _int64_out, out _int16_out, Trx, false, 0, false);

          // When registration fails, nothing more is written and the method falls through to
          // return false.
          if (_status)
          {
            //Save cashier movements
            CashierMovementsTable _cashier_movements = new CashierMovementsTable(session_info);
            // All six movements share the operation id. The two TICKET_OUT entries and the
            // not-validated count carry Amount; the card replacement and the two chip remaining
            // entries carry 0.
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.TICKET_OUT, Amount, AccountId, "");
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.TICKET_OUT_PAYMENT, Amount, AccountId, "");
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.CARD_REPLACEMENT, 0, AccountId, "");
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.CHIPS_OWN_SALES_REMAINING_AMOUNT, 0, AccountId, "");
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.CHIPS_GENERIC_REMAINING_AMOUNT, 0, AccountId, "");
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.TICKET_OUT_NOT_VALIDATE_COUNT_R, Amount, AccountId, "");

            if (!_cashier_movements.Save(Trx))
            {
              Log.Error("CashierMovementsApi: Error saving cashier movement Handpay Jackpot Xpress: " + HandpayId + ".");

              return false;
            }

            //Save account movements
            AccountMovementsTable _account_movements = new AccountMovementsTable(session_info);
            // One TITO_TicketOut account movement is added, with Amount in the second amount
            // argument and -Amount in the last; a save failure returns false.
            _account_movements.Add(_operation_id, AccountId, MovementType.TITO_TicketOut, 0, Amount, 0, -Amount);
            if (!_account_movements.Save(Trx))
            {
              Log.Error("CashierMovementsApi: Error adding card movement. Operation: " + _operation_id);

              return false;
            }

            //Get MovementId
            if (!GetMovementId(AccountId, Trx, out MovementId))
            {
              // When no recent handpay movement is found, the call fails with MovementId -1, even
              // though the registration and movements are already in the transaction.
              return false;
            }
          }
        }
        else
        {
          //Init _handpay_parameters
          _handpay_parameters.HandpayType = HANDPAY_TYPE.MANUAL_OTHER_PAYMENT;//For Card Account Movements

          //Call Handpay Register
          _status = Handpays.RegisterOrCancel(_handpay_parameters, session_info, true, null, OperationCode.HANDPAY, null, ref _operation_id, out _int64_out, out _int16_out, Trx, false, 0, false);

          if (_status)
          {
            //Save cashier movements
            CashierMovementsTable _cashier_movements = new CashierMovementsTable(session_info);
            // Outside TITO mode, only the not-validated count movement is written, and no account
            // movement is added here.
            _cashier_movements.Add(_operation_id, CASHIER_MOVEMENT.TICKET_OUT_NOT_VALIDATE_COUNT_R, Amount, AccountId, "");
            if (!_cashier_movements.Save(Trx))
            {
              Log.Error("CashierMovementsApi: Error saving cashier movement Handpay Jackpot Xpress: " + HandpayId + ".");

              return false;
            }
            //Get MovementId
            if (!GetMovementId(AccountId, Trx, out MovementId))
            {
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      //Return
      OperationId = _operation_id;
      // OperationId takes whatever the register call left in _operation_id, even when _status is
      // false; the early returns above leave it at 0.
      return _status;
    } //CashierMovementsApi

    /// <summary>
    /// Finds the newest handpay-type movement of the account that is still inside the cancellation
    /// window. Returns false with MovementId -1 when none is found or the query throws.
    /// </summary>
    private static Boolean GetMovementId(Int64 AccountId, SqlTransaction SqlTrx, out Int64 MovementId)
    {
      // The period is in minutes, as consumed by DATEADD(MINUTE, ...) in the query.
      Int32 cancellation_period;
      MovementId = -1;

      //Get the maxium period allowed to cancel
      cancellation_period = Handpays.GetCancelTimePeriod();

      try
      {
        // A movement qualifies while its time plus the period is not earlier than the server's
        // GETDATE(); with a 30-minute period, a movement stamped 10:00 qualifies until 10:30.
        // HP_TYPE NOT IN yields unknown for NULL, so movements without a matching HANDPAYS row are
        // filtered out despite the outer join.
        using (SqlCommand _sql_command = new SqlCommand(" " +
                                                          "  SELECT TOP (1) AM_MOVEMENT_ID" +
                                                          "  FROM ACCOUNT_MOVEMENTS" +
                                                          "  LEFT OUTER JOIN HANDPAYS ON AM_MOVEMENT_ID = HP_MOVEMENT_ID" +
                                                          "  WHERE AM_ACCOUNT_ID = @AccountId" +
                                                          "  AND AM_TYPE IN (@Handpay, @HandpayCancellation, @ManualHandpay, @ManualHandpayCancellation)" +
                                                          "  AND DATEADD(MINUTE, @CancelTimePeriod, AM_DATETIME) >= GETDATE()" +
                                                          "  AND HP_TYPE NOT IN(@ManualProgressiveHandPay, @SiteJackPot)" +
                                                          "  ORDER BY AM_MOVEMENT_ID DESC" +
                                                          " "
                                                          , SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_command.Parameters.Add("@Handpay", SqlDbType.Int).Value = MovementType.Handpay;
          _sql_command.Parameters.Add("@HandpayCancellation", SqlDbType.Int).Value = MovementType.HandpayCancellation;
          _sql_command.Parameters.Add("@ManualHandpay", SqlDbType.Int).Value = MovementType.MANUAL_HANDPAY;
          _sql_command.Parameters.Add("@ManualHandpayCancellation", SqlDbType.Int).Value = MovementType.MANUAL_HANDPAY_CANCELLATION;
          _sql_command.Parameters.Add("@CancelTimePeriod", SqlDbType.Int).Value = cancellation_period;
          _sql_command.Parameters.Add("@ManualProgressiveHandPay", SqlDbType.Int).Value = HANDPAY_TYPE.PROGRESSIVE_JACKPOT_WKT;
          _sql_command.Parameters.Add("@SiteJackPot", SqlDbType.Int).Value = HANDPAY_TYPE.SITE_JACKPOT_WKT;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (_sql_reader.Read())
            {
              MovementId = (Int64)_sql_reader.GetInt64(0);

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
    }

    /// <summary>
    /// Function to check if TITO_MODE enabled
    /// It will return a boolean depending if the user enabled or not the
    /// TITO mode in the General Parameters.
    /// </summary>
    /// <returns></returns>
    private static Boolean IsTitoMode()
    {
      // Stricter than TITO.Utils.IsTitoMode alone, which CashierSessionOpen uses for its
      // money-collection check.
      return TITO.Utils.IsTitoMode() && !TITO.Utils.IsMico2();
    }

    #endregion // Public Methods

    /// <summary>
    /// Written by both public methods: CashierSessionOpen fills it with the new session, and
    /// CashierMovementsApi with the session id passed in.
    /// </summary>
    [ThreadStatic]
    public static CashierSessionInfo session_info;
    /// <summary>
    /// Set only by CheckVenueConfig and read by the session insert.
    /// </summary>
    [ThreadStatic]
    public static Int32 _VenueId;

    /// <summary>
    /// Read from configuration near the start of each public method, before anything that depends
    /// on it.
    /// </summary>
    [ThreadStatic]
    public static BankMode _BankMode;

    /// <summary>
    /// Not marked ThreadStatic, so all threads share one value.
    /// </summary>
    public static HandPayCommon _Handpay;
  }
}
