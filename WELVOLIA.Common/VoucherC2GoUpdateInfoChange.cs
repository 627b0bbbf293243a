/*
 * Builds the printable C2GO update-info voucher. The constructor loads the VoucherC2goUpdateInfo
 * voucher and its general data, then fills tags from the UpdateInfoVoucher input and from the
 * holder data in CardData. GenerateVoucherDataInfo turns CardData into labelled lines, one for
 * each field allowed by the Account.VisibleField flags or by the identification settings. It uses
 * DataInfo for the 'Title: value' format, GetConditionalString for address separators and
 * GetHolderFedEntity for the state name, and the resulting array is printed as one multi-line tag.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class VoucherC2GoUpdateInfoChange : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// UpdateInfoVoucher supplies the account info lines, the C2GO account and the signature flag,
    /// while CardData supplies the new holder data; LoadVoucher and LoadVoucherGeneralData run
    /// before any tag is added.
    /// </summary>
    public VoucherC2GoUpdateInfoChange(VoucherC2GoUpdateInfo UpdateInfoVoucher, PrintMode Mode, SqlTransaction SQLTransaction, CardData CardData)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goUpdateInfo");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(UpdateInfoVoucher, CardData);
    }

    private void LoadVoucherResources(VoucherC2GoUpdateInfo UpdateInfoVoucher, CardData CardData)
    {
      String _tag_name;
      String _tag_value;

      {
        _tag_name = "STR_VOUCHER_UPDATE_INFO_TITLE";
        // The title resource is used as a format string, with the configured OpenCloseLoop name as
        // argument {0}; a resource without a placeholder is printed unchanged.
        _tag_value = String.Format(Resource.String(_tag_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
        AddString(_tag_name, _tag_value);
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", UpdateInfoVoucher.AccountInfo);

      {
        _tag_name = "STR_C2GO_ACCOUNT";
        // This label tag receives the configured OpenCloseLoop name itself, while
        // VOUCHER_C2GO_ACCOUNT below receives the account value from the input.
        _tag_value = GeneralParam.GetString("OpenCloseLoop", "Name");
        AddString(_tag_name, _tag_value);
      }

      var _data_print = GenerateVoucherDataInfo(CardData);

      AddMultipleLineString("VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA", _data_print);

      AddString("VOUCHER_C2GO_ACCOUNT", UpdateInfoVoucher.C2GOAccount);

      SetParameterValue("@SHOW_SIGNATUREBOX", UpdateInfoVoucher.ShowSignature);
    }

    /// <summary>
    /// Generates a list with the new account data
    /// </summary>
    /// <param name="Account"></param>
    /// <returns></returns>
    private String[] GenerateVoucherDataInfo(CardData Account)
    {
      int _index;
      String[] _list_info;
      String _title;
      String _addresses;
      Boolean _is_first_field;
      String _string_fed_entity;

      _index = 0;
      // Seventeen slots is the most the blocks below can fill: four names, birth date, birth
      // country, nationality, two official ids, document type and number, address, zip, two
      // phones, occupation and beneficiary. Each shown field takes the next slot through _index++,
      // so hidden fields leave null slots at the end. Adding a field without enlarging the array
      // throws IndexOutOfRangeException when every field is shown.
      _list_info = new String[17];

      // Name3
      if (GeneralParam.GetBoolean("Account.VisibleField", "Name3", true))
      {
        _title = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderName3);
      }

      // Name4
      if (GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
      {
        _title = Resource.String("STR_FRM_PLAYER_EDIT_NAME4");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderName4);
      }

      // Lastname1
      if (GeneralParam.GetBoolean("Account.VisibleField", "Name1", true))
      {
        _title = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderName1);
      }

      // Lastname2
      if (GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
      {
        _title = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderName2);
      }

      // Birth date
      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthDate", true) &&
          !DateTime.MinValue.Equals(Account.PlayerTracking.HolderBirthDate) &&
          !String.IsNullOrEmpty(Account.PlayerTracking.HolderBirthDateText))
      {
        // The birth date line also needs a real date (not DateTime.MinValue) and a non-empty
        // formatted text; otherwise it is left out rather than printed as '---'.
        _title = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_DATE");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderBirthDateText);
      }

      // Birth country
      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthCountry", true))
      {
        _title = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_COUNTRY");
        _list_info[_index++] = DataInfo(_title, CardData.CountriesString((int)Account.PlayerTracking.HolderBirthCountry));
      }

      // NACIONALITY
      if (GeneralParam.GetBoolean("Account.VisibleField", "Nationality", true))
      {
        _title = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NATIONALITY");
        _list_info[_index++] = DataInfo(_title, CardData.NationalitiesString((int)Account.PlayerTracking.HolderNationality));
      }

      // Official ids depend on the IdentificationTypes settings, not on an Account.VisibleField
      // flag, and use the id type's display name as their title.
      if (IdentificationTypes.IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID1))
      {
        _title = IdentificationTypes.DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID1);
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderId1);
      }

      if (IdentificationTypes.IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID2))
      {
        _title = IdentificationTypes.DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID2);
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderId2);
      }

      // Document
      if ((Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID1) &&
          (Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.OFFICIAL_ID2) &&
          (GeneralParam.GetBoolean("Account.VisibleField", "Document", true)))
      {
        // When the holder's id type is neither OFFICIAL_ID1 nor OFFICIAL_ID2, the document type
        // name and the HolderId number take two slots; for those two types the pair is skipped.
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_TYPE");
        _list_info[_index++] = DataInfo(_title, GetDocumentTypeString(Account.PlayerTracking.HolderIdType));

        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_NUMBER");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderId);
      }

      _string_fed_entity = GetHolderFedEntity(Account.PlayerTracking.HolderFedEntity);

      _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ADDRESS");
      _addresses = "";
      // _is_first_field becomes true once any address flag is visible, whether or not its text is
      // empty. It decides the separators below and whether the address line is added at all.
      _is_first_field = false;

      // Address
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
      {
        _addresses = GetConditionalString("", Account.PlayerTracking.HolderAddress01, "");
        _is_first_field = true;
      }

      // Ext num
      if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true))
      {
        // Separators depend on the flags, and GetConditionalString drops both separator and text
        // when the text is empty. With all flags on, 'Main St', '12', 'Centro', '', 'Zone B' and
        // 'North' give 'Main St 12 Centro, Zone B, North'. If Address is visible but empty, ExtNum
        // still gets its leading space, giving ' 12 Centro'.
        _addresses += GetConditionalString(_is_first_field ? " " : "", Account.PlayerTracking.HolderExtNumber, "");
        _is_first_field = true;
      }

      // City
      if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
      {
        _addresses += GetConditionalString(_is_first_field ? " " : "", Account.PlayerTracking.HolderCity, "");
        _is_first_field = true;
      }

      // Address 2
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
      {
        _addresses += GetConditionalString(_is_first_field ? ", " : "", Account.PlayerTracking.HolderAddress02, "");
        _is_first_field = true;
      }

      // Address 3
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
      {
        _addresses += GetConditionalString(_is_first_field ? ", " : "", Account.PlayerTracking.HolderAddress03, "");
        _is_first_field = true;
      }

      // Fed entity
      if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
      {
        _addresses += GetConditionalString(_is_first_field ? ", " : "", _string_fed_entity, "");
        _is_first_field = true;
      }

      // The address line is added when any address flag is visible; if every visible part is
      // empty, DataInfo prints '---'.
      if (_is_first_field)
      {
        _list_info[_index++] = DataInfo(_title, _addresses);
      }

      // Zip
      if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
      {
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ZIP_CODE");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderZip);
      }

      // Phone 1
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true))
      {
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_1");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderPhone01);
      }

      // Phone 2
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true) && (Account.PlayerTracking.HolderPhone02 != ""))
      {
        // Phone 2 is left out when it equals the empty string, whereas an empty Phone 1 is printed
        // as '---'.
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_2");
        _list_info[_index++] = DataInfo(_title, Account.PlayerTracking.HolderPhone02);
      }

      // Occupation Id.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Occupation", true))
      {
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_OCCUPATION");
        _list_info[_index++] = DataInfo(_title, CardData.OccupationsDescriptionString(Account.PlayerTracking.HolderOccupationId));
      }

      // Holder has beneficiary
      if (WELVOLIA.CommonA.Misc.HasBeneficiaryAndNotAMLExternalControl())
      {
        _title = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_BENEFICIARY");
        if (Account.PlayerTracking.HolderHasBeneficiary)
        {
          // The beneficiary line does not go through DataInfo. The title is joined directly to the
          // three names with single spaces, with no ': ' separator and no '---' for empty names,
          // and nothing is added when the holder has no beneficiary.
          _list_info[_index++] = _title + Account.PlayerTracking.BeneficiaryName1 + " " +
                               Account.PlayerTracking.BeneficiaryName2 + " " +
                               Account.PlayerTracking.BeneficiaryName3;
        }
      }

      return _list_info;
    } // GenerateVoucherDataInfo

    /// <summary>
    /// Proposes a conditional string from 3 elements to be processed in one block
    /// </summary>
    /// <param name="Prefix">String to prepend if Text is not empty</param>
    /// <param name="Text"></param>
    /// <param name="Suffix">String to append if Text is not empty</param>
    /// <returns></returns>
    private String GetConditionalString(String Prefix, String Text, String Suffix)
    {
      // Only the empty string counts as empty here. A null Text is concatenated as empty, so the
      // result is Prefix + Suffix, for example ', ' for a null Address02.
      if (Text == "")
      {
        return Text;
      }

      return Prefix + Text + Suffix;
    }

    /// <summary>
    /// Returns a new data string from two strings
    /// </summary>
    /// <param name="Title"></param>
    /// <param name="Data"></param>
    /// <returns></returns>
    private String DataInfo(String Title, String Data)
    {
      // Trailing colons and spaces are trimmed before ': ' is appended, so the title 'Zip code :'
      // with data '' becomes 'Zip code: ---'.
      return Title.TrimEnd(new Char[] { ':', ' ' }) + ": " + (String.IsNullOrEmpty(Data) ? "---" : Data);
    }

    private String GetHolderFedEntity(Int64 FedEntityId)
    {
      DataTable _states;
      String _holder_fed_entity;

      _holder_fed_entity = "";

      try
      {
        // States are looked up for the resource country code; a failed lookup returns the empty
        // string.
        if (!States.GetStates(out _states, Resource.CountryISOCode2, false))
        {
          return _holder_fed_entity;
        }

        foreach (DataRow _dr in _states.Rows)
        {
          // Column 0 is unboxed as Int32 and compared with the Int64 id, and the first matching
          // row wins. A column of another type throws InvalidCastException, which the catch below
          // turns into the empty result.
          if ((Int32)_dr[0] == FedEntityId)
          {
            // The state name is the second column of the matching row.
            _holder_fed_entity = _dr[1].ToString();
            break;
          }
        }

      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed, and the caller gets the empty string when no name was
        // set.
        Bralavia.Logger.Log.Exception(_ex);
      }

      return _holder_fed_entity;
    }

    /// <summary>
    /// Get the document type string from type
    /// </summary>
    /// <param name="HolderIdType"></param>
    /// <returns></returns>
    private String GetDocumentTypeString(ACCOUNT_HOLDER_ID_TYPE HolderIdType)
    {
      return IdentificationTypes.GetIdentificationName(HolderIdType);
    }
  }
}
