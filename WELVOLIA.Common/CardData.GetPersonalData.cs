/*
 * Loads one account's holder profile from the ACCOUNTS table into a CardData instance, running
 * inside the caller's transaction. A single SELECT is built in a StringBuilder. The MultiSite
 * "IsCenter" general parameter and a beneficiary-constancy feature check decide which extra
 * columns and joins are appended: field-validator phone statuses, customer-record expiration and
 * the referrer. The same two checks later decide which of those columns are read back. Most
 * nullable columns get a default in SQL through ISNULL so the reader can cast them directly, and
 * the rest are handled in C# by turning an empty string into DateTime.MinValue, 0 or null. The
 * method returns true only after the whole row is mapped, and false when no row exists or when any
 * exception is thrown and logged.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Core.Crypto.Interfaces;
using Bralavia.Domain.Dtos;
using Bralavia.Domain.Enums.Accounts;
using WELVOLIA.Common.FieldValidator.Models;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.FieldValidator.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    /// <summary>
    /// Replaces CardInfo.PlayerTracking with a new PlayerTrackingData and fills it, together with
    /// the block fields and AccountId of CardInfo. It uses SqlTrx.Connection with SqlTrx, so the
    /// read sees work already done in that transaction. Assignments happen one field at a time, so
    /// a false return caused by an exception can leave CardInfo partly filled.
    /// </summary>
    public static Boolean DB_CardGetPersonalData(Int64 AccountId, CardData CardInfo, SqlTransaction SqlTrx)
    {
      String _sql_str;
      StringBuilder _sb;
      Boolean _isCenter;

      try
      {
        // This flag is read once and drives four separate choices: select list, joins, parameters
        // and which columns are read back. They must stay consistent, because reading a column
        // name that was not selected makes the reader throw, which ends in a logged exception and
        // false. The default of false makes a site without the parameter behave as a non-center
        // site.
        _isCenter = _isCenter = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);

        // The ISNULL defaults let the mapping below use direct casts such as (Int32) and (String).
        // A column listed without ISNULL may come back as DBNull and needs the empty-string check
        // used further down. Encrypted identity numbers are decoded in SQL by
        // dbo.DecryptDocumentNumber, which receives the account id and the matching id-type
        // column.
        _sb = new StringBuilder()
          .AppendLine("SELECT   ISNULL(AC_HOLDER_NAME, '') as AC_HOLDER_NAME")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_01, '') as AC_HOLDER_ADDRESS_01")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_02, '') as AC_HOLDER_ADDRESS_02")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_03, '') as AC_HOLDER_ADDRESS_03")
          .AppendLine("       , ISNULL(AC_HOLDER_CITY, '') as AC_HOLDER_CITY")
          .AppendLine("       , ISNULL(AC_HOLDER_ZIP, '') as AC_HOLDER_ZIP")
          .AppendLine("       , ISNULL(AC_HOLDER_EMAIL_01, '') as AC_HOLDER_EMAIL_01")
          .AppendLine("       , ISNULL(AC_HOLDER_EMAIL_02, '') as AC_HOLDER_EMAIL_02")
          .AppendLine("       , ISNULL(AC_HOLDER_PHONE_NUMBER_01, '') as AC_HOLDER_PHONE_NUMBER_01")
          .AppendLine("       , ISNULL(AC_HOLDER_PHONE_NUMBER_02, '') as AC_HOLDER_PHONE_NUMBER_02")
          .AppendLine("       , ISNULL(AC_HOLDER_COMMENTS, '') as AC_HOLDER_COMMENTS")
          .AppendLine("       , ISNULL(AC_HOLDER_GENDER, 0) as AC_HOLDER_GENDER")
          .AppendLine("       , ISNULL(AC_HOLDER_MARITAL_STATUS, 0) as AC_HOLDER_MARITAL_STATUS")
          .AppendLine("       , AC_HOLDER_BIRTH_DATE")
          .AppendLine("       , ISNULL(dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID_TYPE, AC_HOLDER_ID), '') ")
          .AppendLine("           as AC_HOLDER_ID  ")
          .AppendLine("       , ISNULL(dbo.GetBucketValue(1, @pAccountId), 0) as CurrentPoints")
          .AppendLine("       , ISNULL (AC_HOLDER_LEVEL, 1) as AC_HOLDER_LEVEL")
          .AppendLine("       , AC_HOLDER_LEVEL_ENTERED")
          .AppendLine("       , AC_HOLDER_LEVEL_EXPIRATION")
          .AppendLine("       , ISNULL (AC_HOLDER_LEVEL_NOTIFY, 0) as AC_HOLDER_LEVEL_NOTIFY")
          .AppendLine("       , ISNULL (AC_PIN, '') as AC_PIN")
          .AppendLine("       , ISNULL (AC_PIN_FAILURES, 0) as AC_PIN_FAILURES")
          .AppendLine("       , ISNULL(dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID1_TYPE, AC_HOLDER_ID1), '') ")
          .AppendLine("           as AC_HOLDER_ID1  ")
          .AppendLine("       , ISNULL(dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID2_TYPE, AC_HOLDER_ID2), '') ")
          .AppendLine("           as AC_HOLDER_ID2  ")
          .AppendLine("       , ISNULL (AC_HOLDER_DOCUMENT_ID1, 0) as AC_HOLDER_DOCUMENT_ID1")
          .AppendLine("       , ISNULL (AC_HOLDER_DOCUMENT_ID2, 0) as AC_HOLDER_DOCUMENT_ID2")
          .AppendLine("       , ISNULL (AC_HOLDER_NAME1, '') as AC_HOLDER_NAME1")
          .AppendLine("       , ISNULL (AC_HOLDER_NAME2, '') as AC_HOLDER_NAME2")
          .AppendLine("       , ISNULL (AC_HOLDER_NAME3, '') as AC_HOLDER_NAME3")
          .AppendLine("       , AC_HOLDER_ID_TYPE ")
          .AppendLine("       , AC_HOLDER_WEDDING_DATE")
          .AppendLine("       , ISNULL (AC_HOLDER_TWITTER_ACCOUNT, '') as AC_HOLDER_TWITTER_ACCOUNT")
          .AppendLine("       , ISNULL (AC_HOLDER_EXT_NUM, '') as AC_HOLDER_EXT_NUM")
          .AppendLine("       , ISNULL (AC_HOLDER_NATIONALITY, 0) as AC_HOLDER_NATIONALITY")
          .AppendLine("       , ISNULL (AC_HOLDER_BIRTH_COUNTRY, 0) as AC_HOLDER_BIRTH_COUNTRY")
          .AppendLine("       , ISNULL (AC_HOLDER_FED_ENTITY, '') as AC_HOLDER_FED_ENTITY")
          .AppendLine("       , ISNULL (AC_HOLDER_ID1_TYPE, 1) as AC_HOLDER_ID1_TYPE")
          .AppendLine("       , ISNULL (AC_HOLDER_ID2_TYPE, 2) as AC_HOLDER_ID2_TYPE")
          .AppendLine("       , ISNULL (AC_HOLDER_ID3_TYPE, '') as AC_HOLDER_ID3_TYPE")
          .AppendLine("       , ISNULL(dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID3_TYPE, AC_HOLDER_ID3), '') ")
          .AppendLine("           as AC_HOLDER_ID3  ")
          .AppendLine("       , ISNULL (AC_HOLDER_HAS_BENEFICIARY, 0) as AC_HOLDER_HAS_BENEFICIARY")
          .AppendLine("       , ISNULL (AC_HOLDER_OCCUPATION_ID, 0) as AC_HOLDER_OCCUPATION_ID")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_NAME, '') as AC_BENEFICIARY_NAME")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_NAME1, '') as AC_BENEFICIARY_NAME1")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_NAME2, '') as AC_BENEFICIARY_NAME2")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_NAME3, '') as AC_BENEFICIARY_NAME3")
          .AppendLine("       , AC_BENEFICIARY_BIRTH_DATE ")
          .AppendLine("       , ISNULL(AC_BENEFICIARY_GENDER, 0) as AC_BENEFICIARY_GENDER")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_OCCUPATION_ID, '-1') as AC_BENEFICIARY_OCCUPATION_ID")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID1_TYPE, 1) as AC_BENEFICIARY_ID1_TYPE")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID1, '') as AC_BENEFICIARY_ID1")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID2_TYPE, 2) as AC_BENEFICIARY_ID2_TYPE")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID2, '') as AC_BENEFICIARY_ID2")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID3_TYPE, '') as AC_BENEFICIARY_ID3_TYPE")
          .AppendLine("       , ISNULL (AC_BENEFICIARY_ID3, '') as AC_BENEFICIARY_ID3")
          .AppendLine("       , ISNULL (AC_HOLDER_IS_VIP, 0) as AC_HOLDER_IS_VIP")
          .AppendLine("       , AC_BLOCKED ")
          .AppendLine("       , AC_BLOCK_DESCRIPTION ")
          .AppendLine("       , ISNULL (AC_HOLDER_NAME4, '') as AC_HOLDER_NAME4")
          .AppendLine("       , ISNULL (AC_SHOW_COMMENTS_ON_CASHIER, 0) as AC_SHOW_COMMENTS_ON_CASHIER")
          .AppendLine("       , AC_BLOCK_REASON ")
          .AppendLine("       , AC_HOLDER_ADDRESS_COUNTRY")
          .AppendLine("       , AC_HOLDER_ADDRESS_VALIDATION ")
          .AppendLine("       , ISNULL(AC_METHOD_CONTACT, 0) as AC_METHOD_CONTACT ")
          .AppendLine("       , AC_FISCAL_ADDRESS ")
          .AppendLine("       , AC_MAILING_ADDRESS ")
          .AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE, 0) as AC_HOLDER_COUNTRY_PHONE_CODE")
          .AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE_02, 0) as AC_HOLDER_COUNTRY_PHONE_CODE_02")
          .AppendLine("       , ISNULL(AC_PREFERRED_METHOD, 0) as AC_PREFERRED_METHOD")
          .AppendLine("       , ISNULL(AC_BAD_ADDRESS1, 0) as AC_BAD_ADDRESS1")
          .AppendLine("       , ISNULL(AC_BAD_ADDRESS2, 0) as AC_BAD_ADDRESS2")
          .AppendLine("       , ISNULL(AC_BAD_ADDRESS3, 0) as AC_BAD_ADDRESS3")
          .AppendLine("       , ISNULL(AC_NO_MAIL1,0) as AC_NO_MAIL1 ")
          .AppendLine("       , ISNULL(AC_NO_MAIL2,0) as AC_NO_MAIL2 ")
          .AppendLine("       , ISNULL(AC_NO_MAIL3,0) as AC_NO_MAIL3 ")
          .AppendLine("       , dbo.GetSSN(@pAccountId) AS AC_HOLDER_SSN")
          .AppendLine("       , AC_CREATED as AC_CREATED ");

        // The same feature check runs again before the constancy dates are read. Both calls must
        // agree, or the read block looks for date values that this query did not supply.
        if (!_isCenter && CommonA.Misc.IsFeatureBeneficiaryConstancyEnabled())
        {
          _sb.AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE_02, 0)")
            .AppendLine("       , AC_CONSTANCY_PRINTED ")
            .AppendLine("       , AC_CONSTANCY_SIGNED ");
        }
        else
        {
          // When this is a center or the feature is off, placeholder empty-string columns keep the
          // same names in the result set, and the constancy read block is skipped for them.
          _sb.AppendLine("       , '' AS AC_HOLDER_COUNTRY_PHONE_CODE_02")
            .AppendLine("       , '' AS AC_CONSTANCY_PRINTED ")
            .AppendLine("       , '' AS AC_CONSTANCY_SIGNED ");
        }

        // The alternate (ALT) address columns default to empty strings, so the parsing steps below
        // can test for an empty string instead of DBNull.
        _sb.AppendLine("       , AC_HOLDER_EMAIL_VALIDATION_STATUS ")

          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_01_ALT, '') AS AC_HOLDER_ADDRESS_01_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_02_ALT, '') AS AC_HOLDER_ADDRESS_02_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_03_ALT, '') AS AC_HOLDER_ADDRESS_03_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_CITY_ALT, '') AS AC_HOLDER_CITY_ALT ")
          .AppendLine("       , ISNULL(AC_HOLDER_ZIP_ALT, '') AS AC_HOLDER_ZIP_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_STATE_ALT, '') AS AC_HOLDER_STATE_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_ALT, '') AS AC_HOLDER_COUNTRY_ALT")
          .AppendLine("       , ISNULL(AC_HOLDER_EXT_NUM_ALT, '') AC_HOLDER_EXT_NUM_ALT");

        // The FVP1 and FVP2 aliases exist only through the LEFT JOINs added under the same
        // !_isCenter condition further down, so the two blocks must change together. ISNULL yields
        // 0 when no validator row matches.
        if (!_isCenter)
        {
          _sb.AppendLine("       , ISNULL(FVP1.FV_CURRENT_STATUS, 0) FV_CURRENT_STATUS_PHONE1")
            .AppendLine("       , ISNULL(FVP2.FV_CURRENT_STATUS, 0) FV_CURRENT_STATUS_PHONE2");
        }

        // Tertiary address columns get the same empty-string defaults. AC_HOTEL_ID has no default
        // and is checked for empty text when read.
        _sb.AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_01_TERTIARY, '') AC_HOLDER_ADDRESS_01_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_02_TERTIARY, '') AC_HOLDER_ADDRESS_02_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_03_TERTIARY, '') AC_HOLDER_ADDRESS_03_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_CITY_TERTIARY, '') AC_HOLDER_CITY_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_ZIP_TERTIARY, '') AC_HOLDER_ZIP_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_STATE_TERTIARY, '') AC_HOLDER_STATE_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_TERTIARY, '') AC_HOLDER_COUNTRY_TERTIARY")
          .AppendLine("       , ISNULL(AC_HOLDER_EXT_NUM_TERTIARY, '') AC_HOLDER_EXT_NUM_TERTIARY")
          .AppendLine("       , AC_HOTEL_ID ");

        if (!_isCenter)
        {
          // The CR alias comes from the CUSTOMER_RECORDS LEFT JOIN. CUR_EXPIRATION is left
          // nullable on purpose and is tested for empty text before it is cast.
          _sb.AppendLine("       , ISNULL(AC_IS_WINUP, 0) as AC_IS_WINUP")
            .AppendLine("       , CR.CUR_EXPIRATION CUR_EXPIRATION");
        }

        if (!_isCenter)
        {
          // The CASE returns an empty string when no referrer is stored. Otherwise it returns the
          // holder name of the referenced ACCOUNTS row, taken from a correlated subquery that
          // yields NULL if that row is missing.
          _sb.AppendLine("     , ISNULL(ACCOUNTS.AC_REFERRED_BY,'') AS AC_REFERRED_BY_ID")
            .AppendLine("     , CASE WHEN ISNULL(ACCOUNTS.AC_REFERRED_BY,'') ='' then '' ELSE")
            .AppendLine($"     	(SELECT AC_HOLDER_NAME FROM ACCOUNTS AS REFERRED WHERE REFERRED.AC_ACCOUNT_ID=ACCOUNTS.AC_REFERRED_BY) END AS AC_REFERRED_BY_NAME");
        }

        // Every column above must come from ACCOUNTS or from one of the aliases joined below.
        _sb.AppendLine("  FROM   ACCOUNTS ");

        if (!_isCenter)
        {
          // Each join is tied to @pAccountId and filters FIELD_VALIDATOR by origin type and field
          // type, so phone 1 and phone 2 statuses come from different rows. Only the first result
          // row is read later, so extra matches from these joins are ignored.
          _sb.AppendLine($" LEFT JOIN  FIELD_VALIDATOR FVP1 ON FVP1.FV_ORIGIN_TYPE = @OriginTypeAccount AND FVP1.FV_TYPE_FIELD = @FieldTypePhone1 AND FVP1.FV_ORIGIN_REFERENCE_ID = @pAccountId")
            .AppendLine($" LEFT JOIN  FIELD_VALIDATOR FVP2 ON FVP2.FV_ORIGIN_TYPE = @OriginTypeAccount AND FVP2.FV_TYPE_FIELD = @FieldTypePhone2 AND FVP2.FV_ORIGIN_REFERENCE_ID = @pAccountId")
            .AppendLine(" LEFT JOIN CUSTOMER_RECORDS CR ON CR.CUR_CUSTOMER_ID = @pAccountId");
        }

        // The filter is on the account id alone, and only the first returned row is mapped.
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId ");
        _sql_str = _sb.ToString();

        // The command runs on the transaction's connection and is disposed when the block ends,
        // along with its reader.
        using (SqlCommand _cmd = new SqlCommand(_sql_str, SqlTrx.Connection, SqlTrx))
        {
          // The account id is always bound, because @pAccountId is also used in the select list by
          // GetBucketValue and GetSSN, not only in WHERE.
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if (!_isCenter)
          {
            // These three parameters are added only when the joins that reference them were
            // appended. Adding them without those joins would leave them unused, and leaving them
            // out with the joins would make the query fail.
            _cmd.Parameters.Add("@OriginTypeAccount", SqlDbType.BigInt).Value = HolderFieldValidationClass.TypeFieldValidatorOrigin.Accounts;
            _cmd.Parameters.Add("@FieldTypePhone1", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.ENUM_TYPE_DETAIL.PHONE1;
            _cmd.Parameters.Add("@FieldTypePhone2", SqlDbType.BigInt).Value = Bralavia.Constants.Legacy.ENUM_TYPE_DETAIL.PHONE2;
          }

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // A missing account is logged as an error and returns false before PlayerTracking is
            // replaced, so CardInfo keeps whatever it held before the call.
            if (!_reader.Read())
            {
              Log.Error(String.Format("There is not account information for the AccountID:[{0}]", AccountId));

              return false;
            }

            // A new instance is assigned so that no value from an earlier load survives, including
            // fields that this method only sets under conditions.
            CardInfo.PlayerTracking = new PlayerTrackingData();

            // The direct string cast is possible because the SQL turns a null name into an empty
            // string; the result is upper-cased with invariant culture.
            CardInfo.PlayerTracking.HolderName = ((string)_reader["AC_HOLDER_NAME"]).ToUpperInvariant();
            CardInfo.PlayerTracking.HolderAddress01 = _reader["AC_HOLDER_ADDRESS_01"].ToString();
            CardInfo.PlayerTracking.HolderAddress02 = _reader["AC_HOLDER_ADDRESS_02"].ToString();
            CardInfo.PlayerTracking.HolderAddress03 = _reader["AC_HOLDER_ADDRESS_03"].ToString();
            CardInfo.PlayerTracking.HolderCity = _reader["AC_HOLDER_CITY"].ToString();
            CardInfo.PlayerTracking.HolderZip = _reader["AC_HOLDER_ZIP"].ToString();
            CardInfo.PlayerTracking.HolderEmail01 = _reader["AC_HOLDER_EMAIL_01"].ToString();
            CardInfo.PlayerTracking.HolderEmail02 = _reader["AC_HOLDER_EMAIL_02"].ToString();
            CardInfo.PlayerTracking.HolderPhone01 = _reader["AC_HOLDER_PHONE_NUMBER_01"].ToString();
            CardInfo.PlayerTracking.HolderPhone02 = _reader["AC_HOLDER_PHONE_NUMBER_02"].ToString();
            CardInfo.PlayerTracking.HolderComments = _reader["AC_HOLDER_COMMENTS"].ToString();
            // Unboxing with (Int32) requires the column to be an int type. ISNULL keeps null from
            // reaching the cast.
            CardInfo.PlayerTracking.HolderGender = (Int32)_reader["AC_HOLDER_GENDER"];
            CardInfo.PlayerTracking.HolderMaritalStatus = (Int32)_reader["AC_HOLDER_MARITAL_STATUS"];
            // These two ALT values are read again further down with the same result.
            CardInfo.PlayerTracking.HolderCityAlt = _reader["AC_HOLDER_CITY_ALT"].ToString();
            CardInfo.PlayerTracking.HolderZipAlt = _reader["AC_HOLDER_ZIP_ALT"].ToString();

            // AC_HOLDER_BIRTH_DATE has no ISNULL, and DBNull.ToString() is an empty string, so a
            // missing date becomes DateTime.MinValue instead of failing the cast. The same pattern
            // repeats for the other nullable dates.
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_BIRTH_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.HolderBirthDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderBirthDate = (DateTime)_reader["AC_HOLDER_BIRTH_DATE"];
            }
            // The text uses the current culture's short date pattern. For a missing birth date it
            // is the text of DateTime.MinValue, not an empty string.
            CardInfo.PlayerTracking.HolderBirthDateText = CardInfo.PlayerTracking.HolderBirthDate.ToShortDateString();
            CardInfo.PlayerTracking.HolderId = _reader["AC_HOLDER_ID"].ToString().ToUpperInvariant();
            // dbo.GetBucketValue returns a decimal that is unboxed and then converted to Points.
            // ISNULL gives 0 when the function returns null.
            CardInfo.PlayerTracking.CurrentPoints = (Points)(decimal)_reader["CurrentPoints"];
            // Truncation is toward zero, so 12.75 becomes 12 and -3.5 becomes -3.
            CardInfo.PlayerTracking.TruncatedPoints = (Points)Math.Truncate((decimal)CardInfo.PlayerTracking.CurrentPoints);
            CardInfo.PlayerTracking.CardLevel = (Int32)_reader["AC_HOLDER_LEVEL"];
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_LEVEL_ENTERED"].ToString()))
            {
              CardInfo.PlayerTracking.HolderLevelEntered = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderLevelEntered = (DateTime)_reader["AC_HOLDER_LEVEL_ENTERED"];
            }
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_LEVEL_EXPIRATION"].ToString()))
            {
              CardInfo.PlayerTracking.HolderLevelExpiration = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderLevelExpiration = (DateTime)_reader["AC_HOLDER_LEVEL_EXPIRATION"];
            }
            CardInfo.PlayerTracking.HolderLevelNotify = (Int32)_reader["AC_HOLDER_LEVEL_NOTIFY"];
            CardInfo.PlayerTracking.Pin = (String)_reader["AC_PIN"];
            CardInfo.PlayerTracking.PinFailures = (Int32)_reader["AC_PIN_FAILURES"];
            // An empty holder name, including a null name that ISNULL turned into an empty string,
            // resets all the level data just read: level 0, MinValue dates and notify 0.
            if (String.IsNullOrEmpty(CardInfo.PlayerTracking.HolderName))
            {
              CardInfo.PlayerTracking.CardLevel = 0;
              CardInfo.PlayerTracking.HolderLevelEntered = DateTime.MinValue;
              CardInfo.PlayerTracking.HolderLevelExpiration = DateTime.MinValue;
              CardInfo.PlayerTracking.HolderLevelNotify = 0;
            }
            CardInfo.PlayerTracking.HolderId1 = _reader["AC_HOLDER_ID1"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderId2 = _reader["AC_HOLDER_ID2"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderDocumentId1 = (Int64)_reader["AC_HOLDER_DOCUMENT_ID1"];
            CardInfo.PlayerTracking.HolderDocumentId2 = (Int64)_reader["AC_HOLDER_DOCUMENT_ID2"];
            CardInfo.PlayerTracking.HolderName1 = _reader["AC_HOLDER_NAME1"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName2 = _reader["AC_HOLDER_NAME2"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName3 = _reader["AC_HOLDER_NAME3"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName4 = _reader["AC_HOLDER_NAME4"].ToString().ToUpperInvariant();
            // AC_HOLDER_ID_TYPE has no ISNULL. The value is unboxed to Int32 and then converted to
            // the enum, so a null value throws here and the method returns false.
            CardInfo.PlayerTracking.HolderIdType = (ACCOUNT_HOLDER_ID_TYPE)(Int32)_reader["AC_HOLDER_ID_TYPE"];
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_WEDDING_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.HolderWeddingDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderWeddingDate = (DateTime)_reader["AC_HOLDER_WEDDING_DATE"];
            }
            CardInfo.PlayerTracking.HolderTwitter = (String)_reader["AC_HOLDER_TWITTER_ACCOUNT"];
            CardInfo.PlayerTracking.HolderExtNumber = _reader["AC_HOLDER_EXT_NUM"].ToString();
            CardInfo.PlayerTracking.HolderNationality = (Int32)_reader["AC_HOLDER_NATIONALITY"];
            CardInfo.PlayerTracking.HolderBirthCountry = (Int32)_reader["AC_HOLDER_BIRTH_COUNTRY"];
            // The same column is read again below. When its text is not empty, it is parsed from
            // that text and replaces the value set here.
            CardInfo.PlayerTracking.HolderFedEntity = (Int32)_reader["AC_HOLDER_FED_ENTITY"];

            // AC_HOLDER_ADDRESS_COUNTRY has no ISNULL. The || stops at the empty-text test, so the
            // cast never sees DBNull, and a null or a stored -1 both become 0.
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString()) || (Int32)_reader["AC_HOLDER_ADDRESS_COUNTRY"] == -1)
            {
              CardInfo.PlayerTracking.HolderAddressCountry = 0;
            }
            else
            {
              CardInfo.PlayerTracking.HolderAddressCountry = (Int32)_reader["AC_HOLDER_ADDRESS_COUNTRY"];
            }

            if (!String.IsNullOrEmpty(_reader["AC_HOLDER_FED_ENTITY"].ToString()))
            {
              CardInfo.PlayerTracking.HolderFedEntity = Int32.Parse(_reader["AC_HOLDER_FED_ENTITY"].ToString());
            }

            // This reads the column at ordinal 62 instead of by name, so adding, removing or
            // reordering any select item ahead of it changes which column is read here.
            CardInfo.PlayerTracking.HolderAddressValidation = (ADDRESS_VALIDATION)_reader[62];
            // The SQL defaults ID1 and ID2 types to 1 and 2 when null, so these enum casts always
            // receive an int.
            CardInfo.PlayerTracking.HolderId1Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_HOLDER_ID1_TYPE"];
            CardInfo.PlayerTracking.HolderId2Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_HOLDER_ID2_TYPE"];
            // The third id type is kept as text; ISNULL gives an empty string when it is not set.
            CardInfo.PlayerTracking.HolderId3Type = (_reader["AC_HOLDER_ID3_TYPE"].ToString());
            CardInfo.PlayerTracking.HolderId3 = (String)_reader["AC_HOLDER_ID3"];
            // The Boolean unbox requires a bit column, and ISNULL keeps it from being null.
            CardInfo.PlayerTracking.HolderHasBeneficiary = (Boolean)_reader["AC_HOLDER_HAS_BENEFICIARY"];
            CardInfo.PlayerTracking.HolderOccupationId = (Int32)_reader["AC_HOLDER_OCCUPATION_ID"];
            CardInfo.PlayerTracking.BeneficiaryName = ((string)_reader["AC_BENEFICIARY_NAME"]).ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName1 = ((string)_reader["AC_BENEFICIARY_NAME1"]).ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName2 = ((string)_reader["AC_BENEFICIARY_NAME2"]).ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName3 = ((string)_reader["AC_BENEFICIARY_NAME3"]).ToUpperInvariant();
            if (String.IsNullOrEmpty(_reader["AC_BENEFICIARY_BIRTH_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.BeneficiaryBirthDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.BeneficiaryBirthDate = (DateTime)_reader["AC_BENEFICIARY_BIRTH_DATE"];
            }
            CardInfo.PlayerTracking.BeneficiaryGender = (Int32)_reader["AC_BENEFICIARY_GENDER"];
            // A stored -1 is normalised to 0 and other values pass through, so -1 becomes 0 and 2
            // stays 2.
            CardInfo.PlayerTracking.BeneficiaryGender = CardInfo.PlayerTracking.BeneficiaryGender == -1 ? 0 : CardInfo.PlayerTracking.BeneficiaryGender;
            CardInfo.PlayerTracking.BeneficiaryOccupationId = (Int32)_reader["AC_BENEFICIARY_OCCUPATION_ID"];
            // A null occupation becomes -1 through the SQL default and then 0 here, so null and -1
            // end the same way.
            CardInfo.PlayerTracking.BeneficiaryOccupationId = CardInfo.PlayerTracking.BeneficiaryOccupationId == -1 ? 0 : CardInfo.PlayerTracking.BeneficiaryOccupationId;
            CardInfo.PlayerTracking.BeneficiaryId1Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_BENEFICIARY_ID1_TYPE"];
            // Beneficiary ids are read as stored. Unlike the holder ids, they do not pass through
            // DecryptDocumentNumber in the query.
            CardInfo.PlayerTracking.BeneficiaryId1 = _reader["AC_BENEFICIARY_ID1"].ToString();
            CardInfo.PlayerTracking.BeneficiaryId2Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_BENEFICIARY_ID2_TYPE"];
            CardInfo.PlayerTracking.BeneficiaryId2 = _reader["AC_BENEFICIARY_ID2"].ToString();
            CardInfo.PlayerTracking.BeneficiaryId3Type = (String)_reader["AC_BENEFICIARY_ID3_TYPE"];
            CardInfo.PlayerTracking.BeneficiaryId3 = _reader["AC_BENEFICIARY_ID3"].ToString();
            CardInfo.PlayerTracking.HolderIsVIP = (Boolean)_reader["AC_HOLDER_IS_VIP"];
            // AC_IS_WINUP is selected only on non-center sites. On a center, IsWinUp keeps
            // whatever the new PlayerTrackingData holds.
            if (!_isCenter)
            {
              CardInfo.PlayerTracking.IsWinUp = (Boolean)_reader["AC_IS_WINUP"];
            }
            CardInfo.PlayerTracking.ShowCommentsOnCashier = (Boolean)_reader["AC_SHOW_COMMENTS_ON_CASHIER"];
            // AC_BLOCKED has no ISNULL, so the unbox requires a non-null bit value.
            CardInfo.Blocked = (Boolean)_reader["AC_BLOCKED"];
            // A null block description becomes an empty string rather than null.
            if (String.IsNullOrEmpty(_reader["AC_BLOCK_DESCRIPTION"].ToString()))
            {
              CardInfo.BlockDescription = "";
            }
            else
            {
              CardInfo.BlockDescription = _reader["AC_BLOCK_DESCRIPTION"].ToString();
            }
            // The block reason is unboxed straight into AccountBlockReason, so the stored type
            // must match the enum's underlying type.
            CardInfo.BlockReason = (AccountBlockReason)_reader["AC_BLOCK_REASON"];
            // AccountId is set from the argument, not from the row, on CardInfo here and on
            // PlayerTracking a few lines below.
            CardInfo.AccountId = AccountId;
            CardInfo.PlayerTracking.HolderWeddingDateText = CardInfo.PlayerTracking.HolderWeddingDate.ToShortDateString();
            CardInfo.PlayerTracking.BeneficiaryBirthDateText = CardInfo.PlayerTracking.BeneficiaryBirthDate.ToShortDateString();
            // AC_METHOD_CONTACT has a SQL default, but AC_FISCAL_ADDRESS and AC_MAILING_ADDRESS do
            // not. Those two must be non-null ints for their casts to succeed.
            CardInfo.PlayerTracking.AuthorizedMethodContact = (Int32)_reader["AC_METHOD_CONTACT"];
            CardInfo.PlayerTracking.FiscalAddress = (Int32)_reader["AC_FISCAL_ADDRESS"];
            CardInfo.PlayerTracking.MailingAddress = (Int32)_reader["AC_MAILING_ADDRESS"];
            CardInfo.PlayerTracking.AccountId = AccountId;
            CardInfo.PlayerTracking.HolderCountryPhoneCode = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE"];
            CardInfo.PlayerTracking.HolderCountryPhoneCode2 = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE_02"];
            CardInfo.PlayerTracking.PreferredMethod = (Int32)_reader["AC_PREFERRED_METHOD"];
            // Convert.ToBoolean accepts bit or numeric values, with nonzero meaning true. The
            // ISNULL defaults make a missing flag false.
            CardInfo.PlayerTracking.BadAddress1 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS1"]);
            CardInfo.PlayerTracking.BadAddress2 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS2"]);
            CardInfo.PlayerTracking.BadAddress3 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS3"]);
            CardInfo.PlayerTracking.NoMail1 = Convert.ToBoolean(_reader["AC_NO_MAIL1"]);
            CardInfo.PlayerTracking.NoMail2 = Convert.ToBoolean(_reader["AC_NO_MAIL2"]);
            CardInfo.PlayerTracking.NoMail3 = Convert.ToBoolean(_reader["AC_NO_MAIL3"]);
            // Convert.ToString turns DBNull into an empty string, so a null result from dbo.GetSSN
            // gives an empty SSN.
            CardInfo.PlayerTracking.SSN = Convert.ToString(_reader["AC_HOLDER_SSN"]);
            // AC_CREATED is cast without a null check, so it must hold a value.
            CardInfo.PlayerTracking.CreationDate = (DateTime)_reader["AC_CREATED"];
            // This mirrors the query-building condition. The constancy dates keep the
            // DateTime.MinValue mapping for nulls when the feature is on.
            if (!_isCenter && CommonA.Misc.IsFeatureBeneficiaryConstancyEnabled())
            {
              if (String.IsNullOrEmpty(_reader["AC_CONSTANCY_PRINTED"].ToString()))
              {
                CardInfo.PlayerTracking.ConstancyPrinted = DateTime.MinValue;
              }
              else
              {
                CardInfo.PlayerTracking.ConstancyPrinted = (DateTime)_reader["AC_CONSTANCY_PRINTED"];
              }
              if (String.IsNullOrEmpty(_reader["AC_CONSTANCY_SIGNED"].ToString()))
              {
                CardInfo.PlayerTracking.ConstancySigned = DateTime.MinValue;
              }
              else
              {
                CardInfo.PlayerTracking.ConstancySigned = (DateTime)_reader["AC_CONSTANCY_SIGNED"];
              }
            }

            // No ISNULL is applied to the email validation status, so the int unbox needs a stored
            // value.
            CardInfo.PlayerTracking.HolderEmailValidationStatus = (Int32)_reader["AC_HOLDER_EMAIL_VALIDATION_STATUS"];

            // Phone validation statuses exist only when the FIELD_VALIDATOR joins were added. They
            // read 0 when no validator row matched.
            if (!_isCenter)
            {
              CardInfo.PlayerTracking.HolderPhone1ValidationStatus = (Int32)_reader["FV_CURRENT_STATUS_PHONE1"];
              CardInfo.PlayerTracking.HolderPhone2ValidationStatus = (Int32)_reader["FV_CURRENT_STATUS_PHONE2"];
            }

            // The flag is cleared on every load, so a freshly loaded profile never carries a
            // pending mail validation.
            CardInfo.PlayerTracking.SendMailValidation = false;

            CardInfo.PlayerTracking.HolderAddress01Alt = _reader["AC_HOLDER_ADDRESS_01_ALT"].ToString();
            CardInfo.PlayerTracking.HolderAddress02Alt = _reader["AC_HOLDER_ADDRESS_02_ALT"].ToString();
            CardInfo.PlayerTracking.HolderAddress03Alt = _reader["AC_HOLDER_ADDRESS_03_ALT"].ToString();
            CardInfo.PlayerTracking.HolderCityAlt = _reader["AC_HOLDER_CITY_ALT"].ToString();
            CardInfo.PlayerTracking.HolderZipAlt = _reader["AC_HOLDER_ZIP_ALT"].ToString();

            // An empty state leaves HolderFedEntityAlt unchanged. Non-numeric text makes
            // Int32.Parse throw, which the outer catch turns into false.
            if (!String.IsNullOrEmpty(_reader["AC_HOLDER_STATE_ALT"].ToString()))
            {
              CardInfo.PlayerTracking.HolderFedEntityAlt = Int32.Parse(_reader["AC_HOLDER_STATE_ALT"].ToString());
            }

            // TryParse guards the country, so empty or non-numeric text gives 0: "abc" becomes 0
            // and "34" becomes 34. The parsed out value is unused, and the value is parsed again.
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_COUNTRY_ALT"].ToString()) || !Int32.TryParse(_reader["AC_HOLDER_COUNTRY_ALT"].ToString(), out int _parseValue))
            {
              CardInfo.PlayerTracking.HolderAddressCountryAlt = 0;
            }
            else
            {
              CardInfo.PlayerTracking.HolderAddressCountryAlt = Int32.Parse(_reader["AC_HOLDER_COUNTRY_ALT"].ToString());
            }

            CardInfo.PlayerTracking.HouseNumberAlt = _reader["AC_HOLDER_EXT_NUM_ALT"].ToString();

            CardInfo.PlayerTracking.HolderThirdAddress01 = _reader["AC_HOLDER_ADDRESS_01_TERTIARY"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddress02 = _reader["AC_HOLDER_ADDRESS_02_TERTIARY"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddress03 = _reader["AC_HOLDER_ADDRESS_03_TERTIARY"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddressCity = _reader["AC_HOLDER_CITY_TERTIARY"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddressZip = _reader["AC_HOLDER_ZIP_TERTIARY"].ToString();

            // Same rule as the ALT state: empty text leaves the field unchanged, and non-numeric
            // text ends the load with false.
            if (!String.IsNullOrEmpty(_reader["AC_HOLDER_STATE_TERTIARY"].ToString()))
            {
              CardInfo.PlayerTracking.HolderThirdAddressFedEntity = Int32.Parse(_reader["AC_HOLDER_STATE_TERTIARY"].ToString());
            }

            // The tertiary country uses Int32.Parse rather than TryParse. Empty text or "-1" gives
            // 0, but non-numeric text throws inside the condition.
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_COUNTRY_TERTIARY"].ToString()) || Int32.Parse(_reader["AC_HOLDER_COUNTRY_TERTIARY"].ToString()) == -1)
            {
              CardInfo.PlayerTracking.HolderThirdAddressCountry = 0;
            }
            else
            {
              CardInfo.PlayerTracking.HolderThirdAddressCountry = Int32.Parse(_reader["AC_HOLDER_COUNTRY_TERTIARY"].ToString());
            }

            CardInfo.PlayerTracking.HolderThirdAddressHouseNumber = _reader["AC_HOLDER_EXT_NUM_TERTIARY"].ToString();

            // The && stops before CUR_EXPIRATION is read on a center, where that column was not
            // selected. A null expiration or a center site gives null.
            if (!_isCenter && !String.IsNullOrEmpty(_reader["CUR_EXPIRATION"].ToString()))
            {
              CardInfo.PlayerTracking.HolderExpirationDate = (DateTime)_reader["CUR_EXPIRATION"];
            }
            else
            {
              CardInfo.PlayerTracking.HolderExpirationDate = null;
            }

            // AC_HOTEL_ID has no default. Null maps to a null HolderHotelId, and any other value
            // is parsed from its text.
            if (String.IsNullOrEmpty(_reader["AC_HOTEL_ID"].ToString()))
            {
              CardInfo.PlayerTracking.HolderHotelId = null;
            }
            else
            {
              CardInfo.PlayerTracking.HolderHotelId = Int32.Parse(_reader["AC_HOTEL_ID"].ToString());
            }
            if (!_isCenter)
            {
              // The referrer id is parsed from the text of AC_REFERRED_BY_ID. ReferredByName is an
              // empty string when no referrer is recorded.
              CardInfo.PlayerTracking.ReferredById = Int64.Parse(_reader["AC_REFERRED_BY_ID"].ToString());
              CardInfo.PlayerTracking.ReferredByName = _reader["AC_REFERRED_BY_NAME"].ToString();
            }
          }
        }

        // True is returned only after every field above has been assigned without an exception.
        return true;
      }
      catch (Exception ex)
      {
        // Every exception is logged and swallowed, so the caller sees the same false as for a
        // missing account; only the log entry tells the two apart.
        Log.Exception(ex);
      }

      return false;
    }
  }
}
