namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.Diagnostics;
  using System.Text;
  using System.Threading;

  /// <summary>
  /// Keeps PROMOTIONS CATEGORIES table loaded and updated 
  /// The only method to get the values is the Value(int) method
  /// </summary>
  public static class PromotionCategories
  {
    /// <summary>
    /// Time between partial refreshes in milliseconds
    /// </summary>
    private const int RefreshPeriod = 120 * 1000;

    /// <summary>
    /// Wait time before retry (ms)
    /// </summary>
    private const int ErrorWaitHint = 10 * 1000;

    #region Properties

    /// <summary>
    /// Gets the categories.
    /// </summary>
    /// <value>
    /// The categories.
    /// </value>
    public static Dictionary<Int32, String> Categories
    {
      get
      {
        // Blocks until the loader has filled the dictionary once. A copy is taken under the
        // lock, so callers that enumerate it do not race with a refresh.
        EvValuesAvailable.WaitOne();

        lock (_categories)
        {
          return new Dictionary<Int32, String>(_categories);
        }
      }
    }

    #endregion

    #region Static variables

    private static readonly ManualResetEvent EvValuesAvailable = new ManualResetEvent(false);
    private static readonly Dictionary<Int32, String> _categories = new Dictionary<int, string>();
    /// <summary>
    /// Evaluated during static initialization, so the loader thread starts the first time any
    /// member of this class is touched.
    /// </summary>
    private static Boolean _init = Init();

    #endregion

    #region Private

    /// <summary>
    /// Thread initializer
    /// </summary>
    /// <returns></returns>
    private static Boolean Init()
    {
      // Inside the development environment the loader thread is not started
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LKS_VC_DEV"))
          && Process.GetCurrentProcess().ProcessName == "devenv")
      {
        // Sets the event without loading, so readers never block and always see an empty
        // dictionary.
        EvValuesAvailable.Set();

        return true;
      }

      Thread _thread = new Thread(PromotionCategoriesThread);
      _thread.Name = "PromotionCategoriesThread";
      _thread.IsBackground = true;
      _thread.Start();

      return true;
    }

    /// <summary>
    /// Categories loader
    /// </summary>
    private static void PromotionCategoriesThread()
    {
      // Runs for the life of the process. A failed load is logged and retried after ErrorWaitHint
      // instead of ending the thread.
      while (true)
      {
        try
        {
          // Polls every 250 ms until the database layer is ready, because the query below needs
          // it.
          while (!WGDB.Initialized)
          {
            Thread.Sleep(250);
          }

          using (DB_TRX _db_trx = new DB_TRX())
          {
            StringBuilder _sb;

            _sb = new StringBuilder();
            _sb.AppendLine(" SELECT  PC_CATEGORY_ID, PC_NAME ");
            _sb.AppendLine("   FROM  PROMOTION_CATEGORIES ");

            _sb.AppendLine("  WHERE  PC_LANGUAGE_ID = @pLanguageId ");

            using (SqlCommand _sql_command = new SqlCommand(_sb.ToString()))
            {
              _sql_command.Parameters.Add("@pLanguageId", System.Data.SqlDbType.Int).Value = Resource.LanguageId;

              using (SqlDataReader _db_reader = _db_trx.ExecuteReader(_sql_command))
              {
                // Lock records
                lock (_categories)
                {
                  _categories.Clear();

                  while (_db_reader.Read())
                  {
                    // Add throws on a duplicate category id. The catch then logs it and retries
                    // after 10 s, leaving the dictionary partly filled.
                    _categories.Add(_db_reader.GetInt32(0), _db_reader.GetString(1));
                  }
                } // Unlock records

                // Set after the first successful load and left set afterwards. Later reloads do
                // not make readers wait again.
                EvValuesAvailable.Set();
              }
            }
          }

          Thread.Sleep(RefreshPeriod);
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
          Thread.Sleep(ErrorWaitHint);
        }
      }
    }

    #endregion

    #region public

    /// <summary>
    /// Return a category description by Id
    /// </summary>
    /// <param name="Id">Cateogry Id</param>
    /// <returns>Description or empty string not found</returns>
    public static String Value(Int32 Id)
    {
      String _value;

      // Wait for Cateogry values to be ready
      EvValuesAvailable.WaitOne();

      lock (_categories)
      {
        if (!_categories.TryGetValue(Id, out _value))
        {
          // An unknown id yields an empty string, never null.
          _value = String.Empty;
        }
      } // Unlock records

      Interlocked.Increment(ref m_num_read);

      return _value;
    }

    #endregion

    #region Debug

    private static Int64 m_num_read = 0;

    #endregion
  }
}
