/*
 * Keeps win/loss statement requests for player accounts in the WIN_LOSS_STATEMENTS table and turns
 * them into printed PDF documents. A request is inserted once per account, custom flag and period.
 * Non-custom periods come from CalculateDates and the fiscal year start held in GeneralParam.
 * Later updates find the row again by account and exact DateFrom/DateTo, and the status and print
 * updates change it only while its stored value still matches the caller's previous value. The
 * print readers join statements to accounts and per-site detail rows, and fold consecutive rows
 * with the same WLS_ID into one WIN_LOSS_STATEMENT with a Details list.
 * RequestPrintWinLossStatementPdfDocument marks a statement printed, loads or generates its PDF,
 * prints it through GhostScript, stores the document id, and puts the print flag back when
 * printing does not happen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Database;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// WinLossStatement.cs
  /// Description : Functions for print WinLossStatement 
  /// Created on  : 23-SEP-2014
  /// </summary>

  public class WinLossStatement
  {
    #region STRUCT

    /// <summary>
    /// Carries one statement between the database, the PDF builder and the printer: the keys that
    /// find its row (AccountId with DateFrom/DateTo, or Id), holder address text, summed amounts,
    /// and current plus expected-previous statuses that the update methods use as guards.
    /// </summary>
    public struct WIN_LOSS_STATEMENT
    {
      public Int64 AccountId;
      public String TrackData;
      // Datos titular
      public String HolderName;
      public String Address                         ;
      public String City;
      public String Zip;
      public String State;
      /// <summary>
      /// When IsCustom is false, InsertWinLossStatement derives the fiscal period from this year.
      /// The print readers fill it with the year of DateFrom.
      /// </summary>
      public Int32 RequestYear;
      public DateTime DateFrom;
      public DateTime DateTo;
      public DateTime RequestDate;
      public Int32 RequestUserId;
      public DateTime PrintDate;
      public Int32 PrintUserId;
      public Currency PlayedAmount;
      public Currency WonAmount;
      public Currency JackpotAmount;
      public Currency ChipsInAmount;
      public Currency ChipsOutAmount;
      public Currency BuyInAmount;
      /// <summary>
      /// Derived in memory as WonAmount + JackpotAmount - PlayedAmount by every reader in this
      /// class. It is never read from a column.
      /// </summary>
      public Currency NetWinLoss;
      public WinLossStatementStatus Status;
      /// <summary>
      /// Expected stored status. UpdateWinLossStatementGenerate changes a row only while WLS_STATUS
      /// still equals this value.
      /// </summary>
      public WinLossStatementStatus StatusPrev;
      public WinLossStatementStatusPrint StatusPrint;
      /// <summary>
      /// Expected stored print flag. UpdateWinLossStatementStatusPrint changes a row only while
      /// WLS_PRINT still equals it. The print request swaps it with StatusPrint to undo a mark.
      /// </summary>
      public WinLossStatementStatusPrint StatusPrintPrev;
      /// <summary>
      /// GetWinLossStatement leaves -1 when no document is stored, and the print readers leave 0.
      /// Only a positive value makes GetWinLossStatementPdfDocument load a stored PDF instead of
      /// generating one.
      /// </summary>
      public Int64 DocumentId;
      /// <summary>
      /// True means DateFrom and DateTo are used as given. False means the period is derived from
      /// RequestYear. The flag is also part of the duplicate check and of the print filter.
      /// </summary>
      public Boolean IsCustom;
      /// <summary>
      /// One entry per site row. The print readers add a default entry when a statement has no
      /// detail rows, so the lists they return are never empty.
      /// </summary>
      public List<WIN_LOSS_STATEMENT_DETAILS> Details;
      /// <summary>
      /// WLS_ID of the row. GetWinLossStatement selects by this value alone.
      /// </summary>
      public Int64 Id;
    }

    /// <summary>
    /// Per-site amounts of one statement. The detail reader maps coin in to PlayedAmount and coin
    /// out to WonAmount, and recomputes NetWinLoss the same way as the header.
    /// </summary>
    public struct WIN_LOSS_STATEMENT_DETAILS
    {
      public Int64	    AccountId;
      public Currency   PlayedAmount;
      public Currency   WonAmount;
      public Currency   JackpotAmount;
      public Currency   ChipsInAmount;
      public Currency   ChipsOutAmount;
      public Currency   BuyInAmount;
      public Currency   NetWinLoss;
      /// <summary>
      /// Read from an Int32 column and widened to Int64.
      /// </summary>
      public Int64      Site;
      public String     SiteName;
    }

    #endregion

    #region ENUM
    /// <summary>
    /// Outcome flag of InsertWinLossStatement. It stays Exists on every false return, errors
    /// included, so only Created proves that a row was added.
    /// </summary>
    public enum WinLossResult
    {
      Exists = 0,
      Created = 1,
    }

    // Estados resultado del informe de Win Loss
    public enum WinLossStatementStatus
    {
      Pending = 0,
      InProgress = 1,
      /// <summary>
      /// The print readers select only rows in this state, and marking a statement printed writes
      /// it again.
      /// </summary>
      Ready = 2,
      /// <summary>
      /// Set only in memory by GetWinLossStatement when no row matches the requested Id.
      /// </summary>
      NotExists = 3
    }
    // Estados de IMPRIMIDO del informe
    public enum WinLossStatementStatusPrint
    {
      NotPrinted = 0,
      /// <summary>
      /// Stored in WLS_PRINT. GetWinLossStatement reads that column as a bit and maps true to this
      /// value.
      /// </summary>
      Printed = 1
    }
    #endregion

    #region DB Functions

    /// <summary>
    /// Guarda un informe de Win Loss
    /// </summary>
    public static Boolean InsertWinLossStatement(WIN_LOSS_STATEMENT Statement, SqlTransaction Trx, out WinLossResult result)
    {
      // Default for all early returns. It only becomes Created after the insert affects one row.
      result = WinLossResult.Exists;
      try
      {
        StringBuilder _str_bld;
        DateTime _from;
        DateTime _to;

        _str_bld = new StringBuilder();

        // Custom statements keep the caller's period. Yearly ones derive it from the fiscal year
        // start, so two requests for the same year map to the same period and the duplicate check
        // can match them.
        if (Statement.IsCustom)
        {
          _from = Statement.DateFrom;
          _to = Statement.DateTo;
        }
        else
        {
          // A failed date calculation returns false with result still Exists.
          if (!CalculateDates(Statement.RequestYear, out _from, out _to))
          {
            return false;
          }
        }

        // Si existe el registro no lo insertamos 
        if (ExistWinLossStatement(Statement, _from, _to, Trx))
        {
          // A duplicate for the same account, custom flag and period also returns false with
          // result Exists, so callers cannot tell a duplicate from an error by the result alone.
          return false;
        }

        // The request date is taken from the server clock through GETDATE(). Print columns are not
        // set here, and the status and requesting user come from Statement.
        _str_bld.AppendLine("      INSERT INTO   WIN_LOSS_STATEMENTS                                   ");
        _str_bld.AppendLine("             (                                                            ");
        _str_bld.AppendLine("               WLS_ACCOUNT_ID                                             ");
        _str_bld.AppendLine("             , WLS_DATE_FROM                                              ");
        _str_bld.AppendLine("             , WLS_DATE_TO                                                ");
        _str_bld.AppendLine("             , WLS_REQUEST_DATE                                           ");
        _str_bld.AppendLine("             , WLS_STATUS                                                 ");
        _str_bld.AppendLine("             , WLS_REQUEST_USER_ID                                        ");
        _str_bld.AppendLine("             , WLS_IS_CUSTOM                                              ");
        _str_bld.AppendLine("             )                                                            ");
        _str_bld.AppendLine("               VALUES                                                     ");
        _str_bld.AppendLine("             (                                                            ");
        _str_bld.AppendLine("               @pAccountId                                                ");
        _str_bld.AppendLine("             , @pDateFrom                                                 ");
        _str_bld.AppendLine("             , @pDateTo                                                   ");
        _str_bld.AppendLine("             , GETDATE()                                                  ");
        _str_bld.AppendLine("             , @pStatus                                                   ");
        _str_bld.AppendLine("             , @pRequestUserId                                            ");
        _str_bld.AppendLine("             , @pIsCustom                                                 ");
        _str_bld.AppendLine("             )                                                            ");

        // Runs on the caller's transaction. Nothing is committed here, so the caller decides
        // whether the new row is kept.
        using (SqlCommand _sql_command = new SqlCommand(_str_bld.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;
          _sql_command.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = _from;
          _sql_command.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = _to;
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)Statement.Status;
          _sql_command.Parameters.Add("@pStatusPrev", SqlDbType.Int).Value = (Int32)Statement.StatusPrev;
          _sql_command.Parameters.Add("@pStatusPrint", SqlDbType.Int).Value = (Int32)WinLossStatementStatusPrint.NotPrinted;
          _sql_command.Parameters.Add("@pUserPrint", SqlDbType.BigInt).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pDatePrint", SqlDbType.DateTime).Value = DBNull.Value;
          _sql_command.Parameters.Add("@pRequestUserId", SqlDbType.BigInt).Value = Statement.RequestUserId;
          _sql_command.Parameters.Add("@pIsCustom", SqlDbType.Bit).Value = Statement.IsCustom;

          // Exactly one inserted row counts as success. Any other count is logged and reported as
          // false.
          if (_sql_command.ExecuteNonQuery() != 1)
          {
            Log.Error("Error on WCP_AccountsWinLossStatements.InsertWinLossStatement " + "AccountId: " + Statement.AccountId.ToString() 
              + " Period: " + Statement.DateFrom.ToString() + " - " + Statement.DateTo.ToString());
            return false;
          }
            result = WinLossResult.Created;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // The log shows Statement.DateFrom/DateTo, which for yearly requests can differ from the
        // computed period.
        Log.Error("Error on WCP_AccountsWinLossStatements.InsertWinLossStatement " + "AccountId: " + Statement.AccountId.ToString() 
          + " Period: " + Statement.DateFrom.ToString() + " - " + Statement.DateTo.ToString());
        Log.Exception(_ex);
      }

      return false;
    } //InsertWinLossStatement

    /// <summary>
    /// Reports whether a row already has the same account, custom flag and exact DateFrom/DateTo,
    /// running the query on trx. An exception is logged and reported as false, so the caller then
    /// goes on to insert.
    /// </summary>
    private static Boolean ExistWinLossStatement(WIN_LOSS_STATEMENT Statement, DateTime From, DateTime To, SqlTransaction trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   WLS_ACCOUNT_ID                ");
        _sb.AppendLine("   FROM   WIN_LOSS_STATEMENTS           ");
        _sb.AppendLine("  WHERE   WLS_ACCOUNT_ID = @pAccountId  ");
        _sb.AppendLine("    AND   WLS_IS_CUSTOM  = @pIsCustom   ");
        _sb.AppendLine("    AND   WLS_DATE_FROM  = @pDateFrom   ");
        _sb.AppendLine("    AND   WLS_DATE_TO    = @pDateTo     ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), trx.Connection, trx))
          {
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;
            _sql_command.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = From;
            _sql_command.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = To;
            _sql_command.Parameters.Add("@pIsCustom", SqlDbType.Bit).Value = Statement.IsCustom;

            using (SqlDataReader _reader = _sql_command.ExecuteReader())
            {
              // One returned row is enough. The reader is not scanned further.
              if (_reader.Read())
              {
                return true;
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } //ExistWinLossStatement

    /// <summary>
    /// Obtiene todos los datos del informe, menos los datos de los slots(info de la mesa actual)
    /// </summary>
    public static Boolean GetWinLossStatement(ref WIN_LOSS_STATEMENT Statement, SqlTransaction SqlTrx)
    {
      DataTable _table;
      
      _table = new DataTable();

      try
      {
        StringBuilder _str_bld;

        // Starts at -1 so that it stays -1 when the row has no document or no row is found at all.
        Statement.DocumentId = -1;

        DateTime _from;
        DateTime _to;

        if (Statement.RequestYear > 0)
        {
          CalculateDates(Statement.RequestYear, out _from, out _to);
        }
        else
        {
          _from = Statement.DateFrom;
          _to = Statement.DateTo;
        }

        // Joins ACCOUNTS to the statement row with the given WLS_ID. FEDERAL_STATES is a LEFT
        // JOIN, so a holder without a federal entity still returns a row with FS_NAME null.
        _str_bld = new StringBuilder();
        _str_bld.AppendLine("    SELECT   WLS_ACCOUNT_ID                        ");
        _str_bld.AppendLine("           , AC_HOLDER_NAME                        ");
        _str_bld.AppendLine("           , AC_HOLDER_ADDRESS_01                   ");
        _str_bld.AppendLine("           , AC_HOLDER_CITY                        ");
        _str_bld.AppendLine("           , AC_HOLDER_ZIP                         ");
        _str_bld.AppendLine("           , FS_NAME                               ");
        _str_bld.AppendLine("           , WLS_DATE_FROM                         ");
        _str_bld.AppendLine("           , WLS_DATE_TO                           ");
        _str_bld.AppendLine("           , WLS_STATUS                            ");
        _str_bld.AppendLine("           , WLS_REQUEST_DATE                      ");
        _str_bld.AppendLine("           , WLS_REQUEST_USER_ID                   ");
        _str_bld.AppendLine("           , WLS_PRINT                             ");
        _str_bld.AppendLine("           , WLS_PLAYED_AMOUNT                     ");
        _str_bld.AppendLine("           , WLS_WON_AMOUNT                        ");
        _str_bld.AppendLine("           , WLS_JACKPOT_AMOUNT                    ");
        _str_bld.AppendLine("           , WLS_CHIPS_IN_AMOUNT                   ");
        _str_bld.AppendLine("           , WLS_CHIPS_OUT_AMOUNT                  ");
        _str_bld.AppendLine("           , WLS_BUY_IN_AMOUNT                     ");
        _str_bld.AppendLine("           , WLS_DOCUMENT_ID                       ");
        _str_bld.AppendLine("           , WLS_IS_CUSTOM                         ");
        _str_bld.AppendLine("      FROM   ACCOUNTS                              ");
        _str_bld.AppendLine(" LEFT JOIN   FEDERAL_STATES                        ");
        _str_bld.AppendLine("        ON   AC_HOLDER_FED_ENTITY = FS_STATE_ID    ");
        _str_bld.AppendLine("INNER JOIN   WIN_LOSS_STATEMENTS                   ");
        _str_bld.AppendLine("        ON   AC_ACCOUNT_ID   = WLS_ACCOUNT_ID      ");
        _str_bld.AppendLine("       AND   WLS_ID  = @pId        ");


        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Connection = SqlTrx.Connection;
          _sql_cmd.Transaction = SqlTrx;
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Statement.Id;

          using (SqlDataAdapter _adap = new SqlDataAdapter(_sql_cmd))
          {
            _adap.Fill(_table);
          }
        }

        // Only the first row is read. Nullable holder columns are copied only when present, so the
        // struct keeps its earlier values for null ones.
        if (_table != null && _table.Rows.Count > 0)
        {
          //Datos del titular
          if (_table.Rows[0]["AC_HOLDER_NAME"] != DBNull.Value)
          {
            Statement.HolderName = (String)_table.Rows[0]["AC_HOLDER_NAME"];
          }

          if (_table.Rows[0]["AC_HOLDER_ADDRESS_01"] != DBNull.Value)
          {
            Statement.Address = (String)_table.Rows[0]["AC_HOLDER_ADDRESS_01"];
          }
                      
          if (_table.Rows[0]["AC_HOLDER_CITY"] != DBNull.Value)
          {
            Statement.City = (String)_table.Rows[0]["AC_HOLDER_CITY"];
          }

          if (_table.Rows[0]["AC_HOLDER_ZIP"] != DBNull.Value)
          {
            Statement.Zip = (String)_table.Rows[0]["AC_HOLDER_ZIP"];
          }

          if (_table.Rows[0]["FS_NAME"] != DBNull.Value)
          {
            Statement.State = (String)_table.Rows[0]["FS_NAME"];
          }

          // These columns are cast directly. A null value throws, and the catch then makes the
          // method return false.
          Statement.DateFrom = (DateTime)_table.Rows[0]["WLS_DATE_FROM"];
          Statement.DateTo = (DateTime)_table.Rows[0]["WLS_DATE_TO"];
          Statement.Status = (WinLossStatementStatus)_table.Rows[0]["WLS_STATUS"];
          Statement.RequestDate = (DateTime)_table.Rows[0]["WLS_REQUEST_DATE"];
          Statement.RequestUserId = (Int32)_table.Rows[0]["WLS_REQUEST_USER_ID"];
          // WLS_PRINT is read as a bit and mapped onto the two print states.
          Statement.StatusPrint = (Boolean)_table.Rows[0]["WLS_PRINT"] ? WinLossStatementStatusPrint.Printed : WinLossStatementStatusPrint.NotPrinted;
          Statement.PlayedAmount = (Decimal)_table.Rows[0]["WLS_PLAYED_AMOUNT"];
          Statement.WonAmount = (Decimal)_table.Rows[0]["WLS_WON_AMOUNT"];
          Statement.JackpotAmount = (Decimal)_table.Rows[0]["WLS_JACKPOT_AMOUNT"];
          Statement.ChipsInAmount = (Decimal)_table.Rows[0]["WLS_CHIPS_IN_AMOUNT"];
          Statement.ChipsOutAmount = (Decimal)_table.Rows[0]["WLS_CHIPS_OUT_AMOUNT"];
          Statement.BuyInAmount = (Decimal)_table.Rows[0]["WLS_BUY_IN_AMOUNT"];
          // Net win/loss is won plus jackpot minus played, as in the other readers. For example,
          // 1000 played, 700 won and 100 jackpot gives -200.
          Statement.NetWinLoss = Statement.WonAmount + Statement.JackpotAmount - Statement.PlayedAmount;

          if (_table.Rows[0]["WLS_DOCUMENT_ID"] != DBNull.Value)
          {
            Statement.DocumentId = (Int64)_table.Rows[0]["WLS_DOCUMENT_ID"];
          }

          Statement.IsCustom = (Boolean)_table.Rows[0]["WLS_IS_CUSTOM"];
          

          return true;
        }

        // A missing row is not an error: the method still returns true, and callers must check
        // Status for NotExists. False is returned only after an exception.
        Statement.Status = WinLossStatementStatus.NotExists;
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    } // GetWinLossStatement

    /// <summary>
    /// Actualiza el estado pendiente del Win Loss Statement
    /// </summary>
    /// <param name="Statement">Datos del informe</param>
    public static Boolean UpdateWinLossStatementGenerate(WIN_LOSS_STATEMENT Statement)
    {

      try
      {
        StringBuilder _sql_sb;

        _sql_sb = new StringBuilder();

        // Acts as a compare-and-set: the new status and generation time are written only while
        // WLS_STATUS still equals StatusPrev. A concurrent change makes the update match no row.
        _sql_sb.AppendLine("   UPDATE   WIN_LOSS_STATEMENTS                    ");
        _sql_sb.AppendLine("      SET   WLS_STATUS          = @pStatus         ");
        _sql_sb.AppendLine("          , WLS_GENERATION_DATE = @pGenerationDate ");
        _sql_sb.AppendLine("    WHERE   WLS_ACCOUNT_ID = @pAccountId           ");
        _sql_sb.AppendLine("      AND   WLS_DATE_FROM  = @pDateFrom            ");
        _sql_sb.AppendLine("      AND   WLS_DATE_TO    = @pDateTo              ");
        _sql_sb.AppendLine("      AND   WLS_STATUS     = @pStatusPrev          ");

        // Opens its own transaction, independent of any transaction the caller holds.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = Statement.Status;
            _sql_command.Parameters.Add("@pGenerationDate", SqlDbType.DateTime).Value = WGDB.Now;
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;
            _sql_command.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = Statement.DateFrom;
            _sql_command.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = Statement.DateTo;
            _sql_command.Parameters.Add("@pStatusPrev", SqlDbType.Int).Value = (Int32)Statement.StatusPrev;
            // Commits only when exactly one row changed. Otherwise the DB_TRX is disposed without
            // Commit and false is returned.
            if (_sql_command.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error on WCP_AccountsWinLossStatements.UpdateWinLossStatementGenerate " + "AccountId: " + Statement.AccountId.ToString()
          + " Period: " + Statement.DateFrom.ToString() + " - " + Statement.DateTo.ToString());
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Reads the unprinted, Ready, non-custom statements whose WLS_DATE_FROM is in DatesFilter. It
    /// groups the joined detail rows into one WIN_LOSS_STATEMENT per WLS_ID. It returns true with a
    /// possibly empty list, and false after an exception.
    /// </summary>
    public static Boolean GetWinLossStatementForPrint(List<String> DatesFilter, out List<WIN_LOSS_STATEMENT> WinLossStatements)
    {
      DataTable _table;
      StringBuilder _str_bld;

      _str_bld = new StringBuilder();
      _table = new DataTable();
      WinLossStatements = new List<WIN_LOSS_STATEMENT>();
      
      try
      {
        _str_bld = new StringBuilder();

        // False selects non-custom statements. The helper ends inside the WHERE clause, so the IN
        // condition below is appended with AND.
        AppendWinLossStatementForPrintSelect(ref _str_bld, false);
        _str_bld.AppendLine("       AND   WLS_DATE_FROM IN (                ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          // The command is built from the partial text. CommandText is replaced once the IN list
          // and its parameters are complete, because the constructor kept only the string it was
          // given.
          using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            Int32 _dates_to_filter;
            _dates_to_filter = 0;
            // Produces a list such as "@pDate0, @pDate1" and binds each string to a DateTime
            // parameter. The string is converted when the command runs, so an unparseable date
            // throws and the method returns false.
            foreach (String _date in DatesFilter)
            {
              if (_dates_to_filter > 0)
              {
                _str_bld.AppendLine(", ");
              }
              _str_bld.AppendLine(String.Format("@pDate{0}", _dates_to_filter));
              _sql_cmd.Parameters.Add(String.Format("@pDate{0}", _dates_to_filter), SqlDbType.DateTime).Value = _date;
              _dates_to_filter++;
            }
            // With an empty DatesFilter the list stays "IN ( )", which SQL Server rejects. The
            // exception is then logged and false is returned.
            _str_bld.AppendLine(" ) ");
            _sql_cmd.CommandText = _str_bld.ToString();

            using (SqlDataAdapter _adap = new SqlDataAdapter(_sql_cmd))
            {
              _adap.Fill(_table);
            }
          }

          // _sale_id is the WLS_ID of the statement being filled, with 0 meaning none yet. _sales
          // counts statements started, and _sales_without_details counts statements already added
          // to the list.
          Int64 _sale_id;
          _sale_id = 0;
          WIN_LOSS_STATEMENT _statement;
          _statement = new WIN_LOSS_STATEMENT();
          Int32 _sales_without_details;
          _sales_without_details = 0;
          Int32 _sales;
          _sales = 0;

          // For example, rows with WLS_ID 5, 5, 7 give two statements. The first row starts
          // statement 5 and the second adds its second detail. The third row sees a new id, so it
          // adds statement 5 to the list and starts statement 7. Statement 7 is added after the
          // loop because the counters are 1 and 2. Only consecutive rows are merged.
          foreach (DataRow _item in _table.Rows)
          {
            if (_sale_id == 0)
            {
              _sale_id = (Int64)_item["WLS_ID"];
              _statement = GetWinLossStatementFromRow(_item);

              _sales++;

              // A null detail id means the LEFT JOIN found no detail rows, so a default entry with
              // zero amounts and Site 0 stands in.
              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }
            else if (_sale_id == (Int64)_item["WLS_ID"])
            {
              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }

            // A change of WLS_ID closes the current statement and starts a new one from this row.
            if (_sale_id != (Int64)_item["WLS_ID"])
            {
              WinLossStatements.Add(_statement);
              _sales_without_details++;
              _statement = new WIN_LOSS_STATEMENT();
              _statement.Details = new List<WIN_LOSS_STATEMENT_DETAILS>();
              _sale_id = (Int64)_item["WLS_ID"];
              _statement = GetWinLossStatementFromRow(_item);
              _sales++;

              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }
          }
          // Adds the last started statement, which the loop never adds itself. With no rows both
          // counters are 0, so nothing is added.
          if (_sales_without_details != _sales)
          {
            WinLossStatements.Add(_statement);
          }
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Same grouping as the date-filtered overload, but over every unprinted Ready custom statement
    /// with no date filter.
    /// </summary>
    public static Boolean GetWinLossStatementForPrint(out List<WIN_LOSS_STATEMENT> WinLossStatements)
    {
      DataTable _table;
      StringBuilder _str_bld;

      _str_bld = new StringBuilder();
      _table = new DataTable();
      WinLossStatements = new List<WIN_LOSS_STATEMENT>();

      try
      {
        _str_bld = new StringBuilder();
        // True selects custom statements only.
        AppendWinLossStatementForPrintSelect(ref _str_bld, true);

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataAdapter _adap = new SqlDataAdapter(_sql_cmd))
            {
              _adap.Fill(_table);
            }
          }

          Int64 _sale_id;
          _sale_id = 0;
          WIN_LOSS_STATEMENT _statement;
          _statement = new WIN_LOSS_STATEMENT();
          Int32 _sales_without_details;
          _sales_without_details = 0;
          Int32 _sales;
          _sales = 0;
          foreach (DataRow _item in _table.Rows)
          {
            if (_sale_id == 0)
            {
              _sale_id = (Int64)_item["WLS_ID"];
              _statement = GetWinLossStatementFromRow(_item);
              _sales++;
              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }
            else if (_sale_id == (Int64)_item["WLS_ID"])
            {
              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }

            // Same close-and-start step as in the other overload: the finished statement is added
            // before the new one is built from this row.
            if (_sale_id != (Int64)_item["WLS_ID"])
            {
              WinLossStatements.Add(_statement);
              _statement = new WIN_LOSS_STATEMENT();
              _sales_without_details++;
              _statement.Details = new List<WIN_LOSS_STATEMENT_DETAILS>();
              _sale_id = (Int64)_item["WLS_ID"];
              _statement = GetWinLossStatementFromRow(_item);
              _sales++;
              if (_item["WLSD_SITE_ID"] is DBNull)
              {
                _statement.Details.Add(new WIN_LOSS_STATEMENT_DETAILS());
              }
              else
              {
                _statement.Details.Add(GetWinLossDetailsFromRow(_item));
              }
            }
          }
          // Adds the last statement unless the table was empty.
          if (_sales_without_details != _sales)
          {
            WinLossStatements.Add(_statement);
          }
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Writes the SELECT shared by both print readers. It ends with the WHERE conditions so callers
    /// can append further AND clauses.
    /// </summary>
    private static void AppendWinLossStatementForPrintSelect(ref StringBuilder stringBuilder, Boolean isCustom)
    {
      stringBuilder.AppendLine("    SELECT   WLS_ACCOUNT_ID                    ");
      stringBuilder.AppendLine("           , AC_HOLDER_NAME                    ");
      stringBuilder.AppendLine("           , AC_HOLDER_ADDRESS_01              "); 
      stringBuilder.AppendLine("           , AC_HOLDER_CITY                    "); 
      stringBuilder.AppendLine("           , AC_HOLDER_ZIP                     ");
      stringBuilder.AppendLine("           , FS_NAME                           ");
      stringBuilder.AppendLine("           , WLS_DATE_FROM                     ");
      stringBuilder.AppendLine("           , WLS_DATE_TO                       ");
      stringBuilder.AppendLine("           , WLS_STATUS                        ");
      stringBuilder.AppendLine("           , WLS_REQUEST_DATE                  ");
      stringBuilder.AppendLine("           , WLS_REQUEST_USER_ID               ");
      stringBuilder.AppendLine("           , WLS_PLAYED_AMOUNT                 ");
      stringBuilder.AppendLine("           , WLS_WON_AMOUNT                    ");
      stringBuilder.AppendLine("           , WLS_JACKPOT_AMOUNT                ");
      stringBuilder.AppendLine("           , WLS_DOCUMENT_ID                   ");
      stringBuilder.AppendLine("           , WLS_IS_CUSTOM                     ");
      stringBuilder.AppendLine("           , WLS_ID                            ");
      stringBuilder.AppendLine("           , WLS_CHIPS_IN_AMOUNT               ");
      stringBuilder.AppendLine("           , WLS_CHIPS_OUT_AMOUNT              ");
      stringBuilder.AppendLine("           , WLS_BUY_IN_AMOUNT                 ");
      stringBuilder.AppendLine("           , WLSD_ACCOUNT_ID                   ");
      stringBuilder.AppendLine("           , WLSD_SITE_ID                      ");
      stringBuilder.AppendLine("           , WLSD_SITE_NAME                    ");
      stringBuilder.AppendLine("           , WLSD_COIN_IN                      ");
      stringBuilder.AppendLine("           , WLSD_COIN_OUT                     ");
      stringBuilder.AppendLine("           , WLSD_JACKPOT                      ");
      stringBuilder.AppendLine("           , WLSD_CHIPS_IN                     ");
      stringBuilder.AppendLine("           , WLSD_CHIPS_OUT                    ");
      stringBuilder.AppendLine("           , WLSD_BUY_IN                       ");

      stringBuilder.AppendLine("      FROM   WIN_LOSS_STATEMENTS               ");
      stringBuilder.AppendLine("INNER JOIN   ACCOUNTS                          ");
      stringBuilder.AppendLine("        ON   AC_ACCOUNT_ID = WLS_ACCOUNT_ID    ");
      // With the LEFT JOIN a statement yields one row per detail, or a single row with null WLSD
      // columns when it has none.
      stringBuilder.AppendLine(" LEFT JOIN   WIN_LOSS_STATEMENT_DETAILS        ");
      stringBuilder.AppendLine("        ON   WLS_ID = WLSD_WIN_LOSS_STATEMENT_ID ");
      stringBuilder.AppendLine(" LEFT JOIN   FEDERAL_STATES                    ");
      stringBuilder.AppendLine("        ON   AC_HOLDER_FED_ENTITY = FS_STATE_ID");
      // The filter values are the integer values of the enums written into the text, so the
      // selection follows the enum numbering.
      stringBuilder.AppendLine("     WHERE   WLS_PRINT     = " + (Int32)WinLossStatementStatusPrint.NotPrinted);
      stringBuilder.AppendLine("       AND   WLS_STATUS    = " + (Int32)WinLossStatementStatus.Ready);
      stringBuilder.AppendLine("       AND   WLS_IS_CUSTOM = " + (isCustom ? "1" : "0"));
    }

    /// <summary>
    /// Builds a statement header from one joined row, with holder fields copied only when not null.
    /// It returns it with an empty Details list for the caller to fill.
    /// </summary>
    private static WIN_LOSS_STATEMENT GetWinLossStatementFromRow(DataRow row)
    {
      WIN_LOSS_STATEMENT _element;

      _element = new WIN_LOSS_STATEMENT();
      _element.AccountId = (Int64)row["WLS_ACCOUNT_ID"];

      //Datos del titular
      if (row["AC_HOLDER_NAME"] != DBNull.Value)
      {
        _element.HolderName = (String)row["AC_HOLDER_NAME"];
      }

      if (row["AC_HOLDER_ADDRESS_01"] != DBNull.Value)
      {
        _element.Address = (String)row["AC_HOLDER_ADDRESS_01"];
      }

      if (row["AC_HOLDER_CITY"] != DBNull.Value)
      {
        _element.City = (String)row["AC_HOLDER_CITY"];
      }

      if (row["AC_HOLDER_ZIP"] != DBNull.Value)
      {
        _element.Zip = (String)row["AC_HOLDER_ZIP"];
      }

      if (row["FS_NAME"] != DBNull.Value)
      {
        _element.State = (String)row["FS_NAME"];
      }

      _element.DateFrom = (DateTime)row["WLS_DATE_FROM"];
      _element.DateTo = (DateTime)row["WLS_DATE_TO"];
      _element.Status = (WinLossStatementStatus)row["WLS_STATUS"];
      _element.RequestDate = (DateTime)row["WLS_REQUEST_DATE"];
      _element.RequestUserId = (Int32)row["WLS_REQUEST_USER_ID"];
      // Taken from the period start because the table has no year column.
      _element.RequestYear = ((DateTime)row["WLS_DATE_FROM"]).Year;
      // Forced to NotPrinted because the shared select only returns rows whose WLS_PRINT equals
      // NotPrinted.
      _element.StatusPrint = WinLossStatementStatusPrint.NotPrinted;
      _element.PlayedAmount = (Decimal)row["WLS_PLAYED_AMOUNT"];
      _element.WonAmount = (Decimal)row["WLS_WON_AMOUNT"];
      _element.JackpotAmount = (Decimal)row["WLS_JACKPOT_AMOUNT"];
      _element.ChipsInAmount = (Decimal)row["WLS_CHIPS_IN_AMOUNT"];
      _element.ChipsOutAmount = (Decimal)row["WLS_CHIPS_OUT_AMOUNT"];
      _element.BuyInAmount = (Decimal)row["WLS_BUY_IN_AMOUNT"];
      _element.NetWinLoss = _element.WonAmount + _element.JackpotAmount - _element.PlayedAmount;

      // Left at 0 when the row has no document, so GetWinLossStatementPdfDocument will generate
      // one.
      if (row["WLS_DOCUMENT_ID"] != DBNull.Value)
      {
        _element.DocumentId = (Int64)row["WLS_DOCUMENT_ID"];
      }

      _element.IsCustom = (Boolean)row["WLS_IS_CUSTOM"];

      _element.Details = new List<WIN_LOSS_STATEMENT_DETAILS>();

      return _element;
    }

    /// <summary>
    /// Builds one per-site entry. All WLSD columns are cast directly, so it is called only when
    /// WLSD_SITE_ID is not null, and any other null column would throw.
    /// </summary>
    private static WIN_LOSS_STATEMENT_DETAILS GetWinLossDetailsFromRow(DataRow row)
    {
      WIN_LOSS_STATEMENT_DETAILS _element;
      _element = new WIN_LOSS_STATEMENT_DETAILS();

      _element.AccountId = (Int64)row["WLSD_ACCOUNT_ID"];
      _element.PlayedAmount = (Decimal)row["WLSD_COIN_IN"];
      _element.WonAmount = (Decimal)row["WLSD_COIN_OUT"];
      _element.JackpotAmount = (Decimal)row["WLSD_JACKPOT"];
      _element.ChipsInAmount = (Decimal)row["WLSD_CHIPS_IN"];
      _element.ChipsOutAmount = (Decimal)row["WLSD_CHIPS_OUT"];
      _element.BuyInAmount = (Decimal)row["WLSD_BUY_IN"];
      _element.NetWinLoss = _element.WonAmount + _element.JackpotAmount - _element.PlayedAmount;
      // The site id column is read as Int32 before being stored in the Int64 field.
      _element.Site = (Int32)row["WLSD_SITE_ID"];
      _element.SiteName = (String)row["WLSD_SITE_NAME"];

      return _element;
    }

    /// <summary>
    /// Actualiza el estado del imprimido del Win Loss Statement
    /// </summary>
    /// <param name="Statement">Datos del informe</param>
    public static Boolean UpdateWinLossStatementStatusPrint(WIN_LOSS_STATEMENT Statement)
    {

      try
      {
        StringBuilder _sql_sb;

        _sql_sb = new StringBuilder();

        // Writes the new print flag with its date and user, and sets status Ready. It matches the
        // row by account and exact period, and only while WLS_PRINT still equals StatusPrintPrev.
        _sql_sb.AppendLine("   UPDATE   WIN_LOSS_STATEMENTS             ");
        _sql_sb.AppendLine("      SET   WLS_STATUS        = @pStatus    ");
        _sql_sb.AppendLine("          , WLS_PRINT         = @pPrintNew  ");
        _sql_sb.AppendLine("          , WLS_PRINT_DATE    = @pPrintDate ");
        _sql_sb.AppendLine("          , WLS_PRINT_USER_ID = @pPrintUser ");
        _sql_sb.AppendLine("    WHERE   WLS_ACCOUNT_ID    = @pAccountId ");
        _sql_sb.AppendLine("      AND   WLS_DATE_FROM     = @pDateFrom  ");
        _sql_sb.AppendLine("      AND   WLS_DATE_TO       = @pDateTo    ");
        _sql_sb.AppendLine("      AND   WLS_PRINT         = @pPrintOld  ");


        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // The status is always Ready, whichever direction the print flag moves.
            _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = WinLossStatementStatus.Ready;
            _sql_command.Parameters.Add("@pPrintOld", SqlDbType.Int).Value = (Int32)Statement.StatusPrintPrev;
            _sql_command.Parameters.Add("@pPrintNew", SqlDbType.Int).Value = (Int32)Statement.StatusPrint;
            _sql_command.Parameters.Add("@pPrintDate", SqlDbType.DateTime).Value = Statement.PrintDate;
            _sql_command.Parameters.Add("@pPrintUser", SqlDbType.Int).Value = Statement.PrintUserId;
            _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;
            _sql_command.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = Statement.DateFrom;
            _sql_command.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = Statement.DateTo;
            // Commits only when exactly one row changed. A flag already moved by someone else
            // leaves the row untouched and returns false.
            if (_sql_command.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("Error on WCP_AccountsWinLossStatements.UpdateWinLossStatementStatusPrint " + "AccountId: " + Statement.AccountId.ToString()
          + " Period: " + Statement.DateFrom.ToString() + " - " + Statement.DateTo.ToString());
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    #region PUBLIC Functions

    /// <summary>
    /// Formats a value with the current culture's short date pattern followed by 24-hour hours and
    /// minutes. For example, a culture with pattern dd/MM/yyyy and separator ":" gives "dd/MM/yyyy
    /// HH:mm".
    /// </summary>
    public static String DateTimeCustomFormatWithOutSeconds(DateTime DateTime)
    {
      try
      {
        DateTimeFormatInfo _dt_format;
        String _format;

        _dt_format = Thread.CurrentThread.CurrentCulture.DateTimeFormat;

        _format = _dt_format.ShortDatePattern;

        // HH gives a 24-hour clock whatever the culture's own long time pattern uses.
        _format += " HH" + _dt_format.TimeSeparator + "mm";

        return DateTime.ToString(_format);
      }
      catch
      {
      }

      // Any formatting exception is swallowed and an empty string returned.
      return String.Empty;
    }

    /// <summary>
    /// Genera los valores del FROM y TO a partir de año solicitado y el corte de año fiscal definido en GeneralParam
    /// </summary>
    /// <param name="RequestYear">Año del informe solicitado</param>
    /// <param name="DateFrom">Fecha de inicio del informe</param>
    /// <param name="DateTo">Fecha de fin del informe</param>
    public static Boolean CalculateDates(Int32 RequestYear, out DateTime DateFrom, out DateTime DateTo)
    {

      DateTime _date_now;
      DateTime _date_from;
      DateTime _date_to;
      String _fiscal_year_start;
      Boolean _is_current_year;

      // The out values start one year before now so they are assigned even when the method returns
      // false.
      DateFrom = WGDB.Now.AddYears(-1);
      DateTo = WGDB.Now.AddYears(-1);


      // The parameter is read as six digits: month, day and hour of the fiscal year start. For
      // example, "030106" means March 1 at 06:00.
      _fiscal_year_start = GeneralParam.GetString("WinLossStatement", "FiscalYearStart.MMDDHH");
      _is_current_year = WGDB.Now.Year == RequestYear;

      try
      {
        // Now truncated to the whole hour, for comparison with the hour-based period boundaries.
        _date_now = new DateTime(WGDB.Now.Year, WGDB.Now.Month, WGDB.Now.Day, WGDB.Now.Hour, 0, 0);

        // Inicia el periodo de fechas
        _date_from = new DateTime(RequestYear, Convert.ToInt32(_fiscal_year_start.Substring(0, 2)), Convert.ToInt32(_fiscal_year_start.Substring(2, 2)), Convert.ToInt32(_fiscal_year_start.Substring(4, 2)), 0, 0);
        // Current year, with the "030106" example: if now is in May, the period runs from March 1
        // of this year at 06:00 to the first of the current month at 06:00. If now is in February,
        // the start lies ahead and moves back to March 1 of the previous year.
        if (_is_current_year)
        {
          // Finaliza el periodo de fechas
          _date_to = new DateTime(_date_now.Year, _date_now.Month, 1, Convert.ToInt32(_fiscal_year_start.Substring(4, 2)), 0, 0);

          if (_date_from > _date_now)
          {
            _date_from = _date_from.AddYears(-1);
          }
        }
        else
        {
          // Finaliza el periodo de fechas
          _date_to = _date_from.AddYears(1);

          // Other years: the period is one fiscal year from the start. If that end is still in the
          // future (the year has not closed yet), both bounds move back one year, so the end
          // becomes the start of the requested year.
          if (_date_to > _date_now)
          {
            _date_to = _date_from;
            _date_from = _date_from.AddYears(-1);
          }
          else
          {
            // Finaliza el periodo de fechas
            _date_to = _date_from.AddYears(1);
          }
        }

        // Assigned only after every step succeeded. A short or non-numeric parameter, or an
        // invalid month, day or hour, throws before this point.
        DateFrom = _date_from;
        DateTo = _date_to;

        return true;
      }
      catch (Exception _ex)
      {
        // Logs the requested year and the raw parameter, then returns false with the fallback
        // dates.
        Log.Error("Error on WCP_AccountsWinLossStatements.CalculateDates " + "RequestPeriodFiscal: " + RequestYear.ToString() + " FiscalYearStart: " + _fiscal_year_start.ToString());
        Log.Exception(_ex);
      }

      return false;
    } //CalculateDates

    /// <summary>
    /// Records a win/loss statement request against the account on the caller's transaction. It
    /// reads the current balance, adds an operation on non-center sites, and writes an account
    /// movement plus, unless _GUI, a cashier movement. Nothing is committed here.
    /// </summary>
    public static Boolean InsertAccountOperationMovements(WIN_LOSS_STATEMENT Statement, CashierSessionInfo CashierInfo, out Int64 OperationId, 
      SqlTransaction Trx, Boolean _GUI = false)
    {
      OperationId = 0;
      Boolean _is_center;
      Currency _balance;

      StringBuilder _sb = new StringBuilder();

      try
      {
        // On a center site no operation is created, so OperationId stays 0 in the movements below.
        _is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");

        // The balance is returned through an output parameter instead of a result set.
        _sb.AppendLine(" SELECT   @pBalance     = AC_BALANCE                        ");
        _sb.AppendLine("   FROM   ACCOUNTS                                          ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ;                     ");

        SqlParameter _param_balance;
        using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;

          _param_balance = _sql_command.Parameters.Add("@pBalance", SqlDbType.Money);
          _param_balance.Direction = ParameterDirection.Output;
          _sql_command.ExecuteNonQuery();
        }

        // Creates a PROMOTION_REDEEM operation with all amounts zero for this account and cashier
        // session. A failed response stops the method before any movement is written.
        if (!_is_center)
        {
          InsertOperationRequestDto _operationDto = WELVOLIA.Common.OperationsBusiness.CommonOperationsFactory.
            Create(CashierInfo.CashierSessionId).Create(OperationCode.PROMOTION_REDEEM, Statement.AccountId, CashierInfo.CashierSessionId,
                                                        0, 0, 0, 0, 0, 0, "");

          var _response = WELVOLIA.Common.OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger())
            .OperationsBusinessLogic.InsertOperation(_operationDto, Trx);

          // Taken before the success check, so a failed insert still leaves the response value in
          // OperationId.
          OperationId = _response.DataOut;

          if (!_response.Success)
          {
            Log.Error("InsertAccountOperationMovements. Account Operation not Inserted. Card: " + Statement.AccountId);

            return false;
          }
        }
        // A null parameter value counts as a zero balance.
        _balance = (Currency)(_param_balance.Value == null ? (SqlMoney)0 : (SqlMoney)_param_balance.SqlValue);

        AccountMovementsTable _am_table;
        _am_table = new AccountMovementsTable(CashierInfo);
        // The balance is passed as both initial and final with zero added and subtracted, so the
        // movement records the request without changing the account.
        if (!_am_table.Add(OperationId,
                            Statement.AccountId,
                            MovementType.WinLossStatementRequest,
                            _balance,
                            0,
                            0,
                            _balance,
                            null,
                            null,
                            null))
        {
          Log.Error("InsertAccountOperationMovements. Account Movement not Inserted. Card: " + Statement.AccountId);

          return false;
        }

        if (!_am_table.Save(Trx))
        {
          Log.Error("InsertAccountOperationMovements. Account Movement not Updated. Card: " + Statement.AccountId);

          return false;
        }

        // GUI callers skip the cashier movement. Cashier callers record it with the same balance.
        if (!_GUI)
        {
          CashierMovementsTable _cm_table = new CashierMovementsTable(CashierInfo);
          if (!_cm_table.Add(0, CASHIER_MOVEMENT.WIN_LOSS_STATMENT_REQUEST, _balance, Statement.AccountId, ""))
          {
            Log.Error("InsertAccountOperationMovements. Cashier Movement not Inserted. Card: " + Statement.AccountId);

            return false;
          }

          if (!_cm_table.Save(Trx))
          {
            Log.Error("InsertAccountOperationMovements. Cashier Movement not Updated. Card: " + Statement.AccountId);

            return false;
          }
        }

        // Success means every movement was added and saved. Committing or rolling back is left to
        // whoever owns Trx.
        return true;
      }
      catch(Exception _ex )
      {
        Log.Exception(_ex);
      }

      return false;
    } //InsertAccountOperationMovements

    public static Boolean UpdateWinLossStatementDocumentId(WIN_LOSS_STATEMENT Statement)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.Length = 0;

        // Stores the document id with the print date and user. Unlike the status updates it has no
        // guard on the previous value, so it matches by account and period alone.
        _sb.AppendLine("UPDATE   WIN_LOSS_STATEMENTS               ");
        _sb.AppendLine("   SET   WLS_DOCUMENT_ID   = @pDocumentId  ");
        _sb.AppendLine("       , WLS_PRINT_DATE    = @pPrintDate   ");
        _sb.AppendLine("       , WLS_PRINT_USER_ID = @pPrintUser   ");
        _sb.AppendLine(" WHERE   WLS_ACCOUNT_ID    = @pAccountId   ");
        _sb.AppendLine("   AND   WLS_DATE_FROM     = @pDateFrom    ");
        _sb.AppendLine("   AND   WLS_DATE_TO       = @pDateTo      ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = Statement.DocumentId;
            _sql_cmd.Parameters.Add("@pPrintDate", SqlDbType.DateTime).Value = Statement.PrintDate;
            _sql_cmd.Parameters.Add("@pPrintUser", SqlDbType.Int).Value = Statement.PrintUserId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Statement.AccountId;
            _sql_cmd.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = Statement.DateFrom;
            _sql_cmd.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = Statement.DateTo;

            // Commits only when exactly one row changed.
            if (_sql_cmd.ExecuteNonQuery() == 1)
            {
              _db_trx.Commit();
              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error("UpdateWinLossStatementDocumentId DocumentId=" + Statement.DocumentId.ToString());
        Log.Exception(_ex);
      }

      return false;
    } //UpdateWinLossStatementDocumentId
   
    /// <summary>
    /// Obtiene el pdf del informe, generandolo a partir de la plantilla si todavia no existe
    /// </summary>
    /// <param name="Statement">Datos del informe</param>
    /// <param name="WinLossStatementPdf">Documento pdf del informe</param>
    public static Boolean GetWinLossStatementPdfDocument(ref WIN_LOSS_STATEMENT Statement, ref WELVOLIA.CommonA.DocumentList WinLossStatementPdf)
    {
      String _title_pdf;
      String _header;
      String _string;
      String _application;
      String _subHeader;
      MemoryStream _stream;
      DOCUMENT_TYPE _document_type;
      Byte[] _document_buffer;

      try
      {
        // One transaction covers the template load, the document save and the commit.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _title_pdf = String.Empty;
          _header = String.Empty;
          _string = String.Empty;
          _application = String.Empty;
          _subHeader = String.Empty;
          // The output list is reset first. Every return path below either leaves it as loaded or
          // replaces it.
          WinLossStatementPdf = null;
          _document_buffer = null;

          _document_type = DOCUMENT_TYPE.WIN_LOSS_STATEMENT;


          // A positive DocumentId means a PDF was stored before, so it is loaded as is and nothing
          // is regenerated or committed.
          if ( Statement.DocumentId > 0 )
          {
            if ( !TableDocuments.Load( Statement.DocumentId, out _document_type, out WinLossStatementPdf, _db_trx.SqlTransaction ) )
            {
              return false;
            }
          }
          else
          {
            // Otherwise the template is loaded. Its first document, if any, becomes the base
            // buffer; with no template the buffer stays null.
            TableDocuments.Load( DOCUMENT_TYPE.WIN_LOSS_STATEMENT_TEMPLATE, out WinLossStatementPdf, _db_trx.SqlTransaction );
            if ( WinLossStatementPdf.Count > 0 )
            {
              _document_buffer = WinLossStatementPdf[0].Content;
            }

            // The address block is built line by line from the non-empty parts. The state is
            // appended to the zip line, for example "Name\nStreet\nCity\n12345 - State".
            if ( !String.IsNullOrEmpty( Statement.HolderName ) )
            {
              _header = Statement.HolderName.ToString();
            }

            if ( !String.IsNullOrEmpty( Statement.Address ) )
            {
              _header = _header + "\n" + Statement.Address.ToString();
            }

            if ( !String.IsNullOrEmpty( Statement.City ) )
            {
              _header = _header + "\n" + Statement.City.ToString();
            }

            if ( !String.IsNullOrEmpty( Statement.Zip ) )
            {
              _header = _header + "\n" + Statement.Zip.ToString();
            }

            if ( !String.IsNullOrEmpty( Statement.State ) )
            {
              _header = _header + " - " + Statement.State.ToString();
            }

            // Custom statements show their exact period from DateFrom to DateTo. Yearly ones show
            // the PDF title resource and the year of DateFrom.
            _application = Statement.IsCustom ? string.Format( "({0} {1} - {2})", Resource.String( "STR_WIN_LOSS_STATEMENT_PERIOD" ), Statement.DateFrom.ToShortDateString(), Statement.DateTo.ToShortDateString() ) :
              string.Format( "({0} {1})", Resource.String( "STR_WIN_LOSS_STATEMENT_PDF_TITLE" ), Statement.DateFrom.Year.ToString() );

            _title_pdf = GeneralParam.GetString( "WinLossStatement", "Title" );
            // Literal "\n" sequences in the configured title are turned into spaces. The period
            // text follows on a second line.
            _subHeader = String.Format( "{0}\n{1}", _title_pdf.Replace( "\\n", " " ), _application );

            // A null stream means the document could not be built. The method then returns false
            // and nothing is saved.
            _stream = CashierDocs.CreateDocumentStatement( _header, _subHeader, _document_buffer, Statement );
            if ( _stream == null )
            {
              return false;
            }

            WinLossStatementPdf = new WELVOLIA.CommonA.DocumentList();
            // The file name uses the account and the request date. For example, account 42
            // requested on the 5th of March of year Y gives "WinLossStatement_42-Y0305.PDF".
            _header = "WinLossStatement_" + Statement.AccountId.ToString() + "-" + Statement.RequestDate.Year.ToString() + Statement.RequestDate.Month.ToString( "00" ) + Statement.RequestDate.Day.ToString( "00" ); ;
            _string = string.Format( "{0}.PDF", _header );
            WinLossStatementPdf.Add( new ReadOnlyDocument( _string, _stream ) );

            // Save writes the new id into Statement.DocumentId through ref, which is how the
            // caller learns the id of the stored document.
            if ( !TableDocuments.Save( ref Statement.DocumentId, DOCUMENT_TYPE.WIN_LOSS_STATEMENT, WinLossStatementPdf, _db_trx.SqlTransaction ) )
            {
              return false;
            }
            // Commits only after a generated document was saved.
            _db_trx.Commit();
          }
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//GetWinLossStatementPdfDocument
    
    /// <summary>
    /// Expects StatusPrintPrev to hold the stored print flag and StatusPrint the new one. Statement
    /// is a struct copy, so the DocumentId produced during generation stays in this call and
    /// reaches UpdateWinLossStatementDocumentId below.
    /// </summary>
    public static Boolean RequestPrintWinLossStatementPdfDocument(WIN_LOSS_STATEMENT Statement, String PrinterName)
    {
      WELVOLIA.CommonA.DocumentList _pdfs_documents;
      String _temp_fullpath;
      Boolean _marked_printed;
      Boolean _printed;
      WinLossStatementStatusPrint _print_prev;
      
      _pdfs_documents = null;
      _temp_fullpath = String.Empty;
      _marked_printed = false;
      _printed = false;

      try
      {
        // Marking comes first, so another caller trying the same statement meets the guard and
        // fails instead of printing it twice.
        _marked_printed = UpdateWinLossStatementStatusPrint(Statement);
        if (_marked_printed
          && GetWinLossStatementPdfDocument(ref Statement, ref _pdfs_documents))
        {
          // All documents are written to the temporary folder under their own names, and the first
          // one is printed.
          _temp_fullpath = Path.GetTempPath();

          _pdfs_documents.Save(_temp_fullpath);

          _printed = PrintWinLossStatementPdfDocument(_temp_fullpath + _pdfs_documents[0].Name, PrinterName);
          // If printing succeeded but storing the document id fails, the method returns false
          // without reverting the print flag.
          if (_printed
            && UpdateWinLossStatementDocumentId(Statement))
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Exceptions fall through to the revert step below.
        Log.Exception(_ex);
      }

      // Marked printed but nothing printed: the previous print flag is put back, so the statement
      // is selected for printing again.
      if (_marked_printed && !_printed)
      {
        // Swapping the pair makes the guard match the flag just written and writes back the old
        // one through the same update.
        _print_prev = Statement.StatusPrintPrev;
        Statement.StatusPrintPrev = Statement.StatusPrint;
        Statement.StatusPrint = _print_prev;
        UpdateWinLossStatementStatusPrint(Statement);
      }

      return false;
    } //RequestPrintWinLossStatementPdfDocument

    /// <summary>
    /// Prints one PDF file on the named printer through GhostScript. It returns false when the
    /// print call reports failure or throws.
    /// </summary>
    private static Boolean PrintWinLossStatementPdfDocument(String PdfFiles, String PrinterName)
    {
      try
      {
        PageSize _page_size;
        PaperSize _pz;
        // PaperSize defaults to 0 when not configured and is cast straight to PageSize.
        _page_size = (PageSize)GeneralParam.GetInt32("WinLossStatement", "PaperSize", 0);

        _pz = new PaperSize();

        // Values outside the three cases keep the PaperSize built by the parameterless
        // constructor.
        switch (_page_size)
        {
          case PageSize.A4:
             _pz = new PaperSize("A4", 210, 297);
            break;

          case PageSize.A5:
            _pz = new PaperSize("A5", 148, 210);
            break;

          case PageSize.CARTA:
            _pz = new PaperSize("Letter", Convert.ToInt32(8.5 * 10), Convert.ToInt32(11 * 10));
            break;

          default:
            break;
        }

        // Only the file path, the value 1 and the printer name are passed to the print call.
        if (!GSPrint.Print(new GhostScriptParameter(PdfFiles, 1, PrinterName)))
        {
          return false;
        }

        return true;
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } //PrintWinLossStatementPdfDocument

    #endregion
  }
}
