using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Utilities;
using Bralavia.Enums;
using Bralavia.Logger;

namespace Bralavia.CommonExtended
{
  /// <summary>
  /// Caches per-operation voucher settings from OPERATION_VOUCHER_PARAMETERS. Readers block until
  /// the first successful load, then read under a reader lock while a reload swaps the whole
  /// dictionary under the writer lock.
  /// </summary>
  public class OperationVoucherParams : WELVOLIA.Common.OperationVoucherParams
  {
    //********************************************************************************
    // Description:       OperationVoucherParams : Based on values from Database table Operation_voucher_parameters
    private static Dictionary<OperationCode, OperationVoucherParams.VoucherParameters> m_operation_voucher_params = new Dictionary<OperationCode, OperationVoucherParams.VoucherParameters>();
    /// <summary>
    /// Stays unset until the first successful load; GetDictionary and GetParameters wait on it with
    /// no timeout, so they block until the cache has been loaded once.
    /// </summary>
    private static System.Threading.ManualResetEvent m_ev_data_available = new System.Threading.ManualResetEvent(false);
    private static System.Threading.ReaderWriterLock m_rw_lock = new System.Threading.ReaderWriterLock();

    /// <summary>
    /// Loading is off until a caller sets this, and while it is false the public loader returns
    /// true without reading anything.
    /// </summary>
    private static  bool m_load_data = false;

    /// <summary>
    /// Codes left out of the query in cashless or Mico2 mode.
    /// </summary>
    private static OperationCode[] m_oc_not_in_cashless = new OperationCode[] 
    {
      OperationCode.HANDPAY_CANCELLATION
    };
    /// <summary>
    /// Empty, so in other modes ExcludeOpCodeByMode adds no filter.
    /// </summary>
    private static OperationCode[] m_oc_not_in_tito = new OperationCode[] { };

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

    //------------------------------------------------------------------------------
    // PURPOSE: Load the paramters for each operation vouchers.
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:
    //      - A boolean value: true if hte process run successfully. In other case, return false.
    //
    public static Boolean LoadOperationVoucherParameters()
    {
      OperationVoucherDictionary _operation_voucher_params;
      Boolean _changed;

      // With loading disabled this reports success but never sets the event, so readers stay
      // blocked.
      if (!LoadData)
      {
        return true;
      }

      _changed = false;

      // Load values from Database
      if (!LoadOperationVoucherParameters(out _operation_voucher_params, out _changed))
      {
        return false;
      }

      // The cache is replaced only when the loader detects a difference, so unchanged reloads take
      // no writer lock.
      if (_changed)
      {
        try
        {
          // Determine lock type
          m_rw_lock.AcquireWriterLock(Timeout.Infinite);
          // The new dictionary replaces the old one as a whole, never changing it in place, so a
          // reader sees either the old set or the new one.
          m_operation_voucher_params = _operation_voucher_params;
        }
        finally
        {
          // Ensure that the lock is released...
          m_rw_lock.ReleaseWriterLock();
        }
      }
      // Set Event
      m_ev_data_available.Set();

      return true;
    } // LoadOperationVoucherParameters

