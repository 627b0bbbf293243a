/*
 * Loads one account's card, balance, credit line, holder and last-terminal data from the database
 * into a caller-supplied CardData. The light loader builds a single SELECT over ACCOUNTS with left
 * joins to play sessions, credit lines and terminals. It runs the query on the caller's
 * transaction and maps the one row onto the object, normalising nulls, sentinels and track data
 * along the way. The DB_CardGetAllData overloads either open their own transaction and commit it
 * on success, or pass a caller's transaction through, defaulting GetAllData to true.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.Buckets;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    #region DB

    /// <summary>
    /// Fills cardInfo for accountId using the caller's open transaction and does not commit. The
    /// result is true when the query ran, even if no row matched; accountExists tells the two cases
    /// apart. Any exception is logged and turned into false, so a partly filled cardInfo is
    /// possible on failure.
    /// </summary>
    public static Boolean DB_GetAccountCardDataLight(Int64 accountId, CardData cardInfo, SqlTransaction sqlTrx, out Boolean accountExists)
    {
      // Set before the try so the out parameter is assigned on every path, including the exception
      // path.
      accountExists = false;
      try
      {
        using (new Bralavia.Logger.PerformanceLog.PerformanceMeter("CardData_new.DB_GetAccountCardData", true, true))
        {
          StringBuilder _sb;

          //Get Account and PlaySessions information
          _sb = new StringBuilder();

          // The select order fixes the ordinals used later with IsDBNull (19, 20, 21 and 33).
          // Inserting or removing a column before CL_ID shifts them and breaks those null checks.
          _sb.AppendLine("SELECT  AC_ACCOUNT_ID");
          _sb.AppendLine("      , AC_TYPE");
          _sb.AppendLine("      , AC_CURRENT_TERMINAL_ID");
          _sb.AppendLine("      , AC_LAST_TERMINAL_ID");
          _sb.AppendLine("      , AC_BLOCKED");
          _sb.AppendLine("      , AC_TRACK_DATA");
          _sb.AppendLine("      , AC_BALANCE");
          _sb.AppendLine("      , AC_INITIAL_CASH_IN");

          // New columns for name and identification separated.
          _sb.AppendLine("      , AC_HOLDER_NAME");
          _sb.AppendLine("      , AC_HOLDER_NAME1");
          _sb.AppendLine("      , AC_HOLDER_NAME2");
          _sb.AppendLine("      , AC_HOLDER_NAME3");
          _sb.AppendLine("      , AC_HOLDER_NAME4");
          _sb.AppendLine("      , AC_HOLDER_LEVEL");
          
          _sb.AppendLine("      , AC_HOLDER_ID_TYPE");
          _sb.AppendLine("      , AC_HOLDER_ID");
          _sb.AppendLine("      , AC_HOLDER_ID1");
          _sb.AppendLine("      , AC_HOLDER_ID2");
          _sb.AppendLine("      , AC_HOLDER_ADDRESS_COUNTRY");
          _sb.AppendLine("      , AC_HOLDER_DOCUMENT_ID1");
          _sb.AppendLine("      , AC_HOLDER_DOCUMENT_ID2");
          _sb.AppendLine("      , AC_HOLDER_GENDER");
          _sb.AppendLine("      , AC_BENEFICIARY_BIRTH_DATE");

          _sb.AppendLine("      , AC_RE_BALANCE");
          _sb.AppendLine("      , AC_PROMO_RE_BALANCE");
          _sb.AppendLine("      , AC_PROMO_NR_BALANCE");
          _sb.AppendLine("      , AC_RE_RESERVED");
          _sb.AppendLine("      , AC_MODE_RESERVED");
          // The bucket ids are concatenated in as integer literals, while the account id stays a
          // parameter. ISNULL makes the column 0 when the function returns null, so the Decimal
          // casts below never see DBNull.
          _sb.AppendLine("      , ISNULL(dbo.GetBucketValue(" + (Int32)Bralavia.Constants.Legacy.Buckets.BucketId.UnRedeemable + ", @accountId), 0) as BU_Credit_NR");
          _sb.AppendLine("      , ISNULL(dbo.GetBucketValue(" + (Int32)Bralavia.Constants.Legacy.Buckets.BucketId.RedeemableAsCredit + ", @accountId), 0) as BU_Credit_RE");
          _sb.AppendLine("      , AC_PROVISION");
          _sb.AppendLine("      , AC_SALES_CHIPS_ROUNDING_AMOUNT");
          _sb.AppendLine("      , PS_LOCKED");

          // Credit Line
          _sb.AppendLine("      , CL_ID");
          _sb.AppendLine("      , CL_LIMIT_AMOUNT");
          _sb.AppendLine("      , CL_TTO_AMOUNT");
          _sb.AppendLine("      , CL_SPENT_AMOUNT");
          _sb.AppendLine("      , CL_STATUS");

          // Last terminal used
          _sb.AppendLine("      , TE_TERMINAL_ID ");
          _sb.AppendLine("      , TE_NAME ");
          _sb.AppendLine("      , TE_PROVIDER_ID ");
          _sb.AppendLine("      , TE_TERMINAL_TYPE ");

          _sb.AppendLine("      , AC_HOLDER_STATE ");
          _sb.AppendLine("      , AC_HOLDER_STATE_ALT ");
          _sb.AppendLine("      , AC_HOLDER_STATE_TERTIARY ");
          _sb.AppendLine("      , AC_HOLDER_COUNTRY_ALT ");
          _sb.AppendLine("      , AC_HOLDER_COUNTRY_TERTIARY ");
          // ISNULL here is what lets the plain int cast of AC_HOLDER_FED_ENTITY succeed when the
          // column is null.
          _sb.AppendLine("      , ISNULL(AC_HOLDER_FED_ENTITY, 0) AS AC_HOLDER_FED_ENTITY");

          // This column is appended last, so it shifts no ordinals. It must stay behind the same
          // flag as the read of AC_HOTEL_ID, or that read fails on a missing column.
          if (GeneralParam.GetBoolean("Features", "Hotels", false))
          {
            _sb.AppendLine("       , AC_HOTEL_ID ");
          }

          _sb.AppendLine("FROM    ACCOUNTS");
          // Left joins keep the account row when there is no play session, credit line or
          // terminal; the joined columns then come back as DBNull.
          _sb.AppendLine("LEFT OUTER JOIN PLAY_SESSIONS ON AC_CURRENT_PLAY_SESSION_ID = PS_PLAY_SESSION_ID");
          _sb.AppendLine("LEFT OUTER JOIN CREDIT_LINES ON CL_ACCOUNT_ID = AC_ACCOUNT_ID");
          // The terminal row is the current terminal when one is set, otherwise the last terminal
          // used.
          _sb.AppendLine("LEFT OUTER JOIN TERMINALS ON TE_TERMINAL_ID = ISNULL(AC_CURRENT_TERMINAL_ID, AC_LAST_TERMINAL_ID)");

          _sb.AppendLine("WHERE AC_ACCOUNT_ID = @accountId");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
          {
            _sql_cmd.Parameters.Add("@accountId", SqlDbType.BigInt).Value = accountId;

            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              // Only the first row is read; no row leaves accountExists false and cardInfo
              // untouched.
              if (_sql_reader.Read())
              {
                accountExists = true;

                cardInfo.AccountId = accountId;
                cardInfo.TrackData = (String)_sql_reader["AC_TRACK_DATA"].ToString();

                // A recycled flag in the stored track data replaces the track with
                // RECYCLED_TRACK_DATA. The exception is when open/close loop is enabled and the
                // card is a C2Go card; then it is kept and marked as C2Go instead. In both cases
                // the site id comes from the Site.Identifier parameter.
                if (cardInfo.TrackData.Contains(RECYCLED_FLAG_TRACK_DATA))
                {
                  if (Misc.IsOpenCloseLoopEnabled() && Misc.IsCardC2Go(cardInfo.TrackData))
                  {
                    cardInfo.IsRecycled = false;
                    cardInfo.IsCardC2Go = true;
                  }
                  else
                  {
                    cardInfo.IsRecycled = true;
                    cardInfo.TrackData = RECYCLED_TRACK_DATA;
                  }

                  cardInfo.SiteId = GeneralParam.GetInt32("Site", "Identifier", 0);
                }
                else
                {
                  cardInfo.IsRecycled = false;

                  Int64 _internal_card_id;

                  // The internal track data is split to obtain the site id; the internal card id
                  // is not used further here.
                  CardNumber.SplitInternalTrackData(cardInfo.TrackData, out cardInfo.SiteId, out _internal_card_id);

                  // The track data is rewritten to its external form in place. A failed conversion
                  // only logs a warning and loading goes on.
                  if (!CardNumber.TrackDataToExternal(out cardInfo.TrackData, cardInfo.TrackData, 0))
                  {
                    Log.Warning(String.Format("TrackData is incorrect for AccountId = {0}", accountId));
                  }
                }
                // Player Tracking
                cardInfo.PlayerTracking.CardLevel = Convert.ToInt16(_sql_reader["AC_HOLDER_LEVEL"]);

                cardInfo.Blocked = Convert.ToBoolean(_sql_reader["AC_BLOCKED"]);
                cardInfo.CurrentBalance = Convert.ToDecimal(_sql_reader["AC_BALANCE"]);
                cardInfo.MaxDevolution = Convert.ToDecimal(_sql_reader["AC_INITIAL_CASH_IN"]);
                // A missing play session yields DBNull, whose string is empty, so the account
                // counts as unlocked.
                cardInfo.IsLocked = String.IsNullOrEmpty(_sql_reader["PS_LOCKED"].ToString()) ? false : true;
                cardInfo.AccountBalance = new MultiPromos.AccountBalance((Decimal)_sql_reader["AC_RE_BALANCE"],
                    (Decimal)_sql_reader["AC_PROMO_RE_BALANCE"],
                    (Decimal)_sql_reader["AC_PROMO_NR_BALANCE"],
                    (Decimal)_sql_reader["AC_RE_RESERVED"], Convert.ToBoolean(_sql_reader["AC_MODE_RESERVED"]),
                    (Decimal)_sql_reader["BU_Credit_NR"],
                    (Decimal)_sql_reader["BU_Credit_RE"],
                    (Decimal)_sql_reader["AC_PROVISION"],
                    (Decimal)_sql_reader["AC_SALES_CHIPS_ROUNDING_AMOUNT"],
                    GamingTableBusinessLogic.IsEnableRoundingSaleChips());
                // A null account type falls back to ACCOUNT_WIN. Virtual TITO and virtual cashless
                // types then mark the card as virtual.
                cardInfo.AccountType = String.IsNullOrEmpty(_sql_reader["AC_TYPE"].ToString()) ? AccountType.ACCOUNT_WIN : (AccountType)_sql_reader["AC_TYPE"];
                cardInfo.IsVirtualCard = (cardInfo.AccountType == AccountType.ACCOUNT_VIRTUAL_TITO || cardInfo.AccountType == AccountType.ACCOUNT_VIRTUAL_CASHLESS);

                // Ordinal 33 is CL_ID. Without a credit line every field is reset to zero with
                // status Pending and Exists false, so values from an earlier load of the same
                // object do not survive.
                if (!_sql_reader.IsDBNull(33))  // CL_ID != null
                {
                  cardInfo.CreditLineData.Id = (Int64)_sql_reader["CL_ID"];
                  cardInfo.CreditLineData.LimitAmount = (Decimal)_sql_reader["CL_LIMIT_AMOUNT"];
                  cardInfo.CreditLineData.ExtensionAmount = (Decimal)_sql_reader["CL_TTO_AMOUNT"];
                  cardInfo.CreditLineData.SpentAmount = (Decimal)_sql_reader["CL_SPENT_AMOUNT"];
                  cardInfo.CreditLineData.Status = (Bralavia.Constants.Legacy.CreditLines.StatusDefinition)_sql_reader["CL_STATUS"];
                  cardInfo.CreditLineData.Exists = true;
                }
                else
                {
                  cardInfo.CreditLineData.Id = 0;
                  cardInfo.CreditLineData.LimitAmount = Decimal.Zero;
                  cardInfo.CreditLineData.ExtensionAmount = Decimal.Zero;
                  cardInfo.CreditLineData.SpentAmount = Decimal.Zero;
                  cardInfo.CreditLineData.Status = Bralavia.Constants.Legacy.CreditLines.StatusDefinition.Pending;
                  cardInfo.CreditLineData.Exists = false;
                }

                cardInfo.PlayerTracking.HolderId = String.IsNullOrEmpty(_sql_reader["AC_HOLDER_ID"].ToString()) ? String.Empty : _sql_reader["AC_HOLDER_ID"].ToString();
                cardInfo.PlayerTracking.HolderId1 = _sql_reader["AC_HOLDER_ID1"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderId2 = _sql_reader["AC_HOLDER_ID2"].ToString().ToUpperInvariant();
                // Ordinals 19, 20 and 21 are the two document ids and gender; null maps to 0.
                cardInfo.PlayerTracking.HolderDocumentId1 = _sql_reader.IsDBNull(19) ? 0 : (Int64)_sql_reader["AC_HOLDER_DOCUMENT_ID1"];
                cardInfo.PlayerTracking.HolderDocumentId2 = _sql_reader.IsDBNull(20) ? 0 : (Int64)_sql_reader["AC_HOLDER_DOCUMENT_ID2"];
                cardInfo.PlayerTracking.HolderName = _sql_reader["AC_HOLDER_NAME"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderName1 = _sql_reader["AC_HOLDER_NAME1"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderName2 = _sql_reader["AC_HOLDER_NAME2"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderName3 = _sql_reader["AC_HOLDER_NAME3"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderName4 = _sql_reader["AC_HOLDER_NAME4"].ToString().ToUpperInvariant();
                cardInfo.PlayerTracking.HolderIdType = (ACCOUNT_HOLDER_ID_TYPE)(Int32)_sql_reader["AC_HOLDER_ID_TYPE"];
                cardInfo.PlayerTracking.HolderGender = _sql_reader.IsDBNull(21) ? 0 : (Int32)_sql_reader["AC_HOLDER_GENDER"];
                // A null birth date is stored as DateTime.MinValue.
                cardInfo.PlayerTracking.BeneficiaryBirthDate = String.IsNullOrEmpty(_sql_reader["AC_BENEFICIARY_BIRTH_DATE"].ToString()) ? DateTime.MinValue : (DateTime)_sql_reader["AC_BENEFICIARY_BIRTH_DATE"];
                cardInfo.PlayerTracking.HolderFedEntity = (int)_sql_reader["AC_HOLDER_FED_ENTITY"];
                
                Int32 _holderFedEntityAlt = 0;
                Int32 _holderCountryTertiary = 0;
                Int32 _acHolderAddressCountry = 0;
                Int32 _acHolderCountryAlt = 0;
                Int32 _holderStateTertiary = 0;
                
                // The same rule applies to each alternate or tertiary state and country column.
                // Empty, non-numeric or -1 all become 0, and any other integer is kept. For
                // example, "-1" gives 0, "abc" gives 0 and "12" gives 12.
                if (String.IsNullOrEmpty(_sql_reader["ac_holder_state_alt"].ToString()) || !Int32.TryParse(_sql_reader["ac_holder_state_alt"].ToString(), out _holderFedEntityAlt) || _holderFedEntityAlt == -1)
                {
                  cardInfo.PlayerTracking.HolderFedEntityAlt = 0;
                }
                else
                {
                  cardInfo.PlayerTracking.HolderFedEntityAlt = Int32.Parse(_sql_reader["ac_holder_state_alt"].ToString());
                }

                if (String.IsNullOrEmpty(_sql_reader["ac_holder_state_tertiary"].ToString()) || !Int32.TryParse(_sql_reader["ac_holder_state_tertiary"].ToString(), out _holderStateTertiary) || _holderStateTertiary == -1)
                {
                  cardInfo.PlayerTracking.HolderThirdAddressFedEntity = 0;
                }
                else
                {
                  cardInfo.PlayerTracking.HolderThirdAddressFedEntity = Int32.Parse(_sql_reader["ac_holder_state_tertiary"].ToString());
                }

                if (String.IsNullOrEmpty(_sql_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString()) || !Int32.TryParse(_sql_reader["AC_HOLDER_ADDRESS_COUNTRY"].ToString(), out _acHolderAddressCountry) || _acHolderAddressCountry == -1)
                {
                  cardInfo.PlayerTracking.HolderAddressCountry = 0;
                }
                else
                {
                  // Unlike its neighbours, this branch casts the column directly instead of
                  // parsing its text, so it relies on the column being an integer type.
                  cardInfo.PlayerTracking.HolderAddressCountry = (Int32)_sql_reader["AC_HOLDER_ADDRESS_COUNTRY"];
                }

                if (String.IsNullOrEmpty(_sql_reader["AC_HOLDER_COUNTRY_ALT"].ToString()) || !Int32.TryParse(_sql_reader["AC_HOLDER_COUNTRY_ALT"].ToString(), out _acHolderCountryAlt) || _acHolderCountryAlt == -1)
                {
                  cardInfo.PlayerTracking.HolderAddressCountryAlt = 0;
                }
                else
                {
                  cardInfo.PlayerTracking.HolderAddressCountryAlt = Int32.Parse(_sql_reader["AC_HOLDER_COUNTRY_ALT"].ToString());
                }

                if (String.IsNullOrEmpty(_sql_reader["ac_holder_country_tertiary"].ToString()) || !Int32.TryParse(_sql_reader["ac_holder_country_tertiary"].ToString(), out _holderCountryTertiary) || _holderCountryTertiary == -1)
                {
                  cardInfo.PlayerTracking.HolderThirdAddressCountry = 0;
                }
                else
                {
                  cardInfo.PlayerTracking.HolderThirdAddressCountry = Int32.Parse(_sql_reader["ac_holder_country_tertiary"].ToString());
                }

                // A null current terminal parses as failure, which sets IsLoggedIn false and
                // LoggedInTerminalId to 0.
                cardInfo.IsLoggedIn = Int32.TryParse(_sql_reader["AC_CURRENT_TERMINAL_ID"].ToString(), out cardInfo.LoggedInTerminalId);

                // Inform the terminal used (not on a multisite center)
                if (!String.IsNullOrEmpty(_sql_reader["TE_TERMINAL_ID"].ToString())
                    && (cardInfo.IsLoggedIn || Int32.TryParse(_sql_reader["AC_LAST_TERMINAL_ID"].ToString(), out cardInfo.LoggedInTerminalId))
                    && !GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
                {
                  cardInfo.LoggedInTerminalName = _sql_reader["TE_NAME"].ToString();
                  cardInfo.LoggedInTerminalProvider = _sql_reader["TE_PROVIDER_ID"].ToString();
                  cardInfo.LoggedInTerminalType = (TerminalTypes)Convert.ToInt32(_sql_reader["TE_TERMINAL_TYPE"].ToString());
                }

                if (GeneralParam.GetBoolean("Features", "Hotels", false))
                {
                  // An empty hotel id becomes null rather than 0.
                  cardInfo.PlayerTracking.HolderHotelId = String.IsNullOrEmpty(_sql_reader["AC_HOTEL_ID"].ToString()) ? (Int32?)null : Int32.Parse(_sql_reader["AC_HOTEL_ID"].ToString());
                }
              } // if
            } // using SqlDataReader

          }
        }

        // Reached both when the row was loaded and when the account does not exist.
        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // DB_GetAccountCardDataLight


    /// <summary>
    /// Gets all the account's data
    /// </summary>
    public static Boolean DB_CardGetAllData(Int64 AccountId, CardData CardInfo, Boolean GetAllData)
    {
      // Opens its own transaction and passes it to the overload that takes one. It commits only
      // when that call returns true; on false the transaction is disposed without a commit and
      // false is returned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        SqlTransaction _sql_trx = _db_trx.SqlTransaction;

        if (DB_CardGetAllData(AccountId,
                              CardInfo,
                              GetAllData,
                              _sql_trx))
        {
          _db_trx.Commit();

          return true;
        }
      }

      return false;
    }
    #endregion

    /// <summary>
    /// Convenience form that requests all data and manages its own transaction.
    /// </summary>
    public static Boolean DB_CardGetAllData(Int64 AccountId, CardData CardInfo)
    {
      return DB_CardGetAllData(AccountId, CardInfo, true);

    } // DB_CardGetAllData

    /// <summary>
    /// Convenience form that requests all data within the caller's transaction, leaving commit to
    /// the caller.
    /// </summary>
    public static Boolean DB_CardGetAllData(Int64 AccountId, CardData CardInfo, SqlTransaction SqlTrx)
    {
      return DB_CardGetAllData(AccountId, CardInfo, true, SqlTrx);
    }
  }
}
