/*
 * Writes the tournament money movements behind enrollments, rebuys, extra seats and gained seats,
 * and hands undo, amount and operation-id lookups to MovementsDAO.
 * CreateTournamentMovementsForOperation picks a path by operation. Each path first has
 * CalculateEnrollmentAmounts split the price on the enrollment, then builds rows with
 * GetTournamentMovementForOperation and inserts them one by one, stopping at the first failure.
 * Overloads without a transaction argument run in the inherited DB_Trx.
 * SaveAccountAndCashierMovements stands apart: it recharges the player's account for the amount
 * paid and, for pinpad payments, records that card transaction and its voucher.
 */
using Bralavia.Constants.Legacy.GamingTablesTournament;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingTablesTournament.Entities;
using System.Collections.Generic;
using System;
using Bralavia.Logger;
using WELVOLIA.Common.PinPad;
using System.Collections;
using Bralavia.Enums;
using Bralavia.Database;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
  public class GamingTablesTournamentMovementsBusinessLogic : GamingTablesTournamentsBusinessLogicBase
  {
    /// <summary>
    /// Runs the undo in the inherited DB_Trx transaction; use the overload below to undo inside a
    /// caller's own transaction.
    /// </summary>
    public bool UndoTournamentMovements(Int64 OperationId, Int64 AccountId, Int64 UndoOperationId, Boolean ReturnAll, 
                                       GAMING_TABLES_TOURNAMENT_MOVEMENT TypeMovement, out Currency Amount)
    {
      return this.UndoTournamentMovements(OperationId, AccountId, UndoOperationId, ReturnAll, TypeMovement, DB_Trx.SqlTransaction, out Amount);
    }

    /// <summary>
    /// The work and the result come from MovementsDAO, and Amount is whatever the DAO hands back
    /// through its out parameter.
    /// </summary>
    public bool UndoTournamentMovements(Int64 OperationId, Int64 AccountId, Int64 UndoOperationId, Boolean ReturnAll,
                                       GAMING_TABLES_TOURNAMENT_MOVEMENT TypeMovement, SqlTransaction SqlTrx, out Currency Amount)
    {
      return MovementsDAO.UndoTournamentMovements(OperationId, AccountId, UndoOperationId, ReturnAll, TypeMovement, SqlTrx, out Amount);
    }

    /// <summary>
    /// Asks MovementsDAO for the amount to return for this operation, account and movement type,
    /// inside the inherited DB_Trx.
    /// </summary>
    public bool GetAmountToReturn(Int64 OperationId, Int64 AccountId, GAMING_TABLES_TOURNAMENT_MOVEMENT TypeMovement, out Currency Amount)
    {
      return MovementsDAO.GetAmountToReturn(OperationId, AccountId, TypeMovement, DB_Trx.SqlTransaction, out Amount);
    }

    /// <summary>
    /// Saves one movement row in the caller's transaction; on false, MessageError holds the message
    /// the DAO set.
    /// </summary>
    public bool InsertMovement(eGamingTablesTournamentMovement Movement, SqlTransaction SqlTrx, out string MessageError)
    {
      return MovementsDAO.InsertMovement(Movement, SqlTrx, out MessageError);
    }

    /// <summary>
    /// Does the same insert, run in the inherited DB_Trx.
    /// </summary>
    public bool InsertMovement(eGamingTablesTournamentMovement Movement, out string MessageError)
    {
      return MovementsDAO.InsertMovement(Movement, DB_Trx.SqlTransaction, out MessageError);
    }
    
    /// <summary>
    /// Entry point for writing an operation's movements. Entries and rebuys get price, charge and
    /// prize rows, while extra and gained seats get a single zero-amount row. Any other operation
    /// throws ArgumentException instead of returning false, so callers must pass only these four.
    /// </summary>
    public bool CreateTournamentMovementsForOperation(GAMING_TABLES_TOURNAMENT_OPERATION TournamentOperation, eGamingTablesTournament Tournament,
                                                      eGamingTablesTournamentEnrollament Player, Int64 OperationId, DateTime OperationDate,
                                                      eGamingTablesTournamentCashierMovementInputParameters InputParams, out String MessageError,
                                                      SqlTransaction Trx)
    {
   
      MessageError = String.Empty;

      switch(TournamentOperation)
      {
        case GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT:
        case GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
          {
            return this.InternalCreateTournamentMovementsForOperation(TournamentOperation, Tournament, Player, OperationId, OperationDate, InputParams, out MessageError, Trx);
          }
        case GAMING_TABLES_TOURNAMENT_OPERATION.ADD_ANOTHER_SEAT:
        case GAMING_TABLES_TOURNAMENT_OPERATION.GAIN_SEAT:
          {
            // InputParams is not passed on, so the casino-chip shortcut in
            // CalculateEnrollmentAmounts never applies to these operations.
            return this.InternalCreateTournamentMovementsForChangingStatus(TournamentOperation, Tournament, Player, OperationId, OperationDate, out MessageError, Trx);
          }
        default:
          {
            throw new ArgumentException("Invalid TournamentOperation: '" + TournamentOperation.ToString() + "'.");
          }
      }
    }

    /// <summary>
    /// Recharges the account with InAmount under the given operation code. For pinpad payments it
    /// then stores the approved card transaction, deletes its undo pinpad record and creates its
    /// voucher. Returns true only when the recharge and every pinpad step succeed; VoucherList
    /// receives the recharge's vouchers.
    /// </summary>
    public bool SaveAccountAndCashierMovements(Currency InAmount, eGamingTablesTournamentCashierMovementInputParameters MovsInputParams, Int64 OperationId,
                                            OperationCode OperationCode, Boolean IsPinpadRecharge, PinPadOutput PinpadOutput,
                                            out String MessageError, out ArrayList VoucherList, DB_TRX SqlTrx)
    {
      MessageError = String.Empty;
      VoucherList = new ArrayList();
      ArrayList _tito_voucher_list;

      CashierOperations.TYPE_CARD_CASH_IN _data = new CashierOperations.TYPE_CARD_CASH_IN();
      _data.amount_to_pay = InAmount;
      _data.operation_code = OperationCode;
      RechargeOutputParameters _recharge_output_params;
      CurrencyExchangeResult _exchange_result;
      Boolean _error;
      Boolean _result;
      Boolean _card_replaced;
      String _join_messages;

      _error = false;
      _exchange_result = MovsInputParams.ExchangeResult;
      
      // Clear NR2
      Cashier.ClearNR2();

      // When the payment is already in the national currency, null is passed instead of the
      // exchange result, so CommonRecharge gets no exchange to apply.
      if (MovsInputParams.ExchangeResult.InType == CurrencyExchangeType.CURRENCY)
      {
        if (MovsInputParams.ExchangeResult.InCurrencyCode == CurrencyExchange.GetNationalCurrency())
        {
          _exchange_result = null;
        }
      }

      // OperationId is handed to the recharge, which reports the operation it used in
      // _recharge_output_params; the pinpad steps and the error handling below read that output.
      _result = Accounts.CommonRecharge(_data, 
                                        MovsInputParams.CardData,
                                        _exchange_result,
                                        ParticipateInCashDeskDraw.Default,
                                        MovsInputParams.CashierSession,
                                        SqlTrx,
                                        OperationId,
                                        null, out _recharge_output_params, out _card_replaced, out _join_messages,
                                        out MessageError);

      if (!_result)
      {
        _error = true;
      }

      // Pinpad steps run only after a successful recharge. In each check the call sits to the left
      // of '&& !_error', so every step still runs after an earlier one fails; the flag only
      // records that something failed.
      if (IsPinpadRecharge && !_error)
      {
        PinPadTransactions _pinpad;

        _pinpad = PinpadOutput.PinPadTransaction;
        // Links the card transaction to the recharge's operation before it is stored as approved.
        _pinpad.OperationId = _recharge_output_params.OperationId;
        _pinpad.StatusCode = MetaTransaction.STATUS.APPROVED;

        // Insert PinPadTransactions
        if (!_pinpad.DB_Insert(SqlTrx.SqlTransaction) && !_error)
        {
          _error = true;
        }

        // Delete from UndoPinPad
        if (!PinPadTransactions.DeleteFromUndoPinPad(_pinpad.ControlNumber, MetaTransaction.STATUS_CANCEL.NOT_STARTED_APPROVED, SqlTrx.SqlTransaction) && !_error)
        {
          _error = true;
        }

        // Create voucher for approved transaction
        if (!PinpadOutput.PinPadTransaction.CreateVoucher(MovsInputParams.ExchangeResult, PinpadOutput, SqlTrx.SqlTransaction, out _tito_voucher_list) && !_error)
        {
          _error = true;
        }

      }

      if (!_error)
      {
        OperationId = _recharge_output_params.OperationId;
      }

      // When a pinpad payment fails, the transaction is still stored, now with ERROR status and
      // the recharge's operation id, and its undo pinpad record gets its date updated.
      if (_error)
      {
        if (IsPinpadRecharge)
        {
          PinpadOutput.PinPadTransaction.OperationId = _recharge_output_params.OperationId;
          PinpadOutput.PinPadTransaction.StatusCode = MetaTransaction.STATUS.ERROR;
          PinpadOutput.PinPadTransaction.DB_Insert(SqlTrx.SqlTransaction);

          PinPadTransactions.UpdateDateUndoPinPad(PinpadOutput.PinPadTransaction.ControlNumber, SqlTrx.SqlTransaction);
        }
      }

      // Recharge vouchers are returned even when a later pinpad step failed.
      VoucherList.AddRange(_recharge_output_params.VoucherList); 

      return !_error;
    }
    
    /// <summary>
    /// Looks up, through MovementsDAO in the inherited DB_Trx, the operation id recorded for this
    /// tournament, account and operation.
    /// </summary>
    public bool GetOperationID(Int64 TournamentId, Int64 AccountID, GAMING_TABLES_TOURNAMENT_OPERATION Operation, out Int64 OperationID)
    {
      return MovementsDAO.GetOperationID(TournamentId, AccountID, Operation, DB_Trx.SqlTransaction, out OperationID);
    }


    /// <summary>
    /// Used for NEW_ENROLLMENT and REBUY. Amounts are computed first, and a failure there returns
    /// false before any row is written. Three rows follow in a fixed order (price, charge, prize
    /// contribution), all with the same OperationId and date. Example: admission 100 with an
    /// increment prize amount of 20 writes ADMISSSION 100, ADMISSSION_CHARGE 80 and
    /// ADMISSSION_PRIZE_CONTRIBUTION 20. A failed insert returns false at once; rows already
    /// inserted stay in Trx for the caller to commit or roll back.
    /// </summary>
    private bool InternalCreateTournamentMovementsForOperation(GAMING_TABLES_TOURNAMENT_OPERATION TournamentOperation, eGamingTablesTournament Tournament,
                                                               eGamingTablesTournamentEnrollament Enrollment, Int64 OperationId, DateTime OperationDate,
                                                               eGamingTablesTournamentCashierMovementInputParameters InputParams, out String MessageError,
                                                               SqlTransaction Trx)
    {
      MessageError = String.Empty;
      eGamingTablesTournamentMovement _movement;
      GAMING_TABLES_TOURNAMENT_MOVEMENT _movement_aux;
      Boolean _is_new_enrollment;

      _is_new_enrollment = TournamentOperation == GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT;

      if (!this.CalculateEnrollmentAmounts(TournamentOperation, Tournament, Enrollment, InputParams))
      {
        return false;
      }
      
      _movement_aux = _is_new_enrollment ? GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION : GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY;
      
      _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux); 
      if (!this.InsertMovement(_movement, Trx, out MessageError))
      {
        return false;
      }

      _movement_aux = _is_new_enrollment ? GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_CHARGE : GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_CHARGE;
      _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux); 
      if (!this.InsertMovement(_movement, Trx, out MessageError))
      {
        return false;
      }

      _movement_aux = _is_new_enrollment ? GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_PRIZE_CONTRIBUTION 
                                        : GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_PRIZE_CONTRIBUTION;

      _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux); 
      if (!this.InsertMovement(_movement, Trx, out MessageError))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Used for ADD_ANOTHER_SEAT and GAIN_SEAT, which map to RE_ENTRY and GAIN_SEAT rows with zero
    /// amount. Neither later switch maps RE_ENTRY or GAIN_SEAT to a further movement, so for these
    /// operations only the one row is inserted.
    /// </summary>
    private bool InternalCreateTournamentMovementsForChangingStatus(GAMING_TABLES_TOURNAMENT_OPERATION TournamentOperation, eGamingTablesTournament Tournament,
                                                                    eGamingTablesTournamentEnrollament Enrollment, Int64 OperationId, DateTime OperationDate,
                                                                     out String MessageError, SqlTransaction Trx)
    {
      MessageError = String.Empty;
      eGamingTablesTournamentMovement _movement;
      GAMING_TABLES_TOURNAMENT_MOVEMENT _movement_aux;

      // With no InputParams the casino-chip shortcut is skipped. Any operation other than
      // NEW_ENROLLMENT takes the rebuy price and percentage, so Enrollment's amounts are
      // overwritten with rebuy values even though the row written here records zero.
      if (!CalculateEnrollmentAmounts(TournamentOperation, Tournament, Enrollment, null))
      {
        return false;
      }

      switch (TournamentOperation)
      { 
        case GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION;
          break;
        case GAMING_TABLES_TOURNAMENT_OPERATION.REBUY:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY;
          break;
        case GAMING_TABLES_TOURNAMENT_OPERATION.ADD_ANOTHER_SEAT:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.RE_ENTRY;
          break;
        case GAMING_TABLES_TOURNAMENT_OPERATION.GAIN_SEAT:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.GAIN_SEAT;
          break;
        // NONE has no case in GetTournamentMovementForOperation, so an unmapped operation ends in
        // an ArgumentException there.
        default:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.NONE;
          break;
      }

      _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux);

      if (!this.InsertMovement(_movement, Trx, out MessageError))
      {
        return false;
      }

      switch (_movement_aux)
      {
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_CHARGE;
          break;
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_CHARGE;
          break;
        default:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.NONE;
          break;
      }

      if (_movement_aux != GAMING_TABLES_TOURNAMENT_MOVEMENT.NONE)
      {
        _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux);

        if (!this.InsertMovement(_movement, Trx, out MessageError))
        {
          return false;
        }
      }

      switch (_movement_aux)
      {
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_PRIZE_CONTRIBUTION;
          break;
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_PRIZE_CONTRIBUTION;
          break;
        default:
          _movement_aux = GAMING_TABLES_TOURNAMENT_MOVEMENT.NONE;
          break;
      }
      if (_movement_aux != GAMING_TABLES_TOURNAMENT_MOVEMENT.NONE)
      {
        _movement = this.GetTournamentMovementForOperation(Tournament, Enrollment, OperationDate, OperationId, _movement_aux);

        if (!this.InsertMovement(_movement, Trx, out MessageError))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Builds, but does not save, one movement row. Its amount comes from the enrollment figures
    /// set by CalculateEnrollmentAmounts and always goes in AddAmount, with SubAmount 0 and no undo
    /// status. RE_ENTRY and GAIN_SEAT record 0, and any type without a case throws
    /// ArgumentException.
    /// </summary>
    private eGamingTablesTournamentMovement GetTournamentMovementForOperation(eGamingTablesTournament Tournament, eGamingTablesTournamentEnrollament Enrollment, DateTime Date,
                                                                     Int64 OperationId, GAMING_TABLES_TOURNAMENT_MOVEMENT Type)
    {
      decimal _amount_to_save;
      eGamingTablesTournamentMovement _tournament_movement_to_save;
      
      _amount_to_save = 0;

      switch (Type)
      {
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.RE_ENTRY:
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.GAIN_SEAT:
          break;
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION:
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY:
          _amount_to_save = Enrollment.AdmissionPrice;
          break;
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_CHARGE:
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_CHARGE:
          _amount_to_save = Enrollment.AdmissionCharge;
          break;
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.ADMISSSION_PRIZE_CONTRIBUTION:
        case GAMING_TABLES_TOURNAMENT_MOVEMENT.REBUY_PRIZE_CONTRIBUTION:
          _amount_to_save = Enrollment.PrizeContribution;
          break;
        default:
          throw new ArgumentException("Type {0} not defined", Type.ToString());
      }
       
      _tournament_movement_to_save        = new eGamingTablesTournamentMovement();
      _tournament_movement_to_save.TournamentId = Tournament.TournamentId;
      // A null Enrollment gets here only for RE_ENTRY and GAIN_SEAT, since the other cases read
      // its amounts; the row then has AccountId 0.
      if (Enrollment != null)
      { 
        _tournament_movement_to_save.AccountId = Enrollment.AccountId;
      }
      else
      {
        _tournament_movement_to_save.AccountId = 0;
      }
      _tournament_movement_to_save.Type = Type;
      _tournament_movement_to_save.AddAmount = _amount_to_save;
      _tournament_movement_to_save.SubAmount = 0;
      _tournament_movement_to_save.Date = Date;
      _tournament_movement_to_save.OperationId = OperationId;
      _tournament_movement_to_save.UndoStatus = null;

      return _tournament_movement_to_save;
    }

    /// <summary>
    /// Splits the price into prize contribution and house charge. Example: a rebuy price of 200 with a 25
    /// percent contribution gives 50 to the prize pool and 150 as charge. Errors are logged and
    /// reported as false, never thrown.
    /// </summary>
    private Boolean CalculateEnrollmentAmounts(GAMING_TABLES_TOURNAMENT_OPERATION Operation, eGamingTablesTournament Tournament, 
                                               eGamingTablesTournamentEnrollament Enrollment, eGamingTablesTournamentCashierMovementInputParameters InputParams)
    {
      try
      {
        
        // Casino-chip payments return true without setting any amount, so Enrollment keeps the
        // figures it already had, and those are what the movement rows record.
        if (InputParams != null && InputParams.CurrencyExchangeType == CurrencyExchangeType.CASINO_CHIP)
        {
          return true;
        }

        decimal _admission_price;
        decimal _admission_contribution;
        
        // Example for a new enrollment: AdmissionAmount 100 and IncrementPrizeAmount 20 give a
        // contribution of 20 and a charge of 80. An increment larger than the price, such as 80 on
        // 50, leaves a charge of -30.
        if (Operation == GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT)
        {  
          _admission_price = Tournament.AdmissionAmount;
          _admission_contribution = Tournament.IncrementPrizeAmount;
        }
        else
        {
          _admission_price = Tournament.RebuyAmount;
          _admission_contribution = Tournament.RebuyPctContribution;
        }
        
        // A null Enrollment leaves nothing set and still counts as success.
        if (Enrollment != null)
        {
          Enrollment.AdmissionPrice = _admission_price;
          // A new enrollment adds the tournament's increment prize amount as it is; the rebuy
          // contribution is read as a percentage, so it is divided by 100.
          Enrollment.PrizeContribution = Operation == GAMING_TABLES_TOURNAMENT_OPERATION.NEW_ENROLLMENT ? _admission_contribution : Enrollment.AdmissionPrice * _admission_contribution / 100;
          Enrollment.AdmissionCharge = Enrollment.AdmissionPrice - Enrollment.PrizeContribution;
        }

        return true;
      }
      catch (Exception _e)
      {
        // Any exception here, such as one from a null Tournament, is logged and turned into false.
        Log.Exception(_e);
      }

      return false;
    }
    }
}
