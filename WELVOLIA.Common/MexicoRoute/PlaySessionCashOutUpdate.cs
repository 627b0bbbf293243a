/*
 * Runs a worker thread that turns finished play-session cash-outs into cashier deposit records,
 * and provides helpers that book payout and expiry movements. Init starts
 * PlaySessionsCashOutThread. That thread sleeps for a configured number of minutes, then drains
 * pending cash-outs in batches of up to MAX_PENDING_SESSIONS. For each batch,
 * GetPendingSessionsDepositMovs selects the rows, CreateDepositMovements books an operation and
 * its cashier lines per row, and UpdatePlaySessionCashOutDeposit flags each row, with every batch
 * in its own transaction. CreatePaymentMovements books payouts for ticket-backed cash-outs and
 * uses GetPlaysessionPrize to split large prizes into capped portions. Most failures are logged
 * and reported as false, so callers must check the result.
 */
using System.Threading;
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Builders.Concrete;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.OperationsBusiness.Interfaces;
using Bralavia.Vouchers.Application.Common;

namespace WELVOLIA.Common.MexicoRoute
{
  public static class PlaySessionCashOutUpdate
  {
    /// <summary>
    /// Prefix for log messages; the method name or step name is appended after it.
    /// </summary>
    private const String EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK = "Exception into class WCP_PlaySessionCashOutUpdate.";
    private const String EXCEPTION_MESSAGE = ". Message: ";
    /// <summary>
    /// Created once, when the class is first used, and shared by every operation insert in the
    /// deposit and payment paths.
    /// </summary>
    private static IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Bralavia.Logger.Log.GetLogger());

    /// <summary>
    /// Inlined into the TOP clause of the pending query, so each drain pass handles at most ten
    /// cash-out ids.
    /// </summary>
    private const Int32 MAX_PENDING_SESSIONS = 10;
    /// <summary>
    /// Serves two purposes: the one-second timeout on the data-available event, and the
    /// milliseconds-per-second factor when the configured minutes are turned into a sleep interval.
    /// </summary>
    private const Int32 WAIT_MANUAL_RESET_EVENT_MS = 1000;

