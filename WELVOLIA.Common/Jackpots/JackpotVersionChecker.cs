/*
 * Changes two jackpot tables in one transaction: the site jackpot parameters and the jackpot
 * settings. ToggleVersionJackpot runs the site-parameter update first, then the settings one, and
 * commits both together. If either throws, it rolls back and logs. The SQL for each step comes
 * from a builder method that wraps the UPDATE in an IF EXISTS guard on @pEnable.
 */
using Bralavia.Database;
using Bralavia.Logger;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common.Jackpots
{
  public static class JackpotVersionChecker
  {

    public static bool ToggleVersionJackpot(bool enable)
    {
      // Returns false only when an exception was caught; the rollback then undoes whichever update
      // had already run.
      bool _result = false;
      using (DB_TRX _db_trx = new Bralavia.Database.DB_TRX())
      {
        try
        {
          DB_ToggleOldJackpots(enable, _db_trx.SqlTransaction);
          DB_ToggleNewJackpots(enable, _db_trx.SqlTransaction);
          // Make it persistent
          _db_trx.Commit();
          _result = true;
        }
        catch (System.Exception e)
        {
          _db_trx.Rollback();
          Log.Exception(e);
        }
      }
      return _result;
    }

    private static void DB_ToggleNewJackpots(bool enable, SqlTransaction sqlTransaction)
    {
      string _query;
      _query = DB_ToggleNewJackpots_Select();
      using (SqlCommand _cmd = new SqlCommand(_query, sqlTransaction.Connection, sqlTransaction))
      {
        _cmd.Parameters.Add("@pEnable", System.Data.SqlDbType.Bit).Value = enable;
        _cmd.ExecuteNonQuery();
      }
    }

    private static void DB_ToggleOldJackpots(bool enable, SqlTransaction sqlTransaction)
    {
      string _query;
      _query = DB_ToggleOldJackpots_Update();
      using (SqlCommand _cmd = new SqlCommand(_query, sqlTransaction.Connection, sqlTransaction))
      {
        _cmd.Parameters.Add("@pEnable", System.Data.SqlDbType.Bit).Value = enable;
        _cmd.ExecuteNonQuery();
      }
    }

    private static string DB_ToggleNewJackpots_Select()
    {
      StringBuilder _query;
      _query = new StringBuilder();
      _query.AppendLine("IF EXISTS(SELECT 1 FROM jackpots_settings WHERE js_enabled<> @pEnable AND @pEnable = 0) ");
      _query.AppendLine("  BEGIN                                                                                 ");
      _query.AppendLine("    UPDATE                                                                              ");
      _query.AppendLine("      jackpots_settings                                                                 ");
      _query.AppendLine("    SET   js_enabled = @pEnable                                                         ");
      _query.AppendLine("    WHERE 1 = 1                                                                         ");
      _query.AppendLine("      AND js_enabled <> @pEnable;                                                       ");
      _query.AppendLine("END                                                                                     ");
      return _query.ToString();
    }

    private static string DB_ToggleOldJackpots_Update()
    {
      StringBuilder _query;
      _query = new StringBuilder();
      _query.AppendLine("IF EXISTS(SELECT 1 FROM site_jackpot_parameters WHERE sjp_enabled = @pEnable AND @pEnable = 1)  ");
      _query.AppendLine("  BEGIN                                                                                         ");
      _query.AppendLine("    UPDATE                                                                                      ");
      _query.AppendLine("      site_jackpot_parameters                                                                   ");
      _query.AppendLine("    SET   sjp_enabled = ~sjp_enabled                                                            ");
      _query.AppendLine("    WHERE 1 = 1                                                                                 ");
      _query.AppendLine("      AND sjp_enabled = @pEnable;                                                               ");
      _query.AppendLine("END                                                                                             ");
      return _query.ToString();
    }

  }
}
