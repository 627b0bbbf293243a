/*
 * Keeps a process-wide cache of per-operation voucher settings (generate, reprint, copies,
 * title/content question, category) read from OPERATION_VOUCHER_PARAMETERS.
 * LoadOperationVoucherParameters rebuilds the set through OperationVoucherDictionary.Create,
 * compares it with the cache and swaps it in under the writer lock only when something differs,
 * then signals the data-available event. Readers (GetParameters, its Get* wrappers and
 * GetDictionary) block on that event until a load with LoadData set to true has succeeded, then
 * read under the reader lock. GetParameters also applies the global Cashier.Voucher switches on
 * top of the stored row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common;


namespace WELVOLIA.CommonA
{
  public class OperationVoucherParams : WELVOLIA.Common.OperationVoucherParams
  {
    #region ATTRIBUTES

    /// <summary>
    /// Replaced as a whole by LoadOperationVoucherParameters under the writer lock, never edited in
    /// place; readers only touch it under the reader lock.
    /// </summary>
    private static Dictionary<OperationCode, VoucherParameters> m_operation_voucher_params = new Dictionary<OperationCode, VoucherParameters>();
    /// <summary>
    /// Manual-reset and initially unsignaled; it is set after each successful load, and nothing in
    /// this class resets it, so once set, readers no longer wait.
    /// </summary>
    private static ManualResetEvent m_ev_data_available = new ManualResetEvent(false);
    /// <summary>
    /// Every acquire here passes -1, meaning wait without timeout.
    /// </summary>
    private static ReaderWriterLock m_rw_lock = new ReaderWriterLock();
    /// <summary>
    /// Gate for loading: while false, LoadOperationVoucherParameters returns true without reading
    /// anything or signaling readers.
    /// </summary>
    private static Boolean m_load_data = false;

    /// <summary>
    /// Operation that are not available in Cashless Mode
    /// </summary>
    private static OperationCode[] m_oc_not_in_cashless = new OperationCode[] { OperationCode.CASH_REQUEST_TO_TERMINAL };

    /// <summary>
    /// Operation that are not available in Tito Mode
    /// </summary>
    private static OperationCode[] m_oc_not_in_tito = new OperationCode[] { };

    #endregion

    #region PROPERTIES

    public static Boolean LoadData
    {
      get
      {
        return m_load_data;
      }
      set
      {
        m_load_data = value;
      }
    }

    #region CLASS ATTRIBUTES

    public class OperationVoucherDictionary : Dictionary<OperationCode, VoucherParameters>
    {
      /// <summary>
      /// Opens its own transaction for the query; any exception, including from the transaction
      /// setup, results in null.
      /// </summary>
      public static OperationVoucherDictionary Create(Dictionary<OperationCode, String> descriptions)
      {
        try
        {
          using (DB_TRX _trx = new DB_TRX())
          {
            return Create(_trx.SqlTransaction, descriptions);
          }
        }
        catch
        {
          return null;
        }
      }

      /// <summary>
      /// Passing null descriptions keeps every enabled row, each with an empty description.
      /// </summary>
      public static OperationVoucherDictionary Create()
      {
        return Create(null);
      }

      /// <summary>
      /// Returns an empty string when gaming-hall mode is on; otherwise an AND ... NOT IN clause
      /// listing five gaming-hall codes as integers, meant to be appended after the WHERE of the
      /// query in Create.
      /// </summary>
      public static String ExcludeOpCodeGamingHall()
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        if (!Misc.IsGamingHallModeEnabled())
        {
          _sb.Append(String.Format("AND OVP_OPERATION_CODE NOT IN ({0},", (Int32)OperationCode.GAMING_HALL_CASH_IN));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.GAMING_HALL_CASH_IN_COMMISSION));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.EXTERNAL_CASH_REQUEST));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.NON_MOVEMENT_SALE));
          _sb.Append(String.Format("                               {0}) ", (Int32)OperationCode.NON_MOVEMENT_SALE_REVERT));
        }

        return _sb.ToString();
      }

      /// <summary>
      /// Same pattern as the gaming-hall filter: empty when open/close loop is enabled, otherwise a
      /// NOT IN clause for the seven C2GO codes.
      /// </summary>
      public static String ExcludeOpCodeC2GO()
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        if (!WELVOLIA.Common.Misc.IsOpenCloseLoopEnabled())
        {
          _sb.Append(String.Format("AND OVP_OPERATION_CODE NOT IN ({0}", (Int32)OperationCode.C2GO_CASH_OUT));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_CASH_IN));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_SELL));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_SELL_REVERT));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_PRIZE_PAYOUT));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_PRIZE_COUPON));
          _sb.Append(String.Format("                              ,{0}) ", (Int32)OperationCode.C2GO_PLAY));
        }

        return _sb.ToString();
      }

      /// <summary>
      /// Cashless and Mico2 modes use the cashless exclusion list, which holds one code; other
      /// modes use the TITO list, which is empty and so yields "". Example: in cashless mode the
      /// result is "AND OVP_OPERATION_CODE NOT IN (n)" with n the integer value of
      /// CASH_REQUEST_TO_TERMINAL.
      /// </summary>
      public static String ExcludeOpCodeByMode()
      {
        OperationCode[] _arr_operations_not_allowed;
        String[] _arr_operations_not_allowed_by_mode;
        StringBuilder _sb;

        _arr_operations_not_allowed = null;

        if (Misc.IsCashlessMode() || Misc.IsMico2Mode())
        {
          _arr_operations_not_allowed = m_oc_not_in_cashless;
        }
        else
        {
          _arr_operations_not_allowed = m_oc_not_in_tito;
        }

        if (_arr_operations_not_allowed.Length == 0)
        {
          return "";
        }

        _arr_operations_not_allowed_by_mode = Array.ConvertAll(_arr_operations_not_allowed, operation_code => ((Int32)operation_code).ToString());

        _sb = new StringBuilder();
        _sb.Append("AND OVP_OPERATION_CODE NOT IN (");
        _sb.Append(String.Join(",", _arr_operations_not_allowed_by_mode));
        _sb.Append(")");

        return _sb.ToString();
      }

      /// <summary>
      /// Builds a fresh dictionary from enabled rows, ordered by category then code; any exception
      /// during the query is swallowed and null is returned.
      /// </summary>
      public static OperationVoucherDictionary Create(SqlTransaction Trx, Dictionary<OperationCode, String> descriptions)
      {
        OperationVoucherDictionary _dic;
        Boolean _print_title;
        Boolean _print_content;
        string _description;

        try
        {
          _dic = new OperationVoucherDictionary();

          // On a multisite center no query runs: the result holds only a NOT_SET entry with the
          // same defaults GetParameters falls back to.
          if (GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
          {
            _dic.Add(OperationCode.NOT_SET, new VoucherParameters(true, true, 1, false, true, String.Empty, VOUCHER_CATEGORY.GENERAL));

            return _dic;
          }

          using (SqlCommand _sql_cmd = new SqlCommand("", Trx.Connection, Trx))
          {
            StringBuilder _sql_sb;
            String _sql_str;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine(" SELECT   OVP_OPERATION_CODE                         ");
            _sql_sb.AppendLine("        , OVP_GENERATE                               ");
            _sql_sb.AppendLine("        , OVP_REPRINT                                ");
            _sql_sb.AppendLine("        , OVP_PRINT_COPY                             ");
            _sql_sb.AppendLine("        , OVP_QUESTION                               ");
            _sql_sb.AppendLine("        , OVP_CATEGORY                               ");
            _sql_sb.AppendLine("   FROM   OPERATION_VOUCHER_PARAMETERS               ");
            _sql_sb.AppendLine("  WHERE   OVP_ENABLED = 1                            ");
            // Each filter adds either an empty line or an AND clause, so the WHERE stays valid
            // whichever modes are active.
            _sql_sb.AppendLine(ExcludeOpCodeByMode());
            _sql_sb.AppendLine(ExcludeOpCodeC2GO());
            _sql_sb.AppendLine(ExcludeOpCodeGamingHall());
            _sql_sb.AppendLine("  ORDER BY OVP_CATEGORY,OVP_OPERATION_CODE           ");
            _sql_str = _sql_sb.ToString();
            _sql_cmd.CommandText = _sql_str;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                // Column 4 (OVP_QUESTION) encodes two flags: 0 content only, 1 title and content,
                // 2 neither, 3 title only; any other value is treated like 0.
                switch (_reader.GetInt32(4))
                {
                  case 0:
                    _print_title = false;
                    _print_content = true;
                    break;
                  case 1:
                    _print_title = true;
                    _print_content = true;
                    break;
                  case 2:
                    _print_title = false;
                    _print_content = false;
                    break;
                  case 3:
                    _print_title = true;
                    _print_content = false;
                    break;
                  default:
                    _print_title = false;
                    _print_content = true;
                    break;
                }

                // Dictionary.Add throws on a repeated operation code; that exception is caught
                // below and the whole result becomes null.
                if (descriptions == null)
                {
                  _dic.Add((OperationCode)_reader.GetInt32(0)
                  , new VoucherParameters(_reader.GetBoolean(1)
                                         , _reader.GetBoolean(2)
                                         , _reader.GetInt32(3)
                                         , _print_title
                                         , _print_content
                                         , String.Empty
                                         , (VOUCHER_CATEGORY)_reader.GetInt32(5)
                                          )
                         );
                }
                else
                {
                  _description = String.Empty;
                  OperationCode _operation_code = (OperationCode)_reader.GetInt32(0);
                  // When a description map is given, only codes present in it are kept, so rows
                  // without a description are left out of the result.
                  if (descriptions != null && descriptions.ContainsKey(_operation_code))
                  {
                    _description = descriptions[_operation_code];
                    _dic.Add((OperationCode)_reader.GetInt32(0), new VoucherParameters(_reader.GetBoolean(1)
                                         , _reader.GetBoolean(2)
                                         , _reader.GetInt32(3)
                                         , _print_title
                                         , _print_content
                                         , _description
                                         , (VOUCHER_CATEGORY)_reader.GetInt32(5))
                          );
                  }
                }
              }
            }
          }

          return _dic;
        }
        catch
        {
        }
      return null;
      }

      /// <summary>
      /// Lookup order is the exact code, then the NOT_SET entry, then hard-coded defaults
      /// (generate, reprint, one copy, no title, content). A missing LoadData is only logged; the
      /// call still waits for the event below.
      /// </summary>
      public static VoucherParameters GetParameters(OperationCode OperationCode)
      {
        VoucherParameters _params;

        if (!OperationVoucherParams.LoadData)
        {
          Log.Error("VoucherParameters not initialized.");
        }

        // Blocks with no timeout until a successful load has signaled the event.
        m_ev_data_available.WaitOne();

        try
        {
          m_rw_lock.AcquireReaderLock(-1);

          if (!m_operation_voucher_params.TryGetValue(OperationCode, out _params))
          {
            if (!m_operation_voucher_params.TryGetValue(OperationCode.NOT_SET, out _params))
            {
              _params = new VoucherParameters(true, true, 1, false, true, String.Empty, VOUCHER_CATEGORY.GENERAL);
            }
          }

          // The global switch can only turn generation off, never on; a row with Generate false
          // stays false.
          if (!GeneralParam.GetBoolean("Cashier.Voucher", "Generate", true))
          {
            _params.Generate = false;
          }

          // Example: a row with Generate true, Print true and PrintCopy 2 returns Print false and
          // PrintCopy 0 if Cashier.Voucher.Print is false or Cashier.Voucher.Generate is false.
          if (!GeneralParam.GetBoolean("Cashier.Voucher", "Print", true) || _params.Generate == false)
          {
            _params.Print = false;
            _params.PrintCopy = 0;
          }

        }
        finally
        {
          m_rw_lock.ReleaseReaderLock();
        }

        return _params;
      }

      /// <summary>
      /// This and the three getters below each call GetParameters, so each waits for loaded data
      /// and sees the global switches already applied.
      /// </summary>
      public static Boolean GetGenerate(OperationCode OperationCode)
      {
        VoucherParameters _params;

        _params = GetParameters(OperationCode);

        return _params.Generate;
      }

      public static Boolean GetPrint(OperationCode OperationCode)
      {
        VoucherParameters _params;

        _params = GetParameters(OperationCode);

        return _params.Print;
      }

      public static Boolean GetReprint(OperationCode OperationCode)
      {
        VoucherParameters _params;

        _params = GetParameters(OperationCode);

        return _params.Reprint;
      }

      public static Int32 GetPrintCopy(OperationCode OperationCode)
      {
        VoucherParameters _params;

        _params = GetParameters(OperationCode);

        return _params.PrintCopy;

      }
    } // OperationVoucherDictionary

    #endregion // CLASS ATTRIBUTES

    #endregion // PROPERTIES

    #region METHODS

    /// <summary>
    /// Returns false only when reading fails or yields no rows; the cache and event are then left
    /// as they were, so readers that are already waiting keep waiting.
    /// </summary>
    public static Boolean LoadOperationVoucherParameters()
    {
      Boolean _changed;
      OperationVoucherDictionary _operation_voucher_params;

      if (!LoadData)
      {
        return true;
      }

      _changed = false;

      if (!LoadOperationVoucherParameters(out _operation_voucher_params, out _changed))
      {
        return false;
      }

      if (_changed)
      {
        try
        {
          // The new dictionary is built outside the lock; only the reference swap is done while
          // readers are excluded.
          m_rw_lock.AcquireWriterLock(-1);
          m_operation_voucher_params = _operation_voucher_params;
        }
        finally
        {
          m_rw_lock.ReleaseWriterLock();
        }
      }

      // Signaled even when nothing changed, so the first successful load always releases waiting
      // readers.
      m_ev_data_available.Set();

      return true;
    }

    /// <summary>
    /// Changed is true when the cache is empty, a code was added or removed, or Generate, Print,
    /// PrintCopy, Reprint, the title and content question or Category differ.
    /// </summary>
    private static Boolean LoadOperationVoucherParameters(out OperationVoucherDictionary OperationVoucherDic
                                                         , out Boolean Changed)
    {
      OperationVoucherDictionary _operation_voucher_params;

      OperationVoucherDic = OperationVoucherDictionary.Create();
      Changed = false;

      if (OperationVoucherDic == null)
      {
        Log.Warning("Create OperationVoucherParametersDictionary failed!");

        return false;
      }

      // An empty read is treated as failure, so the cache is never replaced by an empty set.
      if (OperationVoucherDic.Count == 0)
      {
        Log.Warning("Read OperationVoucherDic.Count = 0");

        return false;
      }

      // Working copy used only for comparison: matched codes are removed from it, so what remains
      // are codes absent from the cache, while the out parameter keeps the full new set.
      _operation_voucher_params = new OperationVoucherDictionary();

      foreach (OperationCode _operation_code in OperationVoucherDic.Keys)
      {
        _operation_voucher_params.Add(_operation_code, OperationVoucherDic[_operation_code]);
      }

      Changed = false;

      if (m_operation_voucher_params.Count == 0)
      {
        Changed = true;
      }

      // Any field difference for a shared code, or a cached code missing from the new read, marks
      // a change.
      foreach (OperationCode _operation_code in m_operation_voucher_params.Keys)
      {
        if (_operation_voucher_params.ContainsKey(_operation_code))
        {
          if ((_operation_voucher_params[_operation_code].Generate != m_operation_voucher_params[_operation_code].Generate)
              || (_operation_voucher_params[_operation_code].Print != m_operation_voucher_params[_operation_code].Print)
              || (_operation_voucher_params[_operation_code].PrintCopy != m_operation_voucher_params[_operation_code].PrintCopy)
              || (_operation_voucher_params[_operation_code].Reprint != m_operation_voucher_params[_operation_code].Reprint)
              || (_operation_voucher_params[_operation_code].Question != m_operation_voucher_params[_operation_code].Question)
              || (_operation_voucher_params[_operation_code].QuestionEnabled != m_operation_voucher_params[_operation_code].QuestionEnabled)
              || (_operation_voucher_params[_operation_code].Category != m_operation_voucher_params[_operation_code].Category))
          {
            Changed = true;
          }

          _operation_voucher_params.Remove(_operation_code);
          continue;
        }

        Changed = true;
      }

      // Leftovers in the working copy are new codes. Example: cache {A, B} and new {B, C}: A is
      // missing (changed), B is removed after comparing, C remains, so Changed is true.
      if (m_operation_voucher_params.Count > 0)
      {
        if (_operation_voucher_params.Count > 0)
        {
          Changed = true;
        }
      }

      return true;
    } // LoadOperationVoucherParameters

    // PURPOSE: Doubled dictionary
    // 
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    public static OperationVoucherDictionary GetDictionary()
    {
      OperationVoucherDictionary _operation_voucher_params;

      try
      {
        m_ev_data_available.WaitOne();

        m_rw_lock.AcquireReaderLock(-1);

        // Returns a new dictionary holding the cache's entries, so callers can add or remove keys
        // without touching the cache.
        _operation_voucher_params = new OperationVoucherDictionary();

        foreach (OperationCode _operation_code in m_operation_voucher_params.Keys)
        {
          _operation_voucher_params.Add(_operation_code, m_operation_voucher_params[_operation_code]);
        }

        return _operation_voucher_params;
      }
      finally
      {
        m_rw_lock.ReleaseReaderLock();
      }
    } // GetDictionary

    #endregion // METHODS
  } // OperationVoucherParams
}
