/*
 * Handles requests that arrive from the datacenter for the open/close loop. SendToDatacenter on
 * the abstract base checks the OpenCloseLoop.Enabled general parameter and only calls the
 * subclass's ProcessDatacenterRequest when it is on. The recharge subclass reads the card data and
 * asks Cashier.GetNR2 for the remaining amount. It then inserts a CASH_IN operation under the
 * system cashier session and adds the credit, all inside one DB_TRX that is committed at the end.
 * The withdrawal subclass redeems credit from an account that is not logged in, choosing a partial
 * or a total redeem, and commits the same way. Account_Id and Amount must be set before sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Interface;

namespace WELVOLIA.Common.OCL.Implementation
{
  public abstract class OCLDataCenterRequests : IOCLRequests
  {
    /// <summary>
    /// Identifier of the request. Here it only appears in the warning logged when the loop is
    /// disabled.
    /// </summary>
    long m_request_id;
    OCLDatacenterRequest_Type m_request_type;

    public long RequestId
    {
      get { return m_request_id; }
      set { m_request_id = value; }
    }
    public OCLDatacenterRequest_Type RequestType
    {
      get { return m_request_type; }
      set { m_request_type = value; }
    }

    /// <summary>
    /// Entry point for a request. The boolean from ProcessDatacenterRequest is not passed back, so
    /// callers get no result from this method.
    /// </summary>
    public void SendToDatacenter()
    {
      if (! ValidateRequest())
      {
        Log.Warning("");
        return;
      }

      ProcessDatacenterRequest();
    }

    /// <summary>
    /// Only one check is made: the OpenCloseLoop/Enabled general parameter, read with false as its
    /// default, so a missing parameter also stops the request.
    /// </summary>
    bool ValidateRequest()
    {
      // 1) General Param Not Enabled
      if (!GeneralParam.GetBoolean("OpenCloseLoop", "Enabled", false))
      {
        Log.Warning("OpenCloseLoop.Enabled = false");
        Log.Warning("Request from datacenter is not processed. RequestId = " + RequestId);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Both subclasses here return true only after their transaction has been committed.
    /// </summary>
    public abstract bool ProcessDatacenterRequest();

  }

   /// <summary>
   /// Recharge request: adds Amount as credit to the account Account_Id.
   /// </summary>
   class OCLDatacenterRequest_Recharge : OCLDataCenterRequests
  {
    Currency m_amount;
    long m_provider_id;
    long m_account_id;

    public Currency Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }
    public long Provider_Id
    {
      get { return m_provider_id; }
      set { m_provider_id = value; }
    }
    public long Account_Id
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    public override bool ProcessDatacenterRequest()
    {
      CardData _card_data = new CardData();

      // Card data is read before the transaction opens. If it cannot be read, nothing is written
      // and false is returned.
      if (!CardData.DB_CardGetAllData(m_account_id, _card_data, false))
      {
        Log.Error("ProcessDatacenterRequest. DB_GetCardAllData: Error reading card.");

        return false;
      }

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          // Vouchers, call-operation amount, pending prize and chip amount all stay zero for this
          // request, so only m_amount drives the credit.
          Currency _negative_vouchers = 0;
          Currency _call_operation_amount = 0;
          Currency _pending_prize = 0;

          Decimal _current_nr2_remaining;
          Decimal _current_nr2_expired;
          WELVOLIA.Common.CashierSessionInfo _cashier_si;
          Int64 _cashier_session_id;
          WELVOLIA.Common.AccountMovementsTable _am_table;
          WELVOLIA.Common.CashierMovementsTable _cm_table;
          Int64 _operation_id;
          Int64 _new_operation_id;

          OperationCode _operation_code;
          Int64 _machine_movement_id = 0;
          Currency _addition_chips_amount = (Currency)0;
          RechargeOutputParameters _entrances_output_parameters = new RechargeOutputParameters();

          // -1 is passed as the existing operation id. The new operation's id comes back through
          // _new_operation_id and links the credit below to that operation.
          _operation_id = -1;
          Currency _recharge_amount;

          try
          {
            _operation_code = OperationCode.CASH_IN;
            _pending_prize = 0;

            // Step 1: Update balance
            _recharge_amount = 0;
            // GetNR2 takes the account and the requested amount and yields a remaining and an
            // expired value. Only the remaining value is used, as the recharge amount recorded on
            // the operation.
            if (!Cashier.GetNR2(m_account_id, m_amount, out _current_nr2_remaining, out _current_nr2_expired))
            {
              Log.Error("DB_CardCreditAdd: GetNR2 failed. AccountId: " + m_account_id + "AmountToAdd: " + m_amount.ToString());

              return false;
            }
            _recharge_amount = _current_nr2_remaining;

            // The operation and both movement tables are recorded under the system cashier session
            // for the SYS_C2GO user type.
            _cashier_si = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_C2GO);
            _cashier_session_id = _cashier_si.CashierSessionId;
            if (!WELVOLIA.Common.Operations.DB_InsertOperation(_operation_code,
                                                     m_account_id, 
                                                     _cashier_session_id, 
                                                     _machine_movement_id, 
                                                     m_amount, 
                                                     _addition_chips_amount, 
                                                     _negative_vouchers, 
                                                     _call_operation_amount, 
                                                     _recharge_amount, 
                                                     _operation_id, 
                                                     false, // Games_Play 
                                                     0, // First played operation ID  
                                                     string.Empty, // Ticket  
                                                     string.Empty,  // Voucher description 
                                                     out _new_operation_id,
                                                     _sql_trx.SqlTransaction))
            {
              return false;
            }

            _am_table = new WELVOLIA.Common.AccountMovementsTable(_cashier_si);
            _cm_table = new WELVOLIA.Common.CashierMovementsTable(_cashier_si);

            // Card fields feed the recharge input. Because _operation_code stays CASH_IN,
            // IsChipsOperation is always false, and the cash desk draw is set to No both here and
            // in the call arguments.
            if (!WELVOLIA.Common.Accounts.DB_CardCreditAdd(new WELVOLIA.Common.RechargeInputParameters()
                                       {
                                         AccountId = _card_data.AccountId,
                                         AccountLevel = _card_data.PlayerTracking.CardLevel,
                                         CardPaid = _card_data.CardPaid,
                                         CardPrice = WELVOLIA.Common.Accounts.CardDepositToPay(_card_data),
                                         ExternalTrackData = _card_data.TrackData,
                                         VoucherAccountInfo = _card_data.VoucherAccountInfo(false, null),
                                         ParticipateInCashDeskDraw = ParticipateInCashDeskDraw.No,
                                         IsChipsOperation = (_operation_code == OperationCode.CHIPS_SALE_WITH_RECHARGE),
                                         ChipSaleRegister = false,
                                       },
                                       _new_operation_id,
                                       _am_table,
                                       _cm_table,
                                       m_amount,
                                       _addition_chips_amount,
                                       _negative_vouchers,
                                       _call_operation_amount,
                                       _pending_prize,
                                       null,
                                       ParticipateInCashDeskDraw.No,
                                       _operation_code,
                                       _sql_trx.SqlTransaction,
                                       null,
                                       out _entrances_output_parameters))
            {
              return false;
            }

            // Both steps succeeded. The Commit below keeps the operation and credit rows inserted
            // in the transaction.
          }
          catch (Exception _ex)
          {
            // Errors inside the work return here before the Commit below is reached, as do the
            // early returns above.
            Log.Exception(_ex);

            return false;
          }

          // Reached only when the inner block completes without error. The work done is committed.
          _sql_trx.Commit();
        }
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }
  }
  
   /// <summary>
   /// Withdrawal request: redeems Amount from account Account_Id and records it as CASH_WITHDRAWAL.
   /// </summary>
   class OCLDataCenterRequest_Withdrawal : OCLDataCenterRequests
  {

    Currency m_amount;
    long m_provider_id;
    long m_account_id;

    public Currency Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }
    public long Provider_Id
    {
      get { return m_provider_id; }
      set { m_provider_id = value; }
    }
    public long Account_Id
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    public override bool ProcessDatacenterRequest()
    {
      
      // An empty payment order, handed to DB_CardCreditRedeem in both branches.
      PaymentOrder _order = new PaymentOrder();

      CardData _card_data = new CardData();
      TYPE_SPLITS _splits;
      TYPE_CASH_REDEEM Total;
      TYPE_CASH_REDEEM Final;
      ArrayList _array_2;
      Boolean _action_ok;
      Currency _to_redeem;
      Boolean _has_error;
      List<VoucherValidationNumber> _cash_out_vouchers;
      Int64 _cashout_operation_id = 0;
      
      MultiPromos.PromoBalance _final_balance;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          TYPE_CASH_REDEEM _cat_params;
          CashierSessionInfo _cashier_session;
          // The system cashier session for SYS_C2GO, as in the recharge, is given to the redeem
          // call.
          _cashier_session = Cashier.GetSystemCashierSessionInfo(GU_USER_TYPE.SYS_C2GO);

          CardData.DB_CardGetAllData(m_account_id, _card_data);
          
          _action_ok = true;
          _cash_out_vouchers = new List<VoucherValidationNumber>();

          // A withdrawal is refused while the account is logged in, and false is returned before
          // anything is written.
          if (_card_data.IsLoggedIn)
          {
            return false;
          }

          // CalculateCashAmount needs the split parameters, so failing to read them stops the
          // request.
          if (!Split.ReadSplitParameters(out _splits))
          {
            return false;
          }
          

          // The balance to redeem is built from the account balance and the truncated player
          // tracking points.
          MultiPromos.PromoBalance _balance = new MultiPromos.PromoBalance(_card_data.AccountBalance, (Decimal)_card_data.PlayerTracking.TruncatedPoints);
          Currency _no_recyclable_amount = 0;
          CashAmount _cashier_input_amount = new CashAmount();
          // A TOTAL_REDEEM calculation fills Total, whose TotalRedeemAfterTaxes decides below
          // which redeem mode is used. For example, with 100 redeemable after taxes, a request of
          // 100 takes the total path and a request of 40 takes the partial path.
          if (!_cashier_input_amount.CalculateCashAmount(CASH_MODE.TOTAL_REDEEM, _splits, _balance, _no_recyclable_amount, false, false, false, _card_data, out _final_balance, out Total, out Final, out _cat_params))
          {
            return false;
          }

          String _no_redeemable_vouchers_ticket_list;

          _no_redeemable_vouchers_ticket_list = "";
          // When the requested amount differs from the total redeemable after taxes, a partial
          // redeem with no withholding is done and it is recorded under the CASH_WITHDRAWAL code.
          if (Total.TotalRedeemAfterTaxes != m_amount)
          {
            if (!AccountsRedeem.DB_CardCreditRedeem(m_account_id,
                                            null,
                                            _order,
                                            m_amount,
                                            CASH_MODE.PARTIAL_REDEEM,
                                           _cash_out_vouchers,
                                           CreditRedeemSourceOperationType.DEFAULT,
                                           null,
                                           OperationCode.CASH_WITHDRAWAL,
                                           _db_trx.SqlTransaction,
                                           _action_ok,
                                           _cashier_session,
                                           out _to_redeem,
                                           out _array_2,
                                           out _has_error,
                                           out _no_redeemable_vouchers_ticket_list,
                                           ref _cashout_operation_id))
            {
              return false;
            }
            
          }
          else
          {
            // Only the total path builds ParamsTicketOperation from the card data and passes its
            // withhold value. The partial path passes null instead.
            ParamsTicketOperation _params;
            _params = new ParamsTicketOperation();
            _params.in_account = _card_data;

            if (!AccountsRedeem.DB_CardCreditRedeem(m_account_id, 
                                            _params.withhold,
                                            _order,
                                            m_amount, 
                                            CASH_MODE.TOTAL_REDEEM,
                                           _cash_out_vouchers,
                                           CreditRedeemSourceOperationType.DEFAULT, 
                                           null,
                                           OperationCode.CASH_WITHDRAWAL,
                                           _db_trx.SqlTransaction, 
                                           _action_ok,
                                           _cashier_session,
                                           out _to_redeem,
                                           out _array_2, 
                                           out _has_error,
                                           out _no_redeemable_vouchers_ticket_list,
                                           ref _cashout_operation_id))
            {
              return false;
            }
          }

          // Reached only when the chosen redeem succeeds. Every early return above skips this
          // commit.
          _db_trx.Commit();

          
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    }
    

  }

}
