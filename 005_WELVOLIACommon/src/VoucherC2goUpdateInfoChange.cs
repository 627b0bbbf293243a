/*
 * Builds the printed voucher for a Card2Go account information update. The constructor loads the
 * "VoucherC2goUpdateInfo" template, adds the general data, and then fills the title, account lines
 * and a block of customer fields. GenerateVoucherDataInfo builds that block from the CardData
 * passed in, and general parameters in Account.VisibleField decide which fields appear. Unlike the
 * other Card2Go vouchers, no signature text is added.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Data;
  using System.Data.SqlClient;
  using System.Resources;

  public class VoucherC2GoUpdateInfoChange : Voucher
  {
    public VoucherC2GoUpdateInfoChange(VoucherC2GoUpdateInfo UpdateInfoVoucher, PrintMode Mode, SqlTransaction SQLTransaction, CardData CardData)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goUpdateInfo");

      LoadVoucherGeneralData(true);

      LoadVoucherResources(UpdateInfoVoucher, CardData);
    }

    private void LoadVoucherResources(VoucherC2GoUpdateInfo UpdateInfoVoucher, CardData CardData)
    {
      string _name;
      string _value;

      //Title
      _name = "STR_VOUCHER_UPDATE_INFO_TITLE";
      _value = string.Format(Resource.String(_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
      AddString(_name, _value);

      //C2goUserData
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", UpdateInfoVoucher.AccountInfo);

      //C2GO data
      _name = "STR_C2GO_ACCOUNT";
      _value = GeneralParam.GetString("OpenCloseLoop", "Name");
      AddString(_name, _value);

      string[] _account_ext_info;

      // The new data comes from the CardData argument and not from the voucher object, so the
      // printed values are the holder's current details.
      _account_ext_info = GenerateVoucherDataInfo(CardData);

      AddMultipleLineString("VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA", _account_ext_info);

      AddString("VOUCHER_C2GO_ACCOUNT", UpdateInfoVoucher.C2GOAccount);

      // Show Signature
      SetParameterValue("@SHOW_SIGNATUREBOX", UpdateInfoVoucher.ShowSignature);
    }

    /// <summary>
    /// Fills the array in a fixed order: names, birth date and country, nationality, the RFC and
    /// CURP ids, the document, one joined address line, zip, phones, occupation and beneficiary.
    /// Each field uses its own slot only when enabled, so _idx counts the lines used. Slots after
    /// the last filled one stay null.
    /// </summary>
    private String[] GenerateVoucherDataInfo(CardData Account)
    {
      string[] _account_ext_info;
      string _name;
      int _idx;
      String _fed_entity_EXT_NUM;
      String _address_part;
      Boolean _show_document;

      // Seventeen is the largest number of lines the code below can add, counting the document
      // type and number as two lines and the address as one. A new field would need a bigger
      // array.
      _account_ext_info = new string[17];
      _idx = 0;

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name3", true))
      {
        _name = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderName3);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name4", true))
      {
        _name = Resource.String("STR_FRM_PLAYER_EDIT_NAME4");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderName4);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name1", true))
      {
        _name = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderName1);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Name2", true))
      {
        _name = Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderName2);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthDate", true))
      {
        // A birth date line appears only when the date is set past MinValue and its display text
        // is not empty. Otherwise no line is added, not even "---".
        if (!DateTime.MinValue.Equals(Account.PlayerTracking.HolderBirthDate)
          && !String.IsNullOrEmpty(Account.PlayerTracking.HolderBirthDateText))
        {
          _name = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_DATE");
          _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderBirthDateText);
        }
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "BirthCountry", true))
      {
        _name = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_COUNTRY");
        // The stored birth country id is passed to CardData.CountriesString to get the country
        // name.
        _account_ext_info[_idx++] = DataInfo(_name, CardData.CountriesString((int)Account.PlayerTracking.HolderBirthCountry));
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Nationality", true))
      {
        _name = Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NATIONALITY");
        _account_ext_info[_idx++] = DataInfo(_name, CardData.NationalitiesString((int)Account.PlayerTracking.HolderNationality));
      }

      if (IdentificationTypes.IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE.RFC))
      {
        _name = IdentificationTypes.DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE.RFC);
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderId1);
      }

      if (IdentificationTypes.IsIdentificationEnabled(ACCOUNT_HOLDER_ID_TYPE.CURP))
      {
        _name = IdentificationTypes.DocIdTypeString(ACCOUNT_HOLDER_ID_TYPE.CURP);
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderId2);
      }

      // RFC and CURP are already printed above when enabled, so the generic document lines are
      // skipped when the holder's id type is one of them.
      _show_document = Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.RFC
                            && Account.PlayerTracking.HolderIdType != ACCOUNT_HOLDER_ID_TYPE.CURP
                            && GeneralParam.GetBoolean("Account.VisibleField", "Document", true);

      if (_show_document)
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_TYPE");
        _account_ext_info[_idx++] = DataInfo(_name, GetDocumentTypeString(Account.PlayerTracking.HolderIdType));

        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_DOCUMENT_NUMBER");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderId);
      }

      // The federal entity id becomes a state name. The result is empty when the lookup fails, and
      // an empty name adds nothing to the address.
      _fed_entity_EXT_NUM = GetHolderFedEntity(Account.PlayerTracking.HolderFedEntity);

      _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ADDRESS");
      _address_part = "";
      // From here on _show_document means that an earlier address part is visible. It chooses the
      // separator and decides whether an address line is printed at all.
      _show_document = false;

      if (GeneralParam.GetBoolean("Account.VisibleField", "Address", true))
      {
        _address_part = GetConditionalString("", Account.PlayerTracking.HolderAddress01, "");
        _show_document = true;
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "ExtNum", true))
      {
        // The separator depends on whether the earlier field is enabled, not on whether it has
        // text. For example, Address enabled but empty with ExtNum "12" gives " 12", with a
        // leading space.
        _address_part += GetConditionalString(_show_document ? " " : "", Account.PlayerTracking.HolderExtNumber, "");
        _show_document = true;
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "City", true))
      {
        _address_part += GetConditionalString(_show_document ? " " : "", Account.PlayerTracking.HolderCity, "");
        _show_document = true;
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address02", true))
      {
        // Address02, Address03 and the state name are joined with a comma and space, while the
        // first three parts use a single space. For example, "Main 5 Springfield, Centre, Sonora".
        _address_part += GetConditionalString(_show_document ? ", " : "", Account.PlayerTracking.HolderAddress02, "");
        _show_document = true;
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Address03", true))
      {
        _address_part += GetConditionalString(_show_document ? ", " : "", Account.PlayerTracking.HolderAddress03, "");
        _show_document = true;
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "FedEntity", true))
      {
        _address_part += GetConditionalString(_show_document ? ", " : "", _fed_entity_EXT_NUM, "");
        _show_document = true;
      }

      // The line is added whenever any address field is enabled. If every part is empty, DataInfo
      // prints the label with "---".
      if (_show_document)
      {
        _account_ext_info[_idx++] = DataInfo(_name, _address_part);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Zip", true))
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_ZIP_CODE");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderZip);
      }
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone1", true))
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_1");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderPhone01);
      }
      // Unlike Phone1, the second phone is left out when it equals the empty string, so no "---"
      // line appears for it.
      if (GeneralParam.GetBoolean("Account.VisibleField", "Phone2", true) && Account.PlayerTracking.HolderPhone02 != "")
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_PHONE_2");
        _account_ext_info[_idx++] = DataInfo(_name, Account.PlayerTracking.HolderPhone02);
      }

      if (GeneralParam.GetBoolean("Account.VisibleField", "Occupation", true))
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_OCCUPATION");
        _account_ext_info[_idx++] = DataInfo(_name, CardData.OccupationsDescriptionString(Account.PlayerTracking.HolderOccupationId));
      }
      // The label is joined straight to the three names with spaces, without DataInfo's colon or
      // "---" fallback. No line is added when the holder has no beneficiary.
      if (Misc.HasBeneficiaryAndNotAMLExternalControl())
      {
        _name = Resource.String("STR_VOUCHER_ACCOUNT_CUSTOMIZE_NEW_DATA_BENEFICIARY");
        if (Account.PlayerTracking.HolderHasBeneficiary)
        {
          _account_ext_info[_idx++] = _name + Account.PlayerTracking.BeneficiaryName1 + " " + Account.PlayerTracking.BeneficiaryName2 + " " + Account.PlayerTracking.BeneficiaryName3;
        }
      }
      return _account_ext_info;
    }

    /// <summary>
    /// Only an exactly empty string skips the prefix and suffix. A null Text is not equal to "", so
    /// the result is then the prefix alone.
    /// </summary>
    private String GetConditionalString(String Prefix, String Text, String Suffix)
    {
      if (Text == "")
      {
        return "";
      }

      return Prefix + Text + Suffix;
    }

    /// <summary>
    /// Trailing colons and spaces are cut from the title so that exactly one ": " separates it from
    /// the data. For example, ("Zip : ", null) gives "Zip: ---".
    /// </summary>
    private String DataInfo(String Title, String Data)
    {
      return Title.TrimEnd(new char[] { ':', ' ' }) + ": " + (String.IsNullOrEmpty(Data) ? "---" : Data);
    }

    /// <summary>
    /// Returns the state name for the holder's federal entity id, or an empty string when the
    /// states cannot be loaded, no row matches, or an exception is logged.
    /// </summary>
    private String GetHolderFedEntity(Int64 FedEntityId)
    {
      DataTable _states;
      String _fedEntity_EXTNUM;

      _fedEntity_EXTNUM = "";

      try
      {
        if (!States.GetStates(out _states, Resource.CountryISOCode2))
        {
          return _fedEntity_EXTNUM;
        }

        foreach (DataRow _dr in _states.Rows)
        {
          // The first column is unboxed as Int32 and widened to compare with the 64-bit id. The
          // first matching row wins.
          if ((Int32)_dr[0] == FedEntityId)
          {
            // The returned text is the state name, the second column of the matching row.
            _fedEntity_EXTNUM = _dr[1].ToString();
            break;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _fedEntity_EXTNUM;
    }

    private String GetDocumentTypeString(ACCOUNT_HOLDER_ID_TYPE HolderIdType)
    {
      return IdentificationTypes.GetIdentificationName(HolderIdType);
    }
  }
}
