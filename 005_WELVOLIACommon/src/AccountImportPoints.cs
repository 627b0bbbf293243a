/*
 * Reads a table of account points rows, checks each one against the ACCOUNTS table and point
 * limits, and then applies the accepted rows to customer buckets, reporting progress through
 * OnRowUpdated. GetPoints is the first stage: it returns a DataSet holding an AccountsPoints table
 * of accepted rows and an Errors table with one message per rejected row. AddImportedPoints takes
 * the accepted table, creates an import operation, and handles each account in its own transaction
 * that locks the account, records movements with previous and final balances, and adds the points
 * to buckets. Both stages share one event, and State tells which stage a message belongs to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class AccountImportPoints
  {
    /// <summary>
    /// Offset added to a zero-based DataTable row index when an error is recorded, so index 0 is
    /// reported as row 2.
    /// </summary>
    private const Int32 FIRST_DATA_ROW = 2;
    /// <summary>
    /// Upper limit on an imported value; CheckPoints rejects anything above 1,000,000, while a
    /// negative value is only checked for its sign.
    /// </summary>
    private static readonly Decimal MAX_POINTS = 1000000;
    /// <summary>
    /// Progress interval: GetPoints reports at row indices 0, 2000, 4000 and so on, and
    /// AddImportedPoints puts a count into its message after every 2000 successful accounts.
    /// </summary>
    private static readonly Decimal ROWS_FOR_EVENTS = 2000;

    /// <summary>
    /// Stage carried in AccountPointsImportEventArgs.State; GetPoints sets ReadingDocument and
    /// DocumentReaded, AddImportedPoints sets UpdatingDB and DBUpdated.
    /// </summary>
    public enum IMPORT_STATES
    {
      ReadingDocument = 0,
      DocumentReaded = 1,
      UpdatingDB = 2,
      DBUpdated = 3,
      UpdatingBalances = 4,
      BalancesUpdated = 5,
      Aborted = 6
    }

    public enum REPORT_MODE
    {
      SUMMARY = 0,
      DETAILS = 1,
      ONLY_ERRORS = 3
    }

    #region Delegates

    public delegate void RowUpdatedEvent(Object sender, AccountPointsImportEventArgs e);

    /// <summary>
    /// Single channel for every progress, error and summary message of both import stages.
    /// </summary>
    public event RowUpdatedEvent OnRowUpdated;

    #endregion

    #region Private Methods

    /// <summary>
    /// Set Last Event to be showed. Means that is ended, but before it could be something wrong.
    /// </summary>
    public void setLastEvent()
    {
      // Sends the canceled message with zero counts; State keeps its default, ReadingDocument, and
      // a handler must be attached to OnRowUpdated before this is called.
      AccountPointsImportEventArgs _event_arg = new AccountPointsImportEventArgs();
      // The resource text holds literal backslash-r-backslash-n sequences, which Replace turns
      // into real line breaks; the other resource messages in this class get the same conversion.
      _event_arg.Message = Resource.String("STR_GTPS_IMPORT_CANCELED").Replace("\\r\\n", "\r\n");
      _event_arg.Row_count = 0;
      _event_arg.Pending_rows = 0;
      OnRowUpdated(this, _event_arg);
    }

    /// <summary>
    /// SetErrorEvent occurs when there is an aditional error message.
    /// </summary>
    public void setErrorEvent()
    {
      // Same shape as setLastEvent, carrying the read-error message instead.
      AccountPointsImportEventArgs _event_arg = new AccountPointsImportEventArgs();
      _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_READ_ERROR").Replace("\\r\\n", "\r\n");
      _event_arg.Row_count = 0;
      _event_arg.Pending_rows = 0;
      OnRowUpdated(this, _event_arg);
    }

    #endregion 

    #region Public Methods

    /// <summary>
    /// Columns 0, 1 and 2 of PointsToImport are read as the account id and the two point amounts;
    /// further columns are ignored. Returns false with Accounts null when the input is empty or an
    /// exception escapes the loop; otherwise Accounts holds the AccountsPoints and Errors tables
    /// and a DocumentReaded summary event is raised.
    /// </summary>
    public bool GetPoints(DataTable PointsToImport, Boolean AllowNegativePoints, out  DataSet Accounts)
    {

      Accounts = null;

      if (PointsToImport.Rows.Count == 0)
      {
        return false;
      }

      DataTable _dt_errors;
      DataTable _dt_acc;
      // Accepted rows use the same column order as the input, so the index assignments in the
      // switch line up with these columns.
      _dt_acc = new DataTable("AccountsPoints");
      _dt_acc.Columns.Add("AccountId", Type.GetType("System.Int64"));
      _dt_acc.Columns.Add("PointsForLevel", Type.GetType("System.Decimal"));
      _dt_acc.Columns.Add("PointsOnlyForRedeem", Type.GetType("System.Decimal"));

      // One entry per rejected input row: the reported row number and the message of the first
      // check that failed.
      _dt_errors = new DataTable("Errors");
      _dt_errors.Columns.Add("row", Type.GetType("System.Int32"));
      _dt_errors.Columns.Add("message", Type.GetType("System.String"));

      String _error;
      AccountPointsImportEventArgs _event_arg;
      Int32 _num_accounts;
      DataRow _nrw_acc;
      Boolean _data_correct;
      // Saved so the thread culture can be put back once reading is done.
      CultureInfo _current_culture = Thread.CurrentThread.CurrentCulture;

      // It is needed to change locale to en-US to use invariant format on data reading
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");

      _num_accounts = 0;

      try
      {
        // The transaction only supplies the connection and transaction for the account lookups in
        // CheckAccountId; nothing is written or committed here.
        using (DB_TRX _trx = new DB_TRX())
        {
          foreach (DataRow _nrw_pts in PointsToImport.Rows)
          {
            // Create errors for row
            _data_correct = true;
            // A new row is built for each input row but is only added to _dt_acc when every
            // checked column passes.
            _nrw_acc = _dt_acc.NewRow();

            #region Update Info

            // Update information to user
            // Every 'ROW_FOR_EVENTS' rows.
            if (OnRowUpdated != null)
            {
              // The modulo test fires at indices 0, 2000, 4000 and so on, and the message shows
              // index + 1, for example 2001 at index 2000.
              if ((PointsToImport.Rows.IndexOf(_nrw_pts) == PointsToImport.Rows.Count)
                  || ((Decimal)PointsToImport.Rows.IndexOf(_nrw_pts) % ROWS_FOR_EVENTS == 0))
              {
                _event_arg = new AccountPointsImportEventArgs();
                _event_arg.Message = "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING")
                                          + Resource.String("STR_AC_IMPORT_READ_ACCOUNTS")
                                          + (PointsToImport.Rows.IndexOf(_nrw_pts) + 1);

                if (PointsToImport.Rows.IndexOf(_nrw_pts) != PointsToImport.Rows.Count)
                {
                  _event_arg.Message += "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING")
                                          + Resource.String("STR_AC_IMPORT_READ_ERRORS_FOUND")
                                          + _dt_errors.Rows.Count;

                }
                _event_arg.Row_count = PointsToImport.Rows.Count;
                // For 5000 rows, the event at index 2000 reports Row_count 5000 and Pending_rows
                // 3000.
                _event_arg.Pending_rows = PointsToImport.Rows.Count - PointsToImport.Rows.IndexOf(_nrw_pts);
                if (_event_arg.Pending_rows <= 0)
                {
                  _event_arg.State = AccountImportPoints.IMPORT_STATES.DocumentReaded;
                }
                else
                {
                  _event_arg.State = AccountImportPoints.IMPORT_STATES.ReadingDocument;
                }
                OnRowUpdated(this, _event_arg);
              }
            }

            #endregion

            foreach (DataColumn _column in PointsToImport.Columns)
            {
              Boolean _processing_warning;
              _processing_warning = false;

              _error = String.Empty;

              // The column position picks the check: 0 the account, 1 level points, 2
              // redemption-only points. Other positions raise no warning and are skipped.
              switch (PointsToImport.Columns.IndexOf(_column))
              {
                case 0:

                  // Stores the account only when it exists with a holder level above 0; on failure
                  // the warning flag and message come back through the out parameters.
                  if (this.CheckAccountId(_nrw_pts[_column], _trx.SqlTransaction,
                                          out _processing_warning, out _error))
                  {
                    _nrw_acc[0] = _nrw_pts[_column];
                  }
                  break;

                case 1:

                  Decimal _pointsforlevel;

                  // The constant 1 becomes message suffix 2 inside CheckPoints, so a bad level
                  // value uses STR_AC_IMPORT_POINTS_FORMAT_NOT_CORRECT_2, and a bad redemption
                  // value uses suffix 3.
                  if (this.CheckPoints(_nrw_pts[_column], 1, AllowNegativePoints,
                                       out _pointsforlevel, out _processing_warning, out _error))
                  {
                    // An empty input cell is accepted by CheckPoints and stored here as 0.
                    _nrw_acc[1] = _pointsforlevel;
                  }

                  break;

                case 2:

                  Decimal _pointsonlyforredeem;

                  if (this.CheckPoints(_nrw_pts[_column], 2, AllowNegativePoints,
                                       out _pointsonlyforredeem, out _processing_warning, out _error))
                  {
                    _nrw_acc[2] = _pointsonlyforredeem;
                  }

                  break;

              } // End switch

              // The first failing column ends the row. Its error is recorded with the row number
              // offset by FIRST_DATA_ROW, so index 5 becomes row 7, and later columns are not
              // checked.
              if (_processing_warning)
              {
                _dt_errors.Rows.Add(PointsToImport.Rows.IndexOf(_nrw_pts) + FIRST_DATA_ROW, _error);
                _data_correct = false;
                break;
              }
            }

            // _num_accounts counts accepted rows for the summary message.
            if (_data_correct)
            {
              _dt_acc.Rows.Add(_nrw_acc);
              _num_accounts++;
            }

          }
        }
      }
      catch (Exception)
      {
        // Any exception, such as a points cell that is not a boxed Decimal, abandons the whole
        // read with Accounts still null.
        return false;
      }

      // Change back to previous locale
      Thread.CurrentThread.CurrentCulture = _current_culture;

      // Accepted rows are added first and errors second, so they sit at table indices 0 and 1 and
      // can also be found by the names AccountsPoints and Errors.
      Accounts = new DataSet();
      Accounts.Tables.Add(_dt_acc);
      Accounts.Tables.Add(_dt_errors);

      _event_arg = new AccountPointsImportEventArgs();
      _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_READ_FINISHED").Replace("\\r\\n", "\r\n");
      _event_arg.Message += "\r\n" + Resource.String("STR_AC_IMPORT_CORRECT_ACCOUNTS") + _num_accounts;
      _event_arg.State = AccountImportPoints.IMPORT_STATES.DocumentReaded;
      _event_arg.Row_count = PointsToImport.Rows.Count;
      _event_arg.Pending_rows = 0;

      OnRowUpdated(this, _event_arg);

      return true;

    } // GetPoints

    //------------------------------------------------------------------------------
    // PURPOSE : Check if account is correct and have holder level > 0
    //
    //  PARAMS:
    //      - INPUT:
    //          - Account
    //          - SqlTrx
    //
    //      - OUTPUT:
    //          - Warning
    //          - WarningMessage
    //
    // RETURNS :
    //      - true or false
    //
    private bool CheckAccountId(Object Account, SqlTransaction SqlTrx,
                                out Boolean Warning, out String WarningMessage)
    {
      Warning = false;
      WarningMessage = String.Empty;

      try
      {
        // DBNull is reported with the format message for column 1, which matches the suffix scheme
        // CheckPoints uses for columns 2 and 3.
        Warning = (Account == System.DBNull.Value);
        if (Warning)
        {
          WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_FORMAT_NOT_CORRECT_1");
          return false;
        }

        object _obj;
        Int64 _account_id;

        // A value that is not a boxed Int64 throws here and lands in the catch below, so it is
        // reported as not valid rather than as a format error.
        _account_id = (Int64)Account;

        // ExecuteScalar returns null when no row matches, which covers both an unknown id and a
        // holder level of 0 or less.
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT AC_HOLDER_LEVEL FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId AND AC_HOLDER_LEVEL > 0", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account_id;
          _obj = _sql_cmd.ExecuteScalar();
        }

        if (_obj == null || _obj == System.DBNull.Value)
        {
          Warning = true;
          WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_NOT_VALID");
          return false;
        }

        return true;
      }
      catch (Exception)
      {
        Warning = true;
        WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_NOT_VALID");
        return false;
      }
    } // CheckAccountId

    /// <summary>
    /// Takes a row lock on the account for the rest of Trx by issuing an update that leaves
    /// AC_BALANCE unchanged. SQL Server keeps that lock until the transaction ends, so other
    /// writers to the same account wait. Returns false when the update touches anything other than
    /// exactly one row, including an unknown id, or when an exception is logged.
    /// </summary>
    public static Boolean DB_LockAccount(Int64 AccountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        SqlCommand _cmd;
        Int32 _num_rows;

        _sb = new StringBuilder();

        // Update balance of the account to block it
        _sb.AppendLine("UPDATE ACCOUNTS");
        _sb.AppendLine("   SET AC_BALANCE = AC_BALANCE + 0");
        _sb.AppendLine(" WHERE AC_ACCOUNT_ID = @pAccountId ");

        using (_cmd = new SqlCommand(_sb.ToString()))
        {
          _cmd.Connection = Trx.Connection;
          _cmd.Transaction = Trx;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          _num_rows = _cmd.ExecuteNonQuery();
        }

        if (_num_rows != 1)
        {
          Log.Error(String.Format("DB_LockAccount. AccountId: {0}", AccountId));

          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_LockAccount

    public static Boolean DB_GetAccountBucket(Int64 AccountId, Buckets.BucketId BucketId, out Decimal Value, SqlTransaction Trx)
    {
      Value = 0;

      try
      {
        String _sql_txt;
        Object _obj;

        _sql_txt = string.Empty;

        _sql_txt += "DECLARE @pValue MONEY";
        _sql_txt += " SELECT @pValue = CBU_VALUE";
        _sql_txt += "   FROM CUSTOMER_BUCKET";
        _sql_txt += "  WHERE CBU_CUSTOMER_ID = @pAccountId ";
        _sql_txt += "    AND CBU_BUCKET_ID   = @pBucketId";
        _sql_txt += " SET @pValue = ISNULL(@pValue,0)";
        _sql_txt += " SELECT @pValue";

        using (SqlCommand _cmd = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // The enum is sent as its Int32 value through a BigInt parameter.
          _cmd.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = (Int32)BucketId;

          _obj = _cmd.ExecuteScalar();
          if (_obj != null && _obj != DBNull.Value)
          {
            Value = (Decimal)_obj;
          }
        } // SQlCommand

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_GetAccountBucket

    /// <summary>
    /// Check points is correct
    /// First check it Points can be cast
    /// After that it checks negative poitns if not allowed and comare with maximum links
    /// </summary>
    /// <param name="PointsFromDataRow">Points to check</param>
    /// <param name="AllowNegativePoints">Check if User has role to update points.</param>
    /// <param name="_column_index">Column index in row to check in error message</param>
    private Boolean CheckPoints(Object PointsFromDataRow, Int16 _column_index, Boolean AllowNegativePoints, out Decimal Points, out Boolean Warning, out String WarningMessage)
    {
      Warning = false;
      WarningMessage = String.Empty;

      // Error already checked with datatable cast
      _column_index++;
      // The incoming index 1 or 2 has already been raised to 2 or 3 for the message key. An empty
      // cell counts as a valid 0.
      if (PointsFromDataRow == System.DBNull.Value)
      {
        Points = 0;

        return true;
      }

      // Values that are not a boxed Decimal throw InvalidCastException here, which is not caught
      // in this method; GetPoints then returns false for the whole table.
      Points = (Decimal)PointsFromDataRow;

      // Negative values pass when AllowNegativePoints is set, with no lower limit, so -5,000,000
      // is accepted, while 1,000,001 fails the next check.
      Warning = ((Points < 0 && !AllowNegativePoints) || (Points > Decimal.MaxValue));
      if (Warning)
      {
        WarningMessage = Resource.String(String.Format("STR_AC_IMPORT_POINTS_FORMAT_NOT_CORRECT_{0}", _column_index.ToString()));

        return false;
      }

      // Only the upper bound is compared with MAX_POINTS; exactly 1,000,000 is accepted.
      Warning = (Points > AccountImportPoints.MAX_POINTS);
      if (Warning)
      {
        WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_EXCEED_MAXIMUM");

        return false;
      }

      return true;
    } // CheckPoints

    /// <summary>
    /// Put on Customer Bucket and create movement
    /// </summary>
    /// <param name="Accounts">All Account Information</param>
    /// <param name="TerminalName">Terminal name for the movements</param>
    public void AddImportedPoints(DataTable Accounts, String TerminalName)
    {
      // Expects the AccountsPoints table from GetPoints. Each row is applied in its own
      // transaction, so one failing account does not stop the loop; failures are counted and
      // listed in the final summary.
      Int64 _account_id;

      Int64 _operation_id;

      AccountMovementsTable _am_table;
      CashierSessionInfo _cashier_session_info;
      AccountPointsImportEventArgs _event_arg;

      Decimal _points_for_level;
      Decimal _pointsonlyforredeem;

      Decimal _previous_points_for_level;
      Decimal _previous_pointsonlyforredeem;

      Decimal _final_balance;

      Int32 _num_updated;
      Int32 _num_errors;
      StringBuilder _sb_ko;

      Dictionary<Int64, Decimal> _negatives_points;

      StringBuilder _sb_negatives;

      // One event argument is reused for every event raised here, so a listener sees Pending_rows
      // count down and Message replaced between calls.
      _event_arg = new AccountPointsImportEventArgs();

      _event_arg.State = AccountImportPoints.IMPORT_STATES.UpdatingDB;

      // A multisite member only imports when player tracking is in Site mode; otherwise an error
      // is reported and nothing is written. This return and the one below come before the try, so
      // no DBUpdated summary follows them.
      if (GeneralParam.GetBoolean("Site", "MultiSiteMember")
          && CommonMultiSite.GetPlayerTrackingMode() != PlayerTracking_Mode.Site)
      {
        _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_OPERATION_ERROR").Replace("\\r\\n", "\r\n");
        OnRowUpdated(this, _event_arg);

        return;
      }

      // Update information to user
      _event_arg.Row_count = Accounts.Rows.Count;
      _event_arg.Pending_rows = Accounts.Rows.Count;

      #region Create Operation
      _num_updated = 0;
      _num_errors = 0;
      _sb_ko = new StringBuilder();
      _negatives_points = new Dictionary<Int64, Decimal>();
      _sb_negatives = new StringBuilder();

      // A center uses operation id 0 and records no operation. Every other site inserts an
      // IMPORT_POINTS operation in its own committed transaction, and the movements carry its id.
      if (GeneralParam.GetBoolean("MultiSite", "IsCenter"))
      {
        _operation_id = 0;
      }
      else
      {
        try
        {
          String _error_str;

          using (DB_TRX _db_trx = new DB_TRX())
          {
            if (!Operations.DB_InsertOperation(OperationCode.IMPORT_POINTS, 0, 0, 0, 0, 0, 0, 0, 0, String.Empty, out _operation_id, out _error_str, _db_trx.SqlTransaction))
            {
              // Both failure paths throw to reach the single error report in the catch.
              throw new Exception();
            }

            if (!_db_trx.Commit())
            {
              throw new Exception();
            }
          }
        }
        catch (Exception)
        {
          _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_OPERATION_ERROR").Replace("\\r\\n", "\r\n");
          OnRowUpdated(this, _event_arg);

          return;
        }
      } // MultiSite SiteMember

      #endregion

      #region Update Accounts

      try
      {
        // Movements are recorded with this session data: no cashier session, terminal id 0 and the
        // caller's terminal name.
        _cashier_session_info = new CashierSessionInfo();
        _cashier_session_info.AuthorizedByUserName = String.Empty;
        _cashier_session_info.TerminalId = 0;
        _cashier_session_info.TerminalName = TerminalName;
        _cashier_session_info.CashierSessionId = 0;

        _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_INSERTED").Replace("\\r\\n", "\r\n");
        OnRowUpdated(this, _event_arg);
        _event_arg.Message = String.Empty;

        foreach (DataRow _nrw in Accounts.Rows)
        {
          // The account id is unboxed directly, since GetPoints drops rows with a bad account;
          // points cells that were never filled count as 0.
          _account_id = (Int64)_nrw["AccountId"];
          _points_for_level = _nrw["PointsForLevel"] == DBNull.Value ? 0 : (Decimal)_nrw["PointsForLevel"];
          _pointsonlyforredeem = _nrw["PointsOnlyForRedeem"] == DBNull.Value ? 0 : (Decimal)_nrw["PointsOnlyForRedeem"];

          // A fresh movements table for each account, so Save only writes that account's
          // movements.
          _am_table = new AccountMovementsTable(_cashier_session_info);

          try
          {
            using (DB_TRX _db_trx = new DB_TRX())
            {
              // Lock account balance in order to avoid updates between this method
              if (!AccountImportPoints.DB_LockAccount(_account_id, _db_trx.SqlTransaction))
              {
                throw new Exception();
              }

              // _final_balance ends as the redemption total when that amount is non-zero, else the
              // level total, else 0. Only that value decides whether the account is listed as
              // negative.
              _final_balance = 0;
              if (_points_for_level != 0)
              {
                // Get 'previous' balance
                if (!AccountImportPoints.DB_GetAccountBucket(_account_id, Buckets.BucketId.RankingLevelPoints, out _previous_points_for_level, _db_trx.SqlTransaction))
                {
                  throw new Exception();
                }

                // Example: previous level points of 100 and an import of -150 give a movement from
                // 100 to -50.
                _final_balance = _previous_points_for_level + _points_for_level;

                if (!_am_table.Add(_operation_id, _account_id, MovementType.ImportedPointsForLevel,
                                   _previous_points_for_level, 0, _points_for_level, _final_balance))
                {
                  throw new Exception();
                }

              }

              if (_pointsonlyforredeem != 0)
              {
                // Get 'previous' balance
                if (!AccountImportPoints.DB_GetAccountBucket(_account_id, Buckets.BucketId.RedemptionPoints, out _previous_pointsonlyforredeem, _db_trx.SqlTransaction))
                {
                  throw new Exception();
                }

                _final_balance = _previous_pointsonlyforredeem + _pointsonlyforredeem;

                if (!_am_table.Add(_operation_id, _account_id, MovementType.ImportedPointsOnlyForRedeem,
                                  _previous_pointsonlyforredeem , 0, _pointsonlyforredeem, _final_balance))
                {
                  throw new Exception();
                }
              }

              // Removing first keeps one entry per account. When an account appears on several
              // rows only its last result counts, and a later non-negative result also drops an
              // earlier negative one.
              if (_negatives_points.ContainsKey(_account_id))
              {
                _negatives_points.Remove(_account_id);
              }

              if (_final_balance < 0)
              {
                _negatives_points.Add(_account_id, _final_balance);
              }

              // Movements are saved before the buckets change, inside the same transaction.
              if (!_am_table.Save(_db_trx.SqlTransaction))
              {
                throw new Exception();
              }

              // Both buckets are updated even when an amount is 0; level points use
              // ADD_DISCRETIONAL and redemption points use ADD_GENERATED.
              if (!BucketsUpdate.UpdateCustomerBucket(_account_id, Buckets.BucketId.RankingLevelPoints, null, _points_for_level,
                                          Buckets.BucketOperation.ADD_DISCRETIONAL, true, true, _db_trx.SqlTransaction))
              {
                throw new Exception();
              }
              
              if (!BucketsUpdate.UpdateCustomerBucket(_account_id, Buckets.BucketId.RedemptionPoints, null, _pointsonlyforredeem,
                                          Buckets.BucketOperation.ADD_GENERATED, true, true, _db_trx.SqlTransaction))
              {
                throw new Exception();
              }

              if (!_db_trx.Commit())
              {
                throw new Exception();
              }
            }


            // Pending_rows counts down once per row, whether the row succeeds or fails, so it
            // reaches 0 after the last row.
            _event_arg.Pending_rows = _event_arg.Pending_rows - 1;

            _num_updated++;
            // An event is raised for every row, but only every 2000th success carries a message,
            // for example after 2000 and 4000 updated accounts; otherwise Message is empty.
            if ((Decimal)_num_updated % ROWS_FOR_EVENTS == 0)
            {
              _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_INSERTED_2", _num_updated, _event_arg.Pending_rows).Replace("\\r\\n", "\r\n");
            }

            OnRowUpdated(this, _event_arg);
            _event_arg.Message = String.Empty;
          }
          catch (Exception)
          {
            // A failing account is counted and its id is added to the failure list shown in the
            // final summary.
            _num_errors++;
            _sb_ko.AppendLine(Resource.String("STR_AC_IMPORT_POINTS_ACCOUNT", _account_id));

            _event_arg.Pending_rows = _event_arg.Pending_rows - 1;
            OnRowUpdated(this, _event_arg);
          }
        } // foreach

        _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_PROCESS_FINISHED").Replace("\\r\\n", "\r\n");

        OnRowUpdated(this, _event_arg);
      }
      catch (Exception _ex)
      {
        // Reached only when something outside the per-row try throws; rows already committed stay
        // committed.
        Log.Message("AddImportedPoints() - Error updating imported points in DB");

        #region LOG
        Log.Exception(_ex);
        #endregion LOG
      }
      finally
      {
        // Runs after the loop and also after an exception from the outer try, so once the update
        // stage has started a DBUpdated summary is raised with the success count, negative
        // balances and failed accounts.
        _event_arg.Message = Resource.String("STR_AC_IMPORT_POINTS_TOTAL_SUCCESS", _num_updated).Replace("\\r\\n", "\r\n");
        if (_negatives_points.Count > 0)
        {
          _event_arg.Message += Resource.String("STR_AC_IMPORT_POINTS_TOTAL_NEGATIVES", _negatives_points.Count, _num_updated).Replace("\\r\\n", "\r\n");
          foreach (KeyValuePair<Int64, Decimal> _row in _negatives_points)
          {
            // Each negative account is listed with its final value in the current culture's
            // currency format.
            _sb_negatives.AppendLine("   " + Resource.String("STR_AC_IMPORT_POINTS_ACCOUNT", _row.Key)
              + " " + Resource.String("STR_AC_IMPORT_POINTS_POINTS", String.Format("{0:C}", _row.Value)));
          }
          _event_arg.Message += _sb_negatives.ToString();
        }
        if (_num_errors > 0)
        {
          _event_arg.Message += Resource.String("STR_AC_IMPORT_POINTS_TOTAL_ERROR", _num_errors).Replace("\\r\\n", "\r\n");
          _event_arg.Message += _sb_ko.ToString();
        }

        _event_arg.State = AccountImportPoints.IMPORT_STATES.DBUpdated;
        _event_arg.Row_count = 0;
        _event_arg.Pending_rows = 0;
        OnRowUpdated(this, _event_arg);
      }

      #endregion
    } // AddImportedPoints

    #endregion
  } // AccountImportPoints
} // WELVOLIA.Common
