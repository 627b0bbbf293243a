//------------------------------------------------------------------------------
// 
//   Customers.cs
// 
//   DESCRIPTION: Wrapper to access the external service to detect if the client is in the blacklist
//                or to obtain expired documents of the client.
//                Also to connect with the Reception database to insert/update clients.
// 
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using WELVOLIA.Common;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WELVOLIA.Common.Exceptions;
using WELVOLIA.Common.Utilities.Extensions;
using WELVOLIA.CommonA;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Entrances.Entities;
using WELVOLIA.Common.Entrances.Entities.Persistence;
using WELVOLIA.Entrances.BlackList.Model;
using WELVOLIA.Entrances.BlackList.Model.DTO;
using WELVOLIA.Entrances.BlackList.Model.Interface;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Utilities;
using XmlSerializationHelper = WELVOLIA.Common.Utilities.XmlSerializationHelper;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Customers.Application.Common.Dto;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Domain.Dtos.BusinessLayer.Operations.AccountMovements.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.CommonA.Entities;
using Bralavia.Operations.Application.Controllers;


namespace WELVOLIA.Common.Entrances
{
  /// <summary>
  /// Static gateway for three jobs: blacklist checks, expired-document checks and reading or
  /// writing customer record details in the Reception database. A blacklist check builds a keyed
  /// dictionary from the customer's data and sends it as XML over HTTP to a running WCP service. It
  /// then checks the same data against the local BlackList and merges the hits from both sources.
  /// Results of the blacklist and expired-document checks go to at most one registered control and
  /// handler per kind, and are marshalled to that control's thread with BeginInvoke. Static fields
  /// hold the state shared by all callers: those registrations, the last WCP address tried and the
  /// tick of the last logged connection error. Database methods either open a DB_TRX and commit it
  /// themselves, or run in a SqlTransaction the caller passes in and must commit; the DB_ helpers
  /// log a failure and return false.
  /// </summary>
  public static class Customers
  {
    #region Read/Update Reception Customer Data
    /// <summary>
    /// General-parameter group read by SynchronizeCustomerRecords and
    /// NotSynchronizeCustomerRecordsTypes to find which detail types are excluded from upload.
    /// </summary>
    public const string GP_RECEPTION_GROUP = "Reception";

    public const string GP_EXPIRATION_DAYS = "Record.ExpirationDays";
    #endregion

    #region Constants
    /// <summary>
    /// Group under which SendRequest and SendRequestToAvailableWS look up the fixed service IP and
    /// the port; the port falls back to "7778" when its key is absent.
    /// </summary>
    public const string GP_BLACKLIST_SERVICE_GROUP = "BlackListService";

    public const string GP_BLACKLIST_SERVICE_IP = "WCP.FixedIP";
    public const string GP_BLACKLIST_SERVICE_PORT = "WCP.Port";
    #endregion // Constants

    /// <summary>
    /// Tick count of the last logged WebServiceConnectionException. CheckAccountInBlackList and
    /// RefreshBlackListCache log such an error only when more than ELAPSED_LOG_TICK has passed
    /// since this value, then reset it.
    /// </summary>
    private static int m_stats_log_tick = 0;
    /// <summary>
    /// 5 * 60 * 1000 = 300000 ms, the minimum gap between two logged connection errors.
    /// </summary>
    public const int ELAPSED_LOG_TICK = 5 * 60 * 1000; // 5 minutes

    private static readonly Object _lock = new Object();

    #region "Members"


    /// <summary>
    /// Address of the last WCP service tried by SendRequestToAvailableWS. SendRequest tries it
    /// first on later calls when no fixed IP is configured. It is written before each call, so
    /// after a full failed pass it holds the last address in the list.
    /// </summary>
    private static String m_last_active_IP;

    /// <summary>
    /// Control and handler that receive blacklist results. RegisterHandler sets them,
    /// RegisterHandler(null) or UnregisterHandlers clears them, and NotifyToRemoteBlackList reads
    /// them.
    /// </summary>
    private static Control m_remote_control_blacklist;
    private static BlackListResultHandler m_remote_handler_blacklist;

    /// <summary>
    /// Same pair for expired-document results, read by NotifyToRemoteExpiredDocuments.
    /// </summary>
    private static Control m_remote_control_expired_docs;
    private static ExpiredDocumentsResultHandler m_remote_handler_expired_docs;
    #endregion

    #region Private Methods

    #region Properties

    /// <summary>
    /// Built once, when the class is first used, and shared by every later call;
    /// UpdateScannedDocumentCashier inserts its CUSTOMER_UPDATE operation through it.
    /// </summary>
    private static Bralavia.Operations.Application.Controllers.Interfaces.IOperationsController operationsController = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

    /// <summary>
    /// Each access builds a new controller with a fresh logger lookup, so two uses in one method
    /// work on two different instances.
    /// </summary>
    private static ICustomersController _customersController
    {
      get
      {
        return new Bralavia.Customers.Application.Controllers.CustomersController(Log.GetLogger());
      }
    }

    /// <summary>
    /// Also rebuilt on every access; RegisterDocumentAccountMovement uses it twice, once for the
    /// accounts and once for the existing documents.
    /// </summary>
    private static ICustomerAccountsController _customerAccountsController
    {
      get
      {
        return new Bralavia.Customers.Application.Controllers.CustomerAccountsController(Log.GetLogger());
      }
    }


    /// <summary>
    /// Rebuilt on every access; gives the account-movement configuration that decides which
    /// document changes become movements.
    /// </summary>
    private static Bralavia.Accounts.Application.Controllers.Interfaces.IAccountMovementsController _accountMovementsController
    {
      get
      {
        return new Bralavia.Accounts.Application.Controllers.AccountMovementsController(Log.GetLogger());
      }
    }

    #endregion

    #region "Public Methods BlackList"


    #region Handlers

    /// <summary>
    /// Registers the control whose thread receives blacklist results and the delegate to call
    /// there. A null Handler clears both fields whatever Ctrl is, so it works as an unregister.
    /// Only one pair is kept, so a second registration replaces the first.
    /// </summary>
    public static void RegisterHandler(Control Ctrl, BlackListResultHandler Handler)
    {
      if (Handler == null)
      {
        m_remote_control_blacklist = null;
        m_remote_handler_blacklist = null;

        return;
      }

      m_remote_handler_blacklist = Handler;
      m_remote_control_blacklist = Ctrl;
    }

    /// <summary>
    /// Same rules as RegisterHandler for the expired-documents pair: null clears both fields, and a
    /// new registration replaces the old one.
    /// </summary>
    public static void RegisterHandlerExpiredDocuments(Control Ctrl, ExpiredDocumentsResultHandler Handler)
    {
      if (Handler == null)
      {
        m_remote_control_expired_docs = null;
        m_remote_handler_expired_docs = null;

        return;
      }

      m_remote_handler_expired_docs = Handler;
      m_remote_control_expired_docs = Ctrl;
    }

    #endregion

    #region NotifyToRemote
    /// <summary>
    /// One-argument overload, also used as the BeginInvoke target; it asks for the single error
    /// retry if delivery fails.
    /// </summary>
    private static void NotifyToRemoteBlackList(BlackListResultInfo Event)
    {
      NotifyToRemoteBlackList(Event, true);
    }
    //------------------------------------------------------------------------------
    // PURPOSE: Notify to remote
    // 
    //  PARAMS:
    //      - INPUT:
    //         - Event 
    // 
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES:
    //
    private static void NotifyToRemoteBlackList(BlackListResultInfo Event, Boolean NotifyError)
    {
      // Set when delivery throws, so that after logging one error event can take the place of the
      // lost result.
      Boolean _notify_error;

      _notify_error = false;

      try
      {
        Control _remote_control;
        BlackListResultHandler _remote_handler;

        // Both fields are copied to locals before the null checks, so a RegisterHandler or
        // UnregisterHandlers call made in between cannot leave a null delegate to invoke.
        _remote_control = m_remote_control_blacklist;
        _remote_handler = m_remote_handler_blacklist;

        // With no control or no handler nobody is listening, and the event is dropped without
        // logging.
        if (_remote_control == null)
        {

          return;
        }

        if (_remote_handler == null)
        {

          return;
        }

        // The form may be loaded asynchronously: invoke on the control's thread to avoid an "InvalidOperationException".
        if (_remote_control.InvokeRequired)
        {
          // Re-enters through the one-argument overload on the control's thread, so that call asks
          // for the error retry again. BeginInvoke returns at once, so a handler failure on the UI
          // thread is not caught by this catch.
          _remote_control.BeginInvoke(new BlackListResultHandler(NotifyToRemoteBlackList), Event);

          return;
        }

        _remote_handler(Event);
      }
      catch (Exception _ex)
      {
        Log.Error("Error notifying BlackList event");
        Log.Exception(_ex);

        _notify_error = true;

      }

      // The retry passes NotifyError false, so a handler that also throws on the error event is
      // logged once more and not retried; this stops the recursion.
      if (_notify_error && NotifyError)
      {
        // The error event carries Processing false and Error true, so listeners stop waiting and
        // show a failure.
        NotifyToRemoteBlackList(new BlackListResultInfo { Processing = false, AccountId = -1, Error = true }, false);
      }

    }
    #endregion // NotifyToRemote

    #region NotifyToRemoteExpiredDocuments
    /// <summary>
    /// Routes results the same way as NotifyToRemoteBlackList, but any exception is swallowed with
    /// no log and no error event.
    /// </summary>
    private static void NotifyToRemoteExpiredDocuments(ExpiredDocumentsResultInfo Event)
    {
      try
      {
        Control _remote_control;
        ExpiredDocumentsResultHandler _remote_handler;

        _remote_control = m_remote_control_expired_docs;
        _remote_handler = m_remote_handler_expired_docs;

        if (_remote_control == null)
        {

          return;
        }

        if (_remote_handler == null)
        {

          return;
        }

        // The form may be loaded asynchronously: invoke on the control's thread to avoid an "InvalidOperationException".
        if (_remote_control.InvokeRequired)
        {
          // Marshals to the control's thread; the re-entered call then finds InvokeRequired false
          // and calls the handler directly.
          _remote_control.BeginInvoke(new ExpiredDocumentsResultHandler(NotifyToRemoteExpiredDocuments), Event);

          return;
        }

        _remote_handler(Event);
      }
      catch { }

    }
    #endregion // NotifyToRemote

    #region AddToBlacklist