    //------------------------------------------------------------------------------
    // PURPOSE: load operation voucher parameters.
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //            - OperationVoucherDic: Operation voucher parameters.
    //            - Changed: True if there are new voucher parameters.
    //
    // RETURNS:
    //      - A boolean value: true if the process run successfully. In other case, return false.
    //
    private static bool LoadOperationVoucherParameters(out OperationVoucherDictionary OperationVoucherDic,
                                                   out Boolean Changed)
    {
      OperationVoucherDictionary _optional;

      // Create() returns null on any database error. An empty result is also treated as a failure,
      // so a failed or empty read never replaces the cache.
      OperationVoucherDic = OperationVoucherDictionary.Create();
      Changed = false;

      if (OperationVoucherDic == null)
      {
        Log.Warning("Create OperationVoucherParametersDictionary failed!");
        return false;
      }

      // It can not happen
      if (OperationVoucherDic.Count == 0)
      {
        Log.Warning("Read OperationVoucherDic.Count = 0");
        return false;
      }


      // Working copy of the fresh rows. Each code already cached is removed from it, and whatever
      // remains is a code that is new in the database.
      _optional = new OperationVoucherDictionary();
      foreach (OperationCode _oc in OperationVoucherDic.Keys)
      {
        _optional.Add(_oc, OperationVoucherDic[_oc]);
      }

      Changed = false;

      // Process "Mandatory" updates

      if (m_operation_voucher_params.Count == 0)
      {
        //Is the first time, set changed 
        Changed = true;
      }

      foreach (OperationCode _oc in m_operation_voucher_params.Keys)
      {

        // A code that is cached but no longer returned also counts as a change, so rows that were
        // disabled or filtered out drop from the cache.
        if (_optional.ContainsKey(_oc))
        {
          // Compare
          if (_optional[_oc].Generate != m_operation_voucher_params[_oc].Generate
              || _optional[_oc].Print != m_operation_voucher_params[_oc].Print
              || _optional[_oc].PrintCopy != m_operation_voucher_params[_oc].PrintCopy
              || _optional[_oc].Reprint != m_operation_voucher_params[_oc].Reprint
              || _optional[_oc].Question != m_operation_voucher_params[_oc].Question
              || _optional[_oc].QuestionEnabled != m_operation_voucher_params[_oc].QuestionEnabled
              || _optional[_oc].Category != m_operation_voucher_params[_oc].Category)
          {
            Changed = true;
          }

          // Remove from "optional" dictionary (control if there are news)
          _optional.Remove(_oc);
        }
        else
        {
          // Operation code not found, changed to true (update)
          Changed = true;
        }
      }

      // Operation code not found on database
      if (m_operation_voucher_params.Count > 0 && _optional.Count > 0)
      {
        Changed = true;
      }

      return true;
    } // LoadOperationVoucherParameters

