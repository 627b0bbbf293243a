/*
 * Imports a barred-list spreadsheet in three steps that the caller runs in order. IsValidLayout
 * opens the workbook, stores the barred type and output path, and checks that the first sheet has
 * data and every mandatory header. GetData turns the sheet's rows into BarredList items. Process
 * matches each item against existing records and applies its Add, Update or Delete action inside
 * one database transaction. All progress and results build up in one shared ImportEventArgs, which
 * is raised through OnRowUpdated and appended as a text line to the output file. Dispose closes
 * the workbook.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;


namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Provide all services to process the barred list
  /// </summary>
  public class BarredListExtendedService : IBarredListExtendedService, IDisposable
  {
    #region Attributes

    private IExcelBarredListRules m_rules;
    private IMatchBarredList m_match;
    private IBarredListRepository m_repository;
    /// <summary>
    /// Position of the row being processed. It is incremented before each item, so the first item
    /// is reported as row 1. It is not reset between Process calls, so a second call continues the
    /// numbering.
    /// </summary>
    private Int32 m_index;
    private IWorkbook m_excel;
    /// <summary>
    /// Starts true, so Dispose does nothing until IsValidLayout opens a workbook and clears it.
    /// </summary>
    private Boolean m_disposed;
    /// <summary>
    /// Set by IsValidLayout. It is passed to matching and to every insert and update.
    /// </summary>
    private Int32 m_barred_type;
    private String m_fileOut;
    /// <summary>
    /// One accumulator for counters, errors, warnings, message and elapsed time. Every event and
    /// log line reports this same object.
    /// </summary>
    private ImportEventArgs m_response;
    #endregion

    #region Constructor

    public BarredListExtendedService()
    {
      m_rules = new ExcelBarredListRules();
      m_repository = new BarredListRepository();
      m_match = new MatchBarredList();

      m_disposed = true;
      m_index = 0;
      m_response = ImportEventArgsFactory.Create();
    }

    #endregion

    #region Events
    public event RowUpdatedExtendedEvent OnRowUpdated;

    #endregion

    #region Public Methods

    /// <summary>
    /// Verify if the excel file contain correct fields names
    /// </summary>
    /// <param name="path">Excel file path</param>
    /// <returns>Result of verification process</returns>
    public BarredListResult<ValidLayoutResult> IsValidLayout(String path, Int32 barredType, String fileOut)
    {
      IList<String> _fields;
      BarredListResult<ValidLayoutResult> _result;
      DateTime _start = DateTime.Now;
      try
      {
        // The default result is Ok with Success true. Only the catch block replaces it, because
        // the two validation failures return directly.
        _result = BarredListResultFactory<ValidLayoutResult>.Create(ValidLayoutResult.Ok, true);
        // The workbook and settings are stored before validation, so they stay loaded for GetData,
        // Process and Dispose even when validation fails.
        m_excel = Factory.GetWorkbook(path);
        m_disposed = false;

        m_barred_type = barredType;
        m_fileOut = fileOut;

        // Both validation failures still return Success true. Only an exception gives false, so
        // callers must read Result and not only Success.
        if (!m_rules.ExistData(m_excel))
        {
          // Row number 0 marks a file-level problem rather than a data row.
          this.AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DATA_ERROR"), 0));
          m_response.Elapsed = DateTime.Now - _start;
          NotifyRowUpdated(m_response);
          this.WriteLog(m_response.ToString());
          return BarredListResultFactory<ValidLayoutResult>.Create(ValidLayoutResult.ErrorData, true);
        }

        _fields = m_rules.GetFields(m_excel);

        if (!m_rules.ContainMandatoryFields(_fields))
        {
          this.AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_LAYOUT_ERROR"), 0));
          m_response.Elapsed = DateTime.Now - _start;
          NotifyRowUpdated(m_response);
          this.WriteLog(m_response.ToString());
          return BarredListResultFactory<ValidLayoutResult>.Create(ValidLayoutResult.ErrorMandatoryFields, true);
        }
      }
      catch (Exception excep)
      {
        this.AddError(ErrorDetailFactory.Create(excep.Message, 0));
        m_response.Elapsed = DateTime.Now - _start;
        NotifyRowUpdated(m_response);
        this.WriteLog(m_response.ToString());
        // An exception, such as an unreadable file, is logged and reported as Error with Success
        // false.
        _result = BarredListResultFactory<ValidLayoutResult>.Create(ValidLayoutResult.Error, false);
        Log.Exception(excep);
      }

      return _result;
    }

    /// <summary>
    /// Get all items from Barred List file 
    /// </summary>
    /// <returns>All found items</returns>
    public IList<BarredList> GetData()
    {
      // Depends on the workbook loaded by IsValidLayout. With no workbook, the rules' ExistData
      // check fails and an empty list comes back.
      return m_rules.GetData(m_excel);
    }

    /// <summary>
    /// Process all Barred List items
    /// </summary>
    public void Process(IList<BarredList> barredList)
    {
      IList<Int32> _matchIDs;
      String _missing_fields_msg;
      DateTime _start = DateTime.Now;

      // A null list returns at once, with no event and no log line.
      if (barredList == null)
      {
        return;
      }

      _missing_fields_msg = Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_MANDATORY_FIELDS_ERROR");

      // Both counters start at the item count. PendingRows counts down by one per item, whatever
      // that item's outcome.
      m_response.RowCount = barredList.Count;
      m_response.PendingRows = barredList.Count;

      NotifyRowUpdated(m_response);

      // Every row shares this transaction and is committed only after the whole loop. Any
      // exception that reaches the catch rolls back all rows, including rows already reported as
      // OK. Repository writes that fail return false and are recorded as errors without ending the
      // loop.
      using (DB_TRX _trx = new DB_TRX())
      {
        try
        {
          foreach (BarredList _rec in barredList)
          {
            m_index++;
            
            // A row missing any mandatory value gets a warning and is neither matched nor written.
            if (!this.ContainMandatoryFields(_rec))
            {
              AddWarning(WarningFactory.Create(_missing_fields_msg, m_index));
            }
            else
            {
              // The returned IDs are the existing records matching this item for the barred type.
              // The action handlers branch on how many there are.
              _matchIDs = m_match.IsFoundMatch(_rec, m_barred_type, _trx.SqlTransaction);

              this.Process(_matchIDs, _rec, _trx.SqlTransaction);
            }

            m_response.PendingRows--;

            this.NotifyRowUpdated(m_response);
          }

          _trx.Commit();

          m_response.Elapsed = DateTime.Now - _start;

          this.NotifyRowUpdated(m_response);

          this.WriteLog(m_response.ToString());
        }
        catch (Exception ex)
        {
          // The error is tagged with m_index, the row being handled when the exception was thrown.
          _trx.Rollback();
          this.AddError(ErrorDetailFactory.Create(ex.Message, m_index));
          m_response.Elapsed = DateTime.Now - _start;
          this.NotifyRowUpdated(m_response);
          this.WriteLog(m_response.ToString());
          Log.Exception(ex);
        }
      }
    }

    /// <summary>
    /// Notify the changes in dataset from excel file
    /// </summary>
    /// <param name="eventArgs"></param>
    public void NotifyRowUpdated(ImportEventArgs eventArgs)
    {
      // With no subscribers, notifications are skipped.
      if (this.OnRowUpdated != null)
      {
        this.OnRowUpdated(this, eventArgs);
      }
    }

    /// <summary>
    /// Write a log line in output file
    /// </summary>
    /// <param name="logLine">Line to write ing log</param>
    public void WriteLog(String logLine)
    {

      try
      {
        // Opened in Append mode, which creates the file if needed. It is reopened on each call, so
        // validation and processing lines build up in one file. Any failure, including a missing
        // path, is only logged.
        using (FileStream _output = new FileStream(m_fileOut, FileMode.Append, FileAccess.Write))
        {
          using (StreamWriter _writer = new StreamWriter(_output))
          {
            _writer.WriteLine(logLine);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    #endregion

    #region Private Methods

    private void AddError(ErrorDetail errorDetail)
    {
      m_response.ProcessedErrors++;
      m_response.ErrorsDetails.Add(errorDetail);
    }

    private void AddWarning(Warning warning)
    {
      // Warnings also increase ProcessedErrors, so that counter holds errors plus warnings.
      m_response.ProcessedErrors++;
      m_response.WarningList.Add(warning);
    }

    private void AddOK(String message)
    {
      m_response.ProcessedOk++;
      // Message keeps only the latest success text.
      m_response.Message = message;
    }

    private void Process(IList<Int32> matchIDs, BarredList item, IDbTransaction trx)
    {
      // Any other action, such as the Unknown default, matches no case. The row then changes no
      // counter.
      switch (item.Action)
      {
        case ActionExtendImport.Add:
          Add(matchIDs, item, trx);
          break;

        case ActionExtendImport.Update:
          Update(matchIDs, item, trx);
          break;

        case ActionExtendImport.Delete:
          Delete(matchIDs, item, trx);
          break;
      }
    }

    private void Add(IList<Int32> matchIDs, BarredList item, IDbTransaction trx)
    {
      // Add is refused when a matching record already exists. On a successful insert, the account
      // is blocked and then one OK is counted.
      if (matchIDs.Count > 0)
      {
        AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_WARNING"), m_index));
        return;
      }

      if (!m_repository.Insert(m_barred_type, item, trx))
      {
        AddError(ErrorDetailFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_ERROR"), m_index));
        return;
      }

      this.m_repository.BlockUnlockAccount(item, true, trx);
      AddOK(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_ADD_OK"));
    }

    private void Update(IList<Int32> matchIDs, BarredList item, IDbTransaction trx)
    {
      String _msg;
      Boolean _processed = false;

      if (matchIDs.Count == 0)
      {
        AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_WARNING"), m_index));
        return;
      }

      // Each matching ID is updated on its own. For example, with 3 matches and one failure the
      // result is 2 OKs and 1 error, and the block still runs.
      foreach (Int32 _id in matchIDs)
      {
        if (!m_repository.Update(_id, m_barred_type, item, trx))
        {
          _msg = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_ERROR"), _id);
          AddError(ErrorDetailFactory.Create(_msg, m_index));
          continue;
        }

        _processed = true;
        _msg = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_UPDATE_OK"), _id);
        AddOK(_msg);
      }

      if (_processed)
      {
        this.m_repository.BlockUnlockAccount(item, true, trx);
      }
    }

    private void Delete(IList<Int32> matchIDs, BarredList item, IDbTransaction trx)
    {
      String _msg;
      Boolean _processed = false;

      if (matchIDs.Count == 0)
      {
        AddWarning(WarningFactory.Create(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_WARNING"), m_index));
        return;
      }

      foreach (Int32 _id in matchIDs)
      {
        if (!m_repository.Delete(_id, trx))
        {
          _msg = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_ERROR"), _id);
          AddError(ErrorDetailFactory.Create(_msg, m_index));
          continue;
        }

        _processed = true;
        _msg = String.Format(Resource.String("STR_FRM_EXTENDEDBARREDLIST_IMPORT_DELETE_OK"), _id);
        AddOK(_msg);
      }

      if (_processed)
      {
        // Delete unblocks, passing false, only when at least one deletion succeeded.
        this.m_repository.BlockUnlockAccount(item, false, trx);
      }
    }

    private Boolean ContainMandatoryFields(BarredList item)
    {
      Boolean _contain;

      _contain = true;

      // Uses the same header names as the layout check. The first null or invalid value stops the
      // scan.
      foreach (String _fieldName in m_rules.GetMandatoryFields())
      {
        if (item.IsNullOrInvalid(_fieldName))
        {
          _contain = false;
          break;
        }
      }

      return _contain;
    }
    #endregion

    #region Dispose

    protected virtual void Dispose(Boolean disposing)
    {
      if (!m_disposed)
      {
        // The workbook is closed only on explicit disposal, and only once, because m_disposed is
        // then set.
        if (disposing)
        {
          m_excel.Close();
          m_excel = null;
        }

        m_disposed = true;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
}
