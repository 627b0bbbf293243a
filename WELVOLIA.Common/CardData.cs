/*
 * Holds the in-memory state of a player account card, and adds static helpers that work on
 * card-related data. The state covers balance, blocking, validity dates, login terminal, play
 * session, promotion counts and player tracking. Computed properties such as IsNew and
 * PromotionRemoveAllowed only read fields that callers fill beforehand, so their answers depend on
 * that loading. The static helpers look up country, occupation and state names through cached
 * tables or a countries controller. They also build and parse scanned-document names of the form
 * TypeDoc_Owner_GUID and ask the database for an account's latest play or gaming session.
 * GetPromotionsToBeCancelledDueToRedeem assembles one of three promotion queries, runs it inside
 * the caller's transaction and totals the returned balances by credit type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.CashDesk;
using Bralavia.Enums;
using Bralavia.Integration.Exped.Application;
using Bralavia.Drawings.Application.Records;
using Bralavia.Alarms.Application;
using Bralavia.Constants;
using Bralavia.Customers.Application.Models;
using Bralavia.Customers.Application.DataAccessLayer.Customers;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.CommonExtended.Alarms;
using Bralavia.Customers.Application.Controllers;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Customers.Application.DataAccessLayer.CustomerAccounts;
using Bralavia.Operations.Application.Controllers;
using Bralavia.Operations.Application.Controllers.Interfaces;

namespace WELVOLIA.Common
{
  [Serializable]
  public partial class CardData: ICloneable
  {
    #region Constants

    /// <summary>
    /// Fixed track-data markers; the virtual marker begins with the recycled marker, so a prefix
    /// test for "-RECYCLED-" also matches virtual cards.
    /// </summary>
    public const String RECYCLED_TRACK_DATA = "----------";
    public const String RECYCLED_FLAG_TRACK_DATA = "-RECYCLED-";
    public const String VIRTUAL_FLAG_TRACK_DATA = "-RECYCLED-VIRTUAL-";

    #endregion Constants

    #region Properties

    /// <summary>
    /// Zero means no account is attached yet; IsNew treats it that way.
    /// </summary>
    public long AccountId;
    public Boolean Blocked;
    public AccountBlockReason BlockReason;
    public String BlockDescription;
    public DateTime NotValidBefore;
    public DateTime NotValidAfter;
    public Currency CurrentBalance;
    public int CardReplacementCount;
    public Boolean IsRecycled;
    public Boolean HasRegisteredVisit;
    /// <summary>
    /// True only when there is no account id and CheckTrackdataSiteId accepts a track-data object
    /// carrying this card's SiteId.
    /// </summary>
    public Boolean IsNew
    {
      get
      {
        // A throwaway object is built with just SiteId set, so the check sees only this card's
        // site and nothing else from the card.
        var customerTrackData = new CardTrackData { SiteId = this.SiteId };

        return AccountId == 0 && CheckTrackdataSiteId(customerTrackData);
      }
    }
    public Boolean ContainNewAccount { get; set; }
    public AccountType AccountType { get; set; }
    public OperationType Operation;
    public Boolean IsCardC2Go;
    public String TrackData;
    public Currency MaxDevolution;
    public Currency MaxDevolutionForChips;
    public Currency Nr1Withhold;
    public Currency Deposit;
    public Boolean CardPaid;
    public Boolean WonLockExists;
    public Currency NonRedeemableWonLock;
    public String LockPercentage;

    public Boolean PromotionToRedeemableAllowed;
    public Currency PromotionToRedeemableAmount;

    public Currency LockBalance;
    public Boolean IsSiteJackpotWinner;
    public TYPE_SITE_JACKPOT_WINNER SiteJackpotWinnerInfo;
    public long Timestamp;

    /// <summary>
    /// True when more promotions than cover coupons exist for NR1 or NR2, when there are no NR
    /// promotions but non-redeemable balance remains, or when a won lock exists; e.g. 2 NR1 promos
    /// against 1 NR1 coupon gives true.
    /// </summary>
    public Boolean PromotionRemoveAllowed
    {
      get
      {
        int _numberOfPromosNR1;
        int _numberOfPromosNR2;
        int _numberOfCCNR1;
        int _numberOfCCNR2;

        // A credit type missing from a dictionary counts as zero, so empty dictionaries fall
        // through to the balance and won-lock tests.
        _numberOfPromosNR1 = 0;
        if (NumberOfPromosByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR1))
        {
          _numberOfPromosNR1 = NumberOfPromosByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR1];
        }

        _numberOfPromosNR2 = 0;
        if (NumberOfPromosByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR2))
        {
          _numberOfPromosNR2 = NumberOfPromosByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR2];
        }

        _numberOfCCNR1 = 0;
        if (NumberOfCoverCouponByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR1))
        {
          _numberOfCCNR1 = NumberOfCoverCouponByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR1];
        }

        _numberOfCCNR2 = 0;
        if (NumberOfCoverCouponByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR2))
        {
          _numberOfCCNR2 = NumberOfCoverCouponByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR2];
        }

        // With 0 NR1 and 0 NR2 promos, 0 coupons and TotalNotRedeemable 10, only the third test
        // holds and the result is true; with that balance at 0 and no won lock it is false.
        return (_numberOfPromosNR1 > _numberOfCCNR1)
            || (_numberOfPromosNR2 > _numberOfCCNR2)
            || (_numberOfPromosNR1 == 0 && _numberOfPromosNR2 == 0 && AccountBalance.TotalNotRedeemable > 0)
            || WonLockExists; //If the account has any NR balance to withhold or discount, return true.
      }
    }

    /// <summary>
    /// Constant; no card state is consulted.
    /// </summary>
    public Boolean CanAddCredit { get { return true; } }

    /// <summary>
    /// Any result from Accounts.CanTransferCredit other than TRANSFER_CREDIT_OK yields false.
    /// </summary>
    public Boolean CanTransferCredit { get { return Accounts.CanTransferCredit(this) == TRANSFER_CREDIT_RESULT.TRANSFER_CREDIT_OK; } }

    /// <summary>
    /// Get Country of player related from PlayerTracking if is valid.
    /// If not found return 0
    /// </summary>
    public Int32 GetRelatedPlayerCountry
    {
      get
      {
        CardData.PlayerTrackingData _player_tracking;

        // PlayerTracking is created by its field initializer, so it is null here only if a caller
        // has replaced it with null.
        _player_tracking = this.PlayerTracking;
        if (_player_tracking != null)
        {
          return _player_tracking.HolderAddressCountry;
        }

        return 0;
      }
    }

    public bool HasAccountDocuments { get; set; }

    public List<CustomerScannedDocumentDto> DocumentsOfUser { get; set; }

    public bool HasBeneficiaryDocuments { get; set; }

    public DocumentList DocumentsOfBeneficiary { get; set; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Field initializers run before this body, so PlayerTracking already exists when its two flags
    /// are set. MinCashableCents is read from the Cashier general parameter, which replaces its
    /// Int64.MinValue initial value.
    /// </summary>
    public CardData()
    {
      MinCashableCents = GeneralParam.GetInt64("Cashier", "MinCashableCents");
      PlayerTracking.HolderHasBeneficiary = false;
      PlayerTracking.ShowCommentsOnCashier = false;
      ContainNewAccount = false;
    }

    #endregion Constructors

    #region Members

    /// <summary>
    /// Both dictionaries start empty and map a promo credit type to a count; PromotionRemoveAllowed
    /// compares their NR1 and NR2 entries.
    /// </summary>
    public CancellableData Cancellable = new CancellableData();
    public Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> NumberOfPromosByCreditType = new Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32>();
    public Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> NumberOfCoverCouponByCreditType = new Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32>();

    public PlayerTrackingData PlayerTracking = new PlayerTrackingData();

    public PlaySession CurrentPlaySession = new PlaySession();

    /// <summary>
    /// Set by the constructor from the general parameter Cashier / MinCashableCents.
    /// </summary>
    long MinCashableCents = Int64.MinValue;

    public Boolean IsLoggedIn;
    public Int32 LoggedInTerminalId;
    public String LoggedInTerminalName;
    public String LoggedInTerminalProvider;
    public TerminalTypes LoggedInTerminalType;
    public Boolean IsLocked;
    public Int32 SiteId;

    public ACCOUNT_POINTS_STATUS PointsStatus;

    //Virtual Terminals.
    public bool IsVirtualCard;

    //C2GO Cashless Mode properties
    public bool IsActiveC2GO;
    public String LastC2GOTrackNumber;
    public bool IsNeedGenerateTrackNumber;

    /// <summary>
    /// Starts as the zero balance; PromotionRemoveAllowed reads its TotalNotRedeemable.
    /// </summary>
    public MultiPromos.AccountBalance AccountBalance = MultiPromos.AccountBalance.Zero;
    public CreditLines.CreditLine CreditLineData = new CreditLines.CreditLine();
    public WELVOLIA.CommonA.DocumentList CustomerDocs = new WELVOLIA.CommonA.DocumentList();

    #endregion Members

    /// <summary>
    /// Each read of these properties constructs a new controller with the current logger; no
    /// instance is kept between calls.
    /// </summary>
    private static ICustomersController _customersController { get { return new CustomersController(Log.GetLogger()); } }

    private static ICustomerAccountsController _customerAccountsController { get { return new CustomerAccountsController(Log.GetLogger()); } }
    private static ICountriesController _countriesController { get { return new CountriesController(Log.GetLogger()); } }

    private static IAccountMovementsController _accountMovementsController { get { return new AccountMovementsController(Log.GetLogger()); } }

    #region Methods

    /// <summary>
    /// Delegates the masking of TrackData to the shared Misc helper.
    /// </summary>
    public String VisibleTrackdata()
    {
      return WELVOLIA.CommonA.Misc.VisibleTrackdata(TrackData);
    }

    /// <summary>
    /// Parse Document name and get the Owner and TypeDoc
    /// </summary>
    /// <param name="DocName"></param>
    /// <param name="Owner"></param>
    /// <param name="TypeDoc"></param>
    /// <returns></returns>
    public static Boolean GetInfoDocName(String DocName, out ACCOUNT_SCANNED_OWNER Owner, out String TypeDoc)
    {
      // The outs are set before the try, so every early return and every caught error leaves Owner
      // 0 and TypeDoc empty, unless the split has already run.
      Owner = 0;
      TypeDoc = "";
      try
      {
        if (String.IsNullOrEmpty(DocName))
        {
          return false;
        }
        String[] _column_name;
        // For "005_1_ab12" the split gives TypeDoc "005" and Owner 1. A name without '_' throws on
        // index 1, and the catch returns false; TypeDoc then keeps the whole name.
        _column_name = DocName.Split(new char[] { '_' });  // TypeDoc_Owner_GUID
        TypeDoc = _column_name[0];
        // A non-numeric second segment makes Convert.ToInt32 throw; the catch logs it and false is
        // returned.
        Owner = (ACCOUNT_SCANNED_OWNER)Convert.ToInt32(_column_name[1]);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Message("CardData.GetInfoNameDoc Error:" + _ex.Message);
      }

      return false;
    }

    public static Boolean GetInfoDocName(String DocName, out ACCOUNT_SCANNED_OWNER Owner)
    {
      // Overload that needs only the owner; the type part is parsed and discarded.
      String _type_doc;
      return GetInfoDocName(DocName, out Owner, out _type_doc);
    }
    public static Boolean GetInfoDocName(String DocName, out String TypeDoc)
    {
      // Overload that needs only the type; the owner part is parsed and discarded.
      ACCOUNT_SCANNED_OWNER _owner;
      return GetInfoDocName(DocName, out _owner, out TypeDoc);
    }

    public static Boolean GenerateDocName(ACCOUNT_SCANNED_OWNER Owner, String TypeDoc, out String Name)
    {
      // Builds TypeDoc_Owner_GUID, which the GetInfoDocName overloads split back apart. The GUID
      // makes every call produce a new name, even for identical inputs.
      try
      {
        // PadLeft only lengthens the type: "5" becomes "005", while "1001" stays as is. A null
        // TypeDoc throws; the catch then returns false with an empty Name.
        Name = String.Format("{0}_{1}_{2}", TypeDoc.PadLeft(3, '0'), (Int32)Owner, Guid.NewGuid().ToString("N"));
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      Name = "";
      return false;
    }

    /// <summary>
    /// Gets Country name of customer's country.
    /// </summary>
    /// <param name="CountryId">customer's country Id.</param>
    /// <returns></returns>
    public static String CountriesString(Int32 CountryId)
    {
      // All four country helpers go through GetCountryInfoDto, so an unsuccessful lookup reaches
      // the caller as InvalidOperationException rather than a null or empty name.
      return GetCountryInfoDto(CountryId).Name;
    }
    
    /// <summary>
    /// Gets Iso2 Country of customer's country.
    /// </summary>
    /// <param name="CountryId">customer's country Id.</param>
    /// <returns></returns>
    public static String CountriesStringIso2(Int32 CountryId)
    {
      return GetCountryInfoDto(CountryId).Iso2;
    }

    /// <summary>
    /// Gets adjective of a customer's nationality.
    /// </summary>
    /// <param name="CountryId"></param>
    /// <returns></returns>
    public static String NationalitiesString(Int32 CountryId)
    {
      return GetCountryInfoDto(CountryId).Adjective;
    }

    public static String Iso2String (Int32 CountryId)
    {
      // Same lookup and field as CountriesStringIso2.
      return GetCountryInfoDto(CountryId).Iso2;
    }

    private static Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos.CountryInfoDto GetCountryInfoDto(int countryId)
    {
      // A fresh controller is created for this call by the _countriesController property.
      var response = _countriesController.CountriesBusinessLogic.GetCountryInfoCache(countryId);
      // Failure is signalled by the response flag, not by an exception, so it is checked here and
      // turned into an exception.
      if (!response.Success)
      {
        throw new InvalidOperationException("CardData_new --> GetCountryInfoDto() --> GetCountryInfoCache() operation was not successful.");
      }

      return response.DataOut;
    }

    public static String OccupationsDescriptionString(Int32 OccupationId)
    {
      // Same lookup as OccupationsCodeString; this method returns the first out value and that one
      // returns the second.
      String _dummy_1;
      String _dummy_2;
      Occupations.GetOccupationInfo(OccupationId, out _dummy_1, out _dummy_2);

      return _dummy_1;
    } // OccupationsDescriptionString

    public static String OccupationsDescriptionStringByCode(String Code)
    {
      // The lookup by code fills a name and an integer; only the name is returned.
      String _dummy_1;
      Int32 _dummy_2;
      Occupations.GetOccupationInfoByCode(Code, out _dummy_1, out _dummy_2);

      return _dummy_1;
    } // OccupationsDescriptionStringByCode

    public static String OccupationsCodeString(Int32 OccupationId)
    {
      String _dummy_1;
      String _dummy_2;
      Occupations.GetOccupationInfo(OccupationId, out _dummy_1, out _dummy_2);

      return _dummy_2;
    } // OccupationsCodeString

    public static String FedEntitiesString(Int32 StateId)
    {
      // Passing null as the ISO code leaves the country unspecified for States.StateName.
      return States.StateName(StateId, null);
    }

    public static String FedEntitiesString(Int32 StateId, String CountryISO)
    {
      return States.StateName(StateId, CountryISO);
    }


    /// <summary>
    /// CountriesList
    /// </summary>
    /// <returns></returns>
    public static DataTable GetCountriesList()
    {
      // Returns the result of Countries.CloneTable directly; GetNationalitiesList edits the table
      // from its own separate call.
      return Countries.CloneTable();
    } // GetCountriesList

    public static DataTable GetNationalitiesList(Boolean removeIso = true)
    {
      DataTable dt;

      // Both column edits are guarded by Contains, so a table lacking either column is returned
      // without that change.
      dt = Countries.CloneTable();

      if (removeIso)
      {
        if (dt.Columns.Contains("CO_ISO2"))
        {
          dt.Columns.Remove("CO_ISO2");
        }
      }

      if (dt.Columns.Contains("CO_NAME"))
      {
        // Renaming keeps the column's values, so CO_ADJECTIVE holds whatever CO_NAME held.
        dt.Columns["CO_NAME"].ColumnName = "CO_ADJECTIVE";
      }

      return dt;
    } // GetNationalitiesList

    public static DataTable GetOccupationsList()
    {
      DataTable _dt;

      // The code column is dropped and disabled occupations are removed before the table is
      // returned.
      _dt = Occupations.CloneTable();

      //Remove the OC_CODE column, only for fill the list
      if (_dt.Columns.Contains("OC_CODE"))
      {
        _dt.Columns.Remove("OC_CODE");
      }

      //Remove all occupations nor enabled
      if (_dt.Rows.Count >= 0)
      {
        // Select returns an array of rows, so removing rows from the table while looping over that
        // array does not disturb the enumeration.
        foreach (DataRow _row in _dt.Select("OC_ENABLED = FALSE"))
        {
          _dt.Rows.Remove(_row);
        }
      }

      return _dt;
    } // GetOccupationsList

    public Int64 GetCurrentOrLastPlaySessionId()
    {
      // An id above zero means a session is loaded in memory; otherwise the database is asked, and
      // the answer is -1 when the account has no bingo play session.
      if (CurrentPlaySession.PlaySessionId > 0)
      {
        return CurrentPlaySession.PlaySessionId;
      }

      return CardData.DB_GetLastPlaysessionId(AccountId);
    }

    public void GetCurrentOrLastGameSessionId(ref Int64 SessionId, ref Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE Origin)
    {
      // The ref values are changed only when the query finds a row whose first column is not null;
      // otherwise the caller's values stay.
      CardData.DB_GetLastGameSessionId(AccountId, ref SessionId, ref Origin);
    }

    public static void DB_GetLastGameSessionId(Int64 AccountID, ref Int64 SessionId, ref Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE Origin)
    {
      // Merges gaming-table sessions and bingo play sessions, tagging each with its draw-offer
      // source. The merged set is sorted newest-finished first and only the top row is taken.
      // UNION also removes exact duplicate rows.
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT TOP 1 X.SESSION_ID, X.ORIGIN FROM         ");
        _sb.AppendLine("  ( SELECT GTPS_PLAY_SESSION_ID  AS SESSION_ID,   ");
        _sb.AppendLine("           GTPS_FINISHED as DATE_FINISHED,        ");
        _sb.AppendLine("           @pGamingTable as ORIGIN                ");
        _sb.AppendLine("    FROM GT_PLAY_SESSIONS                         ");
        _sb.AppendLine("    WHERE GTPS_ACCOUNT_ID = @pAccountId           ");
        _sb.AppendLine("  UNION                                           ");
        _sb.AppendLine("    SELECT   PS_PLAY_SESSION_ID AS SESSION_ID,    ");
        _sb.AppendLine(" \t\t        PS_FINISHED as DATE_FINISHED,        ");
        _sb.AppendLine("             @pEGM as ORIGIN                      ");
        _sb.AppendLine("    FROM PLAY_SESSIONS                            ");
        _sb.AppendLine("    WHERE PS_TYPE = @pPlaySessionType             ");
        _sb.AppendLine("      AND PS_ACCOUNT_ID = @pAccountId              ");
        _sb.AppendLine("   ) AS X                                         ");
        // In SQL Server, NULLs sort last under DESC, so an unfinished session is chosen only when
        // no finished one exists.
        _sb.AppendLine("  ORDER BY X.DATE_FINISHED DESC                   ");

        using (SqlConnection _sql_conn = WGDB.Connection())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_conn))
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountID;
            _sql_cmd.Parameters.Add("@pPlaySessionType", SqlDbType.Int).Value = PlaySessionType.BINGO;
            _sql_cmd.Parameters.Add("@pEGM", SqlDbType.Int).Value = (Int32)Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.EGM;
            _sql_cmd.Parameters.Add("@pGamingTable", SqlDbType.Int).Value = (Int32)Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE.GAMING_TABLE;
            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              if (_reader.Read())
              {
                // Only the session id column is tested for DBNull; the origin always comes from
                // one of the two integer parameters.
                if (!_reader.IsDBNull(0))
                {
                  SessionId = (Int64)_reader["SESSION_ID"];
                  // The origin is unboxed as Int32 first, matching the integer parameter it came
                  // from, and then cast to the enum.
                  Origin = (Bralavia.Constants.Legacy.Draws.DRAW_OFFER_SOURCE)(Int32)_reader["ORIGIN"];
                }
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Errors are logged and swallowed, leaving SessionId and Origin as the caller passed them.
        Log.Exception(_ex);
      }
    }

    public Int64 GetCurrentOrLastGamingSessionId()
    {
      // There is no in-memory shortcut here; the database is always queried.
      return CardData.DB_GetLastGamingSessionId(AccountId);
    }

    public static Int64 DB_GetLastGamingSessionId(Int64 AccountID)
    {
      // Takes the highest gaming-table session id for the account. ExecuteScalar returns null when
      // there is no row, which becomes -1. There is no catch, so database errors reach the caller.
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("      SELECT   TOP 1                                                    ");
      _sb.AppendLine("               GTPS_PLAY_SESSION_ID                                     ");
      _sb.AppendLine("        FROM   GT_PLAY_SESSIONS                                         ");
      _sb.AppendLine("       WHERE   GTPS_ACCOUNT_ID = @AccountId                             ");
      _sb.AppendLine("    ORDER BY   GTPS_PLAY_SESSION_ID  DESC                               ");

      using (SqlConnection _sql_conn = WGDB.Connection())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_conn))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountID;
          {
            Object _obj;
            Int64 _last_session;

            _obj = _sql_cmd.ExecuteScalar();
            _last_session = _obj == null ? -1 : (Int64)_obj;

            return _last_session;
          }
        }
      }
    }

    public static Int64 DB_GetLastPlaysessionId(Int64 AccountID)
    {
      // Same pattern as DB_GetLastGamingSessionId, but over bingo-type play sessions; -1 when none
      // exists, and errors are not caught.
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("      SELECT   TOP 1                                                    ");
      _sb.AppendLine("               PS_PLAY_SESSION_ID                                       ");
      // The hint makes SQL Server use the account/finished index for this lookup.
      _sb.AppendLine("        FROM   PLAY_SESSIONS  WITH(INDEX(IX_PS_ACCOUNT_ID_FINISHED))    ");
      _sb.AppendLine("       WHERE   PS_TYPE = @pPlaySessionType                              ");
      _sb.AppendLine("         AND   PS_ACCOUNT_ID = @AccountId                               ");
      _sb.AppendLine("    ORDER BY   PS_PLAY_SESSION_ID  DESC                                 ");

      using (SqlConnection _sql_conn = WGDB.Connection())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_conn))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountID;
          _sql_cmd.Parameters.Add("@pPlaySessionType", SqlDbType.Int).Value = PlaySessionType.BINGO;
          {
            Object _obj;
            Int64 _last_session;

            _obj = _sql_cmd.ExecuteScalar();
            _last_session = _obj == null ? -1 : (Int64)_obj;

            return _last_session;
          }
        }
      }
    }

    /// <summary>
    /// Get list of Fed States.
    /// </summary>
    /// <returns></returns>
    public static DataTable GetFedStatesList()
    {
      return States.CloneTable();
    }

    /// <summary>
    /// Check the promotions to be cancelled that using the OperationId that check in FlagId
    /// otherwise check all promotions that have redeemable balance.
    /// </summary>
    /// <param name="FlagOpId"></param>
    /// <param name="LostBalance"></param>
    /// <param name="Promotions"></param>
    /// <returns></returns>
    public static Boolean GetPromotionsToBeCancelledDueToRedeem(long AccountId, int FlagOpId, List<CancellableOperation> CancelOperationList
                                                                , bool CancelAll, Boolean UndoOperation, out MultiPromos.PromoBalance LostBalance, out DataTable Promotions
                                                                , SqlTransaction Trx, bool BuffetKeepPromotions = false)
    {
      // The outs are set first, so the early return and every failure path yield an empty table
      // and a zero lost balance.
      Promotions = new DataTable();
      LostBalance = MultiPromos.PromoBalance.Zero;

      // If WhitBuffetKeepPromotions Promotions doesn't exist because it is kept 
      if (BuffetKeepPromotions)
      {
        // When promotions are kept, nothing is queried and success is reported with zero lost
        // balance.
        return true;
      }

      try
      {
        String Sql;
        StringBuilder _from;
        StringBuilder _sql_inner;
        StringBuilder _sql_inner_operations;
        ACCOUNT_PROMO_CREDIT_TYPE _cr_type;
        decimal _promo_balance;
        String _operations_filter;
        const String PROMOGAME_TYPE = "PROMOGAME_TYPE";
        String _promogame_SelectPart = "        , ISNULL(PG_TYPE, -1)  AS " + PROMOGAME_TYPE + "  ";
        const String POINTS_TO_CREDITS = "IS_GIFT";
        String _gift_part = "        , ISNULL(PM_POINTS_TO_CREDITS_ID, 0) AS " + POINTS_TO_CREDITS + "\t";
        String _index;
        String _index_operations;

        // The shared SELECT part: ACP_BALANCE and ACP_CREDIT_TYPE must stay at positions 2 and 3,
        // because the totals loop reads them by index.
        _from = new StringBuilder();
        _from.AppendLine(" SELECT   ACP_UNIQUE_ID                            ");
        _from.AppendLine("        , ACP_ACCOUNT_ID                           ");
        _from.AppendLine("        , ACP_BALANCE                              ");
        _from.AppendLine("        , ACP_CREDIT_TYPE                          ");
        _from.AppendLine("        , ACP_PROMO_NAME                           ");
        _from.AppendLine("        , ACP_PROMO_TYPE                           ");
        _from.AppendLine("        , ACP_PROMO_ID                             ");
        _from.AppendLine("        , ACP_ACTIVATION                           ");
        _from.AppendLine("        , ACP_PRIZE_TYPE                           ");
        _from.AppendLine("        , ACP_PRIZE_GROSS                          ");
        _from.AppendLine("        , ACP_PRIZE_TAX1                           ");
        _from.AppendLine("        , ACP_PRIZE_TAX2                           ");
        _from.AppendLine("        , ACP_PRIZE_TAX3                           ");
        _from.AppendLine("        , ACP_PLAYED                               ");
        // With promo games disabled, these append empty lines, so neither extra column appears and
        // the joins below are skipped as well.
        _from.AppendLine(WELVOLIA.CommonA.Misc.IsPromoGamesEnabled() ? _promogame_SelectPart : string.Empty);
        _from.AppendLine(WELVOLIA.CommonA.Misc.IsPromoGamesEnabled() ? _gift_part : string.Empty);
        // @pIndex is a text placeholder replaced with an index name before execution, because SQL
        // Server does not accept a parameter inside an index hint.
        _from.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH (INDEX(@pIndex)) ");
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
        {
          _from.AppendLine("  INNER JOIN PROMOTIONS ON PM_PROMOTION_ID = ACP_PROMO_ID   ");
          _from.AppendLine("  LEFT JOIN PROMOGAMES ON PM_PROMOGAME_ID = PG_ID           ");
        }

        // It's faster to query without ACP_STATUS, because there is an index (IX_acp_account_status) that 
        // uses ACP_ACCOUNT_ID.
        _index = "IX_acp_account_status";
        // Index hint used by the operation-based query.
        _index_operations = "IX_acp_operation_id";

        // Account-based query: live promotions of the account holding NR1, NR2 or fun credits.
        _sql_inner = new StringBuilder();
        _sql_inner.AppendLine("  WHERE   ACP_ACCOUNT_ID   =  @pAccountId    ");
        _sql_inner.AppendLine("    AND   ACP_STATUS      IN (@pStatusActive, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought)  ");
        _sql_inner.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2, @pFunCredit)  ");
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
        {
          // With promo games on, PlayRewards and gift promotions also match in redeemed status,
          // PlayCash promotions need no gift link, and promotions without a promogame have a
          // negative type.
          _sql_inner.AppendLine(String.Format("     AND   (((ISNULL(PG_TYPE, -1) = {0}  OR ISNULL(PM_POINTS_TO_CREDITS_ID, 0) > 0) AND ACP_STATUS IN (@pStatusActive, @pStatusRedeemed)) -- PlayRewards",
                                              (int)PromogameType.TYPE_PR));
          _sql_inner.AppendLine(String.Format("          OR (ISNULL(PG_TYPE, -1) = {0} AND ISNULL(PM_POINTS_TO_CREDITS_ID, 0) = 0)                                                       -- PlayCash",
                                              (int)PromogameType.TYPE_PC));
          _sql_inner.AppendLine("          OR  ISNULL(PG_TYPE, -1) < 0 \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t          )                                                     -- Without Promogame");
        }
        if (!CancelAll)
        {
          // ACP_CASH_IN
          // By the same reason, all the non-restricted credits associated to a promotion (theretically promotional credits) 
          // will have a ACP_CASH_IN = 0, so all of them will be excluded from the redeem process.
          _sql_inner.AppendLine("    AND   ACP_CASH_IN    > 0 ");
        }

        // Operation-based query: promotions that do not apply tax, each credit type limited to its
        // own set of statuses.
        _sql_inner_operations = new StringBuilder();
        // @pOpId is filled in later as literal ids; without a cancel list, no operation filter is
        // written at all.
        if (CancelOperationList != null && CancelOperationList.Count > 0)
        {
          _sql_inner_operations.AppendLine("  WHERE ( ACP_OPERATION_ID IN ( @pOpId )                                                                         ");
          _sql_inner_operations.AppendLine("          AND (      ACP_PROMO_ID    NOT IN (SELECT pm_promotion_id FROM promotions WHERE  (pm_apply_tax = 1)) ) ");
        }
        else
        {
          _sql_inner_operations.AppendLine(" WHERE ((      ACP_PROMO_ID    NOT IN (SELECT pm_promotion_id FROM promotions WHERE  (pm_apply_tax = 1)) )     ");
        }
        _sql_inner_operations.AppendLine("          AND (    ( ACP_CREDIT_TYPE  =  @pRE          AND ACP_STATUS IN (@pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sql_inner_operations.AppendLine("               OR  ( ACP_CREDIT_TYPE  =  @pREinKind    AND ACP_STATUS IN (@pStatusActive  , @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sql_inner_operations.AppendLine("               OR  ( ACP_CREDIT_TYPE IN (@pNR1, @pNR2) AND ACP_STATUS IN (@pStatusActive  , @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sql_inner_operations.AppendLine("               OR  ( ACP_CREDIT_TYPE  =  @pPoints      AND ACP_STATUS IN (@pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sql_inner_operations.AppendLine("               OR  ( ACP_CREDIT_TYPE  =  @pFunCredit   AND ACP_STATUS  = @pStatusActive                                                                 ) ");
        // In TITO mode an undo also picks up promotions already cancelled by the player.
        if ((TITO.Utils.IsTitoMode()) && UndoOperation)
        {
          // When PromotionCancelDueToRedeemFlagActive it's true otherwise RECONILIATION DON'T WORK
          _sql_inner_operations.AppendLine("             OR  ( ACP_CREDIT_TYPE  IN  (@pRE, @pREinKind, @pNR1, @pNR2, @pPoints)        ");
          _sql_inner_operations.AppendLine("                  AND ACP_STATUS    IN ( @pStatusCancelledByPlayer )                    ) ");
        }
        _sql_inner_operations.AppendLine("              )                                                                                                  ");
        _sql_inner_operations.AppendLine("        )                                                                                                        ");

        // Outside an undo, only promotions with a positive cash-in are included.
        if (!UndoOperation)
        {
          // ACP_CASH_IN
          // By the same reason, all the non-restricted credits associated to a promotion (theretically promotional credits) 
          // will have a ACP_CASH_IN = 0, so all of them will be excluded from the redeem process.
          _sql_inner_operations.AppendLine("    AND   ACP_CASH_IN    > 0 ");
        }

        // FlagOpId 0 runs only the account query, a positive value only the operation query, and a
        // negative value both joined by UNION.
        if (FlagOpId == 0)
        {
          Sql = _from.ToString() + _sql_inner.ToString();
          Sql = Sql.Replace("@pIndex", _index);
        }
        else
        {
          if (CancelOperationList != null && CancelOperationList.Count > 0)
          {
            List<String> opId = new List<String>();
            // Operation ids become a comma list; ids 10 and 12 give "IN ( 10,12 )".
            opId.AddRange(CancelOperationList.ConvertAll<String>(delegate (CancellableOperation _x) { return _x.OperationId.ToString(); }));

            _sql_inner_operations = _sql_inner_operations.Replace("@pOpId", String.Join(",", opId.ToArray()));
          }

          if (FlagOpId > 0)
          {
            Sql = _from.ToString() + _sql_inner_operations.ToString();
            Sql = Sql.Replace("@pIndex", _index_operations);
          }
          else
          {
            // Replace changes every match, so the first replacement sets _index in the account
            // half before the operation half is appended with its own @pIndex, which the second
            // replacement then sets to _index_operations.
            Sql = _from.ToString() + _sql_inner.ToString();
            Sql = Sql.Replace("@pIndex", _index);
            Sql = Sql + "  UNION" + Environment.NewLine;
            Sql = Sql + _from.ToString() + _sql_inner_operations.ToString();
            Sql = Sql.Replace("@pIndex", _index_operations);
          }
        }
        // The command runs on the caller's transaction and its connection; a null Trx throws, and
        // the catch below returns false.
        using (SqlCommand _cmd = new SqlCommand(Sql.ToString(), Trx.Connection, Trx))
        {
          // All parameters are supplied whatever query shape was built; SQL Server ignores the
          // ones the text does not reference.
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _cmd.Parameters.Add("@pRE", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.RE;
          _cmd.Parameters.Add("@pREinKind", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.RE_IN_KIND;
          _cmd.Parameters.Add("@pFunCredit", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.FUN;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.REDEEMED;
          _cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          _cmd.Parameters.Add("@pStatusBought", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.BOUGHT;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = WELVOLIA.Common.ACCOUNT_PROMO_STATUS.CANCELED_BY_PLAYER;
          _cmd.Parameters.Add("@pPoints", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.POINT;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _da.Fill(Promotions);
          }

        }

        // Fill totals
        foreach (DataRow _row in Promotions.Rows)
        {
          // Column 2 is ACP_BALANCE and column 3 is ACP_CREDIT_TYPE, per the SELECT order above.
          _promo_balance = (decimal)_row[2];
          _cr_type = (ACCOUNT_PROMO_CREDIT_TYPE)_row[3];
          // Rows of NR1 50, NR2 20, RE 30 and POINT 100 give PromoNotRedeemable 70,
          // PromoRedeemable 30 and Points 100; other credit types add nothing.
          switch (_cr_type)
          {
            case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
            case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
              LostBalance.Balance.PromoNotRedeemable += _promo_balance;
              break;

            case ACCOUNT_PROMO_CREDIT_TYPE.RE:
              LostBalance.Balance.PromoRedeemable += _promo_balance;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.RE_IN_KIND:
              LostBalance.Balance.PromoRedeemable += _promo_balance;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
              LostBalance.Points += _promo_balance;
              break;

            case ACCOUNT_PROMO_CREDIT_TYPE.FUN:
              LostBalance.FunCredits += _promo_balance;
              break;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any error is logged and false is returned; Promotions may already hold rows loaded
        // before the failure.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Extracts the Data from the Document field in T_PlayerTracking and 
    /// generates a list of CustomerDocuments
    /// </summary>
    /// <param name="ptData"></param>
    /// <returns></returns>
    public IEnumerable<CustomerScannedDocumentDto> DocumentListToCustomerScannedDocument(PlayerTrackingData ptData)
    {
      // Each holder scanned document becomes one DTO with the account id, the Account owner type,
      // its content as Image and its name as DocumentNumber.
      var documentsOfUsers = new List<CustomerScannedDocumentDto>();

      foreach (IDocument item in ptData.HolderScannedDocs)
      {
        documentsOfUsers.Add(new CustomerScannedDocumentDto() {
          CustomerId = ptData.AccountId,
          DocumentTypeId = (Int32)CustomerScannedOwner.Account,
          Image = item.Content,
          DocumentNumber = item.Name
        });
      }

      return documentsOfUsers;
    }

    public WELVOLIA.CommonA.DocumentList CustomerScannedDocumentToDocumentList(IList<CustomerScannedDocumentDto> documentsOfUsers)
    {
      // The reverse mapping: every DTO gets a newly generated Holder name, so names never match
      // earlier ones, even for the same document.
      var documents = new WELVOLIA.CommonA.DocumentList();
      foreach (CustomerScannedDocumentDto customerDocument in documentsOfUsers)
      {
        var tDoc = "";
        // The result of GenerateDocName is not checked; if it fails, tDoc is empty. The type id is
        // the TypeDoc, so type 5 gives "005_..." and 1001 gives "1001_...".
        GenerateDocName(ACCOUNT_SCANNED_OWNER.Holder, customerDocument.DocumentTypeId.ToString(), out tDoc);
        // Type 1001 takes its bytes from Pdf; every other type uses Image.
        if (customerDocument.DocumentTypeId == 1001)
        {
          documents.Add(new WELVOLIA.CommonA.ReadOnlyDocument(tDoc, customerDocument.Pdf));
        }
        else
        {
          documents.Add(new WELVOLIA.CommonA.ReadOnlyDocument(tDoc, customerDocument.Image));
        }

      }
      return documents;
    }
    #endregion Methods
  }
}
