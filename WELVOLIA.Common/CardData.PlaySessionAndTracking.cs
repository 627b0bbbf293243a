/*
 * Keeps the state of a card account in two nested types and adds static helpers. PlaySession loads
 * one PLAY_SESSIONS row inside the caller's transaction. For an open session it takes the last
 * activity from PLAYS. PlayerTrackingData holds the holder's identity, addresses, contacts and
 * beneficiary, picks a preferred id, checks the barred list when that check is enabled, and looks
 * up document numbers in its own DB_TRX. CardData.Clone copies the card by cloning these nested
 * objects and the balance objects and assigning the scalar fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Operations.Application.Controllers.Interfaces;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.Controllers;
using WELVOLIA.Common.OperationsBusiness;
using Bralavia.BlackList.Application.BusinessLayer.BarredListService;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    /// <summary>
    /// Shared by every CardData and starts at -1 until some code assigns a site id.
    /// </summary>
    public static int ConfiguredSiteId = -1;
    /// <summary>
    /// Built once during static initialization of CardData, with the process logger, and shared by
    /// all instances.
    /// </summary>
    private static IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());

    /// <summary>
    /// Snapshot of one play session plus a derived last-activity time. Fields are filled only by
    /// Read and Clone, so a plain new PlaySession() keeps the default for every field.
    /// </summary>
    public class PlaySession : ICloneable
    {
      private Int64 m_play_session_id;
      private DateTime m_started;
      /// <summary>
      /// Finish time for a closed session; for an open one, the newest play time, or the start time
      /// when there are no plays (see Read).
      /// </summary>
      private DateTime m_last_activity;
      private Currency m_initial_balance;
      private Currency m_final_balance;
      private Number m_played_count;
      private Currency m_played_amount;
      private Number m_won_count;
      private Currency m_won_amount;
      /// <summary>
      /// Keeps its default when PS_FUN_PLAYS_AMOUNT is NULL.
      /// </summary>
      private Currency m_fun_amount;
      private Boolean m_balance_mismatch;
      private Currency m_cash_in;
      private Currency m_total_cash_in;
      /// <summary>
      /// Read fills TotalPlayedAmount and TotalWonAmount from the same columns as PlayedAmount and
      /// WonAmount.
      /// </summary>
      private Currency m_total_played_amount;
      private Currency m_total_won_amount;
      private Currency m_total_cash_out;

      public Int64 PlaySessionId
      {
        get { return m_play_session_id; }
      }
      public DateTime Started
      {
        get { return m_started; }
      }
      public DateTime LastActivity
      {
        get { return m_last_activity; }
      }
      public Int32 SecondsSinceLastActivity
      {
        // Convert.ToInt32 rounds to the nearest second, half to even: 90.6 s gives 91 and 90.5 s
        // gives 90. A LastActivity later than WGDB.Now gives a negative number. A gap beyond the
        // Int32 range of seconds, such as a default DateTime.MinValue, throws OverflowException.
        get { return Convert.ToInt32((WGDB.Now - m_last_activity).TotalSeconds); }
      }
      public Currency InitialBalance
      {
        get { return m_initial_balance; }
      }
      public Currency FinalBalance
      {
        get { return m_final_balance; }
      }
      public Number PlayedCount
      {
        get { return m_played_count; }
      }
      public Currency PlayedAmount
      {
        get { return m_played_amount; }
      }
      public Number WonCount
      {
        get { return m_won_count; }
      }
      public Currency WonAmount
      {
        get { return m_won_amount; }
      }
      public Currency FunAmount
      {
        get { return m_fun_amount; }
      }
      public Boolean BalanceMismatch
      {
        get { return m_balance_mismatch; }
      }
      public Currency CashIn
      {
        get { return m_cash_in; }
      }
      public Currency TotalCashIn
      {
        get { return m_total_cash_in; }
      }
      public Currency TotalPlayedAmount
      {
        get { return m_total_played_amount; }
      }
      public Currency TotalWonAmount
      {
        get { return m_total_won_amount; }
      }

      public Currency TotalCashOut
      {
        get { return m_total_cash_out; }
      }

      /// <summary>
      /// Loads the session in two steps on the caller's transaction. First it reads the
      /// PLAY_SESSIONS row. Then, only for a session with no finish time and a positive played
      /// count, it reads the newest PL_DATETIME from PLAYS. SqlTrx must be open, because both
      /// commands run on its connection. If no row matches, only PlaySessionId is set and the other
      /// fields keep their defaults.
      /// </summary>
      public static PlaySession Read(Int64 PlaySessionId, SqlTransaction SqlTrx)
      {
        StringBuilder _sb;
        PlaySession _play_session;
        Boolean ended_session;

        _play_session = new PlaySession();
        _sb = new StringBuilder();

        _sb.AppendLine("SELECT   PS_STARTED");
        _sb.AppendLine("       , PS_FINISHED");
        _sb.AppendLine("       , PS_INITIAL_BALANCE");
        _sb.AppendLine("       , PS_FINAL_BALANCE");
        _sb.AppendLine("       , PS_PLAYED_COUNT");
        _sb.AppendLine("       , PS_PLAYED_AMOUNT");
        _sb.AppendLine("       , PS_WON_COUNT");
        _sb.AppendLine("       , PS_WON_AMOUNT");
        _sb.AppendLine("       , 0 "); //redimible
        _sb.AppendLine("       , 0 "); //not redimible
        _sb.AppendLine("       , PS_BALANCE_MISMATCH ");
        _sb.AppendLine("       , PS_CASH_IN ");
        _sb.AppendLine("       , PS_TOTAL_CASH_IN ");
        _sb.AppendLine("       , PS_TOTAL_CASH_OUT ");
        _sb.AppendLine("       , PS_FUN_PLAYS_AMOUNT ");
        _sb.AppendLine("  FROM   PLAY_SESSIONS ");
        _sb.AppendLine(" WHERE   PS_PLAY_SESSION_ID = @p1");

        // Becomes true only when PS_FINISHED has a value. It decides whether last activity is
        // recomputed from PLAYS below.
        ended_session = false;

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The session id is bound as a BIGINT parameter, not concatenated into the SQL text.
          _sql_cmd.Parameters.Add("@p1", SqlDbType.BigInt, 8, "PS_PLAY_SESSION_ID").Value = PlaySessionId;
          using (SqlDataReader reader = _sql_cmd.ExecuteReader())
          {
            // Only the first matching row is read.
            if (reader.Read())
            {
              // GetDateTime and GetDecimal throw on NULL, so the start, balance, count, amount and
              // cash columns must be non-null. Only PS_FINISHED, PS_BALANCE_MISMATCH and
              // PS_FUN_PLAYS_AMOUNT are tested for NULL.
              _play_session.m_started = reader.GetDateTime(0);

              // An open session has no finish time, so its start time serves as the provisional
              // last activity.
              if (reader.IsDBNull(1))
              {
                _play_session.m_last_activity = _play_session.m_started;
              }
              else
              {
                _play_session.m_last_activity = reader.GetDateTime(1);
                ended_session = true;
              }

              // Ordinals follow the SELECT list. The two constant columns at 8 and 9 are never
              // read, but they keep ordinals 10 to 14 in place. Adding or removing a column means
              // renumbering these reads.
              _play_session.m_initial_balance = reader.GetDecimal(2);
              _play_session.m_final_balance = reader.GetDecimal(3);
              _play_session.m_played_count = reader.GetInt32(4); ;
              _play_session.m_played_amount = reader.GetDecimal(5);
              _play_session.m_won_count = reader.GetInt32(6); ;
              _play_session.m_won_amount = reader.GetDecimal(7);
              // A NULL mismatch flag counts as no mismatch.
              _play_session.m_balance_mismatch = (!reader.IsDBNull(10)) && (Boolean)reader[10];
              _play_session.m_cash_in = reader.GetDecimal(11);
              _play_session.m_total_cash_in = reader.GetDecimal(12);
              // The totals read ordinals 5 and 7, the same columns as the played and won amounts
              // above.
              _play_session.m_total_played_amount = reader.GetDecimal(5);
              _play_session.m_total_won_amount = reader.GetDecimal(7);
              _play_session.m_total_cash_out = reader.GetDecimal(13);
              if (!reader.IsDBNull(14))
              {
                _play_session.m_fun_amount = reader.GetDecimal(14); ;
              }
            }
          }
        }

        // Set after the reader is closed, whether or not a row was found.
        _play_session.m_play_session_id = PlaySessionId;

        // A closed session already has its finish time, and an open one without plays keeps its
        // start time. Example: an open session started at 10:00 with 3 plays, the newest at 10:42,
        // ends with LastActivity 10:42.
        if (!ended_session && (Int64)_play_session.m_played_count > 0)
        {
          // Read last activity from PLAYS because play session could not be closed yet.
          _sb = new StringBuilder();
          _sb.AppendLine("  SELECT   MAX(PL_DATETIME)             ");
          // The index hint names IX_plays, so SQL Server rejects this query if that index is
          // renamed or dropped.
          _sb.AppendLine("    FROM   PLAYS WITH( INDEX(IX_plays)) ");
          _sb.AppendLine("   WHERE   PL_PLAY_SESSION_ID = @p1     ");

          // Runs after the first reader is disposed. A second command on one connection needs that
          // unless multiple active result sets are enabled.
          using (SqlCommand _sql_cmd_ = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd_.Parameters.Add("@p1", SqlDbType.BigInt, 8, "PL_PLAY_SESSION_ID").Value = PlaySessionId;
            Object obj = _sql_cmd_.ExecuteScalar();

            // MAX over no rows yields NULL, which arrives as DBNull.Value. The current database
            // time is then used, so an open session with counted plays but no PLAYS rows appears
            // active right now.
            if (obj != null && obj != DBNull.Value)
            {
              _play_session.m_last_activity = (DateTime)obj;
            }
            else
            {
              _play_session.m_last_activity = WGDB.Now;
            }

          } // using

        } // if (!ended_session)

        return _play_session;
      }

      #region ICloneable Members

      /// <summary>
      /// Currency values are copied through their own Clone. The id, times, counts and mismatch
      /// flag are assigned directly.
      /// </summary>
      public Object Clone()
      {
        PlaySession _copy_play_session;

        _copy_play_session = new PlaySession();

        _copy_play_session.m_play_session_id = this.m_play_session_id;
        _copy_play_session.m_started = this.m_started;
        _copy_play_session.m_last_activity = this.m_last_activity;
        _copy_play_session.m_initial_balance = (Currency)this.m_initial_balance.Clone();
        _copy_play_session.m_final_balance = (Currency)this.m_final_balance.Clone();
        _copy_play_session.m_played_count = this.m_played_count;
        _copy_play_session.m_played_amount = (Currency)this.m_played_amount.Clone();
        _copy_play_session.m_won_count = this.m_won_count;
        _copy_play_session.m_won_amount = (Currency)this.m_won_amount.Clone();
        _copy_play_session.m_fun_amount = (Currency)this.m_fun_amount.Clone();
        _copy_play_session.m_balance_mismatch = this.m_balance_mismatch;
        _copy_play_session.m_cash_in = (Currency)this.m_cash_in.Clone();
        
        return _copy_play_session;
      }

      #endregion
    } // PlaySession


    public partial class PlayerTrackingData : ICloneable
    {
      /// <summary>
      /// Mutable holder profile made of public fields and properties. The members at the end derive
      /// a preferred id, check the barred list, copy the profile and look up document numbers.
      /// These Alt fields are the alternate address set, and Clone copies each of them.
      /// </summary>
      public string HolderAddress01Alt;
      public string HolderAddress02Alt;
      public string HolderAddress03Alt;
      public string HolderCityAlt;
      public string HolderZipAlt;
      public Int32 HolderFedEntityAlt;
      public Int32 HolderAddressCountryAlt;
      public int? HolderHotelId { get; set; }
      public string HolderHotelStreet { get; set; }
      public string HolderHotelZip { get; set; }
      public string HolderHotelCity { get; set; }
      public string HolderHotelCountryName { get; set; }
      public string HolderHotelFederalEntityName { get; set; }
      public string HolderHotelColony { get; set; }
      public string HolderHotelDelegation { get; set; }
      public string HolderHotelExtNum { get; set; }
      /// <summary>
      /// Third address set, copied field by field in Clone together with its house number and
      /// country.
      /// </summary>
      public string HolderThirdAddress01;
      public string HolderThirdAddress02;
      public string HolderThirdAddress03;
      public string HolderThirdAddressCity;
      public string HolderThirdAddressZip;
      public Int32 HolderThirdAddressFedEntity;
      public Int32 HolderThirdAddressCountry;
      public string HolderThirdAddressHouseNumber;
      public string HouseNumberAlt;
      public string SSN;
      public long ReferredById { get; set; }
      public string ReferredByName { get; set; }
      public DateTime CreationDate;

      public String HolderName;
      public string HolderId;
      public Points CurrentPoints;
      public Points TruncatedPoints;
      public Points CurrentPointsBar;
      public Points CurrentPointsCreditNR;

      public string HolderAddress01;
      public string HolderAddress02;
      public string HolderAddress03;
      public string HolderCity;
      public string HolderZip;
      public string HolderCountryName { get; set; }
      public string HolderAddressCountryNameAlt { get; set; }
      public string HolderThirdAddressCountryName { get; set; }
      
      public string HolderEmail01;
      public Int32 HolderEmailValidationStatus;
      public Int32 HolderPhone1ValidationStatus;
      public Int32 HolderPhone2ValidationStatus;
      public string HolderEmail02;
      public string HolderTwitter;
      public string HolderFacebook;
      public Int32 HolderCountryPhoneCode;
      public Int32 HolderCountryPhoneCode2;
      public string HolderPhone01;
      public string HolderPhone02;
      public string HolderComments;
      public Int32 HolderGender;
      public Int32 HolderMaritalStatus;
      public DateTime HolderBirthDate;
      public string HolderBirthDateText;
      public Int32 CardLevel;

      public DateTime LastAddedPoints;

      public DateTime CardCreationDate;
      public DateTime LevelUpgradeDate;

      public Int32 SubType;

      public DateTime HolderLevelEntered;
      public DateTime HolderLevelExpiration;
      public Int32 HolderLevelNotify;

      public String Pin;
      public Int32 PinFailures;

      /// <summary>
      /// Second and third identity numbers. PreferredHolderId falls back to them in this order when
      /// HolderId is empty.
      /// </summary>
      public String HolderId1;
      public String HolderId2;
      public Int64 HolderDocumentId1;
      public Int64 HolderDocumentId2;

      public String HolderName1;
      public String HolderName2;
      public String HolderName3;
      public String HolderName4;

      /// <summary>
      /// Type of HolderId. GetHolderNumberId(TypeId) returns HolderId with no database call when
      /// this equals the requested type.
      /// </summary>
      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE HolderIdType;

      public DateTime HolderWeddingDate;
      public string HolderWeddingDateText;
      public DateTime? HolderExpirationDate;
      public string HolderOccupation;
      public Int32 HolderOccupationId;
      public string HolderExtNumber;
      public Int64 HolderNationality;
      public Int64 HolderBirthCountry;
      public Int32 HolderFedEntity;
      public Int32 HolderAddressCountry;
      public Bralavia.Constants.Legacy.ADDRESS_VALIDATION HolderAddressValidation;
      public Boolean MustResetPhone1Validation;
      public Boolean MustResetPhone2Validation;


      /// <summary>
      /// Types paired with HolderId1 and HolderId2. PreferredHolderIdType returns one of them when
      /// its id is the one PreferredHolderId picks.
      /// </summary>
      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE HolderId1Type;
      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE HolderId2Type;
      public String HolderId3Type;
      public WELVOLIA.CommonA.DocumentList HolderScannedDocs;
      public String HolderId3;

      //Beneficiary
      public bool HolderHasBeneficiary;
      public String BeneficiaryName;
      public String BeneficiaryName1;
      public String BeneficiaryName2;
      public String BeneficiaryName3;
      public DateTime BeneficiaryBirthDate;
      public string BeneficiaryBirthDateText;
      public Int32 BeneficiaryGender;
      public String BeneficiaryOccupation;
      public Int32 BeneficiaryOccupationId;

      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE BeneficiaryId1Type;
      public String BeneficiaryId1;
      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE BeneficiaryId2Type;
      public String BeneficiaryId2;
      public String BeneficiaryId3Type;
      public String BeneficiaryId3;
      public WELVOLIA.CommonA.DocumentList BeneficiaryScannedDocs;

      // Holder VIP for Winup
      public Boolean HolderIsVIP;
      public Boolean IsWinUp;

      public bool ShowCommentsOnCashier;

      public int AuthorizedMethodContact;
      public Int32 PreferredMethod;
      public Int32 FiscalAddress;
      public Int32 MailingAddress;
      public bool BadAddress1;
      public bool BadAddress2;
      public bool BadAddress3;
      public bool NoMail1;
      public bool NoMail2;
      public bool NoMail3;
      /// <summary>
      /// Account whose documents and customer data the GetHolderNumberId overloads fetch.
      /// </summary>
      public long AccountId;
      public DateTime ConstancyPrinted;
      public DateTime ConstancySigned;

      /// <summary>
      /// Returns the first non-empty of HolderId, HolderId1 and HolderId2, else an empty string.
      /// Example: with HolderId empty and both HolderId1 and HolderId2 set, it returns HolderId1.
      /// </summary>
      public String PreferredHolderId
      {
        get
        {
          if (!String.IsNullOrEmpty(this.HolderId))
          {
            return this.HolderId;
          }
          if (!String.IsNullOrEmpty(this.HolderId1))
          {
            return this.HolderId1;
          }
          if (!String.IsNullOrEmpty(this.HolderId2))
          {
            return this.HolderId2;
          }

          return String.Empty;
        } // get
      } // PreferredHolderId

      /// <summary>
      /// Walks the same order as PreferredHolderId, so the type returned belongs to the id returned
      /// there. With all three ids null or empty it gives NONE.
      /// </summary>
      public Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE PreferredHolderIdType
      {
        get
        {
          if (!String.IsNullOrEmpty(this.HolderId))
          {
            return this.HolderIdType;
          }
          if (!String.IsNullOrEmpty(this.HolderId1))
          {
            return this.HolderId1Type;
          }
          if (!String.IsNullOrEmpty(this.HolderId2))
          {
            return this.HolderId2Type;
          }

          return Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.NONE;
        } // get
      } // PreferredHolderIdType

      public int HostID;
      public bool SendMailValidation;

      /// <summary>
      /// Clone gives the copy its own list with the same strings. When this list is null, Clone
      /// leaves the copy's list as constructed.
      /// </summary>
      public List<String> Preferences;

      /// <summary>
      /// Returns false without consulting the list unless the barred-list-without-reception setting
      /// reports true. Otherwise it maps this profile through AccountsMapper and asks
      /// BarredList.Instance, passing the account delegates.
      /// </summary>
      public Boolean IsBarredListed()
      {
        if (WELVOLIA.CommonA.Misc.IsBarredListWithoutReception())
        {
          return BarredList.Instance.IsIncluded(WELVOLIA.Common.AccountsBusiness.AccountsMapper.Map(this), WELVOLIA.Common.BlackListBusiness.CommonBlackListDelegates.CreateAccountsDelegates());
        }
        
        return false;
      } // IsBarredListed

      /// <summary>
      /// Calls IsBarredListed first, so a listed holder is mapped and looked up twice. Returns null
      /// when the check is off or the holder is not listed.
      /// </summary>
      public BarredListItem BarredListInfo
      {
        get
        {
          if (IsBarredListed())
          {
            return BarredList.Instance.BarredListInfo(WELVOLIA.Common.AccountsBusiness.AccountsMapper.Map(this), WELVOLIA.Common.BlackListBusiness.CommonBlackListDelegates.CreateAccountsDelegates());
          }

          return null;
        }
      }

      /// <summary>
      /// Copies the profile field by field into a fresh instance. HolderScannedDocs and
      /// BeneficiaryScannedDocs are assigned directly, not cloned, while Preferences gets a new
      /// list.
      /// </summary>
      public Object Clone()
      {
        CardData.PlayerTrackingData _copy = new CardData.PlayerTrackingData();

        _copy.HolderName = HolderName;
        _copy.HolderId = HolderId;
        _copy.CurrentPoints = CurrentPoints;
        _copy.TruncatedPoints = TruncatedPoints;
        _copy.CurrentPointsBar = CurrentPointsBar;
        _copy.CurrentPointsCreditNR = CurrentPointsCreditNR;

        _copy.HolderAddress01 = HolderAddress01;
        _copy.HolderAddress02 = HolderAddress02;
        _copy.HolderAddress03 = HolderAddress03;
        _copy.HolderCity = HolderCity;
        _copy.HolderZip = HolderZip;

        _copy.HolderThirdAddress01 = HolderThirdAddress01;
        _copy.HolderThirdAddress02 = HolderThirdAddress02;
        _copy.HolderThirdAddress03 = HolderThirdAddress03;
        _copy.HolderThirdAddressCity = HolderThirdAddressCity;
        _copy.HolderThirdAddressZip = HolderThirdAddressZip;
        _copy.HolderThirdAddressFedEntity = HolderThirdAddressFedEntity;




        _copy.HolderEmail01 = HolderEmail01;
        _copy.HolderEmail02 = HolderEmail02;
        _copy.HolderTwitter = HolderTwitter;
        _copy.HolderFacebook = HolderFacebook;
        _copy.HolderCountryPhoneCode = HolderCountryPhoneCode;
        _copy.HolderCountryPhoneCode2 = HolderCountryPhoneCode2;
        _copy.HolderPhone01 = HolderPhone01;
        _copy.HolderPhone02 = HolderPhone02;
        _copy.HolderComments = HolderComments;
        _copy.HolderGender = HolderGender;
        _copy.HolderMaritalStatus = HolderMaritalStatus;
        _copy.HolderBirthDate = HolderBirthDate;
        _copy.HolderBirthDateText = HolderBirthDateText;
        _copy.CardLevel = CardLevel;

        _copy.LastAddedPoints = LastAddedPoints;

        _copy.CardCreationDate = CardCreationDate;
        _copy.CreationDate = CreationDate;
        _copy.LevelUpgradeDate = LevelUpgradeDate;

        _copy.SubType = SubType;

        _copy.HolderLevelEntered = HolderLevelEntered;
        _copy.HolderLevelExpiration = HolderLevelExpiration;
        _copy.HolderLevelNotify = HolderLevelNotify;

        _copy.Pin = Pin;
        _copy.PinFailures = PinFailures;

        _copy.HolderId1 = HolderId1;
        _copy.HolderId2 = HolderId2;

        _copy.HolderDocumentId1 = HolderDocumentId1;
        _copy.HolderDocumentId2 = HolderDocumentId2;

        _copy.HolderName1 = HolderName1;
        _copy.HolderName2 = HolderName2;
        _copy.HolderName3 = HolderName3;
        _copy.HolderName4 = HolderName4;

        _copy.HolderIdType = HolderIdType;

        _copy.HolderWeddingDate = HolderWeddingDate;
        _copy.HolderExpirationDate = HolderExpirationDate;
        _copy.HolderOccupation = HolderOccupation;
        _copy.HolderOccupationId = HolderOccupationId;
        _copy.HolderExtNumber = HolderExtNumber;
        _copy.HolderThirdAddressHouseNumber = HolderThirdAddressHouseNumber;
        _copy.HolderNationality = HolderNationality;
        _copy.HolderBirthCountry = HolderBirthCountry;
        _copy.HolderFedEntity = HolderFedEntity;
        _copy.HolderAddressCountry = HolderAddressCountry;
        _copy.HolderThirdAddressCountry = HolderThirdAddressCountry;
        _copy.HolderAddressValidation = HolderAddressValidation;
        _copy.HolderId1Type = HolderId1Type;
        _copy.HolderId2Type = HolderId2Type;
        _copy.HolderId3Type = HolderId3Type;
        _copy.HolderScannedDocs = HolderScannedDocs;
        _copy.HolderId3 = HolderId3;
        _copy.HolderHasBeneficiary = HolderHasBeneficiary;
        _copy.BeneficiaryName = BeneficiaryName;
        _copy.BeneficiaryName1 = BeneficiaryName1;
        _copy.BeneficiaryName2 = BeneficiaryName2;
        _copy.BeneficiaryName3 = BeneficiaryName3;
        _copy.BeneficiaryBirthDate = BeneficiaryBirthDate;
        _copy.BeneficiaryGender = BeneficiaryGender;
        _copy.BeneficiaryOccupation = BeneficiaryOccupation;
        _copy.BeneficiaryOccupationId = BeneficiaryOccupationId;
        _copy.BeneficiaryId1Type = BeneficiaryId1Type;
        _copy.BeneficiaryId1 = BeneficiaryId1;
        _copy.BeneficiaryId2Type = BeneficiaryId2Type;
        _copy.BeneficiaryId2 = BeneficiaryId2;
        _copy.BeneficiaryId3Type = BeneficiaryId3Type;
        _copy.BeneficiaryId3 = BeneficiaryId3;
        _copy.BeneficiaryScannedDocs = BeneficiaryScannedDocs;
        _copy.HolderIsVIP = HolderIsVIP;
        _copy.IsWinUp = IsWinUp;
        _copy.ShowCommentsOnCashier = ShowCommentsOnCashier;
        _copy.BeneficiaryBirthDateText = BeneficiaryBirthDateText;
        _copy.HolderWeddingDateText = HolderWeddingDateText;
        _copy.FiscalAddress = FiscalAddress;
        _copy.MailingAddress = MailingAddress;
        _copy.BadAddress1 = BadAddress1;
        _copy.BadAddress2 = BadAddress2;
        _copy.BadAddress3 = BadAddress3;
        _copy.NoMail1 = NoMail1;
        _copy.NoMail2 = NoMail2;
        _copy.NoMail3 = NoMail3;
        _copy.PreferredMethod = PreferredMethod;
        _copy.AccountId = AccountId;
        _copy.HostID = HostID;
        _copy.SendMailValidation = SendMailValidation;

        // The list is rebuilt element by element, so adding to or removing from either Preferences
        // list later does not show in the other.
        if (this.Preferences != null)
        {
          if (_copy.Preferences == null)
          {
            _copy.Preferences = new List<String>();
          }
          foreach (String preference in this.Preferences)
          {
            _copy.Preferences.Add(preference);
          }
        }
        
        _copy.SSN = SSN;
        _copy.HolderAddress01Alt = HolderAddress01Alt;
        _copy.HolderAddress02Alt = HolderAddress02Alt;
        _copy.HolderAddress03Alt = HolderAddress03Alt;
        _copy.HolderAddressCountryAlt = HolderAddressCountryAlt;
        _copy.HolderCityAlt = HolderCityAlt;
        _copy.HolderFedEntityAlt = HolderFedEntityAlt;
        _copy.HolderZipAlt = HolderZipAlt;
        _copy.HouseNumberAlt = HouseNumberAlt;
        _copy.MustResetPhone1Validation = MustResetPhone1Validation;
        _copy.MustResetPhone2Validation = MustResetPhone2Validation;
        _copy.HolderHotelId = HolderHotelId;
        _copy.HolderHotelCity = HolderHotelCity;
        _copy.HolderHotelCountryName = HolderHotelCountryName;
        _copy.HolderHotelFederalEntityName = HolderHotelFederalEntityName;
        _copy.HolderHotelStreet = HolderHotelStreet;
        _copy.HolderHotelZip = HolderHotelZip;
        _copy.HolderHotelColony = HolderHotelColony;
        _copy.HolderHotelDelegation = HolderHotelDelegation;
        _copy.HolderHotelExtNum = HolderHotelExtNum;
        _copy.HolderCountryName = HolderCountryName;
        _copy.HolderAddressCountryNameAlt = HolderAddressCountryNameAlt;
        _copy.HolderThirdAddressCountryName = HolderThirdAddressCountryName;

        return _copy;
      }

      /// <summary>
      /// Finds the document number for one id type. A match on HolderIdType returns HolderId at
      /// once. Otherwise a new DB_TRX is opened, and the source depends on the
      /// Account.DocumentExtendedSupport general param. Returns an empty string when nothing
      /// matches.
      /// </summary>
      public string GetHolderNumberId(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE TypeId)
      {
        IList<Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto> list_docs = new List<Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto>();
        Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.AccountsReceptionDto accountReceptionDto = null;

        if (HolderIdType == TypeId)
        {
          return this.HolderId;
        }

        using (Bralavia.Database.DB_TRX db_trx = new Bralavia.Database.DB_TRX())
        {
          if (GeneralParam.GetBoolean("Account", "DocumentExtendedSupport"))
          {
            // Extended mode fetches the scanned documents of AccountId. On failure an error is
            // logged and the list stays empty, so the method ends with an empty string.
            var response = _customersController.CustomersBusinessLogic.GetScannedDocuments(AccountId, db_trx.SqlTransaction);

            if (!response.Success)
            {
              Log.Error("CardData PlayerTrackingData --> GetHolderNumberId() --> GetScannedDocuments operation was not successful.");
            }
            else
            {
              list_docs = response.DataOut;
            }

            foreach (Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto doc in list_docs)
            {
              // The first document of the requested type with a non-empty number wins, so list
              // order decides among several.
              if (doc.DocumentTypeId == (int)TypeId && !string.IsNullOrEmpty(doc.DocumentNumber))
              {
                return doc.DocumentNumber;
              }
            }
          }
          else
          {
            // Legacy mode: a failed lookup throws InvalidOperationException instead of logging as
            // the extended branch does.
            var response = _customersController.CustomersBusinessLogic.GetCustomerData(AccountId, db_trx.SqlTransaction);

            if (!response.Success)
            {
              throw new InvalidOperationException("CardData --> GetHolderNumberId() --> GetCustomerData operation was not successful.");
            }
            else
            {
              accountReceptionDto = response.DataOut; 
            }

            // DocumentTypes is keyed by the enum's numeric value. A missing key, or a null or
            // empty entry, falls through to the empty result.
            if (accountReceptionDto != null && accountReceptionDto.DocumentTypes != null && accountReceptionDto.DocumentTypes.ContainsKey((int)TypeId) && !string.IsNullOrEmpty(accountReceptionDto.DocumentTypes[(int)TypeId]))
            {
              return accountReceptionDto.DocumentTypes[(int)TypeId];
            }
          }
        }

        return "";
      }

      /// <summary>
      /// Tries each type in list order and returns the first non-empty number, so list order sets
      /// priority. Example: for [A, B] with only B on file, it returns B's number. Unlike the
      /// single-type overload it never answers from HolderId. An empty list returns an empty string
      /// after opening the transaction.
      /// </summary>
      public string GetHolderNumberId(List<Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE> TypesId)
      {
        IList<Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto> list_docs = new List<Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto>();
        Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.AccountsReceptionDto accountReceptionDto = null;
        // Read once before the transaction, so the fetch and the loop both follow the same
        // setting.
        var isEnableVerificationDocuments = GeneralParam.GetBoolean("Account", "DocumentExtendedSupport");

        using (Bralavia.Database.DB_TRX db_trx = new Bralavia.Database.DB_TRX())
        {
          if (isEnableVerificationDocuments)
          {
            // Scanned documents are fetched once and reused for every type in the list.
            var response = _customersController.CustomersBusinessLogic.GetScannedDocuments(AccountId, db_trx.SqlTransaction);

            if (response.Success)
            {
              list_docs = response.DataOut;
            }
            else
            {
              Log.Error("CardData PlayerTrackingData --> GetHolderNumberId() --> GetScannedDocuments operation was not successful.");
            }
          }

          foreach (Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE type in TypesId)
          {
            if (isEnableVerificationDocuments)
            {
              foreach (Bralavia.Customers.Application.BusinessLayer.Customers.Dtos.CustomerScannedDocumentDto doc in list_docs)
              {
                if (doc.DocumentTypeId == (int)type && !string.IsNullOrEmpty(doc.DocumentNumber))
                {
                  return doc.DocumentNumber;
                }
              }
            }
            else
            {
              // In legacy mode, customer data is fetched again for each type until one matches,
              // every call on the same transaction. Any failed fetch throws and stops the loop.
              var response = _customersController.CustomersBusinessLogic.GetCustomerData(AccountId, db_trx.SqlTransaction);

              if (!response.Success)
              {
                throw new InvalidOperationException("CardData --> GetHolderNumberId() --> GetCustomerData operation was not successful.");
              }
              else
              {
                accountReceptionDto = response.DataOut;
              }

              if (accountReceptionDto != null && accountReceptionDto.DocumentTypes != null && accountReceptionDto.DocumentTypes.ContainsKey((int)type) && !string.IsNullOrEmpty(accountReceptionDto.DocumentTypes[(int)type]))
              {
                return accountReceptionDto.DocumentTypes[(int)type];
              }
            }
          }
        }

        return "";
      }
    } // PlayerTrackingData

    #region ICloneable Members

    /// <summary>
    /// Builds a new CardData. Cancellable, NonRedeemableWonLock, PromotionToRedeemableAmount,
    /// SiteJackpotWinnerInfo, PlayerTracking, CurrentPlaySession, AccountBalance and CreditLineData
    /// are cloned, and the two promo dictionaries are copied. Other members, including TrackData
    /// and CustomerDocs, are assigned directly. Clone is called on each cloned member, so any of
    /// them being null makes this method throw.
    /// </summary>
    public Object Clone()
    {
      CardData _copy;

      _copy = new CardData();

      _copy.AccountId = this.AccountId;
      _copy.AccountType = this.AccountType;
      _copy.Blocked = this.Blocked;
      _copy.BlockReason = this.BlockReason;
      _copy.BlockDescription = this.BlockDescription;
      _copy.NotValidBefore = this.NotValidBefore;
      _copy.NotValidAfter = this.NotValidAfter;
      _copy.CurrentBalance = this.CurrentBalance;
      _copy.CardReplacementCount = this.CardReplacementCount;
      _copy.IsRecycled = this.IsRecycled;
      _copy.TrackData = this.TrackData;
      _copy.MaxDevolution = this.MaxDevolution;
      _copy.MaxDevolutionForChips = this.MaxDevolutionForChips;
      _copy.Nr1Withhold = this.Nr1Withhold;
      _copy.Deposit = this.Deposit;
      _copy.Cancellable = (CancellableData)this.Cancellable.Clone();
      _copy.CardPaid = this.CardPaid;
      _copy.WonLockExists = this.WonLockExists;
      _copy.NonRedeemableWonLock = (Currency)this.NonRedeemableWonLock.Clone();
      _copy.PromotionToRedeemableAllowed = this.PromotionToRedeemableAllowed;
      _copy.PromotionToRedeemableAmount = (Currency)PromotionToRedeemableAmount.Clone();
      // CopyDictionary gives the copy its own promo counts, so changing them does not touch the
      // source card.
      _copy.NumberOfPromosByCreditType = CopyDictionary(NumberOfPromosByCreditType);
      _copy.NumberOfCoverCouponByCreditType = CopyDictionary(NumberOfCoverCouponByCreditType);
      _copy.IsSiteJackpotWinner = this.IsSiteJackpotWinner;
      _copy.SiteJackpotWinnerInfo = (TYPE_SITE_JACKPOT_WINNER)this.SiteJackpotWinnerInfo.Clone();
      _copy.Timestamp = this.Timestamp;

      _copy.IsLoggedIn = this.IsLoggedIn;
      _copy.LoggedInTerminalId = this.LoggedInTerminalId;
      _copy.LoggedInTerminalName = this.LoggedInTerminalName;
      _copy.LoggedInTerminalProvider = this.LoggedInTerminalProvider;
      _copy.LoggedInTerminalType = this.LoggedInTerminalType;
      _copy.IsLocked = this.IsLocked;
      _copy.SiteId = this.SiteId;

      // PlayerTracking.Clone shares the scanned-document objects with its source, so the two cards
      // share them too.
      _copy.PlayerTracking = (CardData.PlayerTrackingData)this.PlayerTracking.Clone();
      _copy.CurrentPlaySession = (CardData.PlaySession)this.CurrentPlaySession.Clone();
      _copy.AccountBalance = MultiPromos.AccountBalance.Zero;
      _copy.PointsStatus = this.PointsStatus;
      _copy.IsVirtualCard = IsVirtualCard;

      _copy.AccountBalance = (MultiPromos.AccountBalance)this.AccountBalance.Clone();
      _copy.CreditLineData = this.CreditLineData.Clone();

      _copy.IsCardC2Go = this.IsCardC2Go;

      // Assigned directly, so both cards refer to the same CustomerDocs value.
      _copy.CustomerDocs = this.CustomerDocs;

      return _copy;
    }

    /// <summary>
    /// Builds a new dictionary with the same key/value pairs. A null argument throws when foreach
    /// enumerates it.
    /// </summary>
    private Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> CopyDictionary(Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> ToClone)
    {
      Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> Clon;

      Clon = new Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32>();

      foreach(KeyValuePair<ACCOUNT_PROMO_CREDIT_TYPE, Int32> key_value in ToClone)
      {
        Clon.Add(key_value.Key, key_value.Value);
      }

      return Clon;
    }
    #endregion

    #region Public Static Functions

    /// <summary>
    /// Returns the localized yes label for true and the no label for false, both read from
    /// resources.
    /// </summary>
    public static String GetBoolString(Boolean value)
    {
      String _temp_value;
      _temp_value = Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES");;
      if (!value)
      {
        _temp_value = Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO");
      }

      return _temp_value;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Gets the Account Name associated to the provided "CardData" object
    //          If none available, returns predetermined "Anonymous Account" name.
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:  
    //
    // NOTES:

    public String GetAccountName()
    {
      String _account_name;

      // A null PlayerTracking and an empty HolderName both fall back to the anonymous description
      // in the Cashier.Voucher general params.
      if (this.PlayerTracking != null && !String.IsNullOrEmpty(this.PlayerTracking.HolderName))
      {
        _account_name = this.PlayerTracking.HolderName;
      }
      else
      {
        _account_name = GeneralParam.GetString("Cashier.Voucher", "AnonymousAccount.Description");
      }

      return _account_name;
    } // GetAccountName

    //------------------------------------------------------------------------------
    // PURPOSE: Gets a concatenated string with the Account Id and the Account Name
    //          If no Account Id, the string returned is empty.
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:  
    //
    // NOTES:

    public String GetAccountDetailedName()
    {
      String _results = String.Empty;

      // Example: AccountId 1234 with no holder name gives "1234 - " followed by the anonymous
      // description. An AccountId of 0 or below gives an empty string.
      if (this.AccountId > 0)
      {
        _results = this.AccountId.ToString() + " - " + this.GetAccountName();
      }

      return _results;
    } // GetAccountDetailedName

    //------------------------------------------------------------------------------
    // PURPOSE: Check if any bit in the bitmask is set.
    //
    //  PARAMS:
    //      - INPUT:
    //           - Bitmask           
    //           ENUM:
    //           - MethodContact 
    //      - OUTPUT:
    //
    // RETURNS:  
    //      - Boolean:
    //          - True  - A bit of the bitmaks is enabled.    
    //          - False - None bit of the bitmask is enabled.  
    //
    // NOTES:
    public static bool IsMethodContactActived(Int32 CurrentBitmask, PREFERRED_METHOD_CONTACT MethodContact)
    {
      // GetHashCode on an Int32-backed enum yields its numeric value, so this test requires every
      // bit of MethodContact to be set in CurrentBitmask. Example: mask 5 with method 4 gives 4 ==
      // 4, true. Method 6 gives 4 != 6, false. A method value of 0 is always true.
      return (CurrentBitmask & MethodContact.GetHashCode()) == MethodContact.GetHashCode();
    }// IsMethodContactActived

    /// <summary>
    /// Looks up the dealer card-validation permission for the track data in a new DB_TRX and
    /// returns its ReadPermission. userId stays 0 unless the permission carries a UserId that
    /// parses as Int32. A missing permission returns false. SQL errors are logged as warnings and
    /// other exceptions through Log.Exception, and both cases return false instead of propagating.
    /// </summary>
    public static Boolean DB_UserCardValidateDealer(String trackData, out Int32 userId)
    {
      userId = 0;
      Boolean _result = false;
      ProfileFormDto permission;
      try
      {
        ProfileFormController profileFormController = new ProfileFormController(Log.GetLogger());

        using (DB_TRX _db_trx = new DB_TRX())
        {
          permission = profileFormController.ProfileFormBusinessLogic.FindPermissionUserCardValidateDealer(trackData, _db_trx.SqlTransaction);

          if (permission == null)
            return false;

          _result = permission.ReadPermission;
          if (permission.UserId.HasValue)
          {
            // TryParse sets userId to 0 when the id's text is not a valid Int32, such as a value
            // above Int32.MaxValue.
            Int32.TryParse(permission.UserId.ToString(), out userId);
          }
          return _result;
        }
      }
      catch (SqlException _sql_ex)
      {
        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number.ToString() + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    #endregion Public Static Functions
  }
}