    //------------------------------------------------------------------------------
    // PURPOSE: Return a copy of the operation voucher parameters memory structure.
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:
    //      - A new OperationVoucherDictionary with the current parameters.
    //
    //   NOTES:
    public static OperationVoucherDictionary GetDictionary()
    {
      try
      {
        // m_rw_lock.AcquireReaderLock(-1) ... m_rw_lock.ReleaseReaderLock(); : Enter and leave a read lock.
        m_ev_data_available.WaitOne();
        m_rw_lock.AcquireReaderLock(Timeout.Infinite);

        // Create new OperationVoucherDictionary
        OperationVoucherDictionary _new_dictionary = new OperationVoucherDictionary();

        // Copy parameters
        foreach (OperationCode _oc in m_operation_voucher_params.Keys)
        {
          // Copies the entries into a new dictionary that the caller can change freely. The
          // VoucherParameters values are not cloned here.
          _new_dictionary.Add(_oc, m_operation_voucher_params[_oc]);
        }

        return _new_dictionary;
      }
      finally
      {
        m_rw_lock.ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Dictionary of voucher settings keyed by operation code, plus the static helpers that load it
    /// and read from the shared cache.
    /// </summary>
    public class OperationVoucherDictionary : Dictionary<OperationCode, OperationVoucherParams.VoucherParameters>
    {
      //------------------------------------------------------------------------------
      // PURPOSE: Loads all the parameters from Operation Vouchers.
      //
      //  PARAMS:
      //      - INPUT:
      //            - descriptions: Description per Operation Code (optional).
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - A OperationVoucherDictionary:
      //        Dictionary containing the parameters per Operation Code.
      //        Null if an error occurs.

      // NOTES:
      //

      public static OperationVoucherDictionary Create(Dictionary<OperationCode, String> descriptions)
      {
        try
        {
          // Any failure, including a failure to open the transaction, returns null instead of
          // throwing. Callers must check for null.
          using (DB_TRX _db_trx = new DB_TRX(LocalPaymentSystem.GetConnectionIdentifier()))
          {
            return Create(_db_trx.SqlTransaction, descriptions);
          }
        }
        catch 
        {
          return null;
        }
      }
      public static OperationVoucherDictionary Create()
      {
        return Create(null);
      }

      /// <summary>
      /// Returns an SQL filter fragment that removes chip operations unless gaming hall mode is on.
      /// When the mode is on it returns an empty string, which adds no filter.
      /// </summary>
      public static string ExcludeOpCodeGamingHall()
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        if (!Misc.IsGamingHallModeEnabled())
        {
          _sb.Append(String.Format("AND OVP_OPERATION_CODE NOT IN ({0},", (Int32)OperationCode.CHIPS_SALE));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.CHIPS_PURCHASE));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.CHIPS_SALE_WITH_RECHARGE));
          _sb.Append(String.Format("                               {0},", (Int32)OperationCode.CHIPS_SALE_REMAINING_AMOUNT));
          _sb.Append(String.Format("                               {0}) ", (Int32)OperationCode.CHIPS_SALE_DEVOLUTION_FOR_TAX_PROVIDER));
        }
        return _sb.ToString();
      }

      /// <summary>
      /// Same pattern as above for the C2GO operation codes, applied when open/close loop is
      /// disabled.
      /// </summary>
      public static string ExcludeOpCodeC2GO()
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        if (!Misc.IsOpenCloseLoopEnabled())
        {
          _sb.Append(String.Format("AND OVP_OPERATION_CODE NOT IN ({0}", (Int32)OperationCode.C2GO_TURN_IN));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_GENERATE_FOR_CANCELLATION));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_GENERATE_FOR_TAX));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_GENERATE_FOR_TAX_CREDITS));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_GENERATE_VOID_FOR_TAX));
          _sb.Append(String.Format("                              ,{0}", (Int32)OperationCode.C2GO_GENERATION_SPONSOR));
          _sb.Append(String.Format("                              ,{0}) ", (Int32)OperationCode.C2GO_DISABLED_SPONSORED_REQUEST));
        }
        return _sb.ToString();
      }

      /// <summary>
      /// Builds the mode-dependent exclusion from the two static arrays, for example "AND
      /// OVP_OPERATION_CODE NOT IN (n)" in cashless mode.
      /// </summary>
      public static string ExcludeOpCodeByMode()
      {
        String[] _id_operationCode_not_in;
        StringBuilder _sb;
        OperationCode[] _id_operationCode_check;


        _id_operationCode_check = null;
        // Mico2 mode is handled the same way as cashless mode.
        if (Misc_Database.IsCashlessMode() || Misc_Database.IsMico2Mode())
        {
          _id_operationCode_check = m_oc_not_in_cashless;
        }
        else
        {
          _id_operationCode_check = m_oc_not_in_tito;
        }

        // No codes to exclude
        if (_id_operationCode_check.Length == 0)
        {
          return "";
        }

        // convert OperationCode[] to String[]
        _id_operationCode_not_in = Array.ConvertAll(_id_operationCode_check, operation_code => ((int)operation_code).ToString());


        _sb = new StringBuilder();
        _sb.Append("AND OVP_OPERATION_CODE NOT IN (");
        _sb.Append(String.Join(",", _id_operationCode_not_in));
        _sb.Append(")");

        return _sb.ToString();
      }

      //------------------------------------------------------------------------------
      // PURPOSE: Loads all the parameters from Operation Vouchers.
      //
      //  PARAMS:
      //      - INPUT:
      //            - Trx: The data base transaction.
      //            - descriptions: Description per Operation Code (optional).
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - A OperationVoucherDictionary:
      //        Dictionary containing the parameters per Operation Code.
      //        Null if an error occurs.

      // NOTES:
      //
      public static OperationVoucherDictionary Create(SqlTransaction Trx, Dictionary<OperationCode, String> descriptions)
      {

        try
        {
          OperationVoucherDictionary _operation_voucher_params = new OperationVoucherDictionary();
          // A multisite center never reads the table. It gets a single GENERIC entry, which
          // GetParameters falls back to for every code.
          if (GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
          {
            _operation_voucher_params.Add(OperationCode.GENERIC, new VoucherParameters(true, true, 1, false, true
                                                                                       , String.Empty, VOUCHER_CATEGORY.OTHER));
            return _operation_voucher_params;
          }

          Boolean _generate;
          Boolean _print;

          StringBuilder _sb;

          _sb = new StringBuilder();
          _sb.AppendLine(" SELECT   OVP_OPERATION_CODE                         ");
          _sb.AppendLine("        , OVP_GENERATE                               ");
          _sb.AppendLine("        , OVP_REPRINT                                ");
          _sb.AppendLine("        , OVP_PRINT_COPY                             ");
          _sb.AppendLine("        , OVP_QUESTION                               ");
          _sb.AppendLine("        , OVP_CATEGORY                               ");
          _sb.AppendLine("   FROM   OPERATION_VOUCHER_PARAMETERS               ");
          _sb.AppendLine("  WHERE   OVP_ENABLED = 1                            ");
          // Each fragment starts with AND, so it chains onto the OVP_ENABLED filter. Empty
          // fragments leave only blank lines.
          _sb.AppendLine(ExcludeOpCodeByMode());
          _sb.AppendLine(ExcludeOpCodeC2GO());
          _sb.AppendLine(ExcludeOpCodeGamingHall());
          _sb.AppendLine("  ORDER BY OVP_CATEGORY,OVP_OPERATION_CODE           ");
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
          {
            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                // Column 4 (OVP_QUESTION) maps to the Generate and Print flags passed as the
                // fourth and fifth constructor arguments. Each question mode sets its own pair,
                // and unknown values fall back to the default below.
                switch (_sql_reader.GetInt32(4))
                {
                  case (Int32)VOUCHER_QUESTION_MODE.ALWAYS_PRINT_NO_QUESTION:
                    _generate = false;
                    _print = true;
                    break;
                  case (Int32)VOUCHER_QUESTION_MODE.ALWAYS_PRINT_1_QUESTION:
                    _generate = true;
                    _print = true;
                    break;
                  case (Int32)VOUCHER_QUESTION_MODE.PRINT_ON_REQUEST:
                    _generate = false;
                    _print = false;
                    break;
                  case (Int32)VOUCHER_QUESTION_MODE.ALWAS_PRINT_ON_REQUEST
                    :
                    _generate = true;
                    _print = false;
                    break;
                  default: // COMPATIBILITY, accept NULL or ELSE
                    _generate = false;
                    _print = true;
                    break;
                }

                // Without descriptions, every enabled row is kept, with an empty description.
                if (descriptions == null)
                {
                  _operation_voucher_params.Add((OperationCode)_sql_reader.GetInt32(0), new VoucherParameters(
                                                  _sql_reader.GetBoolean(1),
                                                  _sql_reader.GetBoolean(2),
                                                  _sql_reader.GetInt32(3),
                                                  _generate,
                                                  _print,
                                                  String.Empty,
                                                  (VOUCHER_CATEGORY)_sql_reader.GetInt32(5)));
                }
                else
                {
                  String _description;
                  OperationCode _key;

                  _description = String.Empty;
                  _key = (OperationCode)_sql_reader.GetInt32(0);
                  // When descriptions are given, rows whose code has no description are skipped
                  // entirely, not added with an empty description.
                  if (descriptions != null && descriptions.ContainsKey(_key))
                  {
                    _description = descriptions[_key];

                    // Add throws if a code appears twice, and the catch below then turns the whole
                    // load into null.
                    _operation_voucher_params.Add((OperationCode)_sql_reader.GetInt32(0), new VoucherParameters(
                                                    _sql_reader.GetBoolean(1),
                                                    _sql_reader.GetBoolean(2),
                                                    _sql_reader.GetInt32(3),
                                                    _generate,
                                                    _print,
                                                    _description,
                                                    (VOUCHER_CATEGORY)_sql_reader.GetInt32(5)));
                  }
                }
              }

              return _operation_voucher_params;
            }
          }
        }
        catch
        {
          return null;
        }
      } // Create

      //------------------------------------------------------------------------------
      // PURPOSE: Return the parameters of one operation from the memory structure.
      //
      //  PARAMS:
      //      - INPUT:
      //            - OperationCode: Operation type.
      //
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - VoucherParameters number
      //
      // NOTES:
      public static OperationVoucherParams.VoucherParameters GetParameters(OperationCode OperationCode)
      {
        // This only logs. The wait that follows still blocks until a load has completed.
        if (!LoadData)
        {
          Log.Error("VoucherParameters not initialized.");
        }
        m_ev_data_available.WaitOne();

        VoucherParameters _voucher_params;


        try
        {
          m_rw_lock.AcquireReaderLock(Timeout.Infinite);

          // Search with the received operation code
          if (!m_operation_voucher_params.TryGetValue(OperationCode, out _voucher_params))
          {
            // Not found, return default operation
            if (!m_operation_voucher_params.TryGetValue(OperationCode.GENERIC, out _voucher_params))
            {
              // Not found, return "Default" parameters.
              _voucher_params = new OperationVoucherParams.VoucherParameters(true, true, 1, false, true
                                                                             , String.Empty, VOUCHER_CATEGORY.OTHER);
            }
          }

          // The global Cashier.Voucher switches override the per-code settings. Print is also
          // forced off whenever Generate is false, whether Generate came from the row or from the
          // global switch.
          if (!GeneralParam.GetBoolean("Cashier.Voucher", "Generate", true))
          {
            // Changing this field affects the caller's copy only if VoucherParameters is a value
            // type. Otherwise it changes the cached entry in place.
            _voucher_params.Generate = false;
          }
          if (!GeneralParam.GetBoolean("Cashier.Voucher", "Print", true)
              || !_voucher_params.Generate)
          {
            _voucher_params.Print = false;
            _voucher_params.PrintCopy = 0;
          }
        }
        finally
        {
          m_rw_lock.ReleaseReaderLock();
        }
        return _voucher_params;
      }
      //------------------------------------------------------------------------------
      // PURPOSE: Return if print the voucher measuring the flag Generate.
      //
      //  PARAMS:
      //      - INPUT:
      //            - OperationCode: Operation type.
      //
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - VoucherParameters number
      //
      // NOTES:
      public static Boolean GetGenerate(OperationCode OperationCode)
      {
        // Get parameters and return the value of property
        return GetParameters(OperationCode).Generate;
      }
      //------------------------------------------------------------------------------
      // PURPOSE: Return if print the voucher measuring the flag Print
      //
      //  PARAMS:
      //      - INPUT:
      //            - OperationCode: Operation type.
      //
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - VoucherParameters number
      //
      // NOTES:
      public static Boolean GetPrint(OperationCode OperationCode)
      {
        // Get parameters and return the value of property
        return GetParameters(OperationCode).Print;
      }
      //------------------------------------------------------------------------------
      // PURPOSE: Return if show a reprint button if the operation is not in the current session.
      //
      //  PARAMS:
      //      - INPUT:
      //            - OperationCode: Operation type.
      //
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - VoucherParameters number
      //
      // NOTES:
      public static Boolean GetReprint(OperationCode OperationCode)
      {
        // Get parameters and return value of property
        return GetParameters(OperationCode).Reprint;
      }
      //------------------------------------------------------------------------------
      // PURPOSE: Get the number of copies for each Voucher.
      //
      //  PARAMS:
      //      - INPUT:
      //            - OperationCode: Operation type.
      //
      //
      //      - OUTPUT: 
      //
      // RETURNS: 
      //      - VoucherParameters number
      //
      // NOTES:
      public static Int32 GetPrintCopy(OperationCode OperationCode)
      {
        // Get parameters and return the value of property
        return GetParameters(OperationCode).PrintCopy;
      }
    }

  } // OperationVoucherParams
}
