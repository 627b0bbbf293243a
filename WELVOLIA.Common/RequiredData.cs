/*
 * Collects pairs of a card-data field and its value, decides from general parameters which of them
 * are mandatory for the kind of person being checked, and reports the first mandatory one left
 * empty. Callers either add pairs with Add and call IsAnyEmpty(Boolean, out ...) directly, or call
 * IsAnyEmpty(CardData, ...), which fills the list from the card's player-tracking data and then
 * runs the same check. For the two ticket cases that filling goes through LoadIRSFields and
 * AddIRSRequiredData. The check walks every entry, then runs two follow-up passes, one for
 * identity documents and one for scanned documents, using state gathered during the walk. The
 * check kind passed to the constructor selects the parameter group and key prefix for every
 * lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.CommonExtended;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Each entry's Key is an ENUM_CARDDATA_FIELD or a plain Int32 (1000 plus an identification type
  /// id for document-type entries), and its Value is the raw field value. Order matters because
  /// IsAnyEmpty stops at the first mandatory empty entry.
  /// </summary>
  public class RequiredData : List<DictionaryEntry>
  {
    /// <summary>
    /// Which person or case is validated. Both IsAnyEmpty overloads read it to pick parameter names
    /// and which card fields to add. It is public and can be reassigned between checks.
    /// </summary>
    public Legacy.PLAYER_DATA_TO_CHECK _user_data_to_check;

    #region Constructor

    /// <summary>
    /// Sets the check kind that IsAnyEmpty uses to choose the parameter group and key prefix and,
    /// in the CardData overload, which fields to add.
    /// </summary>
    public RequiredData(Legacy.PLAYER_DATA_TO_CHECK UserDataToCheck)
    {
      _user_data_to_check = UserDataToCheck;
    }

    /// <summary>
    /// Leaves _user_data_to_check at the enum's default value; assign the field before calling
    /// IsAnyEmpty if another kind of check is wanted.
    /// </summary>
    public RequiredData()
      : base()
    {
    }

    #endregion 

    #region Public Methods

    /// <summary>
    /// Add an object to the list.
    /// </summary>
    public void Add(Legacy.ENUM_CARDDATA_FIELD Control, Object Value)
    {
      // Stores the enum as the boxed key; IsAnyEmpty casts it straight back to the enum.
      this.Add(new DictionaryEntry(Control, Value));
    }

    /// <summary>
    /// Used for keys that have no named enum member, such as 1000 plus an identification type id
    /// from AddIRSRequiredData; IsAnyEmpty sends such keys to its default case.
    /// </summary>
    public void Add(int Control, Object Value)
    {
      this.Add(new DictionaryEntry(Control, Value));
    }

    /// <summary>
    /// Returns true when a mandatory entry is empty, when a document pass decides an identity or
    /// scanned document is missing, or when any exception is thrown; FocusControl names the field
    /// to focus. With ForcedRequired the switch is skipped, so the document state is never gathered
    /// and the document passes never run. For beneficiary checks it returns false at once, with
    /// FocusControl 0, when HasBeneficiaryAndNotAMLExternalControl is false.
    /// </summary>
    public Boolean IsAnyEmpty(Boolean ForcedRequired, out Legacy.ENUM_CARDDATA_FIELD FocusControl)
    {
      Legacy.ENUM_CARDDATA_FIELD _control_id;
      Legacy.ENUM_CARDDATA_FIELD _document_field;
      Boolean _control_is_mandatory;
      String _document_type_list_field;
      String _account_prefix_field;
      Object _val;
      Int32 _doc_type;
      Boolean _doc_scan;
      Boolean _general_doc_scan;
      Boolean _document_valid;
      String _document_type_list;
      String _doc_scan_type_list;
      Boolean _doc_scan_is_valid;
      String _document_keys;
      String _holder_id;
      String _account_prefix;
      Boolean _dates_correct;
      Dictionary<String, String> _account_documents;
      IdentificationTypesController _ctr_identificationTypes;

      // Created once per call and used only in the default case to enumerate identification types.
      _ctr_identificationTypes = new IdentificationTypesController(Log.GetLogger());

      FocusControl = 0;
      _control_is_mandatory = false;
      _account_prefix_field = String.Empty;
      _doc_type = 0;
      _doc_scan = false;
      _dates_correct = false;
      _general_doc_scan = false;
      _document_type_list_field = String.Empty;
      _doc_scan_type_list = String.Empty;
      _doc_scan_is_valid = false;
      _document_type_list = String.Empty;
      _document_keys = String.Empty;
      _holder_id = String.Empty;
      _account_prefix = String.Empty;

      _document_valid = false;

      _account_documents = new Dictionary<string, string>();

      _document_field = 0;

      // Parameter group for every lookup below; beneficiary checks switch to their own group.
      _account_prefix_field = "Account.RequestedField";
      if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.BENEFICIARY ||
          this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_BENEFICIARY)
      {
        _account_prefix_field = "Beneficiary.RequestedField";

        // When this returns false, beneficiary checks stop here with false, so nothing is reported
        // missing.
        if (!WELVOLIA.CommonA.Misc.HasBeneficiaryAndNotAMLExternalControl())
        {
          return false;
        }
      }

      // The key prefix is joined to each field name. For example, an anti-money-laundering
      // beneficiary reads group "Beneficiary.RequestedField" with key "AntiMoneyLaundering.Name1",
      // while a plain holder check keeps an empty prefix and reads "Name1".
      if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_HOLDER ||
          this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_BENEFICIARY)
      {
        _account_prefix = "AntiMoneyLaundering.";
      }

      // The two ticket check kinds use residency-specific prefixes.
      if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_RESIDENT)
      {
        _account_prefix = "IRS.Resident.";
      }

      if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_NON_RESIDENT)
      {
        _account_prefix = "IRS.NonResident.";
      }

      try
      {
        // Walks entries in insertion order and returns on the first mandatory one that is empty,
        // so earlier entries win the focus.
        foreach (DictionaryEntry _item in this)
        {
          // A key of any other type fails this cast, and the catch below turns that into a true
          // result.
          _control_id = (Legacy.ENUM_CARDDATA_FIELD)_item.Key;
          _val = _item.Value;

          // Forced mode marks every entry mandatory and skips the switch, so only the generic
          // value test below applies.
          if (ForcedRequired)
          {
            _control_is_mandatory = true;
          }
          else
          {
            // Each case sets whether this entry is mandatory, mostly from a Boolean parameter.
            // Some cases also rewrite _val so that the generic test after the switch treats it
            // correctly. Others only collect values for the document passes.
            switch (_control_id)
            {
              case Legacy.ENUM_CARDDATA_FIELD.HolderName1:
                // Name fields read keys such as prefix + "Name1"; only the value test after the
                // switch decides whether they are empty.
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Name1", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderName2:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Name2", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderName3:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Name3", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderName4:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Name4", false);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderId1:
                if (_val == null)
                {
                  _val = String.Empty;
                }
                if (!string.IsNullOrEmpty(_val.ToString()))
                {
                  // A non-empty CURP value is recorded under its three-digit type code for the
                  // identity document pass; format "000" pads, so type 7 becomes "007". The field
                  // itself is never mandatory here. A second non-empty HolderId1 entry would make
                  // Dictionary.Add throw, and the catch turns that into true.
                  _account_documents.Add(String.Format("{0,3:000}", (Int32)Legacy.ACCOUNT_HOLDER_ID_TYPE.CURP), _val.ToString()); // Doc OK
                }
                _control_is_mandatory = false;
                _document_valid = true;
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderId2:
                if (_val == null)
                {
                  _val = String.Empty;
                }
                if (!string.IsNullOrEmpty(_val.ToString()))
                {
                  // Same as HolderId1, but recorded under the RFC type code.
                  _account_documents.Add(String.Format("{0,3:000}", (Int32)Legacy.ACCOUNT_HOLDER_ID_TYPE.RFC), _val.ToString()); // Doc OK
                }
                _control_is_mandatory = false;
                _document_valid = true;
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderId:
                // For ticket checks the holder id is mandatory and goes through the generic empty
                // test. Otherwise it is only kept as text for the identity document pass, with
                // null treated as empty.
                if (_user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_RESIDENT || _user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_NON_RESIDENT)
                {
                  _control_is_mandatory = true;
                }
                else
                {
                  if (_val == null)
                  {
                    _val = String.Empty;
                  }
                  _val = _val.ToString();
                  _holder_id = _val.ToString();
                  _control_is_mandatory = false;
                  _document_valid = true;
                }
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderIdType:
                // An empty type falls back to the HolderScanedDocs entry in this list. If that
                // entry exists and has a value, the type is taken as PASSPORT. Otherwise
                // _dates_correct is set, which later moves the identity focus to HolderIdType.
                if (_val == null || String.IsNullOrEmpty(_val.ToString()))
                {
                  if (Exists(x => (Legacy.ENUM_CARDDATA_FIELD)x.Key == Legacy.ENUM_CARDDATA_FIELD.HolderScanedDocs))
                  {
                    DictionaryEntry _code = Find(x => (Legacy.ENUM_CARDDATA_FIELD)x.Key == Legacy.ENUM_CARDDATA_FIELD.HolderScanedDocs);
                    _val = _code.Value;

                    if (_val == null || string.IsNullOrEmpty(_val.ToString()))
                    {
                      _val = String.Empty;
                      _dates_correct = true;
                      // This break leaves the switch, not the loop, so the generic test still runs
                      // for this entry.
                      break;
                    }
                    else
                    {
                      _val = Legacy.ACCOUNT_HOLDER_ID_TYPE.PASSPORT;
                    }
                  }
                  else
                  {
                    _val = String.Empty;
                    _dates_correct = true;
                    break;
                  }

                }

                // Numeric types are padded to three digits, so 3 becomes "003", which lets them be
                // compared with _account_documents keys and the comma-separated type lists.
                if (Int32.TryParse(_val.ToString(), out _doc_type))
                  _val = String.Format("{0,3:000}", _doc_type);

                if (!string.IsNullOrEmpty(_val.ToString()))
                {
                  _document_type_list = _val.ToString();
                }
                _control_is_mandatory = false;
                _document_valid = true;
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderBirthDate:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "BirthDate", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderGender:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Gender", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderOccupationId:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Occupation", true);
                // Null, empty or Int32 0 become -1 so that the generic test, which treats a
                // negative Int32 as empty, catches an unset occupation when it is mandatory.
                if (_val == null || string.IsNullOrEmpty(_val.ToString()) || (_val.GetType() == typeof(Int32) && (int)_val == 0))
                {
                  _val = -1;
                }
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderEmail01:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Email1", false);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderEmail02:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Email2", false);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderPhone01:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Phone1", false);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderPhone02:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Phone2", false);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderBirthCountry:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "BirthCountry", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderNationality:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Nationality", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderAddress01:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderExtNumber:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "ExtNum", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderAddress02:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address02", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderAddress03:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address03", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderCity:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "City", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderZip:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Zip", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderFedEntity:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "FedEntity", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderAddressCountry:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "AddressCountry", true);
                break;

              // Beneficiary address entries read the same key names as the holder ones; the group
              // and prefix chosen at the top tell the two apart.
              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryAddress01:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryExtNumber:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "ExtNum", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryAddress02:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address02", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryAddress03:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Address03", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryCity:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "City", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryZip:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Zip", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryFedEntity:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "FedEntity", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.BeneficiaryAddressCountry:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "AddressCountry", true);
                break;

              // Keeps the comma-separated document type codes for the scan pass after the loop;
              // the entry is not tested itself.
              case Legacy.ENUM_CARDDATA_FIELD.HolderDocument:
                if (_val == null)
                {
                  _val = String.Empty;
                }
                _doc_scan = true;
                _document_keys = _val.ToString();
                _control_is_mandatory = false;
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderMaritalStatus:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "MaritalStatus", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderWeddingDate:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "WeddingDate", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderTwitterAccount:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "TwitterAccount", true);
                break;

              case Legacy.ENUM_CARDDATA_FIELD.HolderFacebookAccount:
                _control_is_mandatory = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "FacebookAccount", true);
                break;

              // Mandatory only when no scanned document is present, the Document flag is on, a
              // DocumentTypeList is set, and that list contains the country's required type. That
              // type is PASSPORT for "US", DRIVER_LICENSE for "BZ", or 0 ("000") otherwise. In
              // that case _val is the empty string, so the generic test returns true with focus on
              // this field.
              case Legacy.ENUM_CARDDATA_FIELD.HolderScanedDocs:
                _control_is_mandatory = false;
                if (_val != null && !String.IsNullOrEmpty(_val.ToString()))
                {
                  // This break leaves the switch with the entry optional, because a scanned
                  // document is present.
                  break;
                }
                else
                {
                  _val = String.Empty;
                }
                _general_doc_scan = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Document", true);
                _document_type_list_field = GeneralParam.GetString(_account_prefix_field, _account_prefix + "DocumentTypeList");
                if (!_general_doc_scan || String.IsNullOrEmpty(_document_type_list_field))
                {
                  break;
                }

                var _is_mandatory_pass_port = 0;
                if (Resource.CountryISOCode2 == "US")
                {
                  _is_mandatory_pass_port = (int)Legacy.ACCOUNT_HOLDER_ID_TYPE.PASSPORT;
                }
                else if (Resource.CountryISOCode2 == "BZ")
                {
                  _is_mandatory_pass_port = (int)Legacy.ACCOUNT_HOLDER_ID_TYPE.DRIVER_LICENSE;
                }
                var _document = string.Format("{0,3:000}", _is_mandatory_pass_port);
                // Contains is a plain substring test on the raw list string, not a match against
                // its split items.
                if (!_document_type_list_field.Contains(_document))
                {
                  break;
                }
                _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderScanedDocs;
                _control_is_mandatory = true;
                break;

              default:

                // Other keys, including the 1000-plus-type entries from AddIRSRequiredData, are
                // mandatory only if they equal 1000 plus an identification type id whose
                // three-digit code appears in DocumentTypeList. For example, key 1002 matches type
                // 2 and is mandatory if the list holds "002". A database transaction is opened for
                // each entry that reaches this case.
                _control_is_mandatory = false;

                using (DB_TRX _db_trx = new DB_TRX())
                {
                  foreach (KeyValuePair<int, string> _typedoc in _ctr_identificationTypes.IdentificationTypesBusinessLogic.GetIdentificationTypes(_db_trx.SqlTransaction))
                  {
                    if (Convert.ToInt16(_control_id) == 1000 + Convert.ToInt16(_typedoc.Key))
                    {
                      String _Types = GeneralParam.GetString(_account_prefix_field, _account_prefix + "DocumentTypeList", "");
                      int _type = _typedoc.Key;
                      _control_is_mandatory = _Types.Contains(_type.ToString("000"));
                      // This break ends the search over identification types, not the switch.
                      break;
                    }
                  }
                }

                break;
            }
          }

          if (_control_is_mandatory)
          {
            // FocusControl is set before the value test, so after a false result it may still name
            // the last mandatory field seen; rely on it only when true is returned.
            FocusControl = _control_id;
            // Empty means null, DateTime.MinValue, a negative Int32, a blank or whitespace-only
            // string, or false. A non-null value of any other type always counts as filled.
            if (_val == null || (_val.GetType() == typeof(DateTime) && (DateTime)_val == DateTime.MinValue)
                             || (_val.GetType() == typeof(Int32) && (Int32)_val < 0)
                             || (_val.GetType() == typeof(String) && String.IsNullOrEmpty(((String)_val).Trim()))
                             || (_val.GetType() == typeof(Boolean) && !((Boolean)_val)))
            {
              return true;
            }
          }
        }

        //FOR DOCUMENTS - PASSPORT, DRIVER, IFE, ETC.-
        if (_document_valid)
        {
          // Runs only if an identity entry was seen: HolderId1, HolderId2, a non-ticket HolderId,
          // or a HolderIdType that resolved to a value. The flag starts true and the rules below
          // may clear it. The pass reports a gap only if the flag stays true and _holder_id is
          // empty.
          _doc_scan_is_valid = true;
          _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId;
          _general_doc_scan = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "Document", true);
          _document_type_list_field = GeneralParam.GetString(_account_prefix_field, _account_prefix + "DocumentTypeList");

          // Pairs the id type with the holder id for the list check, unless that type code or that
          // id text is already recorded.
          if (!String.IsNullOrEmpty(_document_type_list) && !String.IsNullOrEmpty(_holder_id)
            && !_account_documents.ContainsKey(_document_type_list) && !_account_documents.ContainsValue(_holder_id))
          {
            _account_documents.Add(_document_type_list, _holder_id);
          }

          // With a type list set, any recorded document type missing from the list clears the
          // flag. The focus then goes to HolderId1 if the CURP code is listed, HolderId2 if the
          // RFC code is listed, otherwise HolderId1 for beneficiaries and HolderId for everyone
          // else.
          if (!String.IsNullOrEmpty(_document_type_list_field))
          {
            foreach (var _doc in _account_documents.Keys)
            {
              if (!_document_type_list_field.Contains(_doc))
              {
                _doc_scan_is_valid = false;
              }
            }

            if (_document_type_list_field.Contains(String.Format("{0,3:000}", (Int32)Legacy.ACCOUNT_HOLDER_ID_TYPE.CURP)))
            {
              _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId1;
            }
            else if (_document_type_list_field.Contains(String.Format("{0,3:000}", (Int32)Legacy.ACCOUNT_HOLDER_ID_TYPE.RFC)))
            {
              _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId2;
            }
            else if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.BENEFICIARY)
            {
              _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId1;
            }
            else
            {
              _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId;
            }
          }
          else if (_general_doc_scan && _account_documents.Keys.Count > 0)
          {
            // Without a type list, the flag is cleared when Document is on and documents were
            // recorded, or when Document is off. Only Document on with nothing recorded keeps it,
            // focusing HolderId1 for beneficiaries and HolderId otherwise.
            _doc_scan_is_valid = false;
          }
          else if (!_general_doc_scan)
          {
            _doc_scan_is_valid = false;
          }
          else if (this._user_data_to_check == Legacy.PLAYER_DATA_TO_CHECK.BENEFICIARY)
          {
            _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId1;
          }
          else
          {
            _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderId;
          }

          if (_dates_correct)
          {
            // An empty HolderIdType with no scanned documents moves the focus to HolderIdType,
            // whatever was chosen above.
            _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderIdType;
          }

          // Example: no type list, Document on, no CURP or RFC value and a blank holder id.
          // Nothing is recorded, the flag stays true, and the method returns true with focus on
          // HolderId.
          if (_doc_scan_is_valid && String.IsNullOrEmpty(_holder_id))
          {
            FocusControl = _document_field;
            return true;
          }
        }

        //FOR DOCUMENTS - SCAN-
        if (_doc_scan)
        {
          // Runs only if a HolderDocument entry was seen outside forced mode. _doc_scan is reused
          // here to hold the DocScan parameter.
          _doc_scan_is_valid = true;
          _document_field = Legacy.ENUM_CARDDATA_FIELD.HolderDocument;
          _doc_scan = GeneralParam.GetBoolean(_account_prefix_field, _account_prefix + "DocScan", false);
          _doc_scan_type_list = GeneralParam.GetString(_account_prefix_field, _account_prefix + "DocScanTypeList");

          // With a DocScanTypeList set, empty keys keep the flag and any key found in the list
          // (substring test) clears it. For example, list "001,003" with keys "003" clears it, so
          // nothing is reported, while keys "" reports HolderDocument.
          if (!String.IsNullOrEmpty(_doc_scan_type_list))
          {
            if (string.IsNullOrEmpty(_document_keys))
            {
              _doc_scan_is_valid = true;
            }
            else
            {
              foreach (var _key in _document_keys.Split(','))
              {
                if (_doc_scan_type_list.Contains(_key))
                {
                  _doc_scan_is_valid = false;
                }
              }
            }
          }
          else if (_doc_scan && _document_keys.Length > 0)
          {
            // Without a DocScanTypeList, the flag survives only when DocScan is on and no keys
            // were given.
            _doc_scan_is_valid = false;
          }
          else if (!_doc_scan)
          {
            _doc_scan_is_valid = false;
          }

          if (_doc_scan_is_valid)
          {
            FocusControl = _document_field;
            return true;
          }
        }

        // Every mandatory entry was filled and neither document pass reported a gap.
        return false;
      }
      catch (Exception)
      {
        // Any exception is reported as missing data, including a failed key cast, a duplicate
        // document code or an error from the identification type lookup. FocusControl keeps its
        // last assigned value.
        return true;
      }
    }

    /// <summary>
    /// Checks whether a type's three-digit code is one of the comma-separated items in DocList,
    /// compared whole and untrimmed. Type 2 in "001,002" gives true, but in "001, 002" gives false
    /// because that item is " 002". A null or empty list gives false.
    /// </summary>
    public static Boolean IsDocumentTypeInList(Legacy.ACCOUNT_HOLDER_ID_TYPE Type, String DocList)
    {
      if (String.IsNullOrEmpty(DocList))
      {
        return false;
      }

      String _doc_type_str;

      _doc_type_str = ((Int32)Type).ToString("000");

      foreach (var _docType in DocList.Split(','))
      {
        if (_doc_type_str == _docType)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Overload that discards the focus field; it fills the list like the overload below, so
    /// entries build up on this instance.
    /// </summary>
    public Boolean IsAnyEmpty(CardData CardInfo)
    {
      Legacy.ENUM_CARDDATA_FIELD _empty_field;
      return IsAnyEmpty(CardInfo, out _empty_field);
    }

    /// <summary>
    /// Validates if a CardData has some require field that needs to be checked.
    /// </summary>
    public Boolean IsAnyEmpty(CardData CardInfo, out Legacy.ENUM_CARDDATA_FIELD EmptyField)
    {
      // Adds entries for the current check kind, then validates them without forcing. Entries are
      // appended, so calling this twice on one instance checks both sets. Check kinds with no case
      // here add nothing and check only what is already in the list.
      switch (_user_data_to_check)
      {
        case Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_RESIDENT:
          // Ticket checks add only the fields switched on in the IRS parameters for that
          // residency.
          List<string> _irs_resident_fields = LoadIRSFields("Resident");
          AddIRSRequiredData(_irs_resident_fields, CardInfo);
          break;
        case Legacy.PLAYER_DATA_TO_CHECK.TITO_TICKET_NON_RESIDENT:
          List<string> _irs_non_resident_fields = LoadIRSFields("NonResident");
          AddIRSRequiredData(_irs_non_resident_fields, CardInfo);
          break;
        case Legacy.PLAYER_DATA_TO_CHECK.HOLDER:
        case Legacy.PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_HOLDER:
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderId1, CardInfo.PlayerTracking.HolderId1);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderId2, CardInfo.PlayerTracking.HolderId2);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderId, CardInfo.PlayerTracking.HolderId);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderIdType, (Int32)CardInfo.PlayerTracking.HolderIdType);
          // The document entry holds the comma-separated type codes from GetDocumentTypes, which
          // the scan pass compares with DocScanTypeList.
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderDocument, GetDocumentTypes(CardInfo.PlayerTracking));
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderEmail01, CardInfo.PlayerTracking.HolderEmail01);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderBirthCountry, CardInfo.PlayerTracking.HolderBirthCountry);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderBirthDate, CardInfo.PlayerTracking.HolderBirthDate);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderWeddingDate, CardInfo.PlayerTracking.HolderWeddingDate);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderMaritalStatus, CardInfo.PlayerTracking.HolderMaritalStatus);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderGender, CardInfo.PlayerTracking.HolderGender);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName1, CardInfo.PlayerTracking.HolderName1);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName2, CardInfo.PlayerTracking.HolderName2);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName3, CardInfo.PlayerTracking.HolderName3);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName4, CardInfo.PlayerTracking.HolderName4);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderNationality, CardInfo.PlayerTracking.HolderNationality);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderOccupationId, CardInfo.PlayerTracking.HolderOccupationId);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderPhone01, CardInfo.PlayerTracking.HolderPhone01);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderPhone02, CardInfo.PlayerTracking.HolderPhone02);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderEmail01, CardInfo.PlayerTracking.HolderEmail01);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderEmail02, CardInfo.PlayerTracking.HolderEmail02);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderTwitterAccount, CardInfo.PlayerTracking.HolderTwitter);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderFacebookAccount, CardInfo.PlayerTracking.HolderFacebook);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress01, CardInfo.PlayerTracking.HolderAddress01);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderExtNumber, CardInfo.PlayerTracking.HolderExtNumber);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress02, CardInfo.PlayerTracking.HolderAddress02);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress03, CardInfo.PlayerTracking.HolderAddress03);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderCity, CardInfo.PlayerTracking.HolderCity);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderZip, CardInfo.PlayerTracking.HolderZip);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderFedEntity, CardInfo.PlayerTracking.HolderFedEntity);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddressCountry, CardInfo.PlayerTracking.HolderAddressCountry);
          break;
        case Legacy.PLAYER_DATA_TO_CHECK.BENEFICIARY:
        case Legacy.PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_BENEFICIARY:
          // Beneficiary values are stored under Holder keys so the same switch cases apply, with
          // the beneficiary group selected in IsAnyEmpty. No HolderId or HolderIdType is added, so
          // _holder_id stays empty in the identity document pass.
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderId1, CardInfo.PlayerTracking.BeneficiaryId1);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderId2, CardInfo.PlayerTracking.BeneficiaryId2);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderDocument, CardInfo.PlayerTracking.BeneficiaryId3Type);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName1, CardInfo.PlayerTracking.BeneficiaryName1);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName2, CardInfo.PlayerTracking.BeneficiaryName2);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderName3, CardInfo.PlayerTracking.BeneficiaryName3);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderGender, CardInfo.PlayerTracking.BeneficiaryGender);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderOccupationId, CardInfo.PlayerTracking.BeneficiaryOccupationId);
          Add(Legacy.ENUM_CARDDATA_FIELD.HolderBirthDate, CardInfo.PlayerTracking.BeneficiaryBirthDate);
          break;
      }

      return IsAnyEmpty(false, out EmptyField);
    }

    /// <summary>
    /// Builds the HolderDocument value from the first three characters of each scanned document's
    /// Name, joined by commas; names "001a" and "003b" give "001,003". With no scanned documents it
    /// returns HolderId3Type if that is set, otherwise an empty string.
    /// </summary>
    private string GetDocumentTypes(CardData.PlayerTrackingData playerTracking)
    {
      string _result=string.Empty;
      List<string> _types = new List<string>();
      if (playerTracking.HolderScannedDocs != null && playerTracking.HolderScannedDocs.Count > 0)
      {
        foreach(var doc in playerTracking.HolderScannedDocs)
        {
          _types.Add(doc.Name.Substring(0, 3));
        }

        _result=string.Join(",",_types.ToArray());
      }

      else if (!string.IsNullOrEmpty(playerTracking.HolderId3Type))
      {
        _result = playerTracking.HolderId3Type;
      }

      return _result;
    }

    private void AddIRSRequiredData(List<string> IRSFields, CardData CardInfo)
    {
      // Called for ticket checks with names from LoadIRSFields. LoadAccountDocuments runs before
      // CustomerDocs is read in the document-type case.
      CardInfo.LoadAccountDocuments(null, null);
      foreach (string _IRSField in IRSFields)
      {
        // Only the part before the first underscore picks the case; a name that matches no case
        // adds nothing.
        string _fieldName = _IRSField.Split('_')[0];
        switch (_fieldName)
        {
          case "HolderAddress":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress01, CardInfo.PlayerTracking.HolderAddress01);
            break;
          case "HolderAddress02":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress02, CardInfo.PlayerTracking.HolderAddress02);
            break;
          case "HolderAddress03":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddress03, CardInfo.PlayerTracking.HolderAddress03);
            break;
          case "HolderAddressCountry":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderAddressCountry, CardInfo.PlayerTracking.HolderAddressCountry);
            break;
          case "HolderBirthCountry":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderBirthCountry, CardInfo.PlayerTracking.HolderBirthCountry);
            break;
          case "HolderBirthDate":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderBirthDate, CardInfo.PlayerTracking.HolderBirthDate);
            break;
          case "HolderCity":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderCity, CardInfo.PlayerTracking.HolderCity);
            break;
          case "HolderDocument":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderDocumentId1, CardInfo.PlayerTracking.HolderDocumentId1);
            break;
          case "HolderEmail1":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderEmail01, CardInfo.PlayerTracking.HolderEmail01);
            break;
          case "HolderEmail2":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderEmail02, CardInfo.PlayerTracking.HolderEmail02);
            break;
          case "HolderExpirationDocumentDate":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderExpirationDocumentDate, CardInfo.PlayerTracking.HolderExpirationDate);
            break;
          case "HolderExtNum":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderExtNumber, CardInfo.PlayerTracking.HolderExtNumber);
            break;
          case "HolderFedEntity":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderFedEntity, CardInfo.PlayerTracking.HolderFedEntity);
            break;
          case "HolderGender":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderGender, CardInfo.PlayerTracking.HolderGender);
            break;
          case "HolderMaritalStatus":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderMaritalStatus, CardInfo.PlayerTracking.HolderMaritalStatus);
            break;
          case "HolderName1":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderName1, CardInfo.PlayerTracking.HolderName1);
            break;
          case "HolderName2":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderName2, CardInfo.PlayerTracking.HolderName2);
            break;
          case "HolderName3":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderName3, CardInfo.PlayerTracking.HolderName3);
            break;
          case "HolderName4":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderName4, CardInfo.PlayerTracking.HolderName4);
            break;
          case "HolderNationality":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderNationality, CardInfo.PlayerTracking.HolderNationality);
            break;
          case "HolderOccupation":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderOccupationId, CardInfo.PlayerTracking.HolderOccupation);
            break;
          case "HolderPhone1":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderPhone01, CardInfo.PlayerTracking.HolderPhone01);
            break;
          case "HolderPhone2":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderPhone02, CardInfo.PlayerTracking.HolderPhone02);
            break;
          case "HolderTwitterAccount":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderTwitterAccount, CardInfo.PlayerTracking.HolderTwitter);
            break;
          case "HolderFecbookAccount":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderFacebookAccount, CardInfo.PlayerTracking.HolderFacebook);
            break;
          case "HolderWeddingDate":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderWeddingDate, CardInfo.PlayerTracking.HolderWeddingDate);
            break;
          case "HolderZip":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderZip, CardInfo.PlayerTracking.HolderZip);
            break;
          case "HolderCountryPhoneCode":
            Add(Legacy.ENUM_CARDDATA_FIELD.HolderCountryPhoneCode, CardInfo.PlayerTracking.HolderCountryPhoneCode);
            break;
          case "HolderDocumentTypeList":
            {
              // A name like "HolderDocumentTypeList_002" adds key 1000 + 2 = 1002, with true or
              // false for whether CustomerDocs contains "002". A false value counts as empty in
              // IsAnyEmpty when the default case finds the type listed. The suffix must be numeric
              // for Convert.ToInt16.
              string _idType = _IRSField.Split('_').Length > 1 ? _IRSField.Split('_')[1] : String.Empty;
              if (_idType != String.Empty)
              {
                Add(1000 + Convert.ToInt16(_idType), CardInfo.CustomerDocs.Contains(_idType));
              }
            }
            break;
        }
      }
    } //AddIRSRequiredData

    /// <summary>
    /// Returns field names built from general parameters whose keys start with
    /// "Account.RequestedField.IRS." plus GeneralParamIRS. A key whose value is "1" becomes
    /// "Holder" plus its tail, so "Account.RequestedField.IRS.Resident.Name1" gives "HolderName1".
    /// A DocumentTypeList key whose value is not "1" yields one name per comma-separated item:
    /// value "001,002" gives "HolderDocumentTypeList_001" and "HolderDocumentTypeList_002".
    /// </summary>
    public static List<string> LoadIRSFields(string GeneralParamIRS)
    {
      string _fieldName;
      List<string> _fields = new List<string>();
      // If the service returns a different runtime type, this cast throws InvalidCastException.
      Dictionary<string, string> _generalParams = (Dictionary<string, string>)GeneralParamService.GetDictionary();

      foreach (KeyValuePair<string, string> _generalParam in _generalParams)
      {
        _fieldName = "";
        if (_generalParam.Key.StartsWith("Account.RequestedField.IRS." + GeneralParamIRS) &&
                                            _generalParam.Value == "1")
        {
          //Add field
          _fieldName = "Holder" + _generalParam.Key.Replace("Account.RequestedField.", "").Replace("IRS.", "").Replace(GeneralParamIRS + ".", "");
          if (_fieldName != "" && !_fields.Contains(_fieldName))
          {
            _fields.Add(_fieldName);
          }
        }
        else if (_generalParam.Key.StartsWith("Account.RequestedField.IRS." + GeneralParamIRS + ".DocumentTypeList"))
        {
          //Add document type
          string[] _documents = _generalParam.Value.Split(',');
          foreach (var d in _documents)
          {
            // The replacements strip the group, "IRS." and the residency segment, leaving the
            // document list name.
            _fieldName = "Holder" + _generalParam.Key.Replace("Account.RequestedField.", "").Replace("IRS.", "").Replace(GeneralParamIRS + ".", "");
            if (_fieldName != "" && !_fields.Contains(_fieldName))
            {
              // Each item is appended after an underscore, which AddIRSRequiredData splits off
              // again.
              _fields.Add(_fieldName + "_" + d);
            }
          }
        }
      }
      // List order follows the dictionary's enumeration and becomes the order in which IsAnyEmpty
      // meets the ticket fields.
      return _fields;
    }

    #endregion // Public Methods

  }
}
