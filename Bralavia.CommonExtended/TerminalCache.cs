//// This file contains the TerminalCache class which represents a cache for terminals data.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Threading;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace Bralavia.CommonExtended
{
  /// <summary>
  /// Static cache of terminal, cashier, provider, vendor and model tables read from the database. A
  /// background thread fills one shared DataSet and swaps in fresh tables under a writer lock. The
  /// public getters first wait for the first load, then take a reader lock and return filtered,
  /// sorted copies. Init must run before any getter, because it creates the DataSet and the lock
  /// that the getters use.
  /// </summary>
  public static class TerminalCache
  {
    /// <summary>
    /// Set on the first Init call before any other work. Later calls therefore return at once, and
    /// that includes calls made after the early return below that skips loading.
    /// </summary>
    public static bool initialized = false;

    /// <summary>
    /// Creates the DataSet and the lock and starts the refresh thread, then returns without waiting
    /// for data. Callers that need data block in WaitFirstCache instead. Always returns true.
    /// </summary>
    public static bool Init()
    {
      if (initialized)
      {
        return true;
      }
      initialized = true;

      // No necesitamos realizar carga de datos alguna
      if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LKS_VC_DEV")) && Process.GetCurrentProcess().ProcessName == "devenv")
      {
        // When that environment variable is set and the process is named devenv, Init returns
        // here. No DataSet, lock or thread is created, so nothing is ever loaded in that process.
        return true;
      }

      // Create de TerminalCache
      terminalCacheDataSet = new DataSet("TerminalCache");
      terminalCacheLock = new ReaderWriterLock();

      // The thread is a background thread, so it does not keep the process alive on shutdown.
      Thread Tr = new Thread(TerminalCacheThread);
      Tr.Name = "TerminalCacheThread";
      Tr.IsBackground = true;
      // The thread starts only after the DataSet and the lock are assigned, because its first pass
      // removes and adds tables under that lock right away.
      Tr.Start();

      return true;
    }

    /// <summary>
    /// Returns the named table itself from the shared DataSet, not a copy as the other getters
    /// make, so the reader lock only guards the lookup. A later refresh removes this object from
    /// the set and adds a new one, which leaves the caller holding the old data. Returns null when
    /// the first load does not finish in time or when no table has that name.
    /// </summary>
    public static DataTable GetTableFromDataSet(string TableName)
    {
      if (!WaitFirstCache())
      {
        return null;
      }
      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        return terminalCacheDataSet.Tables[TableName];
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    #region PUBLIC METHODS

    /// <summary>
    /// Blocks the caller until the refresh thread has put at least one table in the DataSet,
    /// checking once a second. Trace: _cont goes 0, 1, … 60 with a one-second sleep before each
    /// check, so the break comes after the 61st sleep, about 61 seconds in all. Returns true when
    /// tables are present and false on timeout. Once any load has finished, it returns true at
    /// once.
    /// </summary>
    public static bool WaitFirstCache()
    {
      int _cont;
      _cont = 0;

      if (IsTerminalCacheDataSetTablesEmpty())
      {
        // The warning is logged only when the cache is still empty on entry, that is, before the
        // first load has completed.
        Log.Warning("TerminalCache.WaitFirstCache(): Dialog loading may take a while");
      }

      while (IsTerminalCacheDataSetTablesEmpty())
      {
        System.Threading.Thread.Sleep(1000);

        // The sleep comes before the limit check, so even the last round sleeps a full second
        // before giving up.
        if (_cont >= 60)
        {
          break;
        }

        _cont++;
      }

      return !IsTerminalCacheDataSetTablesEmpty();
    } // WaitFirstCache

    /// <summary>
    /// Reads the table count without taking the lock. Any table at all counts as loaded, whichever
    /// ones it is.
    /// </summary>
    public static bool IsTerminalCacheDataSetTablesEmpty()
    {
      return (terminalCacheDataSet.Tables.Count == 0);
    } // IsTerminalCacheDataSetTablesEmpty

    /// <summary>
    /// Reads the table keyed by master id; use the two-argument overload for the table keyed by
    /// terminal id.
    /// </summary>
    public static DataTable GetTerminals(string Where)
    {
      return GetTerminals(Where, false);
    }
    /// <summary>
    /// Applies Where as a DataView row filter to the cached terminals table and returns a new table
    /// of the matching rows, sorted by TLC_BASE_NAME. UseTerminalId picks the TID table, whose
    /// first column holds the terminal id instead of the master id. Where is SQL-like text that
    /// QueryFormat turns into a filter expression first. Returns null when the first load times
    /// out.
    /// </summary>
    public static DataTable GetTerminals(string Where, bool UseTerminalId)
    {
      if (!WaitFirstCache())
      {
        return null;
      }

      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        DataView dv = new DataView(terminalCacheDataSet.Tables[(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS)]);

        // A Where that holds "1 = 2" is treated as always false, and the text never reaches
        // QueryFormat or RowFilter. The check runs on the raw text, so the spacing must match
        // exactly.
        if (Where.Contains("1 = 2"))
        {
          // ToTable copies the view's columns and rows, and Clear then empties the copy, so the
          // caller gets an empty table with the cached columns.
          DataTable dEmpty = dv.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS);
          dEmpty.Clear();
          return dEmpty;
        }

        // Example: "WHERE TE.TE_PROVIDER_ID = 'X' ORDER BY TLC_BASE_NAME" becomes " TE_PROVIDER_ID
        // = 'X' ", which RowFilter accepts.
        Where = QueryFormat(Where);

        dv.RowFilter = Where;
        var dataTable = dv.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS);
        // The sort is set after the filter. ToTable below copies the view's rows in
        // filter-and-sort order, so the returned table is already ordered by base name.
        dv.Sort = "TLC_BASE_NAME";

        // ToTable builds a fresh table, so the caller can change it without touching the cache. It
        // also stays valid after the next refresh swaps the cached table out.
        return dv.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS);
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    public static DataTable GetCashiers(string Where)
    {
      return GetCashiers(Where, false);
    }

    /// <summary>
    /// Same flow as GetTerminals, on the cashier-terminal table. That table also holds cashier
    /// terminals with no matching terminal, and those rows carry the cashier's own id and name in
    /// the first two columns.
    /// </summary>
    public static DataTable GetCashiers(string Where, bool UseTerminalId)
    {
      if (!WaitFirstCache())
      {
        return null;
      }

      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        DataView dv = new DataView(terminalCacheDataSet.Tables[(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS)]);

        // Same "1 = 2" shortcut as in GetTerminals, returning an empty table with the cashier
        // table's columns.
        if (Where.Contains("1 = 2"))
        {
          DataTable dEmpty = dv.ToTable((UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS));
          dEmpty.Clear();
          return dEmpty;
        }

        Where = QueryFormat(Where);

        dv.RowFilter = Where;
        var dataTable = dv.ToTable(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS);
        // Rows are ordered by the base-name column, which is the second column in every cashier query.
        dv.Sort = dv.Table.Columns[1].ColumnName;

        return dv.ToTable(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS);
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    public static DataTable GetFiltersTerminals(string Where)
    {
      return GetFiltersTerminals(Where, false);
    }

    /// <summary>
    /// Builds a two-level list from the table that LoadFilterProvidersTerminals fills: one 'P' row
    /// per provider, followed by that provider's 'T' terminal rows. Two views over the same table
    /// split it by TIPUS. Where narrows only the terminal view, so every provider row is kept even
    /// when none of its terminals pass the filter.
    /// </summary>
    public static DataTable GetFiltersTerminals(string Where, bool UseTerminalId)
    {
      if (!WaitFirstCache())
      {
        return null;
      }

      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // Both views read the same cached table and differ only in the RowFilter set below.
        DataView dvTerminals = new DataView(terminalCacheDataSet.Tables[UseTerminalId ? TABLE_NAME.FILTER_PROVIDERS_TERMINALS_TID : TABLE_NAME.FILTER_PROVIDERS_TERMINALS]);
        DataView dvProviders = new DataView(terminalCacheDataSet.Tables[UseTerminalId ? TABLE_NAME.FILTER_PROVIDERS_TERMINALS_TID : TABLE_NAME.FILTER_PROVIDERS_TERMINALS]);

        dvTerminals.RowFilter = FILTER_TERMINALS;
        dvProviders.RowFilter = FILTER_PROVIDERS;

        Where = QueryFormat(Where);

        // This RowFilter combines the TIPUS filter with Where, so only terminal rows are filtered
        // by Where.
        dvTerminals.RowFilter = String.IsNullOrWhiteSpace(Where) ? FILTER_TERMINALS : FILTER_TERMINALS + " AND (" + Where + ")";
        // The parentheses around Where keep an OR inside it under the TIPUS condition. For
        // example, "A OR B" becomes "TIPUS LIKE 'T' AND (A OR B)". An empty or whitespace Where
        // leaves only the TIPUS filter.
        var _d_terminals = dvTerminals.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS);
        // Merge brings the unfiltered provider rows into the filtered terminal table. Both are
        // copies made by ToTable with the same columns, so the cached table is untouched.
        _d_terminals.Merge(dvProviders.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS), true);

        var _dv = new DataView(_d_terminals);
        // 'P' sorts before 'T', so within each TE_PROVIDER_ID the provider row comes first,
        // followed by its terminals ordered by model and then base name. Example: rows A/T, B/P,
        // A/P, B/T end up as A/P, A/T, B/P, B/T.
        _dv.Sort = "TE_PROVIDER_ID, TIPUS, PM_MODEL, TLC_BASE_NAME";
        var _dt = _dv.ToTable(UseTerminalId ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS);

        return _dt;
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    public static DataTable GetFiltersCashiers(string Where)
    {
      return GetFiltersCashiers(Where, false);
    }

    /// <summary>
    /// Same flow as GetFiltersTerminals, on the cashier filter tables, where cashier terminals with
    /// no matching terminal sit under the provider value 'CASHIER'. The refresh thread adds both
    /// cashier filter tables only outside multisite mode.
    /// </summary>
    public static DataTable GetFiltersCashiers(string Where, bool UseTerminalId)
    {
      if (!WaitFirstCache())
      {
        return null;
      }

      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        DataView dvTerminals = new DataView(terminalCacheDataSet.Tables[UseTerminalId ? TABLE_NAME.FILTER_PROVIDERS_CASHIERS_TID : TABLE_NAME.FILTER_PROVIDERS_CASHIERS]);
        DataView dvProviders = new DataView(terminalCacheDataSet.Tables[UseTerminalId ? TABLE_NAME.FILTER_PROVIDERS_CASHIERS_TID : TABLE_NAME.FILTER_PROVIDERS_CASHIERS]);

        dvTerminals.RowFilter = FILTER_TERMINALS;
        dvProviders.RowFilter = FILTER_PROVIDERS;

        Where = QueryFormat(Where);

        dvTerminals.RowFilter = String.IsNullOrWhiteSpace(Where) ? FILTER_TERMINALS : FILTER_TERMINALS + " AND (" + Where + ")";
        var _d_terminals = dvTerminals.ToTable(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS);
        _d_terminals.Merge(dvProviders.ToTable(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS), true);

        var _dv = new DataView(_d_terminals);
        _dv.Sort = "TE_PROVIDER_ID, TIPUS, PM_MODEL, TLC_BASE_NAME";
        var _dt = _dv.ToTable(UseTerminalId ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS);

        return _dt;
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Multisite version of GetFiltersTerminals, reading MULTISITE_FILTER, which the refresh thread
    /// loads only when IsMultisite is true. That table names its base-name column TE_BASE_NAME, so
    /// the sort uses that name. This version has no TID variant, and its results are named
    /// "TERMINALS".
    /// </summary>
    public static DataTable GetFiltersTerminalsMultisite(string Where)
    {
      if (!WaitFirstCache())
      {
        return null;
      }

      terminalCacheLock.AcquireReaderLock(Timeout.Infinite);
      try
      {
        // This literal must match TABLE_NAME.MULTISITE_FILTER, the name the table is given when it
        // is loaded.
        DataView dvTerminals = new DataView(terminalCacheDataSet.Tables["MULTISITE_FILTER"]);
        DataView dvProviders = new DataView(terminalCacheDataSet.Tables["MULTISITE_FILTER"]);

        dvTerminals.RowFilter = FILTER_TERMINALS;
        dvProviders.RowFilter = FILTER_PROVIDERS;

        Where = QueryFormat(Where);

        dvTerminals.RowFilter = String.IsNullOrWhiteSpace(Where) ? FILTER_TERMINALS : FILTER_TERMINALS + " AND (" + Where + ")";
        var _d_terminals = dvTerminals.ToTable("TERMINALS");
        _d_terminals.Merge(dvProviders.ToTable("TERMINALS"), true);

        var _dv = new DataView(_d_terminals);
        _dv.Sort = "TE_PROVIDER_ID, TIPUS, PM_MODEL, TE_BASE_NAME";
        var _dt = _dv.ToTable("TERMINALS");

        return _dt;
      }
      finally
      {
        terminalCacheLock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Returns the text after startAt, with every occurrence of startAt removed. Returns empty when
    /// text is null or empty, or when startAt is missing.
    /// </summary>
    private static string GetFromOrEmpty(this string text, string startAt = "WHERE")
    {
      if (!string.IsNullOrEmpty(text))
      {
        // Example: "SELECT * FROM T WHERE A = 1" gives " A = 1", keeping the space that followed
        // WHERE.
        int index = text.IndexOf(startAt, StringComparison.Ordinal);
        if (index >= 0)
        { return text.Substring(index).Replace(startAt, ""); }
      }
      return string.Empty;
    }

    /// <summary>
    /// Returns the text before the first stopAt. Because the check is index &gt; 0, text that
    /// starts with stopAt yields empty, the same as when stopAt is missing. Example: "A = 1 ORDER
    /// BY B" gives "A = 1 ". The search is ordinal, so case must match.
    /// </summary>
    private static string GetUntilOrEmpty(this string text, string stopAt = "ORDER BY")
    {
      if (!string.IsNullOrEmpty(text))
      {
        int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);
        if (charLocation > 0)
        { return text.Substring(0, charLocation); }
      }
      return string.Empty;
    }

    /// <summary>
    /// Turns a WHERE fragment, or a whole query, into a DataView filter expression. It keeps the
    /// text after WHERE and cuts it at the first ORDER BY and the first UNION. It then strips the
    /// TE. alias and line breaks, collapses doubled parentheses, and adds one parenthesis when the
    /// counts differ. Matching is ordinal and case-sensitive, so a lowercase where is left in
    /// place.
    /// </summary>
    private static string QueryFormat(this string Where)
    {
      // Each pass keeps only the text after the first WHERE and removes every other WHERE from
      // that remainder. No WHERE is left after a pass, which ends the loop.
      while (Where.Contains("WHERE"))
      {
        Where = GetFromOrEmpty(Where, "WHERE");
      }
      // GetUntilOrEmpty cuts before the first ORDER BY, so the remainder holds none and this loop
      // runs once. When ORDER BY starts the text, the result is empty.
      while (Where.Contains("ORDER BY"))
      {
        Where = GetUntilOrEmpty(Where, "ORDER BY");
      }
      // Everything from the first UNION onward, such as a second SELECT, is dropped, leaving only
      // the first condition block.
      while (Where.Contains("UNION"))
      {
        Where = GetUntilOrEmpty(Where, "UNION");
      }

      // DataView column names carry no table alias, so "TE.TE_STATUS" must become "TE_STATUS".
      // Replace removes every "TE." in the text.
      Where = Where.Replace("TE.", "");
      // The breaks are removed without inserting a space, so each line of Where must carry its own
      // spacing at its ends.
      Where = Where.Replace("\n", "");
      Where = Where.Replace("\r", "");
      // Replace works left to right without overlap, so ")))" becomes "))". Collapsing can change
      // the counts: "(A = 1 AND (B = 2))" becomes "(A = 1 AND (B = 2)", with 2 opening and 1
      // closing, and the code below adds the ")" back at the end.
      Where = Where.Replace(") )", ")");
      Where = Where.Replace("))", ")");
      Where = Where.Replace("( (", "(");
      Where = Where.Replace("((", "(");

      // Splitting on a character gives one more piece than there are separators, so Length - 1
      // counts the parentheses. For "(A) AND (B", '(' gives 3 pieces, so 2, and ')' gives 2
      // pieces, so 1.
      int open = Where.Split(new Char[] { '(' }).Length - 1;
      int close = Where.Split(new Char[] { ')' }).Length - 1;

      // If balanced, return formatted
      if (open == close)
      {
        return Where;
      }

      // If there are more closing parentheses, add an opening one at the start
      if (open < close)
      {
        // One parenthesis is added whatever the size of the difference.
        return '(' + Where;
      }

      // If there are more opening parentheses, add a closing one at the end
      return Where + ')';
    }

    /// <summary>
    /// Read from the general parameters on every call, with false as the default passed in. The
    /// refresh thread therefore picks up a change on its next pass.
    /// </summary>
    private static Boolean IsMultisite()
    {
      return GeneralParam.GetBoolean("MultiSite", "IsCenter", false);
    }


    /// <summary>
    /// Signals the refresh thread to stop waiting and reload now; it does not wait for the reload
    /// to finish. With an AutoResetEvent, several calls made before the thread next waits collapse
    /// into one reload. A call made while a load is running leaves the event set, so the next wait
    /// returns at once.
    /// </summary>
    public static void ForceReload()
    {
      autoResetEvent.Set();
      return;
    }

    #endregion //PUBLIC METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// Endless loop: wait, load every table into new DataTables, then swap them into the shared
    /// DataSet under the writer lock. A failed load skips the swap, so readers keep the previous
    /// tables until a whole pass succeeds.
    /// </summary>
    private static void TerminalCacheThread()
    {
      //Get new datatables
      DataTable DtTerminals = null;
      DataTable DtCashierTerminals = null;
      DataTable DtProviders = null;
      DataTable DtVendors = null;
      DataTable DtProvidersModels = null;
      DataTable DtFilterTerminals = null;
      DataTable DtNullMultisiteFilter = null;
      DataTable DtMultisite = null;
      DataTable DtDtCashiersFilter = null;
      DataTable DtDtTerminalsTid = null;
      DataTable DtDtCashiersTid = null;
      DataTable DtDtFilterTerminalsTid = null;
      DataTable DtDtFilterCashiersTid = null;

      int _wait_time_mls;

      // The first wait is zero, so the first load starts as soon as the thread runs.
      _wait_time_mls = 0;

      while (true)
      {
        // WaitOne returns either when ForceReload sets the event or when the timeout runs out.
        autoResetEvent.WaitOne(_wait_time_mls);
        // Reset to the normal period at the start of each pass; a failed load below lowers it to
        // ERROR_WAIT_HINT. Trace: a failed pass retries after 2000 ms, while a good pass waits
        // 1,800,000 ms.
        _wait_time_mls = REFRESH_PERIOD;

        try
        {
          // TERMINALS    
          if (!LoadTerminals(out DtTerminals, false))
          {
            // continue returns to the wait without touching the DataSet. Tables already loaded in
            // this pass are overwritten when the retry loads them again.
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }
          // Each pair of calls loads the same data twice: once keyed by master id, and once by
          // terminal id for the TID tables.
          if (!LoadTerminals(out DtDtTerminalsTid, true))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }

          // CASHIER TERMINALS
          if (!LoadCashierTerminals(out DtCashierTerminals, false))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }
          if (!LoadCashierTerminals(out DtDtCashiersTid, true))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }

          // PROVIDERS
          if (!LoadProviders(out DtProviders))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }

          // PROVIDER MODELS
          if (!LoadProviderModels(out DtProvidersModels))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }

          // FILTERS TERMINALS
          if (!LoadFilterProvidersTerminals(out DtFilterTerminals, false))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }
          if (!LoadFilterProvidersTerminals(out DtDtFilterTerminalsTid, true))
          {
            _wait_time_mls = ERROR_WAIT_HINT;

            continue;
          }

          // MULTISITE / VENDORS
          if (IsMultisite())
          {  // MULTISITE

             // MULTISITE_FILTER
            if (!LoadMultisiteFilter(out DtMultisite))
            {
              _wait_time_mls = ERROR_WAIT_HINT;

              continue;
            }
            // NULL_MULTISITE_FILTER
            if (!LoadNullMultisiteFilter(out DtNullMultisiteFilter))
            {
              _wait_time_mls = ERROR_WAIT_HINT;

              continue;
            }
          }
          else
          {     // VENDORS

            // VENDORS
            if (!LoadVendors(out DtVendors))
            {
              _wait_time_mls = ERROR_WAIT_HINT;

              continue;
            }

            // FILTERS CASHIERS
            if (!LoadFilterProvidersCashiers(out DtDtCashiersFilter, false))
            {
              _wait_time_mls = ERROR_WAIT_HINT;

              continue;
            }
            if (!LoadFilterProvidersCashiers(out DtDtFilterCashiersTid, true))
            {
              _wait_time_mls = ERROR_WAIT_HINT;

              continue;
            }
          }


          // Replace the current DataSet with the new one
          try
          {
            // Getters holding the reader lock are blocked while the old tables are removed and the
            // new ones added, so they never see a half-replaced set.
            terminalCacheLock.AcquireWriterLock(Timeout.Infinite);

            // Delete from the DataSet
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.TERMINALS) >= 0)
            {
              // Each old table is removed by name before its replacement is added, because a
              // DataSet does not accept two tables with the same name.
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.TERMINALS);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.CASHIER_TERMINALS) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.CASHIER_TERMINALS);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.PROVIDERS) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.PROVIDERS);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.PROVIDER_MODELS) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.PROVIDER_MODELS);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.FILTER_PROVIDERS_TERMINALS) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.FILTER_PROVIDERS_TERMINALS);
            }
            // IsMultisite is read again here, and the mode picks which tables are removed and
            // added. The multisite tables and the vendor tables are swapped only in their own
            // mode.
            if (IsMultisite())
            {  // MULTISITE
              if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.MULTISITE_FILTER) >= 0)
              {
                terminalCacheDataSet.Tables.Remove(TABLE_NAME.MULTISITE_FILTER);
              }
              if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.NULL_MULTISITE_FILTER) >= 0)
              {
                terminalCacheDataSet.Tables.Remove(TABLE_NAME.NULL_MULTISITE_FILTER);
              }
            }
            else
            {         // VENDORS
              if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.VENDORS) >= 0)
              {
                terminalCacheDataSet.Tables.Remove(TABLE_NAME.VENDORS);
              }
              if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.FILTER_PROVIDERS_CASHIERS) >= 0)
              {
                terminalCacheDataSet.Tables.Remove(TABLE_NAME.FILTER_PROVIDERS_CASHIERS);
              }
            }

            // NEW TERMINALS TID
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.TERMINALS_TID) >= 0)
            {
              // The TID tables are removed in every mode.
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.TERMINALS_TID);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.CASHIER_TERMINALS_TID) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.CASHIER_TERMINALS_TID);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.FILTER_PROVIDERS_TERMINALS_TID) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.FILTER_PROVIDERS_TERMINALS_TID);
            }
            if (terminalCacheDataSet.Tables.IndexOf(TABLE_NAME.FILTER_PROVIDERS_CASHIERS_TID) >= 0)
            {
              terminalCacheDataSet.Tables.Remove(TABLE_NAME.FILTER_PROVIDERS_CASHIERS_TID);
            }

            // Add to the DataSet
            terminalCacheDataSet.Tables.Add(DtTerminals);
            terminalCacheDataSet.Tables.Add(DtCashierTerminals);
            terminalCacheDataSet.Tables.Add(DtProviders);
            terminalCacheDataSet.Tables.Add(DtProvidersModels);
            terminalCacheDataSet.Tables.Add(DtFilterTerminals);
            if (IsMultisite())
            {  // MULTISITE
              terminalCacheDataSet.Tables.Add(DtMultisite);
              terminalCacheDataSet.Tables.Add(DtNullMultisiteFilter);
            }
            else
            {     // VENDORS
              terminalCacheDataSet.Tables.Add(DtVendors);
              terminalCacheDataSet.Tables.Add(DtDtCashiersFilter);
              terminalCacheDataSet.Tables.Add(DtDtFilterCashiersTid);
            }
            // Add new
            terminalCacheDataSet.Tables.Add(DtDtTerminalsTid);
            terminalCacheDataSet.Tables.Add(DtDtCashiersTid);
            terminalCacheDataSet.Tables.Add(DtDtFilterTerminalsTid);
          }
          finally
          {
            // Released in finally so that readers are not held off if the swap throws.
            terminalCacheLock.ReleaseWriterLock();
          }
        }
        catch (Exception _ex)
        {
          // Swap errors are logged here. _wait_time_mls still holds REFRESH_PERIOD, so the next
          // attempt waits the full period.
          Bralavia.Logger.Log.Exception(_ex);
        }
      } //While
    } // TerminalCacheThread

    /// <summary>
    /// Picks one of eight SELECT constants by venue mode, multisite mode and use_terminal_id. It
    /// then appends the venue joins, the type filter and the ordering, and fills a table named
    /// TERMINALS or TERMINALS_TID. Returns false, with newTerminals null, when the query fails.
    /// </summary>
    private static bool LoadTerminals(out DataTable newTerminals, Boolean use_terminal_id = false)
    {
      newTerminals = null;

      var stringBuilder = new StringBuilder();

      // Venue mode is on when the Site/Venue.Enabled parameter is true, or when Misc reports both
      // venue mode and gaming-hall mode. The same test is repeated below and in the other loaders,
      // and every copy must agree. The venue SELECTs read AR_VENUE_ID, which only the joins
      // appended under this test supply.
      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        if (use_terminal_id)
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_VENUE_USING_TERMINAL_ID : SELECT_TERMINALS_VENUE_USING_TERMINAL_ID);
        }
        else
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_VENUE : SELECT_TERMINALS_VENUE);
        }
      }
      else
      {
        if (use_terminal_id)
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_USING_TERMINAL_ID : SELECT_TERMINALS_USING_TERMINAL_ID);
        }
        else
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE : SELECT_TERMINALS);
        }
      }

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        // The joins walk from terminal to bank, area and venue. Because they are inner joins,
        // terminals lacking any of these links are left out in venue mode.
        stringBuilder.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = TE_BANK_ID ");
        stringBuilder.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        stringBuilder.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }

      // Each SELECT constant ends with its FROM clause, so the joins, then WHERE, then ORDER BY
      // can be appended in this order.
      stringBuilder.AppendLine(WHERE_TERMINALS);
      stringBuilder.AppendLine(ORDER_BY_TERMINALS);

      return DataBaseFillDataTable(stringBuilder, (use_terminal_id ? TABLE_NAME.TERMINALS_TID : TABLE_NAME.TERMINALS), out newTerminals);
    }

    /// <summary>
    /// Like LoadTerminals, but outside multisite mode the query starts from CASHIER_TERMINALS, so
    /// cashier terminals appear even when they have no terminal. On a multisite centre it reuses
    /// the terminal multisite SELECTs.
    /// </summary>
    private static bool LoadCashierTerminals(out DataTable newCashierTerminals, Boolean use_terminal_id = false)
    {
      newCashierTerminals = null;

      var stringBuilder = new StringBuilder();

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        if (use_terminal_id)
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_VENUE_USING_TERMINAL_ID : SELECT_CASHIER_TERMINALS_VENUE_USING_TERMINAL_ID);
        }
        else
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_VENUE : SELECT_CASHIER_TERMINALS_VENUE);
        }
      }
      else
      {
        if (use_terminal_id)
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE_USING_TERMINAL_ID : SELECT_CASHIER_TERMINALS_USING_TERMINAL_ID);
        }
        else
        {
          stringBuilder.AppendLine(IsMultisite() ? SELECT_TERMINALS_MULTISITE : SELECT_CASHIER_TERMINALS);
        }
      }

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        // ISNULL(TE_BANK_ID, CT_BANK_ID) lets a cashier with no matching terminal join through its
        // own bank.
        stringBuilder.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = ISNULL(TE_BANK_ID,CT_BANK_ID) ");
        stringBuilder.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        stringBuilder.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }

      // TE_TYPE IS NULL keeps cashier rows whose left joins found no terminal; TE_TYPE = '1' alone
      // would drop them.
      stringBuilder.AppendLine(WHERE_CASHIER_TERMINALS);
      // The multisite SELECTs have no CT alias, so they sort by TLC_BASE_NAME. The cashier
      // ordering falls back to CT_NAME when there is no terminal base name.
      stringBuilder.AppendLine(IsMultisite() ? ORDER_BY_TERMINALS : ORDER_BY_CASHIER_TERMINALS);

      return DataBaseFillDataTable(stringBuilder, (use_terminal_id ? TABLE_NAME.CASHIER_TERMINALS_TID : TABLE_NAME.CASHIER_TERMINALS), out newCashierTerminals);
    }

    /// <summary>
    /// Renames PV_ID and PV_NAME to TE_PROV_ID and TE_PROVIDER_ID, the names the terminal tables
    /// use. The inner select gives 'UNKNOWN' a sort key of 0 and every other provider 1, so UNKNOWN
    /// comes first and the rest follow by name.
    /// </summary>
    private static bool LoadProviders(out DataTable newProviders)
    {
      newProviders = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  PV_ID AS TE_PROV_ID               ");
      _sb.AppendLine(",       PV_NAME AS TE_PROVIDER_ID         ");
      _sb.AppendLine("FROM	(SELECT CASE PV_NAME WHEN 'UNKNOWN' ");
      _sb.AppendLine("              THEN 0 ELSE 1 END PV_ORDER  ");
      _sb.AppendLine("            , PV_ID,	PV_NAME             ");
      _sb.AppendLine("			FROM PROVIDERS                      ");
      _sb.AppendLine("			) P                                 ");
      _sb.AppendLine("ORDER BY PV_ORDER, PV_NAME                ");

      return DataBaseFillDataTable(_sb, TABLE_NAME.PROVIDERS, out newProviders);
    }

    /// <summary>
    /// Same pattern for vendors: VEN_ID 0 is listed first, then the rest by name. The columns are
    /// renamed to TE_VEN_ID and TE_VENDOR_ID.
    /// </summary>
    private static bool LoadVendors(out DataTable newVendors)
    {
      newVendors = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  VEN_ID  AS  TE_VEN_ID           ");
      _sb.AppendLine("      , VEN_NAME AS TE_VENDOR_ID        ");
      _sb.AppendLine("FROM	(SELECT CASE VEN_ID WHEN 0 THEN 0 ");
      _sb.AppendLine("								ELSE 1 END VEN_ORDER    ");
      _sb.AppendLine("							, VEN_ID, VEN_NAME        ");
      _sb.AppendLine("				FROM VENDORS                    ");
      _sb.AppendLine("			) V                               ");
      _sb.AppendLine("ORDER BY VEN_ORDER, VEN_NAME            ");

      return DataBaseFillDataTable(_sb, TABLE_NAME.VENDORS, out newVendors);
    }

    private static bool LoadProviderModels(out DataTable newProvidersModels)
    {
      newProvidersModels = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("SELECT  PM_MODEL_ID                     ");
      _sb.AppendLine("      , PM_MODEL                        ");
      _sb.AppendLine("				FROM PROVIDER_MODELS            ");
      _sb.AppendLine("ORDER BY PM_MODEL_ID, PM_MODEL          ");

      return DataBaseFillDataTable(_sb, TABLE_NAME.PROVIDER_MODELS, out newProvidersModels);
    }

    /// <summary>
    /// UNION of two halves with the same column list: 'T' rows, one per type-1 terminal, and 'P'
    /// rows per provider. UNION removes duplicate rows, so each provider's identical 'P' rows
    /// collapse into one. Column names come from the first half.
    /// </summary>
    private static bool LoadFilterProvidersTerminals(out DataTable newFilterProvidersTerminals, Boolean use_terminal_id = false)
    {
      newFilterProvidersTerminals = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT * FROM (                                                       ");
      _sb.AppendLine("   SELECT    'X' AS CHECKED                                            ");
      _sb.AppendLine("           , 'T' AS TIPUS                                              ");
      _sb.AppendLine("           , TE.TE_PROVIDER_ID                                         ");

      // The id column is named TLC_TERMINAL_ID or TLC_MASTER_ID according to use_terminal_id; the
      // provider half puts 0 in that position either way.
      if (use_terminal_id)
      {
        _sb.AppendLine("           , TLC_TERMINAL_ID                                         ");
      }
      else
      {
        _sb.AppendLine("           , TLC_MASTER_ID                                             ");
      }

      _sb.AppendLine("           , TLC_BASE_NAME                                             ");
      _sb.AppendLine("           , TE.TE_FLOOR_ID                                            ");
      _sb.AppendLine("           , pm_model_id                                               ");
      _sb.AppendLine("           , pm_model                                                  ");
      _sb.AppendLine("           , te.te_terminal_type");
      // ar_venue_id is added only in venue mode, and the provider half adds a NULL under the same
      // test. Both halves therefore stay at 12 columns, or 13 in venue mode.
      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("           , ar_venue_id     ");
      }
      _sb.AppendLine("           , te.te_status       ");
      _sb.AppendLine("           , te.te_iso_code     ");
      _sb.AppendLine("           , te.te_type     ");

      _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
      _sb.AppendLine("   INNER JOIN   TERMINALS TE ON TE.TE_TERMINAL_ID = TLC_TERMINAL_ID ");
      _sb.AppendLine("   LEFT JOIN   provider_models ON pm_model_id = TE.TE_MODEL_ID ");

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = TE_BANK_ID ");
        _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }

      _sb.AppendLine("   WHERE TE.TE_TYPE = 1  ");
      _sb.AppendLine("   UNION");
      _sb.AppendLine("   SELECT    'X' AS CHECKED                          ");
      _sb.AppendLine("           , 'P' AS TIPUS                            ");
      _sb.AppendLine("           , TE.TE_PROVIDER_ID                        ");
      // In a provider row the id is 0 and the base-name position holds the provider id, so a 'P'
      // row shows the provider as its name.
      _sb.AppendLine("           , 0                                     ");
      _sb.AppendLine("           , TE.TE_PROVIDER_ID                        ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");

      // This NULL matches ar_venue_id in the terminal half. The two tests must stay identical,
      // because SQL Server rejects a UNION whose halves differ in column count.
      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("           , NULL                                    ");
      }

      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");

      _sb.AppendLine("   FROM   TERMINALS_LAST_CHANGED ");
      _sb.AppendLine("   INNER JOIN   TERMINALS TE ON TE.TE_TERMINAL_ID = TLC_TERMINAL_ID ");

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = TE_BANK_ID ");
        _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }

      // The provider half has the same type-1 filter, so providers whose terminals are all of
      // other types get no 'P' row.
      _sb.AppendLine("   WHERE TE.TE_TYPE = 1  ");
      // ISNULL(PM_MODEL,'') sorts rows without a model as the empty string. The getters sort the
      // rows again after merging.
      _sb.AppendLine(") X ORDER BY TE_PROVIDER_ID, TIPUS, ISNULL(PM_MODEL,''), TLC_BASE_NAME ");

      return DataBaseFillDataTable(_sb, (use_terminal_id ? TABLE_NAME.FILTER_PROVIDERS_TERMINALS_TID : TABLE_NAME.FILTER_PROVIDERS_TERMINALS), out newFilterProvidersTerminals);
    }

    /// <summary>
    /// Cashier version of the provider filter. Each cashier terminal is matched to a terminal by
    /// external id (TE1), or else by base name (TE2), and then through TERMINALS_LAST_CHANGED to
    /// the current terminal row TE. Cashiers with no match keep their own id, name and floor, and
    /// are placed under provider 'CASHIER'.
    /// </summary>
    private static bool LoadFilterProvidersCashiers(out DataTable newFilterProvidersCashiers, Boolean use_terminal_id = false)
    {
      newFilterProvidersCashiers = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT * FROM (                                                       ");
      _sb.AppendLine("   SELECT    'X' AS CHECKED                                            ");
      _sb.AppendLine("           , 'T' AS TIPUS                                              ");
      _sb.AppendLine("           , ISNULL(TE.TE_PROVIDER_ID, 'CASHIER') TE_PROVIDER_ID       ");

      if (use_terminal_id)
      {
        _sb.AppendLine("           , ISNULL(TLC_TERMINAL_ID, CT.CT_CASHIER_ID) TLC_TERMINAL_ID     ");
      }
      else
      {
        _sb.AppendLine("           , ISNULL(TLC_MASTER_ID, CT.CT_CASHIER_ID) TLC_MASTER_ID     ");
      }

      _sb.AppendLine("           , ISNULL(CT.CT_NAME, TE.TE_EXTERNAL_ID) TLC_BASE_NAME       ");
      _sb.AppendLine("           , ISNULL(TE.TE_FLOOR_ID, CT_FLOOR_ID) TE_FLOOR_ID           ");
      _sb.AppendLine("           , pm_model_id                                               ");
      _sb.AppendLine("           , pm_model                                                  ");
      _sb.AppendLine("           , te.te_terminal_type");
      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("           , ar_venue_id     ");
      }
      _sb.AppendLine("           , te.te_status       ");
      _sb.AppendLine("           , te.te_iso_code     ");
      _sb.AppendLine("           , te.te_type     ");

      _sb.AppendLine("   FROM   CASHIER_TERMINALS CT");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE1 ON CT.CT_NAME = TE1.TE_EXTERNAL_ID ");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE2 ON CT.CT_NAME = TE2.TE_BASE_NAME ");
      // ISNULL prefers the external-id match; the base-name match is used only when no terminal
      // has CT_NAME as its external id.
      _sb.AppendLine("   LEFT JOIN   TERMINALS_LAST_CHANGED TLC ON TLC.TLC_BASE_NAME = ISNULL(TE1.TE_BASE_NAME, TE2.TE_BASE_NAME) ");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE ON TLC.TLC_TERMINAL_ID = TE.TE_TERMINAL_ID ");
      _sb.AppendLine("   LEFT JOIN   provider_models ON pm_model_id = TE.TE_MODEL_ID ");

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = ISNULL(TE.TE_BANK_ID,CT_BANK_ID) ");
        _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }
      // Unmatched cashiers get a NULL TE_TYPE from the left joins, and the IS NULL arm keeps them.
      _sb.AppendLine("   WHERE (TE.TE_TYPE = 1 OR TE.TE_TYPE IS NULL)  ");
      _sb.AppendLine("   UNION");
      _sb.AppendLine("   SELECT    'X' AS CHECKED                          ");
      _sb.AppendLine("           , 'P' AS TIPUS                            ");
      // Every unmatched cashier maps to 'CASHIER', so after UNION there is a single 'CASHIER'
      // provider row.
      _sb.AppendLine("           , ISNULL(TE.TE_PROVIDER_ID, 'CASHIER')     ");
      _sb.AppendLine("           , 0                                     ");
      _sb.AppendLine("           , ISNULL(TE.TE_PROVIDER_ID, 'CASHIER')     ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("           , NULL                                    ");
      }

      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");
      _sb.AppendLine("           , NULL                                    ");

      _sb.AppendLine("   FROM   CASHIER_TERMINALS CT");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE1 ON CT.CT_NAME = TE1.TE_EXTERNAL_ID ");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE2 ON CT.CT_NAME = TE2.TE_BASE_NAME ");
      _sb.AppendLine("   LEFT JOIN   TERMINALS_LAST_CHANGED TLC ON TLC.TLC_BASE_NAME = ISNULL(TE1.TE_BASE_NAME, TE2.TE_BASE_NAME) ");
      _sb.AppendLine("   LEFT JOIN   TERMINALS TE ON TLC.TLC_TERMINAL_ID = TE.TE_TERMINAL_ID ");

      if (WELVOLIA.Common.GeneralParam.GetBoolean("Site", "Venue.Enabled", false) || (WELVOLIA.Common.Misc.IsInVenueMode() && WELVOLIA.Common.Misc.IsGamingHallMode()))
      {
        _sb.AppendLine("   INNER JOIN BANKS BK ON BK.BK_BANK_ID = ISNULL(TE.TE_BANK_ID,CT_BANK_ID) ");
        _sb.AppendLine("   INNER JOIN AREAS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID ");
        _sb.AppendLine("   INNER JOIN VENUES VE ON VE.VE_VENUE_ID = AR.AR_VENUE_ID ");
      }
      _sb.AppendLine("   WHERE (TE.TE_TYPE = 1 OR TE.TE_TYPE IS NULL)  ");
      _sb.AppendLine(") X ORDER BY TE_PROVIDER_ID, TIPUS, ISNULL(PM_MODEL,''), TLC_BASE_NAME ");

      return DataBaseFillDataTable(_sb, (use_terminal_id ? TABLE_NAME.FILTER_PROVIDERS_CASHIERS_TID : TABLE_NAME.FILTER_PROVIDERS_CASHIERS), out newFilterProvidersCashiers);
    }

    /// <summary>
    /// Multisite filter, read straight from TERMINALS instead of TERMINALS_LAST_CHANGED, with
    /// te_site_id added. Its ids are TE_TERMINAL_ID and its name column is TE_BASE_NAME. Both
    /// halves have 13 columns.
    /// </summary>
    private static bool LoadMultisiteFilter(out DataTable newNullMultisiteFilter)
    {
      newNullMultisiteFilter = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT * FROM (             ");
      _sb.AppendLine("   SELECT    'X' AS CHECKED  ");
      _sb.AppendLine("           , 'T' AS TIPUS    ");
      _sb.AppendLine("           , TE_PROVIDER_ID  ");
      _sb.AppendLine("           , TE_TERMINAL_ID  ");
      _sb.AppendLine("           , TE_BASE_NAME    ");
      _sb.AppendLine("           , TE_FLOOR_ID     ");
      _sb.AppendLine("           , pm_model_id     ");
      _sb.AppendLine("           , pm_model        ");
      _sb.AppendLine("           , te_type        ");
      _sb.AppendLine("           , te_terminal_type");
      _sb.AppendLine("           , te_status       ");
      _sb.AppendLine("           , te_iso_code     ");
      _sb.AppendLine("           , te_site_id     ");
      _sb.AppendLine("   FROM   TERMINALS          ");
      _sb.AppendLine("   LEFT JOIN   provider_models ON pm_model_id = TE_MODEL_ID ");
      _sb.AppendLine("   WHERE  TE_TYPE = 1 ");
      _sb.AppendLine("   UNION                     ");
      _sb.AppendLine("   SELECT    'X' AS CHECKED  ");
      _sb.AppendLine("           , 'P' AS TIPUS    ");
      _sb.AppendLine("           , TE_PROVIDER_ID  ");
      _sb.AppendLine("           , 0               ");
      _sb.AppendLine("           , TE_PROVIDER_ID  ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("           , NULL            ");
      _sb.AppendLine("    FROM   TERMINALS         ");
      _sb.AppendLine("   WHERE  TE_TYPE = 1 ");
      _sb.AppendLine(" ) X ORDER BY TE_PROVIDER_ID, TIPUS, ISNULL(PM_MODEL,''), TE_BASE_NAME ");

      return DataBaseFillDataTable(_sb, TABLE_NAME.MULTISITE_FILTER, out newNullMultisiteFilter);
    }

    /// <summary>
    /// Builds a single 'P' row with a NULL provider id from a SELECT with no FROM clause, and
    /// stores it as NULL_MULTISITE_FILTER. Only CHECKED, TIPUS and TE_PROVIDER_ID are named; the
    /// other three columns are unnamed.
    /// </summary>
    private static bool LoadNullMultisiteFilter(out DataTable newNullMultisiteFilter)
    {
      newNullMultisiteFilter = null;

      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT   'X' AS CHECKED     ");
      _sb.AppendLine(" , 'P' AS TIPUS              ");
      _sb.AppendLine(" , NULL TE_PROVIDER_ID       ");
      _sb.AppendLine(" , NULL                      ");
      _sb.AppendLine(" , NULL                      ");
      _sb.AppendLine(" , NULL                      ");

      return DataBaseFillDataTable(_sb, TABLE_NAME.NULL_MULTISITE_FILTER, out newNullMultisiteFilter);
    }

    /// <summary>
    /// Runs the built query and fills a new DataTable named tableName. Returns true on success. On
    /// any exception it logs, returns false and leaves newDataTable null, which makes the refresh
    /// thread retry after ERROR_WAIT_HINT.
    /// </summary>
    private static Boolean DataBaseFillDataTable(StringBuilder stringBuilder, String tableName, out DataTable newDataTable)
    {
      newDataTable = null;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(stringBuilder.ToString()))
          {
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_command))
            {
              // The table is named before filling, because the swap and the getters find each
              // table by this name.
              newDataTable = new DataTable { TableName = tableName };

              _db_trx.Fill(_sql_da, newDataTable);

              return true;
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        // SQL errors are logged as a warning with the error number; other exceptions go through
        // Log.Exception.
        Bralavia.Logger.Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        return false;
      }
      catch (Exception _ex)
      {
        Bralavia.Logger.Log.Exception(_ex);
        return false;
      }
    }



    #endregion // PRIVATE METHODS                                          

    #region MEMBERS

    /// <summary>
    /// Starts unsignaled, so each wait in the refresh thread times out unless ForceReload has set
    /// the event.
    /// </summary>
    private static AutoResetEvent autoResetEvent = new AutoResetEvent(false);

    // Casino Data Set and Lock
    private static DataSet terminalCacheDataSet;
    /// <summary>
    /// Many getters may hold the reader lock at once; the refresh thread takes the writer lock only
    /// for the swap. Both this lock and the DataSet are created in Init.
    /// </summary>
    private static ReaderWriterLock terminalCacheLock;

    #endregion // MEMBERS

    #region SQL

    /// <summary>
    /// The wait after every pass that is not ended by a failed load.
    /// </summary>
    private const Int32 REFRESH_PERIOD = 1800000;     // 30 min
    /// <summary>
    /// The wait after a failed load before the whole pass is retried.
    /// </summary>
    private const Int32 ERROR_WAIT_HINT = 2000;       // 2 seg

    // TERMINALS

    private const String SELECT_TERMINALS =
        "SELECT TE_MASTER_ID, "+
        "       TLC_BASE_NAME, "+
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE,  "+
        "       TE_MODEL_ID, "+
        "       TE_VEN_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, "+
        "       TE_TYPE "+ // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED "+
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID ";
    /// <summary>
    /// Starts from CASHIER_TERMINALS with left joins, so every cashier terminal yields a row.
    /// ISNULL falls back to the cashier's own id and name when no terminal matches. The first two
    /// columns are unnamed expressions, which is why GetCashiers sorts by column position.
    /// </summary>
    private const String SELECT_CASHIER_TERMINALS =
        "SELECT ISNULL(TE_MASTER_ID, CT.CT_CASHIER_ID), " +
        "       ISNULL(TLC_BASE_NAME,CT_NAME), "+
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE, "+
        "       TE_MODEL_ID, "+
        "       TE_VEN_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM CASHIER_TERMINALS CT "+
        "  LEFT JOIN TERMINALS_LAST_CHANGED TLC " +
        "    ON TLC.TLC_BASE_NAME = CT.CT_NAME "+
        "  LEFT JOIN TERMINALS T ON T.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID "; // LEFT JOIN because we need CT even if it does not exist in TERMINALS_LAST_CHANGED
    /// <summary>
    /// Builds a text id from the master id and the site id, so master 15 on site 3 gives "15#3".
    /// The same master id on two sites therefore stays distinct, and the join also matches on site
    /// id.
    /// </summary>
    private const String SELECT_TERMINALS_MULTISITE =
        "SELECT CAST(TE_MASTER_ID AS VARCHAR(10)) +'#'+ CAST(TE_SITE_ID AS VARCHAR(10)), " +
        "       TLC_BASE_NAME,  "+
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE, "+
        "       TE_SITE_ID,  "+
        "       TE_MODEL_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED "+
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID AND TLC_SITE_ID = TE_SITE_ID ";    
    /// <summary>
    /// Same columns as SELECT_TERMINALS plus AR_VENUE_ID, which relies on the venue joins that
    /// LoadTerminals appends after this text.
    /// </summary>
    private const String SELECT_TERMINALS_VENUE =
        "SELECT TE_MASTER_ID, " +
        "       TLC_BASE_NAME, "+
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE, "+
        "       AR_VENUE_ID, "+
        "       TE_MODEL_ID, "+
        "       TE_VEN_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID ";
    private const String SELECT_CASHIER_TERMINALS_VENUE =
        "SELECT ISNULL(TE_MASTER_ID, CT.CT_CASHIER_ID), " +
        "       ISNULL(TLC_BASE_NAME,CT_NAME), "+
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE, "+
        "       AR_VENUE_ID, "+
        "       TE_MODEL_ID, "+
        "       TE_VEN_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM CASHIER_TERMINALS CT " +
        "  LEFT JOIN TERMINALS_LAST_CHANGED TLC " +
        "    ON TLC.TLC_BASE_NAME = CT.CT_NAME " +
        "  LEFT JOIN TERMINALS T ON T.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID "; // LEFT JOIN because we need CT even if it does not exist in TERMINALS_LAST_CHANGED
    private const String SELECT_TERMINALS_MULTISITE_VENUE =
        "SELECT CAST(TE_MASTER_ID AS VARCHAR(10)) +'#'+ CAST(TE_SITE_ID AS VARCHAR(10)), "+
        "       TLC_BASE_NAME,  " +
        "       TE_TERMINAL_TYPE, "+
        "       TE_STATUS, "+
        "       TE_ISO_CODE, "+
        "       TE_SITE_ID, "+
        "       TE_MODEL_ID, "+
        "       TE_PROV_ID, "+
        "       TE_PROVIDER_ID, "+
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID AND TLC_SITE_ID = TE_SITE_ID ";
    /// <summary>
    /// Same as SELECT_TERMINALS, but the first column is TE_TERMINAL_ID, for the TID tables.
    /// </summary>
    private const String SELECT_TERMINALS_USING_TERMINAL_ID =
        "SELECT TE_TERMINAL_ID, " +
        "       TLC_BASE_NAME, " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE,  " +
        "       TE_MODEL_ID, " +
        "       TE_VEN_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID ";
    private const String SELECT_CASHIER_TERMINALS_USING_TERMINAL_ID =
        "SELECT ISNULL(TE_TERMINAL_ID, CT.CT_CASHIER_ID), " +
        "       ISNULL(TLC_BASE_NAME,CT_NAME), " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE, " +
        "       TE_MODEL_ID, " +
        "       TE_VEN_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM CASHIER_TERMINALS CT " +
        "  LEFT JOIN TERMINALS_LAST_CHANGED TLC " +
        "    ON TLC.TLC_BASE_NAME = CT.CT_NAME " +
        "  LEFT JOIN TERMINALS T ON T.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID "; // LEFT JOIN because we need CT even if it does not exist in TERMINALS_LAST_CHANGED
    private const String SELECT_TERMINALS_MULTISITE_USING_TERMINAL_ID =
        "SELECT CAST(TE_TERMINAL_ID AS VARCHAR(10)) +'#'+ CAST(TE_SITE_ID AS VARCHAR(10)), " +
        "       TLC_BASE_NAME,  " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE, " +
        "       TE_SITE_ID,  " +
        "       TE_MODEL_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID AND TLC_SITE_ID = TE_SITE_ID ";
    private const String SELECT_TERMINALS_VENUE_USING_TERMINAL_ID =
        "SELECT TE_TERMINAL_ID, " +
        "       TLC_BASE_NAME, " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE, " +
        "       AR_VENUE_ID, " +
        "       TE_MODEL_ID, " +
        "       TE_VEN_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID ";
    private const String SELECT_CASHIER_TERMINALS_VENUE_USING_TERMINAL_ID = 
        "SELECT ISNULL(TE_TERMINAL_ID, CT.CT_CASHIER_ID), " +
        "       ISNULL(TLC_BASE_NAME,CT_NAME), " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE, " +
        "       AR_VENUE_ID, " +
        "       TE_MODEL_ID, " +
        "       TE_VEN_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM CASHIER_TERMINALS CT " +
        "  LEFT JOIN TERMINALS_LAST_CHANGED TLC " +
        "    ON TLC.TLC_BASE_NAME = CT.CT_NAME " +
        "  LEFT JOIN TERMINALS T ON T.TE_TERMINAL_ID = TLC.TLC_TERMINAL_ID "; // LEFT JOIN because we need CT even if it does not exist in TERMINALS_LAST_CHANGED
    private const String SELECT_TERMINALS_MULTISITE_VENUE_USING_TERMINAL_ID =
        "SELECT CAST(TE_TERMINAL_ID AS VARCHAR(10)) +'#'+ CAST(TE_SITE_ID AS VARCHAR(10)), " +
        "       TLC_BASE_NAME,  " +
        "       TE_TERMINAL_TYPE, " +
        "       TE_STATUS, " +
        "       TE_ISO_CODE, " +
        "       TE_SITE_ID, " +
        "       TE_MODEL_ID, " +
        "       TE_PROV_ID, " +
        "       TE_PROVIDER_ID, " +
        "       TE_EXTERNAL_ID, " +
        "       TE_TYPE " + // For AC type should map terminal
        "  FROM TERMINALS_LAST_CHANGED " +
        " INNER JOIN TERMINALS ON TE_TERMINAL_ID = TLC_TERMINAL_ID AND TLC_SITE_ID = TE_SITE_ID ";

    /// <summary>
    /// TE_TYPE is compared with the text '1'.
    /// </summary>
    private const String WHERE_TERMINALS = " WHERE TE_TYPE = '1' ";
    private const String WHERE_CASHIER_TERMINALS = " WHERE (TE_TYPE = '1' OR TE_TYPE IS NULL) ";
    private const String ORDER_BY_TERMINALS = " ORDER BY TLC_BASE_NAME";
    /// <summary>
    /// Orders by the same expression the cashier SELECTs use as their second column.
    /// </summary>
    private const String ORDER_BY_CASHIER_TERMINALS = " ORDER BY ISNULL(TLC_BASE_NAME,CT_NAME)";

    /// <summary>
    /// In a DataView filter, LIKE with no wildcard matches only the exact value, so these pick rows
    /// whose TIPUS is 'T' or 'P'.
    /// </summary>
    private const String FILTER_TERMINALS = "TIPUS LIKE 'T'";
    private const String FILTER_PROVIDERS = "TIPUS LIKE 'P'";
    //------------------------------------------------ 
    //
    //                                 Terminals
    //                             +-------------------+
    //                             | TE_PROVIDER_ID    |
    //                             | TE_TERMINAL_ID    |
    //                             | TE_BASE_NAME      |
    //                             | TE_FLOOR_ID       |
    //                  +----------| PM_MODEL_ID       |
    //                  |          | PM_MODEL          |
    //                  |          | TIPUS = 'T'       |
    //                  |          +-------------------+
    //                  |
    //                  |
    //    Filter ---------
    //                  |
    //                  |
    //      Providers ---
    //
    //                  |
    //                  | 
    //                  |          +-------------------+
    //                  |          | PROVIDER_ID       |
    //                  | (UNION)  | 0                 |
    //                  |          | PROVIDER_ID       |
    //                  |          | NULL              |
    //                  |          | NULL              |
    //                  +----------| NULL              |
    //                             | NULL              |
    //                             | NULL              |
    //                             | TIPUS = 'P'       |
    //                             +-------------------+
    //                             
    // 
    //------------------------------------------------

    #endregion // SQL

    public static class TABLE_NAME
    {
      /// <summary>
      /// These names are set as the DataTable names when tables are loaded and used as keys when
      /// they are looked up, so a change must hold on both sides.
      /// </summary>
      public const String TERMINALS = "TERMINALS";
      public const String CASHIER_TERMINALS = "CASHIER_TERMINALS";
      public const String PROVIDERS = "PROVIDERS";
      public const String VENDORS = "VENDORS";
      public const String PROVIDER_MODELS = "PROVIDER_MODELS";
      public const String FILTER_PROVIDERS_TERMINALS = "FILTER_PROVIDERS_TERMINALS";
      public const String FILTER_PROVIDERS_CASHIERS = "FILTER_PROVIDERS_CASHIERS";
      public const String MULTISITE_FILTER = "MULTISITE_FILTER";
      public const String NULL_MULTISITE_FILTER = "NULL_MULTISITE_FILTER";

      /// <summary>
      /// The TID names hold the same data as their counterparts, keyed by terminal id instead of
      /// master id.
      /// </summary>
      public const String TERMINALS_TID = "TERMINALS_TID";
      public const String CASHIER_TERMINALS_TID = "CASHIER_TERMINALS_TID";
      public const String FILTER_PROVIDERS_TERMINALS_TID = "FILTER_PROVIDERS_TERMINALS_TID";
      public const String FILTER_PROVIDERS_CASHIERS_TID = "FILTER_PROVIDERS_CASHIERS_TID";
    }
  }
}
