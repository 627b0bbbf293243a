/*
 * Holds one player account's card state in memory: balance, blocking, validity window, track data,
 * player tracking, play session, credit line and documents. It also supplies static helpers that
 * the cashier code uses around that state. Instance members derive permissions such as promotion
 * removal and credit transfer from the fields, and build voucher text lines from PlayerTracking
 * and the track data. Static helpers turn ids into localized strings or lookup tables, build and
 * parse scanned-document file names, and read card price settings from general parameters. Two
 * database methods run inside a caller-supplied SqlTransaction and leave commit or rollback to the
 * caller, while the last-play-session lookup opens its own connection.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;
using System.Resources;
using WELVOLIA.Common.CreditLines;
using WELVOLIA.Common.Entrances.Entities;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Marked serializable, so every instance field below, including the dictionaries and nested
  /// objects, is part of the serialized form; any new field needs a serializable type as well.
  /// </summary>
  [Serializable]
  public class CardData : ICloneable
  {
    #region Constants

    /// <summary>
    /// Fixed track-data markers. VIRTUAL_FLAG_TRACK_DATA starts with the same text as
    /// RECYCLED_FLAG_TRACK_DATA, so a prefix test for the recycled flag would also match the
    /// virtual one.
    /// </summary>
    public const String RECYCLED_TRACK_DATA      = "----------";
    public const String RECYCLED_FLAG_TRACK_DATA = "-RECYCLED-";
    public const String VIRTUAL_FLAG_TRACK_DATA = "-RECYCLED-VIRTUAL-";
    #endregion

    #region Class Attributes

    /// <summary>
    /// Zero is the value IsNew checks for, together with the site-id test.
    /// </summary>
    public Int64                    AccountId                        = 0;
    public Boolean                  Blocked                          = false;
    public AccountBlockReason       BlockReason                      = AccountBlockReason.NONE;
    public String                   BlockDescription                 = null;
    /// <summary>
    /// The default validity window starts at Misc.TodayOpening() when the object is constructed and
    /// ends exactly one year later; each field calls Misc.TodayOpening separately.
    /// </summary>
    public DateTime                 NotValidBefore                   = Misc.TodayOpening ();
    public DateTime                 NotValidAfter                    = Misc.TodayOpening ().AddYears (1);
    public Currency                 CurrentBalance                   = 0;
    public Int32                    CardReplacementCount             = 0;
    public Boolean                  IsRecycled                       = false;
    public Boolean                  IsCardC2Go                       = false;
    public String                   TrackData                        = "";
    public Currency                 MaxDevolution                    = 0;
    public Currency                 MaxDevolutionForChips            = 0;
    public Currency                 Nr1Withhold                      = 0;
    public Currency                 Deposit                          = 0;
    public Boolean                  CardPaid                         = false;

    public Boolean                  WonLockExists                    = false;
    public Currency                 NonRedeemableWonLock             = 0;
    public Boolean                  PromotionToRedeemableAllowed     = false;
    public Currency                 PromotionToRedeemableAmount      = 0;

    public Boolean                           IsSiteJackpotWinner     = false;
    public TYPE_SITE_JACKPOT_WINNER          SiteJackpotWinnerInfo;

    public CancellableData          Cancellable                      = new CancellableData();
    /// <summary>
    /// Counts per promo credit type, read by PromotionRemoveAllowed; a credit type with no key
    /// counts as zero there.
    /// </summary>
    public Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> NumberOfPromosByCreditType = new Dictionary<ACCOUNT_PROMO_CREDIT_TYPE,Int32> ();
    public Dictionary<ACCOUNT_PROMO_CREDIT_TYPE, Int32> NumberOfCoverCouponByCreditType = new Dictionary<ACCOUNT_PROMO_CREDIT_TYPE,Int32> ();

    public CardData.PlayerTrackingData  PlayerTracking           = new CardData.PlayerTrackingData();
    public CardData.PlaySession         CurrentPlaySession        = new CardData.PlaySession();
    /// <summary>
    /// This initializer is replaced in the constructor by the "Cashier"/"MinCashableCents" general
    /// parameter, so Int64.MinValue only lasts until the constructor body runs.
    /// </summary>
    private Int64                   MinCashableCents             = Int64.MinValue; 

    public Int64                    Timestamp;

    public Boolean                  IsLoggedIn                   = false;
    public Int32                    LoggedInTerminalId           = 0;
    public String                   LoggedInTerminalName         = null;
    public String                   LoggedInTerminalProvider     = null;
    public TerminalTypes            LoggedInTerminalType         = TerminalTypes.UNKNOWN;

    public Boolean                  IsLocked                     = false;
    public Int32                    SiteId                       = 0;


    /// <summary>
    /// Its TotalNotRedeemable is one of the inputs to PromotionRemoveAllowed.
    /// </summary>
    public MultiPromos.AccountBalance AccountBalance             = MultiPromos.AccountBalance.Zero;

    //AccountCredits
    public ACCOUNT_POINTS_STATUS    PointsStatus                 = ACCOUNT_POINTS_STATUS.NotUsed;
    public Boolean                  IsVirtualCard                = false;
    public Decimal                  Points                       = 0;

    public CreditLine               CreditLineData               = new CreditLine();
    public Boolean IsActiveC2GO                                  = false;
    public String LastC2GOTrackNumber                            = string.Empty;
    public Boolean IsNeedGenerateTrackNumber                     = false;

    public DocumentList             CustomerDocs                 = new DocumentList();

    #endregion

    #region Properties

    public Boolean IsNew 
    { 
      get 
      {
        // Only SiteId is copied into the temporary track-data object, so CheckTrackdataSiteId sees
        // this card's site and nothing else; AccountId must also be 0 for the result to be true.
        var tmpTrackData = new CardTrackData();
        tmpTrackData.SiteId = this.SiteId;

        return (AccountId == 0 && CheckTrackdataSiteId(tmpTrackData)); 
      } 
    }

    public Boolean ContainNewAccount { get; set; }

    public Boolean HasAccountDocuments { get; set; }

    public List<CustomerScannedDocument> DocumentsOfUser { get; set; }

    public Boolean HasBeneficiaryDocuments { get; set; }

    public DocumentList DocumentsOfBeneficiary { get; set; }

    #endregion    

    public CardData()
    {
      // Every construction reads a general parameter, so creating a CardData is not free of
      // configuration access.
      MinCashableCents = GeneralParam.GetInt64("Cashier", "MinCashableCents"); 
      PlayerTracking.HolderHasBeneficiary = false;
      PlayerTracking.ShowCommentsOnCashier = false;
      
      ContainNewAccount = false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Specify if the promotion removing is allowed.
    //
    //  PARAMS :
    //      - INPUT :
    //          - None
    //
    //      - OUTPUT :
    //          - TRUE: 
    //          - FALSE:
    //
    // RETURNS :
    //      - Boolean
    //
    public bool PromotionRemoveAllowed
    {
      // The result is WonLockExists only when every NR1 and NR2 promotion is matched by a cover
      // coupon and there is either a promotion or no non-redeemable balance; every other case
      // returns true.
      get 
      {
        Int32 _num_promotions_nr1;
        Int32 _num_promotions_nr2;
        Int32 _num_cover_coupon_nr1;
        Int32 _num_cover_coupon_nr2;

        // These defaults let a credit type that is missing from either dictionary act as zero.
        _num_promotions_nr1 = 0;
        _num_promotions_nr2 = 0;
        _num_cover_coupon_nr1 = 0;
        _num_cover_coupon_nr2 = 0;

        if (NumberOfPromosByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR1))
        {
          _num_promotions_nr1 = NumberOfPromosByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR1];
        }

        if (NumberOfPromosByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR2))
        {
          _num_promotions_nr2 = NumberOfPromosByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR2];
        }
        
        if(NumberOfCoverCouponByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR1))
        {
          _num_cover_coupon_nr1 = NumberOfCoverCouponByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR1];
        }

        if (NumberOfCoverCouponByCreditType.ContainsKey(ACCOUNT_PROMO_CREDIT_TYPE.NR2))
        {
          _num_cover_coupon_nr2 = NumberOfCoverCouponByCreditType[ACCOUNT_PROMO_CREDIT_TYPE.NR2];
        }

        // Example: NR1 has 2 promotions and 2 coupons, and NR2 has 0 and 0. Both tests pass, and 2
        // != 0, so the result is WonLockExists. With 0 promotions everywhere and
        // TotalNotRedeemable 50, the inner test fails and the result is true. With 3 NR1
        // promotions against 1 coupon, the outer test fails and the result is also true.
        if (_num_promotions_nr1 <= _num_cover_coupon_nr1 && _num_promotions_nr2 <= _num_cover_coupon_nr2)
        {
          if (_num_promotions_nr1 != 0 || _num_promotions_nr2 != 0 || AccountBalance.TotalNotRedeemable <= 0)
          {
            return WonLockExists;
          }          
        }

        return true;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Specify if the ADD CREDIT operation is allowed .
    //
    //  PARAMS :
    //      - INPUT :
    //          - None
    //
    //      - OUTPUT :
    //          - None
    //
    // RETURNS :
    //      - bool: TRUE if add operation is allowed; FALSE otherwise.
    //
    public bool CanAddCredit
    {
      get
      {
        // Unconditionally true in this code; no field of the card is consulted.
        return true;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Specify if the TRANSFER CREDIT operation is allowed .
    //
    //  PARAMS :
    //      - INPUT :
    //          - None
    //
    //      - OUTPUT :
    //          - None
    //
    // RETURNS :
    //      - bool: TRUE if transfer operation is allowed; FALSE otherwise.
    //
    public bool CanTransferCredit
    {
      get
      {
        // True only when Accounts.CanTransferCredit returns TRANSFER_OK for this card; any other
        // result code gives false.
        return Accounts.CanTransferCredit(this) == Accounts.TRANSFER_CREDIT_RESULT.TRANSFER_OK;
      }
    }

    #region Public Methods

    public string VisibleTrackdata()
    {
      // Delegates the formatting of the raw TrackData to Misc.VisibleTrackdata.
      return Misc.VisibleTrackdata(TrackData);
    }

    public static Boolean GetInfoDocName(String DocName, out ACCOUNT_SCANNED_OWNER Owner, out String TypeDoc)
    {
      Owner = ACCOUNT_SCANNED_OWNER.NONE;
      TypeDoc = "";
      try
      {
        // Null or empty names return false before any Substring call, leaving Owner as NONE and
        // TypeDoc as "".
        if (String.IsNullOrEmpty(DocName)) return false;
        // The name must hold a three-character type, one separator character and a single owner
        // digit at index 4. Example: "005_1_ab12…" gives TypeDoc "005" and the owner whose numeric
        // value is 1. This matches the layout that GenerateDocName writes.
        TypeDoc = DocName.Substring(0, 3);
        Owner = (ACCOUNT_SCANNED_OWNER)Convert.ToInt32(DocName.Substring(4, 1));

        return true;
      }
      catch (Exception _ex)
      {
        // Names shorter than five characters, or a non-digit at index 4, end up here. TypeDoc may
        // already hold the first three characters when false is returned.
        Log.Message("CardData.GetInfoNameDoc Error:" + _ex.Message);
      }

      return false;
    }

    public static Boolean GetInfoDocName(String DocName, out ACCOUNT_SCANNED_OWNER Owner)
    {
      String _type_doc;

      // Both single-output overloads call the full parser and discard the output they don't need,
      // so they share its validation and logging.
      return GetInfoDocName(DocName, out Owner, out _type_doc);
    }

    public static Boolean GetInfoDocName(String DocName, out String TypeDoc)
    {
      ACCOUNT_SCANNED_OWNER _owner;

      return GetInfoDocName(DocName, out _owner, out TypeDoc);
    }

    public static Boolean GenerateDocName(ACCOUNT_SCANNED_OWNER Owner, String TypeDoc, out String Name)
    {
      // Example: TypeDoc "5" and an owner with numeric value 1 give "005_1_" followed by 32 hex
      // digits, which is the "N" GUID format without dashes. A TypeDoc of three or more characters
      // is used unpadded.
      try
      {
        // Each time we "scan" one document, we force a different file name
        //    This helps keeping some real documents instead of being overwritten with others with the same name
        Name = String.Format("{0}_{1}_{2}", TypeDoc.PadLeft(3, '0'), (Int32)Owner, Guid.NewGuid().ToString("N"));

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // On any exception, such as a null TypeDoc, the out name is "" and false is returned.
      Name = "";
      return false;
    }

    public static string GenderString(Int32 Value)
    {
      // Takes a raw Int32 and compares it with the enum values, so any number other than MALE or
      // FEMALE yields "".
      switch (Value)
      {
        case (Int32)ACCOUNT_GENDER.MALE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE");

        case (Int32)ACCOUNT_GENDER.FEMALE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE");

        default:
          return "";
      }
    } // GenderString

    /// <summary>
    /// Get Marital Status String
    /// </summary>
    /// <param name="Value"></param>
    /// <returns></returns>
    public static string MaritalStatusString(ACCOUNT_MARITAL_STATUS Value)
    {
      // Each defined status maps to its own resource string; EMPTY and any undefined value share
      // the empty-string branch.
      switch (Value)
      {
        case ACCOUNT_MARITAL_STATUS.SINGLE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_SINGLE");

        case ACCOUNT_MARITAL_STATUS.MARRIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_MARRIED");

        case ACCOUNT_MARITAL_STATUS.DIVORCED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_DIVORCED");

        case ACCOUNT_MARITAL_STATUS.WIDOWED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_WIDOWED");

        case ACCOUNT_MARITAL_STATUS.UNMARRIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_UNMARRIED");

        case ACCOUNT_MARITAL_STATUS.OTHER:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_OTHER");

        case ACCOUNT_MARITAL_STATUS.UNSPECIFIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_UNSPECIFIED");

        case ACCOUNT_MARITAL_STATUS.ANNULED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_ANNULED");

        default:
        case ACCOUNT_MARITAL_STATUS.EMPTY:
          return String.Empty;
      }
    }

    public static string CountriesString (int CountryId)
    {
      string _adjective;
      string _iso2;
      string _nationality;

      // The three country helpers make the same lookup and each returns one of its three outputs,
      // so asking for two values costs two lookups.
      Countries.GetCountryInfo(CountryId, out _adjective, out _nationality , out _iso2);

      return _adjective;
    }
    
    public static string NationalitiesString (int CountryId)
    {
      string _adjective;
      string _iso2;
      string _nationality;

      Countries.GetCountryInfo(CountryId, out _adjective, out _nationality, out _iso2);

      return _nationality;
    }

    public static string Iso2String(int CountryId)
    {
      string _adjective;
      string _iso2;
      string _nationality;

      Countries.GetCountryInfo(CountryId, out _adjective, out _nationality, out _iso2);

      return _iso2;
    }

    public static string OccupationsDescriptionString(int OccupationId)
    {
      string pDescription;
      string pCode;

      // The description and code helpers share one lookup by id and each keeps one of its outputs.
      Occupations.GetOccupationInfo(OccupationId, out pDescription, out pCode);

      return pDescription;
    }

    public static string OccupationsDescriptionStringByCode(string Code)
    {
      
      string pDescription;
      int pId;

      // Looks up by occupation code rather than id and returns only the description; the id output
      // is dropped.
      Occupations.GetOccupationInfoByCode(Code, out pDescription, out pId);

      return pDescription;
    }

    public static string OccupationsCodeString(int OccupationId)
    {
      string pDescription;
      string pCode;

      Occupations.GetOccupationInfo(OccupationId, out pDescription, out pCode);

      return pCode;
    }

    public static string FedEntitiesString(int StateId)
    {
      // The one-argument overload passes a null country ISO to States.StateName.
      return States.StateName(StateId, null);
    }

    public static string FedEntitiesString(int StateId, string CountryISO)
    {
      return States.StateName(StateId, CountryISO);
    }

    /// <summary>
    /// Return Countries list
    /// </summary>
    /// <returns></returns>
    public static DataTable GetCountriesList()
    {
      return Countries.CloneTable();
    }

    public static DataTable GetNationalitiesList(Boolean removeIso = true)
    {
      // The column changes apply to the table returned by Countries.CloneTable(). By default
      // CO_ISO2 is dropped; passing false keeps it.
      DataTable _countries = Countries.CloneTable();

      if (removeIso)
      {
        if (_countries.Columns.Contains("CO_ISO2"))
        {
          _countries.Columns.Remove("CO_ISO2");
        }
      }

      if (_countries.Columns.Contains("CO_NAME"))
      {
        // Renaming CO_NAME to CO_ADJECTIVE lets callers bind this table by the adjective column
        // name; each column change is skipped when the column is absent.
        _countries.Columns["CO_NAME"].ColumnName = "CO_ADJECTIVE";
      }

      return _countries;
    }

    /// <summary>
    /// Return Occupations list
    /// </summary>
    /// <returns></returns>
    public static DataTable GetOccupationsList()
    {
      // Drops the OC_CODE column and every row whose OC_ENABLED is false, so callers get only
      // enabled occupations by id and description.
      DataTable dt = Occupations.CloneTable();

      if (dt.Columns.Contains("OC_CODE"))
      {
        dt.Columns.Remove("OC_CODE");
      }

      if (dt.Rows.Count >= 0)
      {
        // DataTable.Select returns an array, so removing rows inside this loop doesn't modify the
        // collection being enumerated.
        foreach (DataRow item in dt.Select("OC_ENABLED = FALSE", ""))
        {
          dt.Rows.Remove(item);
        }
      }

      return dt;
    }


    public long GetCurrentOrLastPlaySessionId()
    {
      // An in-memory session id above zero wins and no database call is made.
      if (this.CurrentPlaySession.PlaySessionId > 0)
      {
        return this.CurrentPlaySession.PlaySessionId;
      }

      // Otherwise the id comes from the database, and -1 comes back when the account has no
      // MONEY_CONTEST session.
      return CardData.DB_GetLastPlaysessionId(this.AccountId);
    }

    public static Int64 DB_GetLastPlaysessionId(Int64 AccountID)
    {
      StringBuilder _sql_sb;
      _sql_sb = new StringBuilder();
      // Picks the highest session id of the MONEY_CONTEST type for the account, with an index hint
      // on the account/finished index.
      _sql_sb.AppendLine("      SELECT   TOP 1                                                    ");
      _sql_sb.AppendLine("               PS_PLAY_SESSION_ID                                       ");
      _sql_sb.AppendLine("        FROM   PLAY_SESSIONS  WITH(INDEX(IX_PS_ACCOUNT_ID_FINISHED))    ");
      _sql_sb.AppendLine("       WHERE   PS_TYPE = @pPlaySessionType                              ");
      _sql_sb.AppendLine("         AND   PS_ACCOUNT_ID = @AccountId                               ");
      _sql_sb.AppendLine("    ORDER BY   PS_PLAY_SESSION_ID  DESC                                 ");

      // Uses its own connection outside any caller transaction, so it doesn't see uncommitted play
      // sessions written in another transaction.
      using (SqlConnection _sql_conn = WGDB.Connection())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _sql_conn))
        {
          _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = AccountID;
          _sql_cmd.Parameters.Add("@pPlaySessionType", SqlDbType.Int).Value = (Int32)PlaySessionType.MONEY_CONTEST;

          // If the account has no matching session, ExecuteScalar returns null and -1 is returned
          // as the no-session value.
          Object _result = _sql_cmd.ExecuteScalar();
          return (_result == null || _result == DBNull.Value) ? -1 : (Int64)_result;
        } // using SqlCommand
      } // using SqlConnection
    } // DB_GetLastPlaysessionId


    /// <summary>
    /// Return states list
    /// </summary>
    /// <returns></returns>
    public static DataTable GetFedStatesList()
    {
      return States.CloneTable();
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get promotions to be cancelled.
    //
    //  PARAMS:
    //     - INPUT:
    //          - Int64: AccountId
    //          - Int32: FlagOpId
    //            * NULL : SELECT all not-cancellable promotions and take into account the CancelAll parameter
    //            * <= 0 : SELECT all not-cancellable promotions and take into account the CancelAll parameter UNION
    //                    not-cancellable promotions linked to the operation ID from parameter List<CancellableOperation> CancelOperationList
    //            * > 0  : SELECT not-cancellable promotions linked to the operation ID from parameter List<CancellableOperation> CancelOperationList
    //            
    //
    //          - Boolean: CancelAll
    //     - OUTPUT:
    //          - MultiPromos.PromoBalance: LostBalance
    //          - DataTable: Promotions
    //
    // RETURNS:
    //      - True: Get OK
    //      - False: Get Failed
    //
    public static Boolean GetPromotionsToBeCancelledDueToRedeem (Int64 AccountId
                                                               , Int32 FlagOpId
                                                               , List<CancellableOperation> CancelOperationList
                                                               , Boolean CancelAll
                                                               , Boolean UndoOperation
                                                               , out MultiPromos.PromoBalance LostBalance
                                                               , out DataTable Promotions
                                                               , SqlTransaction Trx
                                                               , bool BuffetKeepPromotions = false)
    {
      // Builds one of three SQL statements depending on FlagOpId and fills Promotions with the
      // matching ACCOUNT_PROMOTIONS rows. It then totals their balances by credit type into
      // LostBalance and returns false only if an exception was caught.
      String _sql_indx_acp_account_status;
      String _sql_indx_acp_operation_id;
      StringBuilder _sb_sql_getpromo;
      StringBuilder _sb_sql_conditions_account_status;
      StringBuilder _sb_sql_conditions_operation_id;
      ACCOUNT_PROMO_CREDIT_TYPE _cr_type;
      Decimal _cr_amount;
      String _sql_final;

      _sql_final = "";

      Promotions = new DataTable();
      LostBalance = MultiPromos.PromoBalance.Zero;

      // With BuffetKeepPromotions the method returns true at once with an empty table and a zero
      // balance, so nothing counts as lost.
      if (BuffetKeepPromotions)
      {
        return true;
      }

      try
      {
        // These two columns exist only when promo games are enabled and depend on the PROMOTIONS
        // and PROMOGAMES joins added below.
        string _promoDataColumn = @"        , ISNULL(PG_TYPE, -1)  AS PROMOGAME_TYPE  ";
        string _promoGameIsGift = @"        , ISNULL(PM_POINTS_TO_CREDITS_ID, 0) AS IS_GIFT	";

        _sb_sql_getpromo = new StringBuilder();
        _sb_sql_getpromo.AppendLine(" SELECT   ACP_UNIQUE_ID                            ");
        _sb_sql_getpromo.AppendLine("        , ACP_ACCOUNT_ID                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_BALANCE                              ");
        _sb_sql_getpromo.AppendLine("        , ACP_CREDIT_TYPE                          ");
        _sb_sql_getpromo.AppendLine("        , ACP_PROMO_NAME                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PROMO_TYPE                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PROMO_ID                             ");
        _sb_sql_getpromo.AppendLine("        , ACP_ACTIVATION                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PRIZE_TYPE                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PRIZE_GROSS                          ");
        _sb_sql_getpromo.AppendLine("        , ACP_PRIZE_TAX1                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PRIZE_TAX2                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PRIZE_TAX3                           ");
        _sb_sql_getpromo.AppendLine("        , ACP_PLAYED                               ");
        // Each optional column text begins with a comma and follows ACP_PLAYED; when promo games
        // are disabled an empty line is appended instead.
        _sb_sql_getpromo.AppendLine(Common.Misc.IsPromoGamesEnabled() ? _promoDataColumn : string.Empty);
        _sb_sql_getpromo.AppendLine(Common.Misc.IsPromoGamesEnabled() ? _promoGameIsGift : string.Empty);

        // @pIndex is a text placeholder, not a bound parameter, because an index name in a table
        // hint cannot be passed as a SQL parameter; it is swapped for a real index name once the
        // final statement is assembled.
        _sb_sql_getpromo.AppendLine("   FROM   ACCOUNT_PROMOTIONS WITH (INDEX(@pIndex)) ");
        // IsPromoGamesEnabled is asked again here and in the filter below; the selected columns,
        // the joins and the filter must all take the same branch for the statement to be valid.
        if (Common.Misc.IsPromoGamesEnabled())
        {
          _sb_sql_getpromo.AppendLine("  INNER JOIN PROMOTIONS ON PM_PROMOTION_ID = ACP_PROMO_ID   ");
          _sb_sql_getpromo.AppendLine("  LEFT JOIN PROMOGAMES ON PM_PROMOGAME_ID = PG_ID           ");
        }
        _sql_indx_acp_account_status = "IX_acp_account_status";
        _sql_indx_acp_operation_id = "IX_acp_operation_id";

        _sb_sql_conditions_account_status = new StringBuilder();
        // The account-status block selects the account's NR1 and NR2 promotions that are active,
        // pending or bought.
        _sb_sql_conditions_account_status.AppendLine("  WHERE   ACP_ACCOUNT_ID   =  @pAccountId    ");
        _sb_sql_conditions_account_status.AppendLine("    AND   ACP_STATUS      IN (@pStatusActive, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought)  ");
        _sb_sql_conditions_account_status.AppendLine("    AND   ACP_CREDIT_TYPE IN (@pNR1, @pNR2)  ");
        if (Common.Misc.IsPromoGamesEnabled())
        {
          // With promo games on, reward-play or points-to-credits promotions must also have a
          // status of active or redeemed, play-cash promotions need no points link, and promotions
          // without a promogame pass. A row has to satisfy both the outer and the inner status
          // lists.
          _sb_sql_conditions_account_status.AppendLine(string.Format("     AND   (((ISNULL(PG_TYPE, -1) = {0}  OR ISNULL(PM_POINTS_TO_CREDITS_ID, 0) > 0) AND ACP_STATUS IN (@pStatusActive, @pStatusRedeemed)) -- PlayRewards", (Int32)(PROMOGAME_TYPE.RewardPlay)));
          _sb_sql_conditions_account_status.AppendLine(string.Format("          OR (ISNULL(PG_TYPE, -1) = {0} AND ISNULL(PM_POINTS_TO_CREDITS_ID, 0) = 0)                                                       -- PlayCash", (Int32)(PROMOGAME_TYPE.NoPlayed)));
          _sb_sql_conditions_account_status.AppendLine("          OR  ISNULL(PG_TYPE, -1) < 0 \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t          )                                                     -- Without Promogame");
        }
        // Unless CancelAll is set, only promotions with a positive ACP_CASH_IN are candidates in
        // the account-status block.
        if (!CancelAll)
        {
          _sb_sql_conditions_account_status.AppendLine("    AND   ACP_CASH_IN    > 0 ");
        }

        // The operation-id block excludes promotions whose PROMOTIONS row has pm_apply_tax = 1,
        // using a subquery, so it needs no join.
        _sb_sql_conditions_operation_id = new StringBuilder();
        if (CancelOperationList != null && CancelOperationList.Count > 0)
        {
          // @pOpId is another text placeholder; it is replaced below by the literal list of
          // operation ids.
          _sb_sql_conditions_operation_id.AppendLine("  WHERE ( ACP_OPERATION_ID IN ( @pOpId )                                                                         ");
          // TAX IN Promotions are not considered TAX 
          //     It's forbiden promotions with TAX if taxes are not applied
          _sb_sql_conditions_operation_id.AppendLine("          AND (      ACP_PROMO_ID    NOT IN (SELECT pm_promotion_id FROM promotions WHERE  (pm_apply_tax = 1)) ) ");
        }
        else
        {
          // Without operation ids there is no operation filter at all. Both branches leave one
          // parenthesis open, so the shared tail below closes the clause the same way.
          _sb_sql_conditions_operation_id.AppendLine(" WHERE ((      ACP_PROMO_ID    NOT IN (SELECT pm_promotion_id FROM promotions WHERE  (pm_apply_tax = 1)) )     ");
        }

        // Each credit type has its own allowed statuses: redeemed or pending for RE and points,
        // and active or pending for RE-in-kind and the NR types.
        _sb_sql_conditions_operation_id.AppendLine("          AND (    ( ACP_CREDIT_TYPE  =  @pRE          AND ACP_STATUS IN (@pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sb_sql_conditions_operation_id.AppendLine("               OR  ( ACP_CREDIT_TYPE  =  @pREinKind    AND ACP_STATUS IN (@pStatusActive  , @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sb_sql_conditions_operation_id.AppendLine("               OR  ( ACP_CREDIT_TYPE IN (@pNR1, @pNR2) AND ACP_STATUS IN (@pStatusActive  , @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");
        _sb_sql_conditions_operation_id.AppendLine("               OR  ( ACP_CREDIT_TYPE  =  @pPoints      AND ACP_STATUS IN (@pStatusRedeemed, @pStatusPendingPlayer, @pStatusPendingDraw, @pStatusBought) ) ");

        // Only in TITO mode during an undo, promotions of any of these credit types that the
        // player cancelled are selected as well.
        if (TITO.Utils.IsTitoMode() && UndoOperation)
        {
          _sb_sql_conditions_operation_id.AppendLine("             OR  ( ACP_CREDIT_TYPE  IN  (@pRE, @pREinKind, @pNR1, @pNR2, @pPoints)        ");
          _sb_sql_conditions_operation_id.AppendLine("                  AND ACP_STATUS    IN ( @pStatusCancelledByPlayer )                    ) ");
        }

        // These two closing parentheses match the one left open by the WHERE branch and the one
        // opened by the credit-type group.
        _sb_sql_conditions_operation_id.AppendLine("              )                                                                                                  ");
        _sb_sql_conditions_operation_id.AppendLine("        )                                                                                                        ");
        
        // Outside an undo, the operation-id block also requires a positive ACP_CASH_IN.
        if (!UndoOperation)
        {
          _sb_sql_conditions_operation_id.AppendLine("    AND   ACP_CASH_IN    > 0 ");
        }
        // Build complete statement
        //  - SELECT by account_status // SELECT by operation_id
        if (FlagOpId == 0)
        {
          // FlagOpId 0 uses only the account-status block with its index, and the operation list
          // is ignored.
          _sql_final = (_sb_sql_getpromo.ToString()
                        + _sb_sql_conditions_account_status.ToString());
          _sql_final = _sql_final.Replace("@pIndex", _sql_indx_acp_account_status);
        }
        else
        {
          // Operation ids are written as literal text. Example: operations 15 and 22 turn the
          // filter into "ACP_OPERATION_ID IN ( 15,22 )". With an empty or null list the WHERE
          // branch without @pOpId was built, so there is nothing to replace.
          if (CancelOperationList != null && CancelOperationList.Count > 0)
          {
            List<string>  _ids;
            _ids = new List<string>();
            _ids.AddRange(CancelOperationList.ConvertAll(delegate(CancellableOperation _x) { return _x.OperationId.ToString(); }).ToArray());
            
            _sb_sql_conditions_operation_id = _sb_sql_conditions_operation_id.Replace("@pOpId", String.Join(",", _ids.ToArray()));
          }
          //  - Only SELECT by operation_id
          if (FlagOpId > 0)
          {
            // A positive FlagOpId selects only by the operation-id block and hints the
            // operation-id index.
            _sql_final = (_sb_sql_getpromo.ToString()
                         + _sb_sql_conditions_operation_id.ToString());
            _sql_final = _sql_final.Replace("@pIndex", _sql_indx_acp_operation_id);
          }
          //  - SELECT by account_status UNION SELECT by operation_id
          else
          {
            // A negative FlagOpId combines both blocks. The first half gets the account-status
            // index before the second half is appended.
            _sql_final = (_sb_sql_getpromo.ToString()
                         + _sb_sql_conditions_account_status.ToString());
            _sql_final = _sql_final.Replace("@pIndex", _sql_indx_acp_account_status);

            // UNION drops duplicate rows, so a promotion matched by both halves appears, and is
            // totalled, once.
            _sql_final = (_sql_final 
                        + "  UNION" + Environment.NewLine 
                        + _sb_sql_getpromo.ToString()
                        + _sb_sql_conditions_operation_id.ToString());
            // Only the second half still contains @pIndex at this point, so this Replace sets the
            // operation-id index there alone.
            _sql_final = _sql_final.Replace("@pIndex", _sql_indx_acp_operation_id);
          }          
        }

        // Runs on the caller's transaction and connection; a null Trx throws inside the try and is
        // reported as false.
        using (SqlCommand _cmd = new SqlCommand(_sql_final.ToString(), Trx.Connection, Trx))
        {
          // Every parameter is added whatever blocks ended up in the text; any the statement does
          // not reference go unused.
          _cmd.Parameters.Add("@pNR1", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR1;
          _cmd.Parameters.Add("@pNR2", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.NR2;
          _cmd.Parameters.Add("@pRE", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE;
          _cmd.Parameters.Add("@pREinKind", SqlDbType.Int).Value = ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pStatusRedeemed", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.REDEEMED;
          _cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          _cmd.Parameters.Add("@pStatusPendingDraw", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.PENDING_DRAW;
          _cmd.Parameters.Add("@pStatusBought", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.BOUGHT;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pStatusCancelledByPlayer", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          _cmd.Parameters.Add("@pPoints", SqlDbType.Int).Value = (Int32)ACCOUNT_PROMO_CREDIT_TYPE.POINT;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            _sql_da.Fill(Promotions);
          }
        }

        // The totals start from the zero balance set at entry and grow once per returned row.
        foreach (DataRow _row in Promotions.Rows)
        {
          // Columns are read by position, so the ordinals in ACCOUNT_PROMOTION_DataColumn must
          // match the order of the SELECT list above; the optional promo-game columns come last
          // and don't shift them.
          _cr_amount = (Decimal)_row[(Int32)ACCOUNT_PROMOTION_DataColumn.BALANCE];
          _cr_type = (ACCOUNT_PROMO_CREDIT_TYPE)_row[(Int32)ACCOUNT_PROMOTION_DataColumn.CREDIT_TYPE];

          // Example: an NR1 row of 10 and a REDEEMABLE row of 5 give PromoNotRedeemable 10 and
          // PromoRedeemable 5. Credit types without a case are left out of the totals.
          switch (_cr_type)
          {
            case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
            case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
              LostBalance.Balance.PromoNotRedeemable += _cr_amount;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
              LostBalance.Balance.PromoRedeemable += _cr_amount;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
              LostBalance.Balance.PromoRedeemable += _cr_amount;
              break;
            case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
              LostBalance.Points += _cr_amount;
              break;
            
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // After an exception, Promotions and LostBalance may hold partial results even though
        // false is returned.
        Log.Exception(_ex);
      }

      return false;
    } // GetPromotionsToBeCancelledDueToRedeem

    public IEnumerable<CustomerScannedDocument> DocumentListToCustomerScannedDocument(CardData.PlayerTrackingData ptData)
    {
      // Each of the holder's scanned documents becomes one customer document with type id fixed at
      // 1, the content as image and the document name as document number. The account comes from
      // ptData, not from this instance.
      List<CustomerScannedDocument> _result_list = new List<CustomerScannedDocument>();

      foreach (IDocument item in ptData.HolderScannedDocs)
      {
        _result_list.Add(new CustomerScannedDocument()
        {
          CustomerId = ptData.AccountId,
          DocumentTypeId = 1,
          Image = item.Content,
          DocumentNumber = item.Name
        });
      }

      return _result_list;
    }

    public DocumentList CustomerScannedDocumentToDocumentList(List<CustomerScannedDocument> documentsOfUsers)
    {
      DocumentList _document_List = new DocumentList();
      
      foreach (var item in documentsOfUsers)
      {
        String _GeneratedName = "";
        // Names are generated anew with a fresh GUID, so the names produced by the reverse
        // conversion are not kept. Example: type id 1 yields "001_", the holder owner value, "_"
        // and a new GUID; a failed generation leaves the name "".
        CardData.GenerateDocName(ACCOUNT_SCANNED_OWNER.HOLDER, item.DocumentTypeId.ToString(), out _GeneratedName);

        _document_List.Add(new ReadOnlyDocument(_GeneratedName, item.Image));
      }

      return _document_List;
    }

    public String[] VoucherAccountInfo(Boolean IncludeCardDocument = false, DrawTicket DrawTicket = null)
    {
      String[] _account_info;
      String _holder_level;
      String _holder_name;
      String _holder_doc_type;
      int _line;
      int _num_lines;

      // Four slots cover the name, account, card and draw-ticket lines; one more is added when a
      // holder document line is printed.
      _holder_level = "";
      _holder_doc_type = "";
      _num_lines = 4;

      // A non-empty holder name marks a personalised card, which adds the loyalty level after the
      // account id and, on request, the holder's document type and id.
      if (PlayerTracking.HolderName != "")
      {
        _holder_name = PlayerTracking.HolderName;
        _holder_level = " - " + LoyaltyProgram.LevelName(PlayerTracking.CardLevel);

        if (IncludeCardDocument)
        {
          _holder_doc_type = IdentificationTypes.DocIdTypeString(this.PlayerTracking.HolderIdType)
                                + ": " + this.PlayerTracking.HolderId;
          _num_lines++;
        }
      }
      else
      {
        // Anonymous accounts show the configured description text instead of a name.
        _holder_name = GeneralParam.GetString("Cashier.Voucher", "AnonymousAccount.Description");
      }

      _account_info = new String[_num_lines];

      _line = 0;
      _account_info[_line] = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": " + _holder_name + "\n";
      _line++;
      if (!String.IsNullOrEmpty(_holder_doc_type))
      {
        _account_info[_line] = _holder_doc_type;
        _line++;
      }

      // Virtual cards keep the account and card slots but leave them blank, so the draw-ticket
      // line stays at the same position.
      if (IsVirtualCard)
      {
        _account_info[_line] = "";
        _line++;
        _account_info[_line] = "";
        _line++;
      }
      else
      {
        // The account id is zero-padded to at least six digits. Example: 42 prints as "000042".
        _account_info[_line] = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": " + this.AccountId.ToString("000000") + _holder_level + "\n";
        _line++;

        // Only the label differs for C2Go cards; both print the visible form of TrackData.
        if (IsCardC2Go)
        {
          _account_info[_line] = Resource.String("STR_VOUCHER_C2GO_CARD_CARD_ID") + ": " + this.VisibleTrackdata() + "\n";
        }
        else
        {
          _account_info[_line] = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": " + this.VisibleTrackdata() + "\n";
        }

        _line++;
      }


      // The draw-ticket slot is skipped over even when TypeDocument is empty, so that array entry
      // is never assigned.
      if (DrawTicket != null)
      {
        if (!String.IsNullOrEmpty(DrawTicket.TypeDocument))
        {
          _account_info[_line] = GetDocumentInfo(this.AccountId, DrawTicket.TypeDocument, DrawTicket.FirstDocument);
        }
        _line++;
      }

      return _account_info;

    } // VoucherAccountInfo

    private String GetDocumentInfo(Int64 account_Id, String typeDocument, Boolean firstDocument)
    {
      // Returns "Doc.: number" with the type name in parentheses when one is known, or "" when no
      // usable document number is found.
      String _format = "Doc.: {0} {1}";
      String _doc_number = "";
      int _parsed_typeDocument = 0;
      String _des_typeDocument = "";
      Dictionary<int, String> _identifications;

      // Non-numeric, zero or negative type texts return "" before the holder documents are read.
      if (!Int32.TryParse(typeDocument, out _parsed_typeDocument))
      {
        return "";
      }

      if (_parsed_typeDocument <= 0)
      {
        return "";
      }

      // The holder documents come as a map from identification type id to document number.
      _identifications = this.PlayerTracking.GetAllHolderDocuments();

      if (_identifications.ContainsKey(Convert.ToInt32(_parsed_typeDocument)))
      {
        _doc_number = _identifications[Convert.ToInt32(_parsed_typeDocument)];
      }

      // If the requested type has no number and firstDocument is set, the first non-blank entry in
      // the dictionary's enumeration order is used, together with that entry's type name.
      if (_doc_number.Trim().Length == 0 & firstDocument)
      {
        foreach (KeyValuePair<int, String> _identification in _identifications)
        {
          if (_identification.Value.Trim().Length > 0)
          {
            _doc_number = _identification.Value;
            _des_typeDocument = IdentificationTypes.GetIdentificationName(_identification.Key);
            break;
          }
        }
      }
      else if (firstDocument)
      {
        // If the requested type has a number, its name is added only when firstDocument is set;
        // without it the output carries no type name.
        _des_typeDocument = IdentificationTypes.GetIdentificationName(_parsed_typeDocument);
      }

      // A blank number here means no usable document, including a missing type when firstDocument
      // is false.
      if (_doc_number.Trim() == "")
      {
        return "";
      }

      // Example: number "ABC123" with a non-empty type name gives "Doc.: ABC123 (name)". With no
      // name, the blank name is formatted in as-is, leaving a trailing space.
      return String.Format(_format, _doc_number, _des_typeDocument.Trim() == "" ? _des_typeDocument : "(" + _des_typeDocument + ")");
    }

    public String[] VoucherAccountInfo(String TrackDataForShow)
    {
      String _backup;
      String[] _account_info;

      // TrackData is swapped only for this call and then restored, so for its duration this
      // instance shows TrackDataForShow to anything else reading it.
      _backup = this.TrackData;
      this.TrackData = TrackDataForShow;
      _account_info = VoucherAccountInfo(false, null);
      this.TrackData = _backup;

      return _account_info;

    } // VoucherAccountInfo

    public static Currency CardDepositToRedeem(CardData CardData, out Boolean IsDeposit)
    {
      Currency _deposit;
      CardSettings _card_settings;

      // The deposit stays 0 and IsDeposit stays false unless the card was paid for, has no holder
      // name and is not virtual.
      _card_settings = new CardSettings();
      _deposit = 0;
      IsDeposit = false;

      // If the card was paid AND it was an anonymous card, we could force a refund
      //                  If it becomes a player card, we HAVE to charge it
      if (CardData.CardPaid && CardData.PlayerTracking.HolderName == "" && !CardData.IsVirtualCard)
      {
        // Card settings are read from general parameters on every call.
        CardData.DB_CardPriceSettings(ref _card_settings);

        // Mode 0 marks a deposit that is kept (0 returned, IsDeposit true). Mode 1 returns the
        // card's Deposit. Mode 2 and any other value return 0 with IsDeposit false, leaving the
        // choice to the operator.
        switch (_card_settings.AnonymCardRefundable)
        {
          case 0:   // discard Deposit
            _deposit = 0;
            IsDeposit = true;
            break;
          case 1:   // delivery Deposit
            _deposit = CardData.Deposit;
            IsDeposit = true;
            break;
          case 2:   // operator decides
          default:
            _deposit = 0;
            IsDeposit = false;
            break;
        }
      }

      return _deposit;
    } // CardDepositToRedeem



    /// <summary>
    /// Retrieving card prices
    /// </summary>
    /// <param name="CardSetting"></param>
    /// <returns></returns>
    public static Boolean DB_CardPriceSettings(ref CardSettings CardSetting)
    {
      // Every setting comes from "Cashier" general parameters; the method does no database query
      // of its own and always returns true.
      CardSetting.AnonymCardPrice = GeneralParam.GetCurrency("Cashier", "CardPrice");
      CardSetting.AnonymCardRefundable = GeneralParam.GetInt32("Cashier", "CardRefundable", 2, 0, 2);

      CardSetting.PersonalCardPrice = GeneralParam.GetCurrency("Cashier", "PersonalCardPrice");
      CardSetting.PersonalCardReplacementPrice = GeneralParam.GetCurrency("Cashier", "PersonalCardReplacementPrice");
      CardSetting.PersonalCardReplacementPriceInPoints = GeneralParam.GetInt32("Cashier", "PersonalCardReplacement.PriceInPoints");
      CardSetting.PersonalCardReplacementChargeAfterTimes = GeneralParam.GetInt32("Cashier", "PersonalCardReplacement.ChargeAfterTimes");

      return true;
    } // DB_CardPriceSettings

     
    /// <summary>
    /// Update Constancy Signed.
    /// </summary>
    /// <param name="Card"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean DB_UpdateConstancySigned(CardData Card, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      Int32 _rows_updated;

      _rows_updated = 0;
      _sb = new StringBuilder();

      try
      {
        // Writes only AC_CONSTANCY_SIGNED for the card's account inside the caller's transaction;
        // commit or rollback is the caller's job.
        _sb.AppendLine(" UPDATE   ACCOUNTS                     ");
        _sb.AppendLine("    SET   AC_CONSTANCY_SIGNED = @pConstancySigned       ");
        _sb.AppendLine("  WHERE   AC_ACCOUNT_ID  = @pAccountId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // DateTime.MinValue is used as the "not signed" value and is stored as NULL.
          if (Card.PlayerTracking.ConstancySigned != DateTime.MinValue)
          {
            _sql_cmd.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = Card.PlayerTracking.ConstancySigned;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pConstancySigned", SqlDbType.DateTime).Value = DBNull.Value;
          }

          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          _rows_updated = _sql_cmd.ExecuteNonQuery();
        } // end using

        // Exactly one updated row counts as success; zero rows, for an account id that doesn't
        // exist, are logged and return false.
        if (_rows_updated != 1)  
        {
          Log.Error("DB_UpdateConstancySigned. Card not updated. Card: " + Card.AccountId);
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Database errors are logged and reported as false; the transaction is left for the caller
        // to roll back.
        Log.Exception(_ex);
      }

      return false;

    } // DB_UpdateConstancySigned

    #endregion // Public Methods
  }
}
