//------------------------------------------------------------------------------
//
//   MODULE NAME:   CardData.cs
//
//   DESCRIPTION:   Functions and classes to manage player's data.
//
//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using Bralavia.Logger;
using Bralavia.Enums;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using System.Text;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {

    /// <summary>
    /// Writes the edited holder profile of one account inside the caller's transaction and returns
    /// true only when the required steps succeed. One batch reads the current balance and updates
    /// the ACCOUNTS row. Scanned documents are saved only when asked. Then either an operation plus
    /// its movement logging runs (non-center site) or a single personalization movement is saved
    /// (center). Every failure logs and returns false without committing or rolling back Trx, so
    /// that decision stays with the caller.
    /// </summary>
    public static bool DB_UpdateDataCard(CardData Account,
                                          CashierSessionInfo CashierInfo,
                                          Boolean SaveDocuments,
                                          out long OperationId,
                                          SqlTransaction Trx,
                                          CardData OldAccount = null,
                                          Dictionary<Int32, String> Documents = null,
                                          Image OldPhoto = null,
                                          Image NewPhoto = null,
                                          Dictionary<String, String> LoadedValues = null,
                                          Dictionary<String, String> SubmittedValues = null,
                                          List<DocumentScanning> LoadedScannedDocuments = null,
                                          List<DocumentScanning> SubmittedScannedDocuments = null,
                                          Boolean IsReception = false)
    {
      AccountMovementsTable _account_movements;
      StringBuilder _sql_txt;
      Int32 _rows_updated;
      SqlParameter _sql_output_balance;
      // Ends up holding the balance read before the update, not a difference between balances; it
      // starts at 0 so both branches have a value to convert.
      Currency _inc_redeem = 0;
      Boolean _is_center;
      // Only ever receives the newly inserted operation id and is what links the logged movements
      // to that operation.
      Int64 _temporally_referred_id = 0;
      Boolean _is_winpot_holder_name;
      _is_winpot_holder_name = false;
      _rows_updated = 0;
      _sql_txt = new StringBuilder();
      // As an out parameter it must be assigned before any return; callers see 0 on every failure
      // that happens before the operation insert.
      OperationId = 0;
      _is_center = false;

      DocumentList _final_document_list;

      _final_document_list = new DocumentList();
      try
      {
        #region Winpot

        // A '#' anywhere in the full holder name marks the account as Winpot, which later keeps
        // gender, marital status, level, birth date, user type and the WinUp flag out of the
        // UPDATE; a null name throws here and the outer catch turns it into false.
        if (Account.PlayerTracking.HolderName.Contains("#"))
        {
          _is_winpot_holder_name = true;
        }

        #endregion

        // Must run before any parameter is bound, since it is given the same PlayerTracking object
        // that the binding below reads from.
        FillHolderDocumentFields(Account.PlayerTracking);

        #region multisite

        // A center skips the second phone code, the WinUp flag, the referrer column and the
        // operation insert, and only saves one movement at the end.
        _is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter");

        #endregion

        // Both statements run as one batch: the SELECT copies the balance into the output
        // parameter @pBalance before the UPDATE runs, and that value is later passed to the
        // movement logging.
        _sql_txt.AppendLine(" SELECT   @pBalance     = AC_BALANCE                        ");
        _sql_txt.AppendLine("   FROM   ACCOUNTS                                          ");
        _sql_txt.AppendLine("  WHERE   AC_ACCOUNT_ID = @pAccountId ;                     ");
        _sql_txt.AppendLine(" UPDATE   ACCOUNTS                                          ");
        _sql_txt.AppendLine("    SET   AC_HOLDER_NAME = @pFullName                       ");
        // The main document number is not stored as sent: dbo.EncryptDocumentNumber receives the
        // account id, the main ID type and the upper-cased @pDocId.
        _sql_txt.AppendLine("     , AC_HOLDER_ID = dbo.EncryptDocumentNumber(@pAccountId, @pHolderIdType, @pDocId) ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_01 = @pAddress01                   ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_02 = @pAddress02                   ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_03 = @pAddress03                   ");
        _sql_txt.AppendLine("     , AC_HOLDER_CITY = @pCity                              ");
        _sql_txt.AppendLine("     , AC_HOLDER_ZIP = @pZip                                ");
        _sql_txt.AppendLine("     , AC_HOLDER_EMAIL_01 = @pEmail01                       ");
        _sql_txt.AppendLine("     , AC_HOLDER_EMAIL_02 = @pEmail02                       ");
        _sql_txt.AppendLine("     , AC_HOLDER_TWITTER_ACCOUNT = @pTwitter                ");
        _sql_txt.AppendLine("     , AC_HOLDER_COUNTRY_PHONE_CODE = @pPhoneCode           ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_01_ALT = @pAddress01Alt            ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_02_ALT = @pAddress02Alt            ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_03_ALT = @pAddress03Alt            ");
        _sql_txt.AppendLine("     , AC_HOLDER_CITY_ALT = @pCityAlt                       ");
        _sql_txt.AppendLine("     , AC_HOLDER_ZIP_ALT = @pZipAlt                         ");
        _sql_txt.AppendLine("     , AC_HOLDER_STATE_ALT = @pHolderFedEntityAlt           ");
        _sql_txt.AppendLine("     , AC_HOLDER_COUNTRY_ALT = @pHolderAddressCountryAlt    ");
        _sql_txt.AppendLine("     , AC_HOLDER_EXT_NUM_ALT = @pHolderExtNumAlt            ");
        // Every column appended under a condition needs its parameter bound under the same
        // condition below, or SQL Server rejects the batch because the scalar variable is not
        // declared.
        if (!_is_center)
        {
          _sql_txt.AppendLine("     , AC_HOLDER_COUNTRY_PHONE_CODE_02 = @pPhoneCode2       ");
        }
        _sql_txt.AppendLine("     , AC_HOLDER_PHONE_NUMBER_01 = @pPhone01                ");
        _sql_txt.AppendLine("     , AC_HOLDER_PHONE_NUMBER_02 = @pPhone02                ");
        _sql_txt.AppendLine("     , AC_HOLDER_COMMENTS = @pComments                      ");

        // Winpot accounts keep their stored personal data and level; only the contact, name, ID
        // and address columns outside this block are rewritten for them.
        if (!_is_winpot_holder_name)
        {
          _sql_txt.AppendLine("     , AC_HOLDER_GENDER = @pGender                          ");
          _sql_txt.AppendLine("     , AC_HOLDER_MARITAL_STATUS = @pMarital                 ");
          // Any holder below level 2 is moved to level 1; for example, 0 becomes 1 while 3 stays
          // 3.
          _sql_txt.AppendLine("     , AC_HOLDER_LEVEL = CASE WHEN (AC_HOLDER_LEVEL >= 2) THEN AC_HOLDER_LEVEL ELSE 1 END ");
          // Column references on the right of SET see the pre-update row, so this tests the old
          // level: an account coming from level 0 gets the current date, and one already at 1 or
          // above keeps its date.
          _sql_txt.AppendLine("     , AC_HOLDER_LEVEL_ENTERED = CASE WHEN (AC_HOLDER_LEVEL >= 1) THEN AC_HOLDER_LEVEL_ENTERED ELSE GETDATE() END ");
          _sql_txt.AppendLine("     , AC_HOLDER_BIRTH_DATE = @pBirthDate                   ");
          _sql_txt.AppendLine("     , AC_USER_TYPE    = @pUserType                         ");

          if (!_is_center)
          {
            _sql_txt.AppendLine("     , AC_IS_WINUP                 = @pIsWinUp                 ");
          }
        }

        // The four name parts are written for every account, Winpot included, and are upper-cased
        // when bound.
        _sql_txt.AppendLine("     , AC_HOLDER_NAME1   = @pHolderName1                    ");
        _sql_txt.AppendLine("     , AC_HOLDER_NAME2   = @pHolderName2                    ");
        _sql_txt.AppendLine("     , AC_HOLDER_NAME3   = @pHolderName3                    ");
        _sql_txt.AppendLine("     , AC_HOLDER_NAME4   = @pHolderName4                    ");

        _sql_txt.AppendLine("     , AC_HOLDER_ID_TYPE = @pHolderIdType                   ");
        // Each ID value is encrypted together with the account id and its own type parameter, so
        // the type bound for each slot goes with the value in that slot.
        _sql_txt.AppendLine("     , AC_HOLDER_ID1     =  dbo.EncryptDocumentNumber(@pAccountId, @pHolderId1Type, @pHolderId1) "); // DB 1st Id value
        _sql_txt.AppendLine("     , AC_HOLDER_ID2     =  dbo.EncryptDocumentNumber(@pAccountId, @pHolderId2Type, @pHolderId2) "); // DB 2nd Id value
        // Replaces a NULL points status with 0 and otherwise leaves the stored status untouched.
        _sql_txt.AppendLine("     , AC_POINTS_STATUS  = CASE WHEN (AC_POINTS_STATUS IS NULL) THEN 0 ELSE AC_POINTS_STATUS END ");

        _sql_txt.AppendLine("     , AC_HOLDER_WEDDING_DATE       = @pWeddingDate             ");
        _sql_txt.AppendLine("     , AC_HOLDER_EXT_NUM            = @pHolderExtNum            ");
        _sql_txt.AppendLine("     , AC_HOLDER_NATIONALITY        = @pHolderNationality       ");
        _sql_txt.AppendLine("     , AC_HOLDER_BIRTH_COUNTRY      = @pHolderBirthCountry      ");
        _sql_txt.AppendLine("     , AC_HOLDER_FED_ENTITY         = @pHolderFedEntity         ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_COUNTRY    = @pHolderAddressCountry    ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_VALIDATION = @pHolderAddressValidation ");
        _sql_txt.AppendLine("     , AC_HOLDER_ID1_TYPE           = @pHolderId1Type           "); // DB 1st Id Type
        _sql_txt.AppendLine("     , AC_HOLDER_ID2_TYPE           = @pHolderId2Type           "); // DB 2nd Id Type
        _sql_txt.AppendLine("     , AC_HOLDER_ID3_TYPE           = @pHolderId3Type           "); // DB 3rd Id Type
        _sql_txt.AppendLine("     , AC_HOLDER_ID3                = dbo.EncryptDocumentNumber(@pAccountId, @pHolderId3Type, @pHolderId3) ");  // DB 3rd Id Value
        _sql_txt.AppendLine("     , AC_HOLDER_HAS_BENEFICIARY    = @pHolderHasBeneficiary    ");
        _sql_txt.AppendLine("     , AC_HOLDER_OCCUPATION_ID      = @pHolderOccupationId      ");
        _sql_txt.AppendLine("     , AC_SHOW_COMMENTS_ON_CASHIER  = @pShowCommentsOnCashier   ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_NAME         = @pFullBeneficiaryName     ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_NAME1        = @pBeneficiaryName1        ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_NAME2        = @pBeneficiaryName2        ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_NAME3        = @pBeneficiaryName3        ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_BIRTH_DATE   = @pBeneficiaryBirthDate    ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_GENDER       = @pBeneficiaryGender       ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_OCCUPATION_ID = @pBeneficiaryOccupationId ");
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID1_TYPE     = @pBeneficiaryId1Type      "); // DB 1st Beneficiary ID Type
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID1          = @pBeneficiaryId1          "); // DB 1st Beneficiary ID Value
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID2_TYPE     = @pBeneficiaryId2Type      "); // DB 2nd Beneficiary ID Type
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID2          = @pBeneficiaryId2          "); // DB 2nd Beneficiary ID Value
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID3_TYPE     = @pBeneficiaryId3Type      "); // DB 3rd Beneficiary ID Type
        _sql_txt.AppendLine("     , AC_BENEFICIARY_ID3          = @pBeneficiaryId3          "); // DB 3rd Beneficiary ID Value
        _sql_txt.AppendLine("     , AC_HOLDER_IS_VIP            = @pHolderIsVIP             ");
        _sql_txt.AppendLine("     , AC_METHOD_CONTACT           = @pMethodContact           ");
        _sql_txt.AppendLine("     , AC_PREFERRED_METHOD         = @pPreferredMethod         ");
        _sql_txt.AppendLine("     , AC_FISCAL_ADDRESS           = @pFiscalAddress           ");
        _sql_txt.AppendLine("     , AC_MAILING_ADDRESS          = @pMailingAddress          ");
        _sql_txt.AppendLine("     , AC_BLOCKED                  = @pBlock                   ");
        _sql_txt.AppendLine("     , AC_BLOCK_REASON             = @pBlockReason             ");
        _sql_txt.AppendLine("     , AC_BAD_ADDRESS1             = @pBadAddress1             ");
        _sql_txt.AppendLine("     , AC_BAD_ADDRESS2             = @pBadAddress2             ");
        _sql_txt.AppendLine("     , AC_BAD_ADDRESS3             = @pBadAddress3             ");
        _sql_txt.AppendLine("     , AC_NO_MAIL1                 = @pNoMail1                 ");
        _sql_txt.AppendLine("     , AC_NO_MAIL2                 = @pNoMail2                 ");
        _sql_txt.AppendLine("     , AC_NO_MAIL3                 = @pNoMail3                 ");
        _sql_txt.AppendLine("     , AC_CONSTANCY_PRINTED      = @pConstancyPrinted     ");
        // A validation status of -1 leaves the stored email validation status as it is; the
        // matching parameter below is added only under the same test.
        if (Account.PlayerTracking.HolderEmailValidationStatus != -1)
        {
          _sql_txt.AppendLine("     , AC_HOLDER_EMAIL_VALIDATION_STATUS = @pHolderEmailValidationStatus      ");
        }
        _sql_txt.AppendLine("     , AC_CONSTANCY_SIGNED       = @pConstancySigned      ");

        // Third address
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_01_TERTIARY  = @pThirdAddress01          ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_02_TERTIARY  = @pThirdAddress02          ");
        _sql_txt.AppendLine("     , AC_HOLDER_ADDRESS_03_TERTIARY  = @pThirdAddress03          ");
        _sql_txt.AppendLine("     , AC_HOLDER_CITY_TERTIARY        = @pThirdAddressCity        ");
        _sql_txt.AppendLine("     , AC_HOLDER_ZIP_TERTIARY         = @pThirdAddressZip         ");
        _sql_txt.AppendLine("     , AC_HOLDER_STATE_TERTIARY       = @pThirdAddressState       ");
        _sql_txt.AppendLine("     , AC_HOLDER_COUNTRY_TERTIARY     = @pThirdAddressCountry     ");
        _sql_txt.AppendLine("     , AC_HOLDER_EXT_NUM_TERTIARY     = @pThirdAddressExtNum      ");

        // Update hotel id
        if (GeneralParam.GetBoolean("Features", "Hotels", false))
        {
          // AC_HOTEL_ID is written only while the Hotels feature flag is on; the flag is read
          // again before @pHotelId is bound.
          _sql_txt.AppendLine("     , AC_HOTEL_ID                    = @pHotelId                 ");
        }

        // The referrer column is written only outside a center; its parameter is bound under the
        // same check further down.
        if (!_is_center)
        {
          _sql_txt.AppendLine("     , AC_REFERRED_BY     = @pReferredBy                         ");
        }
        // The key limits the UPDATE to one account row, and the row count is later compared with
        // exactly 1.
        _sql_txt.AppendLine(" WHERE AC_ACCOUNT_ID   = @pAccountId                        ");

        // The command uses the caller's connection and transaction, so Trx must be open; a null
        // Trx throws here and ends in the outer catch.
        using (SqlCommand _sql_command = new SqlCommand(_sql_txt.ToString(), Trx.Connection, Trx))
        {
          //Alternative address
          _sql_command.Parameters.Add("@pAddress01Alt", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderAddress01Alt);
          _sql_command.Parameters.Add("@pAddress02Alt", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderAddress02Alt);
          _sql_command.Parameters.Add("@pAddress03Alt", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderAddress03Alt);
          // A null or empty alternate city is stored as NULL rather than as an empty string; the
          // third and primary cities follow the same rule.
          if (string.IsNullOrEmpty(Account.PlayerTracking.HolderCityAlt))
          {
            _sql_command.Parameters.Add("@pCityAlt", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pCityAlt", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderCityAlt;
          }
          _sql_command.Parameters.Add("@pZipAlt", SqlDbType.NVarChar, 10).Value = IfNullDBNull(Account.PlayerTracking.HolderZipAlt);
          _sql_command.Parameters.Add("@pHolderFedEntityAlt", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderFedEntityAlt);
          _sql_command.Parameters.Add("@pHolderAddressCountryAlt", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderAddressCountryAlt);
          _sql_command.Parameters.Add("@pHolderExtNumAlt", SqlDbType.NVarChar, 10).Value = IfNullDBNull(Account.PlayerTracking.HouseNumberAlt);

          //Tertiary address
          _sql_command.Parameters.Add("@pThirdAddress01", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddress01);
          _sql_command.Parameters.Add("@pThirdAddress02", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddress02);
          _sql_command.Parameters.Add("@pThirdAddress03", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddress03);
          if (string.IsNullOrEmpty(Account.PlayerTracking.HolderThirdAddressCity))
          {
            _sql_command.Parameters.Add("@pThirdAddressCity", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pThirdAddressCity", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderThirdAddressCity;
          }
          _sql_command.Parameters.Add("@pThirdAddressZip", SqlDbType.NVarChar, 10).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddressZip);
          _sql_command.Parameters.Add("@pThirdAddressState", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddressFedEntity);
          _sql_command.Parameters.Add("@pThirdAddressCountry", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddressCountry);
          _sql_command.Parameters.Add("@pThirdAddressExtNum", SqlDbType.NVarChar, 10).Value = IfNullDBNull(Account.PlayerTracking.HolderThirdAddressHouseNumber);

          // Constancy fields
          if (Account.PlayerTracking.ConstancyPrinted == DateTime.MinValue)
          {
            // DateTime.MinValue is the "not set" marker for every date in this method and is
            // written as NULL; birth, wedding and beneficiary birth dates use the same rule.
            _sql_command.Parameters.Add("@pConstancyPrinted", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pConstancyPrinted", SqlDbType.DateTime).Value = Account.PlayerTracking.ConstancyPrinted;
          }

          if (Account.PlayerTracking.ConstancySigned == DateTime.MinValue)
          {
            _sql_command.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = Account.PlayerTracking.ConstancySigned;
          }

          // The full name, main document and four name parts are stored upper-cased with the
          // invariant culture; a null in any of them throws before the command runs.
          _sql_command.Parameters.Add("@pFullName", SqlDbType.NVarChar, 200).Value = Account.PlayerTracking.HolderName.ToUpperInvariant();
          _sql_command.Parameters.Add("@pDocId", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderId.ToUpperInvariant();
          _sql_command.Parameters.Add("@pAddress01", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderAddress01;
          _sql_command.Parameters.Add("@pAddress02", SqlDbType.NVarChar, 100).Value = Account.PlayerTracking.HolderAddress02;
          _sql_command.Parameters.Add("@pAddress03", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderAddress03;
          _sql_command.Parameters.Add("@pHolderIsVIP", SqlDbType.Bit, 1).Value = Account.PlayerTracking.HolderIsVIP;
          _sql_command.Parameters.Add("@pIsWinUp", SqlDbType.Bit, 1).Value = Account.PlayerTracking.IsWinUp;

          _sql_command.Parameters.Add("@pFiscalAddress", SqlDbType.Int).Value = Account.PlayerTracking.FiscalAddress;
          _sql_command.Parameters.Add("@pMailingAddress", SqlDbType.Int).Value = Account.PlayerTracking.MailingAddress;

          if (string.IsNullOrEmpty(Account.PlayerTracking.HolderCity))
          {
            _sql_command.Parameters.Add("@pCity", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pCity", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderCity;
          }
          _sql_command.Parameters.Add("@pZip", SqlDbType.NVarChar, 10).Value = IfNullDBNull(Account.PlayerTracking.HolderZip);
          _sql_command.Parameters.Add("@pEmail01", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderEmail01);
          _sql_command.Parameters.Add("@pEmail02", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderEmail02);
          _sql_command.Parameters.Add("@pTwitter", SqlDbType.NVarChar, 50).Value = IfNullDBNull(Account.PlayerTracking.HolderTwitter);
          if (Account.PlayerTracking.HolderEmailValidationStatus != -1)
          {
            _sql_command.Parameters.Add("@pHolderEmailValidationStatus", SqlDbType.Int, 2).Value = Account.PlayerTracking.HolderEmailValidationStatus;
          }
          _sql_command.Parameters.Add("@pPhoneCode", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderCountryPhoneCode);
          _sql_command.Parameters.Add("@pPhoneCode2", SqlDbType.Int).Value = IfNullDBNull(Account.PlayerTracking.HolderCountryPhoneCode2);
          _sql_command.Parameters.Add("@pPhone01", SqlDbType.NVarChar, 20).Value = IfNullDBNull(Account.PlayerTracking.HolderPhone01);
          _sql_command.Parameters.Add("@pPhone02", SqlDbType.NVarChar, 20).Value = IfNullDBNull(Account.PlayerTracking.HolderPhone02);
          _sql_command.Parameters.Add("@pComments", SqlDbType.NVarChar, 500).Value = Account.PlayerTracking.HolderComments;
          // Gender, marital status, occupation, nationality, birth country and beneficiary gender
          // or occupation at or below 0 are sent as -1; for example, a gender of 0 is stored as -1
          // and a gender of 2 as 2.
          _sql_command.Parameters.Add("@pGender", SqlDbType.Int).Value = Account.PlayerTracking.HolderGender > 0 ? Account.PlayerTracking.HolderGender : -1;
          _sql_command.Parameters.Add("@pMarital", SqlDbType.Int).Value = Account.PlayerTracking.HolderMaritalStatus > 0 ? Account.PlayerTracking.HolderMaritalStatus : -1;
          if (Account.PlayerTracking.HolderBirthDate == DateTime.MinValue)
          {
            _sql_command.Parameters.Add("@pBirthDate", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBirthDate", SqlDbType.DateTime).Value = Account.PlayerTracking.HolderBirthDate;
          }
          // User type is bound as PERSONAL on every call, but the SET only uses it for accounts
          // without a Winpot name.
          _sql_command.Parameters.Add("@pUserType", SqlDbType.Int).Value = ACCOUNT_USER_TYPE.PERSONAL;
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Account.AccountId;

          _sql_command.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderName1.ToUpperInvariant();
          _sql_command.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderName2.ToUpperInvariant();
          _sql_command.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderName3.ToUpperInvariant();
          _sql_command.Parameters.Add("@pHolderName4", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderName4.ToUpperInvariant();
          _sql_command.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = Account.PlayerTracking.HolderIdType;
          _sql_command.Parameters.Add("@pHolderOccupationId", SqlDbType.Int).Value = Account.PlayerTracking.HolderOccupationId > 0 ? Account.PlayerTracking.HolderOccupationId : -1;
          _sql_command.Parameters.Add("@pHolderExtNum", SqlDbType.NVarChar, 10).Value = Account.PlayerTracking.HolderExtNumber;
          _sql_command.Parameters.Add("@pHolderNationality", SqlDbType.Int).Value = Account.PlayerTracking.HolderNationality > 0 ? Account.PlayerTracking.HolderNationality : -1;
          _sql_command.Parameters.Add("@pHolderBirthCountry", SqlDbType.Int).Value = Account.PlayerTracking.HolderBirthCountry > 0 ? Account.PlayerTracking.HolderBirthCountry : -1;
          _sql_command.Parameters.Add("@pHolderFedEntity", SqlDbType.Int).Value = Account.PlayerTracking.HolderFedEntity;
          _sql_command.Parameters.Add("@pHolderAddressCountry", SqlDbType.Int).Value = Account.PlayerTracking.HolderAddressCountry;
          _sql_command.Parameters.Add("@pHolderAddressValidation", SqlDbType.Int).Value = Account.PlayerTracking.HolderAddressValidation;
          _sql_command.Parameters.Add("@pHolderId1Type", SqlDbType.Int).Value = Account.PlayerTracking.HolderId1Type;
          _sql_command.Parameters.Add("@pHolderId2Type", SqlDbType.Int).Value = Account.PlayerTracking.HolderId2Type;
          _sql_command.Parameters.Add("@pHolderHasBeneficiary", SqlDbType.Bit).Value = Account.PlayerTracking.HolderHasBeneficiary;
          _sql_command.Parameters.Add("@pShowCommentsOnCashier", SqlDbType.Bit).Value = Account.PlayerTracking.ShowCommentsOnCashier;
          // Null beneficiary names become empty strings before upper-casing, so ToUpperInvariant
          // is never called on null here.
          _sql_command.Parameters.Add("@pFullBeneficiaryName", SqlDbType.NVarChar, 200).Value = IfEmptyStringDBNull((Account.PlayerTracking.BeneficiaryName ?? "").ToUpperInvariant());
          _sql_command.Parameters.Add("@pBeneficiaryName1", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull((Account.PlayerTracking.BeneficiaryName1 ?? "").ToUpperInvariant());
          _sql_command.Parameters.Add("@pBeneficiaryName2", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull((Account.PlayerTracking.BeneficiaryName2 ?? "").ToUpperInvariant());
          _sql_command.Parameters.Add("@pBeneficiaryName3", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull((Account.PlayerTracking.BeneficiaryName3 ?? "").ToUpperInvariant());
          _sql_command.Parameters.Add("@pBeneficiaryOccupationId", SqlDbType.Int).Value = Account.PlayerTracking.BeneficiaryOccupationId > 0 ? Account.PlayerTracking.BeneficiaryOccupationId : -1;
          _sql_command.Parameters.Add("@pBeneficiaryId1Type", SqlDbType.Int).Value = Account.PlayerTracking.BeneficiaryId1Type;
          _sql_command.Parameters.Add("@pBeneficiaryId2Type", SqlDbType.Int).Value = Account.PlayerTracking.BeneficiaryId2Type;
          // The third ID types for holder and beneficiary are strings; null or empty values go to
          // the database as NULL.
          if (String.IsNullOrEmpty(Account.PlayerTracking.BeneficiaryId3Type))
          {
            _sql_command.Parameters.Add("@pBeneficiaryId3Type", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBeneficiaryId3Type",SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull(Account.PlayerTracking.BeneficiaryId3Type);
          }

          // Each beneficiary and holder ID value is tested for null before upper-casing, since
          // ToUpperInvariant on null would throw; a null value clears the column.
          if (Account.PlayerTracking.BeneficiaryId1 == null)
          {
            _sql_command.Parameters.Add("@pBeneficiaryId1", SqlDbType.NVarChar, 20).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBeneficiaryId1", SqlDbType.NVarChar, 20).Value = IfEmptyStringDBNull(Account.PlayerTracking.BeneficiaryId1.ToUpperInvariant());
          }

          if (Account.PlayerTracking.BeneficiaryId2 == null)
          {
            _sql_command.Parameters.Add("@pBeneficiaryId2", SqlDbType.NVarChar, 20).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBeneficiaryId2", SqlDbType.NVarChar, 20).Value = IfEmptyStringDBNull(Account.PlayerTracking.BeneficiaryId2.ToUpperInvariant());
          }

          if (Account.PlayerTracking.BeneficiaryId3 == null)
          {
            _sql_command.Parameters.Add("@pBeneficiaryId3", SqlDbType.NVarChar, 20).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBeneficiaryId3", SqlDbType.NVarChar, 20).Value = IfEmptyStringDBNull(Account.PlayerTracking.BeneficiaryId3.ToUpperInvariant());
          }
          if (DateTime.MinValue.Equals(Account.PlayerTracking.BeneficiaryBirthDate))
          {
            _sql_command.Parameters.Add("@pBeneficiaryBirthDate", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pBeneficiaryBirthDate", SqlDbType.DateTime).Value = Account.PlayerTracking.BeneficiaryBirthDate;
          }
          _sql_command.Parameters.Add("@pBeneficiaryGender", SqlDbType.Int).Value = Account.PlayerTracking.BeneficiaryGender > 0 ? Account.PlayerTracking.BeneficiaryGender : -1;
          if (String.IsNullOrEmpty(Account.PlayerTracking.HolderId3Type))
          {
            _sql_command.Parameters.Add("@pHolderId3Type", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pHolderId3Type", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull(Account.PlayerTracking.HolderId3Type);
          }

          // The first holder ID is upper-cased when present and cleared to NULL when absent.
          if (Account.PlayerTracking.HolderId1 == null)
          {
            _sql_command.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.HolderId1.ToUpperInvariant();
          }

          if (Account.PlayerTracking.HolderId2 == null)
          {
            _sql_command.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull(Account.PlayerTracking.HolderId2.ToUpperInvariant());
          }

          if (Account.PlayerTracking.HolderId3 == null)
          {
            _sql_command.Parameters.Add("@pHolderId3", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pHolderId3", SqlDbType.NVarChar, 50).Value = IfEmptyStringDBNull(Account.PlayerTracking.HolderId3.ToUpperInvariant());
          }

          // A wedding date left at DateTime.MinValue clears the column.
          if (DateTime.MinValue.Equals(Account.PlayerTracking.HolderWeddingDate))
          {
            _sql_command.Parameters.Add("@pWeddingDate", SqlDbType.DateTime).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pWeddingDate", SqlDbType.DateTime).Value = Account.PlayerTracking.HolderWeddingDate;
          }

          // Contact method and preferred method are written as the integers held on
          // PlayerTracking.
          _sql_command.Parameters.Add("@pMethodContact", SqlDbType.Int).Value = Account.PlayerTracking.AuthorizedMethodContact;
          _sql_command.Parameters.Add("@pPreferredMethod", SqlDbType.Int).Value = Account.PlayerTracking.PreferredMethod;

          // Block state and reason come from the CardData itself rather than from PlayerTracking,
          // and the reason enum is cast to its integer value.
          _sql_command.Parameters.Add("@pBlock", SqlDbType.Bit).Value = Account.Blocked;
          _sql_command.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = (Int32)Account.BlockReason;
          // The no-mail and bad-address flags are sent as 0 or 1 in Int parameters.
          _sql_command.Parameters.Add("@pNoMail1", SqlDbType.Int).Value = Account.PlayerTracking.NoMail1 ? 1 : 0;
          _sql_command.Parameters.Add("@pNoMail2", SqlDbType.Int).Value = Account.PlayerTracking.NoMail2 ? 1 : 0;
          _sql_command.Parameters.Add("@pNoMail3", SqlDbType.Int).Value = Account.PlayerTracking.NoMail3 ? 1 : 0;
          _sql_command.Parameters.Add("@pBadAddress1", SqlDbType.Int).Value = Account.PlayerTracking.BadAddress1 ? 1 : 0;
          _sql_command.Parameters.Add("@pBadAddress2", SqlDbType.Int).Value = Account.PlayerTracking.BadAddress2 ? 1 : 0;
          _sql_command.Parameters.Add("@pBadAddress3", SqlDbType.Int).Value = Account.PlayerTracking.BadAddress3 ? 1 : 0;

          if (String.IsNullOrEmpty(Account.PlayerTracking.SSN))
          {
            _sql_command.Parameters.Add("@pSSN", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          else
          {
            _sql_command.Parameters.Add("@pSSN", SqlDbType.NVarChar, 50).Value = Account.PlayerTracking.SSN;
          }

          // Update hotel id
          if (GeneralParam.GetBoolean("Features", "Hotels", false))
          {
            // A missing hotel id sets AC_HOTEL_ID to NULL instead of keeping the previous value.
            if (Account.PlayerTracking.HolderHotelId!= null)
            {
              _sql_command.Parameters.Add("@pHotelId", SqlDbType.Int).Value = Account.PlayerTracking.HolderHotelId.Value;
            }
            else
            {
              _sql_command.Parameters.Add("@pHotelId", SqlDbType.Int).Value = DBNull.Value;
            }
          }

          if (!_is_center)
          {          
            // A referrer id of 0 means none and sets AC_REFERRED_BY to NULL.
            if (Account.PlayerTracking.ReferredById != 0)
            {
              _sql_command.Parameters.Add("@pReferredBy", SqlDbType.BigInt).Value = Account.PlayerTracking.ReferredById;
            }
            else
            {
              _sql_command.Parameters.Add("@pReferredBy", SqlDbType.BigInt).Value = DBNull.Value;
            }
          }
          // This output-only parameter is filled by the SELECT at the start of the batch, and its
          // value is read after execution on both branches below.
          _sql_output_balance = _sql_command.Parameters.Add("@pBalance", SqlDbType.Money);
          _sql_output_balance.Direction = ParameterDirection.Output;

          // An exception during execution is logged and not rethrown; _rows_updated then stays 0,
          // so the check below returns false.
          try
          {
             _rows_updated = _sql_command.ExecuteNonQuery();
          }
          catch (Exception _ex)
          {
            Log.Exception(_ex);
          }
        }

        // Any count other than exactly one row, including 0 for an unknown account id, fails the
        // call before any document or movement work.
        if (_rows_updated != 1)
        {
          Log.Error("CardData.DB_UpdateDataCard. Card not updated. Card: " + Account.AccountId.ToString());

          return false;
        }

        // Documents are written only when the caller asks for it; otherwise only the account row
        // and the movement logging follow.
        if (SaveDocuments)
        {
          if (Account.PlayerTracking.HolderScannedDocs != null)
          {
            WELVOLIA.CommonA.DocumentList _doc_to_remove = new WELVOLIA.CommonA.DocumentList();
            // Keeps only the holder documents whose Name is not found in CustomerDocs and replaces
            // HolderScannedDocs with that filtered list, so the passed account object is changed
            // too.
            foreach (IDocument _doc in Account.PlayerTracking.HolderScannedDocs)
            {
              if (!(Account.CustomerDocs.Contains(_doc.Name)))
              {
                _doc_to_remove.Add(_doc);
              }
            }
            Account.PlayerTracking.HolderScannedDocs = _doc_to_remove;

            // The filtered holder documents go into the final list first, followed by any
            // beneficiary documents.
            foreach (IDocument _doc in Account.PlayerTracking.HolderScannedDocs)
            {
              _final_document_list.Add(_doc);
            }

          }
          // Beneficiary documents are included only when the holder has a beneficiary, even if
          // scanned beneficiary documents are present.
          if (Account.PlayerTracking.HolderHasBeneficiary && Account.PlayerTracking.BeneficiaryScannedDocs != null)
          {
            foreach (IDocument _doc in Account.PlayerTracking.BeneficiaryScannedDocs)
            {
              _final_document_list.Add(_doc);
            }
          }


          // The combined list is saved under the same transaction; a failure returns false after
          // the ACCOUNTS row has already been updated within Trx.
          if (!AccountDocuments.Save(Account.AccountId, _final_document_list, Trx))
          {
            Log.Error("AccountDocuments.Save. Card not updated. Card: " + Account.AccountId.ToString());

            return false;
          }
        }

        // Stays 0 on a center, where no operation is created.
        Int64 _operation_id = 0;

        if (!_is_center)
        {
          
          // Builds a personalization operation for this account and cashier session, with every
          // numeric argument after the session set to 0 and an empty text.
          Bralavia.Operations.Application.BusinessLayer.Operations.Dtos.InsertOperationRequestDto _operationDto = OperationsBusiness.CommonOperationsFactory.Create(CashierInfo.CashierSessionId)
                .Create(OperationCode.ACCOUNT_PERSONALIZATION,
                        Account.AccountId,
                        CashierInfo.CashierSessionId,
                        0,
                        0,
                        0,
                        0,
                        0,
                        0,
                        String.Empty);
          
          // The operation insert shares Trx, so it is rolled back together with the account update
          // if the caller rolls back.
          Bralavia.Domain.BusinessLayer.Dtos.ResponseDto<Int64> _opreation_response = operationsController.OperationsBusinessLogic.InsertOperation(_operationDto, Trx);
          _operation_id = _opreation_response.DataOut;
          // OperationId is set from DataOut before Success is checked, so the caller receives that
          // value even when the insert reports failure.
          OperationId = _operation_id;


          // A failed operation insert stops here, before any movement is built.
          if (!_opreation_response.Success)
          {
            Log.Error("CardData.DB_UpdateDataCard.DB_InsertOperation. Card not updated. Card: " + Account.AccountId.ToString());

            return false;
          }
          // The new operation id is the reference the movements registered below are linked to.
          _temporally_referred_id = _operation_id;


          // A null output value counts as a balance of 0; otherwise the SqlMoney read before the
          // update becomes the amount passed to the movement logging.
          _inc_redeem = (Currency)(_sql_output_balance.Value == null ? (SqlMoney)0 : (SqlMoney)_sql_output_balance.SqlValue);

          // Movements collected here are tied to the cashier session passed in by the caller.
          _account_movements = new AccountMovementsTable(CashierInfo);
          

          // Receives the old and new account state together with the photo, value and
          // scanned-document pairs, the operation id, the pre-update balance and the reception
          // flag, all within the same Trx.
          RegisterUpdateAccountMovements(OldAccount,
                                         Account,
                                         _temporally_referred_id,
                                         _account_movements,
                                         Documents,
                                         OldPhoto,
                                         NewPhoto,
                                         LoadedValues,
                                         SubmittedValues,
                                         LoadedScannedDocuments,
                                         SubmittedScannedDocuments,
                                         _inc_redeem,
                                         IsReception,
                                         Trx);
        }
        else
        {
          // The center branch inserts no operation, so OperationId is still 0 when the movement is
          // added below.
          _inc_redeem = (Currency)(_sql_output_balance.Value == null ? (SqlMoney)0 : (SqlMoney)_sql_output_balance.SqlValue);

          _account_movements = new AccountMovementsTable(CashierInfo);

          // Logs one AccountPersonalization movement with the pre-update balance in the first and
          // last amount positions and zeros between them.
          if (!_account_movements.Add(OperationId, Account.AccountId, MovementType.AccountPersonalization, (Decimal)_inc_redeem, 0, 0, (Decimal)_inc_redeem))
          {
            Log.Error("DB_UpdateDataCard. Card not updated. Card: " + Account.AccountId.ToString());

            return false;
          }
          // Add and Save must both succeed; either failure returns false with the account row
          // already updated in Trx.
          if (!_account_movements.Save(Trx))
          {
            Log.Error("DB_UpdateDataCard. Card not updated. Card: " + Account.AccountId.ToString());

            return false;
          }
        }

        // Reached after the update hit exactly one row and the optional document save succeeded.
        // On a center the movement Add and Save must also have succeeded, and elsewhere the
        // operation insert.
        return true;
      }
      catch (Exception _ex)
      {
        // Any exception outside the inner execution try, such as a null name or a failing helper,
        // is logged and turned into false; Trx is left for the caller to roll back.
        Log.Exception(_ex);
      }

      // Reached only from the outer catch, so the out parameter keeps whatever value it held when
      // the exception was thrown.
      return false;
    }

  }
}
