/*
 * Keeps customer reception records in the database and checks customers against blacklists. A
 * CUSTOMERS row owns a CUSTOMER_RECORDS row with an expiration, and that record owns many
 * CUSTOMER_RECORD_DETAILS rows, each holding one typed value. BuildRecordDetails flattens an
 * AccountsReception into such details for saving, and BuildAccountsReception rebuilds one when
 * reading. Most DB_ methods run on the caller's SqlTransaction and leave commit or rollback to it,
 * while the overloads without one open their own DB_TRX. Blacklist checks combine a remote XML
 * service with a local BlackList lookup, and results go to one registered handler per kind,
 * marshalled onto its control's thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using WELVOLIA.Common.Entrances.Entities;
using WELVOLIA.Common.Entrances.Entities.Persistence;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Exceptions;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.Utilities.Extensions;
using WELVOLIA.Entrances.BlackList.Model;
using WELVOLIA.Entrances.BlackList.Model.DTO;


namespace WELVOLIA.Common.Entrances
{
  /// <summary>
  /// Static only, so the handler registrations, the log-throttling tick and the last active host
  /// below are shared by every caller in the process.
  /// </summary>
  public static class Customers
  {
    /// <summary>
    /// Group and key of the general parameter giving how many days a new record stays valid;
    /// GetDefaultExpirationDate falls back to 90 when it is unset.
    /// </summary>
    public const string   GP_RECEPTION_GROUP = "Reception";
    public const string   GP_EXPIRATION_DAYS = "Record.ExpirationDays";

    /// <summary>
    /// Group and keys for the blacklist service. A non-empty WCP.FixedIP pins SendRequest to one
    /// host, and WCP.Port defaults to 7778 in both SendRequest and SendRequestToAvailableWS.
    /// </summary>
    public const string GP_BLACKLIST_SERVICE_GROUP = "BlackListService";
    public const string GP_BLACKLIST_SERVICE_IP = "WCP.FixedIP";
    public const string GP_BLACKLIST_SERVICE_PORT = "WCP.Port";

    /// <summary>
    /// Minimum gap, compared with Misc.GetElapsedTicks, between two logged
    /// WebServiceConnectionException messages in CheckAccountInBlackList and RefreshBlackListCache;
    /// m_stats_log_tick holds the tick of the last logged one and is shared by both methods.
    /// </summary>
    public const Int32 ELAPSED_LOG_TICK = 300000;

    private static Int32 m_stats_log_tick = 0;

    /// <summary>
    /// Host last tried by SendRequestToAvailableWS; SendRequest tries it before scanning the
    /// running-service list again. It stays null until the first scan.
    /// </summary>
    private static String m_last_active_IP = null;

    /// <summary>
    /// One control and handler per result kind; the control decides which thread the handler runs
    /// on. Set by the Register methods and cleared by UnregisterHandlers.
    /// </summary>
    private static Control m_remote_control_blacklist;
    private static BlackListResultHandler m_remote_handler_blacklist;

    private static Control m_remote_control_expired_docs;
    private static ExpiredDocumentsResultHandler m_remote_handler_expired_docs;

    /// <summary>
    /// A null Handler clears both fields and so switches blacklist notifications off. Otherwise
    /// both are stored as given, replacing any earlier registration. A null Ctrl with a non-null
    /// Handler is stored too, but NotifyToRemoteBlackList then returns without calling the handler.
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
    /// Same rules as RegisterHandler, for expired-document results: a null Handler clears both
    /// fields, anything else replaces the earlier pair.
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
    } // RegisterHandlerExpiredDocuments

    /// <summary>
    /// Reads both fields once into locals, so a concurrent RegisterHandler or UnregisterHandlers
    /// cannot change them between the null checks and the call. On a thread other than the
    /// control's, it queues itself with BeginInvoke and returns at once, so the checking code never
    /// waits for the UI; the re-entered call reads the fields again.
    /// </summary>
    private static void NotifyToRemoteBlackList(BlackListResultInfo Event)
    {
      // The empty catch swallows every exception, from the handler or from BeginInvoke, so a
      // failed notification never interrupts the check that sent it.
      try
      {

        Control _control = m_remote_control_blacklist;
        BlackListResultHandler _handler = m_remote_handler_blacklist;

        if (_control == null) { return; }

        if (_handler == null) { return; }

        if (_control.InvokeRequired)
        {
          _control.BeginInvoke(new BlackListResultHandler(NotifyToRemoteBlackList), new Object[] { Event });

          return;
        }

        _handler(Event);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Same pattern as NotifyToRemoteBlackList for expired-document results: snapshot the fields,
    /// return on a null control or handler, hop onto the control's thread when needed, and swallow
    /// all exceptions.
    /// </summary>
    private static void NotifyToRemoteExpiredDocuments(ExpiredDocumentsResultInfo Event)
    {
      try
      {
        Control _control = m_remote_control_expired_docs;
        ExpiredDocumentsResultHandler _handler = m_remote_handler_expired_docs;

        if (_control == null) { return; }

        if (_handler == null) { return; }

        if (_control.InvokeRequired)
        {
          _control.BeginInvoke(new ExpiredDocumentsResultHandler(NotifyToRemoteExpiredDocuments), new Object[] { Event });

          return;
        }

        _handler(Event);
      }
      catch { }
    }

    /// <summary>
    /// Chooses insert or update by whether a CUSTOMERS row exists for AccountId, not by whether a
    /// CUSTOMER_RECORDS row exists; UpdateCustomer copes with a customer that has no record yet.
    /// Both paths run on SqlTrx and report failure as false, leaving rollback to the caller.
    /// </summary>
    public static bool SaveCustomer(AccountsReception AccountsReceptionInfo, SqlTransaction SqlTrx)
    {
      if (!ExistCustomer(AccountsReceptionInfo.AccountId, SqlTrx))
      {
        return CreateCustomer(AccountsReceptionInfo, SqlTrx);
      }

      return UpdateCustomer(AccountsReceptionInfo, SqlTrx);
    }

    /// <summary>
    /// Exists a Persistence.Customer by Customer id
    /// </summary>
    public static bool ExistCustomer(Int64 CustomerId)
    {
      try
      {
        // Opens a transaction only to read; it is disposed without Commit. Any error is logged and
        // rethrown.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return ExistCustomer(CustomerId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveCustomer: There was an error saving record");
        Log.Exception(_ex);

        throw;
      }
    } // ExistCustomer

    /// <summary>
    /// Exists a Persistence.Customer by Customer id
    /// </summary>
    public static bool ExistCustomer(Int64 CustomerId, SqlTransaction SqlTrx)
    {
      // COUNT always yields exactly one row, even with no match, so Read needs no check; SQL
      // Server returns COUNT as int, which matches the Int32 cast. Example: no CUSTOMERS row for
      // the id gives 0 and so false.
      var _sb = new StringBuilder();

      _sb.AppendLine("  SELECT  COUNT(CUS_CUSTOMER_ID) AS COUNT ");
      _sb.AppendLine("  FROM    CUSTOMERS  ");
      _sb.AppendLine("  WHERE   CUS_CUSTOMER_ID = @pCustomerId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;

          using (var _reader = _cmd.ExecuteReader())
          {
            _reader.Read();

            return ((Int32) _reader["COUNT"] > 0);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("ExistCustomer: There was an error finding a custormer");
        Log.Exception(_ex);
        throw;
      }
    } // ExistCustomer

    /// <summary>
    /// Inserts in parent-to-child order: the CUSTOMERS row, then the CUSTOMER_RECORDS row, whose
    /// insert fills _record.RecordId, then every detail stamped with that id. Any failed step
    /// returns false at once with the earlier rows still pending in SqlTrx; exceptions are logged
    /// and also turned into false.
    /// </summary>
    public static bool CreateCustomer(AccountsReception AccountsReceptionInfo, SqlTransaction SqlTrx)
    {
      try
      {
        // date used to generate record and expiratio date
        DateTime _now = WGDB.Now;
        // Starts from the earliest scanned-document expiration capped by the default; an explicit
        // RecordExpiration further down replaces it.
        DateTime _expiration = GetRecordExpiration(AccountsReceptionInfo.ScannedDocuments);

        var _customer = new Customer { CustomerId = AccountsReceptionInfo.AccountId };

        // DB_InsertCustomer skips the insert when the row already exists, so a second call for the
        // same account does not fail at this step.
        if (!DB_InsertCustomer(_customer, SqlTrx))
        {
          return false;
        }

        if (AccountsReceptionInfo.RecordExpiration.HasValue)
        {
          _expiration = AccountsReceptionInfo.RecordExpiration.Value;
        }

        // create a record data
        var _record = new CustomerRecord
        {
          CustomerId = _customer.CustomerId,
          Created = _now,
          Deleted = false,
          Expiration = _expiration
        };

        // insert into db
        if (!DB_InsertRecord(_record, SqlTrx))
        {
          return false;
        }

        var _recordDetails = BuildRecordDetails(AccountsReceptionInfo);
        // _typeDoc carries the document type to later details. BuildRecordDetails adds
        // DOCUMENT_TYPE before DOCUMENT and before the scanned documents, so by then it holds the
        // parsed type; details before it pass -1. Example: DocumentType 2 is stored as "2", parsed
        // back to 2 and used to key the DOCUMENT detail. Non-numeric text makes TryParse set 0.
        Int32 _typeDoc = -1;

        foreach (var _recordDetail in _recordDetails)
        {
          if (_recordDetail.Type == ENUM_TYPE_DETAIL.DOCUMENT_TYPE)
          {
            Int32.TryParse(_recordDetail.Data, out _typeDoc);
          }
          // The id comes from DB_InsertRecord's output parameter; each detail needs it to point at
          // the new record.
          _recordDetail.RecordId = _record.RecordId;

          if (!DB_InsertRecordDetail(_recordDetail, SqlTrx, _typeDoc))
          {
            return false;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("CreateCustomer: There was an error creating new record");
        Log.Exception(ex);

        return false;
      }

      return true;
    } // CreateCustomer

    /// <summary>
    /// Snapshots the current record and details into history, writes the new expiration, then
    /// replaces all details by deleting and reinserting them, all on SqlTrx. Failures return false;
    /// exceptions are logged and become false.
    /// </summary>
    public static bool UpdateCustomer(AccountsReception AccountsReceptionInfo, SqlTransaction SqlTrx)
    {
      try
      {
        // date used to generate record and expiratio date
        var _record_not_found = false;
        // Same expiration rule as CreateCustomer: earliest scanned-document expiration capped by
        // the default, replaced by RecordExpiration when given.
        DateTime _expiration = GetRecordExpiration(AccountsReceptionInfo.ScannedDocuments);

        var _record = DB_GetRecordByCustomer(AccountsReceptionInfo.AccountId, SqlTrx);
        if (_record == null)
        {
          // The flag stops the detail replacement below, because CreateCustomer already inserts
          // the full set of details for a new record; the history copy and expiration write still
          // run on that new record.
          _record_not_found = true;
          // Update Account data
          CreateCustomer(AccountsReceptionInfo, SqlTrx);

          // Reread so _record carries the RecordId produced by CreateCustomer's insert.
          _record = DB_GetRecordByCustomer(AccountsReceptionInfo.AccountId, SqlTrx);
        }

        // save to history
        if (!DB_SaveRecordHistory(_record.RecordId, SqlTrx))
        {
          return false;
        }

        // The history copy above has to come first, because this expiration update and the detail
        // delete below overwrite or remove exactly the rows DB_SaveRecordHistory copies.
        if (AccountsReceptionInfo.RecordExpiration.HasValue)
        {
          _expiration = AccountsReceptionInfo.RecordExpiration.Value;
        }

        // update expiration date
        if (!DB_UpdateRecordExpiration(_record.RecordId, _expiration, SqlTrx))
        {
          return false;
        }

        // record exist, so delete record details to update them
        if (!_record_not_found)
        {
          // Physically removes every detail of the record, including rows flagged deleted, so the
          // fresh set from BuildRecordDetails fully replaces them.
          DB_DeleteRecordDetailsByRecord(_record.RecordId, SqlTrx);

          var _recordDetails = BuildRecordDetails(AccountsReceptionInfo);
          // Works as in CreateCustomer: set from the DOCUMENT_TYPE detail and passed to every
          // later insert so the document details are keyed by it.
          Int32 _typeDoc = -1;

          foreach (var _recordDetail in _recordDetails)
          {
            if (_recordDetail.Type == ENUM_TYPE_DETAIL.DOCUMENT_TYPE)
            {
              Int32.TryParse(_recordDetail.Data, out _typeDoc);
            }
            // add record id to record detail
            _recordDetail.RecordId = _record.RecordId;

            // insert new detail
            if (!DB_InsertRecordDetail(_recordDetail, SqlTrx, _typeDoc))
            {
              return false;
            }
          }
        } // record not found
      }
      catch (Exception ex)
      {
        Log.Error("UpdateCustomer: An error occurred while updating customer");
        Log.Exception(ex);

        return false;
      }

      return true;
    } // UpdateCustomer

    private static bool DB_SaveRecordHistory(Int64 RecordId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  DECLARE @Id bigint; ");

      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORDS_HISTORY ");
      _sb.AppendLine("          ( CURH_RECORD_ID ");
      _sb.AppendLine("          , CURH_CUSTOMER_ID ");
      _sb.AppendLine("          , CURH_DELETED ");
      _sb.AppendLine("          , CURH_CREATED ");
      _sb.AppendLine("          , CURH_EXPIRATION ");
      _sb.AppendLine("          , CURH_LOGDATE ) ");
      _sb.AppendLine("  SELECT ");
      _sb.AppendLine("            CUR_RECORD_ID ");
      _sb.AppendLine("          , CUR_CUSTOMER_ID ");
      _sb.AppendLine("          , CUR_DELETED ");
      _sb.AppendLine("          , CUR_CREATED ");
      _sb.AppendLine("          , CUR_EXPIRATION ");
      _sb.AppendLine("          , @pLogDate ");
      _sb.AppendLine("      FROM    CUSTOMER_RECORDS ");
      _sb.AppendLine("      WHERE   CUR_RECORD_ID = @pRecordId; ");

      _sb.AppendLine("  SET @Id = SCOPE_IDENTITY(); ");

      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORD_DETAILS_HISTORY ");
      _sb.AppendLine("          ( CURDH_RECORD_ID ");
      _sb.AppendLine("          , CURDH_DELETED ");
      _sb.AppendLine("          , CURDH_TYPE ");
      _sb.AppendLine("          , CURDH_DATA ");
      _sb.AppendLine("          , CURDH_CREATED ");
      _sb.AppendLine("          , CURDH_IMAGE ");
      _sb.AppendLine("          , CURDH_EXPIRATION ");
      _sb.AppendLine("          , CURDH_LOGDATE ) ");
      _sb.AppendLine("  SELECT ");
      _sb.AppendLine("            @Id ");
      _sb.AppendLine("          , CURD_DELETED ");
      _sb.AppendLine("          , CURD_TYPE ");
      _sb.AppendLine("          , CURD_DATA ");
      _sb.AppendLine("          , CURD_CREATED ");
      _sb.AppendLine("          , CURD_IMAGE ");
      _sb.AppendLine("          , CURD_EXPIRATION ");
      _sb.AppendLine("          , @pLogDate ");
      _sb.AppendLine("      FROM    CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("      WHERE   CURD_RECORD_ID = @pRecordId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
          _cmd.Parameters.Add("@pLogDate", SqlDbType.DateTime).Value = WGDB.Now;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveRecordHistory: An error occurred while saving record history");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_SaveRecordHistory

    /// <summary>
    /// Returns the earliest of the default expiration and every scanned-document expiration that
    /// has a value. Example: with 90 configured days and documents expiring in 30 and 200 days, the
    /// result is 30 days from now; with no dated documents it is now plus 90 days. A null list
    /// throws in the foreach.
    /// </summary>
    private static DateTime GetRecordExpiration(List<CustomerScannedDocument> ScannedDocuments)
    {
      DateTime _expiration = GetDefaultExpirationDate(null);

      foreach (var _doc in ScannedDocuments)
      {
        if (_doc.Expiration.HasValue)
        {
          if (_doc.Expiration.Value < _expiration)
          {
            _expiration = _doc.Expiration.Value;
          }
        }
      }

      return _expiration;
    } // GetRecordExpiration

    /// <summary>
    /// Takes now plus the configured days (90 when unset) and returns the earlier of that and
    /// documentDateExpiration. Example: 90 days and a document date 10 days ahead returns the
    /// document date; a null date, or one 120 days ahead, returns now plus 90 days. A negative
    /// parameter gives a date in the past.
    /// </summary>
    public static DateTime GetDefaultExpirationDate(DateTime? documentDateExpiration)
    {
      Int32 _expiration_days = 0;

      _expiration_days = GeneralParam.GetInt32(GP_RECEPTION_GROUP, GP_EXPIRATION_DAYS, 90);

      DateTime _expiration = WGDB.Now.AddDays(_expiration_days);

      //Expiration is min between expiration calculated and documentDateExpiration
      if (documentDateExpiration != null && _expiration > (DateTime)documentDateExpiration)
      {
        return (DateTime)documentDateExpiration;
      }

      return _expiration;
    } // GetDefaultExpirationDate

    /// <summary>
    /// Does nothing when reception is disabled. Otherwise runs the transactional overload in its
    /// own DB_TRX and commits only when that returns without throwing; errors are logged and
    /// rethrown.
    /// </summary>
    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, String ReasonDescription)
    {
      if (!WELVOLIA.Common.Misc.IsReceptionEnabled())
        return;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          AddToBlacklist(CardInfo, SessionInfo, InclusionDate, Reason, ReasonDescription, _db_trx.SqlTransaction);

          _db_trx.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Error("AddToBlacklist: There was an error.");
        Log.Exception(ex);

        throw;
      }
    } // AddToBlacklist

    /// <summary>
    /// Writes the internal blacklist row, then an AccountInBlacklist movement, both in
    /// SqlTransaction; either failing throws, so the caller can roll back both together. The
    /// reception check is repeated here, so calls made directly with a transaction are gated as
    /// well.
    /// </summary>
    public static void AddToBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, DateTime InclusionDate, ENUM_BLACKLIST_REASON Reason, String ReasonDescription, SqlTransaction SqlTransaction)
    {
      if (!WELVOLIA.Common.Misc.IsReceptionEnabled())
        return;

      try
      {
        // Insert in blacklist
        if (!DB_InsertBlackListInternal(new BlackListInternal
                                                        {
                                                          AccountId = CardInfo.AccountId,
                                                          InclusionDate = InclusionDate,
                                                          Reason = (Int16)Reason,
                                                          ReasonDescription = ReasonDescription
                                                        }, SqlTransaction))
        {
          throw new Exception("DB_InsertBlackListInternal: Can't insert blacklist internal");
        }

        // CurrentBalance goes in the fourth and seventh arguments with zero in the two between,
        // and ReasonDescription travels with the movement.
        AccountMovementsTable _accountMovementTable = new AccountMovementsTable(SessionInfo);
        _accountMovementTable.Add(0,
                                                  CardInfo.AccountId,
                                                  MovementType.AccountInBlacklist,
                                                  CardInfo.CurrentBalance,
                                                  0,
                                                  0,
                                                  CardInfo.CurrentBalance,
                                                  ReasonDescription);
        if (!_accountMovementTable.Save(SqlTransaction))
        {
          throw new Exception("DB_InsertBlackListInternal: Can't save account movement blacklist internal");
        }
      }
      catch (Exception ex)
      {
        Log.Error("AddToBlacklist: There was an error.");
        Log.Exception(ex);

        throw;
      }
    } // AddToBlacklist

    /// <summary>
    /// Runs the transactional overload in its own DB_TRX and commits only when it did not throw.
    /// Unlike AddToBlacklist, no reception-enabled check is made.
    /// </summary>
    public static void RemoveFromBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          RemoveFromBlacklist(CardInfo, SessionInfo, _db_trx.SqlTransaction);

          _db_trx.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Error("RemoveFromBlacklist: There was an error removing client form Blacklist");
        Log.Exception(ex);

        throw;
      }
    } // RemoveFromBlacklist

    /// <summary>
    /// Deletes every internal blacklist row of the account, then records an AccountNotInBlacklist
    /// movement with the current balance and an empty description. DB_RemoveFromBlackListInternal
    /// returns true even when no row matched, so removing an account that is not listed still
    /// writes the movement.
    /// </summary>
    public static void RemoveFromBlacklist(CardData CardInfo, CashierSessionInfo SessionInfo, SqlTransaction SqlTransaction)
    {
      try
      {
        // remove form blacklist
        if (!DB_RemoveFromBlackListInternal(CardInfo.AccountId, SqlTransaction))
        {
          throw new Exception("DB_RemoveFromBlackListInternal: Can't remove account from internal blacklist");
        }

        AccountMovementsTable _accountMovementTable = new AccountMovementsTable(SessionInfo);
        _accountMovementTable.Add(0,
                                                  CardInfo.AccountId,
                                                  MovementType.AccountNotInBlacklist,
                                                  CardInfo.CurrentBalance,
                                                  0,
                                                  0,
                                                  CardInfo.CurrentBalance,
                                                  "");
        if (!_accountMovementTable.Save(SqlTransaction))
        {
          throw new Exception("DB_RemoveFromBlackListInternal: Can't save account movement not blacklist internal");
        }
      }
      catch (Exception ex)
      {
        Log.Error("RemoveFromBlacklist: There was an error removing client form Blacklist");
        Log.Exception(ex);

        throw;
      }
    } // RemoveFromBlacklist

    /// <summary>
    /// Recomputes the expiration as the earlier of now plus the configured days and the record's
    /// current expiration, writes it and commits. Example: with 90 days, a record expiring in 200
    /// days is pulled in to 90 days from now, while one expiring in 10 days keeps its date. Any
    /// failure returns null, including a customer with no record, whose property access throws.
    /// </summary>
    public static DateTime? UpdateRecordExpiration(Int64 CustomerId)
    {
      DateTime _expiration;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // peek customer record
          var _customer_record = DB_GetRecordByCustomer(CustomerId, _db_trx.SqlTransaction);

          // try to find expiration date
          _expiration = GetDefaultExpirationDate(_customer_record.Expiration);

          if (!DB_UpdateRecordExpiration(_customer_record.RecordId, _expiration, _db_trx.SqlTransaction))
          {
            return null;
          }

          _db_trx.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Error("UpdateRecordExpiration: There was an error updating record expiration.");
        Log.Exception(ex);

        return null;
      }

      return _expiration;
    } // UpdateRecordExpiration

    /// <summary>
    /// Turns the reception data into one detail per field, in a fixed order that CreateCustomer and
    /// UpdateCustomer depend on: DOCUMENT_TYPE comes before DOCUMENT and before the scanned
    /// documents. Optional strings are skipped when null or empty and trimmed otherwise;
    /// nationality, gender, document type and country are always added as their ToString text.
    /// </summary>
    private static List<CustomerRecordDetail> BuildRecordDetails(AccountsReception AccountsReceptionInfo)
    {
      var _recordDetailsList = new List<CustomerRecordDetail>();

      // first name
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.FirstName))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.FIRST_NAME, AccountsReceptionInfo.FirstName.Trim()));
      }

      // second name
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.SecondName))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.SECOND_NAME, AccountsReceptionInfo.SecondName.Trim()));
      }

      // first surname
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.FirstSurname))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.FIRST_SURNAME, AccountsReceptionInfo.FirstSurname.Trim()));
      }

      // second surname
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.SecondSurname))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.SECOND_SURNAME, AccountsReceptionInfo.SecondSurname.Trim()));
      }

      // nacionality
      _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.NATIONALITY, AccountsReceptionInfo.Nacionality.ToString()));

      // gender
      _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.GENDER, AccountsReceptionInfo.Gender.ToString()));

      // document type
      _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.DOCUMENT_TYPE, AccountsReceptionInfo.DocumentType.ToString()));

      // document
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Document))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.DOCUMENT, AccountsReceptionInfo.Document.Trim()));
      }

      // country
      _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.COUNTRY, AccountsReceptionInfo.Country.ToString()));

      // comments
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Comments))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.COMMENTS, AccountsReceptionInfo.Comments.Trim()));
      }

      // birth date
      if (AccountsReceptionInfo.BirthDate.HasValue)
      {
        // Stored as yyyyMMdd, the exact format BuildAccountsReception parses back; text in any
        // other form would be skipped on reading.
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.BIRTH_DATE, AccountsReceptionInfo.BirthDate.Value.ToString("yyyyMMdd")));
      }
      // contact
      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Contact.Email))
      {
        // Contact itself must be non-null here; each contact field is added only when non-empty,
        // trimmed like the names.
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.EMAIL, AccountsReceptionInfo.Contact.Email.Trim()));
      }

      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Contact.FirstTelephone))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.FIRST_TEL_NUMBER, AccountsReceptionInfo.Contact.FirstTelephone.Trim()));
      }

      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Contact.SecondTelephone))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.SECOND_TEL_NUMBER, AccountsReceptionInfo.Contact.SecondTelephone.Trim()));
      }

      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Contact.Twitter))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.TWITTER, AccountsReceptionInfo.Contact.Twitter.Trim()));
      }

      if (!String.IsNullOrEmpty(AccountsReceptionInfo.Contact.Facebook))
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.FACEBOOK, AccountsReceptionInfo.Contact.Facebook.Trim()));
      }

      // An accepted agreement with no date yet gets the current time, written back into the input
      // object, then stored as invariant-culture text that BuildAccountsReception can read back
      // with DateTime.TryParse. A refused agreement is stored as an empty string, which
      // BuildAccountsReception skips, so AceptedAgreement reads back as false.
      if (AccountsReceptionInfo.AceptedAgreement)
      {
        AccountsReceptionInfo.AceptedAgreementDate = AccountsReceptionInfo.AceptedAgreementDate == new DateTime() ? WGDB.Now : AccountsReceptionInfo.AceptedAgreementDate;
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, AccountsReceptionInfo.AceptedAgreementDate.ToString(CultureInfo.InvariantCulture)));
      }
      else
      {
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, String.Empty));
      }

      // address
      foreach (var _address in AccountsReceptionInfo.Addresses)
      {
        // Each address becomes one XML_ADDRESS detail holding its XML; GetCustomerAddress and
        // BuildAccountsReception deserialize it back.
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.XML_ADDRESS, _address.ToXML()));
      }
      // scanned documents
      foreach (var _doc in AccountsReceptionInfo.ScannedDocuments)
      {
        // Scanned documents use the overload that also copies image, expiration and issue data
        // into the detail; DB_InsertRecordDetail stores their XML data without
        // dbo.EncryptDocumentNumber.
        _recordDetailsList.Add(NewCustomerRecordDetail(ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT, _doc));
      }

      // document types
      if (AccountsReceptionInfo.DocumentTypes != null)
      {
        foreach (var _docType in AccountsReceptionInfo.DocumentTypes)
        {
          // Extra document types are stored with the key shifted by 6000, and
          // BuildAccountsReception maps types 6000 to 6999 back by subtracting it. Example: key 5
          // with value "A1" is saved as type 6005 and read back as key 5; a key of 1000 or more
          // lands at 7000 or above and is not read back as a document type.
          _recordDetailsList.Add(NewCustomerRecordDetail(_docType.Key + 6000, _docType.Value));
        }
      }

      return _recordDetailsList;
    } // BuildRecordDetails

    // agreement stuff
    public static Boolean SaveAgreement(Int64 AccountId, SqlTransaction SqlTrx)
    {
      // Adds a new agreement detail stamped with the current time in invariant-culture text;
      // existing agreement details stay in place. A record must exist for the account, since a
      // null record makes the RecordId access throw. The default typeDoc of -1 means the detail
      // type itself keys dbo.EncryptDocumentNumber for the data.
      var _new_rec = NewCustomerRecordDetail(ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, WGDB.Now.ToString(CultureInfo.InvariantCulture));
      var _customer_record = DB_GetRecordByCustomer(AccountId, SqlTrx);
      _new_rec.RecordId = _customer_record.RecordId;

      if (!DB_InsertRecordDetail(_new_rec, SqlTrx))
      {
        return false;
      }

      return true;
    } // SaveAgreement

    /// <summary>
    /// Same as the overload above but stores the caller's Data, which BuildAccountsReception later
    /// reads as a date in yyyyMMddHHmm or invariant form, else as DateTime.MinValue.
    /// </summary>
    public static Boolean SaveAgreement(Int64 AccountId, String Data, SqlTransaction SqlTrx)
    {
      var _new_rec = NewCustomerRecordDetail(ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, Data);
      var _customer_record = DB_GetRecordByCustomer(AccountId, SqlTrx);
      _new_rec.RecordId = _customer_record.RecordId;

      if (!DB_InsertRecordDetail(_new_rec, SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Overwrites the data of every agreement detail of the account's record. Returns false when
    /// there is no record, when no agreement detail exists to change, or on error; unlike
    /// SaveAgreement it never adds a detail.
    /// </summary>
    public static Boolean UpdateAgreement(Int64 AccountId, String Data, SqlTransaction SqlTrx)
    {
      try
      {
        var _customer_record = DB_GetRecordByCustomer(AccountId, SqlTrx);
        if (_customer_record != null)
        {
          return DB_UpdateAgreement(_customer_record.RecordId, Data, Entrances.Enums.ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, SqlTrx);
        }
        return false;
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateAgreement: There was an error updating record");
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Success means at least one row changed; the enum value is sent as the integer of the Type
    /// parameter.
    /// </summary>
    private static bool DB_UpdateAgreement(Int64 CustomerRecordId, String Data, ENUM_TYPE_DETAIL Type, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE CUSTOMER_RECORD_DETAILS");
      _sb.AppendLine("     SET  CURD_DATA = @pData");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  AND CURD_TYPE = @pType");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = Data;
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;

          return _cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateAgreement: There was an error updating record");
        Log.Exception(_ex);

        return false;
      }
    }

    /// <summary>
    /// Physically deletes all agreement details of the account's record and returns true even when
    /// there were none; a missing record makes the RecordId access throw.
    /// </summary>
    public static Boolean DeleteAgreement(Int64 AccountId, SqlTransaction SqlTrx)
    {
      var _customer_record = DB_GetRecordByCustomer(AccountId, SqlTrx);

      if (!DB_DeleteRecordDetailsByRecordIdAndType(_customer_record.RecordId, ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT, SqlTrx))
      {
        return false;
      }

      return true;
    } // DeleteAgreement

    /// <summary>
    /// Base factory: each detail starts not deleted, with Created set to WGDB.Now; RecordId is
    /// filled in later by the caller before insertion.
    /// </summary>
    private static CustomerRecordDetail NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, String Data, Byte[] Image, DateTime? DocumentExpiration = null)
    {
      return new CustomerRecordDetail
      {
        Created = WGDB.Now,
        Data = Data,
        Image = Image,
        Deleted = false,
        Expiration = DocumentExpiration,
        Type = Type
      };
    } // NewCustomerRecordDetail

    /// <summary>
    /// Integer overload for computed types such as the 6000-based document-type keys from
    /// BuildRecordDetails; the cast keeps any value, named by the enum or not.
    /// </summary>
    private static CustomerRecordDetail NewCustomerRecordDetail(Int32 Type, String Data, Byte[] Image, DateTime? DocumentExpiration = null)
    {
      return new CustomerRecordDetail
      {
        Created = WGDB.Now,
        Data = Data,
        Image = Image,
        Deleted = false,
        Expiration = DocumentExpiration,
        Type = (ENUM_TYPE_DETAIL)Type
      };
    } // NewCustomerRecordDetail

    /// <summary>
    /// Stores the document's XML as Data and also copies its image, expiration, issue country,
    /// state and date, verification date and number into the detail, so DB_InsertRecordDetail can
    /// write them to their own columns.
    /// </summary>
    private static CustomerRecordDetail NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, CustomerScannedDocument ScannedDocument)
    {
      return new CustomerRecordDetail
      {
        Created = WGDB.Now,
        Data = ScannedDocument.ToXML(),
        Image = ScannedDocument.Image,
        Deleted = false,
        Expiration = ScannedDocument.Expiration,
        Type = Type,
        IssuedCountryId = ScannedDocument.IssuedCountryId,
        IssuedStateId = ScannedDocument.IssuedStateId,
        IssuedDate = ScannedDocument.IssuedDate,
        VerifiedDate = ScannedDocument.VerifiedDate,
        DocumentNumber = ScannedDocument.DocumentNumber
      };
    } // NewCustomerRecordDetail

    /// <summary>
    /// Shorthands without an image, used for the plain text details.
    /// </summary>
    private static CustomerRecordDetail NewCustomerRecordDetail(ENUM_TYPE_DETAIL Type, String Data, DateTime? DocumentExpiration = null)
    {
      return NewCustomerRecordDetail(Type, Data, null, DocumentExpiration);
    } // NewCustomerRecordDetail

    private static CustomerRecordDetail NewCustomerRecordDetail(int Type, String Data, DateTime? DocumentExpiration = null)
    {
      return NewCustomerRecordDetail(Type, Data, null, DocumentExpiration);
    } // NewCustomerRecordDetail

    /// <summary>
    /// Rebuilds an AccountsReception from a record and its details, the reverse of
    /// BuildRecordDetails. Details with empty data, and numeric or date details that fail to parse,
    /// are skipped and leave the new object's default; when several details share a type the last
    /// one in the list wins, except addresses and scanned documents, which accumulate.
    /// </summary>
    private static AccountsReception BuildAccountsReception(CustomerRecord Record, List<CustomerRecordDetail> RecordDetails)
    {
      AccountsReception _record = new AccountsReception();

      _record.AccountId = Record.CustomerId;
      _record.RecordExpiration = Record.Expiration;
      _record.CreationDate = Record.Created;

      // DocumentTypes is reset so that only types found in RecordDetails end up in it.
      if (_record.DocumentTypes == null)
      {
        _record.DocumentTypes = new Dictionary<int, string>();
      }
      else
      {
        _record.DocumentTypes.Clear();
      }

      foreach (var _recordDetail in RecordDetails)
      {
        if (String.IsNullOrEmpty(_recordDetail.Data))
        {
          continue;
        }

        DateTime _date;
        Int32 _num;

        switch (_recordDetail.Type)
        {
          case ENUM_TYPE_DETAIL.BIRTH_DATE:
            // A parse failure uses continue, skipping only this detail while the loop goes on with
            // the rest.
            if (!DateTime.TryParseExact(
                      _recordDetail.Data,
                      "yyyyMMdd",
                      CultureInfo.InvariantCulture,
                      DateTimeStyles.None,
                      out _date))
            {
              continue;
            }
            _record.BirthDate = _date;
            break;

          case ENUM_TYPE_DETAIL.COMMENTS:
            _record.Comments = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.COUNTRY:
            // Country, document type, gender and nationality need plain integer text; anything
            // else leaves the field unset.
            if (!Int32.TryParse(_recordDetail.Data, out _num))
            {
              continue;
            }
            _record.Country = _num;
            break;

          case ENUM_TYPE_DETAIL.DOCUMENT:
            _record.Document = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.DOCUMENT_TYPE:
            if (!Int32.TryParse(_recordDetail.Data, out _num))
            {
              continue;
            }
            _record.DocumentType = _num;
            break;

          case ENUM_TYPE_DETAIL.EMAIL:
            _record.Contact.Email = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.FIRST_NAME:
            _record.FirstName = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.FIRST_SURNAME:
            _record.FirstSurname = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.SECOND_TEL_NUMBER:
            _record.Contact.SecondTelephone = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.GENDER:
            if (!Int32.TryParse(_recordDetail.Data, out _num))
            {
              continue;
            }
            _record.Gender = _num;
            break;

          case ENUM_TYPE_DETAIL.NATIONALITY:
            if (!Int32.TryParse(_recordDetail.Data, out _num))
            {
              continue;
            }
            _record.Nacionality = _num;
            break;

          case ENUM_TYPE_DETAIL.SECOND_NAME:
            _record.SecondName = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.SECOND_SURNAME:
            _record.SecondSurname = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.FIRST_TEL_NUMBER:
            _record.Contact.FirstTelephone = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.TWITTER:
            _record.Contact.Twitter = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.FACEBOOK:
            _record.Contact.Facebook = _recordDetail.Data;
            break;

          case ENUM_TYPE_DETAIL.ACEPTED_AGREEMENT:
            // Any non-empty agreement detail means accepted. Data in neither yyyyMMddHHmm form nor
            // the invariant-culture text written by BuildRecordDetails gives
            // DateTime.MinValue.
            _record.AceptedAgreement = true;
            if (DateTime.TryParseExact(
                     _recordDetail.Data,
                     "yyyyMMddHHmm",
                     CultureInfo.InvariantCulture,
                     DateTimeStyles.None,
                     out _date)
                || DateTime.TryParse(
                     _recordDetail.Data,
                     CultureInfo.InvariantCulture,
                     DateTimeStyles.None,
                     out _date))
            {
              _record.AceptedAgreementDate = _date;
            }
            else
            {
              // It is supposed that the conditions were accepted at the creation of the account.
              _record.AceptedAgreementDate = DateTime.MinValue;
            }
            break;

          case ENUM_TYPE_DETAIL.XML_ADDRESS:
            try
            {
              // A malformed address is logged with its raw data and dropped; the remaining details
              // are still read.
              _record.Addresses.Add(XmlSerializationHelper.Deserialize<CustomerAddress>(_recordDetail.Data));
            }
            catch (Exception _ex)
            {
              Log.Error(String.Format(
                  "BuildAccountsReception: There was an error trying to Deserialize Data: {0}", _recordDetail.Data)
                  );
              Log.Exception(_ex);
            }
            break;

          case ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT:
            try
            {
              // Expiration and image come from the detail's own columns and override whatever the
              // XML carried; a deserialization failure is logged and the document dropped.
              var _doc = XmlSerializationHelper.Deserialize<CustomerScannedDocument>(_recordDetail.Data);
              _doc.Expiration = _recordDetail.Expiration;
              _doc.Image = _recordDetail.Image;

              _record.ScannedDocuments.Add(_doc);
            }
            catch (Exception _ex)
            {
              Log.Error(String.Format(
                  "BuildAccountsReception: There was an error trying to Deserialize Data: {0}", _recordDetail.Data)
                  );
              Log.Exception(_ex);
            }
            break;

          // not standard data
          default:
            // Types 6000 to 6999 are document-type entries from BuildRecordDetails; subtracting
            // 6000 restores the key, so 6005 becomes 5. Any other unknown type is ignored.
            if ((Int32)_recordDetail.Type > 5999 &&
                (Int32)_recordDetail.Type < 7000)
            {
              // get properly document type key
              var _docType = (Int32)_recordDetail.Type - 6000;

              if (_record.DocumentTypes.ContainsKey(_docType))
              {
                _record.DocumentTypes[_docType] = _recordDetail.Data;
              }
              else
              {
                _record.DocumentTypes.Add(_docType, _recordDetail.Data);
              }
            }
            break;
        }
      }

      return _record;
    } // BuildAccountsReception

    /// <summary>
    /// Returns null instead of throwing for data that fails to deserialize.
    /// </summary>
    public static CustomerAddress GetCustomerAddress(String Data)
    {
      try
      {
        return XmlSerializationHelper.Deserialize<CustomerAddress>(Data);
      }
      catch (Exception)
      {
        return null;
      }
    } // GetCustomerAddress

    /// <summary>
    /// Reads the record and its non-deleted, non-scanned details, each in its own read-only
    /// transaction, and rebuilds the reception data; returns null when the customer has no record.
    /// Scanned documents are not loaded here; GetScannedDocuments reads them.
    /// </summary>
    public static AccountsReception GetCustomerData(Int64 CustomerId)
    {
      try
      {
        var _record = DB_GetRecordByCustomer(CustomerId);

        if (_record == null)
        {
          return null;
        }

        var _record_details = DB_GetActiveRecordDetailsWithoutScanDocuments(_record.RecordId);

        return BuildAccountsReception(_record, _record_details);
      }
      catch (Exception ex)
      {
        Log.Error("GetCustomerData: There was an error looking for customer data");
        Log.Exception(ex);

        throw;
      }
    } // GetCustomerData

    /// <summary>
    /// Returns an empty list when the customer has no record. Each active scanned-document detail
    /// is deserialized from its XML and then overlaid with column values, so the columns win over
    /// the XML for expiration, image, number, issue data and verification date; ScannedDate is
    /// taken from the verification date. Errors are logged and rethrown.
    /// </summary>
    public static List<CustomerScannedDocument> GetScannedDocuments(Int64 CustomerId)
    {
      try
      {
        List<CustomerScannedDocument> _scanned_docs = new List<CustomerScannedDocument>();

        var _record = DB_GetRecordByCustomer(CustomerId);

        if (_record == null)
        {
          return _scanned_docs;
        }

        var _record_details = DB_GetActiveRecordDetailsOnlyScannedDocuments(_record.RecordId);
        CustomerScannedDocument _doc;

        foreach (var _recordDetail in _record_details)
        {
          _doc = XmlSerializationHelper.Deserialize<CustomerScannedDocument>(_recordDetail.Data);

          _doc.Expiration = _recordDetail.Expiration;
          _doc.Image = _recordDetail.Image;
          _doc.DocumentNumber = _recordDetail.DocumentNumber;
          _doc.IssuedDate = (DateTime?)_recordDetail.IssuedDate;
          // A null issue country or state id reads back as 0.
          _doc.IssuedCountryId = _recordDetail.IssuedCountryId == null ? 0 : _recordDetail.IssuedCountryId;
          _doc.IssuedStateId = _recordDetail.IssuedStateId == null ? 0 : _recordDetail.IssuedStateId;
          _doc.IssuedDate = _recordDetail.IssuedDate;
          _doc.VerifiedDate = _recordDetail.VerifiedDate;
          _doc.ScannedDate = _recordDetail.VerifiedDate;
          // RecordId, DetailId and CustomerId let UpdateScannedDocument find this detail and its
          // account again.
          _doc.RecordId = _recordDetail.RecordId;
          _doc.DetailId = _recordDetail.RecordDetailId;
          _doc.CustomerId = CustomerId;

          _scanned_docs.Add(_doc);
        }

        return _scanned_docs;
      }
      catch (Exception ex)
      {
        Log.Error("GetScannedDocuments: There was an error getting scanned documents");
        Log.Exception(ex);

        throw;
      }
    } // GetScannedDocuments

    /// <summary>
    /// Copies each field of the edited document that differs from its stored detail. On a site that
    /// is not the MultiSite center, a change also records an ACCOUNT_PERSONALIZATION operation and
    /// movement in a separate transaction, after an optional duplicate-number check that can stop
    /// everything with false. The detail is then rewritten in another transaction whether or not
    /// anything changed, and its first child detail gets the new number as data.
    /// </summary>
    public static Boolean UpdateScannedDocument(CustomerScannedDocument document, out Boolean isDocNumberDuplicated, String user = "")
    {
      Boolean _modified = false;
      Boolean _doc_number_modified = false;
      Boolean _is_center = WELVOLIA.Common.GeneralParam.GetBoolean("MultiSite", "IsCenter");
      Int64 _operation_id = 0;

      isDocNumberDuplicated = false;

      // The movement is attributed to the given user on this machine, with terminal and cashier
      // session ids of 0.
      CashierSessionInfo _cashier_session_info = CommonCashierInformation.CashierSessionInfo();
      _cashier_session_info.AuthorizedByUserName = user;
      _cashier_session_info.TerminalId = 0;
      _cashier_session_info.TerminalName = Environment.MachineName;
      _cashier_session_info.CashierSessionId = 0;

      try
      {
        // get corresponding record detail
        var _record_detail = DB_GetRecordDetail(document.DetailId);

        if (_record_detail == null)
        {
          throw new Exception("There is no record for the requested document");
        }
        // For MES: Search the current data card to update Operation and Account_movements.
        CardData _card_data = new CardData();
        // The current balance is read here so the movement below can carry it.
        CardData.DB_CardGetAllData(document.CustomerId, _card_data);

        // If data not match, will require save the new data
        if (_record_detail.Data != XmlSerializationHelper.Serialize<CustomerScannedDocument>(document))
        {
          // Stored XML and freshly serialized XML are compared as strings; any textual difference
          // counts as a change.
          _record_detail.Data = XmlSerializationHelper.Serialize<CustomerScannedDocument>(document);

          _modified = true;
        }

        // check if expiration is different
        if (_record_detail.Expiration != document.Expiration)
        {
          _record_detail.Expiration = document.Expiration;

          _modified = true;
        }

        // check if image is different
        if (_record_detail.Image != document.Image)
        {
          // Byte arrays are compared by reference with !=, so a new array holding the same bytes
          // still counts as a change.
          _record_detail.Image = document.Image;

          _modified = true;
        }

        // check if image issuing country id
        if (_record_detail.IssuedCountryId != document.IssuedCountryId)
        {
          _record_detail.IssuedCountryId = document.IssuedCountryId;

          _modified = true;
        }

        // check if issuing state id
        if (_record_detail.IssuedStateId != document.IssuedStateId)
        {
          _record_detail.IssuedStateId = document.IssuedStateId;

          _modified = true;
        }

        // check if issua date is different
        if (_record_detail.IssuedDate != document.IssuedDate)
        {
          // A null new issue date is ignored, so an existing issue date is kept rather than
          // cleared.
          if (document.IssuedDate != null)
          {
            _record_detail.IssuedDate = document.IssuedDate;

            _modified = true;
          }
        }

        // check if verification date
        if (_record_detail.VerifiedDate != document.VerifiedDate)
        {
          _record_detail.VerifiedDate = document.VerifiedDate;

          _modified = true;
        }

        // check document number change
        if (_record_detail.DocumentNumber != document.DocumentNumber)
        {
          _record_detail.DocumentNumber = document.DocumentNumber;

          _modified = true;
          // The number change is tracked on its own because only it triggers the duplicate check
          // below.
          _doc_number_modified = true;
        }

        // Center sites skip the operation and movement; elsewhere they are written only when some
        // field changed.
        if (!_is_center && _modified)
        {
          using (var trx = new DB_TRX())
          {
            if (_doc_number_modified && !Misc.IsAllowedDuplicateDocNumber())
            {
              // One stored match is enough to refuse; the out flag lets the caller tell a
              // duplicate number apart from the other false results.
              if (CheckDuplicateDocNumber(_record_detail.DocumentNumber, document.CustomerId, document.DocumentTypeId, trx.SqlTransaction) >= 1)
              {
                isDocNumberDuplicated = true;
                return false;
              }
            }


            // Each failure returns false before Commit, so neither the operation nor the movement
            // is committed and the detail update below is not reached.
            if (!Operations.DB_InsertOperation(OperationCode.ACCOUNT_PERSONALIZATION, document.CustomerId, 0, 0, 0, 0,
                                               0, 0, 0, String.Empty, out _operation_id, trx.SqlTransaction))
            {
              Log.Error("DB_UpdateDataCard. Card not updated. Card: " + document.CustomerId);
              return false;
            }

            AccountMovementsTable _mov_table = new AccountMovementsTable(_cashier_session_info);
            if (!_mov_table.Add(_operation_id, document.CustomerId, MovementType.AccountPersonalization, _card_data.CurrentBalance, 0, 0, _card_data.CurrentBalance))
            {
              Log.Error("DB_UpdateDataCard. Card not updated. Card: " + document.CustomerId);
              return false;
            }
            if (!_mov_table.Save(trx.SqlTransaction))
            {
              Log.Error("DB_UpdateDataCard. Card not updated. Card: " + document.CustomerId);

              return false;
            }
            trx.Commit();
          }
        }


        // Runs outside the block above in its own transaction, so it also happens on center sites
        // and when nothing changed; the movement transaction has already been committed by this
        // point.
        DB_UpdateActiveRecordDetails(_record_detail, document.DocumentTypeId);

        // Only the first child detail returned gets the new document number as its Data; any
        // further children keep theirs.
        var _child_doc = DB_GetChildrenRecordDetails(_record_detail.RecordDetailId);
        if (_child_doc != null && _child_doc.Count > 0)
        {
          var _doc_type = _child_doc[0];

          _doc_type.Data = document.DocumentNumber;
          DB_UpdateActiveRecordDetails(_doc_type);
        }
      }
      catch (Exception ex)
      {
        Log.Error("UpdateScannedDocument: There was an error getting scanned documents");
        Log.Exception(ex);

        throw;
      }


      return true;
    } // UpdateScannedDocument

    /// <summary>
    /// Counts CURD_TYPE 501 rows whose stored number, passed through dbo.DecryptDocumentNumber with
    /// the given account id and document type, equals DocNumber. A null accountId becomes 0. Any
    /// error is logged and returns 0, which UpdateScannedDocument treats as no duplicate.
    /// </summary>
    public static int CheckDuplicateDocNumber(String DocNumber, Int64? accountId, Int32 docTypeId, SqlTransaction SqlTrx)
    {

      StringBuilder _sb;
      Object _obj;
      Int32 _num = 0;

      _sb = new StringBuilder();

      if (accountId == null)
      {
        accountId = 0;
      }

      try
      {

        using (SqlCommand _cmd = new SqlCommand())
        {
          _sb.AppendLine(" SELECT   COUNT (dbo.DecryptDocumentNumber(@AccountId, @DocumentType, @pHolderId)) ");
          _sb.AppendLine("   FROM   CUSTOMER_RECORD_DETAILS                                                  ");
          _sb.AppendLine("  WHERE   CURD_TYPE = 501                                                             ");
          // filter numbers that are no equals
          _sb.AppendLine("    AND   dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) = @pHolderId                                             ");

          _cmd.Parameters.Add("@pHolderId", SqlDbType.NVarChar, 50).Value = DocNumber;
          // Encrypt 
          _cmd.Parameters.Add("@AccountId", SqlDbType.NVarChar, 50).Value = accountId;
          _cmd.Parameters.Add("@DocumentType", SqlDbType.NVarChar, 50).Value = docTypeId;

          _cmd.CommandText = _sb.ToString();
          _cmd.Connection = SqlTrx.Connection;
          _cmd.Transaction = SqlTrx;

          _obj = _cmd.ExecuteScalar();

          // COUNT always returns one row, so these checks only guard the scalar; SQL Server's int
          // COUNT matches the Int32 cast.
          if (_obj == null || _obj == DBNull.Value)
          {
            _num = 0;
          }
          else
          {
            _num = (Int32)_obj;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("CheckDuplicateDocNumber: There was an error checking existing document numbers");
        Log.Exception(ex);

        return 0;
      }

      return _num;
    }

    /// <summary>
    /// Reports only through NotifyToRemoteExpiredDocuments: Processing first, then exactly one of
    /// HasExpiredDocuments, DoesNotHaveExpiredDocuments or Error. An expired record decides the
    /// result without reading details; any exception, including one from a missing record, reports
    /// Error.
    /// </summary>
    public static void CheckCustomerHasExpiredDocuments(Int64 CustomerId)
    {
      try
      {
        NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo() { Result = ExpiredDocumentsResult.Processing });

        var _record = DB_GetRecordByCustomer(CustomerId);
        // Compares calendar dates only, so a record expiring today is not yet expired while one
        // that expired yesterday is.
        if (_record.Expiration != null && _record.Expiration.Value.Date < WGDB.Now.Date)
        {
          NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo() { Result = ExpiredDocumentsResult.HasExpiredDocuments });

          return;
        }

        List<CustomerRecordDetail> _record_details = DB_GetActiveRecordDetails(_record.RecordId);
        Boolean _expired = false;

        foreach (CustomerRecordDetail _record_detail in _record_details)
        {
          // Details use a looser bound than the record: only an expiration before yesterday's
          // midnight counts. Example: a detail expiring yesterday at midnight or later is not
          // expired, one expiring two days ago is. Deleted details are not read at all.
          if (_record_detail.Expiration != null && _record_detail.Expiration < WGDB.Now.Date.AddDays(-1))
          {
            _expired = true;
          }
        }

        if (_expired == false)
          NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo() { Result = ExpiredDocumentsResult.DoesNotHaveExpiredDocuments });
        else
          NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo() { Result = ExpiredDocumentsResult.HasExpiredDocuments });
      }
      catch (Exception ex)
      {
        Log.Error("DB_SaveRecordHistory: There was an error saving record");
        Log.Exception(ex);

        NotifyToRemoteExpiredDocuments(new ExpiredDocumentsResultInfo() { Result = ExpiredDocumentsResult.Error });
      }
    }

    /// <summary>
    /// Fills the list of hosts running the given protocol, in a transaction used only to read and
    /// never committed; returns false with a log message when DB_GetRunningServices returns false.
    /// </summary>
    private static Boolean GetListOfRunningServicesIP(String Protocol, out List<String> ListOfRunningServicesIP)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (!Services.DB_GetRunningServices(Protocol, _db_trx.SqlTransaction, out ListOfRunningServicesIP))
        {
          Log.Message("GetListOfRunningServicesIP: Not running services found for:" + Protocol);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Tries each running WCP host in list order on the configured port and returns the first
    /// response. m_last_active_IP is set before each attempt, so after a success it names the host
    /// that answered and SendRequest tries it first next time. Each failure is logged; when all
    /// fail, or the list is empty, it throws.
    /// </summary>
    private static XmlDocument SendRequestToAvailableWS(XmlDocument Request)
    {
      String _black_list_service_port;
      List<String> _ip_list;

      if (!GetListOfRunningServicesIP("WCP", out _ip_list))
      {
        throw new Exception("Error: GetListOfRunningServicesIP");
      }

      _black_list_service_port = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_PORT, "7778");

      foreach (String _ip in _ip_list)
      {
        try
        {
          m_last_active_IP = _ip;
          return CallService(Misc.GetIPAndPort(m_last_active_IP, _black_list_service_port), Request);
        }
        catch (Exception _exception)
        {
          Log.Exception(_exception);
        }
      }

      throw new Exception("Error SendRequestToAvailableWS");
    }

    /// <summary>
    /// Picks the host in three steps: the fixed IP from WCP.FixedIP, whose failure goes straight to
    /// the caller with no fallback; else the last active host, whose failure is logged; else a
    /// fresh scan through SendRequestToAvailableWS. AccountId only adds context to the log.
    /// </summary>
    private static XmlDocument SendRequest(XmlDocument Request, Int64? AccountId)
    {
      String _black_list_service_ip;
      String _black_list_service_port;

      _black_list_service_ip = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_IP, "");
      _black_list_service_port = GeneralParam.GetString(GP_BLACKLIST_SERVICE_GROUP, GP_BLACKLIST_SERVICE_PORT, "7778");

      if (!String.IsNullOrEmpty(_black_list_service_ip))
      {
        return CallService(Misc.GetIPAndPort(_black_list_service_ip, _black_list_service_port), Request);
      }

      if (!String.IsNullOrEmpty(m_last_active_IP))
      {
        try
        {
          return CallService(Misc.GetIPAndPort(m_last_active_IP, _black_list_service_port), Request);
        }
        catch (Exception _exception)
        {
          if (AccountId != null)
          {
            Log.Message(String.Format("There was an error validating Account Id ({0}) in black list service", AccountId));
          }
          Log.Exception(_exception);
        }
      }

      return SendRequestToAvailableWS(Request);
    }

    /// <summary>
    /// Checks the customer's documents, birth date, account id and visible names against the remote
    /// blacklist service and then the local BlackList table, merging matches from both. A service
    /// failure alone does not fail the check: Error is set only when the service failed and the
    /// local lookup found nothing. Sends Processing first and the final result last; when the
    /// barred list is disabled it returns the empty result without notifying.
    /// </summary>
    public static BlackListResultInfo CheckAccountInBlackList(ICustomerNameAndId CustomerDetails)
    {
      BlackListResultInfo _check_result = new BlackListResultInfo() { AccountId = CustomerDetails.AccountId ?? -1 };
      BlackListResultInfo _result = _check_result;
      BlackListServiceResult _bl_result;
      Boolean _service_error = false;
      BlackList _bl = new BlackList();

      if (!Misc.BarredListEnabled())
      {
        return _result;
      }
      try
      {
        NotifyToRemoteBlackList(new BlackListResultInfo() { Processing = true, AccountId = CustomerDetails.AccountId ?? -1 });

        // Each ID document adds two entries: its type under 10000 plus the key and its number
        // under 20000 plus the key. Example: key 3 with number "X9" gives 10003 mapped to "3" and
        // 20003 mapped to "X9". Dictionary.Add throws on a repeated key, which the outer catch
        // turns into an Error result.
        Dictionary<Int32, String> _documents = new Dictionary<Int32, String>();

        // Receive a document that is not in the filter table
        foreach (var _doc in CustomerDetails.IDDocuments)
        {
          _documents.Add(10000 + _doc.Key, _doc.Key.ToString());
          _documents.Add(20000 + _doc.Key, _doc.Value);
        }

        // The birth date is sent only when set and not MinValue, as an XML date-time string in UTC
        // mode.
        if (CustomerDetails.HolderBirthDate != null && CustomerDetails.HolderBirthDate != DateTime.MinValue)
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.DATE_OF_BIRTH, XmlConvert.ToString(CustomerDetails.HolderBirthDate.Value, XmlDateTimeSerializationMode.Utc));
        }

        // The account id is sent only when positive; a null id also makes every result's AccountId
        // -1.
        if (CustomerDetails.AccountId != null && CustomerDetails.AccountId > 0)
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.ACCOUNT, CustomerDetails.AccountId.Value.ToString());
        }

        // Each name is sent when its Account.VisibleField flag is on, which is the default, even
        // when the name itself is null or empty.
        if (GeneralParam.GetBoolean("Account.VisibleField", "Name3", true))
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.NAME3, CustomerDetails.HolderName3);
        }

        if (GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.NAME4, CustomerDetails.HolderName4);
        }

        if (GeneralParam.GetBoolean("Account.VisibleField", "Name1", true))
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.NAME1, CustomerDetails.HolderName1);
        }

        if (GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
        {
          _documents.Add((Int32)ACCOUNT_HOLDER_ID_TYPE.NAME2, CustomerDetails.HolderName2);
        }
        

        // Type names the request kind, as RefreshBlackListCache does with RefreshCache.
        BlackListDocuments _blacklist_documents = _documents.ToBlackListDocuments();
        _blacklist_documents.Type = "CheckDocumentsAreNotBlackListed";

        XmlDocument _request = new XmlDocument();
        _request.LoadXml(XmlSerializationHelper.Serialize(_blacklist_documents));

        _bl_result = new BlackListServiceResult();

        // Service errors are caught here and only flagged, so the local lookup below still runs.
        try
        {
          _bl_result = XmlSerializationHelper.Deserialize<BlackListServiceResult>(SendRequest(_request, CustomerDetails.AccountId).OuterXml);
        }
        catch (Exception _exception)
        {

          if (CustomerDetails.AccountId != null)
          {
            Log.Message(string.Format("There was an error validating Account Id ({0}) in black list service", CustomerDetails.AccountId.Value));
          }
          Log.Exception(_exception);

          _service_error = true;
        }
        // Attempt to validate in Bralavia BlackList service
        if (_bl_result.FoundResults && !(_service_error))
        {
          _result.CustomerResults = ConcatCustomerResults(_result.CustomerResults, ReadCustomerResults(_bl_result.Results));
        }

        // Validate in ETS BlackList table

        _bl_result = _bl.AreAnyDocumentsBlackListed(_documents);
        // The local lookup uses the same dictionary as the service request, and its matches are
        // appended after the service's.
        if (_bl_result.FoundResults)
        {
            _result.CustomerResults = ConcatCustomerResults(_result.CustomerResults, ReadCustomerResults(_bl_result.Results));            
        }

        if (_service_error)
        {
          if (_result.CustomerResults == null || _result.CustomerResults.Length == 0)
          {
            _result = new BlackListResultInfo() { Error = true, AccountId = CustomerDetails.AccountId ?? -1 };
          }
        }

      }
      catch (WebServiceConnectionException _wsc)
      {
        // Connection failures are logged at most once per ELAPSED_LOG_TICK; the result is Error
        // either way.
        if (WELVOLIA.Common.Misc.GetElapsedTicks(m_stats_log_tick) > ELAPSED_LOG_TICK)
        {
          Log.Error(_wsc.Message);

          m_stats_log_tick = WELVOLIA.Common.Misc.GetTickCount();
        }

        _result = new BlackListResultInfo() { Error = true, AccountId = CustomerDetails.AccountId ?? -1 };
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("CheckAccountInBlackList: There was an error checking account in blacklist. Details: {0}", _ex.Message));

        _result = new BlackListResultInfo() { Error = true, AccountId = CustomerDetails.AccountId ?? -1 };
      }

      // The final result, error or not, goes to the registered handler before returning, following
      // the Processing notice sent at the start.
      NotifyToRemoteBlackList(_result);

      return _result;
    }

    /// <summary>
    /// Grows array1 with Array.Resize, which copies it into a new array, then copies array2 after
    /// the old elements, so array1's entries come first.
    /// </summary>
    private static BlackListResultCustomer[] ConcatCustomerResults(BlackListResultCustomer[] array1, BlackListResultCustomer[] array2)
    {
      int lengthFirstArray = array1.Length;

      Array.Resize(ref array1, lengthFirstArray + array2.Length);
      Array.Copy(array2, 0, array1, lengthFirstArray, array2.Length);

      return array1;
    }

    /// <summary>
    /// Maps service rows one to one into BlackListResultCustomer, casting numeric codes to enums.
    /// The list fields hold backslash-separated text; a null field becomes an empty string first
    /// and so yields a one-element array holding an empty string. The service's ExclusionDate is
    /// copied into InclusionDate.
    /// </summary>
    private static BlackListResultCustomer[] ReadCustomerResults(CustomersResult[] CustomersResult)
    {
      Int32 _i = 0;
      BlackListResultCustomer[] _results = new BlackListResultCustomer[CustomersResult.Length];
      foreach (var _res in CustomersResult)
      {
        _results[_i] = new BlackListResultCustomer
        {
          CustomerFullName = _res.CustomerFullName,
          CustomerDocType = (ACCOUNT_HOLDER_ID_TYPE)_res.CustumerDocType,
          CustumerDocNmbr = _res.CustumerDocNmbr,
          InclusionDate = _res.ExclusionDate,
          ReasonType = (ENUM_BLACKLIST_REASON)_res.ReasonType,
          ReasonDescription = _res.ReasonDescription,
          Source = (ENUM_BLACKLIST_SOURCE)_res.BlackListSource,
          Lists = (_res.ListName ?? "").Split('\\'),
          Messages = (_res.Message ?? "").Split('\\'),
          ReasonTypes = (_res.ReasonTypeList ?? "").Split('\\'),
          ReasonDescriptions = (_res.ReasonDescriptionList ?? "").Split('\\'),
          NotPermitedToEnter = _res.NotPermittedToEnter
        };

        _i++;
      }
      
      return _results; 
    }

    /// <summary>
    /// Sends a RefreshCache request for one source through SendRequest and ignores the response;
    /// errors are logged, connection errors with the same throttle as CheckAccountInBlackList, and
    /// never thrown.
    /// </summary>
    public static void RefreshBlackListCache(ENUM_BLACKLIST_SOURCE Source)
    {
      try
      {
        BlackListDocuments _blacklist_documents = new BlackListDocuments();
        _blacklist_documents.Source = (int)Source;
        _blacklist_documents.Type = "RefreshCache";

        XmlDocument _request = new XmlDocument();
        _request.LoadXml(XmlSerializationHelper.Serialize(_blacklist_documents));
        SendRequest(_request, null);
      }
      catch (WebServiceConnectionException _wsc)
      {
        if (WELVOLIA.Common.Misc.GetElapsedTicks(m_stats_log_tick) > ELAPSED_LOG_TICK)
        {
          Log.Error(_wsc.Message);
          m_stats_log_tick = WELVOLIA.Common.Misc.GetTickCount();
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("RefreshBlackListCache: There was an error checking account in blacklist. Details: {0}",
                _ex.Message));
      }
    }

    /// <summary>
    /// Posts the XML document to the address and reads the reply as XML. Every failure, from
    /// building the request to reading the response, is rethrown as WebServiceConnectionException
    /// naming the address, which the blacklist methods catch for throttled logging.
    /// </summary>
    private static XmlDocument CallService(String UriAddress, XmlDocument Document)
    {
      try
      {
        var _req = WebRequestHelper.CreateWebRequestPOST(UriAddress, Document);

        using (HttpWebResponse _response = (HttpWebResponse)_req.GetResponse())
        {
          return _response.Read();
        }
      }
      catch (Exception ex)
      {
        throw new WebServiceConnectionException(String.Format("There was an error calling the service '{0}' in CallService Method", UriAddress), ex);
      }
    } // CallService

    #region DB

    /// <summary>
    /// Returns the first matching record or null when none; column 0 is the record id, so the
    /// IsDBNull check guards the row before BuildRecordData casts it.
    /// </summary>
    private static CustomerRecord DB_GetRecordByCustomer(Int64 CustomerId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      CustomerRecord _record = null;

      _sb.AppendLine("  SELECT  CUR_RECORD_ID, ");
      _sb.AppendLine("          CUR_CUSTOMER_ID, ");
      _sb.AppendLine("          CUR_DELETED, ");
      _sb.AppendLine("          CUR_CREATED, ");
      _sb.AppendLine("          CUR_EXPIRATION ");
      _sb.AppendLine("  FROM    CUSTOMER_RECORDS  ");
      _sb.AppendLine("  WHERE   CUR_CUSTOMER_ID = @pCustomerId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerId;

          using (var _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read() && !_reader.IsDBNull(0))
            {
              _record = BuildRecordData(_reader);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetRecordByCustomer: There was an error getting record");
        Log.Exception(_ex);
        throw;
      }

      return _record;
    } // DB_GetRecordByCustomer

    /// <summary>
    /// Opens a transaction just for this read and disposes it without Commit; errors are logged and
    /// rethrown.
    /// </summary>
    private static CustomerRecord DB_GetRecordByCustomer(Int64 CustomerId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetRecordByCustomer(CustomerId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveRecordHistory: There was an error saving record");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetRecordByCustomer

    /// <summary>
    /// The leading SELECT resolves the customer and its main holder-id type, which key the
    /// encryption. The ACCOUNTS updates then copy the encrypted number into each holder-id column
    /// whose type matches DocumentTypeId, the type of the document; with no DocumentTypeId none is
    /// touched.
    /// </summary>
    private static Boolean DB_UpdateRecordDetails(CustomerRecordDetail recordDetail, SqlTransaction SqlTrx, Int32? DocumentTypeId)
    {
      var _sb = new StringBuilder();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT; ");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT; ");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN customer_record_details");
      _sb.AppendLine("\tON\t1=1");
      _sb.AppendLine("\tAND curd_detail_id = @pRecordDetailId");
      _sb.AppendLine("\tAND curd_record_id = cur_record_id\t");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("      ON  1=1 ");
      _sb.AppendLine("\t\t\tAND ac_account_id\t= cur_customer_id; ");

      _sb.AppendLine("");
      // Every column below takes the given value, so a null field in recordDetail clears the
      // stored one; the document number is stored through dbo.EncryptDocumentNumber keyed by the
      // account and its main holder-id type, the same pair the readers pass to
      // dbo.DecryptDocumentNumber.
      _sb.AppendLine("  UPDATE CUSTOMER_RECORD_DETAILS");
      _sb.AppendLine("     SET  CURD_DATA = @pData,");
      _sb.AppendLine("          CURD_EXPIRATION = @pExpiration,");
      _sb.AppendLine("          CURD_IMAGE = @pImage,");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID = @pCountry,");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID = @pState,");
      _sb.AppendLine("          CURD_ISSUED_DATE = @pIssuedDate,");
      _sb.AppendLine("          CURD_VERIFIED = @pVerifiedDate,");
      _sb.AppendLine("          CURD_DOCUMENT_NUMBER = dbo.EncryptDocumentNumber(@AccountId, @DocumentType, @pDocNumber),");
      _sb.AppendLine("          CURD_DETAIL_PARENT_ID = @pDetailParentId");
      _sb.AppendLine("  WHERE   CURD_DETAIL_ID = @pRecordDetailId");

      // Update ID document in customer entity
      _sb.AppendLine("  UPDATE ACCOUNTS SET ac_holder_id = dbo.EncryptDocumentNumber(@AccountId, @DocumentType, @pDocNumber) ");
      _sb.AppendLine("  WHERE ac_account_id = @AccountId AND @pDocumentTypeId = ac_holder_id_type ");
      _sb.AppendLine("  UPDATE ACCOUNTS SET ac_holder_id1 = dbo.EncryptDocumentNumber(@AccountId, @DocumentType, @pDocNumber) ");
      _sb.AppendLine("  WHERE ac_account_id = @AccountId AND @pDocumentTypeId = ac_holder_id1_type ");
      _sb.AppendLine("  UPDATE ACCOUNTS SET ac_holder_id2 = dbo.EncryptDocumentNumber(@AccountId, @DocumentType, @pDocNumber) ");
      _sb.AppendLine("  WHERE ac_account_id = @AccountId AND @pDocumentTypeId = ac_holder_id2_type ");
      _sb.AppendLine("  UPDATE ACCOUNTS SET ac_holder_id3 = dbo.EncryptDocumentNumber(@AccountId, @DocumentType, @pDocNumber) ");
      _sb.AppendLine("  WHERE ac_account_id = @AccountId AND @pDocumentTypeId = ac_holder_id3_type ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = recordDetail.Data;
          if (recordDetail.Expiration != null)
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = recordDetail.Expiration;
          }
          else
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (recordDetail.Image != null)
          {
            _cmd.Parameters.Add("@pImage", SqlDbType.Image).Value = recordDetail.Image;
          }
          else
          {
            _cmd.Parameters.Add("@pImage", SqlDbType.Image).Value = DBNull.Value;
          }

          _cmd.Parameters.Add("@pCountry", SqlDbType.Int).Value = recordDetail.IssuedCountryId;
          _cmd.Parameters.Add("@pState", SqlDbType.Int).Value = recordDetail.IssuedStateId;

          if (recordDetail.IssuedDate != null)
          {
            _cmd.Parameters.Add("@pIssuedDate", SqlDbType.DateTime).Value = recordDetail.IssuedDate;
          }
          else
          {
            _cmd.Parameters.Add("@pIssuedDate", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (recordDetail.VerifiedDate != null)
          {
            _cmd.Parameters.Add("@pVerifiedDate", SqlDbType.DateTime).Value = recordDetail.VerifiedDate;
          }
          else
          {
            _cmd.Parameters.Add("@pVerifiedDate", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (recordDetail.DocumentNumber != null)
          {
            _cmd.Parameters.Add("@pDocNumber", SqlDbType.VarChar).Value = recordDetail.DocumentNumber;
          }
          else
          {
            _cmd.Parameters.Add("@pDocNumber", SqlDbType.VarChar).Value = DBNull.Value;
          }

          _cmd.Parameters.Add("@pRecordDetailId", SqlDbType.BigInt).Value = recordDetail.RecordDetailId;

          if (DocumentTypeId != null)
          {
            _cmd.Parameters.Add("@pDocumentTypeId", SqlDbType.Int).Value = DocumentTypeId;
          }
          else
          {
            _cmd.Parameters.Add("@pDocumentTypeId", SqlDbType.Int).Value = DBNull.Value;
          }

          if (recordDetail.DetailParentId != null)
          {
            _cmd.Parameters.Add("@pDetailParentId", SqlDbType.BigInt).Value = recordDetail.DetailParentId;
          }
          else
          {
            _cmd.Parameters.Add("@pDetailParentId", SqlDbType.BigInt).Value = DBNull.Value;
          }

          // ExecuteNonQuery counts affected rows over the whole batch; any error is logged and
          // gives false.
          return _cmd.ExecuteNonQuery() > 0;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_UpdateRecordDetails: There was an error updating record");
        Log.Exception(_ex);

        return false;
      }
    } // DB_UpdateRecordDetails

    /// <summary>
    /// Returns the record's details not flagged deleted, with the document number read through
    /// dbo.DecryptDocumentNumber keyed by the account and its main holder-id type from the leading
    /// SELECT. CURD_ISSUED_DATE is not selected, which is why BuildRecordDetailData checks for that
    /// column first.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetActiveRecordDetails(Int64 RecordId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      var _list = new List<CustomerRecordDetail>();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT;");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT;");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("      ON  1=1 ");
      _sb.AppendLine("\t\t\tAND cur_record_id = @pRecordId");
      _sb.AppendLine("\t\t\tAND ac_account_id\t= cur_customer_id;");
      _sb.AppendLine("");

      _sb.AppendLine("  SELECT  CURD_DETAIL_ID, ");
      _sb.AppendLine("          CURD_RECORD_ID, ");
      _sb.AppendLine("          CURD_DELETED, ");
      _sb.AppendLine("          CURD_TYPE, ");
      _sb.AppendLine("          CURD_DATA, ");
      _sb.AppendLine("          CURD_CREATED, ");
      _sb.AppendLine("          CURD_EXPIRATION, ");
      _sb.AppendLine("          CURD_IMAGE, ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER, ");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID, ");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID, ");
      _sb.AppendLine("          CURD_VERIFIED, ");
      _sb.AppendLine("          CURD_DETAIL_PARENT_ID");
      _sb.AppendLine("  FROM    CUSTOMER_RECORD_DETAILS  ");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  ");
      _sb.AppendLine("      AND CURD_DELETED = 0  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;

          using (var _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(
                  BuildRecordDetailData(_reader)
                  );
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetails: There was an error getting active records details from customer");
        Log.Exception(_ex);
        throw;
      }

      return _list;
    } // DB_GetActiveRecordDetails

    /// <summary>
    /// Searches the reader's schema table by exact, case-sensitive column name;
    /// BuildRecordDetailData uses it because only some of its queries select CURD_ISSUED_DATE.
    /// </summary>
    public static bool HasColumn(SqlDataReader Reader, String ColumnName)
    {
      foreach (DataRow row in Reader.GetSchemaTable().Rows)
      {
        if (row["ColumnName"].ToString() == ColumnName)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Reads one detail by id whether or not it is flagged deleted, with its number decrypted. When
    /// no row matches, the empty CustomerRecordDetail created at the start is returned, not null.
    /// </summary>
    private static CustomerRecordDetail DB_GetActiveRecordDetail(Int64 RecordDetailId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      CustomerRecordDetail _detail = new CustomerRecordDetail();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT;");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT;");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN customer_record_details");
      _sb.AppendLine("\tON\t1=1");
      _sb.AppendLine("\tAND curd_detail_id = @pRecordDetailId");
      _sb.AppendLine("\tAND curd_record_id = cur_record_id\t");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("  ON  1=1 ");
      _sb.AppendLine("\tAND ac_account_id\t= cur_customer_id; ");
      _sb.AppendLine("");

      _sb.AppendLine("  SELECT  CURD_DETAIL_ID, ");
      _sb.AppendLine("          CURD_RECORD_ID, ");
      _sb.AppendLine("          CURD_DELETED, ");
      _sb.AppendLine("          CURD_TYPE, ");
      _sb.AppendLine("          CURD_DATA, ");
      _sb.AppendLine("          CURD_CREATED, ");
      _sb.AppendLine("          CURD_EXPIRATION, ");
      _sb.AppendLine("          CURD_IMAGE, ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER, ");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID, ");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID, ");
      _sb.AppendLine("          CURD_ISSUED_DATE, ");
      _sb.AppendLine("          CURD_VERIFIED, ");
      _sb.AppendLine("          CURD_DETAIL_PARENT_ID");
      _sb.AppendLine("  FROM    CUSTOMER_RECORD_DETAILS  ");
      _sb.AppendLine("  WHERE   CURD_DETAIL_ID = @pRecordDetailId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordDetailId", SqlDbType.BigInt).Value = RecordDetailId;

          using (var _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _detail = BuildRecordDetailData(_reader);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetail: There was an error getting active records details from customer");
        Log.Exception(_ex);
        throw;
      }

      return _detail;
    } // DB_GetActiveRecordDetail

    /// <summary>
    /// Returns non-deleted details whose parent is the given detail, numbers decrypted with that
    /// detail's account and holder-id type; UpdateScannedDocument rewrites the first one's data.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetChildrenRecordDetails(Int64 RecordDetailId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      var _list = new List<CustomerRecordDetail>();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT;");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT;");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN customer_record_details");
      _sb.AppendLine("\tON\t1=1");
      _sb.AppendLine("\tAND curd_detail_id = @RecordDetailId");
      _sb.AppendLine("\tAND curd_record_id = cur_record_id\t");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("  ON  1=1 ");
      _sb.AppendLine("\tAND ac_account_id\t= cur_customer_id; ");
      _sb.AppendLine("");

      _sb.AppendLine("  SELECT  CURD_DETAIL_ID, ");
      _sb.AppendLine("          CURD_RECORD_ID, ");
      _sb.AppendLine("          CURD_DELETED, ");
      _sb.AppendLine("          CURD_TYPE, ");
      _sb.AppendLine("          CURD_DATA, ");
      _sb.AppendLine("          CURD_CREATED, ");
      _sb.AppendLine("          CURD_EXPIRATION, ");
      _sb.AppendLine("          CURD_IMAGE, ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER, ");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID, ");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID, ");
      _sb.AppendLine("          CURD_VERIFIED, ");
      _sb.AppendLine("          CURD_DETAIL_PARENT_ID");
      _sb.AppendLine("  FROM    CUSTOMER_RECORD_DETAILS  ");
      _sb.AppendLine("  WHERE   CURD_DETAIL_PARENT_ID = @RecordDetailId  ");
      _sb.AppendLine("      AND CURD_DELETED = 0  "); 

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@RecordDetailId", SqlDbType.BigInt).Value = RecordDetailId;

          using (var _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(
                  BuildRecordDetailData(_reader)
                  );
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetailsWithoutScanDocuments: There was an error getting active records details");
        Log.Exception(_ex);
        throw;
      }

      return _list;
    } // DB_GetChildrenRecordDetails

    /// <summary>
    /// Like DB_GetActiveRecordDetails but excluding scanned documents, including CURD_ISSUED_DATE,
    /// and passing CURD_DATA through dbo.DecryptDocumentNumber with the account's main holder-id
    /// type as well as the number.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetActiveRecordDetailsWithoutScanDocuments(Int64 RecordId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      var _list = new List<CustomerRecordDetail>();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT;");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT;");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("      ON  1=1 ");
      _sb.AppendLine("\t\t\tAND cur_record_id = @pRecordId");
      _sb.AppendLine("\t\t\tAND ac_account_id\t= cur_customer_id;");
      _sb.AppendLine("");

      _sb.AppendLine("  SELECT  CURD_DETAIL_ID,                 ");
      _sb.AppendLine("          CURD_RECORD_ID,                 ");
      _sb.AppendLine("          CURD_DELETED,                   ");
      _sb.AppendLine("          CURD_TYPE,                      ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DATA) as CURD_DATA, ");
      _sb.AppendLine("          CURD_CREATED,                   ");
      _sb.AppendLine("          CURD_EXPIRATION,                ");
      _sb.AppendLine("          CURD_IMAGE,                     ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER, ");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID,         ");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID,           ");
      _sb.AppendLine("          CURD_VERIFIED,                  ");
      _sb.AppendLine("          CURD_DETAIL_PARENT_ID,          ");
      _sb.AppendLine("          CURD_ISSUED_DATE                ");
      _sb.AppendLine("  FROM    CUSTOMER_RECORD_DETAILS         ");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId     ");
      _sb.AppendLine("      AND CURD_DELETED = 0                ");
      _sb.AppendLine("      AND CURD_TYPE <> @pScanDocumentType ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
          _cmd.Parameters.Add("@pScanDocumentType", SqlDbType.Int).Value = ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT;

          using (var _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(
                  BuildRecordDetailData(_reader)
                  );
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetailsWithoutScanDocuments: There was an error getting active records details");
        Log.Exception(_ex);
        throw;
      }

      return _list;
    } // DB_GetActiveRecordDetailsWithoutScanDocuments

    /// <summary>
    /// Read-only wrapper in its own uncommitted transaction, used by
    /// CheckCustomerHasExpiredDocuments.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetActiveRecordDetails(Int64 RecordId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetActiveRecordDetails(RecordId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveRecordHistory: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetActiveRecordDetails

    /// <summary>
    /// Runs DB_UpdateRecordDetails in its own transaction and commits only when it reports affected
    /// rows; otherwise the transaction is disposed without Commit. Returns true whenever no
    /// exception was thrown, whether or not anything was committed.
    /// </summary>
    private static Boolean DB_UpdateActiveRecordDetails(CustomerRecordDetail recordDetails, Int32? DocumentTypeId = null)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (DB_UpdateRecordDetails(recordDetails, _db_trx.SqlTransaction, DocumentTypeId))
          {
            _db_trx.Commit();
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("DB_SaveRecordHistory: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_UpdateActiveRecordDetails

    /// <summary>
    /// Like the other single-read wrappers here, it opens a DB_TRX for one query, never commits it,
    /// and logs and rethrows errors.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetChildrenRecordDetails(Int64 RecordDetailId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetChildrenRecordDetails(RecordDetailId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetChildrenRecordDetails: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetChildrenRecordDetails

    private static List<CustomerRecordDetail> DB_GetActiveRecordDetailsWithoutScanDocuments(Int64 RecordId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetActiveRecordDetailsWithoutScanDocuments(RecordId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetailsWithoutScanDocuments: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetActiveRecordDetailsWithoutScanDocuments

    private static List<CustomerRecordDetail> DB_GetActiveRecordDetailsOnlyScannedDocuments(Int64 RecordId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetActiveRecordDetailsOnlyScannedDocuments(RecordId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetailsOnlyScannedDocuments: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetActiveRecordDetailsOnlyScannedDocuments

    /// <summary>
    /// Wraps DB_GetActiveRecordDetail, so an unknown id yields an empty detail rather than null.
    /// </summary>
    private static CustomerRecordDetail DB_GetRecordDetail(Int64 RecordDetailId)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetActiveRecordDetail(RecordDetailId, _db_trx.SqlTransaction);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetRecordDetail: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }
    } // DB_GetRecordDetail

    /// <summary>
    /// Returns non-deleted scanned-document details. CURD_DATA is read as stored, matching
    /// DB_InsertRecordDetail, which writes scanned-document data without dbo.EncryptDocumentNumber;
    /// only the number is decrypted. BuildDataForScannedDocs is used because this query has no
    /// CURD_DETAIL_PARENT_ID column.
    /// </summary>
    private static List<CustomerRecordDetail> DB_GetActiveRecordDetailsOnlyScannedDocuments(Int64 RecordId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();
      var _list = new List<CustomerRecordDetail>();

      // Only used for desable encrytion
      _sb.AppendLine("DECLARE @AccountId\t\tAS BIGINT;");
      _sb.AppendLine("DECLARE @DocumentType\tAS INT;");
      _sb.AppendLine("SELECT ");
      _sb.AppendLine("\t\t@AccountId = cur_customer_id ");
      _sb.AppendLine("\t, @DocumentType\t = ac_holder_id_type");
      _sb.AppendLine("FROM\t\t\t customer_records");
      _sb.AppendLine("INNER JOIN accounts ");
      _sb.AppendLine("      ON  1=1 ");
      _sb.AppendLine("\t\t\tAND cur_record_id = @pRecordId");
      _sb.AppendLine("\t\t\tAND ac_account_id\t= cur_customer_id;");
      _sb.AppendLine("");

      _sb.AppendLine("  SELECT  CURD_DETAIL_ID, ");
      _sb.AppendLine("          CURD_RECORD_ID, ");
      _sb.AppendLine("          CURD_DELETED, ");
      _sb.AppendLine("          CURD_TYPE, ");
      _sb.AppendLine("          CURD_DATA, ");
      _sb.AppendLine("          CURD_CREATED, ");
      _sb.AppendLine("          CURD_EXPIRATION, ");
      _sb.AppendLine("          CURD_IMAGE, ");
      _sb.AppendLine("          CURD_ISSUED_COUNTRY_ID, ");
      _sb.AppendLine("          CURD_ISSUED_STATE_ID, ");
      _sb.AppendLine("          CURD_ISSUED_DATE, ");
      _sb.AppendLine("          CURD_VERIFIED, ");
      _sb.AppendLine("          dbo.DecryptDocumentNumber(@AccountId, @DocumentType, CURD_DOCUMENT_NUMBER) AS CURD_DOCUMENT_NUMBER ");
      _sb.AppendLine("  FROM    CUSTOMER_RECORD_DETAILS  ");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  ");
      _sb.AppendLine("      AND CURD_DELETED = 0  ");
      _sb.AppendLine("      AND CURD_TYPE = @pScanDocumentType ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordId;
          _cmd.Parameters.Add("@pScanDocumentType", SqlDbType.Int).Value = ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT;

          using (var _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _list.Add(
                  BuildDataForScannedDocs(_reader)
                  );
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_GetActiveRecordDetailsOnlyScannedDocuments: There was an error getting data");
        Log.Exception(_ex);

        throw;
      }

      return _list;
    } // DB_GetActiveRecordDetailsOnlyScannedDocuments

    /// <summary>
    /// IF NOT EXISTS makes the insert idempotent: an existing id is left as it is and the call
    /// still returns true.
    /// </summary>
    private static Boolean DB_InsertCustomer(Customer CustomerInfo, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine(" IF NOT EXISTS ( SELECT   1                                ");
      _sb.AppendLine("                   FROM   CUSTOMERS                        ");
      _sb.AppendLine("                  WHERE   CUS_CUSTOMER_ID = @pCustomerId ) ");
      _sb.AppendLine("            INSERT INTO   CUSTOMERS                        ");
      _sb.AppendLine("                        ( CUS_CUSTOMER_ID )                ");
      _sb.AppendLine("                 VALUES                                    ");
      _sb.AppendLine("                        ( @pCustomerId )                   ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = CustomerInfo.CustomerId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_InsertCustomer: There was an error inserting record");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_InsertCustomer

    /// <summary>
    /// Returns true even when no row matched the id; only an exception gives false.
    /// </summary>
    private static Boolean DB_UpdateRecordExpiration(Int64 CustomerRecordId, DateTime Expiration, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE CUSTOMER_RECORDS SET ");
      _sb.AppendLine("        CUR_EXPIRATION = @pExpiration ");
      _sb.AppendLine("  WHERE   CUR_RECORD_ID = @pRecordId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = Expiration;
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;

          _cmd.ExecuteNonQuery();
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

    /// <summary>
    /// Removes every detail of the record outright, deleted-flagged or not; UpdateCustomer copies
    /// them to history before calling this.
    /// </summary>
    private static Boolean DB_DeleteRecordDetailsByRecord(Int64 CustomerRecordId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  DELETE FROM CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_DeleteRecordDetailsByRecord: There was an error deleting record details");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_DeleteRecordDetailsByRecord

    /// <summary>
    /// SCOPE_IDENTITY returns the id generated in this batch, read back through the output
    /// parameter into RecordInfo.RecordId, which CreateCustomer then stamps on every detail.
    /// </summary>
    private static Boolean DB_InsertRecord(CustomerRecord RecordInfo, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORDS ");
      _sb.AppendLine("          ( CUR_CUSTOMER_ID ");
      _sb.AppendLine("          , CUR_DELETED ");
      _sb.AppendLine("          , CUR_CREATED ");
      _sb.AppendLine("          , CUR_EXPIRATION ) ");
      _sb.AppendLine("  VALUES ");
      _sb.AppendLine("          ( @pCustomerId ");
      _sb.AppendLine("          , @pDeleted ");
      _sb.AppendLine("          , @pCreated ");
      _sb.AppendLine("          , @pExpiration ) ");
      _sb.AppendLine("  SET @pOutputId = SCOPE_IDENTITY() ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCustomerId", SqlDbType.BigInt).Value = RecordInfo.CustomerId;
          _cmd.Parameters.Add("@pDeleted", SqlDbType.Bit).Value = RecordInfo.Deleted;
          _cmd.Parameters.Add("@pCreated", SqlDbType.DateTime).Value = RecordInfo.Created;
          _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = RecordInfo.Expiration;

          // The source column name plays no part in ExecuteNonQuery; the Output direction is what
          // brings the value back.
          SqlParameter _param = _cmd.Parameters.Add("@pOutputId", SqlDbType.BigInt, 8, "CUR_RECORD_ID");
          _param.Direction = ParameterDirection.Output;

          _cmd.ExecuteNonQuery();

          RecordInfo.RecordId = (Int64)_param.Value;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_InsertRecord: There was an error inserting new record");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_InsertRecord

    /// <summary>
    /// The leading SELECT resolves the record's account id, which keys dbo.EncryptDocumentNumber
    /// for both the data and the document number. Scanned-document XML is stored as it is; every
    /// other detail's data goes through dbo.EncryptDocumentNumber.
    /// </summary>
    private static Boolean DB_InsertRecordDetail(CustomerRecordDetail RecordDetailInfo, SqlTransaction SqlTrx, Int32 typeDoc = -1)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("DECLARE @AccountId AS BIGINT;");
      _sb.AppendLine("SELECT @AccountId = cur_customer_id ");
      _sb.AppendLine("FROM\t\t\tcustomer_records");
      _sb.AppendLine("WHERE 1=1 ");
      _sb.AppendLine("\tAND cur_record_id = @pRecordId");
      _sb.AppendLine("\t\t ");
      _sb.AppendLine("  INSERT INTO  CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("          ( CURD_RECORD_ID ");
      _sb.AppendLine("          , CURD_DELETED ");
      _sb.AppendLine("          , CURD_CREATED ");
      _sb.AppendLine("          , CURD_EXPIRATION ");
      _sb.AppendLine("          , CURD_TYPE ");
      _sb.AppendLine("          , CURD_IMAGE ");
      _sb.AppendLine("          , CURD_DATA  ");
      _sb.AppendLine("          , CURD_ISSUED_COUNTRY_ID ");
      _sb.AppendLine("          , CURD_ISSUED_STATE_ID ");
      _sb.AppendLine("          , CURD_ISSUED_DATE  ");
      _sb.AppendLine("          , CURD_VERIFIED ");
      _sb.AppendLine("          , CURD_DOCUMENT_NUMBER ");
      _sb.AppendLine("          , CURD_DETAIL_PARENT_ID ) ");
      _sb.AppendLine("  VALUES ");
      _sb.AppendLine("          ( @pRecordId ");
      _sb.AppendLine("          , @pDeleted ");
      _sb.AppendLine("          , @pCreated ");
      _sb.AppendLine("          , @pExpiration ");
      _sb.AppendLine("          , @pType ");
      _sb.AppendLine("          , @pImage ");

      if (RecordDetailInfo.Type == ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT)
      {
        _sb.AppendLine("          , @pData ");
      }
      else
      {
        _sb.AppendLine("          , dbo.EncryptDocumentNumber(@AccountId, @pTypeDoc, @pData) ");
      }

      _sb.AppendLine("          , @pIssuedCountryId  ");
      _sb.AppendLine("          , @pIssuedStateId  ");
      _sb.AppendLine("          , @pIssuedDate  ");
      _sb.AppendLine("          , @pVerified  ");

      _sb.AppendLine("          , dbo.EncryptDocumentNumber(@AccountId, @pTypeDocNr, @pDocumentNumber) ");

      _sb.AppendLine("          , @pDetailParentId )  ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = RecordDetailInfo.RecordId;
          _cmd.Parameters.Add("@pDeleted", SqlDbType.Bit).Value = RecordDetailInfo.Deleted;
          _cmd.Parameters.Add("@pCreated", SqlDbType.DateTime).Value = RecordDetailInfo.Created;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = RecordDetailInfo.Type;

          // Picks the type that keys each encryption call. Example: a DOCUMENT detail with typeDoc
          // 2 uses 2 for both; a scanned document with typeDoc 2 uses 2 for its number while its
          // data stays plain; any detail with typeDoc -1, or of another type, uses its own detail
          // type for both, so a FIRST_NAME detail is keyed by FIRST_NAME.
          if (RecordDetailInfo.Type == ENUM_TYPE_DETAIL.DOCUMENT && typeDoc != -1)
          {
            _cmd.Parameters.Add("@pTypeDoc", SqlDbType.Int).Value = typeDoc;
            _cmd.Parameters.Add("@pTypeDocNr", SqlDbType.Int).Value = typeDoc;
          }
          else if (RecordDetailInfo.Type == ENUM_TYPE_DETAIL.XML_SCANNED_DOCUMENT && typeDoc != -1)
          {
            _cmd.Parameters.Add("@pTypeDoc", SqlDbType.Int).Value = RecordDetailInfo.Type;
            _cmd.Parameters.Add("@pTypeDocNr", SqlDbType.Int).Value = typeDoc;
          }
          else
          {
            _cmd.Parameters.Add("@pTypeDoc", SqlDbType.Int).Value = RecordDetailInfo.Type;
            _cmd.Parameters.Add("@pTypeDocNr", SqlDbType.Int).Value = RecordDetailInfo.Type;
          }

          // Both null and DateTime.MinValue mean no expiration and are stored as NULL.
          if (RecordDetailInfo.Expiration == null || RecordDetailInfo.Expiration == DateTime.MinValue)
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = RecordDetailInfo.Expiration;
          }

          if (RecordDetailInfo.Image != null)
          {
            _cmd.Parameters.Add("@pImage", SqlDbType.Image).Value = RecordDetailInfo.Image;
          }
          else
          {
            _cmd.Parameters.Add("@pImage", SqlDbType.Image).Value = DBNull.Value;
          }

          _cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = RecordDetailInfo.Data;

          if (RecordDetailInfo.IssuedCountryId!=null)
          {
            _cmd.Parameters.Add("@pIssuedCountryId", SqlDbType.Int).Value = RecordDetailInfo.IssuedCountryId;
          }
          else
          {
            _cmd.Parameters.Add("@pIssuedCountryId", SqlDbType.Int).Value = DBNull.Value;
          }

          if (RecordDetailInfo.IssuedStateId != null)
          {
            _cmd.Parameters.Add("@pIssuedStateId", SqlDbType.Int).Value = RecordDetailInfo.IssuedStateId;
          }
          else
          {
            _cmd.Parameters.Add("@pIssuedStateId", SqlDbType.Int).Value = DBNull.Value;
          }


          if (RecordDetailInfo.IssuedDate != null)
          {
            _cmd.Parameters.Add("@pIssuedDate", SqlDbType.DateTime).Value = RecordDetailInfo.IssuedDate;
          }
          else
          {
            _cmd.Parameters.Add("@pIssuedDate", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (RecordDetailInfo.VerifiedDate != null)
          {
            _cmd.Parameters.Add("@pVerified", SqlDbType.DateTime).Value = RecordDetailInfo.VerifiedDate;
          }
          else
          {
            _cmd.Parameters.Add("@pVerified", SqlDbType.DateTime).Value = DBNull.Value;
          }

          if (RecordDetailInfo.DocumentNumber != null)
          {
            _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = RecordDetailInfo.DocumentNumber;
          }
          else
          {
            _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = DBNull.Value;
          }

          if (RecordDetailInfo.DetailParentId != null)
          {
            _cmd.Parameters.Add("@pDetailParentId", SqlDbType.BigInt).Value = RecordDetailInfo.DetailParentId;
          }
          else
          {
            _cmd.Parameters.Add("@pDetailParentId", SqlDbType.BigInt).Value = DBNull.Value;
          }

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Error("DB_InsertRecordDetail: There was an error inserting new details");
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_InsertRecordDetail

    /// <summary>
    /// Rewrites the deleted flag, expiration and raw data of one detail by id; returns true unless
    /// an exception occurred.
    /// </summary>
    private static Boolean DB_UpdateRecordDetail(CustomerRecordDetail recordDetail, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  UPDATE  CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("          SET CURD_DELETED =  @pDeleted ");
      _sb.AppendLine("          , CURD_EXPIRATION = @pExpiration");
      _sb.AppendLine("          , CURD_DATA = @pData ");
      _sb.AppendLine("  WHERE ");
      _sb.AppendLine("          CURD_DETAIL_ID = @pDetailId ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDetailId", SqlDbType.BigInt).Value = recordDetail.RecordDetailId;
          _cmd.Parameters.Add("@pDeleted", SqlDbType.Bit).Value = recordDetail.Deleted;
          if (recordDetail.Expiration != null)
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = recordDetail.Expiration;
          }
          else
          {
            _cmd.Parameters.Add("@pExpiration", SqlDbType.DateTime).Value = DBNull.Value;
          }
          _cmd.Parameters.Add("@pData", SqlDbType.VarChar).Value = recordDetail.Data;

          _cmd.ExecuteNonQuery();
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

    /// <summary>
    /// Deletes outright every detail of one type for the record; returns true even when none
    /// matched.
    /// </summary>
    private static Boolean DB_DeleteRecordDetailsByRecordIdAndType(Int64 CustomerRecordId, ENUM_TYPE_DETAIL Type, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  DELETE FROM CUSTOMER_RECORD_DETAILS ");
      _sb.AppendLine("  WHERE   CURD_RECORD_ID = @pRecordId  ");
      _sb.AppendLine("  AND   CURD_TYPE = @pType  ");


      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pRecordId", SqlDbType.BigInt).Value = CustomerRecordId;
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;

          _cmd.ExecuteNonQuery();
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

    /// <summary>
    /// No existence check is made before the insert, so each call adds a row.
    /// </summary>
    private static Boolean DB_InsertBlackListInternal(BlackListInternal BlackListInfo, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  INSERT INTO  BLACKLIST_INTERNAL_BLOCK_LIST ");
      _sb.AppendLine("          ( BKL_ACCOUNT_ID ");
      _sb.AppendLine("          , BKL_INCLUSION_DATE ");
      _sb.AppendLine("          , BKL_REASON ");
      _sb.AppendLine("          , BKL_REASON_DESCRIPTION ) ");
      _sb.AppendLine("  VALUES ");
      _sb.AppendLine("          ( @pAccountId ");
      _sb.AppendLine("          , @pInclusionDate ");
      _sb.AppendLine("          , @pReason ");
      _sb.AppendLine("          , @pReasonDescription ) ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = BlackListInfo.AccountId;
          _cmd.Parameters.Add("@pInclusionDate", SqlDbType.DateTime).Value = BlackListInfo.InclusionDate;
          _cmd.Parameters.Add("@pReason", SqlDbType.SmallInt).Value = BlackListInfo.Reason;
          _cmd.Parameters.Add("@pReasonDescription", SqlDbType.NVarChar).Value = BlackListInfo.ReasonDescription;

          _cmd.ExecuteNonQuery();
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

    /// <summary>
    /// Deletes every row of the account and returns true even when none existed.
    /// </summary>
    private static Boolean DB_RemoveFromBlackListInternal(Int64 AccountId, SqlTransaction SqlTrx)
    {
      var _sb = new StringBuilder();

      _sb.AppendLine("  DELETE FROM BLACKLIST_INTERNAL_BLOCK_LIST ");
      _sb.AppendLine("  WHERE BKL_ACCOUNT_ID = @pAccountId ");

      try
      {
        using (var _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          _cmd.ExecuteNonQuery();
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

    #endregion DB

    #region help methods

    /// <summary>
    /// Maps a CUSTOMER_RECORDS row; CUR_EXPIRATION is cast without a null check, so a NULL there
    /// throws InvalidCastException.
    /// </summary>
    private static CustomerRecord BuildRecordData(SqlDataReader Reader)
    {
      return new CustomerRecord
      {
        RecordId = (Int64)Reader["CUR_RECORD_ID"],
        CustomerId = (Int64)Reader["CUR_CUSTOMER_ID"],
        Created = (DateTime)Reader["CUR_CREATED"],
        Deleted = (Boolean)Reader["CUR_DELETED"],
        Expiration = (DateTime)Reader["CUR_EXPIRATION"]
      };
    } // BuildRecordData

    /// <summary>
    /// Maps a detail row: id, record id, created, deleted and type are required, and every other
    /// column is optional, left at its default when NULL. CURD_ISSUED_DATE is also optional as a
    /// column, since DB_GetActiveRecordDetails and DB_GetChildrenRecordDetails do not select it.
    /// </summary>
    private static CustomerRecordDetail BuildRecordDetailData(SqlDataReader Reader)
    {
      CustomerRecordDetail _record_detail = new CustomerRecordDetail()
      {
        RecordDetailId = (Int64)Reader["CURD_DETAIL_ID"],
        RecordId = (Int64)Reader["CURD_RECORD_ID"],
        Created = (DateTime)Reader["CURD_CREATED"],
        Deleted = (Boolean)Reader["CURD_DELETED"],
      };

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_EXPIRATION")))
      {
        _record_detail.Expiration = (DateTime)Reader["CURD_EXPIRATION"];
      }

      _record_detail.Type = (ENUM_TYPE_DETAIL)Reader["CURD_TYPE"];

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DATA")))
      {
        _record_detail.Data = (String)Reader["CURD_DATA"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_IMAGE")))
      {
        _record_detail.Image = (Byte[])Reader["CURD_IMAGE"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DOCUMENT_NUMBER")))
      {
        _record_detail.DocumentNumber = (String)Reader["CURD_DOCUMENT_NUMBER"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_COUNTRY_ID")))
      {
        _record_detail.IssuedCountryId = (Int32)Reader["CURD_ISSUED_COUNTRY_ID"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_STATE_ID")))
      {
        _record_detail.IssuedStateId = (Int32)Reader["CURD_ISSUED_STATE_ID"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_VERIFIED")))
      {
        _record_detail.VerifiedDate = (DateTime)Reader["CURD_VERIFIED"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DETAIL_PARENT_ID")))
      {
        _record_detail.DetailParentId = (Int64)Reader["CURD_DETAIL_PARENT_ID"];
      }
      if (HasColumn(Reader, "CURD_ISSUED_DATE") && !Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_DATE")))
      {
        _record_detail.IssuedDate = (DateTime)Reader["CURD_ISSUED_DATE"];
      }

      return _record_detail;
    } // BuildRecordDetailData

    /// <summary>
    /// Variant for DB_GetActiveRecordDetailsOnlyScannedDocuments, whose query has no
    /// CURD_DETAIL_PARENT_ID; CURD_DATA is cast without a null check because scanned-document
    /// details keep their XML there.
    /// </summary>
    private static CustomerRecordDetail BuildDataForScannedDocs(SqlDataReader Reader)
    {
      CustomerRecordDetail _record_detail = new CustomerRecordDetail()
      {
        RecordDetailId = (Int64)Reader["CURD_DETAIL_ID"],
        RecordId = (Int64)Reader["CURD_RECORD_ID"],
        Created = (DateTime)Reader["CURD_CREATED"],
        Deleted = (Boolean)Reader["CURD_DELETED"],
      };
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_EXPIRATION")))
      {
        _record_detail.Expiration = (DateTime)Reader["CURD_EXPIRATION"];
      }

      _record_detail.Type = (ENUM_TYPE_DETAIL)Reader["CURD_TYPE"];

      _record_detail.Data = (String)Reader["CURD_DATA"];

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_IMAGE")))
      {
        _record_detail.Image = (Byte[])Reader["CURD_IMAGE"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_DOCUMENT_NUMBER")))
      {
        _record_detail.DocumentNumber = (String)Reader["CURD_DOCUMENT_NUMBER"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_COUNTRY_ID")))
      {
        _record_detail.IssuedCountryId = (Int32)Reader["CURD_ISSUED_COUNTRY_ID"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_STATE_ID")))
      {
        _record_detail.IssuedStateId = (Int32)Reader["CURD_ISSUED_STATE_ID"];
      }

      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_VERIFIED")))
      {
        _record_detail.VerifiedDate = (DateTime?)Reader["CURD_VERIFIED"];
      }
      if (!Reader.IsDBNull(Reader.GetOrdinal("CURD_ISSUED_DATE")))
      {
        _record_detail.IssuedDate = (DateTime?)Reader["CURD_ISSUED_DATE"];
      }

      return _record_detail;
    } // BuildDataForScannedDocs

    #endregion
    /// <summary>
    /// Clearing both controls is enough to stop every notification, since the Notify methods return
    /// on a null control; subtracting the given handlers leaves a field null when it held exactly
    /// that handler.
    /// </summary>
    public static void UnregisterHandlers(Form ViewForm, BlackListResultHandler handler1, ExpiredDocumentsResultHandler handler2)
    {
      m_remote_control_blacklist = null;
      m_remote_handler_blacklist -= handler1;

      m_remote_control_expired_docs = null;
      m_remote_handler_expired_docs -= handler2;
    } // UnregisterHandlers

    /// <summary>
    /// Treats its argument as a record id and returns that record's active details other than
    /// scanned documents.
    /// </summary>
    private static List<CustomerRecordDetail> GetCustomerRecordDetails(Int64 custDetailId)
    {
      return DB_GetActiveRecordDetailsWithoutScanDocuments(custDetailId);
    } // GetCustomerRecordDetails

  }
}
