/*
 * Imports progressive jackpot level amounts from a comma-separated text file and applies them to
 * the database in two caller-driven steps. ValidateFile reads every line as a progressive code
 * followed by one amount per level, checks it against the non-deleted levels loaded once from the
 * database, and returns a DataSet with the accepted level amounts and the per-line errors.
 * AddImportedAmountsProgressives then takes the accepted amounts table and updates each level in
 * its own transaction. Both steps report progress through OnRowUpdated and append the same text to
 * the log file given to the constructor. InsertLog and getDataProgressivesLogError store and read
 * back one whole import log per working day.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class ProgressivesJackpotImport
  {
    #region Attributes

    private const int FIRST_DATA_ROW = 2;
    public delegate void RowUpdatedEvent(object sender, ProgressivesJackpotImportEventArgs e);
    /// <summary>
    /// Raised synchronously on the calling thread for each progress step, error and summary; every
    /// raise checks for a null handler list first, so having no subscribers is allowed.
    /// </summary>
    public event RowUpdatedEvent OnRowUpdated;

    private static readonly Decimal MAX_POINTS = 1000000;
    private static readonly Decimal  ROWS_FOR_EVENTS = 2000;

    /// <summary>
    /// Path of the text log appended by WriteLog; only the constructor taking a path sets it.
    /// </summary>
    private string m_file_out;

    #endregion

    #region Constructors
    public ProgressivesJackpotImport(string LogFile)
    {
      this.m_file_out = LogFile;
    } 

    public ProgressivesJackpotImport()
    {
      
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Reports a cancelled import with zero counts; the resource text stores line breaks as the
    /// literal characters backslash-r backslash-n, which Replace turns into real CR LF pairs. State
    /// is left at its default value.
    /// </summary>
    public void setLastEvent()
    {
      ProgressivesJackpotImportEventArgs _eArg;

      _eArg = new ProgressivesJackpotImportEventArgs();
      _eArg.Message = Resource.String("STR_PGR_IMPORT_CANCELED").Replace("\\r\\n", "\r\n");
      _eArg.Row_count = 0;
      _eArg.Pending_rows = 0;
      WriteLog(_eArg.Message);
      if (OnRowUpdated != null)
        OnRowUpdated(this, _eArg);
     }

    /// <summary>
    /// Same as setLastEvent but for a file read error, with a leading line break so the message
    /// starts on its own line.
    /// </summary>
    public void setErrorEvent()
    {
      ProgressivesJackpotImportEventArgs _eArg;

      _eArg = new ProgressivesJackpotImportEventArgs();
      _eArg.Message = "\r\n" + Resource.String("STR_PGR_IMPORT_READ_ERROR").Replace("\\r\\n", "\r\n");
      _eArg.Row_count = 0;
      _eArg.Pending_rows = 0;
      WriteLog(_eArg.Message);
      if (OnRowUpdated != null)
        OnRowUpdated(this, _eArg);
    }

    /// <summary>
    /// Opens the file in Append mode for each call, creating it if missing, and closes it before
    /// returning, so no handle is held between calls. A null line is written as an empty line.
    /// </summary>
    public bool WriteLog(string LogLine)
    {
      System.IO.FileStream _fs_out;
      System.IO.StreamWriter _sw_out;

      // Opening the stream happens before the try, so an error opening the file reaches the caller
      // instead of returning false.
      _fs_out = new System.IO.FileStream(this.m_file_out, System.IO.FileMode.Append, System.IO.FileAccess.Write);
      _sw_out = new System.IO.StreamWriter(_fs_out);

      try
      {
        _sw_out.WriteLine(LogLine ?? "");
        _sw_out.Close();
        _fs_out.Close();

        return true;
      }
      catch 
      {
        _sw_out.Close();
        _fs_out.Close();

        return false;
      }
    }

    /// <summary>
    /// Saves one working day's log in a single transaction. Any failure, including a false result
    /// from DBInsertLog or a failed commit, is thrown only to reach the empty catch, so the caller
    /// gets no signal that nothing was stored.
    /// </summary>
    public void InsertLog(DateTime workingDay, String name, String messageLog)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!DBInsertLog(workingDay, name, messageLog, _db_trx.SqlTransaction))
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
      }
    }
    /// <summary>
    /// Returns false, with amounts null, only when the path is empty or the file cannot be read;
    /// otherwise returns true even if every line failed, so callers must inspect the Errors table.
    /// Lines that fail validation appear there with their 1-based line number and message.
    /// </summary>
    public bool ValidateFile(String filePath, out DataSet amounts)
    {
      string[] _file_lines;
      string[] _amounts;
      DataTable _dt_Progressives;
      DataTable _dt_error;

      DataSet _ds_amounts;

      DataTable _dt_Levels;
      DataRow[] _dr_Rows;
      DataRow _dr;


      Boolean _warning;
      String _warningMessage;


      int _rows_count;
      int _numAmounts;

      String _separator;
      String _enter;
      String _mg_imported;

      ProgressivesJackpotImportEventArgs _eArg;

      amounts = null;

      // Column names match the ones AddImportedAmountsProgressives reads and casts, so the types
      // here must stay Int64, Int32 and Decimal.
      _dt_Levels = new DataTable("Amounts");
      _dt_Levels.Columns.Add("PGL_PROGRESSIVE_ID", typeof(System.Int64));
      _dt_Levels.Columns.Add("PGL_LEVEL_ID", typeof(System.Int32));
      _dt_Levels.Columns.Add("PGL_AMOUNT", typeof(System.Decimal));
      _dt_Levels.Columns.Add("PGL_AMOUNT_OLD", typeof(System.Decimal));
      _dt_Levels.Columns.Add("PGL_CODE", typeof(System.String));

      _dt_error = new DataTable("Errors");
      _dt_error.Columns.Add("row", typeof(Int32));
      _dt_error.Columns.Add("message", typeof(String));

      _separator = Resource.String("STR_PGR_IMPORT_SEPARATOR");
      _enter = "\r\n";
      _mg_imported = Resource.String("STR_PGR_IMPORT_IMPORTED_START");
      // The start line is logged before the path is checked, so it is written even when validation
      // returns false at once.
      WriteLog(_separator + _enter + _mg_imported + WGDB.Now);

      if (string.IsNullOrEmpty(filePath))
      {
        return false;
      }

      if (!this.ReadFileLines(filePath, out _file_lines))
        return false;

      // Loads all non-deleted levels with their progressive code in one query, so each file line
      // is matched in memory.
      this.GetProgressivesLevels(out _dt_Progressives);

      // Every line of the file is treated as data, including the first. An empty line splits into
      // a single empty code, finds no match and is reported as an error.
      _rows_count = _file_lines.Length;

      if (OnRowUpdated != null)
      {
        _eArg = new ProgressivesJackpotImportEventArgs();
        // Message starts as null, and C# string concatenation treats null as empty, so this yields
        // just the appended text.
        _eArg.Message = _eArg.Message
          + _separator
          + _enter
          + Resource.String("STR_PGR_IMPORT_VALIDATED_START")
          + " "
          + WGDB.Now
          + _enter;
        _eArg.State = IMPORT_STATES.Validated;
        WriteLog(_eArg.Message);
        OnRowUpdated(this, _eArg);
      }

      for (int idx_row = 0; idx_row < _rows_count; ++idx_row)
      {
        if (OnRowUpdated != null)
        {
          _eArg = new ProgressivesJackpotImportEventArgs();
          // After the first row, an extra line break separates the messages of consecutive rows.
          if (idx_row > 0)
          {
            _eArg.Message += _enter ;
          }
          _eArg.Message += _enter
                         + Resource.String("STR_PGR_IMPORT_PROCESSING")
                         + Resource.String("STR_PGR_IMPORT_ROW")
                         + (idx_row + 1).ToString();
          _eArg.Row_count = _rows_count;
          // The current row still counts as pending: for a 5-line file the first row reports 5 and
          // the last reports 1.
          _eArg.Pending_rows = _rows_count - idx_row;
          _eArg.State = IMPORT_STATES.Validated;
          WriteLog(_eArg.Message);
          OnRowUpdated(this, _eArg);
        }

        // Example: "GOLD,100,250" splits into ["GOLD","100","250"], so GOLD must have exactly two
        // level rows. Because commas separate fields, an amount cannot contain a comma.
        _amounts = _file_lines[idx_row].Split(new Char[] { ',' });
        _numAmounts = _amounts.Length;

        // The level count is checked only if the code exists, because && stops at the first false.
        // Both calls assign _warning through out, so it is reset on every row and reflects the
        // last check that ran.
        if (ValidateExistProgressive(_dt_Progressives, _amounts[0], idx_row, out _dr_Rows, out _warning, out _warningMessage)
           && ValidateNumberOfLevels(_dr_Rows, _amounts, idx_row, out _warning, out _warningMessage))
        {
          // Amounts are paired with level rows by position: the amount at index i goes to the
          // (i-1)th matched row.
          for (int idxAmount = 1; idxAmount <= _numAmounts - 1; ++idxAmount)
          {
            Decimal _amount_value;

            // Decimal.TryParse without a culture argument uses the current culture. A non-numeric
            // amount marks the row as an error and stops processing its remaining amounts.
            if (!Decimal.TryParse(_amounts[idxAmount], out _amount_value))
            {
              _warning = true;
              _warningMessage = "\r\n" + Resource.String("STR_PGR_IMPORT_LINE_ERROR", (idx_row + 1).ToString());
              _warningMessage = _warningMessage + "\r\n" + Resource.String("STR_PGR_IMPORT_ERROR_AMOUNTS_LEVELS", _dr_Rows[idxAmount - 1][1], _dr_Rows[idxAmount - 1][4]);
              break;
            }

            // A failed base check stops the row, but levels already added from it stay in the
            // table. Example: base 100 with amounts "150,50" adds the first level, then records
            // the row as an error.
            if (!ValidateLevelsAmount(_dr_Rows[idxAmount - 1], _amount_value, idx_row, out _warning, out _warningMessage))
            {
              break;
            }
            else
            {
              _dr = _dt_Levels.NewRow();
              _dr["PGL_PROGRESSIVE_ID"] = _dr_Rows[idxAmount - 1].ItemArray[0];
              _dr["PGL_LEVEL_ID"] = _dr_Rows[idxAmount - 1].ItemArray[1];
              // Assigned as the original text; the column's Decimal type converts it on
              // assignment.
              _dr["PGL_AMOUNT"] = _amounts[idxAmount];
              // The old amount and code are carried only so the update step can report them in its
              // per-level message.
              _dr["PGL_AMOUNT_OLD"] = _dr_Rows[idxAmount - 1].ItemArray[3];
              _dr["PGL_CODE"] = _dr_Rows[idxAmount - 1].ItemArray[4];
              _dt_Levels.Rows.Add(_dr);
            }
          }
        }

        if (_warning)
        {
          // Only the last warning message found for the row is stored.
          _dt_error.Rows.Add(idx_row + 1, _warningMessage);

          if (OnRowUpdated != null)
          {
            _eArg = new ProgressivesJackpotImportEventArgs();
            _eArg.Message = "\r\n" + _warningMessage;
            _eArg.Row_count = _rows_count;
            _eArg.Pending_rows = _rows_count - idx_row;
            _eArg.State = IMPORT_STATES.Validated;
            WriteLog(_eArg.Message);
            OnRowUpdated(this, _eArg);
          }
        }
      }

      if (OnRowUpdated != null)
      {
        _eArg = new ProgressivesJackpotImportEventArgs();
        _eArg.Message = _eArg.Message + "\r\n\r\n" + Resource.String("STR_PGR_IMPORT_VALIDATED_END") + "\r\n";
        _eArg.Message = _eArg.Message + Resource.String("STR_PGR_IMPORT_SEPARATOR");
        _eArg.State = IMPORT_STATES.Validated_Ended;
        WriteLog(_eArg.Message);
        OnRowUpdated(this, _eArg);
      }
      // Amounts ends up at table index 0 and Errors at index 1.
      _ds_amounts = new DataSet();
      _ds_amounts.Tables.Add(_dt_Levels);
      _ds_amounts.Tables.Add(_dt_error);

      amounts = _ds_amounts;
      return true;
    }

    /// <summary>
    /// Expects the Amounts table produced by ValidateFile; the casts below require its Int64, Int32
    /// and Decimal column types. A single event argument object is reused and mutated for every
    /// raise, so a handler that keeps a reference sees later values. totalError counts rows whose
    /// update or commit failed.
    /// </summary>
    public void AddImportedAmountsProgressives(DataTable dtLevels, out int totalError)
    {
      ProgressivesJackpotImportEventArgs _eArg;
      int _totalOk;
      StringBuilder _sb;

      _eArg = new ProgressivesJackpotImportEventArgs();
      _eArg.State = IMPORT_STATES.Inserting;
      _eArg.Row_count = dtLevels.Rows.Count;
      _eArg.Pending_rows = dtLevels.Rows.Count;

      _totalOk = 0;
      totalError = 0;
      _sb = new StringBuilder();

      try
      {
          _eArg.Message = "\r\n\r\n"
                        + Resource.String("STR_PGR_IMPORT_SEPARATOR")
                        + "\r\n"
                        + Resource.String("STR_PGR_IMPORT_IMPORTED_START")
                        + " "
                        + WGDB.Now
                        + "\r\n";
        WriteLog(_eArg.Message);
        if (OnRowUpdated != null)
          OnRowUpdated(this, _eArg);
        // Cleared so each per-row message does not repeat the start text.
        _eArg.Message = string.Empty;

        foreach (DataRow _dr in dtLevels.Rows)
        {
          // Each level is committed in its own transaction, so updates made before a failure stay
          // applied. A handler throwing from the raise inside this try also counts the row as an
          // error, even though its commit already succeeded.
          try
          {

            using (DB_TRX _db_trx = new DB_TRX())
            {
              if (!DBUpdateAmountsForLevel((Int64)_dr["PGL_PROGRESSIVE_ID"]
                                         , (Int32)_dr["PGL_LEVEL_ID"]
                                         , (Decimal)(_dr["PGL_AMOUNT"])
                                         , _db_trx.SqlTransaction))
              {
                throw new Exception();
              }
              if (!_db_trx.Commit())
              {
                throw new Exception();
              }
            }

            // Decremented on both success and failure, so it reaches zero once every row has been
            // tried.
            _eArg.Pending_rows--;
            _totalOk++;

            _eArg.Message = _eArg.Message
                          + "\r\n"
                          + Resource.String("STR_PGR_IMPORT_LEVEL_UPDATED", _dr["PGL_CODE"], _dr["PGL_LEVEL_ID"], _dr["PGL_AMOUNT"], _dr["PGL_AMOUNT_OLD"]);
            WriteLog(_eArg.Message);
            if (OnRowUpdated != null)
              OnRowUpdated(this, _eArg);
            _eArg.Message = string.Empty;
          }
          catch (Exception)
          {
            totalError = totalError + 1;
            // Formats the first three columns: progressive id, level id and amount. _sb is never
            // cleared, so each failure writes every failure so far to the log again. The event
            // raised here carries an empty Message, because it was cleared earlier.
            _sb.AppendLine(Resource.String("STR_GTPS_IMPORT_PLAY_SESSIONS_INFO", _dr[0], _dr[1], _dr[2]));
            _eArg.Pending_rows--;
            WriteLog(_sb.ToString());
            if (OnRowUpdated != null)
              OnRowUpdated(this, _eArg);
          }
        }

        _eArg.Message = _eArg.Message + "\r\n\r\n" + Resource.String("STR_PGR_IMPORT_IMPORTED_END") + "\r\n";
        _eArg.Message = _eArg.Message + Resource.String("STR_PGR_IMPORT_SEPARATOR");
        WriteLog(_eArg.Message);
        if (OnRowUpdated != null)
          OnRowUpdated(this, _eArg);
      }
      catch (Exception _e)
      {
        Log.Message("ProgressivesJackpotImport() - Error updating imported amount Levels in DB");
        Log.Exception(_e);
        WriteLog(_e.Message);
      }
      finally 
      {
        // The finally always sends a summary with State Imported and zero counts, even after an
        // unexpected error.
        _eArg.Message = "\r\n" + Resource.String("STR_PGR_IMPORT_TOTAL_SUCCESS", _totalOk).Replace("\\r\\n", "\r\n");

        if (totalError > 0)
        {
          _eArg.Message += "\r\n" + Resource.String("STR_PGR_IMPORT_READ_ERRORS_FOUND", totalError).Replace("\\r\\n", "\r\n") + totalError;
        }

        _eArg.State = IMPORT_STATES.Imported;
        _eArg.Row_count = 0;
        _eArg.Pending_rows = 0;

        WriteLog(_eArg.Message);
        if (OnRowUpdated != null)
          OnRowUpdated(this, _eArg);
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// On any read error the exception is logged, Lines stays null and false is returned.
    /// </summary>
    private Boolean ReadFileLines(String Path, out String[] Lines)
    {
      Lines = null;
      try
      {
        Lines = System.IO.File.ReadAllLines(Path);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } 

    /// <summary>
    /// Fills a table named Levels whose columns follow the aliases in GetProgressivesLevelsScript.
    /// The transaction is used only to run the query.
    /// </summary>
    private Boolean GetProgressivesLevels(out DataTable dtLevels)
    {
      DataSet _ds;

      _ds = new DataSet();
      dtLevels = null;
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(GetProgressivesLevelsScript(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(_ds, "Levels");
            }
          }
        }

        dtLevels = _ds.Tables[0];

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Other methods read these columns by position: 0 progressive id, 1 level id, 2 base, 3 old
    /// amount, 4 code, so reordering the SELECT list breaks them. ValidateExistProgressive filters
    /// on the CODE alias. Levels with a NULL delete flag count as not deleted.
    /// </summary>
    private String GetProgressivesLevelsScript()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("      SELECT                                                  ");
      _sb.AppendLine("              PGL.PGL_PROGRESSIVE_ID   AS PROGRSSIVE_ID       ");
      _sb.AppendLine("              , PGL.PGL_LEVEL_ID       AS LEVEL_ID            ");
      _sb.AppendLine("              , PGL.PGL_BASE           AS BASE                ");
      _sb.AppendLine("              , PGL.PGL_AMOUNT         AS AMOUNT_OLD          ");
      _sb.AppendLine("              , PGS.PGS_CODE           AS CODE                ");
      _sb.AppendLine("       FROM   PROGRESSIVES_LEVELS PGL                         ");
      _sb.AppendLine(" INNER JOIN   PROGRESSIVES PGS                                ");
      _sb.AppendLine("         ON   PGS.PGS_PROGRESSIVE_ID = PGL.PGL_PROGRESSIVE_ID ");
      _sb.AppendLine("      WHERE   ISNULL( PGL_DELETE, 0 ) = 0                     ");
      _sb.AppendLine("   ORDER BY   PGL.PGL_PROGRESSIVE_ID, PGL.PGL_LEVEL_ID        ");

      return _sb.ToString();
    }

    private Boolean ValidateExistProgressive(DataTable dtLevels, String progressiveCode, int idxRow, out DataRow[] rowsAmount, out Boolean warning, out String warningMessage)
    {
      DataRow[] _rows;

      rowsAmount = null;
      try
      {
        // Quotes are doubled so a code with an apostrophe, such as O'NEIL, becomes 'O''NEIL' in
        // the filter expression. With default DataSet settings the comparison ignores case.
        _rows = dtLevels.Select("CODE = '" + progressiveCode.Replace("'", "''") + "'");

        if (_rows.Length != 0)
        {
          warning = false;
          warningMessage = string.Empty;
          rowsAmount = _rows;
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached both when no row matches and when Select throws; either way the line is reported
      // as an unknown progressive.
      warning = true;
      warningMessage = "\r\n" + Resource.String("STR_PGR_IMPORT_LINE_ERROR", (idxRow + 1).ToString());
      warningMessage = warningMessage + "\r\n" + Resource.String("STR_PGR_IMPORT_ERROR_EXISTS", progressiveCode);

      return false;
    }

    /// <summary>
    /// The level count must equal the number of fields after the code. Example: GOLD has 3 levels;
    /// "GOLD,10,20" gives 2 amounts and fails, and a trailing comma in "GOLD,10,20,30," gives 4 and
    /// also fails.
    /// </summary>
    private Boolean ValidateNumberOfLevels(DataRow[] drAmonuts, String[] amounts, int idxRow, out Boolean warning, out String warningMessage)
    {
      try
      {
        if (drAmonuts.Length == amounts.Length - 1)
        {
          warning = false;
          warningMessage = string.Empty;
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      warning = true;
      warningMessage = "\r\n" + Resource.String("STR_PGR_IMPORT_LINE_ERROR", (idxRow + 1).ToString());
      warningMessage = warningMessage + "\r\n" + Resource.String("STR_PGR_IMPORT_ERROR_NUMBERS_LEVELS", drAmonuts[0].ItemArray[4]);

      return false;
    }

    /// <summary>
    /// The base comes from column 2 as text. A NULL base turns into an empty string, TryParse fails
    /// and leaves 0, so any non-negative amount passes. Example: with base 500, 499.99 is rejected
    /// and 500 is accepted.
    /// </summary>
    private Boolean ValidateLevelsAmount( DataRow drAmonut, decimal amount, int idxRow, out Boolean warning, out String warningMessage)
    {
      Decimal baseAmount;

      baseAmount = 0;

      Decimal.TryParse(drAmonut.ItemArray[2].ToString(), out baseAmount);

      try
      {
        if (amount >= baseAmount)
        {
          warning = false;
          warningMessage = string.Empty;
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      warning = true;
      warningMessage = "\r\n" + Resource.String("STR_PGR_IMPORT_LINE_ERROR", (idxRow + 1).ToString());
      warningMessage = warningMessage + "\r\n" + Resource.String("STR_PGR_IMPORT_ERROR_AMOUNTS_LEVELS", drAmonut[1], drAmonut[4]);

      return false;
    }

    private static Boolean DBUpdateAmountsForLevel(Int64 progressiveId, Int32 levelId, Decimal amount, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlCommand _sql_cmd;
      int nRows;
      bool _is_imported_input_mode;

      // When the general parameter equals 2 the amount goes to PGL_IMPORTED_AMOUNT; otherwise it
      // replaces PGL_AMOUNT.
      _is_imported_input_mode = GeneralParam.GetInt32("Progressives", "Provision.InputMode", 0) == 2;
      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE  PROGRESSIVES_LEVELS                    ");
        _sb.AppendLine("   SET                                         ");
        if (_is_imported_input_mode)
        {
          _sb.AppendLine("        PGL_IMPORTED_AMOUNT = @pAmount         ");
        }
        else
        {
          _sb.AppendLine("        PGL_AMOUNT = @pAmount         ");
        }
        _sb.AppendLine(" WHERE  PGL_PROGRESSIVE_ID = @pProgressiveId   ");
        _sb.AppendLine("   AND  PGL_LEVEL_ID = @pLevelId               ");

        using (_sql_cmd = new SqlCommand(_sb.ToString()))
        {
          _sql_cmd.Connection = Trx.Connection;
          _sql_cmd.Transaction = Trx;

          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = amount;
          _sql_cmd.Parameters.Add("@pProgressiveId", SqlDbType.BigInt).Value = progressiveId;
          _sql_cmd.Parameters.Add("@pLevelId", SqlDbType.BigInt).Value = levelId;

          nRows = _sql_cmd.ExecuteNonQuery();
        }

        // Exactly one row must change. Zero, for example when the level no longer exists, returns
        // false, and the caller then throws before committing.
        if (nRows != 1)
        {
          Log.Error(String.Format(
            "DBUpdateAmountsForLevel. progressiveId: {0}; level: {1}; amount: {2}",
            progressiveId,
            levelId,
            amount));

          return false;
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
    /// Replaces any log already stored for the working day: the delete and the insert run as one
    /// batch inside the caller's transaction.
    /// </summary>
    private static Boolean DBInsertLog(DateTime workingDay, String name, String messageLog, SqlTransaction Trx)
    {
      StringBuilder _sb;
      SqlCommand _sql_cmd;

      int nRows;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("IF EXISTS(SELECT* FROM PROGRESSIVES_IMPORT WHERE PGI_WORKING_DAY = @pWorkingDay) ");
        _sb.AppendLine("      BEGIN     ");
        _sb.AppendLine("        DELETE FROM PROGRESSIVES_IMPORT WHERE PGI_WORKING_DAY = @pWorkingDay     ");
        _sb.AppendLine("      END     ");
        _sb.AppendLine("INSERT INTO  PROGRESSIVES_IMPORT ( ");
        _sb.AppendLine("             PGI_WORKING_DAY       ");
        _sb.AppendLine("             , PGI_NAME            ");
        _sb.AppendLine("             , PGI_LOG             ");
        _sb.AppendLine("          )  VALUES (              ");
        _sb.AppendLine("             @pWorkingDay        ");
        _sb.AppendLine("             , @pName              ");
        _sb.AppendLine("             , @pLog               ");
        _sb.AppendLine("          )                        ");

        using (_sql_cmd = new SqlCommand(_sb.ToString()))
        {
          _sql_cmd.Connection = Trx.Connection;
          _sql_cmd.Transaction = Trx;

          _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = workingDay;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.VarChar).Value = name;
          _sql_cmd.Parameters.Add("@pLog", SqlDbType.VarChar).Value = messageLog;

          nRows = _sql_cmd.ExecuteNonQuery();
        }

        // ExecuteNonQuery totals the batch, so 1 means a new day and 2 means one earlier entry was
        // replaced. Any other count is logged and returns false.
        if (nRows != 2 && nRows != 1)
        {
          Log.Error(String.Format(
            "DBInsertLog. workingDay: {0}; name: {1}; messageLog: {2}",
            workingDay,
            name,
            messageLog));

          return false;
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
    /// Returns the PGI_LOG of the last row read for the day. It returns an empty string when no row
    /// exists or the query fails, after logging the exception.
    /// </summary>
    public static String getDataProgressivesLogError(DateTime workingDay)
    {
      StringBuilder _sb;
      string log = string.Empty;     

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("      SELECT			");
        _sb.AppendLine("      PGI_WORKING_DAY			");
        _sb.AppendLine("      	, PGI_NAME			");
        _sb.AppendLine("      	, PGI_LOG			");
        _sb.AppendLine("      FROM PROGRESSIVES_IMPORT			");
        _sb.AppendLine("      WHERE PGI_WORKING_DAY = @pWorkingDay			");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pWorkingDay", SqlDbType.DateTime).Value = workingDay;

            #region SqlDataReader
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                log = _sql_reader["PGI_LOG"].ToString() ;                
              }
            }
            #endregion           
          }
        }
        return log;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return log;
    }

    #endregion Private Methods
  }

  /// <summary>
  /// Carries one progress step: Row_count is the total number of lines or levels, Pending_rows is
  /// how many remain, Message is the text also written to the log file, and State is the current
  /// phase.
  /// </summary>
  public class ProgressivesJackpotImportEventArgs : EventArgs 
  {
    #region Memebers
    private int _row_count;
    private int _pending_rows;
    private string _message;
    private IMPORT_STATES _state;
    #endregion

    #region Properties
    public IMPORT_STATES State
    {
      set { _state = value; }
      get { return _state; }
    }
    #endregion

    #region Properties
    public int Row_count
    {
      set { _row_count = value; }
      get { return _row_count; }
    }
    #endregion

    #region Properties
    public int Pending_rows
    {
      set { _pending_rows = value; }
      get { return _pending_rows; }
    }
    #endregion

    #region Properties
    public string Message
    {
      set { _message = value; }
      get { return _message; }
    }
    #endregion
  }

  public class ImportedError
  {
    public String Error { get; set; }
    public long Line { get; set; }
  }
}
