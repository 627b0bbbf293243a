//------------------------------------------------------------------------------
// 
//   MODULE NAME: CardData.cs
// 
//   DESCRIPTION : Classes to retrieve a card info.
// 
// ------------------------------------------------------------------------------

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  public partial class CardData: ICloneable 
  {
    /// <summary>
    /// Looks up one account by holder document type and number and copies its personal, level,
    /// beneficiary, block and contact data into CardInfo, replacing CardInfo.PlayerTracking with a
    /// new object. The SQL is built in a StringBuilder whose select list depends on the
    /// MultiSite.IsCenter and Features.Hotels general parameters and on a beneficiary-constancy
    /// feature check. The reading section re-checks the same conditions before it reads the
    /// conditional columns. The command runs inside the caller's transaction, which this method
    /// neither commits nor rolls back. It returns true after a row is copied, and false when no
    /// account matches or when any exception is thrown and logged; in the exception case CardInfo
    /// may be left partly filled.
    /// </summary>
    public static Boolean DB_CardGetPersonalData (Int32 DocumentType, String DocumentNumber, CardData CardInfo, SqlTransaction SqlTrx)
    {
      // Every failure below ends in the catch, which logs it and falls through to return false;
      // this covers a missing column, a NULL unboxed into a value type and a failed parse.
      try
      {
        StringBuilder _sb;
        Boolean _multisite_is_center;

        // Read once and reused both for building the query text and for reading the row, so a
        // centre site neither selects nor reads AC_IS_WINUP or the referral columns.
        _multisite_is_center = _multisite_is_center = GeneralParam.GetBoolean("MultiSite", "IsCenter", false);

        _sb = new StringBuilder();

        //Secure VARCHAR encrypted
        _sb.AppendLine("DECLARE @P1 BIGINT;");
        // The batch first stores the matching account id in @P1 so that dbo.GetSSN can receive it
        // in the main select. A SELECT that only assigns a variable returns no result set, so the
        // reader's first result is the main SELECT. If no row matches, @P1 stays NULL. The stored
        // holder id is matched by encrypting the supplied number with the given type and comparing
        // the result with the stored value.
        _sb.AppendLine("SELECT @P1=AC_ACCOUNT_ID "
                     + " FROM   ACCOUNTS "
                     + "WHERE   AC_HOLDER_ID_TYPE = @pDocumentType "
                     + "AND   AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pDocumentType, @pDocumentNumber) ;");

        // The ISNULL defaults are what let the direct casts in the reading section succeed. For
        // example, a NULL AC_HOLDER_GENDER becomes 0 and unboxes as Int32, whereas a NULL in a
        // column selected without ISNULL and then cast directly, such as AC_BLOCKED or AC_CREATED,
        // would throw.
        _sb.AppendLine("SELECT   ISNULL(AC_HOLDER_NAME, '') as AC_HOLDER_NAME");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_01, '') as AC_HOLDER_ADDRESS_01");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_02, '') as AC_HOLDER_ADDRESS_02");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_ADDRESS_03, '') as AC_HOLDER_ADDRESS_03");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_CITY, '') as AC_HOLDER_CITY");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_ZIP, '') as AC_HOLDER_ZIP ");
        _sb.AppendLine("       , AC_HOLDER_ADDRESS_01_ALT as AC_HOLDER_ADDRESS_01_ALT");
        _sb.AppendLine("       , AC_HOLDER_ADDRESS_02_ALT as AC_HOLDER_ADDRESS_02_ALT");
        _sb.AppendLine("       , AC_HOLDER_ADDRESS_03_ALT as AC_HOLDER_ADDRESS_03_ALT");
        _sb.AppendLine("       , AC_HOLDER_CITY_ALT as AC_HOLDER_CITY_ALT");
        _sb.AppendLine("       , AC_HOLDER_ZIP_ALT as AC_HOLDER_ZIP_ALT");
        _sb.AppendLine("       , AC_HOLDER_EXT_NUM_ALT as AC_HOLDER_EXT_NUM_ALT");
        _sb.AppendLine("       , ISNULL(ac_holder_state_alt, 0) as ac_holder_state_alt");
        _sb.AppendLine("       , AC_HOLDER_COUNTRY_ALT as AC_HOLDER_COUNTRY_ALT");
        _sb.AppendLine("       , ac_holder_address_01_tertiary as ac_holder_address_01_tertiary");
        _sb.AppendLine("       , ac_holder_address_02_tertiary as ac_holder_address_02_tertiary");
        _sb.AppendLine("       , ac_holder_address_03_tertiary as ac_holder_address_03_tertiary");
        _sb.AppendLine("       , ac_holder_city_tertiary as ac_holder_city_tertiary");
        _sb.AppendLine("       , ac_holder_zip_tertiary as ac_holder_zip_tertiary");
        _sb.AppendLine("       , ac_holder_ext_num_tertiary as ac_holder_ext_num_tertiary");
        _sb.AppendLine("       , ISNULL(ac_holder_state_tertiary, 0) as ac_holder_state_tertiary");
        _sb.AppendLine("       , ac_holder_country_tertiary as ac_holder_country_tertiary");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_EMAIL_01, '') as AC_HOLDER_EMAIL_01");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_EMAIL_02, '') as AC_HOLDER_EMAIL_02");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_PHONE_NUMBER_01, '') as AC_HOLDER_PHONE_NUMBER_01");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_PHONE_NUMBER_02, '') as AC_HOLDER_PHONE_NUMBER_02");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_COMMENTS, '') as AC_HOLDER_COMMENTS");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_GENDER, 0) as AC_HOLDER_GENDER");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_MARITAL_STATUS, 0) as AC_HOLDER_MARITAL_STATUS");
        _sb.AppendLine("       , AC_HOLDER_BIRTH_DATE as AC_HOLDER_BIRTH_DATE");
        // Document numbers are decrypted on the server using the row's account id, id type and
        // stored value, and a NULL result becomes an empty string.
        _sb.AppendLine("       , ISNULL (Dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID_TYPE, AC_HOLDER_ID), '') as AC_HOLDER_ID");
        _sb.AppendLine("       , ISNULL(AC_POINTS, 0) as AC_POINTS");
        // A missing level defaults to 1 here, but it is forced to 0 below when the holder name is
        // empty.
        _sb.AppendLine("       , ISNULL (AC_HOLDER_LEVEL, 1) as AC_HOLDER_LEVEL");
        _sb.AppendLine("       , AC_HOLDER_LEVEL_ENTERED as AC_HOLDER_LEVEL_ENTERED");
        _sb.AppendLine("       , AC_HOLDER_LEVEL_EXPIRATION as AC_HOLDER_LEVEL_EXPIRATION");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_LEVEL_NOTIFY, 0) as AC_HOLDER_LEVEL_NOTIFY");
        _sb.AppendLine("       , ISNULL (AC_PIN, '') as AC_PIN");
        _sb.AppendLine("       , ISNULL (AC_PIN_FAILURES, 0) as AC_PIN_FAILURES");
        _sb.AppendLine("       , ISNULL (Dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID1_TYPE, AC_HOLDER_ID1), '') as AC_HOLDER_ID1");
        _sb.AppendLine("       , ISNULL (Dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID2_TYPE, AC_HOLDER_ID2), '') as AC_HOLDER_ID2");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_DOCUMENT_ID1, 0) as AC_HOLDER_DOCUMENT_ID1");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_DOCUMENT_ID2, 0) as AC_HOLDER_DOCUMENT_ID2");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_NAME1, '') as AC_HOLDER_NAME1");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_NAME2, '') as AC_HOLDER_NAME2");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_NAME3, '') as AC_HOLDER_NAME3");
        _sb.AppendLine("       , AC_HOLDER_ID_TYPE as AC_HOLDER_ID_TYPE");
        _sb.AppendLine("       , AC_HOLDER_WEDDING_DATE as AC_HOLDER_WEDDING_DATE");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_TWITTER_ACCOUNT, '') as AC_HOLDER_TWITTER_ACCOUNT");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_EXT_NUM, '') as AC_HOLDER_EXT_NUM");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_NATIONALITY, 0) as AC_HOLDER_NATIONALITY");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_BIRTH_COUNTRY, 0) as AC_HOLDER_BIRTH_COUNTRY");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_FED_ENTITY, '') as AC_HOLDER_FED_ENTITY");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_ID1_TYPE, 1) as AC_HOLDER_ID1_TYPE");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_ID2_TYPE, 2) as AC_HOLDER_ID2_TYPE");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_ID3_TYPE, '') as AC_HOLDER_ID3_TYPE");
        _sb.AppendLine("       , ISNULL (Dbo.DecryptDocumentNumber(AC_ACCOUNT_ID, AC_HOLDER_ID3_TYPE, AC_HOLDER_ID3), '') as AC_HOLDER_ID3");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_HAS_BENEFICIARY, 0) as AC_HOLDER_HAS_BENEFICIARY");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_OCCUPATION_ID, 0) as AC_HOLDER_OCCUPATION_ID");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_NAME, '') as AC_BENEFICIARY_NAME");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_NAME1, '') as AC_BENEFICIARY_NAME1");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_NAME2, '') as AC_BENEFICIARY_NAME2");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_NAME3, '') as AC_BENEFICIARY_NAME3");
        _sb.AppendLine("       , AC_BENEFICIARY_BIRTH_DATE as AC_BENEFICIARY_BIRTH_DATE");
        _sb.AppendLine("       , ISNULL(AC_BENEFICIARY_GENDER, 0) as AC_BENEFICIARY_GENDER");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_OCCUPATION_ID, '') as AC_BENEFICIARY_OCCUPATION_ID");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID1_TYPE, 1) as AC_BENEFICIARY_ID1_TYPE");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID1, '') as AC_BENEFICIARY_ID1");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID2_TYPE, 2) as AC_BENEFICIARY_ID2_TYPE");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID2, '') as AC_BENEFICIARY_ID2");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID3_TYPE, '') as AC_BENEFICIARY_ID3_TYPE");
        _sb.AppendLine("       , ISNULL (AC_BENEFICIARY_ID3, '') as AC_BENEFICIARY_ID3");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_IS_VIP, 0) as AC_HOLDER_IS_VIP");
        _sb.AppendLine("       , AC_BLOCKED as AC_BLOCKED");
        _sb.AppendLine("       , AC_BLOCK_DESCRIPTION as AC_BLOCK_DESCRIPTION");
        _sb.AppendLine("       , ISNULL (AC_HOLDER_NAME4, '') as AC_HOLDER_NAME4");
        _sb.AppendLine("       , ISNULL (AC_SHOW_COMMENTS_ON_CASHIER, 0) as AC_SHOW_COMMENTS_ON_CASHIER");
        _sb.AppendLine("       , AC_BLOCK_REASON as AC_BLOCK_REASON");
        _sb.AppendLine("       , AC_HOLDER_ADDRESS_COUNTRY as AC_HOLDER_ADDRESS_COUNTRY");
        _sb.AppendLine("       , AC_HOLDER_ADDRESS_VALIDATION as AC_HOLDER_ADDRESS_VALIDATION");
        _sb.AppendLine("       , AC_ACCOUNT_ID as AC_ACCOUNT_ID");
        _sb.AppendLine("       , AC_FISCAL_ADDRESS as AC_FISCAL_ADDRESS");
        _sb.AppendLine("       , AC_MAILING_ADDRESS as AC_MAILING_ADDRESS");
        _sb.AppendLine("       , AC_CONSTANCY_PRINTED as AC_CONSTANCY_PRINTED");
        _sb.AppendLine("       , AC_CONSTANCY_SIGNED as AC_CONSTANCY_SIGNED");

        _sb.AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE, 0) as AC_HOLDER_COUNTRY_PHONE_CODE");
        _sb.AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE_02, 0) as AC_HOLDER_COUNTRY_PHONE_CODE_02 ");
        _sb.AppendLine("       , ISNULL(AC_BAD_ADDRESS1, 0) as AC_BAD_ADDRESS1");
        _sb.AppendLine("       , ISNULL(AC_BAD_ADDRESS2, 0) as AC_BAD_ADDRESS2");
        _sb.AppendLine("       , ISNULL(AC_BAD_ADDRESS3, 0) as AC_BAD_ADDRESS3");

        _sb.AppendLine("       , AC_NO_MAIL1 as AC_NO_MAIL1");
        _sb.AppendLine("       , AC_NO_MAIL2 as AC_NO_MAIL2");
        _sb.AppendLine("       , AC_NO_MAIL3 as AC_NO_MAIL3");
        // Passes the id captured in @P1 by the first statement rather than the row's own
        // AC_ACCOUNT_ID column.
        _sb.AppendLine("       , dbo.GetSSN(@P1) AS AC_HOLDER_SSN");
        _sb.AppendLine("       , AC_PREFERRED_METHOD as AC_PREFERRED_METHOD");
        _sb.AppendLine("       , AC_METHOD_CONTACT as AC_METHOD_CONTACT");
        _sb.AppendLine("       , AC_CREATED as AC_CREATED");

        // Each column appended under this condition must be matched by a read under the same
        // condition below. Reading a name that was not selected throws IndexOutOfRangeException,
        // which the catch turns into a false result.
        if (!_multisite_is_center)
        {
          _sb.AppendLine("       , ISNULL(AC_IS_WINUP, 0) as AC_IS_WINUP");

          _sb.AppendLine("       , ISNULL(AC_HOLDER_COUNTRY_PHONE_CODE_02, 0)");

          if (WELVOLIA.CommonA.Misc.IsFeatureBeneficiaryConstancyEnabled())
          {
            _sb.AppendLine("       , AC_CONSTANCY_PRINTED ");
            _sb.AppendLine("       , AC_CONSTANCY_SIGNED ");
          }
        }

        // The Hotels flag is fetched again before AC_HOTEL_ID is read, so both lookups must agree
        // for the column to exist when it is read.
        if (GeneralParam.GetBoolean("Features", "Hotels", false))
        {
          _sb.AppendLine("       , AC_HOTEL_ID ");
        }

        if (!_multisite_is_center)
        {
          // An empty or NULL AC_REFERRED_BY yields an empty name; otherwise the name comes from a
          // correlated lookup of the referring account in the same table.
          _sb.AppendLine("     , ISNULL(ACCOUNTS.AC_REFERRED_BY,'') AS AC_REFERRED_BY_ID");
          _sb.AppendLine("     , CASE WHEN ISNULL(ACCOUNTS.AC_REFERRED_BY,'') ='' then '' ELSE");
          _sb.AppendLine("     \t(SELECT AC_HOLDER_NAME FROM ACCOUNTS AS REFERRED WHERE REFERRED.AC_ACCOUNT_ID=ACCOUNTS.AC_REFERRED_BY) END AS AC_REFERRED_BY_NAME");

        }

        // The main select repeats the document filter of the first statement, so both statements
        // see the same matching rows.
        _sb.AppendLine("  FROM   ACCOUNTS ");
        _sb.AppendLine(" WHERE   AC_HOLDER_ID_TYPE = @pDocumentType ");
        _sb.AppendLine("   AND   AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pDocumentType, @pDocumentNumber) ");

        // SqlTrx supplies both the connection and the transaction, so its connection must already
        // be open; a null SqlTrx throws here and the method returns false.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
          _cmd.Parameters.Add("@pDocumentNumber", SqlDbType.NVarChar).Value = DocumentNumber;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first matching row is copied. A false return at this point leaves CardInfo
            // untouched, because PlayerTracking is replaced only after a row is found.
            if (!_reader.Read())
            {
              return false;
            }
            // Any PlayerTracking property not assigned below keeps the default of a new
            // PlayerTrackingData, not the value the caller's object held before.
            CardInfo.PlayerTracking = new PlayerTrackingData();

            // Names and document ids are upper-cased with the invariant culture. HolderName must
            // be assigned before the empty-name test further down that resets the level data.
            CardInfo.PlayerTracking.HolderName = _reader["AC_HOLDER_NAME"].ToString().ToUpperInvariant();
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
            // (Int32) unboxing needs int values. ISNULL returns the type of its first argument, so
            // the default 0 also comes back as int.
            CardInfo.PlayerTracking.HolderGender = (Int32)_reader["AC_HOLDER_GENDER"];
            CardInfo.PlayerTracking.HolderMaritalStatus = (Int32)_reader["AC_HOLDER_MARITAL_STATUS"];
            CardInfo.PlayerTracking.HolderAddress01Alt = _reader["AC_HOLDER_ADDRESS_01_ALT"].ToString();
            CardInfo.PlayerTracking.HolderAddress02Alt = _reader["AC_HOLDER_ADDRESS_02_ALT"].ToString();
            CardInfo.PlayerTracking.HolderAddress03Alt = _reader["AC_HOLDER_ADDRESS_03_ALT"].ToString();
            CardInfo.PlayerTracking.HolderCityAlt = _reader["AC_HOLDER_CITY_ALT"].ToString();
            CardInfo.PlayerTracking.HolderZipAlt = _reader["AC_HOLDER_ZIP_ALT"].ToString();

            CardInfo.PlayerTracking.HolderThirdAddress01 = _reader["ac_holder_address_01_tertiary"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddress02 = _reader["ac_holder_address_02_tertiary"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddress03 = _reader["ac_holder_address_03_tertiary"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddressCity = _reader["ac_holder_city_tertiary"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddressZip = _reader["ac_holder_zip_tertiary"].ToString();

            // DBNull.ToString() returns an empty string, so a NULL birth date maps to
            // DateTime.MinValue instead of failing the cast.
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_BIRTH_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.HolderBirthDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderBirthDate = (DateTime)_reader["AC_HOLDER_BIRTH_DATE"];
            }
            // The text depends on the current culture. For the MinValue placeholder it shows the
            // first day of year 1, e.g. 1/1/0001 under en-US.
            CardInfo.PlayerTracking.HolderBirthDateText = CardInfo.PlayerTracking.HolderBirthDate.ToShortDateString();

            CardInfo.PlayerTracking.HolderId = _reader["AC_HOLDER_ID"].ToString().ToUpperInvariant();
            // The boxed value must be unboxed as Decimal before it is converted to Points.
            // TruncatedPoints drops the fraction toward zero, so 123.75 gives 123.
            CardInfo.PlayerTracking.CurrentPoints = (Points)(Decimal)_reader["AC_POINTS"];
            CardInfo.PlayerTracking.TruncatedPoints = (Points)Math.Truncate((Decimal)CardInfo.PlayerTracking.CurrentPoints);
            CardInfo.PlayerTracking.CardLevel = (Int32)_reader["AC_HOLDER_LEVEL"];
            // Uses the same NULL-to-MinValue rule as the birth date, written inline.
            CardInfo.PlayerTracking.HolderLevelEntered = String.IsNullOrEmpty(_reader["AC_HOLDER_LEVEL_ENTERED"].ToString()) ? DateTime.MinValue : (DateTime)_reader["AC_HOLDER_LEVEL_ENTERED"];
            CardInfo.PlayerTracking.HolderLevelExpiration = String.IsNullOrEmpty(_reader["AC_HOLDER_LEVEL_EXPIRATION"].ToString()) ? DateTime.MinValue : (DateTime)_reader["AC_HOLDER_LEVEL_EXPIRATION"];
            CardInfo.PlayerTracking.HolderLevelNotify = (Int32)_reader["AC_HOLDER_LEVEL_NOTIFY"];
            CardInfo.PlayerTracking.Pin = _reader["AC_PIN"].ToString();
            CardInfo.PlayerTracking.PinFailures = (Int32)_reader["AC_PIN_FAILURES"];
            // When the name is empty, the level, entry date, expiration date and notify values are
            // zeroed whatever the row held. This includes a NULL AC_HOLDER_NAME, which ISNULL
            // turned into ''.
            if (CardInfo.PlayerTracking.HolderName == "")
            {
              CardInfo.PlayerTracking.CardLevel = 0;
              CardInfo.PlayerTracking.HolderLevelEntered = DateTime.MinValue;
              CardInfo.PlayerTracking.HolderLevelExpiration = DateTime.MinValue;
              CardInfo.PlayerTracking.HolderLevelNotify = 0;
            }

            CardInfo.PlayerTracking.HolderId1 = _reader["AC_HOLDER_ID1"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderId2 = _reader["AC_HOLDER_ID2"].ToString().ToUpperInvariant();
            // Unboxing to Int64 requires these values to come back as bigint; an int value would
            // throw InvalidCastException.
            CardInfo.PlayerTracking.HolderDocumentId1 = (Int64)_reader["AC_HOLDER_DOCUMENT_ID1"];
            CardInfo.PlayerTracking.HolderDocumentId2 = (Int64)_reader["AC_HOLDER_DOCUMENT_ID2"];
            CardInfo.PlayerTracking.HolderName1 = _reader["AC_HOLDER_NAME1"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName2 = _reader["AC_HOLDER_NAME2"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName3 = _reader["AC_HOLDER_NAME3"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.HolderName4 = _reader["AC_HOLDER_NAME4"].ToString().ToUpperInvariant();
            // Unboxing into the enum requires the column's boxed type to match the enum's
            // underlying type.
            CardInfo.PlayerTracking.HolderIdType = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_HOLDER_ID_TYPE"];
            if (String.IsNullOrEmpty(_reader["AC_HOLDER_WEDDING_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.HolderWeddingDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.HolderWeddingDate = (DateTime)_reader["AC_HOLDER_WEDDING_DATE"];
            }
            CardInfo.PlayerTracking.HolderWeddingDateText = CardInfo.PlayerTracking.HolderWeddingDate.ToShortDateString();
            CardInfo.PlayerTracking.HolderTwitter = _reader["AC_HOLDER_TWITTER_ACCOUNT"].ToString();
            CardInfo.PlayerTracking.HolderExtNumber = _reader["AC_HOLDER_EXT_NUM"].ToString();
            CardInfo.PlayerTracking.HouseNumberAlt = _reader["AC_HOLDER_EXT_NUM_ALT"].ToString();
            CardInfo.PlayerTracking.HolderThirdAddressHouseNumber = _reader["ac_holder_ext_num_tertiary"].ToString();

            CardInfo.PlayerTracking.HolderNationality = (Int32)_reader["AC_HOLDER_NATIONALITY"];
            CardInfo.PlayerTracking.HolderBirthCountry = (Int32)_reader["AC_HOLDER_BIRTH_COUNTRY"];
            CardInfo.PlayerTracking.HolderFedEntity = (Int32)_reader["AC_HOLDER_FED_ENTITY"];
            // Parsing the text form accepts any column type whose text is an integer. The ISNULL
            // default 0 gives "0" and therefore 0.
            CardInfo.PlayerTracking.HolderFedEntityAlt = Int32.Parse(_reader["ac_holder_state_alt"].ToString());
            CardInfo.PlayerTracking.HolderThirdAddressFedEntity = Int32.Parse(_reader["ac_holder_state_tertiary"].ToString());

            Int32 _country;
            // A NULL or -1 country falls back to the country id looked up from
            // Resource.CountryISOCode2. If that lookup fails, HolderAddressCountry keeps its
            // new-object default. A non-numeric value makes Int32.Parse throw.
            if (string.IsNullOrEmpty(_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString()) || Int32.Parse(_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString()) == -1)
            {
              Int32 _auxCountry;
              if (Countries.ISO2ToCountryId(Resource.CountryISOCode2, out _auxCountry))
              {
                CardInfo.PlayerTracking.HolderAddressCountry = _auxCountry;
              }
            }
            else
            {
              CardInfo.PlayerTracking.HolderAddressCountry = Int32.Parse(_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString());
            }

            // This test uses TryParse, so a non-numeric value also takes the fallback. A value of
            // -1 parses and is stored as -1. _country serves only as the TryParse output.
            if (string.IsNullOrEmpty(_reader["AC_HOLDER_COUNTRY_ALT"].ToString()) || !Int32.TryParse(_reader["AC_HOLDER_COUNTRY_ALT"].ToString(), out _country))
            {
              Int32 _auxCountry;
              if (Countries.ISO2ToCountryId(Resource.CountryISOCode2, out _auxCountry))
              {
                CardInfo.PlayerTracking.HolderAddressCountryAlt = _auxCountry;
              }
            }
            else
            {
              CardInfo.PlayerTracking.HolderAddressCountryAlt = Int32.Parse(_reader["AC_HOLDER_COUNTRY_ALT"].ToString());
            }

            // Follows the same rule as the primary address: NULL or -1 uses the country from the
            // ISO code, and a non-numeric value throws.
            if (string.IsNullOrEmpty(_reader["ac_holder_country_tertiary"].ToString()) || Int32.Parse(_reader["ac_holder_country_tertiary"].ToString()) == -1)
            {
              Int32 _auxCountry;
              if (Countries.ISO2ToCountryId(Resource.CountryISOCode2, out _auxCountry))
              {
                CardInfo.PlayerTracking.HolderThirdAddressCountry = _auxCountry;
              }
            }
            else
            {
              CardInfo.PlayerTracking.HolderThirdAddressCountry = Int32.Parse(_reader["ac_holder_country_tertiary"].ToString());
            }

            CardInfo.PlayerTracking.HolderAddressValidation = (ADDRESS_VALIDATION)_reader["AC_HOLDER_ADDRESS_VALIDATION"];
            // The ID1 and ID2 types default to 1 and 2 in the query, so these casts never receive
            // NULL.
            CardInfo.PlayerTracking.HolderId1Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_HOLDER_ID1_TYPE"];
            CardInfo.PlayerTracking.HolderId2Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_HOLDER_ID2_TYPE"];
            CardInfo.PlayerTracking.HolderId3Type = _reader["AC_HOLDER_ID3_TYPE"].ToString();
            CardInfo.PlayerTracking.HolderId3 = _reader["AC_HOLDER_ID3"].ToString();
            // (Boolean) unboxing needs bit values. Because ISNULL keeps the first argument's type,
            // the default 0 still arrives as a bit.
            CardInfo.PlayerTracking.HolderHasBeneficiary = (Boolean)_reader["AC_HOLDER_HAS_BENEFICIARY"];
            CardInfo.PlayerTracking.HolderOccupationId = (Int32)_reader["AC_HOLDER_OCCUPATION_ID"];
            CardInfo.PlayerTracking.BeneficiaryName = _reader["AC_BENEFICIARY_NAME"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName1 = _reader["AC_BENEFICIARY_NAME1"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName2 = _reader["AC_BENEFICIARY_NAME2"].ToString().ToUpperInvariant();
            CardInfo.PlayerTracking.BeneficiaryName3 = _reader["AC_BENEFICIARY_NAME3"].ToString().ToUpperInvariant();
            if (String.IsNullOrEmpty(_reader["AC_BENEFICIARY_BIRTH_DATE"].ToString()))
            {
              CardInfo.PlayerTracking.BeneficiaryBirthDate = DateTime.MinValue;
            }
            else
            {
              CardInfo.PlayerTracking.BeneficiaryBirthDate = (DateTime)_reader["AC_BENEFICIARY_BIRTH_DATE"];
            }
            CardInfo.PlayerTracking.BeneficiaryBirthDateText = CardInfo.PlayerTracking.BeneficiaryBirthDate.ToShortDateString();
            CardInfo.PlayerTracking.BeneficiaryGender = (Int32)_reader["AC_BENEFICIARY_GENDER"];
            CardInfo.PlayerTracking.BeneficiaryOccupationId = (Int32)_reader["AC_BENEFICIARY_OCCUPATION_ID"];
            CardInfo.PlayerTracking.BeneficiaryId1Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_BENEFICIARY_ID1_TYPE"];
            CardInfo.PlayerTracking.BeneficiaryId1 = _reader["AC_BENEFICIARY_ID1"].ToString();
            CardInfo.PlayerTracking.BeneficiaryId2Type = (ACCOUNT_HOLDER_ID_TYPE)_reader["AC_BENEFICIARY_ID2_TYPE"];
            CardInfo.PlayerTracking.BeneficiaryId2 = _reader["AC_BENEFICIARY_ID2"].ToString();
            CardInfo.PlayerTracking.BeneficiaryId3Type = _reader["AC_BENEFICIARY_ID3_TYPE"].ToString();
            CardInfo.PlayerTracking.BeneficiaryId3 = _reader["AC_BENEFICIARY_ID3"].ToString();
            CardInfo.PlayerTracking.HolderIsVIP = (Boolean)_reader["AC_HOLDER_IS_VIP"];
            CardInfo.PlayerTracking.ShowCommentsOnCashier = (Boolean)_reader["AC_SHOW_COMMENTS_ON_CASHIER"];
            // AC_BLOCKED and AC_BLOCK_REASON are selected without ISNULL, so a NULL in either
            // throws here. A NULL block description becomes an empty string.
            CardInfo.Blocked = (Boolean)_reader["AC_BLOCKED"];
            CardInfo.BlockDescription = String.IsNullOrEmpty(_reader["AC_BLOCK_DESCRIPTION"].ToString()) ? "" : _reader["AC_BLOCK_DESCRIPTION"].ToString();
            CardInfo.BlockReason = (AccountBlockReason)_reader["AC_BLOCK_REASON"];
            // The account id is stored on both CardInfo and PlayerTracking.
            CardInfo.AccountId = (Int64)_reader["AC_ACCOUNT_ID"];

            CardInfo.PlayerTracking.FiscalAddress = (Int32)_reader["AC_FISCAL_ADDRESS"];
            CardInfo.PlayerTracking.MailingAddress = (Int32)_reader["AC_MAILING_ADDRESS"];
            CardInfo.PlayerTracking.AccountId = (Int64)_reader["AC_ACCOUNT_ID"];

            CardInfo.PlayerTracking.HolderCountryPhoneCode = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE"];
            CardInfo.PlayerTracking.HolderCountryPhoneCode2 = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE_02"];

            // These reads match the columns appended under the same conditions while the query was
            // built.
            if (!_multisite_is_center)
            {
              CardInfo.PlayerTracking.IsWinUp = (Boolean)_reader["AC_IS_WINUP"];

              if (WELVOLIA.CommonA.Misc.IsFeatureBeneficiaryConstancyEnabled())
              {
                // NULL constancy dates become DateTime.MinValue, as the other dates do.
                CardInfo.PlayerTracking.ConstancyPrinted = String.IsNullOrEmpty(_reader["AC_CONSTANCY_PRINTED"].ToString()) ? DateTime.MinValue : (DateTime)_reader["AC_CONSTANCY_PRINTED"];
                CardInfo.PlayerTracking.ConstancySigned = String.IsNullOrEmpty(_reader["AC_CONSTANCY_SIGNED"].ToString()) ? DateTime.MinValue : (DateTime)_reader["AC_CONSTANCY_SIGNED"];
              }
            }

            CardInfo.PlayerTracking.HolderCountryPhoneCode = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE"];
            CardInfo.PlayerTracking.HolderCountryPhoneCode2 = (Int32)_reader["AC_HOLDER_COUNTRY_PHONE_CODE_02"];
            // Convert.ToBoolean treats a true bit or any non-zero number as true. The bad-address
            // columns default to 0 through ISNULL. The no-mail columns do not, and a NULL there
            // makes Convert.ToBoolean throw.
            CardInfo.PlayerTracking.BadAddress1 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS1"]);
            CardInfo.PlayerTracking.BadAddress2 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS2"]);
            CardInfo.PlayerTracking.BadAddress3 = Convert.ToBoolean(_reader["AC_BAD_ADDRESS3"]);

            CardInfo.PlayerTracking.NoMail1 = Convert.ToBoolean(_reader["AC_NO_MAIL1"]);
            CardInfo.PlayerTracking.NoMail2 = Convert.ToBoolean(_reader["AC_NO_MAIL2"]);
            CardInfo.PlayerTracking.NoMail3 = Convert.ToBoolean(_reader["AC_NO_MAIL3"]);
            // This value is not taken from the row; every load sets it to false.
            CardInfo.PlayerTracking.SendMailValidation = false;


            // The SSN comes from dbo.GetSSN with the @P1 id, and a NULL result becomes an empty
            // string through ToString.
            CardInfo.PlayerTracking.SSN = _reader["AC_HOLDER_SSN"].ToString();
            // These are direct casts, so a NULL in AC_PREFERRED_METHOD, AC_METHOD_CONTACT or
            // AC_CREATED throws and the method returns false.
            CardInfo.PlayerTracking.PreferredMethod = (Int32)_reader["AC_PREFERRED_METHOD"];
            CardInfo.PlayerTracking.AuthorizedMethodContact = (Int32)_reader["AC_METHOD_CONTACT"];
            CardInfo.PlayerTracking.CreationDate = (DateTime)_reader["AC_CREATED"];

            if (GeneralParam.GetBoolean("Features", "Hotels", false))
            {
              // An empty or NULL hotel id is stored as null; otherwise its text is parsed, so a
              // stored 12 gives 12.
              if (String.IsNullOrEmpty(_reader["AC_HOTEL_ID"].ToString()))
              {
                CardInfo.PlayerTracking.HolderHotelId = null;
              }
              else
              {
                CardInfo.PlayerTracking.HolderHotelId = Int32.Parse(_reader["AC_HOTEL_ID"].ToString());
              }
            }
          }// using _reader
        }// using _cmd

        // Reached only after the whole row has been copied; the using blocks dispose the reader
        // and the command before this line runs.
        return true;
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed, so callers see the same false result as for a
        // missing account.
        Log.Exception(_ex);
      }

      return false;
    } // DB_CardGetPersonalData
  }
}
