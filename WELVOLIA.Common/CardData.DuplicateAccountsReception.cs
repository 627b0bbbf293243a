/*
 * Extends the partial CardData class with a reception-time duplicate-account check, loading of an
 * account's scanned documents, and wrappers that load account data inside a database transaction.
 * CheckDuplicateAccountsReception builds one parameterized query that matches holder name, birth
 * date, gender and birth country against other accounts. It then reads the block state of the
 * matched account and picks a message and an Allow flag. LoadAccountDocuments merges documents
 * from two stores into holder and beneficiary lists, then falls back to stored id3 images. The DB_
 * wrappers open their own DB_TRX, or use a caller's transaction, and delegate to overloads that
 * take a SqlTransaction.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Data;
using Bralavia.Logger;
using Bralavia.Customers.Application.Controllers;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.CommonExtended;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Database;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public partial class CardData: ICloneable
  {
    #region Public

    /// <summary>
    /// The result is carried only in Message and Allow; the return value is true on every path.
    /// When _bSave is false, a match is reported as a warning with Allow false. When _bSave is
    /// true, the AllowDuplicate general parameter chooses between a confirmation with Allow true
    /// and a warning with Allow false.
    /// </summary>
    public static Boolean CheckDuplicateAccountsReception(CardData CardData, out String Message, out Boolean Allow, Boolean _bSave = false)
    {
      StringBuilder _sql_txt_reception;
      StringBuilder _values;
      Int64 _account_id;
      Object _obj;
      Boolean _is_blocked;
      AccountBlockReason? _block_reason;
      Boolean _is_read_only_duplicated;

      _is_read_only_duplicated = false;
      _sql_txt_reception = new StringBuilder();
      _values = new StringBuilder();

      _account_id = 0;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(String.Empty, _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {

            // Basic checking data.
            _sql_txt_reception.AppendLine(" SELECT   MAX (AC_ACCOUNT_ID) ");
            _sql_txt_reception.AppendLine("   FROM   ACCOUNTS ");
            // Excluding the card's own id stops an existing account from matching itself on edit;
            // MAX keeps the highest matching id, so matches 120 and 340 give 340.
            _sql_txt_reception.AppendLine(" WHERE AC_ACCOUNT_ID <> @pAccountId ");

            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = CardData.AccountId;

            _sql_txt_reception.AppendLine(" AND AC_HOLDER_NAME1 = @pHolderName1 ");
            _sql_cmd.Parameters.Add("@pHolderName1", SqlDbType.VarChar).Value = CardData.PlayerTracking.HolderName1;
            // _values collects one readable line per matched field and is passed to every message
            // resource as its second argument, after the account id.
            _values.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1") + ": " + CardData.PlayerTracking.HolderName1);

            _sql_txt_reception.AppendLine(" AND AC_HOLDER_BIRTH_DATE = @pHolderBirthDate ");
            // The birth date is rejected before the query when it is unset or earlier than 1753,
            // the lowest year SQL Server datetime holds; the throw lands in the catch below.
            if (CardData.PlayerTracking.HolderBirthDate == DateTime.MinValue ||
                 CardData.PlayerTracking.HolderBirthDate.Year < 1753)
            {
              throw new Exception("CardData.PlayerTracking.HolderBirthDate: " + CardData.PlayerTracking.HolderBirthDate.ToString());
            }
            _sql_cmd.Parameters.Add("@pHolderBirthDate", SqlDbType.DateTime).Value = CardData.PlayerTracking.HolderBirthDate;
            _values.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_BIRTH_DATE") + ": " + CardData.PlayerTracking.HolderBirthDate.ToShortDateString());

            _sql_txt_reception.AppendLine(" AND AC_HOLDER_GENDER = @pHolderGender ");
            _sql_cmd.Parameters.Add("@pHolderGender", SqlDbType.Int).Value = CardData.PlayerTracking.HolderGender;
            _values.Append("-" + Resource.String("STR_UC_PLAYER_TRACK_GENDER") + ": ");
            // The query compares the raw gender value, but the message shows the male label only
            // for 1 and the female label for any other value.
            if (CardData.PlayerTracking.HolderGender == 1) //Gender Male
            {
              _values.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE"));
            }
            else
            {
              _values.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE"));
            }

            _sql_txt_reception.AppendLine(" AND AC_HOLDER_BIRTH_country = @pHolderBirthCountry ");
            if (CardData.PlayerTracking.HolderBirthDate == DateTime.MinValue)
            {
              _sql_cmd.Parameters.Add("@pHolderBirthCountry", SqlDbType.Int).Value = DBNull.Value;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pHolderBirthCountry", SqlDbType.Int).Value = CardData.PlayerTracking.HolderBirthCountry;
            }
            // The country code is converted to Int32 and turned into a display name by
            // CountriesString for the message only.
            _values.AppendLine(string.Format("-{0}: {1}", Resource.String("STR_FRM_ACCOUNT_USER_EDIT_BIRTH_COUNTRY"), CountriesString(Convert.ToInt32(CardData.PlayerTracking.HolderBirthCountry))));

            // The query runs only when parameters beyond the account id were added; otherwise
            // _account_id stays 0.
            if (_sql_cmd.Parameters.Count > 1)
            {
              _sql_cmd.CommandText = _sql_txt_reception.ToString();

              _obj = _sql_cmd.ExecuteScalar();
              // MAX over no rows yields DBNull, which is mapped to 0, the value meaning no
              // duplicate.
              if (_obj == null || _obj == DBNull.Value)
              {
                _account_id = 0;
              }
              else
              {
                // The unboxing cast requires the scalar to be a 64-bit integer, matching a BIGINT
                // column.
                _account_id = (Int64)_obj;
              }
            }

            // Block data is read in the same transaction for whatever id was found; it only
            // affects the result when that id is not 0.
            DB_GetAccountBlockData(_account_id, out _is_blocked, out _block_reason, _db_trx.SqlTransaction);
          }

          // With no duplicate the caller gets an empty message and is allowed to continue.
          if (_account_id == 0)
          {
            //OK
            Message = "";
            Allow = true;

            return true;
          }

          // Only a block whose reason is DUPLICATED_READ_ONLY selects the _READ_ONLY variants of
          // the messages below; any other block reason uses the plain texts.
          if (_is_blocked && _block_reason != null)
          {
            if (_block_reason == AccountBlockReason.DUPLICATED_READ_ONLY)
            {
              _is_read_only_duplicated = true;
            }
          }

          if (!_bSave)
          {
            //ONLY QUERY
            if (_is_read_only_duplicated)
            {
              Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING_READ_ONLY",
                                      _account_id, _values.ToString());
            }
            else
            {
              Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING",
                                      _account_id, _values.ToString());
            }
            // The resource text holds literal backslash-r-backslash-n sequences, which are
            // replaced here with real line breaks.
            Message = Message.Replace("\\r\\n", "\r\n");

            Allow = false;
          }
          else
          {
            // With AllowDuplicate on, saving shows a confirmation and is allowed; with it off,
            // saving shows the same warning as the query-only path and is refused.
            if (GeneralParam.GetBoolean("Account", "AllowDuplicate"))
            {
              // AllowDuplicate --> confirmation
              if (_is_read_only_duplicated)
              {
                Message = Resource.String("STR_DUPLICATE_ACCOUNTS_CONFIRMATION_READ_ONLY",
                                        _account_id, _values.ToString());
              }
              else
              {
                Message = Resource.String("STR_DUPLICATE_ACCOUNTS_CONFIRMATION",
                                        _account_id, _values.ToString());
              }
              Message = Message.Replace("\\r\\n", "\r\n");

              Allow = true;
            }
            else
            {
              // Not allow duplicate --> warning.
              if (_is_read_only_duplicated)
              {
                Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING_READ_ONLY",
                                        _account_id, _values.ToString());
              }
              else
              {
                Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING",
                                        _account_id, _values.ToString());
              }
              Message = Message.Replace("\\r\\n", "\r\n");

              Allow = false;
            }
          }
        } // using _db_trx
      }
      catch (Exception _ex)
      {
        // Any failure, including the birth-date check, yields a generic database read error with
        // Allow true, so the caller is not blocked.
        Message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
        Allow = true;

        Log.Exception(_ex);
      }

      return true;
    }

    /// <summary>
    /// Returns true only when both the Account.UniqueField and Account.VisibleField parameters for
    /// Field are true, each read with true as its default.
    /// </summary>
    private static Boolean IsUniqueField(String Field)
    {
      if (!GeneralParam.GetBoolean("Account.UniqueField", Field, true))
      {
        return false;
      }
      if (!GeneralParam.GetBoolean("Account.VisibleField", Field, true))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Only the track data's own IsCorrectTrackData flag is returned; no site value is compared
    /// here.
    /// </summary>
    public static Boolean CheckTrackdataSiteId(CardTrackData CardTrackData)
    {
      return CardTrackData.IsCorrectTrackData;
    }

    /// <summary>
    /// Returns false when the account has neither loadable documents nor a reception agreement, or
    /// when any step throws; otherwise it fills the PlayerTracking document lists and CustomerDocs.
    /// </summary>
    public bool LoadAccountDocuments(DocumentList HolderScannedList = null, DocumentList BeneficiaryScannedList = null)
    {
      try
      {
        // Both lists are replaced first, so repeated calls do not accumulate documents, and an
        // early false return leaves them empty.
        this.PlayerTracking.HolderScannedDocs = new WELVOLIA.CommonA.DocumentList();
        this.PlayerTracking.BeneficiaryScannedDocs = new WELVOLIA.CommonA.DocumentList();
        WELVOLIA.CommonA.DocumentList _all_scanned_list;
        Boolean _db_load;

        using (var _db_trx = new DB_TRX())
        {
          _db_load = WELVOLIA.CommonA.AccountDocuments.Load(this.AccountId, out _all_scanned_list, _db_trx.SqlTransaction);
          Boolean _has_reception_agreement = WELVOLIA.CommonA.AccountDocuments.HasReceptionAgreement(this.AccountId, _db_trx.SqlTransaction);

          // Loading continues when either the document load succeeded or a reception agreement
          // exists.
          if (!_db_load && !_has_reception_agreement)
          {
            return false;
          }

        }

        // GetInfoDocName derives the owner from each document's name; documents whose name it
        // rejects, or whose owner is neither holder nor beneficiary, are skipped.
        foreach (IDocument _doc in _all_scanned_list)
        {
          ACCOUNT_SCANNED_OWNER _owner;
          if (GetInfoDocName(_doc.Name, out _owner))
          {
            switch (_owner)
            {
              case ACCOUNT_SCANNED_OWNER.HOLDER:
                PlayerTracking.HolderScannedDocs.Add(_doc);
                break;
              case ACCOUNT_SCANNED_OWNER.BENEFICIARY:
                PlayerTracking.BeneficiaryScannedDocs.Add(_doc);
                break;
              default:
                break;
            }
          }
        }
        // A second transaction reads the customer service's scanned documents; after conversion
        // they are appended only to the holder list.
        using (var _db_trx = new DB_TRX())
        {
          var _response = _customersController.CustomersBusinessLogic
                            .GetScannedDocuments(PlayerTracking.AccountId, _db_trx.SqlTransaction);

          // CustomerDocs is overwritten on every call with the converted result.
          CustomerDocs = CustomerScannedDocumentToDocumentList(_response.DataOut);
        }
        if (CustomerDocs?.Count > 0)
        {
          PlayerTracking.HolderScannedDocs.AddRange(CustomerDocs);
        }

        // The id3 fallback runs only when the holder list is still empty after both sources and a
        // holder id3 type is set; it looks for the entries holder_id3_1 and holder_id3_2 in the
        // full list.
        if ((PlayerTracking.HolderScannedDocs?.Count == 0) && !String.IsNullOrEmpty(PlayerTracking.HolderId3Type))
        {
          _all_scanned_list.Find("holder_id3_1", out IDocument _tdoc);
          if (_tdoc != null)
          {
            String _scanned_doc_name;
            GenerateDocName(ACCOUNT_SCANNED_OWNER.HOLDER, PlayerTracking.HolderId3Type, out _scanned_doc_name);
            // The image bytes are copied into a new array, so the added read-only document does
            // not share the source document's buffer.
            Byte[] _img_content = new Byte[_tdoc.Content.Length];
            _tdoc.Content.CopyTo(_img_content, 0);
            var _junk = new WELVOLIA.CommonA.ReadOnlyDocument(_scanned_doc_name, _img_content);
            PlayerTracking.HolderScannedDocs.Add(_junk);
          }

          _all_scanned_list.Find("holder_id3_2", out _tdoc);
          if (_tdoc != null)
          {
            String _scanned_doc_name;
            // Both pages get their name from GenerateDocName with the same owner and type
            // arguments.
            GenerateDocName(ACCOUNT_SCANNED_OWNER.HOLDER, PlayerTracking.HolderId3Type, out _scanned_doc_name);
            Byte[] _img_content = new Byte[_tdoc.Content.Length];
            _tdoc.Content.CopyTo(_img_content, 0);
            var _junk = new WELVOLIA.CommonA.ReadOnlyDocument(_scanned_doc_name, _img_content);
            PlayerTracking.HolderScannedDocs.Add(_junk);
          }

        }
        // The beneficiary fallback mirrors the holder one, using beneficiary_id3_1 and
        // beneficiary_id3_2 and the beneficiary id3 type.
        if ((PlayerTracking.BeneficiaryScannedDocs?.Count == 0) && !String.IsNullOrEmpty(PlayerTracking.BeneficiaryId3Type))
        {
          _all_scanned_list.Find("beneficiary_id3_1", out IDocument _tdoc);
          if (_tdoc != null)
          {
            String _scanned_doc_name;
            GenerateDocName(ACCOUNT_SCANNED_OWNER.BENEFICIARY, PlayerTracking.BeneficiaryId3Type, out _scanned_doc_name);
            Byte[] _img_content = new Byte[_tdoc.Content.Length];
            _tdoc.Content.CopyTo(_img_content, 0);
            var _junk = new WELVOLIA.CommonA.ReadOnlyDocument(_scanned_doc_name, _img_content);
            PlayerTracking.BeneficiaryScannedDocs.Add(_junk);
          }

          _all_scanned_list.Find("beneficiary_id3_2", out _tdoc);
          if (_tdoc != null)
          {
            String _scanned_doc_name;
            GenerateDocName(ACCOUNT_SCANNED_OWNER.BENEFICIARY, PlayerTracking.BeneficiaryId3Type, out _scanned_doc_name);
            Byte[] _img_content = new Byte[_tdoc.Content.Length];
            _tdoc.Content.CopyTo(_img_content, 0);
            var _junk = new WELVOLIA.CommonA.ReadOnlyDocument(_scanned_doc_name, _img_content);
            PlayerTracking.BeneficiaryScannedDocs.Add(_junk);
          }

        }

        return true;
      }
      catch (Exception _ex)
      {
        // Lists filled before the failure are kept as they are, and the method returns false.
        Log.Exception(_ex);
      }

      return false;

    } // LoadAccountDocuments

    /// <summary>
    /// Get Virtual account of the terminal and asociated CardData
    /// </summary>
    public static Boolean DB_VirtualCardGetAllData(String TerminalIdentifier, AccountType AccountType, CardData Card)
    {
      Int64 _account_id;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        // A result of 0 means the virtual account could not be found or created for this terminal
        // and type.
        _account_id = Accounts.GetOrCreateVirtualAccount(TerminalIdentifier, AccountType, _db_trx.SqlTransaction);
        if (_account_id == 0)
        {
          Log.Error(String.Format("DB_VirtualCardGetAllData: GetOrCreateVirtualAccount. Error getting account info from Terminal {0}, Type {1}.", TerminalIdentifier, AccountType));

          return false;
        }
        // The commit persists a newly created virtual account before its data is loaded, so the
        // account remains even if the load below fails.
        _db_trx.Commit();
      }

      if (!CardData.DB_CardGetAllData(_account_id, Card))
      {
        Log.Error(String.Format("DB_VirtualCardGetAllData: DB_CardGetAllData. Error loading Account data from Id {0}.", _account_id));

        return false;
      }

      return true;
    } // DB_VirtualCardGetAllData

    /// <summary>
    /// OverLoad of DB_VirtualCardGetAllData
    /// </summary>
    public static Boolean DB_VirtualCardGetAllData(String TerminalIdentifier, AccountType AccountType, CardData Card, SqlTransaction Trx)
    {
      Int64 _account_id;

      // This overload works entirely in the caller's transaction and commits nothing; committing
      // or rolling back is left to the caller.
      _account_id = Accounts.GetOrCreateVirtualAccount(TerminalIdentifier, AccountType, Trx);
      if (_account_id == 0)
      {
        Log.Error(String.Format("DB_VirtualCardGetAllData: GetOrCreateVirtualAccount. Error getting account info from Terminal {0}, Type {1}.", TerminalIdentifier, AccountType));

        return false;
      }

      if (!CardData.DB_CardGetAllData(_account_id, Card, true, Trx))
      {
        Log.Error(String.Format("DB_VirtualCardGetAllData: DB_CardGetAllData. Error loading Account data from Id {0}.", _account_id));

        return false;
      }

      return true;
    } // DB_VirtualCardGetAllData



    public static Boolean DB_CardGetPersonalData(Int64 AccountId, CardData _card_data)
    {
      // A dedicated transaction is opened for the overload that takes a SqlTransaction and is
      // disposed when the call returns.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CardData.DB_CardGetPersonalData(AccountId, _card_data, _db_trx.SqlTransaction);
      }
    }

    // PURPOSE: Get the card personal data by DocumentType and DocumentNumber, don't load status related data 
    //         
    //  PARAMS:
    //     - INPUT:
    //           - DocumentType
    //           - string DocumentNumber
    //
    //     - OUTPUT:
    //           - CardData
    //
    // RETURNS: Boolean  True. if Card data found ok.
    //
    public static Boolean DB_CardGetPersonalData(Int32 DocumentType, String DocumentNumber, CardData _card_data)
    {
      // Same pattern as above for the lookup by document type and number.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CardData.DB_CardGetPersonalData(DocumentType, DocumentNumber, _card_data, _db_trx.SqlTransaction);
      }
    }
    #endregion
  }
}