    /// <summary>
    /// Starts unsignalled. The worker waits on it for up to one second each cycle and then resets
    /// it.
    /// </summary>
    private static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);
    /// <summary>
    /// Starts the worker on a new named thread and returns at once. The thread is not marked as
    /// background, so it keeps the process alive. Each call starts one more worker. A failure to
    /// start is only logged.
    /// </summary>
    public static void Init()
    {
      Thread _tr_update_task_thread;

      try
      {
        _tr_update_task_thread = new Thread(PlaySessionsCashOutThread);
        _tr_update_task_thread.Name = "PlaySessionsCashOutThread";
        _tr_update_task_thread.Start();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("{0}{1}. Message: {2} - {3} .",
                                 EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                 MethodBase.GetCurrentMethod().Name,
                                 _ex.Message,
                                 WGDB.Now));
      }
    }

    #region Class Methods

    /// <summary>
    /// Endless loop. Each cycle sleeps, waits briefly on the event, then drains pending cash-outs
    /// batch by batch. The drain stops when a query returns no rows, or when a batch fails and none
    /// of its rows can be booked alone. An exception ends only the current cycle: it is logged and
    /// the loop sleeps again.
    /// </summary>
    private static void PlaySessionsCashOutThread()
    {
      Int32 _wait_hint;
      Boolean _more_rows;
      _more_rows = true;

      // Read once when the thread starts, so a later change to this general param takes effect
      // only after a restart. The default is 1 minute.
      _wait_hint = GeneralParam.GetInt32("MexicoRoute", "PlaySessions.MinutesForProcessCheck", 1);
      // Minutes to milliseconds: 1 becomes 1 * 60 * 1000 = 60000, and 5 becomes 300000.
      _wait_hint *= (60 * WAIT_MANUAL_RESET_EVENT_MS);

      while (true)
      {
        try
        {
          //El hilo dormirá dependiendo de la configuración del GP.
          Thread.Sleep(_wait_hint);

          //Esto da tiempo a unir en una misma cola Registros en dos niveles.
          m_ev_data_available.WaitOne(WAIT_MANUAL_RESET_EVENT_MS);
          // Cleared after the wait, so a signal already seen does not cut short the next cycle's
          // wait.
          m_ev_data_available.Reset();

          // Each cycle starts a fresh drain, even if the previous one stopped on failing rows.
          _more_rows = true;

          while (_more_rows)
          {
            DataTable _dt;

            // Each pass gets its own transaction, so batches committed earlier stay booked even if
            // a later batch fails.
            using (DB_TRX _db_trx = new DB_TRX())
            {
              // Obtiene los primeros registros (MAX_PENDING_SESSIONS) donde los totales 
              // se encuentran vacíos
              if (!GetPendingSessionsDepositMovs(_db_trx.SqlTransaction, out _dt))
              {
                Log.Error(String.Format("{0}GetPendingSessions{1}{2} .",
                                         EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                         EXCEPTION_MESSAGE,
                                         WGDB.Now));
                // _more_rows is still true here, so the loop retries at once with a new
                // transaction.
                continue;
              }

              // Nothing is pending: leave the drain and go back to sleep.
              if (_dt.Rows.Count == 0)
              {
                //Terminar while
                _more_rows = false;
                continue;
              }

              // Books the whole batch in the one transaction. On success, control falls through to
              // the commit below.
              if (!CreateDepositMovements(OperationCode.CASH01DEPOSIT, _dt, _db_trx.SqlTransaction))
              {
                Log.Error(String.Format("{0}CreateCashierMovements{1}{2} .",
                                         EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                         EXCEPTION_MESSAGE,
                                         WGDB.Now));

                // The batch is dropped, and each of its rows is then booked alone, so a row that
                // keeps failing holds back only itself. It stays pending for the next cycle; the
                // drain goes on only while some row is booked.
                _db_trx.Rollback();
                _more_rows = false;

                foreach (DataRow _dr in _dt.Rows)
                {
                  DataTable _dt_row;

                  // Clone copies only the columns and ImportRow adds this single row, giving a
                  // one-row table with the columns CreateDepositMovements reads.
                  _dt_row = _dt.Clone();
                  _dt_row.ImportRow(_dr);

                  // Because && short-circuits, Commit runs only when booking the row succeeded.
                  if (CreateDepositMovements(OperationCode.CASH01DEPOSIT, _dt_row, _db_trx.SqlTransaction) && _db_trx.Commit())
                  {
                    _more_rows = true;
                  }
                  else
                  {
                    _db_trx.Rollback();
                  }
                }

                continue;
              }

              // Commits the movements together with the flags set for these rows.
              _db_trx.Commit();
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          Log.Warning(String.Format("{0}{1}. Message: {2} - {3} .",
                                   EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                   MethodBase.GetCurrentMethod().Name,
                                   _ex.Message,
                                   WGDB.Now));
        }
      }
    }

    /// <summary>
    /// Fills Dt with the next cash-outs that still need deposit movements: at most
    /// MAX_PENDING_SESSIONS ids whose FLAGRECHARGEMOVEMENTS is 0 and that finished more than the
    /// configured number of minutes ago. Dt is assigned before the query runs, so it is never null
    /// on return. Any query error is logged and returns false.
    /// </summary>
    private static Boolean GetPendingSessionsDepositMovs(SqlTransaction SqlTrx, out DataTable Dt)
    {
      StringBuilder _sb;
      Int32 _minutes_wait;

      Dt = new DataTable();
      _sb = new StringBuilder();
      // Default of 5 minutes; read on every call, so a change applies to the next batch.
      _minutes_wait = GeneralParam.GetInt32("MexicoRoute", "PlaySessions.MinutesAfterClosing", 5);

      _sb.AppendLine("  SELECT																																																				");
      _sb.AppendLine("		CASHOUTID,																																																	    	");
      _sb.AppendLine("		ACCOUNTID,    																																																		");
      _sb.AppendLine("		BILLINGROSS, 																																																			");
      // The net amount the deposit operation is created for: gross less theoretical tax, for
      // example 100 - 16 = 84.
      _sb.AppendLine("		BILLINGROSS - THEORICALTAX AS BILLINNET,																																					");
      _sb.AppendLine("		THEORICALTAX																																																			");
      _sb.AppendLine("	FROM v_PlaySessionCashOut																																													");
      _sb.AppendLine("  WHERE CASHOUTID IN                                         ");
      _sb.AppendLine("         ( SELECT  TOP (" + PlaySessionCashOutUpdate.MAX_PENDING_SESSIONS + ")       ");
      _sb.AppendLine("                   CASHOUTID                                ");
      _sb.AppendLine("              FROM  V_PLAYSESSIONCASHOUT                     ");
      _sb.AppendLine("              WHERE FLAGRECHARGEMOVEMENTS = 0															");
      // Taking the absolute value and negating it always gives a past offset: 5 and -5 both become
      // DATEADD(MINUTE, -5, GETDATE()).
      _sb.AppendLine("				AND FINISHED < DATEADD(MINUTE, " + (-System.Math.Abs(_minutes_wait)) + ", GETDATE()) ");
      _sb.AppendLine("         )                                                   ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            _da.Fill(Dt);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("{0}{1}. Message: {2} - {3} .",
                                 EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                 MethodBase.GetCurrentMethod().Name,
                                 _ex.Message,
                                 WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Loads the cash-out rows for the given tickets, with the payout columns that
    /// CreatePaymentMovements reads. Unlike the deposit query, it has no batch limit and filters on
    /// nothing but the ticket ids. A null list throws before the try block.
    /// </summary>
    public static Boolean GetPendingSessionsPaymentMovs(SqlTransaction SqlTrx, List<WELVOLIA.Common.VoucherValidationNumber> ValidationNumber, out DataTable Dt)
    {
      StringBuilder _sb;
      String _concat;

      _concat = "";

      //Se obtiene los numeros de validación de los tickets para su consulta
      for (int i = 0; i < ValidationNumber.Count; i++)
      {
        // A separator goes only between ids, so tickets 11, 12 and 13 give "11, 12, 13".
        if (!string.IsNullOrEmpty(_concat))
        {
          _concat += ", ";
        }

        _concat += ValidationNumber[i].TicketId.ToString();
      }

      Dt = new DataTable();
      _sb = new StringBuilder();
      Int32 _minutes_wait = GeneralParam.GetInt32("MexicoRoute", "PlaySessions.MinutesAfterClosing", 5);

      _sb.AppendLine("  SELECT                                                                                     ");
      _sb.AppendLine("        CASHOUTID,                                                                           ");
      _sb.AppendLine("        ACCOUNTID,                                                                           ");
      _sb.AppendLine("        REFUND,                                                                              ");
      _sb.AppendLine("        PRIZE,                                                                               ");
      _sb.AppendLine("        FEDERALTAX,                                                                          ");
      _sb.AppendLine("        STATETAX,                                                                            ");
      _sb.AppendLine("        MUNICIPALTAX,                                                                        ");
      _sb.AppendLine("        RCSTAX,                                                                              ");
      _sb.AppendLine("        TOTALPAY,                                                                            ");
      _sb.AppendLine("        TICKETID,                                                                             ");
      _sb.AppendLine("        BILLINGROSS                                                                          ");
      _sb.AppendLine("  FROM V_PLAYSESSIONCASHOUT                                                                  ");
      // The Int64 ids are formatted straight into the query text. An empty list gives IN (), which
      // SQL Server rejects; that error is logged and false is returned.
      _sb.AppendLine("  WHERE TICKETID IN (" + _concat + ")                                                       ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
          {
            _da.Fill(Dt);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("{0}{1}. Message: {2} - {3} .",
                                 EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                 MethodBase.GetCurrentMethod().Name,
                                 _ex.Message,
                                 WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Create Deposit Movements
    /// </summary>
    /// <param name="OperationCode"></param>
    /// <param name="Dt"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean CreateDepositMovements(OperationCode OperationCode, DataTable Dt, SqlTransaction SqlTrx)
    {
      CashierSessionInfo _cashier_session;
      // Books under the system cashier session and passes everything else to the four-argument
      // overload.
      _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);

      return CreateDepositMovements(OperationCode, Dt, _cashier_session, SqlTrx);
    }

    /// <summary>
    /// Create Payment Movements
    /// </summary>
    /// <param name="OperationCode"></param>
    /// <param name="Dt"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean CreatePaymentMovements(OperationCode OperationCode, DataTable Dt, Int64 OperationId, SqlTransaction SqlTrx, CashierSessionInfo cashier_session)
    {

      // Only reorders the arguments for the overload below.
      return CreatePaymentMovements(OperationCode, Dt, OperationId, cashier_session, SqlTrx);
    }
    /// <summary>
    /// For each row: inserts one operation for the net bill-in, adds its cashier movement lines
    /// under the returned operation id, saves them and flags the cash-out. The first failing step
    /// returns false at once. Earlier rows' writes stay in SqlTrx, so the caller must roll back. A
    /// null or empty table counts as success with nothing written. A missing column or a null
    /// amount makes a cast throw, which is logged and returns false.
    /// </summary>
    public static Boolean CreateDepositMovements(OperationCode OperationCode, DataTable Dt, CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      try
      {
        Int64 _altered_id;
        CashierSessionInfo _cashier_session;

        //Verificamos que existan registros
        if (Dt == null || Dt.Rows.Count == 0)
        {
          return true;
        }

        // A session id that is not positive falls back to the system cashier session.
        if (CashierSession.CashierSessionId > 0)
        {
          _cashier_session = CashierSession;
        }
        else
        {
          _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        }

        CashierMovementsTable _cashier_mov;

        foreach (DataRow _dr in Dt.Rows)
        {
          // A new movement table for each row, so each Save below covers only that row's lines.
          _cashier_mov = new CashierMovementsTable(_cashier_session);

          //Primero registramos el deposito
          //Function Insert
          InsertOperationRequestDto _newCreditRequest = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create(_cashier_session.CashierSessionId)
            .Create(
            OperationCode,
            (Int64)_dr["ACCOUNTID"],
            _cashier_session.CashierSessionId,
            0,
            0,
            (Currency)(Decimal)_dr["BILLINNET"],
            (Currency)Decimal.Zero,
            0,
            0,
            String.Empty);

          // DataOut is the new operation id, which every movement line of this row is linked to.
          var _response = operationsController.OperationsBusinessLogic.InsertOperation(_newCreditRequest, SqlTrx);

          _altered_id = _response.DataOut;

          if (!_response.Success)
          {
            return false;
          }

          //detalle movimiento de jugada
          if (!_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.BILL_IN, (Decimal)_dr["BILLINGROSS"], (Int64)_dr["ACCOUNTID"], ""))
          {
            return false;
          }
          //detalle impuestos a la entrada
          if (!_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.BILL_IN_NET, (Decimal)_dr["BILLINNET"], (Int64)_dr["ACCOUNTID"], ""))
          {
            return false;
          }

          //detalle impuestos a la entrada
          if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled())
          {
            // The theoretical tax line is written only when the cashier cash-in tax option is on;
            // the other three lines are written either way. With 100 gross and 16 tax the lines
            // are: BILL_IN 100, BILL_IN_NET 84, CASH_IN_TAX 16, DEPOSIT_CASH_IN 100.
            if (!_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.CASH_IN_TAX, (Decimal)_dr["THEORICALTAX"], (Int64)_dr["ACCOUNTID"], ""))
            {
              return false;
            }
          }

          //detalle bonus sena
          if (!_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.DEPOSIT_CASH_IN, (Decimal)_dr["BILLINGROSS"], (Int64)_dr["ACCOUNTID"], ""))
          {
            return false;
          }

          // Writes this row's collected lines within SqlTrx.
          if (!_cashier_mov.Save(SqlTrx))
          {
            return false;
          }

          // Sets PSC_FLAG_RECHARGE_MOVEMENTS on this cash-out. An id that matches no row returns
          // false and fails the whole call.
          if (!UpdatePlaySessionCashOutDeposit((Int64)_dr["CASHOUTID"], SqlTrx))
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
    /// Books payouts for each row whose TICKETID is non-null and non-zero; other rows are skipped
    /// without error. When OperationId is 0, the first booked row inserts a debit operation for its
    /// TOTALPAY, and later rows reuse that id because the parameter is overwritten. Each row gets a
    /// ticket-print line for TOTALPAY, then prize or refund lines, an optional service charge line,
    /// and its own Save. Any failure returns false, with earlier writes still in SqlTrx.
    /// </summary>
    public static Boolean CreatePaymentMovements(OperationCode OperationCode, DataTable Dt, Int64 OperationId, CashierSessionInfo CashierSession, SqlTransaction SqlTrx)
    {
      try
      {
        Int64 _altered_id;
        CashierSessionInfo _cashier_session;

        //Verificamos que existan registros
        if (Dt == null || Dt.Rows.Count == 0)
        {
          return true;
        }

        if (CashierSession.CashierSessionId > 0)
        {
          _cashier_session = CashierSession;
        }
        else
        {
          _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_SYSTEM);
        }

        CashierMovementsTable _cashier_mov;

        foreach (DataRow _dr in Dt.Rows)
        {
          if (_dr["TICKETID"] != DBNull.Value && (Int64)_dr["TICKETID"] != 0)
          {
            _cashier_mov = new CashierMovementsTable(_cashier_session);

            if (OperationId == 0)
            {
              //Primero registramos el deposito
              //Function Insert
              InsertOperationRequestDto _newDebitRequest = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create(_cashier_session.CashierSessionId)
              .Create(
                OperationCode,
                (Int64)_dr["ACCOUNTID"],
                _cashier_session.CashierSessionId,
                0,
                0,
                (Currency)(Decimal)_dr["TOTALPAY"],
                (Currency)Decimal.Zero,
                0,
                0,
                String.Empty);

              var _response = operationsController.OperationsBusinessLogic.InsertOperation(_newDebitRequest, SqlTrx);

              // Assigned back to the parameter, so later rows in this call skip this block and
              // book under the same operation.
              OperationId = _response.DataOut;

              if (!_response.Success)
              {
                return false;
              }
            }

            //detalle TOTAL
            if (!_cashier_mov.Add(OperationId, CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINT, (Decimal)_dr["TOTALPAY"], (Int64)_dr["ACCOUNTID"], ""))
            {
              return false;
            }

            //detalle devolucion
            if ((decimal)_dr["PRIZE"] > Decimal.Zero)
            {
              // When there is a prize, the refund line is written even if REFUND is 0. Without a
              // prize, the branch below writes it only when REFUND is positive.
              if (!_cashier_mov.Add(OperationId, CASHIER_MOVEMENT.MANUAL_CHIPS_SALE, (Decimal)_dr["REFUND"], (Int64)_dr["ACCOUNTID"], ""))
              {
                return false;
              }

              // Created once per row and reused for every prize portion.
              IOperationsFactory _operationsFactory = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.Create(_cashier_session.CashierSessionId);

              // Each portion gets its own debit operation and lines under that operation's id,
              // while the total and refund lines stay under OperationId. For example, a prize of
              // 35 with a cap of 20 books two operations, one for 20 and one for 15.
              foreach (PlaySessionCashOutPrize prize in GetPlaysessionPrize(_dr))
              {
                InsertOperationRequestDto _newDebitRequest = _operationsFactory.Create(
                    OperationCode,
                    (Int64)_dr["ACCOUNTID"],
                    _cashier_session.CashierSessionId,
                    0,
                    0,
                    (Currency)prize.Prize,
                    (Currency)Decimal.Zero,
                    0,
                    0,
                    String.Empty);

                // DataOut is the portion's operation id. It is used by the jackpot line and by the
                // tax lines after it. Each tax line is added only when its Tax.OnPrize percentage
                // is above 0, so a 0 percent tax writes no line even if the portion carries an
                // amount.
                var _response = operationsController.OperationsBusinessLogic.InsertOperation(_newDebitRequest, SqlTrx);

                //Primero registramos el deposito
                //Function Insert
                _altered_id = _response.DataOut;

                if (!_response.Success)
                {
                  return false;
                }
                //detalle cashier TISH jackpot
                //como ahora solo es un DataTable para movimientos de salida, se agrega el campo para sumar.
                if (!_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.TISH_JACKPOT, prize.Prize, (Int64)_dr["ACCOUNTID"], ""))
                {
                  return false;
                }
                //detalle cashier TISH jackpot federal tax
                //como ahora solo es un DataTable para movimientos de salida, se agrega el campo para sumar.
                if (GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Pct", 0) > 0 && !_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.TAX_ON_PRIZE, prize.FederalTax, (Int64)_dr["ACCOUNTID"], ""))
                {
                  return false;
                }

                //detalle cashier TISH jackpot estate tax
                //como ahora solo es un DataTable para movimientos de salida, se agrega el campo para sumar.
                if (GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.2.Pct", 0) > 0 && !_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.TAX_PROVISIONS_ON_PRIZE, prize.StateTax, (Int64)_dr["ACCOUNTID"], ""))
                {
                  return false;
                }

                //TAX municipal
                if (GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.3.Pct", 0) > 0 && !_cashier_mov.Add(_altered_id, CASHIER_MOVEMENT.MUNICIPALITIES_TAX, prize.MunicipalTax, (Int64)_dr["ACCOUNTID"], ""))
                {
                  return false;
                }
              }
            }
            else
            {
              //detalle devolucion
              if ((decimal)_dr["REFUND"] > Decimal.Zero && !_cashier_mov.Add(OperationId, CASHIER_MOVEMENT.MANUAL_CHIPS_SALE, (Decimal)_dr["REFUND"], (Int64)_dr["ACCOUNTID"], ""))
              {
                return false;
              }
            }

            //detalle cashier TISH jackpot service charge
            //como ahora solo es un DataTable para movimientos de salida, se agrega el campo para sumar.
            if (GeneralParam.GetBoolean("Cashier.ServiceCharge", "Enabled", false) && !_cashier_mov.Add(OperationId, CASHIER_MOVEMENT.SERVICE_CHARGE, (Decimal)_dr["RCSTAX"], (Int64)_dr["ACCOUNTID"], ""))
            {
              return false;
            }

            // The service charge line above is added only when Cashier.ServiceCharge.Enabled is
            // true. This Save writes all lines collected for the row.
            if (!_cashier_mov.Save(SqlTrx))
            {
              return false;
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
    /// Records an expired redeemable prize under the given session, with operation id and account
    /// id 0. Nothing is written unless Redeemable is positive. In that case two lines with the same
    /// amount, the expiry and its adjustment, are saved together. Only a failed Save returns false;
    /// an exception is logged and the method still returns true.
    /// </summary>
    public static Boolean CreateExpiredMovements(CashierSessionInfo Session, Decimal Redeemable, Decimal PromoRedeemable, Decimal PromoNonRedeemable, SqlTransaction Trx)
    {
      try
      {
        AccountMovementsTable _account_mov;
        CashierMovementsTable _cashier_mov;

        _account_mov = new AccountMovementsTable(Session);
        _cashier_mov = new CashierMovementsTable(Session);

        if (Redeemable > 0)
        {
          _cashier_mov.Add(0, CASHIER_MOVEMENT.MANUAL_CHIPS_EXPIRED_PRIZE_REDEEMABLE, Redeemable, 0, "");
          _cashier_mov.Add(0, CASHIER_MOVEMENT.MANUAL_CHIPS_EXPIRED_PRIZE_REDEEMABLE_ADJUST, Redeemable, 0, "");

          if (!_cashier_mov.Save(Trx))
          {
            Log.Error("TitoTicketExpiration: Cashier movement");

            return false;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return true;
    }

    /// <summary>
    /// Marks one cash-out by setting PSC_FLAG_RECHARGE_MOVEMENTS to 1. Returns true only when the
    /// update touches at least one row; an unknown id or an exception gives false.
    /// </summary>
    private static Boolean UpdatePlaySessionCashOutDeposit(Int64 PlaySessionCashOutId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE																																							");
      _sb.AppendLine("		PLAY_SESSION_CASHOUT  																															");
      _sb.AppendLine("	SET PSC_FLAG_RECHARGE_MOVEMENTS = 1                        ");
      _sb.AppendLine("	WHERE PSC_CASHOUT_ID	= @pCashOutId  																							");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashOutId", SqlDbType.BigInt).Value = PlaySessionCashOutId;

          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("{0}UpdatePlaySessionCashOut. Message: {1} - {2} .",
                                 EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                 _ex.Message,
                                 WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Same shape as the deposit update, but sets PSC_FLAG_PAYMENT_MOVEMENTS.
    /// </summary>
    private static Boolean UpdatePlaySessionCashOutPayment(Int64 PlaySessionCashOutId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE																																							");
      _sb.AppendLine("		PLAY_SESSION_CASHOUT  																															");
      _sb.AppendLine("	SET PSC_FLAG_PAYMENT_MOVEMENTS = 1                         ");
      _sb.AppendLine("	WHERE PSC_CASHOUT_ID	= @pCashOutId  																							");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pCashOutId", SqlDbType.BigInt).Value = PlaySessionCashOutId;

          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Log.Warning(String.Format("{0}UpdatePlaySessionCashOut. Message: {1} - {2} .",
                                 EXCEPTION_WCP_PLAYSESSIONS_CASHOUT_UPDATE_TASK,
                                 _ex.Message,
                                 WGDB.Now));
      }

      return false;
    }

    /// <summary>
    /// Splits a row's prize into portions no larger than the cap returned by
    /// Witholding.GetOnPrizeGreaterThan1. A prize at or below the cap gives one portion that
    /// carries the row's own tax amounts, with nulls read as 0. Above the cap, each portion's taxes
    /// are computed from the Tax.OnPrize percentages instead.
    /// </summary>
    private static List<PlaySessionCashOutPrize> GetPlaysessionPrize(DataRow Dr)
    {
      PlaySessionCashOutPrize _prize;
      List<PlaySessionCashOutPrize> _list_prize;
      Decimal _total_prize;

      Decimal _maxPrize;

      Decimal _pctTax1, _pctTax2, _pctTax3;

      _pctTax1 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Pct", 0);
      _pctTax2 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.2.Pct", 0);
      _pctTax3 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.3.Pct", 0);

      // A null PRIZE is read as 0.
      _total_prize = Dr["PRIZE"] == DBNull.Value ? 0 : (Decimal)Dr["PRIZE"];
      _maxPrize = Witholding.GetOnPrizeGreaterThan1();

      _list_prize = new List<PlaySessionCashOutPrize>();

      //differentiate redeem costes depends on (CASH DESK DRAW)
      if (_total_prize <= _maxPrize)
      {
        // A prize equal to the cap still gives a single portion: 20 with a cap of 20 gives one
        // entry.
        _prize = new PlaySessionCashOutPrize();

        _prize.Prize = Dr["PRIZE"] == DBNull.Value ? 0 : (Decimal)Dr["PRIZE"];
        _prize.FederalTax = Dr["FEDERALTAX"] == DBNull.Value ? 0 : (Decimal)Dr["FEDERALTAX"];
        _prize.StateTax = Dr["STATETAX"] == DBNull.Value ? 0 : (Decimal)Dr["STATETAX"];
        _prize.MunicipalTax = Dr["MUNICIPALTAX"] == DBNull.Value ? 0 : (Decimal)Dr["MUNICIPALTAX"];

        _list_prize.Add(_prize);

      }
      else
      {

        //if prize > MaxPrize, we have to generate  multiple cash players
        // make the loop that calculate as many taxes as required.

        Decimal _temp_prize = _total_prize;
        Decimal _temp_FederalTax;
        Decimal _temp_StateTax;
        Decimal _temp_MunicipalTax;

        // Full portions first. With a cap of 20, a prize of 35 and percentages 10, 5 and 0, the
        // loop adds one entry of 20 with taxes 2, 1 and 0, leaving 15.
        while (_temp_prize > _maxPrize)
        {
          _prize = new PlaySessionCashOutPrize();

          //Use max prize for each cash player
          _prize.Prize = _maxPrize;

          // Percentages are whole numbers: 10 means ten percent, so 20 * (10 / 100) = 2.
          _prize.FederalTax = _maxPrize * (_pctTax1 / 100);
          _prize.StateTax = _maxPrize * (_pctTax2 / 100);
          _prize.MunicipalTax = _maxPrize * (_pctTax3 / 100);

          _list_prize.Add(_prize);

          _temp_prize -= _maxPrize;
        }

        //Calculate the final cash player with the rest prize.
        //format: ex: 35 = 20(max) + 15(rest)

        if (_temp_prize > 0)
        {
          // The remainder becomes the last portion: 15 gives taxes 1.5, 0.75 and 0. An exact
          // multiple such as 40 leaves 0 and adds no extra entry.
          _prize = new PlaySessionCashOutPrize();

          _prize.Prize = _temp_prize;
          _prize.FederalTax = _temp_prize * (_pctTax1 / 100);
          _prize.StateTax = _temp_prize * (_pctTax2 / 100);
          _prize.MunicipalTax = _temp_prize * (_pctTax3 / 100);

          _list_prize.Add(_prize);

        }
      }


      return _list_prize;

    }

    #endregion //Class Methods

  }// PlaySessionCashOutUpdate
}
