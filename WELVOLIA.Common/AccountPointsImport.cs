//------------------------------------------------------------------------------
// 
//   MODULE NAME: AccountPointsImport.cs
// 
//   DESCRIPTION: Import account points from file.
// 
//-------------------------------------------------------------------------------- 
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory;
using Bralavia.Operations.Application.BusinessLayer.Operations.Factory.Interface;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Buckets.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common
{ // Event argument of account current account in proceso of importing points from file
  /// <summary>
  /// Progress payload with an import state, total row count, rows still pending and a text message;
  /// AccountImportPoints raises AccountPointsImportEventArgs, not this type.
  /// </summary>
  public class AccountImportEventArgs : EventArgs
  {
    private Bralavia.Constants.Legacy.IMPORT_STATES _state;
    private int _row_count;
    private int _pending_rows;
    private String _message;

    public Bralavia.Constants.Legacy.IMPORT_STATES State { get { return _state; } set { _state = value; } }
    public Int32 Row_count { get { return _row_count; } set { _row_count = value; } }
    public Int32 Pending_rows { get { return _pending_rows; } set { _pending_rows = value; } }
    public String Message { get { return _message; } set { _message = value; } }

  } // AccountImportEventArgs

  // Event argument of account current account in proceso of importing points from file
  public class AccountPointsImportEventArgs : EventArgs
  {
    private Bralavia.Constants.Legacy.IMPORT_STATES _state;
    private int _row_count;
    private int _pending_rows;
    private String _message;

    public Bralavia.Constants.Legacy.IMPORT_STATES State { get { return _state; } set { _state = value; } }
    public Int32 Row_count { get { return _row_count; } set { _row_count = value; } }
    /// <summary>
    /// Rows not yet handled; GetPoints, AddImportedPoints, setLastEvent and setErrorEvent set it to
    /// 0 in their final events.
    /// </summary>
    public Int32 Pending_rows { get { return _pending_rows; } set { _pending_rows = value; } }
    public String Message { get { return _message; } set { _message = value; } }

  } // AccountPointsImportEventArgs

  /// <summary>
  /// Importer in two steps. GetPoints checks a table of raw rows and splits it into accepted rows
  /// and error rows. AddImportedPoints then applies the accepted rows to each account in its own
  /// database transaction. Both steps report progress through OnRowUpdated.
  /// </summary>
  public class AccountImportPoints
  {
    #region Constants

    /// <summary>
    /// CheckPoints rejects a points value above this limit; exactly 1,000,000 passes and
    /// 1,000,000.01 fails.
    /// </summary>
    private static readonly decimal MAX_POINTS = 1000000;
    /// <summary>
    /// Progress interval: GetPoints reports at row indexes 0, 2000, 4000 and so on, and
    /// AddImportedPoints adds a count message after every 2000th successful account. It is Decimal,
    /// so the modulo with an Int32 index is done in decimal.
    /// </summary>
    private const Decimal ROWS_FOR_EVENTS = 2000;
    /// <summary>
    /// Offset from a zero-based DataTable index to the row number written in the error table: index
    /// 0 is reported as row 2, index 7 as row 9.
    /// </summary>
    private const Int32 FIRST_DATA_ROW = 2;

    #endregion

    #region Events

    public delegate void RowUpdatedEvent(Object sender, AccountPointsImportEventArgs e);
    /// <summary>
    /// setLastEvent, setErrorEvent, the end of GetPoints and every event in AddImportedPoints
    /// invoke this without a null check. Attach a handler before calling them; only the per-row
    /// progress event in GetPoints tests for null.
    /// </summary>
    public event RowUpdatedEvent OnRowUpdated;

    #endregion

    #region Events Functions

    /// <summary>
    /// Raises a cancel message with zero counts and State left at its default. The resource text
    /// holds line breaks as the literal characters backslash-r backslash-n, and Replace turns them
    /// into real line breaks.
    /// </summary>
    public void setLastEvent()
    {
      AccountPointsImportEventArgs _evento;
      _evento = new AccountPointsImportEventArgs();
      _evento.Message = Resource.String("STR_GTPS_IMPORT_CANCELED").Replace("\\r\\n", "\r\n");
      _evento.Row_count = 0;
      _evento.Pending_rows = 0;
      OnRowUpdated(this, _evento);
    } // setLastEvent

    /// <summary>
    /// Same shape as setLastEvent but with the read-error text; State is not set.
    /// </summary>
    public void setErrorEvent()
    {
      AccountPointsImportEventArgs _evento;
      _evento = new AccountPointsImportEventArgs();
      _evento.Message = Resource.String("STR_AC_IMPORT_POINTS_READ_ERROR").Replace("\\r\\n", "\r\n");
      _evento.Row_count = 0;
      _evento.Pending_rows = 0;
      OnRowUpdated(this, _evento);
    } // setErrorEvent

    #endregion

    #region Public Functions

    /// <summary>
    /// Get points from datatable before import them
    /// </summary>
    /// <param name="PointsToImport"></param>
    /// <param name="AllowNegativePoints"></param>
    /// <param name="Accounts"></param>
    /// <returns></returns>
    public Boolean GetPoints(DataTable PointsToImport, Boolean AllowNegativePoints, out DataSet Accounts)
    {
      // Accounts stays null on every false return and is filled only on the true path.
      Accounts = null;
      // An empty input table returns false at once and raises no event.
      if (PointsToImport.Rows.Count == 0)
      {
        return false;
      }

      DataTable _correct_rows_dt;
      DataTable _error_rows_dt;
      Int32 _row_index;
      AccountPointsImportEventArgs _event;
      DataRow _correct_row;
      Boolean _correct_row_avaible;
      // Culture is captured so it can be restored after the forced en-US section below.
      System.Globalization.CultureInfo _prev_culture = System.Threading.Thread.CurrentThread.CurrentCulture;

      // This datatable will contain the registers containing the data converted from the excel file
      _correct_rows_dt = new DataTable("AccountsPoints");
      // Columns match the input columns by position 0 to 2; each cell is filled only after its
      // check passes.
      _correct_rows_dt.Columns.Add("AccountId", typeof(Int64));
      _correct_rows_dt.Columns.Add("PointsForLevel", typeof(Decimal));
      _correct_rows_dt.Columns.Add("PointsOnlyForRedeem", typeof(Decimal));

      // This datatable will contain all erroneous records and their error message
      _error_rows_dt = new DataTable("Errors");
      _error_rows_dt.Columns.Add("row", typeof(Int32));
      _error_rows_dt.Columns.Add("message", typeof(String));
      
      // Conversions in the loop run under en-US; the saved culture is restored on both the
      // exception path and the normal path.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-us");

      Boolean _correct;
      String _warning_msg;
      _row_index = 0;

      try
      {
        // The transaction only gives CheckAccountId a connection and transaction for its lookups;
        // it is disposed without a Commit call.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          foreach (DataRow _data_row in PointsToImport.Rows)
          {
            _correct = true;
            _correct_row = _correct_rows_dt.NewRow();

            // Progress goes out on index 0 and each multiple of 2000. The text shows a one-based
            // row number, so index 2000 is reported as row 2001. Each IndexOf call scans the row
            // collection.
            if (OnRowUpdated != null
                && (PointsToImport.Rows.IndexOf(_data_row) == PointsToImport.Rows.Count || PointsToImport.Rows.IndexOf(_data_row) % ROWS_FOR_EVENTS == 0))
            {
              _event = new AccountPointsImportEventArgs();
              _event.Message = "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING") + Resource.String("STR_AC_IMPORT_READ_ACCOUNTS") + (PointsToImport.Rows.IndexOf(_data_row) + 1).ToString();

              if (PointsToImport.Rows.IndexOf(_data_row) != PointsToImport.Rows.Count)
              {
                _event.Message += "\r\n" + Resource.String("STR_AC_IMPORT_PROCESSING") + Resource.String("STR_AC_IMPORT_READ_ERRORS_FOUND") + _error_rows_dt.Rows.Count.ToString();
              }
              _event.Row_count = PointsToImport.Rows.Count;
              // Example: 5000 rows at index 4000 gives 1000 pending, so State is PROCESSING.
              _event.Pending_rows = PointsToImport.Rows.Count - PointsToImport.Rows.IndexOf(_data_row);
              if (_event.Pending_rows <= 0)
              {
                _event.State = Bralavia.Constants.Legacy.IMPORT_STATES.PROCESSING_FINISHED;
              }
              else
              {
                _event.State = Bralavia.Constants.Legacy.IMPORT_STATES.PROCESSING;
              }
              OnRowUpdated(this, _event);
            }

            // Columns are handled by position, not by name, and any column past the third is
            // ignored. The first failing column ends the checks for that row.
            foreach (DataColumn _column in PointsToImport.Columns)
            {
              // Receives the Warning output of the check methods, so true here means the column
              // failed; it is reset for each column.
              _correct_row_avaible = false;
              _warning_msg = String.Empty;
              switch (PointsToImport.Columns.IndexOf(_column))
              {
                case 0:// AccountId
                  if (this.CheckAccountId(_data_row[_column], _db_trx.SqlTransaction, out _correct_row_avaible, out _warning_msg))
                  {
                    _correct_row[0] = _data_row[_column];
                  }
                  break;
                case 1:// PointsForLevel
                  Decimal _PointsForLevel;
                  if (this.CheckPoints(_data_row[_column], 1, AllowNegativePoints, out _PointsForLevel, out _correct_row_avaible, out _warning_msg))
                  {
                    _correct_row[1] = _PointsForLevel;
                  }
                  break;
                case 2:// PointsOnlyForRedeem
                  Decimal _PointsOnlyForRedeem;
                  if (CheckPoints(_data_row[_column], 2, AllowNegativePoints, out _PointsOnlyForRedeem, out _correct_row_avaible, out _warning_msg))
                  {
                    _correct_row[2] = _PointsOnlyForRedeem;
                  }
                  break;
                default:
                  break;
              }
              // The failing row is logged with its sheet row number (index + 2) and the check's
              // message. It is then left out of AccountsPoints.
              if (_correct_row_avaible)
              {
                _error_rows_dt.Rows.Add(PointsToImport.Rows.IndexOf(_data_row) + FIRST_DATA_ROW, _warning_msg);
                _correct = false;
                break;
              }
            }
            // Only rows with no failed column are kept; _row_index counts them for the final
            // message.
            if (_correct)
            {
              _correct_rows_dt.Rows.Add(_correct_row);
              _row_index++;
            }
          }
        }
      }
      catch (Exception)
      {
        // Any exception, such as a non-Decimal cell cast in CheckPoints, ends the whole read. The
        // culture is restored, false is returned, and no final event is raised.
        System.Threading.Thread.CurrentThread.CurrentCulture = _prev_culture;

        return false;
      }

      System.Threading.Thread.CurrentThread.CurrentCulture = _prev_culture;

      // Tables[0] is AccountsPoints and Tables[1] is Errors; AddImportedPoints reads rows by the
      // AccountsPoints column names.
      Accounts = new DataSet();
      Accounts.Tables.Add(_correct_rows_dt);
      Accounts.Tables.Add(_error_rows_dt);

      // Summary event with the count of accepted rows; State is PROCESSING_FINISHED and nothing is
      // pending.
      _event = new AccountPointsImportEventArgs();
      _event.Message = Resource.String("STR_AC_IMPORT_POINTS_READ_FINISHED").Replace("\\r\\n", "\r\n");
      _event.Message += "\r\n" + Resource.String("STR_AC_IMPORT_CORRECT_ACCOUNTS") + _row_index;

      _event.State = Bralavia.Constants.Legacy.IMPORT_STATES.PROCESSING_FINISHED;
      _event.Row_count = PointsToImport.Rows.Count;
      _event.Pending_rows = 0;
      OnRowUpdated(this, _event);
      return true;
    } // GetPoints

    /// <summary>
    /// Check Account id
    /// </summary>
    /// <param name="Account"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="Warning"></param>
    /// <param name="WarningMessage"></param>
    /// <returns></returns>
    private Boolean CheckAccountId(Object Account, SqlTransaction SqlTrx, out Boolean Warning, out String WarningMessage)
    {
      // Returns true only when the account exists and AC_HOLDER_LEVEL is above zero. Every false
      // path also sets Warning to true with a message, and GetPoints keys on Warning.
      Warning = false;
      WarningMessage = String.Empty;

      try
      {
        // Is DBNull
        Warning = Account == DBNull.Value;
        if (Warning)
        {
          WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_FORMAT_NOT_CORRECT_1");

          return false;
        }

        Object _o;
        // Unboxing needs the cell to hold an Int64; any other type throws, is caught below and is
        // reported as not valid.
        Int64 _account = (Int64)Account;
        using (SqlCommand _sql_cmd = new SqlCommand("SELECT AC_HOLDER_LEVEL FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId AND AC_HOLDER_LEVEL > 0", SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _account;
          _o = _sql_cmd.ExecuteScalar();
        }

        // No row, or a null level, means the id is unknown or the account has no holder level
        // above zero.
        if (_o == null || _o == DBNull.Value)
        {
          Warning = true;
          WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_NOT_VALID");

          return false;
        }

        return true;
      }
      catch (Exception)
      {
        // Any failure, including SQL errors, is reported as an invalid account for this row
        // instead of ending GetPoints.
        Warning = true;
        WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_NOT_VALID");

        return false;
      }
    } // CheckAccountId

    /// <summary>
    /// Lock the account row in the database
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean DB_LockAccount(Int64 AccountId, SqlTransaction Trx)
    {
      // Runs an update that leaves AC_BALANCE unchanged, so the transaction takes a write lock on
      // the account row. Other writers to that row wait until Trx commits or rolls back.
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE ACCOUNTS");
        _sb.AppendLine("   SET AC_BALANCE = AC_BALANCE + 0");
        _sb.AppendLine(" WHERE AC_ACCOUNT_ID = @pAccountId ");

        using (SqlCommand _sql_update = new SqlCommand(_sb.ToString()))
        {
          _sql_update.Connection = Trx.Connection;
          _sql_update.Transaction = Trx;
          _sql_update.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // Exactly one affected row is required; 0 means no account has that id.
          if (_sql_update.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("DB_LockAccount. AccountId: {0}", AccountId));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and turned into false; AddImportedPoints treats that as a failure
        // for the account.
        Log.Exception(_ex);

        return false;
      }
    } // DB_LockAccount

    /// <summary>
    /// Get points of a certain bucket in the database
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="BucketId"></param>
    /// <param name="Value"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean DB_GetAccountBucket(Int64 AccountId, Bralavia.Constants.Legacy.Buckets.BucketId BucketId, out Decimal Value, SqlTransaction Trx)
    {
      // Reads one bucket value for an account. A missing CUSTOMER_BUCKET row becomes 0 through
      // ISNULL, so true with 0 cannot be told apart from a stored zero.
      String _sql_txt;

      // Value is 0 on every path that does not read a result, including the exception path.
      Value = 0;

      try
      {
        _sql_txt = "DECLARE @pValue MONEY                     " +
                   "SELECT @pValue = CBU_VALUE                " +
                   "  FROM CUSTOMER_BUCKET                    " +
                   " WHERE CBU_CUSTOMER_ID = @pAccountId      " +
                   "   AND CBU_BUCKET_ID = @pBucketId         " +
                   "SET @pValue = ISNULL(@pValue,0)           " +
                   "SELECT @pValue";

        using (SqlCommand _sql_select = new SqlCommand(_sql_txt, Trx.Connection, Trx))
        {
          _sql_select.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          // The bucket enum is sent as its numeric Int64 value.
          _sql_select.Parameters.Add("@pBucketId", SqlDbType.BigInt).Value = (Int64)BucketId;

          Object _ret_val;

          _ret_val = _sql_select.ExecuteScalar();

          if (_ret_val != null)
          {
            if (_ret_val != DBNull.Value)
            {
              // The MONEY result comes back as a boxed Decimal.
              Value = (Decimal)_ret_val;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }
    } // DB_GetAccountBucket

    /// <summary>
    /// Check Points
    /// </summary>
    /// <param name="PointsFromDataRow"></param>
    /// <param name="_column_index"></param>
    /// <param name="AllowNegativePoints"></param>
    /// <param name="Points"></param>
    /// <param name="Warning"></param>
    /// <param name="WarningMessage"></param>
    /// <returns></returns>
    private Boolean CheckPoints(Object PointsFromDataRow, Int16 _column_index, Boolean AllowNegativePoints, out Decimal Points, out Boolean Warning, out String WarningMessage)
    {
      // Empty-cell and in-range inputs return true with Warning false; each false return sets
      // Warning true and a message.
      Warning = false;
      WarningMessage = String.Empty;
      // Maps column positions 1 and 2 to resource key suffixes 2 and 3; CheckAccountId uses suffix
      // 1.
      _column_index += 1;
      // An empty cell is accepted as 0 points; in AddImportedPoints a 0 skips that bucket's
      // movement.
      if (PointsFromDataRow == DBNull.Value)
      {
        Points = 0;

        return true;
      }

      // The cell must already hold a boxed Decimal; any other type throws, and GetPoints ends with
      // false.
      Points = (Decimal)PointsFromDataRow;

      // Check Negative
      Warning = (Points < 0 && !AllowNegativePoints) || Points > Decimal.MaxValue;
      // Example: -5 in input column 1 with AllowNegativePoints false fails with the key ending in
      // _2.
      if (Warning)
      {
        WarningMessage = Resource.String(String.Format("STR_AC_IMPORT_POINTS_FORMAT_NOT_CORRECT_{0}", _column_index.ToString()));

        return false;
      }
      else
      {
        // Only an upper bound is checked here; with negatives allowed there is no lower limit.
        Warning = (Points > MAX_POINTS);
        if (Warning)
        {
          WarningMessage = Resource.String("STR_AC_IMPORT_POINTS_EXCEED_MAXIMUM");

          return false;
        }
      }

      return true;
    } // CheckPoints

    /// <summary>
    /// Applies the AccountsPoints rows from GetPoints. One operation record is created for the
    /// whole batch. Each account is then locked, given movements and bucket updates, and committed
    /// in its own transaction, so one failure affects only that account. Progress, errors and a
    /// final summary go through OnRowUpdated.
    /// </summary>
    public void AddImportedPoints(DataTable Accounts, String TerminalName)
    {
      AccountPointsImportEventArgs _event;
      Int32 _count_success;
      Int32 _count_error;
      System.Text.StringBuilder _sb;
      System.Text.StringBuilder _sb_balance_negative;
      Dictionary<Int64, Decimal> _balance_negative;

      _event = new AccountPointsImportEventArgs();
      _event.State = Bralavia.Constants.Legacy.IMPORT_STATES.CREATING_MOVEMENTS;

      // A multisite member whose player tracking is not per site is refused before any row is
      // touched. Only the error event is raised, with State CREATING_MOVEMENTS.
      if (GeneralParam.GetBoolean("Site", "MultiSiteMember") &&
	      CommonMultiSite.GetPlayerTrackingMode() != Bralavia.Constants.Legacy.CommonMultiSite.PlayerTracking_Mode.Site)
      {
        _event.Message = Resource.String("STR_AC_IMPORT_POINTS_OPERATION_ERROR").Replace("\\r\\n", "\r\n");
        OnRowUpdated(this, _event);

        return;
      }

      _event.Row_count = Accounts.Rows.Count;
      _event.Pending_rows = Accounts.Rows.Count;
      _count_success = 0;
      _count_error = 0;
      _sb = new System.Text.StringBuilder();
      _sb_balance_negative = new System.Text.StringBuilder();
      _balance_negative = new Dictionary<Int64, Decimal>();

      Int64 _op_id;

      // A center uses operation id 0. Any other site first inserts and commits one operation
      // record, and every movement then points to it.
      if (GeneralParam.GetBoolean("MultiSite", "IsCenter"))
      {
        _op_id = 0;
      }
      else
      {
        try
        {
          using (var _db_trx = new DB_TRX())
          {
            InsertOperationRequestDto _insert_operation_request_dto = OperationsBusiness.CommonOperationsFactory.Create(0).Create(OperationCode.IMPORTAR_PUNTOS_TARJETAS
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , 0
                                                                                     , String.Empty);

            ResponseDto<Int64> _insert_operation_response_dto = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger()).OperationsBusinessLogic.InsertOperation(_insert_operation_request_dto, _db_trx.SqlTransaction);

            // The id is read before Success is checked; a failed insert or commit goes to the
            // catch, and no id is used.
            _op_id = _insert_operation_response_dto.DataOut;
            if (!_insert_operation_response_dto.Success)
            {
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
          // If the operation can't be created, no rows are processed and no END_PROCESSING summary
          // is raised.
          _event.Message = Resource.String("STR_AC_IMPORT_POINTS_OPERATION_ERROR").Replace("\\r\\n", "\r\n");
          OnRowUpdated(this, _event);

          return;
        }
      }

      try
      {
        // Session context for every movement: only the terminal name is given, and the ids are 0.
        CashierSessionInfo _cashier_session_info = new CashierSessionInfo();
        _cashier_session_info.AuthorizedByUserName = String.Empty;
        _cashier_session_info.TerminalId = 0;
        _cashier_session_info.TerminalName = TerminalName;
        _cashier_session_info.CashierSessionId = 0;

        _event.Message = Resource.String("STR_AC_IMPORT_POINTS_INSERTED").Replace("\\r\\n", "\r\n");
        OnRowUpdated(this, _event);
        // Cleared so later per-row events carry only counters unless a milestone message is set.
        _event.Message = String.Empty;

        foreach (DataRow _data_row in Accounts.Rows)
        {
          Int64 _account_id;
          Decimal _points_levels;
          Decimal _points_redeem;
          AccountMovementsTable _mov_table;

          // GetPoints only adds rows whose AccountId passed its check, so this cast expects a
          // non-null Int64.
          _account_id = (Int64)_data_row["AccountId"];
          // An empty points cell counts as 0.
          _points_levels = _data_row["PointsForLevel"] == DBNull.Value ? 0 : (Decimal)_data_row["PointsForLevel"];
          _points_redeem = _data_row["PointsOnlyForRedeem"] == DBNull.Value ? 0 : (Decimal)_data_row["PointsOnlyForRedeem"];
          _mov_table = new AccountMovementsTable(_cashier_session_info);

          try
          {
            using (DB_TRX _db_trx = new DB_TRX())
            {
              // Locking first keeps the account row held while balances are read, movements saved
              // and buckets updated in this transaction.
              if (!AccountImportPoints.DB_LockAccount(_account_id, _db_trx.SqlTransaction))
              {
                throw new Exception();
              }

              Decimal _old_balance;
              // _new_balance starts at 0 and each bucket branch overwrites it, so when both run
              // only the redeem result reaches the negative check. Example: loyalty 100 + (-150) =
              // -50, then redeem 20 + 10 = 30, leaves 30 and the account is not listed.
              Decimal _new_balance = 0;

              // Add points for levels
              if (_points_levels != 0)
              {
                // Get the balance
                if (!AccountImportPoints.DB_GetAccountBucket(_account_id, Bralavia.Constants.Legacy.Buckets.BucketId.LoyaltyPoints, out _old_balance, _db_trx.SqlTransaction))
                {
                  throw new Exception();
                }

                // Example: old balance 120 plus -20 gives 100; the movement records old 120, 0,
                // added -20, new 100.
                _new_balance = _old_balance + _points_levels;

                if (!_mov_table.Add(_op_id, _account_id, WELVOLIA.Common.MovementType.PointsLevelsAdd, _old_balance, 0, _points_levels, _new_balance, null, null, null))
                {
                  throw new Exception();
                }
              }

              // Add points only for redeem
              if (_points_redeem != 0)
              {
                Decimal _old_balance_red;

                // Get the balance
                if (!AccountImportPoints.DB_GetAccountBucket(_account_id, Bralavia.Constants.Legacy.Buckets.BucketId.ReenBalance, out _old_balance_red, _db_trx.SqlTransaction))
                {
                  throw new Exception();
                }

                // Same calculation for the redeem-only bucket, using its own starting balance.
                _new_balance = _old_balance_red + _points_redeem;

                if (!_mov_table.Add(_op_id, _account_id, WELVOLIA.Common.MovementType.PointsReenAdd, _old_balance_red, 0, _points_redeem, _new_balance, null, null, null))
                {
                  throw new Exception();
                }
              }

              // Remove then add keeps one entry per account. A repeated account row replaces the
              // earlier result, and a later non-negative result drops it.
              if (_balance_negative.ContainsKey(_account_id))
              {
                _balance_negative.Remove(_account_id);
              }

              if (_new_balance < 0)
              {
                _balance_negative.Add(_account_id, _new_balance);
              }

              // Movements are saved in the same transaction as the bucket updates below, so they
              // commit or roll back together.
              if (!_mov_table.Save(_db_trx.SqlTransaction))
              {
                throw new Exception();
              }

              ILogger _ilogger = Log.GetLogger();
              IOperationsController _operations_controller = OperationsBusiness.InsertOperationFactory.GetOperationsController(_ilogger);
              IInsertOperationsFactory _insert_operations_factory = new InsertOperationsFactory();

              // Controllers are built again for each account and share the logger and operations
              // controller.
              IBucketsController _buckets_controller = new BucketsController(_ilogger, _operations_controller, _insert_operations_factory);
              // The loyalty bucket is updated with Add by the level points, even when they are 0.
              // GamingDay is the opening date of the current gaming day as an eight-digit
              // year-month-day integer.
              BucketsUpdateResponseDto _buckets_update_loyalty_points_response = _buckets_controller.BucketsBusinessLogic.UpdateCustomerBucketLoyalty(new Bralavia.Buckets.Application.BusinessLayer.Dtos.UpdateCustomerBucketRequestDto()
                                                                                                                                                        {
                                                                                                                                                          AccountId = _account_id
                                                                                                                                                        , BucketId = Bralavia.Constants.Legacy.Buckets.BucketId.LoyaltyPoints
                                                                                                                                                        , InitialValue = null
                                                                                                                                                        , Value = _points_levels
                                                                                                                                                        , Operation = Bralavia.Constants.Legacy.Buckets.BucketOperation.Add
                                                                                                                                                        , UpdateCustomerBucketAmount = true
                                                                                                                                                        , UpdateCustomerBucketByGamingDay = true
                                                                                                                                                        , ParamBuckets = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false)
                                                                                                                                                        , GamingDay = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd"))
                                                                                                                                                        }
                                                                                                                                                      , _db_trx.SqlTransaction);

              // A false Status throws with the service's log message, and the account is counted
              // as an error.
              if (!_buckets_update_loyalty_points_response.Status)
              {
                throw new Exception(_buckets_update_loyalty_points_response.LogMessage);
              }

              // The redeem-only bucket uses the Add_and_forget_withhold operation with the redeem
              // points.
              BucketsUpdateResponseDto _buckets_update_reen_balance_response = _buckets_controller.BucketsBusinessLogic.UpdateCustomerBucketLoyalty(new Bralavia.Buckets.Application.BusinessLayer.Dtos.UpdateCustomerBucketRequestDto()
                                                                                                                                                        {
                                                                                                                                                          AccountId = _account_id
                                                                                                                                                        , BucketId = Bralavia.Constants.Legacy.Buckets.BucketId.ReenBalance
                                                                                                                                                        , InitialValue = null
                                                                                                                                                        , Value = _points_redeem
                                                                                                                                                        , Operation = Bralavia.Constants.Legacy.Buckets.BucketOperation.Add_and_forget_withhold
                                                                                                                                                        , UpdateCustomerBucketAmount = true
                                                                                                                                                        , UpdateCustomerBucketByGamingDay = true
                                                                                                                                                        , ParamBuckets = GeneralParam.GetBoolean("Buckets", "BRALAVIA-50229", false)
                                                                                                                                                        , GamingDay = Int32.Parse(WELVOLIA.CommonA.Misc.TodayOpening().ToString("yyyyMMdd"))
                                                                                                                                                        }
                                                                                                                                                      , _db_trx.SqlTransaction);

              if (!_buckets_update_reen_balance_response.Status)
              {
                throw new Exception(_buckets_update_reen_balance_response.LogMessage);
              }

              if (!_db_trx.Commit())
              {
                throw new Exception();
              }
            }

            // A success lowers Pending_rows. Every 2000th success also sets a message with the
            // success count and pending rows; other successes raise an event with an empty
            // message.
            _event.Pending_rows--;
            _count_success++;
            if ((_count_success % ROWS_FOR_EVENTS) == 0)
            {
              _event.Message = Resource.String("STR_AC_IMPORT_POINTS_INSERTED_2", _count_success, _event.Pending_rows).Replace("\\r\\n", "\r\n");
            }
            OnRowUpdated(this, _event);
            _event.Message = String.Empty;
          }
          catch (Exception)
          {
            // Failed accounts are counted and listed by id for the summary. Pending_rows still
            // drops so progress reaches 0.
            _count_error++;
            _sb.AppendLine(Resource.String("STR_AC_IMPORT_POINTS_ACCOUNT", _account_id));

            _event.Pending_rows--;
            OnRowUpdated(this, _event);
          }
        }

        _event.Message = Resource.String("STR_AC_IMPORT_POINTS_PROCESS_FINISHED").Replace("\\r\\n", "\r\n");
        OnRowUpdated(this, _event);
      }
      catch (Exception _ex)
      {
        // Reached when an exception occurs outside the per-account try, which ends the loop early.
        // It is logged, and the finally summary still runs.
        Log.Message("AddImportedPoints() - Error updating imported points in DB");
        Log.Exception(_ex);
      }
      finally
      {
        // Always raises END_PROCESSING with the success total. It adds accounts whose last
        // computed balance was negative, with values formatted as currency in the current culture,
        // and the failed account ids.
        _event.Message = Resource.String("STR_AC_IMPORT_POINTS_TOTAL_SUCCESS", _count_success).Replace("\\r\\n", "\r\n");
        if (_balance_negative.Count > 0)
        {
          _event.Message += Resource.String("STR_AC_IMPORT_POINTS_TOTAL_NEGATIVES", _balance_negative.Count, _count_success).Replace("\\r\\n", "\r\n");
          foreach (KeyValuePair<Int64, Decimal> _pair in _balance_negative)
          {
            _sb_balance_negative.AppendLine("   " + Resource.String("STR_AC_IMPORT_POINTS_ACCOUNT", _pair.Key) + " " +
              Resource.String("STR_AC_IMPORT_POINTS_POINTS", String.Format("{0:C}", _pair.Value)));
          }
          _event.Message += _sb_balance_negative.ToString();
        }
        if (_count_error > 0)
        {
          _event.Message += Resource.String("STR_AC_IMPORT_POINTS_TOTAL_ERROR", _count_error).Replace("\\r\\n", "\r\n");
          _event.Message += _sb.ToString();
        }

        _event.State = Bralavia.Constants.Legacy.IMPORT_STATES.END_PROCESSING;
        _event.Row_count = 0;
        _event.Pending_rows = 0;
        OnRowUpdated(this, _event);
      }
    } // AddImportedPoints

    #endregion
  } // AccountImportPoints
}
