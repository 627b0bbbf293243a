/*
 * Builds the printed voucher for a change to an account holder's personal data. The constructor
 * loads the header, template and footer texts, adds the general voucher data, and then fills the
 * body with a title, the account info lines taken from the card data, and a list of "label: value"
 * lines. GenerateVoucherDataInfo builds that list. It checks a visibility flag per field under
 * "Account.VisibleField", the identification-type settings and a beneficiary check, and formats
 * most entries through DataInfo. The address parts are joined into one line, and the federal
 * entity name in it is looked up by GetHolderFedEntity from the states table.
 */
using System;
using System.Data;
using WELVOLIA.Common;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Represents a card holder update voucher
  /// </summary>
  public class VoucherCardHolderUpdate : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="VoucherCardHolderUpdate" /> class.
    /// </summary>
    /// <param name="Account"> Player info </param>
    public VoucherCardHolderUpdate(CardData Account,
                                   OperationCode OperationCode,
                                   PrintMode Mode,
                                   System.Data.SqlClient.SqlTransaction SQLTransaction) : this(0, Account, OperationCode, Mode, SQLTransaction)
                                   { }
    /// <summary>
    /// Does all the work; the shorter overload forwards here with OperationId 0. The account info
    /// lines are read from Account first. Header, template and footer are loaded before any value
    /// is added, and the general data comes before the body strings.
    /// </summary>
    public VoucherCardHolderUpdate(long OperationId,
                                   CardData Account,
                                   OperationCode OperationCode,
                                   PrintMode Mode,
                                   System.Data.SqlClient.SqlTransaction SQLTransaction) : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
      String[] _account_info;
      String[] voucher_data;

      // Computed up front but only used later, for the "VOUCHER_ACCOUNT_INFO" block.
      _account_info = Account.VoucherAccountInfo();

      LoadHeader(GeneralParam.Value("Cashier.Voucher", "Header"));

      LoadVoucher("Voucher.AccountCustomize");
      // The footer text comes from the "AccountCustomize.Footer" parameter, with an empty string
      // as the second argument.
      LoadFooter(GeneralParam.Value("Cashier.Voucher", "AccountCustomize.Footer"), "");

      // Voucher header

      LoadVoucherGeneralData(true, false);

      // Voucher body
      // - Card data title
      String _title;

      _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_CLIENT_DATA_TITLE");
      this.AddString("VOUCHER_ACCOUNT_CUSTOMIZE_CLIENT_DATA_TITLE", _title);

      // - Card data

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _account_info);

      // - Old and new card holder info
      voucher_data = GenerateVoucherDataInfo(Account);
      // The array has 17 slots. When fewer lines were produced, the trailing slots are still null
      // when the array is passed here.
      this.AddMultipleLineString("VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA", voucher_data);
    }

    /// <summary>
    /// Gets the document type.
    /// </summary>
    /// <param name="HolderIdType">The type of the holder.</param>
    /// <returns>Document type string</returns>
    private String GetDocumentTypeString(ACCOUNT_HOLDER_ID_TYPE HolderIdType)
    {
      // Thin wrapper: the display name comes straight from IdentificationTypes for the given id
      // type.
      return IdentificationTypes.GetIdentificationName (HolderIdType);
    }

    /// <summary>
    /// Gets the holder FED entity.
    /// </summary>
    /// <param name="FedEntityId">The fed entity id.</param>
    /// <returns>Holder FED Entity name</returns>
    private String GetHolderFedEntity(Int64 FedEntityId)
    {
      DataTable _dt_states;

      String _state_str = "";

      try
      {
        // The state list is fetched for the country in Resource.CountryISOCode2. If fetching
        // fails, the result is an empty name.
        if (!States.GetStates(out _dt_states, Resource.CountryISOCode2))
        {
          return _state_str;
        }

        foreach (DataRow _row in _dt_states.Rows)
        {
          // Column 0 is compared as an Int32 against the Int64 id, and the first matching row
          // wins. Its column 1 is the returned name. Any exception, such as a cast failure, is
          // logged and the name found so far (usually "") is returned.
          if ((Int32)_row.ItemArray[0] == FedEntityId)
          {
            _state_str = (String)_row.ItemArray[1];
            break;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _state_str;
    }

    /// <summary>
    /// Create the text line with prefix and suffix,
    /// empty if text is empty
    /// </summary>
    /// <param name="Prefix"></param>
    /// <param name="Text"></param>
    /// <param name="Suffix"></param>
    /// <returns></returns>
    private String GetConditionalString(String Prefix, String Text, String Suffix)
    {
      // Only exactly "" counts as empty here. A null Text passes through and, since C# string
      // concatenation treats null as empty, yields Prefix + Suffix. For example, Prefix ", " with
      // a null Text gives ", ".
      if (Text == "")
      {
        return "";
      }

      return Prefix + Text + Suffix;
    }

    /// <summary>
    /// Generates array with info ( all fields strings of holder data )
    /// </summary>
    /// <param name="Account"> User Data </param>
    /// <returns>User info</returns>
    private String[] GenerateVoucherDataInfo(CardData Account)
    {
      // 17 is the most lines the code below can produce. That is four names, birth date, birth
      // country, nationality, two enabled ids, document type plus number, address, zip, two
      // phones, occupation and beneficiary.
      String[] _result = new string[17];

      Int32 _array_idx;
      String _line;
      String _fed_entity;

      _array_idx = 0;

      // Each visibility check passes true as the third argument. The name fields are added in the
      // order Name3, Name4, Name1, Name2.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Name3", true)) {
        _line = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderName3);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name4", true)) {
        _line = Resource.String("STR_FRM_PLAYER_EDIT_NAME4");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderName4);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name1", true)) {
        _line = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderName1);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name2", true)) {
        _line = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderName2);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthDate", true)) {
        DateTime _min_date;
        _min_date = new DateTime();
        // A default DateTime (year 1 January 1) is treated as "no birth date". Both a non-default
        // date and non-empty text are needed, otherwise the line is left out entirely rather than
        // shown as "---".
        if (!_min_date.Equals(Account.PlayerTracking.HolderBirthDate) &&
          !String.IsNullOrEmpty(Account.PlayerTracking.HolderBirthDateText)) {
          _line = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_DATE");
          _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderBirthDateText);
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthCountry", true)) {
        _line = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_COUNTRY");
        _result[_array_idx++] = DataInfo(_line, CardData.CountriesString((Int32)Account.PlayerTracking.HolderBirthCountry));
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Nationality", true)) {
        _line = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NATIONALITY");
        _result[_array_idx++] = DataInfo(_line, CardData.NationalitiesString ((Int32)Account.PlayerTracking.HolderNationality));
      }

      // The labels for the two numbered identification documents come from IdentificationTypes,
      // not from resource strings.
      if (IdentificationTypes.IsIdentificationEnabled (ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID1)) {
        _line = IdentificationTypes.DocIdTypeString (ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID1);
        _result[_array_idx++] = DataInfo (_line, Account.PlayerTracking.HolderId1);
      }

      if (IdentificationTypes.IsIdentificationEnabled (ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID2)) {
        _line = IdentificationTypes.DocIdTypeString (ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID2);
        _result[_array_idx++] = DataInfo (_line, Account.PlayerTracking.HolderId2);
      }

      // The generic document type and number lines are added only when the holder's id type is
      // neither DOCUMENT_ID1 nor DOCUMENT_ID2 and the Document field is visible.
      if (Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID1 &&
          Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.DOCUMENT_ID2 &&
          GeneralParam.GetBoolean("Account.VisibleField", "Document", true))
      {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_TYPE");
        _result[_array_idx++] = DataInfo(_line, GetDocumentTypeString(Account.PlayerTracking.HolderIdType));

        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_NUMBER");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderId);
      }

      // The lookup runs whether or not the FedEntity field is visible.
      _fed_entity = GetHolderFedEntity(Account.PlayerTracking.HolderFedEntity);

      _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ADDRESS");
      String _address;
      Boolean _add_space_or_comma;

      _address = "";
      // The flag turns true once any address part's visibility flag is on, even when that part's
      // text is empty. So separators follow the flags, not the content. With Address01 "" and City
      // "Town" both visible, the line reads " Town" with a leading space.
      _add_space_or_comma = false;

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true)) {
        _address = GetConditionalString("", Account.PlayerTracking.HolderAddress01, "");
        _add_space_or_comma = true;
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true)) {
        // Ext number and city are joined with a space; Address02, Address03 and the federal entity
        // with ", ". For example, "Main St", "12", "Town", "Centre", "", "North" gives "Main St 12
        // Town, Centre, North".
        _address += GetConditionalString(_add_space_or_comma ? " " : "", Account.PlayerTracking.HolderExtNumber, "");
        _add_space_or_comma = true;
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "City", true)) {
        _address += GetConditionalString(_add_space_or_comma ? " " : "", Account.PlayerTracking.HolderCity, "");
        _add_space_or_comma = true;
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true)) {
        _address += GetConditionalString(_add_space_or_comma ? ", " : "", Account.PlayerTracking.HolderAddress02, "");
        _add_space_or_comma = true;
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true)) {
        _address += GetConditionalString(_add_space_or_comma ? ", " : "", Account.PlayerTracking.HolderAddress03, "");
        _add_space_or_comma = true;
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true)) {
        _address += GetConditionalString(_add_space_or_comma ? ", " : "", _fed_entity, "");
        _add_space_or_comma = true;
      }

      // The address line appears whenever at least one address part is visible. If all its texts
      // are empty, DataInfo prints "---".
      if (_add_space_or_comma) {
        _result[_array_idx++] = DataInfo(_line, _address);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true)) {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ZIP_CODE");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderZip);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true)) {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_1");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderPhone01);
      }

      // A second phone of exactly "" is left out even when the field is visible. A null value
      // still gets a line, shown as "---".
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true) &&
          Account.PlayerTracking.HolderPhone02 != "") {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_2");
        _result[_array_idx++] = DataInfo(_line, Account.PlayerTracking.HolderPhone02);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Occupation", true)) {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_OCCUPATION");
        _result[_array_idx++] = DataInfo(_line, CardData.OccupationsDescriptionString(Account.PlayerTracking.HolderOccupationId));
      }

      // The beneficiary line skips DataInfo. The label is joined directly to the three names with
      // single spaces, with no ": " added and no "---" fallback. The line is omitted when the
      // holder has no beneficiary.
      if (WELVOLIA.CommonA.Misc.HasBeneficiaryAndNotAMLExternalControl()) {
        _line = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_BENEFICIARY");
        if (Account.PlayerTracking.HolderHasBeneficiary) {
          _result[_array_idx++] = _line + Account.PlayerTracking.BeneficiaryName1 + " " + Account.PlayerTracking.BeneficiaryName2 + " " + Account.PlayerTracking.BeneficiaryName3;
        }
      }
      return _result;
    }

    /// <summary>
    /// Gets the data infromation.
    /// </summary>
    /// <param name="Title">The title.</param>
    /// <param name="Data">The data.</param>
    /// <returns>Data Information</returns>
    private String DataInfo(String Title, String Data)
    {
      // Trailing colons and spaces are stripped from the title before exactly ": " is appended, so
      // "Name :" with "Ann" gives "Name: Ann". Null or empty data prints "---".
      return Title.TrimEnd(':', ' ') + ": " + (String.IsNullOrEmpty(Data) ? "---" : Data);
    }
  }
} // WELVOLIA.Common
