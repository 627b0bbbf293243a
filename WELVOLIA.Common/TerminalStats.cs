/*
 * Holds the per-hour play and win figures of one terminal and game and writes them into the
 * SALES_PER_HOUR table. The constructor truncates the current time to the hour and zeroes every
 * figure, and callers set the ids and the Last* deltas before writing. UpdateTerminalStats adds
 * the deltas to the existing row for that hour, terminal and game, or inserts a new row when none
 * matched. InsertTerminalGameTranslation adds a terminal/game row to TERMINAL_GAME_TRANSLATION
 * when one is missing. Both writes run in the caller's transaction and report failure by returning
 * false after logging.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class TerminalStats
  {
    public Int32 TerminalId { get; set; }
    private String m_terminal_name;
    public String TerminalName
    {
      get
      {
        // The name is looked up lazily only while it is empty and an id is set; the lookup uses
        // its own DB_TRX, not the caller's transaction. A name set to null is returned as null
        // without a lookup.
        if (m_terminal_name == "" && TerminalId != 0)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            WELVOLIA.CommonA.Misc.GetTerminalName(TerminalId, out m_terminal_name, _db_trx.SqlTransaction);
          }
        }

        return m_terminal_name;
      }
      set
      {
        m_terminal_name = value;
      }
    }
    
    public Int32 GameId { get; set; }
    private String m_game_name;
    public String GameName
    {
      get
      {
        // Same lazy lookup as TerminalName, keyed on GameId.
        if (m_game_name == "" && GameId != 0)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            WELVOLIA.CommonA.Misc.GetGameName(GameId, out m_game_name, _db_trx.SqlTransaction);
          }
        }

        return m_game_name;
      }
      set
      {
        m_game_name = value;
      }
    }

    public DateTime BaseHour { get; set; }
    public Int32 LastPlayedCount { get; set; }
    /// <summary>
    /// The Last* values are increments that UpdateTerminalStats adds to the stored totals, not
    /// absolute totals.
    /// </summary>
    public Currency LastPlayedAmount { get; set; }
    public Double LastWonCount { get; set; }
    public Currency LastWonAmount { get; set; }

    public TerminalStats()
    {
      this.TerminalId = 0;
      // Names start as empty strings so the getters will fetch them once ids are assigned.
      this.TerminalName = "";
      this.GameId = 0;
      this.GameName = "";
      DateTime _now = WGDB.Now;
      // Drops minutes and seconds, e.g. 14:37:12 becomes 14:00:00, matching the SPH_BASE_HOUR key
      // of the hourly row.
      this.BaseHour = new DateTime(_now.Year, _now.Month, _now.Day, _now.Hour, 0, 0);
      this.LastPlayedCount = 0;
      this.LastPlayedAmount = 0;
      this.LastWonCount = 0;
      this.LastWonAmount = 0;
    }

    /// <summary>
    /// Returns true both when a row is inserted and when one already existed; returns false only
    /// after a logged exception.
    /// </summary>
    public Boolean InsertTerminalGameTranslation(SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        // The existence check and the insert run as one batch in the caller's transaction, so a
        // second call for the same terminal and game adds nothing.
        _sb.AppendLine(" IF NOT EXISTS (SELECT   1                                 ");
        _sb.AppendLine("                  FROM   TERMINAL_GAME_TRANSLATION         ");
        _sb.AppendLine("                 WHERE   TGT_TERMINAL_ID    = @pTerminalId ");
        _sb.AppendLine("                   AND   TGT_SOURCE_GAME_ID = @pGameId)    ");

        _sb.AppendLine(" BEGIN                                                     ");
        _sb.AppendLine(" INSERT INTO TERMINAL_GAME_TRANSLATION                     ");
        _sb.AppendLine("             (                                             ");
        _sb.AppendLine("               TGT_TERMINAL_ID                             ");
        _sb.AppendLine("             , TGT_SOURCE_GAME_ID                          ");
        _sb.AppendLine("             , TGT_TARGET_GAME_ID                          ");
        _sb.AppendLine("             )                                             ");
        _sb.AppendLine("     VALUES  (                                             ");
        _sb.AppendLine("               @pTerminalId                                ");
        _sb.AppendLine("             , @pGameId                                    ");
        // The source game id is also used as the target game id, so the new row maps the game to
        // itself.
        _sb.AppendLine("             , @pGameId                                    ");
        _sb.AppendLine("             )                                             ");
        _sb.AppendLine(" END                                                       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = this.TerminalId;
          _cmd.Parameters.Add("@pGameId", SqlDbType.Int).Value = this.GameId;
          _cmd.ExecuteNonQuery();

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
    /// Adds this object's deltas to the hourly row for BaseHour, TerminalId and GameId, creating
    /// the row if the update matched none. Returns false after a logged exception or when the
    /// insert affects no row.
    /// </summary>
    public Boolean UpdateTerminalStats(SqlTransaction Trx)
    {
      StringBuilder _sb;
      Int32 _num_of_rows_updated;

      try
      { 
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   SALES_PER_HOUR ");
        // Counts and amounts are added to the stored values, so applying the same deltas twice
        // doubles them.
        _sb.AppendLine("    SET   SPH_PLAYED_COUNT  = SPH_PLAYED_COUNT  + @p_played_count ");
        _sb.AppendLine("        , SPH_PLAYED_AMOUNT = SPH_PLAYED_AMOUNT + @p_played_amount ");
        _sb.AppendLine("        , SPH_WON_COUNT     = SPH_WON_COUNT     + @p_won_count     ");
        _sb.AppendLine("        , SPH_WON_AMOUNT    = SPH_WON_AMOUNT    + @p_won_amount    ");
        _sb.AppendLine("  WHERE   SPH_BASE_HOUR     =  @p_base_hour     ");
        _sb.AppendLine("    AND   SPH_TERMINAL_ID   =  @p_terminal_id     ");
        _sb.AppendLine("    AND   SPH_GAME_ID       =  @p_game_id ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@p_base_hour", SqlDbType.DateTime).Value = this.BaseHour;
          _cmd.Parameters.Add("@p_terminal_id", SqlDbType.Int).Value = this.TerminalId;
          _cmd.Parameters.Add("@p_game_id", SqlDbType.Int).Value = this.GameId;
          _cmd.Parameters.Add("@p_played_count", SqlDbType.BigInt).Value = this.LastPlayedCount;
          _cmd.Parameters.Add("@p_played_amount", SqlDbType.Money).Value = this.LastPlayedAmount.Decimal;
          _cmd.Parameters.Add("@p_won_count", SqlDbType.BigInt).Value = this.LastWonCount;
          _cmd.Parameters.Add("@p_won_amount", SqlDbType.Money).Value = this.LastWonAmount.Decimal;
          _num_of_rows_updated = _cmd.ExecuteNonQuery();
        }

        // Zero rows updated means no row exists yet for this hour, terminal and game, so the same
        // deltas become the row's initial totals.
        if (_num_of_rows_updated == 0)
        {
          _sb = new StringBuilder();
          _sb.AppendLine(" INSERT INTO SALES_PER_HOUR ( SPH_BASE_HOUR,                        ");
          _sb.AppendLine("                              SPH_TERMINAL_ID,                      ");
          _sb.AppendLine("                              SPH_TERMINAL_NAME,                    ");
          _sb.AppendLine("                              SPH_GAME_ID,                          ");
          _sb.AppendLine("                              SPH_GAME_NAME,                        ");
          _sb.AppendLine("                              SPH_PLAYED_COUNT,                     ");
          _sb.AppendLine("                              SPH_PLAYED_AMOUNT,                    ");
          _sb.AppendLine("                              SPH_WON_COUNT,                        ");
          _sb.AppendLine("                              SPH_WON_AMOUNT,                       ");
          _sb.AppendLine("                              SPH_NUM_ACTIVE_TERMINALS ,SPH_LAST_PLAY_ID  )          ");
          _sb.AppendLine("                     VALUES (                                       ");
          _sb.AppendLine("                              @p_base_hour,                         ");
          _sb.AppendLine("                              @p_terminal_id,                       ");
          _sb.AppendLine("                              @p_terminal_name,                     ");
          _sb.AppendLine("                              @p_game_id,                           ");
          _sb.AppendLine("                              @p_game_name,                         ");
          _sb.AppendLine("                              @p_played_count,                      ");
          _sb.AppendLine("                              @p_played_amount,                     ");
          _sb.AppendLine("                              @p_won_count,                         ");
          _sb.AppendLine("                              @p_won_amount,                        ");
          // A new row starts with SPH_NUM_ACTIVE_TERMINALS at 1 and SPH_LAST_PLAY_ID at 0.
          _sb.AppendLine("                              1,0)                                    ");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            _cmd.Parameters.Add("@p_base_hour", SqlDbType.DateTime).Value = this.BaseHour;
            _cmd.Parameters.Add("@p_terminal_id", SqlDbType.Int).Value = this.TerminalId;
            // Reading TerminalName and GameName here may trigger their lazy lookups, which run
            // outside the caller's transaction.
            _cmd.Parameters.Add("@p_terminal_name", SqlDbType.NVarChar, 50).Value = this.TerminalName;
            _cmd.Parameters.Add("@p_game_id", SqlDbType.Int).Value = this.GameId;
            _cmd.Parameters.Add("@p_game_name", SqlDbType.NVarChar, 50).Value = this.GameName;
            _cmd.Parameters.Add("@p_played_count", SqlDbType.BigInt).Value = this.LastPlayedCount;
            _cmd.Parameters.Add("@p_played_amount", SqlDbType.Money).Value = this.LastPlayedAmount.Decimal;
            _cmd.Parameters.Add("@p_won_count", SqlDbType.BigInt).Value = this.LastWonCount;
            _cmd.Parameters.Add("@p_won_amount", SqlDbType.Money).Value = this.LastWonAmount.Decimal;
            _num_of_rows_updated = _cmd.ExecuteNonQuery();
            // An insert that affects no row is reported as a failure without logging.
            if (_num_of_rows_updated == 0)
            {
              return false;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors from either statement are logged and reported as false; the caller decides what
        // to do with the transaction.
        Log.Exception(_ex);

        return false;
      }

      return true;
    }
  }
}
