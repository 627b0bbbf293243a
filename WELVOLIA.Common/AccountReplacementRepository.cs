/*
 * Stores and reads card replacement history for accounts in CARDS_REPLACEMENT_HISTORY. Create adds
 * a row for each replacement. ActiveCard and DisableCard later change flags on the rows whose
 * account and new track data match. The write methods run inside the caller's transaction, and any
 * exception is logged and turned into a false result, so the caller decides whether to commit or
 * roll back. IsUsedCard and GetLastTrackNumberActive open their own DB_TRX, while both
 * IsCardActive overloads use the caller's transaction. None of the read methods catch exceptions.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Constants.Legacy;
  using Bralavia.Database;
  using Bralavia.Logger;
  public class AccountReplacementRepository
  {
    /// <summary>
    /// Use to create register in tables CARDS_REPLACEMENT_HISTORY
    /// </summary>
    /// <param name="model"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static bool Create(AccountReplacementHistoryDTO model, SqlTransaction SqlTrx)
    {
      // Stays false unless ExecuteNonQuery returns without throwing.
      Boolean _return = false;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO CARDS_REPLACEMENT_HISTORY     ");
        _sb.AppendLine("		(CRH_OLD_TRACK_DATA                    ");
        _sb.AppendLine("		,CRH_NEW_TRACK_DATA                    ");
        _sb.AppendLine("		,CRH_REPLACEMENT_DATE                  ");
        _sb.AppendLine("		,CRH_REMOTE_TYPE                       ");
        _sb.AppendLine("		,CRH_REMOTE_ACTIVATION                 ");
        _sb.AppendLine("		,CRH_IS_IN_USE                         ");
        _sb.AppendLine("		,CRH_ACCOUNT_ID                        ");
        _sb.AppendLine("		,CRH_OPERATION_ID)                     ");
        _sb.AppendLine("VALUES  (@pOldTrackData                   ");
        _sb.AppendLine("        ,@pNewTrackData                   ");
        _sb.AppendLine("	       ,@pReplacementDate                ");
        _sb.AppendLine("	       ,@pRemoteType                     ");
        _sb.AppendLine("	       ,@pRemoteActivation               ");
        _sb.AppendLine("	       ,@pIsInUse                        ");
        _sb.AppendLine("	       ,@pAccountID                      ");
        _sb.AppendLine("	       ,@pOperationID)                   ");

        // Binds the command to the caller's transaction and its connection; a null SqlTrx throws
        // here, inside the try, so the method logs it and returns false.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOldTrackData", SqlDbType.NVarChar).Value = model.OldTrackData;
          _cmd.Parameters.Add("@pNewTrackData", SqlDbType.NVarChar).Value = model.NewTrackData;
          // Uses the local clock of the machine running this code, not a value from the model;
          // GetLastTrackNumberActive orders by this column, so the row inserted later ranks first.
          _cmd.Parameters.Add("@pReplacementDate", SqlDbType.DateTime).Value = DateTime.Now;
          _cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = (Int32)model.RemoteCardType;
          // Activation is taken from the model, but in-use is always stored as true; DisableCard
          // is what clears it afterwards.
          _cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = model.IsCardActive;
          _cmd.Parameters.Add("@pIsInUse", SqlDbType.Bit).Value = true;
          _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = model.AccountID;
          _cmd.Parameters.Add("@pOperationID", SqlDbType.BigInt).Value = model.OperationID;

          _cmd.ExecuteNonQuery();

          // True only means the insert ran without an exception.
          _return = true;

        }


      }
      catch (Exception ex)
      {
        // The exception is not rethrown, so callers see only the false result.
        Log.Exception(ex);
        _return = false;
      }

      return _return;
    }

    /// <summary>
    /// Use to active card
    /// </summary>
    /// <param name="accountID"></param>
    /// <param name="trackData"></param>
    /// <param name="sqlTrx"></param>
    /// <returns></returns>
    public static bool ActiveCard(Int64 accountID, String trackData, SqlTransaction sqlTrx)
    {
      // Sets the activation bit to true on every row that matches both the account and the new
      // track data.
      return RemoteActivationUpdate(accountID, trackData, true, sqlTrx);
    }

    /// <summary>
    /// Use to disable card
    /// </summary>
    /// <param name="accountID"></param>
    /// <param name="trackData"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static bool DisableCard(Int64 accountID, String trackData, SqlTransaction SqlTrx)
    {
      Boolean _return = false;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE CARDS_REPLACEMENT_HISTORY                             ");
        _sb.AppendLine(" SET CRH_IS_IN_USE = @pIsInUse                               ");
        _sb.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                           ");
        // Matches on the new track data, that is, the row that brought this card in. If nothing
        // matches, zero rows change and the method still returns true.
        _sb.AppendLine(" AND  CRH_NEW_TRACK_DATA = @pTrackData                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pIsInUse", SqlDbType.Bit).Value = false;
          _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
          _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;

          _cmd.ExecuteNonQuery();

          // Reports that the statement ran, not that any row was changed.
          _return = true;
        }


      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        _return = false;
      }

      return _return;

    }

    /// <summary>
    /// Use to verify if card was already used
    /// </summary>
    /// <param name="trackData"></param>
    /// <returns></returns>
    public static bool IsUsedCard(String trackData, RemoteCardType cardType)
    {
      StringBuilder _sql;
      Int32 _num_rows = 0;

      _sql = new StringBuilder();
      _sql.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
      _sql.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
      _sql.AppendLine("WHERE  CRH_NEW_TRACK_DATA = @pTrackData              ");
      _sql.AppendLine("  AND  CRH_REMOTE_TYPE = @pRemoteType                ");

      // Opens its own DB_TRX instead of taking a transaction, so this check runs apart from any
      // transaction the caller holds.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _db_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {

          _db_cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;
          _db_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = (Int32)cardType;
          // COUNT always yields one integer row, so the cast does not meet a null. The count
          // covers every account, and it ignores the activation and in-use flags; a card recorded
          // twice gives 2, which returns true.
          _num_rows = (Int32)_db_cmd.ExecuteScalar();
        }

      }

      // Any count of one or more means the track data was already used for this card type.
      if (_num_rows <= 0)
      {
        return false;
      }

      return true;

    }

    /// <summary>
    /// Use to verified if card is actived
    /// </summary>
    /// <param name="trackData"></param>
    /// <returns></returns>
    public static bool IsCardActive(Int64 accountID, RemoteCardType cardType, SqlTransaction SqlTrx)
    {
      Int32 _num_rows = 0;
      StringBuilder _sql;

      _sql = new StringBuilder();
      _sql.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
      _sql.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
      _sql.AppendLine("WHERE  CRH_ACCOUNT_ID = @pAccountID                  ");
      // Counts over all of the account's track numbers for the type; only the activation bit is
      // tested, and CRH_IS_IN_USE is not.
      _sql.AppendLine("  AND  CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");
      _sql.AppendLine("  AND  CRH_REMOTE_TYPE = @pRemoteType                ");

      using (SqlCommand _db_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {

        _db_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
        _db_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;
        _db_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = (Int32)cardType;
        _num_rows = (Int32)_db_cmd.ExecuteScalar();
      }

      if (_num_rows <= 0)
      {
        return false;
      }

      return true;

    }


    /// <summary>
    /// Same test keyed by track data alone, for any account and any card type; true if at least one
    /// activated row carries this track data.
    /// </summary>
    public static bool IsCardActive(string trackData, SqlTransaction SqlTrx)
    {
      Int32 _num_rows = 0;
      StringBuilder _sql;

      _sql = new StringBuilder();
      _sql.AppendLine("SELECT COUNT(CRH_NEW_TRACK_DATA)                     ");
      _sql.AppendLine("FROM   CARDS_REPLACEMENT_HISTORY                     ");
      _sql.AppendLine("WHERE  CRH_NEW_TRACK_DATA    = @pTrackData           ");
      _sql.AppendLine("  AND  CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");

      using (SqlCommand _db_cmd = new SqlCommand(_sql.ToString(), SqlTrx.Connection, SqlTrx))
      {

        _db_cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;
        _db_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;
        _num_rows = (Int32)_db_cmd.ExecuteScalar();
      }

      if (_num_rows <= 0)
      {
        return false;
      }

      return true;

    }

    /// <summary>
    /// Use to get last track number by type card
    /// </summary>
    /// <param name="cardType"></param>
    /// <returns></returns>
    public static String GetLastTrackNumberActive(Int64 accountID, RemoteCardType cardType)
    {
      String _last_track_number = String.Empty;

      StringBuilder _sql;

      _sql = new StringBuilder();
      // TOP 1 with a descending replacement date returns the newest activated row. For example,
      // with two active rows on different days, the later row's track data is returned.
      _sql.AppendLine("SELECT TOP 1 CRH_NEW_TRACK_DATA                     ");
      _sql.AppendLine("FROM  CARDS_REPLACEMENT_HISTORY                     ");
      _sql.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                  ");
      _sql.AppendLine("  AND CRH_REMOTE_TYPE = @pRemoteType                ");
      _sql.AppendLine("  AND CRH_REMOTE_ACTIVATION = @pRemoteActivation    ");
      _sql.AppendLine("ORDER BY CRH_REPLACEMENT_DATE DESC                  ");

      // Filled inside the transaction and read after it is disposed, so the rows stay available
      // once the command is gone.
      DataTable _dt = new DataTable();
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _db_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {

          _db_cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
          _db_cmd.Parameters.Add("@pRemoteType", SqlDbType.Int).Value = (Int32)cardType;
          _db_cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = true;

          using (SqlDataAdapter _adapter = new SqlDataAdapter(_db_cmd))
          {
            _adapter.Fill(_dt);
          }

        }

      }

      // With no matching row the result stays String.Empty, not null.
      if (_dt.Rows.Count > 0)
      {
        // A NULL column becomes an empty string through DBNull.ToString.
        _last_track_number = _dt.Rows[0]["CRH_NEW_TRACK_DATA"].ToString();
      }


      return _last_track_number;

    }

    /// <summary>
    /// Use to update IsActive card
    /// </summary>
    /// <param name="accountID"></param>
    /// <param name="trackData"></param>
    /// <param name="isActiveCard"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static bool RemoteActivationUpdate(Int64 accountID, String trackData, Boolean isActiveCard, SqlTransaction SqlTrx)
    {
      // Shared by ActiveCard, which always passes true here; like the other write methods, it
      // returns false only when an exception occurs.
      bool _return = false;

      try
      {
        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine("UPDATE CARDS_REPLACEMENT_HISTORY                             ");
        _sb.AppendLine(" SET CRH_REMOTE_ACTIVATION = @pRemoteActivation              ");
        _sb.AppendLine("WHERE CRH_ACCOUNT_ID = @pAccountID                           ");
        _sb.AppendLine(" AND  CRH_NEW_TRACK_DATA = @pTrackData                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Written as a bit, which is the same column the IsCardActive overloads and
          // GetLastTrackNumberActive filter on.
          _cmd.Parameters.Add("@pRemoteActivation", SqlDbType.Bit).Value = isActiveCard;
          _cmd.Parameters.Add("@pAccountID", SqlDbType.BigInt).Value = accountID;
          _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar).Value = trackData;

          _cmd.ExecuteNonQuery();

          _return = true;
        }


      }
      catch (Exception ex)
      {
        // Logged and swallowed, leaving the caller's transaction open for the caller to roll back.
        Log.Exception(ex);
        _return = false;
      }

      return _return;

    }
  }
}
