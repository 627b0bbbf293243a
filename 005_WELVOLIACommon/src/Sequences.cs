/*
 * Reads numbers from the SEQUENCES counter table and from PLAY_SESSIONS, always on the caller's
 * transaction. On any failure the methods log the error and return false with Value 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class Sequences
  {
    public static Boolean GetValue(SqlTransaction SqlTrx, SequenceId SequenceId, out Int64 Value)
    {
      // Value stays 0 whenever false is returned. SequenceId.NotSet never reaches the database.
      Value = 0;

      if (SequenceId == SequenceId.NotSet)
      {
        return false;
      }

      StringBuilder _sb;
      _sb = new StringBuilder();
      // Creates the counter at 1 on first use. Example: for an unknown id the row is inserted as
      // 1, the update raises it to 2 and the output gives 1; the next call returns 2.
      _sb.AppendLine("IF NOT EXISTS ( SELECT SEQ_NEXT_VALUE FROM SEQUENCES WHERE SEQ_ID = @pSeqId ) ");
      _sb.AppendLine("  INSERT INTO SEQUENCES VALUES (@pSeqId, 1); ");
      _sb.AppendLine(" ");
      _sb.AppendLine("UPDATE   SEQUENCES ");
      _sb.AppendLine("   SET   SEQ_NEXT_VALUE = SEQ_NEXT_VALUE + 1 ");
      // DELETED holds the row as it was before the update, so the value returned is the one being
      // handed out, while the stored value is already the next one.
      _sb.AppendLine("OUTPUT   DELETED.SEQ_NEXT_VALUE ");
      _sb.AppendLine(" WHERE   SEQ_ID    = @pSeqId ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSeqId", SqlDbType.Int).Value = SequenceId;
          // The unboxing cast succeeds only if the column comes back as bigint; any other type
          // throws, is logged, and the method returns false.
          Value = (Int64)_cmd.ExecuteScalar();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetValue

    //------------------------------------------------------------------------------
    // PURPOSE: Get Sequence from PlaySession. 
    //
    //  PARAMS:
    //     - INPUT:
    //           - SqlTransaction
    //           - PlaySession
    //
    //     - OUTPUT:
    //           - Sequence
    //
    // RETURNS:
    //
    public static Boolean GetSequenceFromPlaySession(SqlTransaction SqlTrx, Int64 PlaySession, out Int64 Value)
    {
      Value = 0;

      StringBuilder _sb;
      _sb = new StringBuilder();
      _sb.AppendLine("        SELECT   PS_SEQUENCE                        ");
      _sb.AppendLine("          FROM   PLAY_SESSIONS                      ");
      _sb.AppendLine("         WHERE   PS_PLAY_SESSION_ID = @pPlaySession ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pPlaySession", SqlDbType.BigInt).Value = PlaySession;
          // When no play session matches, ExecuteScalar gives null and the cast throws; a NULL
          // PS_SEQUENCE gives DBNull and also throws. Both cases end as a logged false with Value
          // 0.
          Value = (Int64)_cmd.ExecuteScalar();
          
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetSequenceFromPlaySession

  } // Sequences
} // namespace WELVOLIA.Common
