/*
 * Prepares an outgoing cash transfer from one opened cashier session to another. Each full
 * constructor passes the sessions, denominations and optional reasons to
 * CashierTransferSendInternal. That method loads both opened sessions, stamps the date and checks
 * the send rules through RuleValidationsSend. DB_Insert later performs the transfer with
 * TransferCreditToCashierSession, using the stored kiosk settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application.Services;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Operations.Application.Interfaces.Operations;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class CashierTransferSend : CashierTransfer
  {
    #region "Constructors"

    public CashierTransferSend() : base(false)
    {
    }

    public CashierTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<Domain.DTO.CurrencyDenomination> FillAmounts) : base(false)
    { 
      // This transaction is used for reads and validation only and is never committed. The Boolean
      // result of the setup is discarded, so a failed setup leaves a partly filled object.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        CashierTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, _db_trx.SqlTransaction);      
      }
    }

    public CashierTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<Domain.DTO.CurrencyDenomination> FillAmounts, SqlTransaction SqlTransaction) : base(false)
    {
      CashierTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTransaction);                  
    }

    public CashierTransferSend(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<Domain.DTO.CurrencyDenomination> FillAmounts, SqlTransaction SqlTransaction, Boolean IsKioskTransfer, OperationCode KioskOperationCode, CASHIER_MOVEMENT KioskCashierMovement, Boolean IsKioskRedemptionTransfer=false, List<VoucherTerminalsRefillWithdrawReasonDto> Reasons = null) : base(IsKioskRedemptionTransfer)
    {
      // The kiosk fields are stored for DB_Insert to pass on; CashierTransferSendInternal does not
      // read them.
      this.IsKioskTransfer = IsKioskTransfer;
      this.KioskCashierMovement = KioskCashierMovement;
      this.KioskOperationCode = KioskOperationCode;

      CashierTransferSendInternal(IdSourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTransaction, Reasons);
    }

    #endregion

    #region "Public Methods"

    /// <summary>
    /// Concept description.
    /// </summary>
    /// <returns>string</returns>
    public static String Concept()
    {
      if ( Misc.IsGamingHallModeEnabled() )
      {
          return Resource.String("STR_GH_TRANSFER_OUTPUT");
      }
      return Resource.String("STR_TRANSFER_SEND_CONCEPT");  
    } // Concept

    #endregion

    #region "Private methods"

    /// <summary>
    /// Send Cashier Transfer to cashier session.
    /// </summary>
    /// <returns></returns>
    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      //Abstract method on base. If the method will be call in this class, the next code in necesary.

      if (!TransferCreditToCashierSession(this.SourceCashierSession, IdTargetCashierSession, FillAmounts, SqlTrx, null, this.IsKioskTransfer, KioskOperationCode, KioskCashierMovement, false))
      {
        // Returns false when TransferCreditToCashierSession fails. That call receives the source
        // session object, the target id, the denominations and the kiosk settings, all in the
        // caller's transaction.
        return false;
      }

      return true;
    }

    /// <summary>
    /// Validate the send rules of the transfer.
    /// </summary>
    /// <returns></returns>
    internal Boolean DB_Send()
    {
      // Runs the rule checks in a transaction of its own, which is not committed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_Send(_db_trx.SqlTransaction);
      }
    } // DB_Send

    internal Boolean DB_Send(SqlTransaction SqlTrx)
    {
      // Passes the denominations, the source session and the target id to RuleValidationsSend and
      // returns its result unchanged.
      return RuleValidationsSend (FillAmounts, SourceCashierSession, IdTargetCashierSession, SqlTrx);
    } // DB_Send

    internal Boolean CashierTransferSendInternal(Int64 IdSourceCashierSession, Int64 IdTargetCashierSession, List<Domain.DTO.CurrencyDenomination> FillAmounts, SqlTransaction SqlTrx, List<VoucherTerminalsRefillWithdrawReasonDto> Reasons = null)
    {
      try
      {
        this.IdSourceCashierSession = IdSourceCashierSession;
        this.IdTargetCashierSession = IdTargetCashierSession;
        this.FillAmounts            = FillAmounts;
        this.Reasons                = Reasons;
        // Both sessions must be open, and a lookup returning null stops with false before
        // validation. The source is checked first, so a bad target is reported only once the
        // source is valid.
        this.SourceCashierSession   = GetOpenedCashierSessionById(IdSourceCashierSession, SqlTrx);

        if (this.SourceCashierSession == null)
        {
          Log.Message("CashierTransferSendInternal(): Invalid source session.");
          return false;
        }

        this.TargetCashierSession = GetOpenedCashierSessionById(IdTargetCashierSession, SqlTrx);

        if (this.TargetCashierSession == null)
        {
          Log.Message("CashierTransferSendInternal(): Invalid target session.");
          return false;
        }

        // The source session's own user is recorded as authorising the send.
        this.SourceCashierSession.AuthorizedByUserId = SourceCashierSession.UserId;
        this.SourceCashierSession.AuthorizedByUserName = SourceCashierSession.UserName;

        // The date comes from WGDB.Now and is set before validation runs.
        this.Date = WGDB.Now;

        // A validation failure returns false. Any exception is logged and also ends in false.
        if (!DB_Send(SqlTrx))
        {
          Log.Message("CashierTransferSendInternal(): Error on save send on DataBase.");
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // CashierTransferSendInternal

    #endregion
    
  } // CashierTransferSend
}
