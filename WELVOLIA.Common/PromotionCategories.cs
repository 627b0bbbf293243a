namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.Text;
  using System.Threading;
  using System.Collections.Generic;
  using WELVOLIA.Common;
  using Bralavia.Database;
  using Bralavia.Logger;

  /// <summary>
  /// Cache of the promotion category names by id.
  /// </summary>
  public static class PromotionCategories
  {
    #region Constants
    /// <summary>
    /// Starts unset, so readers block until the first successful load; after that it is never
    /// reset.
    /// </summary>
    static private readonly ManualResetEvent EvValuesAvailable = new ManualResetEvent(false);

    /// <summary>
    /// Milliseconds between refreshes after a successful load.
    /// </summary>
    private const Int32 RefreshPeriod = 120000; // 120 seconds. 2 minutes
    /// <summary>
    /// Milliseconds to wait before retrying after a failed load.
    /// </summary>
    private const Int32 ErrorWaitHint = 10000;

    #endregion Constants

    #region Class Attributes

    private static readonly Dictionary<int, string> _categories = new Dictionary<int, string>();

    #endregion Class Attributes

    #region Properties
    /// <summary>
    /// Gets the Dictionary with the categories
    /// </summary>
    public static Dictionary<Int32, String> Categories
    {
      // A copy is taken under the lock, so a caller that enumerates it does not race with a
      // refresh that clears and refills it.
      get
      {
        EvValuesAvailable.WaitOne();
        lock (_categories)
        {
          return new Dictionary<Int32, String>(_categories);
        }
      }
    } // Categories
    #endregion Properties

    #region Public

    #region Initialize

    /// <summary>
    /// Runs once, when the type is first used, and starts the refresh thread.
    /// </summary>
    static private bool _init = Init();

    private static Boolean Init()
    {
      // Bypass static load for VS-development
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LKS_VC_DEV")) && Process.GetCurrentProcess().ProcessName == "devenv")
      {
        EvValuesAvailable.Set();

        return true;
      }

      // A background thread in an endless loop, so it does not keep the process alive.
      Thread _thr = new Thread(PromotionCategoriesThread);
      _thr.Name = "PromotionCategoriesThread";
      _thr.IsBackground = true;
      _thr.Start();

      return true;
    }

    // Main thread loop
    private static void PromotionCategoriesThread()
    {
      while (true)
      {
        try
        {
          // Polls every 250 ms until the database layer is ready.
          while (!WGDB.Initialized) { Thread.Sleep(250); }

          using (DB_TRX _db_trx = new DB_TRX())
          {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine(" SELECT  PC_CATEGORY_ID, PC_NAME ");
            _sb.AppendLine("   FROM  PROMOTION_CATEGORIES ");
            _sb.AppendLine("  WHERE  PC_LANGUAGE_ID = @pLanguageId ");

            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString()))
            {
              _sql_cmd.Parameters.Add("@pLanguageId", SqlDbType.Int).Value = Resource.LanguageId;

              using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_cmd))
              {
                // Copy rows to Dictionary

                lock (_categories)
                {
                  // Clear and refill happen under one lock, so Value never sees a half-loaded
                  // dictionary. A duplicate PC_CATEGORY_ID makes Add throw, which stops that load
                  // partway and leaves the dictionary partly filled.
                  _categories.Clear();
                  while (_sql_reader.Read())
                  {
                    _categories.Add(_sql_reader.GetInt32(0), _sql_reader.GetString(1));
                  }
                }

                // Set only after a successful load, so if the first load fails, readers keep
                // blocking until a later load succeeds.
                EvValuesAvailable.Set();
              }
            }
          }

          Thread.Sleep(RefreshPeriod);
        }
        catch (Exception ex)
        {
          Log.Exception(ex);

          Thread.Sleep(ErrorWaitHint);
        }
      }
    }

    private static long m_num_read = 0;
    /// <summary>
    /// Returns the name of a promotion category
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static String Value(Int32 id)
    {
      String _value;

      // Can block forever if no load ever succeeds.
      EvValuesAvailable.WaitOne();

      lock (_categories)
      {
        if (!_categories.TryGetValue(id, out _value))
        {
          // An unknown id gives an empty string, not null and not an exception.
          _value = String.Empty;
        }
      }

      Interlocked.Increment(ref m_num_read);

      return _value;
    }

    #endregion Initialize

    #endregion Public
  }
}