    //------------------------------------------------------------------------------
    // PURPOSE: Add a client to the Account BlackList
    //
    //  PARAMS:
    //      - INPUT:
    //         - CardInfo: Client with an account number
    //         - SessionInfo
    //         - InclusionDate
    //         - Reason
    //         - ReasonDescription
    //         - ListId
    //
    //      - OUTPUT:
    //
    // RETURNS: None
    //
    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, String ReasonDescription)
    {
      // Delegates with no list id; DB_InsertBlackListInternal stores that as SQL NULL.
      AddToBlacklist(CardInfo, SessionInfo, InclusionDate, Reason, null, ReasonDescription);
    } // AddToBlacklist


    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, Int32? ListId, String ReasonDescription)
    {
      // When Reception is disabled the call returns without touching the database and without
      // raising an error.
      if (!WELVOLIA.CommonA.Misc.IsReceptionEnabled())
      {
        return;
      }

      try
      {
        // Owns the transaction. The internal blacklist row and the account movement are committed
        // together; if either step throws, Commit is skipped and the transaction is disposed.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          AddToBlacklist(CardInfo, SessionInfo, InclusionDate, Reason, ReasonDescription, ListId, _db_trx.SqlTransaction);
          _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("AddToBlacklist: There was an error.");
        Log.Exception(_ex);
        // Rethrown after logging so the caller sees the failure; the inner overload has already
        // logged the same exception.
        throw;
      }
    } // AddToBlacklist

    //------------------------------------------------------------------------------
    // PURPOSE: Add a client to the Account BlackList
    //
    //  PARAMS:
    //      - INPUT:
    //         - CardInfo: Client with an account number
    //         - SessionInfo
    //         - InclusionDate
    //         - Reason
    //         - ReasonDescription
    //         - SqlTransaction
    //
    //      - OUTPUT: None
    //
    //
    // RETURNS: None
    //
    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, String ReasonDescription, SqlTransaction SqlTransaction)
    {
      AddToBlacklist(CardInfo, SessionInfo, InclusionDate, Reason, ReasonDescription, null, SqlTransaction);
    } // AddToBlacklist

    /// <summary>
    /// Runs inside the caller's transaction and does not commit; the caller must commit both the
    /// insert and the movement.
    /// </summary>
    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, String ReasonDescription, Int32? ListId, SqlTransaction SqlTransaction)
    {
      // The same Reception check as the owning overload, so callers that pass their own
      // transaction are gated too.
      if (!WELVOLIA.CommonA.Misc.IsReceptionEnabled())
      {
        return;
      }


      try
      {
        BlackListInternal _black_list_info;
        AccountMovementsTable AccountMov;

        // Reason is narrowed to Int16 because DB_InsertBlackListInternal writes it as SmallInt.
        _black_list_info = new BlackListInternal
        {
          AccountId = CardInfo.AccountId,
          InclusionDate = InclusionDate,
          Reason = (Int16)Reason,
          ReasonDescription = ReasonDescription,
          ListId = ListId,
        };


        // A false from the insert becomes an exception, so a caller that owns the transaction
        // skips its Commit.
        if (!DB_InsertBlackListInternal(_black_list_info, SqlTransaction))
        {
          throw new Exception("DB_InsertBlackListInternal: Can't insert blacklist internal");
        }

        AccountMov = new AccountMovementsTable(SessionInfo);
        // CurrentBalance is passed as both the initial and the final balance with zeros between,
        // so the Blacklisted movement records the event without moving money. The reason text is
        // its description.
        AccountMov.Add(0, CardInfo.AccountId, MovementType.Blacklisted, CardInfo.CurrentBalance, 0, 0, CardInfo.CurrentBalance, ReasonDescription);

        // A failed Save throws, so the inserted blacklist row is not committed on its own by a
        // DB_TRX caller.
        if (!AccountMov.Save(SqlTransaction))
        {
          throw new Exception("DB_InsertBlackListInternal: Can't save account movement blacklist internal");
        }
      }
      catch (Exception _ex)
      {
        Log.Error("AddToBlacklist: There was an error.");
        Log.Exception(_ex);
        throw;
      }
    } // AddToBlacklist
    #endregion // AddToBlacklist

    #region RemoveFromBlacklist

    //------------------------------------------------------------------------------
    // PURPOSE: Remove a client from the BlackList
    //
    //  PARAMS:
    //      - INPUT:
    //         - CardInfo: The client to remove
    //         - SessionInfo: Session in which this operation is performed
    //
    //      - OUTPUT:
    //
    // RETURNS: None
    //
    //   NOTES:
    //

    public static void RemoveFromBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo)
    {

      // No IsReceptionEnabled check here: removal runs whatever that setting is.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Delete and movement share this transaction and are committed together only when both
          // succeed.
          RemoveFromBlacklist(CardInfo, SessionInfo, _db_trx.SqlTransaction);
          _db_trx.Commit();
        }

      }
      catch (Exception _ex)
      {
        Log.Error("RemoveFromBlacklist: There was an error removing client form Blacklist");
        Log.Exception(_ex);
        throw;
      }
    } // RemoveFromBlacklist


    /// <summary>
    /// Deletes every internal blacklist row for the account, then adds a NoBlacklisted movement
    /// with an empty description, all in the caller's transaction and without committing.
    /// </summary>
    public static void RemoveFromBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, SqlTransaction SqlTransaction)
    {
      try
      {
        // Deleting zero rows still counts as success, because DB_RemoveFromBlackListInternal
        // returns false only on an exception; a movement is logged even for an account that was
        // not listed.
        if (!DB_RemoveFromBlackListInternal(CardInfo.AccountId, SqlTransaction))
        {
          throw new Exception("DB_RemoveFromBlackListInternal: Can't remove account from internal blacklist");
        }

        AccountMovementsTable AccountMov;

        AccountMov = new AccountMovementsTable(SessionInfo);
        AccountMov.Add(0, CardInfo.AccountId, MovementType.NoBlacklisted, CardInfo.CurrentBalance, 0, 0, CardInfo.CurrentBalance, "");

        if (!AccountMov.Save(SqlTransaction))
        {
          throw new Exception("DB_RemoveFromBlackListInternal: Can't save account movement not blacklist internal");
        }
      }
      catch (Exception _ex)
      {
        Log.Error("RemoveFromBlacklist: There was an error removing client form Blacklist");
        Log.Exception(_ex);
        throw;
      }
    } // RemoveFromBlacklist
    #endregion // RemoveFromBlacklist

    #region UpdateRecordExpiration

    //------------------------------------------------------------------------------
    // PURPOSE: Update document expiration in the Customer Record for an specified client number
    //
    //  PARAMS:
    //      - INPUT:
    //         - CustomerId: customer id
    //         - Expiration: new document date
    //
    //      - OUTPUT:
    //
    // RETURNS: Updated Expiration
    public static DateTime? UpdateRecordExpiration(Int64 CustomerId, DateTime expiration)
    {
      DateTime _expiration;

      try
      {
        // The record lookup and the update share one transaction, which is committed only after
        // the update succeeds.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          //Get recordId
          ResponseDto<RecordDto> _data_out = _customersController.CustomersBusinessLogic.GetRecordByCustomer(CustomerId, _db_trx.SqlTransaction);
          // A failed lookup throws; the catch turns it into a null result and nothing is
          // committed.
          if (!_data_out.Success)
          {
            throw new Exception("Customers --> UpdateRecordExpiration() --> GetRecordByCustomer operation was not successful.");
          }

          // If DataOut is null, reading RecordId below throws, and the method returns null through
          // the catch.
          RecordDto _record = _data_out.DataOut;

          // The date stored and returned is the one GetDefaultExpirationDate derives from the
          // input, not the input itself.
          _expiration = Bralavia.CommonExtended.CashierInfo.GetDefaultExpirationDate(expiration);

          // A false here returns null from inside the using block, so the transaction is disposed
          // without Commit.
          if (!DB_UpdateRecordExpiration(_record.RecordId, _expiration, _db_trx.SqlTransaction))
          {
            return null;
          }
          _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateRecordExpiration: There was an error updating record expiration.");
        Log.Exception(_ex);

        return null;
      }

      // Reached only after Commit; the caller gets the derived date that was stored.
      return _expiration;

    }  // UpdateRecordExpiration

    #endregion // UpdateRecordExpiration

    #region UpdateAgreement

    //------------------------------------------------------------------------------
    // PURPOSE: Update Agreement in the Customer Record for an specified client number
    //
    //  PARAMS:
    //      - INPUT:
    //         - AccountId: customer Account
    //         - Data: new Data
    //
    //      - OUTPUT:
    //
    // RETURNS: True updated, false OR exception not updated
    public static bool UpdateAgreement(Int64 AccountId, String Data, SqlTransaction SqlTrx)
    {
      // Runs in the caller's transaction and does not commit. Every failure, including a thrown
      // lookup, is logged and returns false.
      try
      {
        //Get recordId

        ResponseDto<RecordDto> _data_out = _customersController.CustomersBusinessLogic.GetRecordByCustomer(AccountId, SqlTrx);
        if (!_data_out.Success)
        {
          throw new Exception("Customers --> UpdateAgreement() --> GetRecordByCustomer operation was not successful.");
        }

        RecordDto _record = _data_out.DataOut;

        // A missing record returns false; no agreement detail is created.
        if (_record != null)
        {
          // The UPDATE only changes existing rows. A record with no agreement detail yet affects
          // zero rows and yields false.
          return DB_UpdateAgreement(_record.RecordId, Data, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT, SqlTrx);
        }

        return false;
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateAgreement: There was an error updating record");
        Log.Exception(_ex);

        return false;
      }

    }  // UpdateAgreement

    //------------------------------------------------------------------------------
    // PURPOSE: Update the data of the record details of a type for a customer record
    //
    //  PARAMS:
    //      - INPUT:
    //         - CustomerRecordId
    //         - Data: new Data
    //         - Type
    //         - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS: True if any row was updated, false otherwise
    private static Boolean DB_UpdateAgreement(Int64 CustomerRecordId, String Data, ENUM_TYPE_DETAIL Type, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE CUSTOMER_RECORD_DETAILS");
      _sb.AppendLine("     SET  CURD_DATA = @pData");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  AND CURD_TYPE = @pType");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = Data;
          _sql_cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;

          // True when at least one row matched both the record id and the detail type; zero rows
          // updated gives false.
          return _sql_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateAgreement: There was an error updating record");
        Log.Exception(_ex);

        return false;
      }
    } // DB_UpdateAgreement

    #endregion // UpdateAgreement

    #region DeleteAgreement

    //------------------------------------------------------------------------------
    // PURPOSE: Delete Agreement in the Customer Record for an specified client number
    //
    //  PARAMS:
    //      - INPUT:
    //         - AccountId: customer Account
    //
    //      - OUTPUT:
    //
    // RETURNS: True updated, false OR exception not updated
    public static bool DeleteAgreement(Int64 AccountId, SqlTransaction SqlTrx)
    {
      // Runs in the caller's transaction and does not commit. There is no try here, so an
      // exception from the lookup or the controller reaches the caller.
      ResponseDto<RecordDto> _data_out = _customersController.CustomersBusinessLogic.GetRecordByCustomer(AccountId, SqlTrx);

      // A failed lookup or a missing record returns false with nothing deleted.
      if (!_data_out.Success || _data_out.DataOut == null)
      {
        return false;
      }



      // Gives true even when no agreement row existed, because the delete helper fails only on an
      // exception.
      if (!DB_DeleteRecordDetailsByRecordIdAndType(_data_out.DataOut.RecordId, ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT, SqlTrx))
      {
        return false;
      }

      return true;

    }


    #endregion

    #region CustomerRecord/RecordDetail

    //------------------------------------------------------------------------------
    // PURPOSE: Create Customer Record Detail with data
    //
    //  PARAMS:
    //      - INPUT:
    //         - Type
    //         - Data
    //         - Image
    //         - DocumentExpiration
    //
    //      - OUTPUT:
    //
    // RETURNS: Customer Record Detail Create with input data
    private static CustomerRecordDetailDto NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, String Data, Byte[] Image, DateTime? DocumentExpiration = null)
    {
      // Created is stamped from WGDB.Now and Deleted starts false; the caller supplies everything
      // else.
      return new CustomerRecordDetailDto
      {
        Created = WGDB.Now,
        Data = Data,
        Image = Image,
        Deleted = false,
        Expiration = DocumentExpiration,
        Type = Type,
      };
    } // NewCustomerRecordDetail

    /// <summary>
    /// The Int32 overload casts the raw number to ENUM_TYPE_DETAIL without a range check, so any
    /// number is accepted.
    /// </summary>
    private static CustomerRecordDetailDto NewCustomerRecordDetail(Int32 Type, String Data, Byte[] Image, DateTime? DocumentExpiration = null)
    {
      return new CustomerRecordDetailDto
      {
        Created = WGDB.Now,
        Data = Data,
        Image = Image,
        Deleted = false,
        Expiration = DocumentExpiration,
        Type = (ENUM_TYPE_DETAIL)Type,
      };
    } // NewCustomerRecordDetail


    private static CustomerRecordDetailDto NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, CustomerScannedDocument ScannedDocument)
    {
      // The whole scanned document is serialized to XML as Data, and its image, PDF, expiration,
      // issue data and number are also copied to their own fields.
      return new CustomerRecordDetailDto
      {
        Created = WGDB.Now,
        Data = XmlSerializationHelper.Serialize(ScannedDocument),
        Image = ScannedDocument.Image,
        Pdf = ScannedDocument.Pdf,
        Deleted = false,
        Expiration = ScannedDocument.Expiration,
        Type = Type,
        IssuedCountryId = ScannedDocument.IssuedCountryId,
        IssuedStateId = ScannedDocument.IssuedStateId,
        IssuedDate = ScannedDocument.IssuedDate,
        VerifiedDate = ScannedDocument.VerifiedDate,
        DocumentNumber = ScannedDocument.DocumentNumber,
      };
    } // NewCustomerRecordDetail

    //------------------------------------------------------------------------------
    // PURPOSE: Create Customer Record Detail with data
    //
    //  PARAMS:
    //      - INPUT:
    //         - Type
    //         - Data
    //         - DocumentExpiration
    //
    //      - OUTPUT:
    //
    // RETURNS: Customer Record Detail Create with input data
    private static CustomerRecordDetailDto NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, String Data, DateTime? DocumentExpiration = null)
    {
      // Shorthand that builds a detail with no image.
      return NewCustomerRecordDetail(Type, Data, null, DocumentExpiration);
    } // NewCustomerRecordDetail

    private static CustomerRecordDetailDto NewCustomerRecordDetail(Int32 Type, String Data, DateTime? DocumentExpiration = null)
    {
      // Int32 form of the same shorthand; the cast happens in the overload it calls.
      return NewCustomerRecordDetail(Type, Data, null, DocumentExpiration);
    } // NewCustomerRecordDetail


    private static AccountsReceptionDto BuildAccountsReception(CustomerRecord Record, List<CustomerRecordDetail> RecordDetails)
    {
      // Builds one AccountsReceptionDto from a record and its detail rows: record fields are
      // copied directly, and each detail's Type picks the DTO member its Data fills.
      AccountsReceptionDto _account = new AccountsReceptionDto
      {
        AccountId = Record.CustomerId,
        RecordExpiration = Record.Expiration,
        CreationDate = Record.Created,
        MergeCustomer1 = Record.MergeCustomer1,
        MergeCustomer2 = Record.MergeCustomer2,
        HiddenDataAccountId = Record.HiddenDataAccountId,
      };

      // The DTO is created just above, so the Clear branches run only if its constructor already
      // fills these dictionaries; both paths leave them empty.
      if (_account.DocumentTypes == null)
      {
        _account.DocumentTypes = new Dictionary<int, string>();
      }
      else
      {
        _account.DocumentTypes.Clear();
      }

      if (_account.CustomerPreference == null)
      {
        _account.CustomerPreference = new Dictionary<long, string>();
      }
      else
      {
        _account.CustomerPreference.Clear();
      }


      // Details are applied in list order. For single-valued types a later detail overwrites an
      // earlier one, while addresses, scanned documents and preferences accumulate.
      foreach (CustomerRecordDetail _rd in RecordDetails)
      {
        // Details with null or empty Data are skipped, including scanned documents and agreements.
        if (string.IsNullOrEmpty(_rd.Data))
        {
          continue;
        }

        switch (_rd.Type)
        {
          // This type is recognized but nothing is taken from it.
          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COMPANYB:
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_BIRTHDATE:
            DateTime _dtBirthDate;
            // Birth dates are stored as the eight digits yyyyMMdd in the invariant culture; any
            // other text leaves BirthDate unchanged.
            if (!DateTime.TryParseExact(_rd.Data, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out _dtBirthDate))
            {
              break;
            }
            _account.BirthDate = _dtBirthDate;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COMMENTS:
            _account.Comments = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COUNTRY:
            int _country;
            // Numeric details such as country, document type, gender and nationality are kept only
            // when the text parses as Int32; otherwise the DTO keeps its previous value.
            if (!Int32.TryParse(_rd.Data, out _country))
            {
              break;
            }
            _account.Country = _country;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT:
            _account.Document = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT_TYPE:
            int _idTypeDocument;
            if (!Int32.TryParse(_rd.Data, out _idTypeDocument))
            {
              break;
            }
            _account.DocumentType = _idTypeDocument;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_EMAIL_1:
            _account.Contact.Email = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME1:
            _account.FirstName = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME2:
            _account.FirstSurname = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_2:
            _account.Contact.SecondTelephone = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_GENDER:
            int _idGender;
            if (!Int32.TryParse(_rd.Data, out _idGender))
            {
              break;
            }
            _account.Gender = _idGender;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NATIONALITY:
            int _nationality;
            if (!Int32.TryParse(_rd.Data, out _nationality))
            {
              break;
            }
            _account.Nacionality = _nationality;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME3:
            _account.SecondName = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME4:
            _account.SecondSurname = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_1:
            _account.Contact.FirstTelephone = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_TWITTER:
            _account.Contact.Twitter = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_FACEBOOK:
            _account.Contact.Facebook = _rd.Data;
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT:
            // Any non-empty agreement detail marks the agreement accepted. Its text is read as
            // twelve digits yyyyMMddHHmm; text that does not parse still counts as accepted, with
            // DateTime.MinValue as the date.
            _account.AceptedAgreement = true;
            DateTime _dmyAgreement;
            if (DateTime.TryParseExact(_rd.Data, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out _dmyAgreement))
            {
              _account.AceptedAgreementDate = _dmyAgreement;
            }
            else
            {
              _account.AceptedAgreementDate = DateTime.MinValue;
            }
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_ADDRESS:
            try
            {
              // Malformed address XML is logged and skipped, and the loop goes on with the next
              // detail.
              _account.Addresses.Add(XmlSerializationHelper.Deserialize<CustomerAddressDto>(_rd.Data));
            }
            catch (Exception _ex)
            {
              Log.Error(string.Format("BuildAccountsReception: There was an error trying to Deserialize Data: {0}", _rd.Data));
              Log.Exception(_ex);
            }
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT:

            try
            {
              CustomerScannedDocumentDto _document = XmlSerializationHelper.Deserialize<CustomerScannedDocumentDto>(_rd.Data);

              // Expiration and image are taken from the detail row and override anything the XML
              // held.
              _document.Expiration = _rd.Expiration;
              _document.Image = _rd.Image;

              _account.ScannedDocuments.Add(_document);
            }
            catch (Exception _ex)
            {
              Log.Error(string.Format("BuildAccountsReception: There was an error trying to Deserialize Data: {0}", _rd.Data));
              Log.Exception(_ex);
            }
            break;

          case ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_CUSTOMER_PREFERENCE:

            try
            {
              SelectedCustomerPreferences _preferences = new SelectedCustomerPreferences();

              // Deserialization reports failure by returning false, in which case nothing is
              // added. Add throws on a key already present from an earlier preference detail; the
              // catch logs it and the rest of that detail's preferences are dropped.
              if (_preferences.Deserialization(_rd.Data))
              {
                foreach (KeyValuePair<long, string> _selected in _preferences.SelectedForCustomer)
                {
                  _account.CustomerPreference.Add(_selected.Key, _selected.Value);
                }
              }
            }
            catch (Exception _ex)
            {
              Log.Error(string.Format("BuildAccountsReception: There was an error trying to Deserialize CustomerPreference Data: {0}", _rd.Data));
              Log.Exception(_ex);
            }
            break;

          default:
            // Types 6000 to 6999 hold per-type document numbers keyed by their offset: type 6003
            // is stored under key 3, and a later detail with the same key replaces the earlier
            // value. Any other unmatched type is ignored.
            if ((int)_rd.Type > 5999 &&
                (int)_rd.Type < 7000)
            {
              //Document Types from 6000 to 6999
              int _index = (int)_rd.Type - 6000;
              if (_account.DocumentTypes.ContainsKey(_index))
              {
                _account.DocumentTypes[_index] = _rd.Data;
              }
              else
              {
                _account.DocumentTypes.Add(_index, _rd.Data);
              }
            }
            break;
        }
      }

      return _account;
    } //BuildAccountsReception

    /// <summary>
    /// Returns null when deserialization throws; the exception is not logged.
    /// </summary>
    public static CustomerAddress GetCustomerAddress(String Data)
    {
      try
      {
        return XmlSerializationHelper.Deserialize<CustomerAddress>(Data);
      }
      catch (Exception _ex)
      {
        return null;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Update ScannedDocuments in cashier
    //
    //  PARAMS:
    //      - INPUT:
    //         - Document
    //
    //      - OUTPUT:
    //
    // RETURNS: True if it was successful, false is there was an error
    public static bool UpdateScannedDocumentCashier(CustomerScannedDocumentDto document, DocumentScanning oldDocument)
    {
      // Takes the cashier session info, then overrides it: no authorizing user, terminal 0,
      // session 0 and the machine name as terminal name. The movements are therefore tied to this
      // machine, not to an open cashier session.
      CashierSessionInfo _cashierInfo = CommonCashierInformation.CashierSessionInfo();
      Int64 operationId = 0;
      _cashierInfo.AuthorizedByUserName = String.Empty;
      _cashierInfo.TerminalId = 0;
      _cashierInfo.TerminalName = Environment.MachineName;
      _cashierInfo.CashierSessionId = 0;
      AccountMovementsTable _account_movements_table;
      CardData _account = new CardData();
      
      // Loaded outside the transaction; the movements use this card's CurrentBalance as both their
      // initial and final balance.
      CardData.DB_CardGetAllData(document.CustomerId, _account);

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Inserts a CUSTOMER_UPDATE operation for the customer; every movement added later carries
        // its id.
        InsertOperationRequestDto _insert_operation_request_dto = CommonOperationsFactory.Create(0).Create(OperationCode.CUSTOMER_UPDATE, document.CustomerId, 0, 0, 0, 0, 0, 0, 0, String.Empty);
        ResponseDto<long> _response =  operationsController.OperationsBusinessLogic.InsertOperation(_insert_operation_request_dto, _db_trx.SqlTransaction);
        operationId = _response.DataOut;

        // If the insert failed, the method returns false and the transaction is disposed without
        // Commit.
        if (!_response.Success)
        {
          Log.Error("Customers.UpdateScannedDocumentCashier.DB_InsertOperation. Card not updated. Card: " + document.CustomerId);
          return false;
        }

        // Movements are written only when this site is not the MultiSite center. The commit is
        // done inside RegisterDocumentAccountMovement, on this same DB_TRX.
        if (!GeneralParam.GetBoolean("MultiSite", "IsCenter"))
        {
          _account_movements_table = new AccountMovementsTable(_cashierInfo);
          RegisterDocumentAccountMovement(document, oldDocument, _account_movements_table, operationId, _account, _db_trx);
        }
      }
      
      // True once the operation insert succeeded; failures inside RegisterDocumentAccountMovement
      // are only logged there and do not change this result.
      return true;
    }

    /// <summary>
    /// Compares the new scanned document with the old one for each configured movement parameter.
    /// It adds one AccountDocumentUpdate movement per changed parameter plus a header row, saves
    /// them and commits DbTrx. Each failure is logged and ends the method before Commit, and the
    /// outer catch keeps any exception from reaching the caller.
    /// </summary>
    private static void RegisterDocumentAccountMovement(CustomerScannedDocumentDto Document, DocumentScanning OldDocument, AccountMovementsTable AccountMovementsTable, Int64 OperationId, CardData Card, DB_TRX DbTrx, Boolean isExternalSource = false)
    {
      try
      {
        List<AccountMovementConfigurationDto> _account_mov_configs = new List<AccountMovementConfigurationDto>();

        ResponseDto<IList<AccountMovementConfigurationDto>> _data_out_mov_config = _accountMovementsController.AccountMovementsBusinessLogic.GetAccountMovementConfiguration(true, DbTrx.SqlTransaction);
        // With no movement configuration there is nothing to compare; the method returns without
        // committing.
        if (_data_out_mov_config.DataOut == null)
        {
          return;
        }
        foreach (AccountMovementConfigurationDto _item in _data_out_mov_config.DataOut)
        {
          _account_mov_configs.Add(_item);
        }

        ResponseDto<IList<CustomerAccountDto>> output = _customerAccountsController.CustomerAccountsBusinessLogic.
          GetCustomerAccounts(Document.CustomerId, null, 1, null, DbTrx.SqlTransaction);

        // Without the customer's account no movement can be keyed, so the method logs and returns
        // without committing.
        if (!output.Success)
        {
          Log.Error(string.Format("Customers.UpdateScannedDocument. Unable to get AccountId by CustomerId. CustomerId: {0}"
            , Document.CustomerId));
          return;
        }

        IList<CustomerAccountDto> _data_out = output.DataOut;
        if (_data_out.Count == 0)
        {
          Log.Error(string.Format("Customers.UpdateScannedDocument. AccountId by CustomerId not found. CustomerId: {0}"
            , Document.CustomerId));
          return;
        }

        // When the customer has several accounts, only the first one returned gets the movements.
        Int64 _accountId = _data_out[0].AccountId;

        // The account's existing detail rows give the old value for document-number parameters.
        ResponseDto<IList<ExistingAccountDocumentsDto>> _data_out_customer_record_details = _customerAccountsController.CustomerAccountsBusinessLogic.
          GetExistingAccountDocuments(_accountId, false, DbTrx.SqlTransaction);
        if (!_data_out_customer_record_details.Success)
        {
          Log.Error(string.Format("Customers.UpdateScannedDocument. Unable to get existing documents from table 'CUSTOMER_RECORD_DETAILS'. AccountId: {0}. CustomerId: {1}"
            , _accountId, Document.CustomerId));
          return;
        }

        IList<ExistingAccountDocumentsDto> _existing_document = _data_out_customer_record_details.DataOut;

        // Counts the detail movements added; the table is saved only when this is above zero.
        Int32 _operations_added = 0;

        Boolean _existe;
        String _as_document;
        // Only configuration entries for this document's type are compared. A type with no entries
        // adds just the header row, which is then not saved.
        foreach (AccountMovementConfigurationDto _amp_to_map in _account_mov_configs.FindAll(x => x.DocumentId == Document.DocumentTypeId))
        {
          try
          {
            String _str_data_old = String.Empty;
            String _str_data_new = String.Empty;

            // Entries in the "Documents" group compare the stored data of the first detail of the
            // same type with the new document number; a missing detail counts as an empty old
            // value.
            if (_amp_to_map.GroupDescription == "Documents") //Customer documents
            {
              _existe = false;
              _as_document = "";
              foreach (ExistingAccountDocumentsDto doc in _existing_document)
              {
                if (doc.CurdType == _amp_to_map.DocumentId)
                {
                  _existe = true;
                  _as_document = doc.CurdData;
                  break;
                }
              }

              _str_data_old = _existe ? _as_document : string.Empty;
              _str_data_new = Document.DocumentNumber;
            }
            else //AccountHolder information
            {
              // Other entries are chosen by a substring of ParamaterName: "Expiration Date"
              // compares expirations, and "Image" compares the image and issue data. Any other
              // name leaves both strings empty, so no movement is added.
              if (_amp_to_map.ParamaterName.Contains("Expiration Date"))
              {
                // A null OldDocument is replaced by an empty one, so a first scan is compared
                // against default values.
                if (OldDocument == null) { OldDocument = new DocumentScanning(); }
                if (OldDocument.ExpirationDate != Document.Expiration)
                {
                  _str_data_old = OldDocument.ExpirationDate != null ? OldDocument.ExpirationDate.ToString() : string.Empty;
                  _str_data_new = Document.Expiration != null ? Document.Expiration.ToString() : string.Empty;
                }
              }
              else if (_amp_to_map.ParamaterName.Contains("Image")) // Update document image.
              {
                Boolean _isNew = true;
                List<String> _messages = new List<String>();

                //Check if new
                if(Document.Image == null) { Document.Image = new byte[0]; }
                // Null images become empty arrays so their lengths can be compared; Document.Image
                // is also replaced on the caller's object.
                if (OldDocument == null) { OldDocument = new DocumentScanning(); }
                if (OldDocument.Image == null) { OldDocument.Image = new byte[0]; }

                // An image added (old empty, new not) or removed (old set, new empty) gives a
                // single new-or-deleted text and skips the field checks below.
                if (OldDocument.Image.Length == 0 && Document.Image.Length != 0)
                {
                  _isNew = false;
                  _str_data_new = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_NEW");
                }
                // Check if deleted
                else if (OldDocument.Image.Length != 0 && Document.Image.Length == 0)
                {
                  _isNew = false;
                  _str_data_new = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_DELETED");
                }
                else if(!ByteArraysAreEqual(Document.Image, OldDocument.Image))
                {
                  _messages.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_SCANNED_IMAGE"));
                }

                // Check if other data was updated.
                if(_isNew)
                {
                  // Each of country, state, issue date and verified date that differs adds its own
                  // part to the list.
                  if (OldDocument.CountryId != Document.IssuedCountryId)
                  {
                    _messages.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_COUNTRY"));
                  }

                  if(OldDocument.StateId != Document.IssuedStateId)
                  {
                    _messages.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_STATE"));
                  }

                  if(OldDocument.IssueDate != Document.IssuedDate)
                  {
                    _messages.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_ISSUE_DATE"));
                  }

                  if(OldDocument.VerifiedDate != Document.VerifiedDate)
                  {
                    _messages.Add(Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED_VERIFIED_DATE"));
                  }

                  if (_messages.Count > 0)
                  {
                    // The parts are joined after the UPDATED text: a changed image and state give
                    // that text, a space, then the two part texts joined with ", ".
                    _str_data_new = Resource.String("STR_ACCOUNT_MOVEMENTS_SCANNED_DOCUMENT_UPDATED") + " " + String.Join(", ", _messages.ToArray());
                  }
                }
              }
            }

            // A movement is added only when old and new texts differ, and never when
            // isExternalSource is true. Empty texts are passed as null.
            if (_str_data_old != _str_data_new && !isExternalSource)
            {
              if (!AccountMovementsTable.Add(OperationId,
                                        _accountId,
                                        MovementType.AccountDocumentUpdate,
                                        Card.CurrentBalance,
                                        0,
                                        0,
                                        Card.CurrentBalance,
                                        String.IsNullOrEmpty(_str_data_old) ? null : _str_data_old,
                                        String.IsNullOrEmpty(_str_data_new) ? null : _str_data_new,
                                        _amp_to_map.MovementTypeUpdate))
              {
                Log.Error(string.Format("Customers.DB_UpdateDataCard.AccountMovement.Add. Card not updated. Parameter: {0}. AccountId: {1}. CustomerId: {2}"
                  , _amp_to_map.ParamaterName, _accountId, Document.CustomerId));
                // A failed Add stops the method before Save, so nothing is committed.
                return;
              }
              _operations_added++;
            }
          }
          catch (Exception ex)
          {
            Log.Error(string.Format("Customers.DB_UpdateDataCard. Error while comparing documents. Please, check if the data returned by the Stored Procedure 'SP_AccountMovementsProperties' is correct. Parameter: {0}. AccountId: {1}. CustomerId: {2}. Exception: {3}"
                , _amp_to_map.ParamaterName, _accountId, Document.CustomerId, ex.Message));

            // One failing entry stops the whole comparison; earlier movements are neither saved
            // nor committed.
            return;
          }
        }

        // Movements header
        if (!AccountMovementsTable.Add(OperationId, _accountId, MovementType.AccountDocumentUpdate, 0, 0, 0, 0))
        {
          Log.Error(string.Format("Customers.UpdateScannedDocument.AccountMovement.Add. Error while adding header row. Card not created. AccountId: {0}. CustomerId: {1}", _accountId, Document.CustomerId));     
          return;
        }

        // The header row is added in every run that reaches this point, but the table is saved
        // only when at least one detail movement was added. Commit runs either way and also
        // commits the operation the caller inserted.
        if (_operations_added > 0 && !AccountMovementsTable.Save(DbTrx.SqlTransaction))
        {
          Log.Error("Customers.DB_UpdateDataCard.AccountMovement.Save. Card not updated. CustomerId: " + Document.CustomerId);
          return;
        }
        DbTrx.Commit();
      }
      catch (Exception ex)
      {
        Log.Error("Customers.DB_UpdateDataCard - Other error, see details. Card not updated. CustomerId: " + Document.CustomerId + ". Exception: " + ex.Message);
      }

    }

    /// <summary>
    /// Compares element by element; arrays of different lengths differ at once. Both arrays must be
    /// non-null, and the caller replaces nulls with empty arrays first.
    /// </summary>
    private static bool ByteArraysAreEqual(byte[] array1, byte[] array2)
    {
      if (array1.Length != array2.Length) return false;

      for (int i = 0; i < array1.Length; i++) if (array1[i] != array2[i]) return false;

      return true;
    }

    #endregion

    #region AccountDocumentType

    /// <summary>
    /// Owns the transaction. A false from the update returns before Commit, and an exception is
    /// logged and returns false.
    /// </summary>
    public static bool UpdateDefaultDocumentType(long AccountId, long RecordId, int DocumentType, string DocumentNumber)
    {

      try
      {

        using (DB_TRX _db_trx = new DB_TRX())
        {

          // The helper reports true if any of its four UPDATE statements changed a row.
          if (!DB_UpdateDocumentTypeRecordDetails(AccountId, RecordId, DocumentType, DocumentNumber, _db_trx.SqlTransaction)) { return false; }

          _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateDocumentType: There was an error updating document type.");
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    //------------------------------------------------------------------------------

    // PURPOSE: Checks whether the customer record or any of its active details has expired
    //          and sets the result on the notification object.

    public static void CheckCustomerHasExpiredDocuments(long CustomerId)
    {
      try
      {
        // Listeners are first told the check is running. Each later path sends one more
        // notification, except a missing record, which returns without one.
        NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo { Result = ExpiredDocumentsResult.CheckingAccount });

        RecordDto _record;
        IList<CustomerRecordDetailDto> _lstRecordDetails;

        using (DB_TRX _db_trx = new DB_TRX())
        {
          ResponseDto<RecordDto> _data_out = _customersController.CustomersBusinessLogic.GetRecordByCustomer(CustomerId, _db_trx.SqlTransaction);
          if (!_data_out.Success)
          {
            // This throw and the one below end in the catch, which sends DBError to the listener.
            throw new Exception("Customers --> CheckCustomerHasExpiredDocuments() --> GetRecordByCustomer operation was not successful.");
          }
          _record = _data_out.DataOut;

          if (_record == null)
          {
            return;
          }

          // The record's expiration is compared by date only, so a record expiring today is not
          // yet expired.
          if (_record.Expiration.HasValue)
          {
            if (_record.Expiration.Value.Date < WGDB.Now.Date)
            {
              NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo { Result = ExpiredDocumentsResult.DocsExpired });

              return;
            }
          }

          // Reached only for a record that has not expired; its active details are read here, and
          // the transaction is closed before they are checked.
          ResponseDto<IList<CustomerRecordDetailDto>> _data_out_customers_records = _customersController.CustomersBusinessLogic.GetActiveRecordDetails(_record.RecordId, _db_trx.SqlTransaction);
          if (!_data_out_customers_records.Success)
          {
            throw new Exception("Customers --> CheckCustomerHasExpiredDocuments() --> GetActiveRecordDetails operation was not successful.");
          }

          _lstRecordDetails = _data_out_customers_records.DataOut;
        }

        Boolean _expired;

        _expired = false;
        foreach (CustomerRecordDetailDto _record_detail in _lstRecordDetails)
        {
          if (_record_detail.Expiration.HasValue)
          {
            // Details get one day of grace: an expiration counts only if it is before midnight at
            // the start of yesterday, so a document that expired yesterday still passes.
            if (_record_detail.Expiration.Value < WGDB.Now.Date.AddDays(-1))
            {
              _expired = true;
            }
          }
        }

        // No expired detail, including when there are no details at all, reports DocsNotExpired.
        if (!_expired)
        {
          NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo { Result = ExpiredDocumentsResult.DocsNotExpired });

          return;
        }

        NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo { Result = ExpiredDocumentsResult.DocsExpired });

      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveRecordHistory: There was an error saving record");
        Log.Exception(_ex);
        NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo { Result = ExpiredDocumentsResult.DBError });
      }
    } // CheckCustomerHasExpiredDocuments

    //------------------------------------------------------------------------------
    // PURPOSE: Get the Running Service IP Address list (To select who to call by the service. Best service to attend the request.
    private static Boolean GetListOfRunningServicesIP(String Protocol, out List<string> ListOfRunningServicesIP)
    {
      // A false from DB_GetRunningServices is logged and returned; the caller then throws.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!Bralavia.CommonExtended.Services.DB_GetRunningServices(Protocol, _db_trx.SqlTransaction, out ListOfRunningServicesIP))
        {
          Log.Message("GetListOfRunningServicesIP: Not running services found for:" + Protocol);
          return false;
        }
      };

      return true;
    }
    /// <summary>
    /// Tries each running WCP service in list order with the configured port and returns the first
    /// reply. Each failure is logged and the next address is tried; if none answers, or the list is
    /// empty, it throws.
    /// </summary>
    private static XmlDocument SendRequestToAvailableWS(XmlDocument Request)
    {
      List<string> listOfRunningServicesIP;
      if (false == GetListOfRunningServicesIP("WCP", out listOfRunningServicesIP)) { throw new Exception("Error: GetListOfRunningServicesIP"); }
      string _port = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_PORT, "7778");

      foreach (string ip in listOfRunningServicesIP)
      {
        try
        {
          // Recorded before the call, so a success leaves the working address for SendRequest to
          // try first next time.
          m_last_active_IP = ip;
          return CallService(WELVOLIA.CommonA.Misc.GetIPAndPort(m_last_active_IP, _port), Request);
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      throw new Exception("Error SendRequestToAvailableWS");
    }

    // PURPOSE: Places a request to blacklist Service.
    private static XmlDocument SendRequest(XmlDocument Request, Int64? AccountId)
    {
      string sFixedServerIp;

      sFixedServerIp = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_IP, "");
      string _port = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_PORT, "7778");

      // A configured fixed IP is the only address tried; its failure reaches the caller with no
      // fallback.
      if (!String.IsNullOrEmpty(sFixedServerIp))
      {
        return CallService(WELVOLIA.CommonA.Misc.GetIPAndPort(sFixedServerIp, _port), Request);
      }

      //Try to connect with the last service in which connection when returned ok.
      if (!String.IsNullOrEmpty(m_last_active_IP))
      {
        // A failure here is logged and falls through to the full service list, which may try the
        // same address again.
        try
        {
          return CallService(WELVOLIA.CommonA.Misc.GetIPAndPort(m_last_active_IP, _port), Request);
        }
        catch (Exception _ex)
        {
          if (AccountId != null)
          {
            Log.Message(string.Format("There was an error validating Account Id ({0}) in black list service", AccountId.Value));
          }
          Log.Exception(_ex);
        }
      }

      return SendRequestToAvailableWS(Request);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Check if an account is in the Black List
    //
    //  PARAMS:
    //      - INPUT:
    //         - AccountInfo: The account to find in external blacklist
    //
    // RETURNS:
    //      - BlackListResultEnum: The result of the comparison
    //
    //   NOTES:
    //
    public static BlackListResultInfo CheckAccountInBlackList(ICustomerNameAndId CustomerDetails, Int32 IsAuthorized = 0)
    {
      // This overload passes savePositive true.
      return CheckAccountInBlackList(CustomerDetails, true, IsAuthorized);
    }

    public static BlackListResultInfo CheckAccountInBlackList(ICustomerNameAndId CustomerDetails, Boolean savePositive, Int32 IsAuthorized = 0)
    {
      BlackListResultInfo _results = new BlackListResultInfo { AccountId = CustomerDetails.AccountId != null ? CustomerDetails.AccountId.Value : -1, };
      Boolean _error = false;

      WELVOLIA.Common.Entrances.Entities.Persistence.BlackList _black_list = new WELVOLIA.Common.Entrances.Entities.Persistence.BlackList();
      // With barred lists disabled, no notification is sent and the initial result, with no
      // customer results and no error, is returned.
      if (WELVOLIA.CommonA.Misc.BarredListEnabled())
      {
        try
        {
          // Listeners see a Processing event first and the final result at the end.
          NotifyToRemoteBlackList(new BlackListResultInfo { AccountId = CustomerDetails.AccountId != null ? CustomerDetails.AccountId.Value : -1, Processing = true });

          BlackListDocuments _docs_to_send;
          Dictionary<Int32, String> _ids_data;
          _ids_data = new Dictionary<int, String>();

          // Each identity document adds two keys: 10000 plus its type holding the type itself, and
          // 20000 plus its type holding the number. Type 3 with number "X1" gives 10003 -> "3" and
          // 20003 -> "X1".
          foreach (KeyValuePair<Int32, String> _id_doc in CustomerDetails.IDDocuments)
          {
            _ids_data.Add(10000 + _id_doc.Key, _id_doc.Key.ToString());
            _ids_data.Add(20000 + _id_doc.Key, _id_doc.Value);
          }

          if (CustomerDetails.HolderBirthDate != null &&
            CustomerDetails.HolderBirthDate != DateTime.MinValue)
          {
            // The birth date is sent as an XML UTC date string; a null or MinValue date is left
            // out.
            _ids_data.Add(7, XmlConvert.ToString(CustomerDetails.HolderBirthDate.Value, XmlDateTimeSerializationMode.Utc));
          }

          // The account id is sent only when it is positive.
          if (CustomerDetails.AccountId != null && CustomerDetails.AccountId > 0)
          {
            _ids_data.Add(2, CustomerDetails.AccountId.Value.ToString());
          }

          // Each name part is sent only when its Account.VisibleField flag is on, and each flag
          // defaults to visible; Name3 to Name1 and Name2 go under keys 3, 4, 5 and 6.
          if (GeneralParam.GetBoolean("Account.VisibleField", "Name3", true))
          {
            _ids_data.Add(3, CustomerDetails.HolderName3);
          }

          if (GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
          {
            _ids_data.Add(4, CustomerDetails.HolderName4);
          }

          if (GeneralParam.GetBoolean("Account.VisibleField", "Name1", true))
          {
            _ids_data.Add(5, CustomerDetails.HolderName1);
          }

          if (GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
          {
            _ids_data.Add(6, CustomerDetails.HolderName2);
          }

          // Negative keys carry request context, not identity data: the cashier, the terminal, the
          // authorization flag and savePositive, each as text.
          _ids_data.Add(-500, CustomerDetails.BlackListCashierId);
          _ids_data.Add(-501, CustomerDetails.BlackListTerminalId);
          _ids_data.Add(-502, IsAuthorized.ToString());
          _ids_data.Add(-503, savePositive.ToString());

          // The dictionary is converted to BlackListDocuments, typed
          // CheckDocumentsAreNotBlackListed and serialized to the XML request.
          _docs_to_send = _ids_data.ToBlackListDocuments();
          _docs_to_send.Type = "CheckDocumentsAreNotBlackListed";

          XmlDocument _input_xml;

          _input_xml = new XmlDocument();
          _input_xml.LoadXml(XmlSerializationHelper.Serialize(_docs_to_send));
          BlackListServiceResult _result;

          _result = new BlackListServiceResult();

          // A remote failure here is logged and only sets _error, so the local lookup below still
          // runs.
          try
          {
            _result = XmlSerializationHelper.Deserialize<BlackListServiceResult>(SendRequest(_input_xml, CustomerDetails.AccountId).OuterXml);
           }
          catch (Exception ex)
          {
            if (CustomerDetails.AccountId != null)
            {
              Log.Message(string.Format("There was an error validating Account Id ({0}) in black list service", CustomerDetails.AccountId.Value));
            }
            Log.Exception(ex);
            _error = true;
          }             
           // Remote hits are kept only when the call succeeded and reported results.
           if (_result.FoundResults && !_error)
           {
            _results.CustomerResults = ConcatCustomerResults( _results.CustomerResults, ReadCustomerResults(_result.Results));
            }

          // The same dictionary is checked against the local BlackList, and its hits are appended
          // after the remote ones.
          _result = _black_list.AreAnyDocumentsBlackListed(_ids_data);
          if (_result.FoundResults)
          {
            _results.CustomerResults = ConcatCustomerResults(_results.CustomerResults, ReadCustomerResults(_result.Results));
          }

          // An error with no hits from either source becomes an Error result. If the local lookup
          // found hits, they are returned despite the remote failure.
          if (_error && (_results.CustomerResults == null || _results.CustomerResults.Length == 0))
          {
            _results = new BlackListResultInfo { AccountId = CustomerDetails.AccountId != null ? CustomerDetails.AccountId.Value : -1, Error = true, }; // error
          }

        }
        catch (WebServiceConnectionException _ex)
        {
          // Connection errors are logged at most once per ELAPSED_LOG_TICK, so a service that is
          // down does not flood the log on every check; each one still yields an Error result.
          if (Tools.GetElapsedTicks(m_stats_log_tick) > ELAPSED_LOG_TICK)
          {
            Log.Error(_ex.Message);
            m_stats_log_tick = Tools.GetTickCount();
          }
          _results = new BlackListResultInfo { AccountId = CustomerDetails.AccountId != null ? CustomerDetails.AccountId.Value : -1, Error = true, }; // error               
        }
        catch (Exception _ex)
        {
          Log.Error(String.Format("CheckAccountInBlackList: There was an error checking account in blacklist. Details: {0}", _ex.Message));
          _results = new BlackListResultInfo { AccountId = CustomerDetails.AccountId != null ? CustomerDetails.AccountId.Value : -1, Error = true, }; // error               
        }

        // The final result, success or error, goes to the registered listener.
        NotifyToRemoteBlackList(_results);
      }

      return _results;
    } // CheckAccountInBlackList

    /// <summary>
    /// Array.Resize makes a longer copy of array1, and array2 is copied after its old elements:
    /// lengths 2 and 3 give five elements, with array2 at indices 2 to 4.
    /// </summary>
    private static BlackListResultCustomer[] ConcatCustomerResults(BlackListResultCustomer[] array1, BlackListResultCustomer[] array2)
    {
      int len1 = array1.Length;
      Array.Resize(ref array1, len1 + array2.Length);
      Array.Copy(array2, 0, array1, len1, array2.Length);
      return array1;
    }

    /// <summary>
    /// Maps service results one to one into BlackListResultCustomer, in the same order.
    /// </summary>
    private static BlackListResultCustomer[] ReadCustomerResults(CustomersResult[] CustomersResult)
    {
      Int32 _customer_index;
      BlackListResultCustomer[] _results;

      _customer_index = 0;
      _results = new BlackListResultCustomer[CustomersResult.Length];

      foreach (CustomersResult _result in CustomersResult)
      {
        // Multi-valued fields arrive as backslash-separated text and are split into arrays; null
        // text becomes a one-element array holding an empty string. Without lists, ReasonTypes
        // falls back to the single ReasonType number, and ReasonDescriptions to the single
        // description or, if that is empty, the enum name.
        _results[_customer_index] = new BlackListResultCustomer()
        {
          CustomerFullName = _result.CustomerFullName,
          CustomerDocType = (ACCOUNT_HOLDER_ID_TYPE)_result.CustumerDocType,
          CustumerDocNmbr = _result.CustumerDocNmbr,
          InclusionDate = _result.ExclusionDate,
          ReasonType = (ENUM_BLACKLIST_REASON)_result.ReasonType,
          ReasonDescription = _result.ReasonDescription,
          Source = (ENUM_BLACKLIST_SOURCE)_result.BlackListSource,
          Lists = (_result.ListName == null ? "" : _result.ListName).Split(new char[] { '\\' }),
          Messages = (_result.Message == null ? "" : _result.Message).Split(new char[] { '\\' }),
          ReasonTypes = (_result.ReasonTypeList == null ? _result.ReasonType.ToString() : _result.ReasonTypeList).Split(new char[] { '\\' }),
          ReasonDescriptions = (_result.ReasonDescriptionList == null ? (_result.ReasonDescription != "" ? _result.ReasonDescription: ((ENUM_BLACKLIST_REASON)_result.ReasonType).ToString()) : _result.ReasonDescriptionList).Split(new char[] { '\\' }),
          NotPermitedToEnter = _result.NotPermittedToEnter,
          ListIds = (_result.ListId.ToString() == null ? "" : _result.ListId.ToString()).Split(new char[] { '\\' })
        };

        _customer_index += 1;
      }
      return _results;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Refresh the white/black List cache
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES:
    //

    public static void RefreshBlackListCache(ENUM_BLACKLIST_SOURCE Source)
    {
      try
      {
        // Sends a RefreshCache request for the given source through SendRequest. The reply is
        // ignored, and errors are only logged, with connection errors throttled as in
        // CheckAccountInBlackList.
        BlackListDocuments _docs_to_send;
        XmlDocument _input_xml;

        _docs_to_send = new BlackListDocuments();
        _docs_to_send.Source = (Int32)Source;
        _docs_to_send.Type = "RefreshCache";

        _input_xml = new XmlDocument();
        _input_xml.LoadXml(XmlSerializationHelper.Serialize(_docs_to_send));

        SendRequest(_input_xml, null);
      }
      catch (WebServiceConnectionException ex)
      {
        if (Tools.GetElapsedTicks(m_stats_log_tick) > ELAPSED_LOG_TICK)
        {
          Log.Error(ex.Message);
          m_stats_log_tick = Tools.GetTickCount();
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("RefreshBlackListCache: There was an error checking account in blacklist. Details: {0}", _ex.Message));
      }

    } // RefreshBlackListCache

    private static XmlDocument CallService(String UriAddress, XmlDocument Document)
    {
      try
      {
        // Posts the XML to the address and reads the reply; the response is disposed when the
        // using block ends.
        using (HttpWebResponse _response = (HttpWebResponse)WebRequestHelper.CreateWebRequestPOST(UriAddress, Document).GetResponse())
        {
          return _response.ReadExped();
        }
      }
      catch (Exception _ex)
      {
        // Every failure, including a bad reply, is rethrown as WebServiceConnectionException
        // wrapping the original, which is the type the callers throttle.
        throw new WebServiceConnectionException(string.Format("There was an error calling the service '{0}' in CallService Method", UriAddress), _ex);
      }
    } // CallService

    #endregion // Public Methods

    #region Private Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Update Account and Customer Record.
    //
    //  PARAMS:
    //      - INPUT:
    //         - AccountId
    //         - RecordId
    //         - DocumentType
    //         - DocumentNumber
    //         - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES:
    //
    private static bool DB_UpdateDocumentTypeRecordDetails(Int64 AccountId, Int64 RecordId, Int32 DocumentType, String DocumentNumber, SqlTransaction SqlTrx)
    {
      StringBuilder _sql_txt;

      // One batch of four UPDATEs in the caller's transaction: document number, then document type
      // in the record details, then the holder id type, then the holder id on ACCOUNTS.
      _sql_txt = new StringBuilder();
      _sql_txt.AppendLine("  UPDATE CUSTOMER_RECORD_DETAILS");
      _sql_txt.AppendLine("     SET  CURD_DATA = @pDocumentNumber");
      _sql_txt.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId ");
      _sql_txt.AppendLine("    AND   CURD_TYPE = @pCustomerRecordDetailDocument ");

      _sql_txt.AppendLine("  UPDATE CUSTOMER_RECORD_DETAILS");
      _sql_txt.AppendLine("     SET  CURD_DATA = @pDocumentType");
      _sql_txt.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId ");
      _sql_txt.AppendLine("    AND   CURD_TYPE = @pCustomerRecordDetailDocumentType ");

      _sql_txt.AppendLine("  UPDATE ACCOUNTS SET ");
      _sql_txt.AppendLine("     ac_holder_id_type = @pHolderIdType ");
      _sql_txt.AppendLine("  WHERE ac_account_id = @pAccountId ");

      _sql_txt.AppendLine("  UPDATE ACCOUNTS");
      // The holder id is computed in SQL by dbo.EncryptDocumentNumber from account, type and
      // number, so ACCOUNTS gets the function's result, not the plain number.
      _sql_txt.AppendLine("      SET ac_holder_id = dbo.EncryptDocumentNumber(@pAccountId, @pDocumentType, @pDocumentNumber) ");
      _sql_txt.AppendLine("  WHERE ac_account_id = @pAccountId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
          _sql_cmd.Parameters.Add("@pCustomerRecordDetailDocument", SqlDbType.BigInt).Value = ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT;
          _sql_cmd.Parameters.Add("@pCustomerRecordDetailDocumentType", SqlDbType.BigInt).Value = ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT_TYPE;

          _sql_cmd.Parameters.Add("@pDocumentNumber", SqlDbType.VarChar).Value = DocumentNumber;
          // @pDocumentType is the type as text, for CURD_DATA and the function, while
          // @pHolderIdType is the same number as BigInt for ac_holder_id_type.
          _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.VarChar).Value = DocumentType.ToString();
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.BigInt).Value = DocumentType;

          // ExecuteNonQuery sums the rows affected over the batch, so true means at least one
          // statement changed a row, not that all four did.
          return _sql_cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateDocumentTypeRecordDetails: There was an error updating account and record detail");
        Log.Exception(_ex);
        return false;
      }
    } // DB_UpdateDocumentTypeRecordDetails 

    //------------------------------------------------------------------------------
    // PURPOSE: Checks whether the reader contains a column
    //
    //  PARAMS:
    //      - INPUT:
    //         - Reader
    //         - ColumnName
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True = Column found ; False = Not found.
    //
    //   NOTES:
    //
    public static Boolean HasColumn(SqlDataReader Reader, String ColumnName)
    {
      // Scans the reader's schema table for a row whose ColumnName matches exactly, case included.
      foreach (DataRow row in Reader.GetSchemaTable().Rows)
      {
        if (row["ColumnName"].ToString() == ColumnName)

          return true;
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Checks whether an enabled internal list is defined
    //
    //  PARAMS:
    //      - INPUT:
    //         - SqlTrx  
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True = Defined ; False = Not defined.
    //
    //   NOTES:
    //
    public static Boolean IsInternalListDefined(SqlTransaction SqlTrx)
    {

      using (SqlCommand _sql_cmd = new SqlCommand())
      {
        // True when at least one list has type 0 and is enabled. Only the presence of a row
        // matters, and exceptions reach the caller because there is no try.
        _sql_cmd.CommandText = "SELECT BKLT_ID_TYPE FROM BLACKLIST_FILE_IMPORTED_TYPE "
                             + " WHERE BKLT_LIST_TYPE = 0 AND BKLT_LIST_ENABLED = 1"
                             ;
        _sql_cmd.Connection = SqlTrx.Connection;
        _sql_cmd.Transaction = SqlTrx;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.HasRows)
          {
            return true;
          }
        }
      }

      return false;
    } // IsInternalListDefined

    #region "Update Customer Record Expiration"

    //------------------------------------------------------------------------------
    // PURPOSE: Update the expiration of a Customer Record
    //
    //  PARAMS:
    //      - INPUT:
    //          - CustomerRecordId
    //          - Expiration
    //          - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True/False.
    //
    private static Boolean DB_UpdateRecordExpiration(Int64 CustomerRecordId, DateTime Expiration, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE CUSTOMER_RECORDS SET ");
      _sb.AppendLine("        CUR_EXPIRATION = @pExpiration ");
      _sb.AppendLine("  WHERE   CUR_RECORD_ID = @pRecordId  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = Expiration;
          _sql_cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;

          // The affected-row count is ignored, so an unknown record id still returns true; only an
          // exception gives false.
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateRecordExpiration: There was an error updating record");
        Log.Exception(_ex);
        return false;
      }

      return true;

    } // DB_UpdateRecordExpiration

    #endregion // Update Customer Record Expiration

    #region "Update Customer RecordDetails"

    //------------------------------------------------------------------------------
    // PURPOSE: Update Expiration On CustomerRecordDetails
    //
    //  PARAMS:
    //      - INPUT:
    //         - RecordDetail: recordDetail
    //         - SqlTrx: To DB Update
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True: execute ok.
    //      - False: error.
    //
    //   NOTES:
    //
    private static Boolean DB_UpdateRecordDetail(CustomerRecordDetail recordDetail, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE  CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("          SET CURD_DELETED =  @pDeleted ");
      _sb.AppendLine("          , CURD_EXPIRATION = @pExpiration");
      _sb.AppendLine("          , CURD_DATA = @pData ");
      _sb.AppendLine("  WHERE ");
      _sb.AppendLine("          CURD_DETAIL_ID = @pDetailId ");


      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDetailId", SqlDbType.BigInt).Value = recordDetail.RecordDetailId;
          _sql_cmd.Parameters.Add("@pDeleted", SqlDbType.Bit).Value = recordDetail.Deleted;
          // A null expiration is written as DBNull, which clears the column.
          if (recordDetail.Expiration != null) { _sql_cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = recordDetail.Expiration; }
          else { _sql_cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = DBNull.Value; }

          _sql_cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = recordDetail.Data;

          // As in the other DB_ writers, matching no row is not an error.
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateRecordDetail: There was an error updating details");
        Log.Exception(_ex);
        return false;
      }

      return true;

    } // DB_UpdateRecordDetail 

    #endregion // Update Customer RecordDetails

    #region "DeleteCustomerRecordDetails"

    //------------------------------------------------------------------------------
    // PURPOSE: Delete the details of a type for a Customer Record
    //
    //  PARAMS:
    //      - INPUT:
    //          - CustomerRecordId
    //          - Type
    //          - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True/False.
    //
    private static Boolean DB_DeleteRecordDetailsByRecordIdAndType(Int64 CustomerRecordId, ENUM_TYPE_DETAIL Type, SqlTransaction SqlTrx)
    {
      StringBuilder _sql;

      _sql = new StringBuilder();
      _sql.AppendLine("  DELETE FROM CUSTOMER_RECORD_DETAILS ");
      _sql.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  ");
      _sql.AppendLine("  AND   CURD_TYPE = @pType  ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          // Removes every detail of that type for the record, and zero deleted rows still returns
          // true.
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_DeleteRecordDetailsByRecord: There was an error deleting record details");
        Log.Exception(_ex);
        return false;
      }

      return true;

    } // DB_DeleteRecordDetailsByRecordIdAndType

    #endregion // Delete Customer RecordDetails

    #region "InsertBlackListInternal"

    //------------------------------------------------------------------------------
    // PURPOSE: Insert Account into Internal Blacklist
    //
    //  PARAMS:
    //      - INPUT:
    //          - BlackListInfo
    //          - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True/False.
    //
    private static Boolean DB_InsertBlackListInternal(BlackListInternal BlackListInfo, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("  INSERT INTO  BLACKLIST_INTERNAL_BLOCK_LIST ");
      _sb.AppendLine("          ( BKL_ACCOUNT_ID ");
      _sb.AppendLine("          , BKL_INCLUSION_DATE ");
      _sb.AppendLine("          , BKL_REASON ");
      _sb.AppendLine("          , BKL_REASON_DESCRIPTION ");
      _sb.AppendLine("          , BKL_LIST_ID ) ");
      _sb.AppendLine("  VALUES ");
      _sb.AppendLine("          ( @pAccountId ");
      _sb.AppendLine("          , @pInclusionDate ");
      _sb.AppendLine("          , @pReason ");
      _sb.AppendLine("          , @pReasonDescription ");
      _sb.AppendLine("          , @pListId ) ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = BlackListInfo.AccountId;
          _sql_cmd.Parameters.Add("@pInclusionDate", SqlDbType.DateTime).Value = BlackListInfo.InclusionDate;
          _sql_cmd.Parameters.Add("@pReason", SqlDbType.SmallInt).Value = BlackListInfo.Reason;
          // NVarChar keeps non-ASCII characters in the reason text.
          _sql_cmd.Parameters.Add("@pReasonDescription", SqlDbType.NVarChar).Value = BlackListInfo.ReasonDescription;
          // A null ListId is written as DBNull.
          if (BlackListInfo.ListId != null)
          {
            _sql_cmd.Parameters.Add("@pListId", SqlDbType.Int).Value = BlackListInfo.ListId;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pListId", SqlDbType.Int).Value = DBNull.Value;
          }

          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_InsertBlackListInternal: There was an error inserting internal blacklist data");
        Log.Exception(_ex);
        return false;
      }

      return true;

    } // DB_InsertBlackListInternal

    #endregion // InsertBlackListInternal

    #region "RemoveFromBlackListInternal"

    //------------------------------------------------------------------------------
    // PURPOSE: Remove Account from Internal Blacklist
    //
    //  PARAMS:
    //      - INPUT:
    //          - AccountId: Account to delete
    //          - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - True/False.
    //
    private static Boolean DB_RemoveFromBlackListInternal(Int64 AccountId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("  DELETE FROM BLACKLIST_INTERNAL_BLOCK_LIST ");
      _sb.AppendLine("  WHERE BKL_ACCOUNT_ID = @pAccountId ");


      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // Deletes every internal blacklist row for the account, however many there are.
          _sql_cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_RemoveFromBlackListInternal: There was an error removig data from Blacklist");
        Log.Exception(_ex);
        return false;
      }


      return true;

    } // DB_RemoveFromBlackListInternal

    #endregion // RemoveFromBlackListInternal
    #endregion

    private static CustomerRecord BuildRecordData(SqlDataReader Reader)
    {
      // Reads columns by name with direct casts, so a NULL in any of them throws
      // InvalidCastException. The reader must also carry the CUS_ merge and hidden-data columns
      // from the customer table.
      return new CustomerRecord
      {
        RecordId = (Int64)Reader["CUR_RECORD_ID"],
        CustomerId = (Int64)Reader["CUR_CUSTOMER_ID"],
        Created = (DateTime)Reader["CUR_CREATED"],
        Deleted = (Boolean)Reader["CUR_DELETED"],
        Expiration = (DateTime)Reader["CUR_EXPIRATION"],
        MergeCustomer1 = (Int64)Reader["CUS_MERGED_CUSTOMER1"],
        MergeCustomer2 = (Int64)Reader["CUS_MERGED_CUSTOMER2"],
        HiddenDataAccountId = (Int64)Reader["CUS_HIDDEN_DATA_ACCOUNT_ID"]
      };
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Fills data on a record detail object from a data read from DB.
    //
    //  PARAMS:
    //      - INPUT:
    //         - Reader: Data previously read from DB.
    //
    //      - OUTPUT:
    //
    // RETURNS: RecordDetail from a query.
    //
    private static CustomerRecordDetail BuildRecordDetailData(SqlDataReader Reader)
    {
      CustomerRecordDetail RecordDetail = new CustomerRecordDetail
      {
        RecordDetailId = (Int64)Reader["CURD_DETAIL_ID"],
        RecordId = (Int64)Reader["CURD_RECORD_ID"],
        Created = (DateTime)Reader["CURD_CREATED"],
        Deleted = (Boolean)Reader["CURD_DELETED"]
      };
      // Optional columns are read only when not NULL and keep their defaults otherwise; the four
      // columns above are cast directly.
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_EXPIRATION")))
      {
        RecordDetail.Expiration = (DateTime)Reader["CURD_EXPIRATION"];
      }
      RecordDetail.Type = (ENUM_TYPE_DETAIL)Reader["CURD_TYPE"];
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DATA")))
      {
        RecordDetail.Data = (String)Reader["CURD_DATA"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_IMAGE")))
      {
        RecordDetail.Image = (byte[])Reader["CURD_IMAGE"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DOCUMENT_NUMBER")))
      {
        RecordDetail.DocumentNumber = (string)Reader["CURD_DOCUMENT_NUMBER"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_COUNTRY_ID")))
      {
        RecordDetail.IssuedCountryId = (int)Reader["CURD_ISSUED_COUNTRY_ID"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_STATE_ID")))
      {
        RecordDetail.IssuedStateId = (int)Reader["CURD_ISSUED_STATE_ID"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_VERIFIED")))
      {
        RecordDetail.VerifiedDate = (DateTime)Reader["CURD_VERIFIED"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DETAIL_PARENT_ID")))
      {
        RecordDetail.DetailParentId = (Int64)Reader["CURD_DETAIL_PARENT_ID"];
      }
      // HasColumn checks the schema first, so result sets without CURD_ISSUED_DATE still work;
      // every other column here must be present, or GetOrdinal throws.
      if (HasColumn(Reader, "CURD_ISSUED_DATE") && !Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_DATE")))
      {
        RecordDetail.IssuedDate = (DateTime)Reader["CURD_ISSUED_DATE"];
      }

      return RecordDetail;
    } // BuildRecordDetailData

    //------------------------------------------------------------------------------
    //Use only for reading scanned documents
    private static CustomerRecordDetail BuildDataForScannedDocs(SqlDataReader Reader)
    {
      // Differs from BuildRecordDetailData in three ways: CURD_DATA is cast directly, so a NULL
      // there throws; CURD_ISSUED_DATE must be present; and no parent id is read.
      CustomerRecordDetail RecordDetail = new CustomerRecordDetail
      {
        RecordDetailId = (Int64)Reader["CURD_DETAIL_ID"],
        RecordId = (Int64)Reader["CURD_RECORD_ID"],
        Created = (DateTime)Reader["CURD_CREATED"],
        Deleted = (Boolean)Reader["CURD_DELETED"]
      };
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_EXPIRATION")))
      {
        RecordDetail.Expiration = (DateTime)Reader["CURD_EXPIRATION"];
      }
      RecordDetail.Type = (ENUM_TYPE_DETAIL)Reader["CURD_TYPE"];
      RecordDetail.Data = (String)Reader["CURD_DATA"];
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_IMAGE")))
      {
        RecordDetail.Image = (byte[])Reader["CURD_IMAGE"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DOCUMENT_NUMBER")))
      {
        RecordDetail.DocumentNumber = (string)Reader["CURD_DOCUMENT_NUMBER"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_COUNTRY_ID")))
      {
        RecordDetail.IssuedCountryId = (int)Reader["CURD_ISSUED_COUNTRY_ID"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_STATE_ID")))
      {
        RecordDetail.IssuedStateId = (int)Reader["CURD_ISSUED_STATE_ID"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_VERIFIED")))
      {
        RecordDetail.VerifiedDate = (DateTime)Reader["CURD_VERIFIED"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_DATE")))
      {
        RecordDetail.IssuedDate = (DateTime)Reader["CURD_ISSUED_DATE"];
      }

      return RecordDetail;
    } // BuildDataForScannedDocs

    //------------------------------------------------------------------------------
    // PURPOSE: Removes the handlers for this customer. If you do not unregister could make problems with deleted forms.
    //
    //  PARAMS:
    //      - INPUT:
    //          - ViewForm: form to unregister
    //          - handler1: OnBlackListHandler
    //          - handler2: OnExpiredDocumentsHandler
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    public static void UnregisterHandlers(Form ViewForm, BlackListResultHandler handler1, ExpiredDocumentsResultHandler handler2)
    {
      // Controls are cleared whichever form registered them. Handlers are removed by delegate
      // subtraction, which leaves a field null when it held exactly the given handler and
      // unchanged when it held another one.
      m_remote_control_blacklist = null;
      m_remote_handler_blacklist -= handler1;

      m_remote_control_expired_docs = null;
      m_remote_handler_expired_docs -= handler2;
    }

    #endregion

    #region Read/Update Reception Customer Data

    //------------------------------------------------------------------------------
    // PURPOSE: Reads a account base on a table generated by Read_GetCustomersToUpload
    //
    //  PARAMS:
    //      - INPUT:
    //         - Accounts: DataTable wich represente the Accounts from custome to update (Look at Read_GetCustomersToUpload)
    //         
    //      - OUTPUT:
    //         - AccountDocuments: DataTable with coulumns: 
    //          ("cur_record_id", "cus_customer_id"
    //          , "curd_type", "curd_data", "curd_image"
    //          , "curd_issued_country_id", "curd_issued_state_id", "curd_verified"
    //          , "curd_issued_date", "curd_document_number");
    //
    //
    // RETURNS:
    //
    //   NOTES:
    //
    public static bool Read_AccountDocumentsToUpload(DataTable Accounts, out DataTable AccountDocuments)
    {
      // Opens a transaction only for the read; it is disposed without Commit.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Read_AccountDocumentsToUpload(Accounts, _db_trx, out AccountDocuments);
      }
    }

    public static bool Read_CustomerAccountsToUpload(DataTable Customers, out DataTable CustomerAccounts)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Read_CustomerAccountsToUpload(Customers, _db_trx, out CustomerAccounts);
      }
    }

    public static bool Read_AccountDocumentsToUpload(DataTable Accounts, DB_TRX _db_trx, out DataTable AccountDocuments)
    {
      StringBuilder _sb;
      List<String> _filter_data;
      String _data_filter;

      // The output table is created before the try, so callers get an empty table, never null,
      // even on failure.
      AccountDocuments = new DataTable("ACCOUNT_DOCUMENTS");

      try
      {
        // An empty input returns true with an empty table and runs no query.
        if (Accounts.Rows.Count == 0)
        {
          return true;
        }

        _filter_data = new List<String>();

        foreach (DataRow _row in Accounts.Rows)
        {
          // Each id is parsed as Int64 and printed again before it goes into the IN list, so only
          // digits reach the SQL text; a non-numeric value throws and the method returns false.
          _filter_data.Add(Int64.Parse(_row["AC_ACCOUNT_ID"].ToString()).ToString());
        }

        // Ids 5 and 12 give "(5, 12)".
        _data_filter = String.Format("({0})", String.Join(", ", _filter_data.ToArray()));

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   CURD.curd_detail_id");
        _sb.AppendLine("       , CURD.curd_record_id");
        _sb.AppendLine("       , CURD.curd_deleted");
        _sb.AppendLine("       , CURD.curd_type");
        _sb.AppendLine("       , CURD.curd_data");
        _sb.AppendLine("       , CURD.curd_created");
        _sb.AppendLine("       , CURD.curd_expiration");
        _sb.AppendLine("       , CURD.curd_image");
        _sb.AppendLine("       , CURD.curd_issued_country_id");
        _sb.AppendLine("       , CURD.curd_issued_state_id");
        _sb.AppendLine("       , CURD.curd_issued_date");
        _sb.AppendLine("       , CURD.curd_verified");
        _sb.AppendLine("       , CURD.curd_document_number");
        _sb.AppendLine("       , CURD.curd_detail_parent_id");
        _sb.AppendLine("       , CUR.cur_record_id");
        _sb.AppendLine("       , CUR.cur_customer_id");
        _sb.AppendLine("       , CUR.cur_deleted");
        _sb.AppendLine("       , CUR.cur_created");
        _sb.AppendLine("       , CUR.cur_expiration");
        _sb.AppendLine(" FROM customer_record_details CURD");
        _sb.AppendLine(" JOIN customer_records CUR ON CUR.cur_record_id = CURD.curd_record_id ");
        _sb.AppendLine(String.Format(" WHERE CUR.cur_customer_id IN {0} ", _data_filter));

        // When some detail types are configured as not synchronized, they are left out. Each comma
        // entry is parsed as Int32, so a non-numeric entry throws and the method returns false;
        // "6001,6002" adds "not in (6001,6002)".
        if (!SynchronizeCustomerRecords())
        {
          List<String> _types = new List<String>();

          foreach (String _type in NotSynchronizeCustomerRecordsTypes().Split(','))
          {
            _types.Add(Int32.Parse(_type).ToString());
          }

          _sb.AppendLine(String.Format(" and curd_type not in ({0}) ", String.Join(",", _types.ToArray())));
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(AccountDocuments);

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

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the accounts of the given customers.
    //
    //  PARAMS:
    //      - INPUT:
    //         - Customers: DataTable with the customers
    //         - _db_trx: External transaction
    //
    //      - OUTPUT:
    //         - CustomerAccounts: DataTable with customer id and account id
    //
    // RETURNS: True if read ok, false otherwise.
    //
    //   NOTES:
    //
    

    public static bool Read_CustomerAccountsToUpload(DataTable Customers, DB_TRX _db_trx, out DataTable CustomerAccounts)
    {
      List<String> _filter_data;
      String _data_filter;

      CustomerAccounts = new DataTable("CUSTOMER_ACCOUNTS");

      try
      {
        // An empty input returns true with an empty table and runs no query.
        if (Customers.Rows.Count == 0)
        {
          return true;
        }

        _filter_data = new List<String>();

        foreach (DataRow _row in Customers.Rows)
        {
          // Ids are parsed as Int64 and printed again, as in Read_AccountDocumentsToUpload, before
          // going into the IN filter.
          _filter_data.Add(Int64.Parse(_row["CUS_CUSTOMER_ID"].ToString()).ToString());
        }

        _data_filter = String.Format("({0})", String.Join(", ", _filter_data.ToArray()));

        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT CA_CUSTOMER_ID, CA_ACCOUNT_ID");
        _sb.AppendLine(" FROM CUSTOMER_ACCOUNTS ");
        _sb.AppendLine(String.Format(" WHERE CA_CUSTOMER_ID IN {0} ", _data_filter));
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _sql_da.Fill(CustomerAccounts);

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

    #endregion // Read Reception Customer Data

    #region Update Reception Customer Record

    //------------------------------------------------------------------------------
    // PURPOSE: Updates the Customer Reception
    //
    //  PARAMS:
    //      - INPUT:
    //         - RequestCustomerRecord: cr For customers,
    //         - UpdateScannedDocument
    //         - SqlTrx: External sql_tansaction
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //
    //   NOTES:
    //
    public static void Update_CustomerRecord(DataTable RequestCustomerRecord, Boolean UpdateScannedDocument, SqlTransaction _trx)
    {
      // Groups the rows by CUR_RECORD_ID and, for each record, rebuilds an AccountsReceptionDto
      // from its detail rows, then saves it through SaveCustomer in the caller's transaction,
      // without committing.
      String _str_cur_record_id = "CUR_RECORD_ID";

      int _recordId = 0;
      Int64 _accountID = 0;
      int _typeDetail = 0;
      String _curdData = string.Empty;
      try
      {

        // ToTable(true, ...) gives the distinct record ids, so each record is saved once however
        // many detail rows it has.
        foreach (DataRow _row in RequestCustomerRecord.DefaultView.ToTable(true, new String[] { _str_cur_record_id }).Rows)
        {
          // Ids that do not parse as Int32 are skipped without logging.
          if (Int32.TryParse(_row[_str_cur_record_id].ToString(), out _recordId))
          {
            DataRow[] _rows;
            // Select reads that record's rows back from the full table, using a filter built from
            // the parsed number.
            _rows = RequestCustomerRecord.Select(_str_cur_record_id + " = " + _recordId.ToString());
            if (_rows.Length == 0) continue;

            AccountsReceptionDto _accountReception;
            _accountReception = new AccountsReceptionDto
            {
              AccountId = Int64.Parse(_rows[0]["CUR_CUSTOMER_ID"].ToString()),
              Addresses = new List<CustomerAddressDto>(),
              ScannedDocuments = new List<CustomerScannedDocumentDto>(),
              DocumentTypes = new Dictionary<int, string>()
            };

            _accountID = _accountReception.AccountId;
            _accountReception.Deleted = false;
            // An empty CUR_DELETED, such as DBNull, counts as not deleted.
            if (!String.IsNullOrEmpty(_rows[0]["CUR_DELETED"].ToString()) && (Boolean)_rows[0]["CUR_DELETED"])
            {
              _accountReception.Deleted = true;
            }

            foreach (DataRow _datarow in _rows)
            {
              // CURD_TYPE must be numeric; otherwise int.Parse throws, the catch ends the whole
              // run, and later records are not saved.
              _typeDetail = int.Parse(_datarow["CURD_TYPE"].ToString());
              _curdData = string.Empty;
              if (!String.IsNullOrEmpty(_datarow["CURD_DATA"].ToString()))
              {
                _curdData = _datarow["CURD_DATA"].ToString();
              }

              switch (_typeDetail)
              {
                // Customer preferences are not copied; continue moves to the next detail row, not
                // past the switch.
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_CUSTOMER_PREFERENCE:
                  continue;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME1:
                  _accountReception.FirstName = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME3:
                  _accountReception.SecondName = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME2:
                  _accountReception.FirstSurname = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NAME4:
                  _accountReception.SecondSurname = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_NATIONALITY:
                  // Empty numeric fields are skipped; a non-numeric one throws and ends the run.
                  if (String.IsNullOrEmpty(_curdData)) continue;
                  _accountReception.Nacionality = Int64.Parse(_curdData);
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_GENDER:
                  if (String.IsNullOrEmpty(_curdData)) continue;
                  _accountReception.Gender = Int32.Parse(_curdData);
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT_TYPE:
                  if (String.IsNullOrEmpty(_curdData)) continue;
                  _accountReception.DocumentType = Int32.Parse(_curdData);
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_DOCUMENT:
                  _accountReception.Document = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COUNTRY:
                  if (String.IsNullOrEmpty(_curdData)) continue;
                  _accountReception.Country = Int32.Parse(_curdData);
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_COMMENTS:
                  _accountReception.Comments = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_BIRTHDATE:

                  // ParseDate accepts yyyyMMdd or yyyyMMddHHmm; any other text leaves BirthDate
                  // unset.
                  DateTime? _birthDate = ParseDate(_curdData);
                  if (_birthDate == null) continue;

                  _accountReception.BirthDate = _birthDate.Value;

                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_EMAIL_1:
                  _accountReception.Contact.Email = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_1:
                  _accountReception.Contact.FirstTelephone = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_PHONE_2:
                  _accountReception.Contact.SecondTelephone = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_TWITTER:
                  _accountReception.Contact.Twitter = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_FACEBOOK:
                  _accountReception.Contact.Facebook = _curdData;
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_AGREEMENT:
                  // Here an empty agreement sets accepted false, and a date that does not parse
                  // keeps accepted true with no date.
                  if (!String.IsNullOrEmpty(_curdData))
                  {
                    _accountReception.AceptedAgreement = true;

                    DateTime? _agreementDate = ParseDate(_curdData);
                    if (_agreementDate == null) continue;

                    _accountReception.AceptedAgreementDate = _agreementDate.Value;
                  }
                  else
                  {
                    _accountReception.AceptedAgreement = false;
                  }
                  break;
                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_ADDRESS:

                  if (String.IsNullOrEmpty(_curdData)) continue;

                  CustomerAddressDto _cad = new CustomerAddressDto();

                  // The address XML is read by hand; a null XmlResolver stops external resources
                  // from being resolved while loading.
                  XmlDocument _doc = new XmlDocument();
                  _doc.XmlResolver = null;
                  _doc.LoadXml(_curdData);

                  // Defaults for elements missing from the XML.
                  _cad.AddressType = ENUM_ADDRESS.None;
                  _cad.Street = string.Empty;
                  _cad.Cp = string.Empty;
                  _cad.Number = string.Empty;
                  _cad.Colony = string.Empty;
                  _cad.Delegation = string.Empty;
                  _cad.City = string.Empty;
                  _cad.CountryAddress = 0;
                  _cad.FederalEntity = 0;

                  if (_doc.SelectSingleNode("address/type") != null)
                  {
                    // type, country and federalentity must be integers when present; a bad value
                    // throws and ends the run.
                    _cad.AddressType = (ENUM_ADDRESS)int.Parse(_doc.SelectSingleNode("address/type").InnerText);
                  }
                  if (_doc.SelectSingleNode("address/street") != null)
                  {
                    _cad.Street = _doc.SelectSingleNode("address/street").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/cp") != null)
                  {
                    _cad.Cp = _doc.SelectSingleNode("address/cp").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/number") != null)
                  {
                    _cad.Number = _doc.SelectSingleNode("address/number").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/colony") != null)
                  {
                    _cad.Colony = _doc.SelectSingleNode("address/colony").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/delegation") != null)
                  {
                    _cad.Delegation = _doc.SelectSingleNode("address/delegation").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/city") != null)
                  {
                    _cad.City = _doc.SelectSingleNode("address/city").InnerText;
                  }
                  if (_doc.SelectSingleNode("address/country") != null)
                  {
                    _cad.CountryAddress = int.Parse(_doc.SelectSingleNode("address/country").InnerText);
                  }
                  if (_doc.SelectSingleNode("address/federalentity") != null)
                  {
                    _cad.FederalEntity = int.Parse(_doc.SelectSingleNode("address/federalentity").InnerText);
                  }

                  _accountReception.Addresses.Add(_cad);
                  break;

                case (int)ENUM_TYPE_DETAIL.ENUM_TYPE_DETAIL_SCANNED_DOCUMENT:
                  if (String.IsNullOrEmpty(_curdData)) continue;

                  CustomerScannedDocumentDto _document = new CustomerScannedDocumentDto();

                  XmlDocument _docXML = new XmlDocument();
                  _docXML.XmlResolver = null;
                  _docXML.LoadXml(_curdData);

                  // Fields start empty. The XML supplies only the type, description and scanned
                  // date, and the rest comes from the row's own columns.
                  _document.DocumentTypeId = 0;
                  _document.ScannedDate = null;
                  _document.Expiration = null;
                  _document.Image = null;
                  _document.IssuedCountryId = null;
                  _document.IssuedStateId = null;
                  _document.IssuedDate = null;
                  _document.VerifiedDate = null;
                  _document.DocumentNumber = null;

                  if (_docXML.SelectSingleNode("document/type") != null && !String.IsNullOrEmpty(_docXML.SelectSingleNode("document/type").InnerText))
                  {
                    _document.DocumentTypeId = int.Parse(_docXML.SelectSingleNode("document/type").InnerText);
                  }

                  XmlNode _descriptionNode = _docXML.SelectSingleNode("document/type_description");
                  string _description = string.Empty;
                  if (_descriptionNode != null)
                  {
                    _description = _descriptionNode.InnerText;
                  }
                  _document.DocumentTypeDescription = _description;

                  if (_docXML.SelectSingleNode("document/scanned_date") != null && !String.IsNullOrEmpty(_docXML.SelectSingleNode("document/scanned_date").InnerText))
                  {
                    DateTime? _scannedDate = ParseDate(_docXML.SelectSingleNode("document/scanned_date").InnerText);

                    if (_scannedDate.HasValue)
                    {
                      _document.ScannedDate = _scannedDate.Value;
                    }
                  }

                  // Each column is tested through ToString, so DBNull counts as missing.
                  if (!String.IsNullOrEmpty(_datarow["CURD_EXPIRATION"].ToString()))
                  {
                    _document.Expiration = (DateTime)_datarow["CURD_EXPIRATION"];
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_IMAGE"].ToString()))
                  {
                    _document.Image = (byte[])_datarow["CURD_IMAGE"];
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_ISSUED_COUNTRY_ID"].ToString()))
                  {
                    _document.IssuedCountryId = int.Parse(_datarow["CURD_ISSUED_COUNTRY_ID"].ToString());
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_ISSUED_STATE_ID"].ToString()))
                  {
                    _document.IssuedStateId = int.Parse(_datarow["CURD_ISSUED_STATE_ID"].ToString());
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_ISSUED_DATE"].ToString()))
                  {
                    // The stored value is the column's own DateTime. A value that is not a
                    // DateTime is skipped.
                    if (_datarow["CURD_ISSUED_DATE"] is DateTime)
                    {
                      _document.IssuedDate = (DateTime)_datarow["CURD_ISSUED_DATE"];
                    }
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_VERIFIED"].ToString()))
                  {
                    if (_datarow["CURD_VERIFIED"] is DateTime)
                    {
                      _document.VerifiedDate = (DateTime)_datarow["CURD_VERIFIED"];
                    }
                  }

                  if (!String.IsNullOrEmpty(_datarow["CURD_DOCUMENT_NUMBER"].ToString()))
                  {
                    _document.DocumentNumber = _datarow["CURD_DOCUMENT_NUMBER"].ToString();
                  }

                  _accountReception.ScannedDocuments.Add(_document);
                  break;

                default:
                  // Types 6000 to 6999 go into DocumentTypes keyed by offset, so 6002 is stored
                  // under key 2; a repeated type for the same record makes Add throw and ends the
                  // run.
                  if (_typeDetail >= 6000 &&
                    _typeDetail <= 6999)
                  {
                    //Document Types from 6000 to 6999
                    _accountReception.DocumentTypes.Add(_typeDetail - 6000, _curdData);
                  }
                  break;
              }// Fin switch TypeDetail
            }// Fin foreach

            // A failed save is logged and the loop goes on with the next record; an exception
            // instead ends the run.
            if (!_customersController.CustomersBusinessLogic.SaveCustomer(_accountReception, UpdateScannedDocument, true, _trx).Success)
            {
              Log.Error("Customers --> Update_CustomerRecord() --> SaveCustomer operation was not successful.");
            }

          }
        }
      }
      catch (Exception ex)
      {
        // The log names the account, detail type and first 50 characters of the data in use at the
        // failure; Math.Min keeps Substring in range for shorter data.
        Log.Error(" Update_CustomerRecord. SaveCustomer not update. AccountId: " + _accountID.ToString() + ". typeDetail:" + _typeDetail.ToString() + ". curdData:" + _curdData.Substring(0, Math.Min(50, _curdData.Length)));
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// If the date cannot be read, return null
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    private static DateTime? ParseDate(String dateTime)
    {
      // Exact parse in the invariant culture against both formats: an eight-digit string matches
      // the first, a twelve-digit one the second.
      String[] formats = { "yyyyMMdd", "yyyyMMddHHmm" };
      DateTime date;

      if (DateTime.TryParseExact(dateTime, formats, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
      {
        return date;
      }

      return null;
    }

    public static bool SynchronizeCustomerRecords()
    {
      // Synchronization is on while MS.NotSynchronizeCustomerRecordsTypes is empty; any value
      // switches to excluding the listed types.
      if (String.IsNullOrEmpty(GeneralParam.GetString(GP_RECEPTION_GROUP, "MS.NotSynchronizeCustomerRecordsTypes", "")))
      {
        return true;
      }

      return false;
    }

    public static string NotSynchronizeCustomerRecordsTypes()
    {
      // Returns the comma list of excluded detail types, or an empty string with a warning when
      // nothing is excluded.
      if (SynchronizeCustomerRecords())
      {
        Log.Warning("Call 'NotSynchronizeCustomerRecordsTypes' when 'Reception- MS.SynchronizeCustomerRecordsTypes' are disable");
        return "";
      }

      return GeneralParam.GetString(GP_RECEPTION_GROUP, "MS.NotSynchronizeCustomerRecordsTypes", "");
    }

    #region "ReduceQuality"

    //------------------------------------------------------------------------------
    // PURPOSE: Change image quanlity
    //
    //  PARAMS:
    //      - INPUT:
    //          - Image
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - Image
    //
    static Byte[] ReduceQuality(byte[] sourceImage)
    {
      // Targets 128 * 1024 = 131072 bytes, trying JPEG quality from 95 down to 50.
      return ReduceQualityEx(sourceImage, 95, 50, 128 * 1024);
      // Documents base quality of 95%, decreasing to a base of 50% in increments of 5% until 128Kbytes is reached.

    } // ReduceQuality

    //------------------------------------------------------------------------------
    // PURPOSE: Reduce the JPEG quality of the image until it fits the maximum size
    //
    //  PARAMS:
    //      - INPUT:
    //          - Image
    //          - MaxImgQuality:
    //          - MinImgQuality:
    //          - MaxImageSize:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      - byte[]
    //
    static Byte[] ReduceQualityEx(byte[] sourceImage, Int32 MaxImgQuality, Int32 MinImgQuality, Int32 MaxImageSize)
    {
      byte[] SmallerImage;
      // The source bytes are the fallback result: they are returned unchanged when already small
      // enough, when no JPEG codec is found, or when any step throws.
      SmallerImage = sourceImage;


      try
      {
        // A null image gives null.
        if (sourceImage == null)
          return null;

        // An image already within the size limit is returned as-is, without re-encoding, so it
        // keeps its original format.
        if (sourceImage.Length <= MaxImageSize)
          return sourceImage;

        // In order to achieve a better reduce, only one image at the time must be kept in memory.

        using (MemoryStream RawStream = new MemoryStream(sourceImage))
        {
          using (Image SourceImage = Image.FromStream(RawStream))
          {
            // The JPEG entry is picked by FormatID from GetImageDecoders and then passed to Save.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            ImageCodecInfo jpegEncode = null;
            foreach (ImageCodecInfo codec in codecs)
            {
              if (codec.FormatID.CompareTo(ImageFormat.Jpeg.Guid) == 0)
              {
                jpegEncode = codec;

                break;
              }
            }

            if (jpegEncode != null) // There should only be one image and one codec
            {
              // We reduce the image quality

              Int32 IMAGE_QUALITY_STEPS;
              IMAGE_QUALITY_STEPS = 5;

              Int32 ImageQualityStep;
              // IMAGE_QUALITY_STEPS is the number of steps, so the step size comes from the range:
              // (95 - 50 + 5 - 1) / 5 = 9, and qualities 95, 86, 77, 68, 59 and 50 are tried.
              // Math.Max keeps the step at least 1 when the range is small.
              ImageQualityStep = Math.Max(1, (MaxImgQuality - MinImgQuality + IMAGE_QUALITY_STEPS - 1) / IMAGE_QUALITY_STEPS);

              // At least do it once

              Int64 ImageQuality;
              ImageQuality = MaxImgQuality;

              EncoderParameters encParams;
              encParams = new EncoderParameters(1);

              using (MemoryStream SmallerStream = new MemoryStream())
              {
                while (true)
                {
                  // Each pass re-encodes the full source into the same stream from position 0.
                  // Position afterwards is the encoded size, and bytes past it are leftovers from
                  // a longer earlier pass.
                  encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, ImageQuality);
                  SmallerStream.Position = 0;
                  SourceImage.Save(SmallerStream, jpegEncode, encParams);

                  // Stops at the first quality that fits, or at the minimum quality even if still
                  // too large, so the result can exceed MaxImageSize.
                  if (SmallerStream.Position <= MaxImageSize || ImageQuality <= MinImgQuality)
                  {
                    break;
                  }

                  ImageQuality -= ImageQualityStep;
                  // Clamped so the last try is exactly MinImgQuality: with a step of 9, 55 - 9 =
                  // 46 becomes 50.
                  ImageQuality = Math.Max(MinImgQuality, ImageQuality);
                }

                Byte[] _tmp_smaller_image;

                // Only the first Position bytes of the internal buffer are copied, dropping
                // leftovers and unused capacity.
                _tmp_smaller_image = new byte[SmallerStream.Position];
                Buffer.BlockCopy(SmallerStream.GetBuffer(), 0, _tmp_smaller_image, 0, _tmp_smaller_image.Length);

                SmallerImage = _tmp_smaller_image;
              }
            }
          }
        }
      }
      catch
      {
        // Any decode or encode failure is swallowed, and the original bytes are returned.
        ;
      }

      return SmallerImage;

    } // ReduceQualityEx

    #endregion // ReduceQuality

    #endregion // Update Reception Customer Data

    #endregion

  } // class Customers
} // namespace WELVOLIA.Common.Entrances
