/*
 * Two independent helpers live here. CageSessionReport runs the CageGetGlobalReportData stored
 * procedure inside a DB_TRX transaction and copies its result sets, by position, into a
 * TYPE_CAGE_GLOBAL_SESSION_REPORT. RequiredData is an ordered list of (ENUM_CARDDATA_FIELD, value)
 * pairs that decides whether a player, beneficiary, anti-money-laundering or IRS record is missing
 * required data. It takes the required flag for each field from GeneralParam, using a subject and
 * key prefix chosen by the check type, then applies separate rules for identity documents and
 * scanned documents. Callers fill the list with Add, or call IsAnyEmpty(CardData), which appends
 * the card's fields and then validates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Reads cage session report data; the class keeps no state of its own between calls.
  /// </summary>
  public class CageSessionReport
  {
    #region Constants

    public enum CAGE_SYSTEM_CONCEPTS
    {
      CIRCULANTING = 1,
      STATE_TAX = 2,
      FEDERAL_TAX = 3,
      PROV_PROGRESSIV = 4
    }

    public enum CAGE_SOURCE_TARGETS
    {
      CUSTOM = -1,
      CASHIERS = 10,
      GAMING_TABLES = 11,
      TERMINALS = 12
    }

    #endregion Constants

    #region Public Methods

    /// <summary>
    /// Passes the "ALL" sentinel so no session filter parameter is sent, and throws away the status
    /// flag that the overload reports.
    /// </summary>
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalReport()
    {
      Boolean _one_session_status;
      return this.ReadCageGlobalSessionsReport("ALL", out _one_session_status);
    }

    /// <summary>
    /// Returns a populated report, or one with empty tables if SQL Server raised an error.
    /// OneSessionStatus starts false and only becomes true when the seventh result set has a first
    /// row whose first column is true. Exceptions other than SqlException are not caught and reach
    /// the caller.
    /// </summary>
    public TYPE_CAGE_GLOBAL_SESSION_REPORT ReadCageGlobalSessionsReport(string CageIdList, out Boolean OneSessionStatus)
    {
      OneSessionStatus = false;
      DataSet _user_cuts;
      TYPE_CAGE_GLOBAL_SESSION_REPORT _global_report;
      _global_report = new TYPE_CAGE_GLOBAL_SESSION_REPORT();
      _user_cuts     = new DataSet();
      
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand("CageGetGlobalReportData", _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.CommandType = CommandType.StoredProcedure;
            // The sentinel comparison is exact and case-sensitive. Any other string, including an
            // empty one, is sent as @pCageSessionIds, so the procedure's own default applies only
            // when the sentinel is used.
            if (CageIdList != "ALL")
            {
              _sql_cmd.Parameters.Add("@pCageSessionIds", SqlDbType.VarChar).Value = CageIdList;
            }
            
            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              // Fill stores the procedure's result sets as Tables[0], Tables[1] and so on, in the
              // order they are returned. The index-based mapping below therefore requires at least
              // seven result sets in exactly this order; fewer raises IndexOutOfRangeException,
              // which the SqlException handler does not catch.
              _da.Fill(_user_cuts);

              _global_report.CageDtStock                    = _user_cuts.Tables[0];
              _global_report.CageDtTransactions             = _user_cuts.Tables[1];
              _global_report.CageDtCustomLiabilities        = _user_cuts.Tables[2];
              _global_report.CageDtSessionSummary           = _user_cuts.Tables[3];
              _global_report.CageDtSessionOtherSystemConcepts = _user_cuts.Tables[4];
              _global_report.CageDtCounts                   = _user_cuts.Tables[5];
              if (_user_cuts.Tables[6].Rows.Count > 0)
              {
                // The direct cast needs a bit column. A DBNull in that cell would throw
                // InvalidCastException instead of leaving the flag false.
                _global_report.StockIsStored = (Boolean)_user_cuts.Tables[6].Rows[0][0];
                OneSessionStatus = _global_report.StockIsStored;
              }
            }
          }
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Exception(_sql_ex);

        // All six tables are replaced so callers never receive a mix of loaded and stale tables.
        // StockIsStored keeps its constructor value of false, and OneSessionStatus stays false.
        _global_report.CageDtStock             = new DataTable();
        _global_report.CageDtTransactions      = new DataTable();
        _global_report.CageDtCustomLiabilities = new DataTable();
        _global_report.CageDtSessionSummary    = new DataTable();
        _global_report.CageDtSessionOtherSystemConcepts = new DataTable();
        _global_report.CageDtCounts            = new DataTable();
      }

      return _global_report;
    }

    #endregion

    #region Public Class
    /// <summary>
    /// Data holder for one report. The reader fills only the DataTables and StockIsStored;
    /// CageDeposits and CageWithdraws stay 0 unless a caller sets them.
    /// </summary>
    public class TYPE_CAGE_GLOBAL_SESSION_REPORT
    {
      #region Private Properties
      private Currency m_cage_deposits;
      private Currency m_cage_withdraws;
      private DataTable m_cage_stock;
      private DataTable m_cage_transactions;
      private DataTable m_cage_custom_liabilities;
      private DataTable m_cage_session_summary;
      private DataTable m_cage_session_other_system_concepts;
      private DataTable m_cage_counts;
      private Boolean m_stock_is_stored;
      #endregion

      #region Properties
      public Currency CageDeposits
      { 
        set { m_cage_deposits = value; } 
        get { return m_cage_deposits; }
      }

      public Currency CageWithdraws
      { 
        set { m_cage_withdraws = value; } 
        get { return m_cage_withdraws; }
      }

      public DataTable CageDtStock
      { 
        set { m_cage_stock = value; } 
        get { return m_cage_stock; }
      }

      public DataTable CageDtTransactions
      { 
        set { m_cage_transactions = value; } 
        get { return m_cage_transactions; }
      }

      public DataTable CageDtCustomLiabilities
      { 
        set { m_cage_custom_liabilities = value; } 
        get { return m_cage_custom_liabilities; }
      }

      public DataTable CageDtSessionSummary
      { 
        set { m_cage_session_summary = value; }
        get { return m_cage_session_summary; }
      }

      public DataTable CageDtSessionOtherSystemConcepts
      { 
        set { m_cage_session_other_system_concepts = value; }
        get { return m_cage_session_other_system_concepts; }
      }

      public DataTable CageDtCounts
      { 
        set { m_cage_counts = value; }
        get { return m_cage_counts; }
      }
      /// <summary>
      /// Computed on each read and never stored. For example, deposits of 500 and withdraws of 120
      /// give 380, and the result is negative when withdraws are larger.
      /// </summary>
      public Currency CageResult { get { return m_cage_deposits - m_cage_withdraws; } }

      public Boolean StockIsStored
      {
        set { m_stock_is_stored = value; }
        get { return m_stock_is_stored; }
      }
      #endregion

      #region Public Funcions       
      /// <summary>
      /// Zeroes both totals and creates empty tables. CageDtSessionOtherSystemConcepts is not
      /// assigned here, so it stays null until the reader or a caller sets it.
      /// </summary>
      public TYPE_CAGE_GLOBAL_SESSION_REPORT()
      {
        m_cage_deposits     = 0;
        m_cage_withdraws    = 0;
        m_cage_stock        = new DataTable();
        m_cage_transactions = new DataTable();
        m_cage_custom_liabilities = new DataTable();
        m_cage_session_summary    = new DataTable();
        m_cage_counts       = new DataTable();        
      }
      #endregion
    }
    #endregion
  }

  /// <summary>
  /// A List rather than a dictionary, so the same field can appear more than once and entries are
  /// checked in insertion order. IsAnyEmpty stops at the first required field it finds empty, so
  /// insertion order also decides which field is reported.
  /// </summary>
  public class RequiredData : List<System.Collections.DictionaryEntry>
  {
    /// <summary>
    /// Selects the parameter subject, the key prefix and which fields IsAnyEmpty(CardData) adds.
    /// With the parameterless constructor it keeps the enum's zero value.
    /// </summary>
    public PLAYER_DATA_TO_CHECK _user_data_to_check;

    #region Constructors
    public RequiredData(PLAYER_DATA_TO_CHECK UserDataToCheck)
    {
      _user_data_to_check = UserDataToCheck;
    }

    public RequiredData()
    {
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Boxes the field as the entry key; IsAnyEmpty casts the key back to ENUM_CARDDATA_FIELD, so
    /// entries added any other way must use that type as their key.
    /// </summary>
    public void Add(ENUM_CARDDATA_FIELD Control, Object Value)
    {
      Add(new DictionaryEntry(Control, Value));
    }

    /// <summary>
    /// Returns true when something required is missing and sets FocusControl to the field to
    /// highlight; returns false when all checks pass. It works in three passes: a per-entry check,
    /// then an identity-document check that runs only if an ID-type entry was seen, then a scan
    /// check that runs only if a DOC_SCAN entry was seen. Any exception is reported as true.
    /// </summary>
    public Boolean IsAnyEmpty(Boolean ForcedRequired, out ENUM_CARDDATA_FIELD FocusControl)
    {
      ENUM_CARDDATA_FIELD _focus_control;
      ENUM_CARDDATA_FIELD _key;
      Boolean _is_required;
      String _general_param_subject;
      String _start_general_param_name;
      Object _value;
      int _num_doc_type;
      Boolean _one_ID_is_present;
      Boolean _scan_is_present;
      Boolean _enabled;

      _enabled = false;
      _is_required = false;
      _one_ID_is_present = false;
      _scan_is_present = false;
      FocusControl = ENUM_CARDDATA_FIELD.NONE;

      String _antimoneylaunderingChar;
      String _document_type_list;
      String _document_scan_type_list;
      List<String> _documents_scan;
      String _document_id_value;
      String _document_type1;
      String _document_scan_value;
      Dictionary<String, String> _identification_list;
      Boolean _doc_type_empty = false; 

      // Example: ANTIMONEYLAUNDERING_BENEFICIARY reads keys such as "AntiMoneyLaundering.Name1"
      // under "Beneficiary.RequestedField".
      _general_param_subject = "Account.RequestedField";
      if (_user_data_to_check == PLAYER_DATA_TO_CHECK.BENEFICIARY || _user_data_to_check == PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_BENEFICIARY)
      {
        _general_param_subject = "Beneficiary.RequestedField";
        // When the helper returns false, beneficiary checks pass immediately, nothing is
        // inspected, and FocusControl stays NONE.
        if (!Misc.HasBeneficiaryAndNotAMLExternalControl())
        {
          return false;
        }
      }

      _antimoneylaunderingChar = "";
      if (_user_data_to_check == PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_ACCOUNT || _user_data_to_check == PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_BENEFICIARY)
      {
        _antimoneylaunderingChar = "AntiMoneyLaundering.";
      }

      //Special case
      if (_user_data_to_check == PLAYER_DATA_TO_CHECK.IRS_W2G || _user_data_to_check == PLAYER_DATA_TO_CHECK.IRS_1042S)
      {
        // IRS checks override any prefix. They always use "Account.RequestedField" because they
        // are neither beneficiary types, which gives keys such as "IRS.Name1".
        _antimoneylaunderingChar = "IRS.";
      }

      try
      {
        _documents_scan     = new List<string>();
        _identification_list = new Dictionary<string,string>();
 
        _document_type_list      = "";
        _document_scan_type_list = "";
        _document_scan_value     = "";
        _document_id_value       = "";
        _document_type1          = "";

        _value = null;
        foreach (DictionaryEntry _item in this)
        {
          _key = (ENUM_CARDDATA_FIELD)_item.Key;
          _value = _item.Value;
          
          // Forcing skips the switch entirely, so every entry must pass the empty test. Because no
          // ID or scan flag is ever set in this mode, the document passes after the loop do not
          // run.
          if (ForcedRequired)
          {
            _is_required = true;
          }
          else
          {
            switch (_key)
            {
              // USER DATA
              case ENUM_CARDDATA_FIELD.NAME1:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Name1", true);
                break;

              case ENUM_CARDDATA_FIELD.NAME2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Name2", true);
                break;

              case ENUM_CARDDATA_FIELD.NAME3:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Name3", true);
                break;

              case ENUM_CARDDATA_FIELD.NAME4:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Name4", false);
                break;

              // ID fields are never checked by the generic empty test; they only feed the identity
              // pass after the loop.
              case ENUM_CARDDATA_FIELD.ID1:
                if (_value == null)
                {
                  _value = string.Empty;
                }
                if (!string.IsNullOrEmpty(_value.ToString()))
                {
                  // Formats 1 as "001", so it can be compared with the three-digit codes in
                  // DocumentTypeList. A second non-empty ID1 entry would make Dictionary.Add
                  // throw, and the outer catch turns that into true.
                  _identification_list.Add(String.Format("{0,3:000}", 1), _value.ToString());
                }
                _is_required = false;
                _one_ID_is_present = true;
                break;

              case ENUM_CARDDATA_FIELD.ID2:
                if (_value == null)
                {
                  _value = string.Empty;
                }
                if (!string.IsNullOrEmpty(_value.ToString()))
                {
                  _identification_list.Add(String.Format("{0,3:000}", 2), _value.ToString());
                }
                _is_required = false;
                _one_ID_is_present = true;
                break;

              case ENUM_CARDDATA_FIELD.ID:
                //Special case
                if (_user_data_to_check == PLAYER_DATA_TO_CHECK.IRS_W2G || _user_data_to_check == PLAYER_DATA_TO_CHECK.IRS_1042S)
                {
                  _is_required = true;
                  break;
                }

                if (_value == null)
                {
                  _value = string.Empty;
                }

                _value = (String)_value.ToString();
                // If ID appears several times, the last value wins and is later paired with the
                // document type.
                _document_id_value = (String)_value.ToString();

                _is_required = false;
                _one_ID_is_present = true;
                break;

              case ENUM_CARDDATA_FIELD.DOC_TYPE:
                // An empty type is only flagged here. The identity pass then points the focus at
                // DOC_TYPE if it runs.
                if (_value == null || String.IsNullOrEmpty(_value.ToString()))
                {
                  _value = String.Empty;
                  _doc_type_empty = true;
                  break;
                }

                // Example: an Int32 5, or the string "5", becomes "005". A non-numeric string is
                // kept unchanged.
                if (int.TryParse(_value.ToString(), out _num_doc_type))
                {
                  _value = _num_doc_type.ToString("000");
                }

                if (!string.IsNullOrEmpty(_value.ToString()))
                {
                  _document_type1 = (String)_value.ToString();
                }

                _is_required = false;
                _one_ID_is_present = true;
                break;

              case ENUM_CARDDATA_FIELD.BIRTHDATE:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "BirthDate", true);
                break;

              case ENUM_CARDDATA_FIELD.GENDER:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Gender", true);
                break;

              case ENUM_CARDDATA_FIELD.OCCUPATION:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Occupation", true);
                break;

              case ENUM_CARDDATA_FIELD.EMAIL1:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Email1", false);
                break;

              case ENUM_CARDDATA_FIELD.EMAIL2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Email2", false);
                break;

              case ENUM_CARDDATA_FIELD.PHONE1:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Phone1", false);
                break;

              case ENUM_CARDDATA_FIELD.PHONE2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Phone2", false);
                break;

              case ENUM_CARDDATA_FIELD.BIRTH_COUNTRY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "BirthCountry", true);
                break;

              case ENUM_CARDDATA_FIELD.NATIONALITY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Nationality", true);
                break;

              // The address, external number, colony, delegation, city, zip, federal entity and
              // country keys here are shared with the second-address cases below, so one setting
              // governs both addresses.
              case ENUM_CARDDATA_FIELD.STREET:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address", true);
                break;

              case ENUM_CARDDATA_FIELD.EXTERNAL_NUMBER:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "ExtNum", true);
                break;

              case ENUM_CARDDATA_FIELD.COLONY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address02", true);
                break;

              case ENUM_CARDDATA_FIELD.DELEGATION:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address03", true);
                break;

              case ENUM_CARDDATA_FIELD.CITY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "City", true);
                break;

              case ENUM_CARDDATA_FIELD.ZIP:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Zip", true);
                break;

              case ENUM_CARDDATA_FIELD.FEDERAL_ENTITY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "FedEntity", true);
                break;

              case ENUM_CARDDATA_FIELD.ADDRESS_COUNTRY:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "AddressCountry", true);
                break;

              case ENUM_CARDDATA_FIELD.STREET2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address", true);
                break;

              case ENUM_CARDDATA_FIELD.EXTERNAL_NUMBER2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "ExtNum", true);
                break;

              case ENUM_CARDDATA_FIELD.COLONY2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address02", true);
                break;

              case ENUM_CARDDATA_FIELD.DELEGATION2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Address03", true);
                break;

              case ENUM_CARDDATA_FIELD.CITY2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "City", true);
                break;

              case ENUM_CARDDATA_FIELD.ZIP2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Zip", true);
                break;

              case ENUM_CARDDATA_FIELD.FEDERAL_ENTITY2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "FedEntity", true);
                break;

              case ENUM_CARDDATA_FIELD.ADDRESS_COUNTRY2:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "AddressCountry", true);
                break;

              // The value is a comma-separated list of scanned document codes, for example
              // "005,012". It is judged only in the scan pass after the loop.
              case ENUM_CARDDATA_FIELD.DOC_SCAN:
                if (_value == null)
                {
                  _value = String.Empty;
                }
                _scan_is_present = true;

                _document_scan_value = (String)_value.ToString();

                _is_required = false;
                break;

              case ENUM_CARDDATA_FIELD.MARITAL_STATUS:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "MaritalStatus", true);
                break;

              case ENUM_CARDDATA_FIELD.WEDDING_DATE:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "WeddingDate", true);
                break;

              case ENUM_CARDDATA_FIELD.TWITTER:
                _is_required = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "TwitterAccount", true);
                break;

              case ENUM_CARDDATA_FIELD.SSN:
                _is_required = false;
                // A filled SSN always passes. An empty one becomes required only if the "Document"
                // setting is enabled and DocumentTypeList includes this country's tax-id code.
                if (_value != null && !String.IsNullOrEmpty(_value.ToString()))
                {
                  break;
                }

                _value = String.Empty;
                _enabled = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Document", true);
                _document_type_list = GeneralParam.GetString(_general_param_subject, _antimoneylaunderingChar + "DocumentTypeList");
                if (!_enabled || String.IsNullOrEmpty(_document_type_list))
                {
                  break;
                }
                Int32 _document_type_id;
                _document_type_id = 0;

                if (Resource.CountryISOCode2 == "US")
                {
                  _document_type_id = 23;        // IdType = 23        Social Security Number
                }
                else if (Resource.CountryISOCode2 == "BZ")
                {
                  _document_type_id = 190;       // IdType = 190       RFC (Rgstro Fdral Cntribuyentes)
                }

                String _document_type_id_str;
                // Example: a country code of "US" gives 23, formatted as "023"; countries other
                // than US and BZ leave 0 and therefore look for "000".
                _document_type_id_str = String.Format("{0,3:000}", _document_type_id);

                // Contains is a substring search on the raw list string, unlike
                // IsDocumentTypeInList, which compares whole comma-separated tokens.
                if (!_document_type_list.Contains(_document_type_id_str))
                {
                  break;
                }

                _focus_control = ENUM_CARDDATA_FIELD.SSN;
                // _value was set to an empty string above, so the empty test below reports SSN as
                // missing and the method returns true.
                _is_required = true;
                break;

              default:
                _is_required = false;
                break;
            }
          }

          if (_is_required)
          {
            // FocusControl is written before the value is tested. A false result can therefore
            // still leave it naming the last required field that was checked.
            FocusControl = _key;

            // Only these cases count as empty: null, DateTime.MinValue, a negative Int32, a blank
            // or whitespace string, and false. For example, an Int32 gender of 0 passes but -1
            // fails, and values of any other type, such as Int64 or decimal, always pass.
            if (_value == null || ((_value.GetType() == typeof(DateTime) && (DateTime)_value == DateTime.MinValue) ||
                (_value.GetType() == typeof(Int32) && (Int32)_value < 0) ||
                (_value.GetType() == typeof(String) && string.IsNullOrEmpty(((String)_value).Trim())) ||
                (_value.GetType() == typeof(Boolean) && !((Boolean)_value))))
            {
              return true;
            }
          }
        }

        // The identity pass starts out required and is cleared when a configured document type is
        // matched, or when the configuration does not demand one.
        if (_one_ID_is_present)
        {
          _is_required = true;
          _focus_control = ENUM_CARDDATA_FIELD.ID;

          _enabled = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "Document", true);
          _document_type_list = GeneralParam.GetString(_general_param_subject, _antimoneylaunderingChar + "DocumentTypeList");


          // Pairs the DOC_TYPE code with the ID value, for example ("005", "X123"). If that code
          // equals "001" or "002" and that ID slot was filled, Add throws and the method returns
          // true.
          if (!string.IsNullOrEmpty(_document_type1) && !string.IsNullOrEmpty(_document_id_value))
          {
            _identification_list.Add(_document_type1, _document_id_value);
          }

          if (!String.IsNullOrEmpty(_document_type_list))
          {
            // Example: ID1 "ABC" was stored under "001", and a list of "001,002" contains it, so
            // identity is satisfied.
            foreach (string _document_one in _identification_list.Keys)
            {
              if (_document_type_list.Contains(_document_one))
              {
                _is_required = false;
              }
            }
            // Picks which field to highlight when no listed document was found, preferring
            // whichever of the first two ID fields the configuration lists.
            if (_document_type_list.Contains("001"))
            {
              _focus_control = ENUM_CARDDATA_FIELD.ID1;
            }
            else if (_document_type_list.Contains("002"))
            {
              _focus_control = ENUM_CARDDATA_FIELD.ID2;
            }
            else if (_user_data_to_check == PLAYER_DATA_TO_CHECK.BENEFICIARY)
            {
              _focus_control = ENUM_CARDDATA_FIELD.ID1;
            }
            else
            {
              _focus_control = ENUM_CARDDATA_FIELD.ID;
            }
          }
          else if (_enabled && _identification_list.Keys.Count > 0)
          {
            _is_required = false;
          }
          else if (!_enabled)
          {
            _is_required = false;
          }
          else if (_user_data_to_check == PLAYER_DATA_TO_CHECK.BENEFICIARY)
          {
            _focus_control = ENUM_CARDDATA_FIELD.ID1;
          }
          else
          {
            _focus_control = ENUM_CARDDATA_FIELD.ID;
          }

          // An empty document type always takes the focus, whatever branch was chosen above.
          if (_doc_type_empty)
          {
            _focus_control = ENUM_CARDDATA_FIELD.DOC_TYPE;
          }

          if (_is_required)
          {
            FocusControl = _focus_control;
            return true;
          }
        }

        // The scan pass also starts required. With DocScanTypeList set, some scanned code must
        // appear in that list; without it, any scan passes when DocScan is enabled, and nothing is
        // needed when DocScan is disabled.
        if (_scan_is_present)
        {
          _is_required = true;
          _focus_control = ENUM_CARDDATA_FIELD.DOC_SCAN;

          _enabled = GeneralParam.GetBoolean(_general_param_subject, _antimoneylaunderingChar + "DocScan", false);
          _document_scan_type_list = GeneralParam.GetString(_general_param_subject, _antimoneylaunderingChar + "DocScanTypeList");

          if (!String.IsNullOrEmpty(_document_scan_type_list))
          {
            // An empty scan value cannot satisfy a configured list, so the method reports DOC_SCAN
            // as missing.
            if (String.IsNullOrEmpty(_document_scan_value))
            {
              _is_required = true;
            }
            else
            {
              // Example: the value "005,012" with a list of "012" matches on "012" and passes.
              // Each piece is tested as a substring of the list string.
              foreach (String _document_scan in _document_scan_value.Split(','))
              {
                if (_document_scan_type_list.Contains(_document_scan))
                {
                  _is_required = false;
                }
              }
            }
          }
          else if (_enabled && _document_scan_value.Length > 0)
          {
            _is_required = false;
          }
          else if (!_enabled)
          {
            _is_required = false;
          }

          if (_is_required)
          {
            FocusControl = _focus_control;
            return true;
          }
        }

        return false;
      }

      catch (Exception)
      {
        // Any failure is treated as missing data, with FocusControl left at whatever it last held.
        return true;
      }
    }

    /// <summary>
    /// Whole-token match. For example, type 23 becomes "023", which matches "001,023" but not
    /// "0023" or "001, 023", because of the leading space. A null or empty list always gives false.
    /// </summary>
    public static bool IsDocumentTypeInList(ACCOUNT_HOLDER_ID_TYPE Type, string DocList)
    {
      string _document_type_id_str;

      if (String.IsNullOrEmpty(DocList))
      {
        return false;
      }

      _document_type_id_str = String.Format("{0,3:000}", (int)Type);

      foreach (String _document_one in DocList.Split(','))
      {
        if (_document_type_id_str == _document_one)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Convenience overload for callers that only need the yes or no answer.
    /// </summary>
    public Boolean IsAnyEmpty(CardData CardInfo)
    {
      ENUM_CARDDATA_FIELD _empty_field;

      return IsAnyEmpty(CardInfo, out _empty_field);
    }

    /// <summary>
    /// Appends the card's fields for the current check type and then validates them without
    /// forcing. Entries already in the list, including those from earlier calls, are checked as
    /// well. Check types not listed in the switch add nothing, so only existing entries are
    /// checked.
    /// </summary>
    public Boolean IsAnyEmpty(CardData CardInfo, out ENUM_CARDDATA_FIELD EmptyField)
    {
      switch (this._user_data_to_check)
      {
        case PLAYER_DATA_TO_CHECK.IRS_W2G:
        case PLAYER_DATA_TO_CHECK.IRS_1042S:

          this.Add(ENUM_CARDDATA_FIELD.NAME1, CardInfo.PlayerTracking.HolderName1);
          this.Add(ENUM_CARDDATA_FIELD.NAME3, CardInfo.PlayerTracking.HolderName3);
          this.Add(ENUM_CARDDATA_FIELD.NAME4, CardInfo.PlayerTracking.HolderName4);

          // The identification types come from the jackpot tax settings. An ID entry is added only
          // for each type that is specified; IRS_1042S uses only the first type, and for IRS forms
          // each ID added must be non-empty.
          if (Jackpot.JackpotTaxes.GetIdentificationType1() != ACCOUNT_HOLDER_ID_TYPE.NOT_SPECIFIED)
          {
            this.Add(ENUM_CARDDATA_FIELD.ID, CardInfo.PlayerTracking.GetHolderNumberId(Jackpot.JackpotTaxes.GetIdentificationType1()));
          }

          if (this._user_data_to_check == PLAYER_DATA_TO_CHECK.IRS_W2G && Jackpot.JackpotTaxes.GetIdentificationType2() != ACCOUNT_HOLDER_ID_TYPE.NOT_SPECIFIED)
          {
            this.Add(ENUM_CARDDATA_FIELD.ID, CardInfo.PlayerTracking.GetHolderNumberId(Jackpot.JackpotTaxes.GetIdentificationType2()));
          }

          this.Add(ENUM_CARDDATA_FIELD.BIRTHDATE, CardInfo.PlayerTracking.HolderBirthDate);
          this.Add(ENUM_CARDDATA_FIELD.GENDER, CardInfo.PlayerTracking.HolderGender);
          this.Add(ENUM_CARDDATA_FIELD.BIRTH_COUNTRY, CardInfo.PlayerTracking.HolderBirthCountry);
          this.Add(ENUM_CARDDATA_FIELD.STREET, CardInfo.PlayerTracking.HolderAddress01);
          this.Add(ENUM_CARDDATA_FIELD.ZIP, CardInfo.PlayerTracking.HolderZip);
          this.Add(ENUM_CARDDATA_FIELD.CITY, CardInfo.PlayerTracking.HolderCity);
          this.Add(ENUM_CARDDATA_FIELD.ADDRESS_COUNTRY, CardInfo.PlayerTracking.HolderAddressCountry);
          this.Add(ENUM_CARDDATA_FIELD.FEDERAL_ENTITY, CardInfo.PlayerTracking.HolderFedEntity);
          break;

        case PLAYER_DATA_TO_CHECK.ACCOUNT:
        case PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_ACCOUNT:
          // ID fields go first, so when an earlier ID is empty, its entry is set as the focus
          // before any later field.
          this.Add(ENUM_CARDDATA_FIELD.ID1, CardInfo.PlayerTracking.HolderId1);
          this.Add(ENUM_CARDDATA_FIELD.ID2, CardInfo.PlayerTracking.HolderId2);
          this.Add(ENUM_CARDDATA_FIELD.ID, CardInfo.PlayerTracking.HolderId);
          // Passed as Int32 so the DOC_TYPE case produces a zero-padded code, such as 5 becoming
          // "005".
          this.Add(ENUM_CARDDATA_FIELD.DOC_TYPE, (Int32)CardInfo.PlayerTracking.HolderIdType);
          // The scan codes are built from the holder's scanned documents, or from HolderId3Type as
          // a fallback.
          this.Add(ENUM_CARDDATA_FIELD.DOC_SCAN, this.GetDocumentTypes(CardInfo.PlayerTracking));
          this.Add(ENUM_CARDDATA_FIELD.EMAIL1, CardInfo.PlayerTracking.HolderEmail01);
          this.Add(ENUM_CARDDATA_FIELD.BIRTH_COUNTRY, CardInfo.PlayerTracking.HolderBirthCountry);
          this.Add(ENUM_CARDDATA_FIELD.BIRTHDATE, CardInfo.PlayerTracking.HolderBirthDate);
          this.Add(ENUM_CARDDATA_FIELD.WEDDING_DATE, CardInfo.PlayerTracking.HolderWeddingDate);
          this.Add(ENUM_CARDDATA_FIELD.MARITAL_STATUS, CardInfo.PlayerTracking.HolderMaritalStatus);
          this.Add(ENUM_CARDDATA_FIELD.GENDER, CardInfo.PlayerTracking.HolderGender);
          this.Add(ENUM_CARDDATA_FIELD.NAME1, CardInfo.PlayerTracking.HolderName1);
          this.Add(ENUM_CARDDATA_FIELD.NAME2, CardInfo.PlayerTracking.HolderName2);
          this.Add(ENUM_CARDDATA_FIELD.NAME3, CardInfo.PlayerTracking.HolderName3);
          this.Add(ENUM_CARDDATA_FIELD.NAME4, CardInfo.PlayerTracking.HolderName4);
          this.Add(ENUM_CARDDATA_FIELD.NATIONALITY, CardInfo.PlayerTracking.HolderNationality);
          this.Add(ENUM_CARDDATA_FIELD.OCCUPATION, CardInfo.PlayerTracking.HolderOccupationId);
          this.Add(ENUM_CARDDATA_FIELD.PHONE1, CardInfo.PlayerTracking.HolderPhone01);
          this.Add(ENUM_CARDDATA_FIELD.PHONE2, CardInfo.PlayerTracking.HolderPhone02);
          this.Add(ENUM_CARDDATA_FIELD.EMAIL1, CardInfo.PlayerTracking.HolderEmail01);
          this.Add(ENUM_CARDDATA_FIELD.EMAIL2, CardInfo.PlayerTracking.HolderEmail02);
          this.Add(ENUM_CARDDATA_FIELD.TWITTER, CardInfo.PlayerTracking.HolderTwitter);
          this.Add(ENUM_CARDDATA_FIELD.STREET, CardInfo.PlayerTracking.HolderAddress01);
          this.Add(ENUM_CARDDATA_FIELD.EXTERNAL_NUMBER, CardInfo.PlayerTracking.HolderExtNumber);
          this.Add(ENUM_CARDDATA_FIELD.COLONY, CardInfo.PlayerTracking.HolderAddress02);
          this.Add(ENUM_CARDDATA_FIELD.DELEGATION, CardInfo.PlayerTracking.HolderAddress03);
          this.Add(ENUM_CARDDATA_FIELD.CITY, CardInfo.PlayerTracking.HolderCity);
          this.Add(ENUM_CARDDATA_FIELD.ZIP, CardInfo.PlayerTracking.HolderZip);
          this.Add(ENUM_CARDDATA_FIELD.FEDERAL_ENTITY, CardInfo.PlayerTracking.HolderFedEntity);
          this.Add(ENUM_CARDDATA_FIELD.ADDRESS_COUNTRY, CardInfo.PlayerTracking.HolderAddressCountry);
          break;

        case PLAYER_DATA_TO_CHECK.BENEFICIARY:
        case PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_BENEFICIARY:
          this.Add(ENUM_CARDDATA_FIELD.ID1, CardInfo.PlayerTracking.BeneficiaryId1);
          this.Add(ENUM_CARDDATA_FIELD.ID2, CardInfo.PlayerTracking.BeneficiaryId2);
          // For beneficiaries the stored type value is used directly as the scan value, with no
          // lookup of scanned documents.
          this.Add(ENUM_CARDDATA_FIELD.DOC_SCAN, CardInfo.PlayerTracking.BeneficiaryId3Type);
          this.Add(ENUM_CARDDATA_FIELD.NAME1, CardInfo.PlayerTracking.BeneficiaryName1);
          this.Add(ENUM_CARDDATA_FIELD.NAME2, CardInfo.PlayerTracking.BeneficiaryName2);
          this.Add(ENUM_CARDDATA_FIELD.NAME3, CardInfo.PlayerTracking.BeneficiaryName3);
          this.Add(ENUM_CARDDATA_FIELD.GENDER, CardInfo.PlayerTracking.BeneficiaryGender);
          this.Add(ENUM_CARDDATA_FIELD.OCCUPATION, CardInfo.PlayerTracking.BeneficiaryOccupationId);
          this.Add(ENUM_CARDDATA_FIELD.BIRTHDATE, CardInfo.PlayerTracking.BeneficiaryBirthDate);
          break;
      }

      return this.IsAnyEmpty(false, out EmptyField);
    }
    #endregion

    #region Private functions

    /// <summary>
    /// Builds the comma-separated code list used by the scan pass. Scanned document names
    /// "005a.jpg" and "012b.jpg" give "005,012"; with no scanned documents it falls back to
    /// HolderId3Type, otherwise it returns an empty string.
    /// </summary>
    private string GetDocumentTypes(CardData.PlayerTrackingData playerTracking)
    {
      string documentTypes = string.Empty;
      List<string> loadedDocTypes = new List<string>();
      if (playerTracking.HolderScannedDocs != null && playerTracking.HolderScannedDocs.Count > 0)
      {
        foreach (IDocument holderDoc in playerTracking.HolderScannedDocs)
        {
          // A name shorter than three characters throws ArgumentOutOfRangeException. This runs
          // while the list is being filled, before IsAnyEmpty's try block, so the exception
          // reaches the caller.
          loadedDocTypes.Add(holderDoc.Name.Substring(0, 3));
        }

        documentTypes = string.Join(",", loadedDocTypes.ToArray());
      }
      else if (!string.IsNullOrEmpty(playerTracking.HolderId3Type))
      {
        documentTypes = playerTracking.HolderId3Type;
      }
      return documentTypes;
    }
    #endregion
  }
}
