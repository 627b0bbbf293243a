/*
 * Collects the holder details, play session and dates of one account. They come either from an
 * in-memory CardData or from the ACCOUNTS row, read inside the caller's transaction. Read fills an
 * instance supplied by the caller and returns whether it succeeded, logging both a missing row and
 * any exception.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class GenerateTicketsAccountInfo
  {
    public Int64 AccountId;  
    public String HolderName;
    public Int32 CardLevel;
    public Int64 PlaySessionId;
    public Int32 HolderGender;
    public Boolean HolderIsVIP;
    public DateTime HolderBirthday;
    public Int32 HolderNationality;
    public DateTime AccountCreationDate;

    public GenerateTicketsAccountInfo(CardData Card)
    {
      AccountId = Card.AccountId;
      HolderName = Card.PlayerTracking.HolderName;
      HolderGender = Card.PlayerTracking.HolderGender;
      CardLevel = Card.PlayerTracking.CardLevel;
      // The session id comes from the card's current-or-last lookup, which matches the
      // current-then-last fallback Read applies to the SQL columns.
      PlaySessionId = Card.GetCurrentOrLastPlaySessionId();
      HolderIsVIP =  Card.PlayerTracking.HolderIsVIP;
      HolderBirthday = Card.PlayerTracking.HolderBirthDate;
      HolderNationality = (Int32)Card.PlayerTracking.HolderNationality;
      AccountCreationDate = Card.PlayerTracking.CreationDate;
    }

    public GenerateTicketsAccountInfo()
    {

    }

    /// <summary>
    /// AccountInfo must be non-null, and SqlTrx must carry an open connection. On false, the
    /// instance is left untouched if the row is missing, but may be partly filled if an error
    /// occurs while reading.
    /// </summary>
    public static Boolean Read(Int64 AccountId, GenerateTicketsAccountInfo AccountInfo, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // ISNULL supplies the defaults: empty name, level 1, and 0 for gender, VIP, session ids and
      // nationality. A missing birth date or creation date becomes the server's current time.
      _sb.AppendLine("SELECT   ISNULL(AC_HOLDER_NAME, '')   AC_HOLDER_NAME");
      _sb.AppendLine("       , ISNULL (AC_HOLDER_LEVEL, 1)  AC_HOLDER_LEVEL");
      _sb.AppendLine("       , ISNULL(AC_HOLDER_GENDER, 0)  AC_HOLDER_GENDER");
      _sb.AppendLine("       , ISNULL (AC_HOLDER_IS_VIP, 0) AC_HOLDER_IS_VIP");
      _sb.AppendLine("       , ISNULL(AC_CURRENT_PLAY_SESSION_ID, 0) AC_CURRENT_PLAY_SESSION_ID");
      _sb.AppendLine("       , ISNULL(AC_LAST_PLAY_SESSION_ID, 0)    AC_LAST_PLAY_SESSION_ID");
      _sb.AppendLine("       , ISNULL(AC_HOLDER_BIRTH_DATE, GETDATE())    AC_HOLDER_BIRTH_DATE");
      _sb.AppendLine("       , ISNULL (AC_HOLDER_NATIONALITY, 0) as AC_HOLDER_NATIONALITY");
      _sb.AppendLine("       , ISNULL(AC_CREATED, GETDATE())    AC_CREATED");
      _sb.AppendLine("  FROM   ACCOUNTS"); 
      _sb.AppendLine("  WHERE  AC_ACCOUNT_ID = @pAccountId");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          // SequentialAccess requires columns to be read in SELECT order, so the reads below must
          // keep that order; reading an earlier column after a later one throws.
          using (SqlDataReader _reader = _sql_cmd.ExecuteReader(CommandBehavior.SequentialAccess))
          {
            if (!_reader.Read())
            {
              Log.Error(String.Format("GenerateTicketsAccountInfo failed, AccountId: {0} not found!", AccountId));
              return false;
            }


            AccountInfo.AccountId = AccountId;
            AccountInfo.HolderName = _reader["AC_HOLDER_NAME"].ToString();
            // Unboxing needs exact column types (int, bit, bigint, datetime); any other type
            // throws InvalidCastException, which is caught below and reported as failure.
            AccountInfo.CardLevel = (Int32)_reader["AC_HOLDER_LEVEL"];
            AccountInfo.HolderGender = (Int32)_reader["AC_HOLDER_GENDER"];
            AccountInfo.HolderIsVIP = (Boolean)_reader["AC_HOLDER_IS_VIP"];
            AccountInfo.PlaySessionId = (Int64)_reader["AC_CURRENT_PLAY_SESSION_ID"];

            // A session id of 0 means no current session, so the last one is used instead; that
            // may also be 0.
            if (AccountInfo.PlaySessionId == 0)
            {
              AccountInfo.PlaySessionId = (Int64)_reader["AC_LAST_PLAY_SESSION_ID"];
            }

            AccountInfo.HolderBirthday = (DateTime)_reader["AC_HOLDER_BIRTH_DATE"];
            AccountInfo.HolderNationality = (Int32)_reader["AC_HOLDER_NATIONALITY"];
            AccountInfo.AccountCreationDate = (DateTime)_reader["AC_CREATED"];

            return true;
          }
          
        }

      }
      catch (Exception _ex)
      {
        // Any database or cast error ends up here; it is logged and the method returns false.
        Log.Error(String.Format("GenerateTicketsAccountInfo failed, AccountId: {0}", AccountId));
        Log.Exception(_ex);
      }

      return false;
    }
  }
}
