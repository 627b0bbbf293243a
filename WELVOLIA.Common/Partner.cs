/*
 * Keeps an in-memory map of partner ids to display names. A background thread, started during
 * static initialization, reloads the map from the database every two minutes, or ten seconds after
 * a logged error. Each load builds its query from the enabled sources, replaces the map contents
 * under its lock and signals an event. Readers wait on that event before their first access. When
 * the LKS_VC_DEV variable is set and the process is devenv, no thread starts and the map stays
 * empty but readable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public static class Partner
  {
    #region Constants
    private const Int32 REFRESH_PERIOD = 120000;    // 2 min
    private const Int32 ERROR_WAIT_HINT = 10000;    // 10s  
    #endregion

    #region Attributes
    static private ManualResetEvent m_ev_values_available = new ManualResetEvent(false);
    static Dictionary<Int32, String> m_partners = new Dictionary<Int32, String>();
    static private Int64 m_num_read = 0;

    /// <summary>
    /// The field initializer runs Init once when the class is first used, so touching any member
    /// starts the refresh thread.
    /// </summary>
    private static Boolean m_init = Init();
    #endregion

    #region Members
    public static Dictionary<Int32, String> Partners
    {
      get
      {
        // Hands back the shared dictionary itself after the first load; the refresh thread clears
        // and refills this same instance under its lock.
        m_ev_values_available.WaitOne();

        return m_partners;
      }
    }
    #endregion

    #region Private functions
    private static Boolean Init()
    {
      if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("LKS_VC_DEV"))
         && Process.GetCurrentProcess().ProcessName == "devenv")
      {
        m_ev_values_available.Set();

        return true;
      }

      Thread _partner_thread;
      _partner_thread = new Thread(PartnerThread);
      _partner_thread.IsBackground = true;
      _partner_thread.Start();

      return true;
    }

    private static void PartnerThread()
    {
      while (true)
      {
        try
        {
          // Polls every 250 ms until the database layer reports it is initialized, before opening
          // any transaction.
          while (!Bralavia.Database.WGDB.Initialized)
          {
            Thread.Sleep(250);
          }

          StringBuilder _sb;

          using (Bralavia.Database.DB_TRX _db_trx = new Bralavia.Database.DB_TRX(null))
          {
            _sb = new StringBuilder();

            if (WELVOLIA.CommonA.Misc.IsGameGatewayEnabled())
            {
              _sb.AppendLine("SELECT   CAST(PIDS.PID AS INT) AS PARTNER_ID                      ");
              _sb.AppendLine("       , PNAS.PNAME + ' (' + PIDS.PID + ')' AS PARTNER_NAME       ");
              _sb.AppendLine("  FROM                                                            ");
              _sb.AppendLine("     (SELECT   GP_KEY_VALUE AS PID                                ");
              _sb.AppendLine("        FROM   GENERAL_PARAMS                                     ");
              _sb.AppendLine("       WHERE   GP_GROUP_KEY  = 'GameGateway'                      ");
              _sb.AppendLine("         AND   GP_SUBJECT_KEY LIKE 'Provider.%.PartnerId') PIDS   ");
              _sb.AppendLine("  INNER JOIN                                                      ");
              _sb.AppendLine("     (SELECT   GP_KEY_VALUE AS PNAME                              ");
              _sb.AppendLine("             , GP_SUBJECT_KEY AS PNAMEKEY                         ");
              _sb.AppendLine("        FROM   GENERAL_PARAMS                                     ");
              _sb.AppendLine("       WHERE   GP_GROUP_KEY  = 'GameGateway'                      ");
              _sb.AppendLine("         AND   GP_SUBJECT_KEY LIKE 'Provider.%.Name') PNAS        ");
              // Name keys look like Provider.<id>.Name. SUBSTRING from position 10 with length
              // LEN-14 strips the 9-character prefix and the 5-character suffix, e.g.
              // Provider.7.Name (length 15) gives 7.
              _sb.AppendLine("          ON   PIDS.PID = SUBSTRING (PNAS.PNAMEKEY,10,LEN(PNAS.PNAMEKEY) - 14) ");
            }

            if (GeneralParam.GetBoolean("PariPlay", "Enabled", false))
            {
              if (WELVOLIA.CommonA.Misc.IsGameGatewayEnabled())
              {
                // UNION is added only when both sources are enabled; it also drops duplicate rows.
                _sb.AppendLine("            UNION                                               ");
              }
              _sb.AppendLine("-- PariPlay                                                       ");
              // PariPlay always gets partner id 2, with its name read from the PariPlay/Name
              // general parameter.
              _sb.AppendLine("     ( SELECT   2\tAS PARTNER_ID                                   ");
              _sb.AppendLine("              , ( SELECT  GP_KEY_VALUE                            ");
              _sb.AppendLine("                    FROM  GENERAL_PARAMS                          ");
              _sb.AppendLine("                   WHERE  GP_GROUP_KEY\t= 'PariPlay'              ");
              _sb.AppendLine("                     AND  GP_SUBJECT_KEY\t= 'Name'\t )            ");
              _sb.AppendLine("                   AS PARTNER_NAME )                              ");
            }

            if (_sb.Length == 0)
            {
              // With neither source enabled, this query returns no rows with the same columns, so
              // the refresh just clears the map.
              _sb.AppendLine("SELECT CAST(0 AS INT) AS PARTNER_ID, CAST('' AS NVARCHAR(50)) AS PARTNER_NAME WHERE 1 = 0 ");
            }

            _sb.AppendLine("    ORDER BY   PARTNER_ID ASC                                       ");

            using (SqlCommand _cmd = new SqlCommand(_sb.ToString()))
            {
              using (SqlDataReader _reader = _db_trx.ExecuteReader(_cmd))
              {
                lock (m_partners)
                {
                  m_partners.Clear();

                  while (_reader.Read())
                  {
                    // Add throws on a duplicate id, leaving the map partly filled; the outer catch
                    // logs it and retries after ten seconds.
                    m_partners.Add(_reader.GetInt32(0), _reader.GetString(1));
                  }
                }
                // Set after every refresh; only the first call releases waiting readers, and later
                // calls leave the event signalled.
                m_ev_values_available.Set();
              }
            }
          }

          Thread.Sleep(REFRESH_PERIOD);
        }
        catch (Exception _ex)
        {
          Bralavia.Logger.Log.Exception(_ex);
          Thread.Sleep(ERROR_WAIT_HINT);
        }
      }
    }
    #endregion

    #region Public Functions
    public static String Value(Int32 Id)
    {
      String _partner;

      // Blocks until the map has been loaded at least once.
      m_ev_values_available.WaitOne();

      lock (m_partners)
      {
        // An unknown id yields an empty string rather than null.
        if (!m_partners.TryGetValue(Id, out _partner))
        {
          _partner = String.Empty;
        }
      }

      Interlocked.Increment(ref m_num_read);
      return _partner;
    }
    #endregion
  }
}
