/*
 * Builds lists of promotion entries for one account from SQL Server: one list per promo game type,
 * and one list of gifts priced in points. The public methods either open their own DB_TRX or take
 * a caller's SqlTransaction. They then hand off to private readers that build a SQL text, bind its
 * parameters and map each row by column ordinal into a new InTouchListItem. The promo game lists
 * share one query filtered by PG_TYPE. The points list uses a second query whose columns depend on
 * the account level and whose gifts are narrowed by FilterAvailableGifts. Both queries embed a
 * subquery that excludes journey-limited promotions already taken today, so each command must also
 * bind that subquery's parameters.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using WELVOLIA.CommonA;
using Promotions = Bralavia.Constants.Legacy.Promotions;

namespace WELVOLIA.Common.InTouch
{
 public class InTouchListItem
  {
    /// <summary>
    /// Column ordinals into a row of either SELECT built below. The mapper reads only by index, so
    /// both SELECT lists must keep these sixteen positions (0 to 15) in this order, even where a
    /// query fills a slot with NULL, 0 or ''.
    /// </summary>
    private const Int32 DB_GI_AWARD_ON_PROMOGAME = 11;
    private const Int32 DB_PROMOTION_ID = 0;
    private const Int32 DB_UNIQUE_ID = 1;
    private const Int32 DB_PROMOTION_NAME = 2;
    private const Int32 DB_PROMOTION_TYPE = 3;
    private const Int32 DB_PROMOTION_DATE = 4;
    private const Int32 DB_PROMOGAME_ID = 5;
    private const Int32 DB_PROMOGAME_URL = 6;
    private const Int32 DB_PROMOGAME_PRICE_UNITS = 7;
    private const Int32 DB_PROMOGAME_RETURN_UNITS = 8;
    private const Int32 DB_LEVEL = 9;
    private const Int32 DB_CREDITS = 10;
    private const Int32 DB_GI_GIFT_ID = 12;
    private const Int32 DB_RESOURCE_ID = 13;
    private const Int32 DB_RESOURCE_ID_55 = 14;
    private const Int32 DB_PM_DESCRIPTION = 15;

    #region Getters & Setters
    public Int64 PromotionId { get; set; }
    public string PromotionName{ get; set; }
    public int   PromotionType { get; set; }
    public string PromotionDescription{ get; set; }
    /// <summary>
    /// Set from PM_DATE_FINISH, the promotion's finish date, not from the current server time.
    /// </summary>
    public DateTime ServerDate { get; set; }
    /// <summary>
    /// ServerDate rendered with ToLongDateString, so it follows the current thread culture.
    /// </summary>
    public string PromotionDate { get; set; }
    public Int64   PromoGameId { get; set; }
    /// <summary>
    /// Not read from the row; the list readers stamp it with the game type they queried, or with
    /// PlayPoint for the points list.
    /// </summary>
    public Int64 PromoGameType { get; set; }
    public string  Url { get; set; }
    public string ItemRedirect { get; set; }
    /// <summary>
    /// Points cost at the account's level in the points list; 0 in the promo game lists, whose
    /// query returns NULL in that column.
    /// </summary>
    public decimal LevelValue { get; set; }
    public decimal CreditsValue { get; set; }
    public string PrizeValue { get; set; }
    public string EnableButton { get; set; }
    public Int64   PriceUnits { get; set; }
    public Int64 ReturnUnits { get; set; }
    public bool CanShow { get; set; }
    public Int64 GiftId { get; set; }
    public Int64 UniqueId { get; set; }
    public bool Available { get; set; }
    public Int64 ResourceId { get; set; }
    /// <summary>
    /// Holds PM_SMALL_RESOURCE_ID_55 in promo game lists but PM_LARGE_RESOURCE_ID in the points
    /// list, because both queries put these at ordinal 14.
    /// </summary>
    public Int64 ResourceId55 { get; set; }
    #endregion
    #region Constructor
    public InTouchListItem()
    {
    }
    #endregion

    #region "Public methods"

    /// <summary>
    /// Opens a DB_TRX that lives only for this call and reads the list for any game type. Returns
    /// null if the read failed, or an empty list if nothing matched.
    /// </summary>
    public List<InTouchListItem> GetAllPromoGameItemList(Int64 AccountId, WELVOLIA.Common.PromoGame.GameType gameType)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetAllListItem_ByGameType(_db_trx.SqlTransaction, AccountId, gameType);
      }
    } // GetAllPromoGameItemList

    public List<InTouchListItem> GetAllRewardItemList(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetAllRewardItemList(_db_trx.SqlTransaction, AccountId);
      }
    } // GetAllRewardItemList
    /// <summary>
    /// Runs on the caller's transaction so the read can share it with other work; PlayReward fixes
    /// the PG_TYPE filter.
    /// </summary>
    public List<InTouchListItem> GetAllRewardItemList(SqlTransaction SqlTrx, Int64 AccountId)
    {
      return DB_GetAllListItem_ByGameType(SqlTrx, AccountId, PromoGame.GameType.PlayReward);
    }

    public List<InTouchListItem> GetAllPlayCashItemList(Int64 AccountId)
    {
     using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetAllPlayCashItemList(_db_trx.SqlTransaction, AccountId);
      }
    } // GetAllPlayCashItemList

    public List<InTouchListItem> GetAllPlayCashItemList(SqlTransaction SqlTrx, Int64 AccountId)
    {
      return DB_GetAllListItem_ByGameType(SqlTrx, AccountId, PromoGame.GameType.PlayCash);
    }

    /// <summary>
    /// AccountLevel picks which GI_POINTS_LEVEL column prices each gift; a level of 0 is treated as
    /// level 1 further down.
    /// </summary>
    public List<InTouchListItem> GetAllPointsItemList(int AccountLevel, Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Built before the query because it is pasted into the SQL text; PlayerGiftBusinessLogic
        // is called without this transaction.
        string GiftFilter =  FilterAvailableGifts(AccountId, IsNotPlayPoints: false);  
        
         return DB_GetAllPointsListItem(_db_trx.SqlTransaction, AccountId, AccountLevel, GiftFilter);
      }
    }
    
    /// <summary>
    /// Returns a SQL fragment that limits GI_GIFT_ID to the gifts GetPlayerGifts returns for the
    /// account, taking each ID from the first column of the first table. Example: rows 7 and 12
    /// give " AND GI_GIFT_ID IN (7,12)".
    /// </summary>
    public string FilterAvailableGifts(long AccountId, bool IsNotPlayPoints)
    {
      DataSet _ds_gifts = PlayerGiftBusinessLogic.InitGifts();
      WCP_ResponseCodes _error;

      _error = WELVOLIA.CommonA.PlayerGiftBusinessLogic.GetPlayerGifts(AccountId, _ds_gifts, IsNotPlayPoints);
      // On any error code, or when no gifts come back, the result is an empty string, and the
      // points query then applies no gift restriction.
      if (_error != WCP_ResponseCodes.WCP_RC_OK)
      {
        return "";
      }

      String _sql_txt_gift = String.Empty;
      String _sql_txt_gifts = string.Empty;

      _sql_txt_gift = string.Empty;

      if (_ds_gifts.Tables[0].Rows.Count > 0)
      {
        foreach (DataRow _row_gift in _ds_gifts.Tables[0].Rows)
        {
          // Builds "7,12," one ID at a time. The trailing comma is cut below, which works because
          // this block runs only when there is at least one row.
          _sql_txt_gifts = _sql_txt_gifts + _row_gift[0] + ",";
        }

        _sql_txt_gifts = _sql_txt_gifts.Substring(0, _sql_txt_gifts.Length - 1);

        _sql_txt_gift = String.Format(" AND GI_GIFT_ID IN ({0})", _sql_txt_gifts);
        
      }
      return _sql_txt_gift; 
    }

    #endregion

    #region "Private methods"

    /// <summary>
    /// Shared reader for the promo game lists: binds every parameter used by the main query and its
    /// journey-limit subquery, then maps each row. Any exception is logged and null is returned, so
    /// callers must tell null (failure) from an empty list (no rows).
    /// </summary>
    private List<InTouchListItem> DB_GetAllRewardListItem(SqlTransaction SqlTrx, Int64 AccountId, PromoGame.GameType gameType)
    {
      List<InTouchListItem> _list;
      InTouchListItem _item;

      _list = new List<InTouchListItem>();

      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_PromoListItemQuery_Select(), SqlTrx.Connection, SqlTrx))
        {
          // @pType filters PG_TYPE; the promotion type codes that follow fill the PM_TYPE IN list.
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)gameType;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value  = AccountId;
          _cmd.Parameters.Add("@pPeriodicPerLevel", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_POINTS_PER_LEVEL;
          _cmd.Parameters.Add("@pPeriodicPerLevelAndMinPlayed", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_POINTS_PER_MIN_PLAYED_PER_LEVEL;
          _cmd.Parameters.Add("@pPeriodicPerBirthDay", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_POINTS_PER_BIRTHDAY;
          _cmd.Parameters.Add("@pPreassigned", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_POINTS_PREASSIGNED;
          _cmd.Parameters.Add("@pMSPreassigned", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_MSPOINTS_PREASSIGNED;
          _cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_BONUSING_SPIN_REWARD;
          _cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_BONUSING_SPIN_PLAY;
          _cmd.Parameters.Add("@pBonusSpinCashBack", SqlDbType.BigInt).Value = Promotions.PROMOTION_TYPE.PROMOTION_TYPE_BONUSING_SPIN_CASHBACK;
          // Only account promotions still pending the player are listed; the subquery also uses
          // this value, through IsPlayReward.
          _cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.BigInt).Value      = ((Int32)ACCOUNT_PROMO_STATUS.PENDING_PLAYER);
          // @pOpeningTime and @pClosingTime are Misc.TodayOpening and one day after it. For
          // example, an opening at 08:00 gives a window from 08:00 today up to 08:00 tomorrow.
          _cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          _cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(1);

          // Statuses that the journey-limit subquery ignores when finding promotions already taken
          // today.
          _cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.ERROR);
          _cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED_NOT_ADDED);
          _cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER);
          _cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {            
            while (_reader.Read())
            {
              _item = ListItemMappFromSqlReader(_reader, SqlTrx);
              if (_item != null)
              {
                // The mapper does not know the game type, so it is set here from the argument.
                _item.PromoGameType = (int)gameType;
                _list.Add(_item);
              }
            }

            
            return _list;
          } // using _reader
         } // using _cmd
      }      
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    }

    private List<InTouchListItem> DB_GetAllListItem_ByGameType(SqlTransaction SqlTrx, Int64 AccountId, PromoGame.GameType gameType)
    {
      return DB_GetAllRewardListItem(SqlTrx, AccountId, gameType);
    }

    private String DB_PromoListItemQuery_Select()
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("           SELECT    PM_PROMOTION_ID         ");
      _sql_txt.AppendLine("                   , ACP_UNIQUE_ID           ");
      _sql_txt.AppendLine("                   , PM_NAME                 ");
      _sql_txt.AppendLine("                   , PM_TYPE                 ");
      _sql_txt.AppendLine("                   , PM_DATE_FINISH          ");
      _sql_txt.AppendLine("                   , PG_ID                   ");
      _sql_txt.AppendLine("                   , PG_GAME_URL             ");
      _sql_txt.AppendLine("                   , PG_PRICE_UNITS          ");
      _sql_txt.AppendLine("                   , PG_RETURN_UNITS         ");
      // Ordinals 9 to 12 (level, credits, award flag, gift ID) are NULL here, so these items get
      // 0, 0, false and 0.
      _sql_txt.AppendLine("                   , NULL                    ");
      _sql_txt.AppendLine("                   , NULL                    ");
      _sql_txt.AppendLine("                   , NULL                    ");
      _sql_txt.AppendLine("                   , NULL                    ");
      _sql_txt.AppendLine("                   , PM_SMALL_RESOURCE_ID    ");
      _sql_txt.AppendLine("                   , PM_SMALL_RESOURCE_ID_55 ");
      // ISNULL keeps ordinal 15 non-null, which the mapper relies on because it reads that column
      // with GetString and no null check.
      _sql_txt.AppendLine("                   , ISNULL(PM_TEXT_ON_PROMOBOX, '') AS PM_DESCRIPTION ");
      _sql_txt.AppendLine("              FROM   PROMOTIONS              ");
      // This is a LEFT JOIN, but the PG_TYPE test in WHERE drops any row with no promogame, so
      // only promotions with a matching game remain.
      _sql_txt.AppendLine("         LEFT JOIN   PROMOGAMES ON PG_ID = PM_PROMOGAME_ID ");
      // Each account promotion gives its own row, kept apart by ACP_UNIQUE_ID in the select and
      // the grouping.
      _sql_txt.AppendLine("        INNER JOIN   ACCOUNT_PROMOTIONS ON PM_PROMOTION_ID  = ACP_PROMO_ID ");
      _sql_txt.AppendLine("             WHERE   PM_ENABLED = 1          ");
      // The parenthesis opened here closes after the account test, so the type, status and account
      // conditions are grouped together; a literal 0 sits among the bound type codes.
      _sql_txt.AppendLine("               AND   (PM_TYPE IN  ( @pPeriodicPerLevel ");
      _sql_txt.AppendLine("                                  , 0 ");
      _sql_txt.AppendLine("                                  , @pPeriodicPerLevelAndMinPlayed ");
      _sql_txt.AppendLine("                                  , @pPeriodicPerBirthDay ");
      _sql_txt.AppendLine("                                  , @pPreassigned ");
      _sql_txt.AppendLine("                                  , @pMSPreassigned ");
      _sql_txt.AppendLine("                                  , @pBonusSpinReward ");
      _sql_txt.AppendLine("                                  , @pBonusSpinPlay ");
      _sql_txt.AppendLine("                                  , @pBonusSpinCashBack) ");
      _sql_txt.AppendLine("               AND   ACP_STATUS   IN(   @pStatusPendingPlayer )  ");
      _sql_txt.AppendLine("               AND   ACP_ACCOUNT_ID   = @pAccountId)  ");
      _sql_txt.AppendLine("               AND   PG_TYPE          = @pType ");
      // Called with IsPlayReward true, so the subquery also skips pending-player rows. As a
      // result, a journey-limited promotion is hidden when the account has another non-pending,
      // non-cancelled, non-error record of it created today.
      _sql_txt.AppendLine(String.Format(" AND   PM_PROMOTION_ID NOT IN ({0})  ", GetJourneyLimitNotAvailableFilter(0, true)));
      // The promotion must have started by the opening time and still be running at the database
      // server's current time.
      _sql_txt.AppendLine("               AND   PM_DATE_START  <= @pOpeningTime  ");
      _sql_txt.AppendLine("               AND   PM_DATE_FINISH  > GETDATE() ");
      _sql_txt.AppendLine("          GROUP BY   PM_PROMOTION_ID  ");
      _sql_txt.AppendLine("                   , ACP_UNIQUE_ID ");
      _sql_txt.AppendLine("                   , PM_NAME ");
      _sql_txt.AppendLine("                   , PM_TYPE ");
      _sql_txt.AppendLine("                   , PM_DATE_FINISH ");
      _sql_txt.AppendLine("                   , PM_NEXT_EXECUTION ");
      _sql_txt.AppendLine("                   , PG_ID  ");
      _sql_txt.AppendLine("                   , PG_GAME_URL ");
      _sql_txt.AppendLine("                   , PG_PRICE_UNITS ");
      _sql_txt.AppendLine("                   , PG_RETURN_UNITS ");
      _sql_txt.AppendLine("                   , PM_SMALL_RESOURCE_ID  ");
      _sql_txt.AppendLine("                   , PM_SMALL_RESOURCE_ID_55  ");
      _sql_txt.AppendLine("                   , PM_TEXT_ON_PROMOBOX ");


      return _sql_txt.ToString();
    }

    private bool DB_ListItemDataMapper(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      return DB_ListItemDataMapper(this, SqlReader, SqlTrx);
    }

    /// <summary>
    /// Copies the current row into ListItem by ordinal; nullable columns fall back to 0, an empty
    /// string or false. If a read throws, for example on a NULL in an unchecked column or a type
    /// other than the getter expects, it logs and returns false, and fields read before that point
    /// stay filled.
    /// </summary>
    private Boolean DB_ListItemDataMapper(InTouchListItem ListItem, SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      try
      {

        ListItem.PromotionId = SqlReader.GetInt64(DB_PROMOTION_ID);
        // Convert.ToInt64 on GetValue accepts any numeric column type, so both ACP_UNIQUE_ID and
        // the points query's literal 0 map here.
        ListItem.UniqueId = (SqlReader.IsDBNull(DB_UNIQUE_ID) ? 0 : Convert.ToInt64(SqlReader.GetValue(DB_UNIQUE_ID)));
        ListItem.PromotionName = SqlReader.GetString(DB_PROMOTION_NAME);
        ListItem.PromotionType = SqlReader.GetInt32(DB_PROMOTION_TYPE);
        ListItem.ServerDate = SqlReader.GetDateTime(DB_PROMOTION_DATE);
        ListItem.PromoGameId = SqlReader.IsDBNull(DB_PROMOGAME_ID) ? 0 : SqlReader.GetInt64(DB_PROMOGAME_ID);
        ListItem.Url = SqlReader.IsDBNull(DB_PROMOGAME_URL) ? String.Empty : SqlReader.GetString(DB_PROMOGAME_URL);
        // GetInt32 is widened to Int64; the column must be an int type or the read throws.
        ListItem.PriceUnits = SqlReader.IsDBNull(DB_PROMOGAME_PRICE_UNITS) ? 0 : SqlReader.GetInt32(DB_PROMOGAME_PRICE_UNITS);
        ListItem.ReturnUnits = SqlReader.IsDBNull(DB_PROMOGAME_RETURN_UNITS) ? 0 : SqlReader.GetInt32(DB_PROMOGAME_RETURN_UNITS);
        // Derived from the ServerDate read just above, so it must come after that line.
        ListItem.PromotionDate = ListItem.ServerDate.ToLongDateString();
        ListItem.ResourceId = SqlReader.IsDBNull(DB_RESOURCE_ID) ? 0 : SqlReader.GetInt64(DB_RESOURCE_ID);
        ListItem.ResourceId55 = SqlReader.IsDBNull(DB_RESOURCE_ID_55) ? 0 : SqlReader.GetInt64(DB_RESOURCE_ID_55);
        ListItem.PromotionDescription = SqlReader.GetString(DB_PM_DESCRIPTION);
        // Convert.ToInt32 rounds a decimal to the nearest integer, with halves going to even (2.5
        // becomes 2, 3.5 becomes 4), before the value is stored back as decimal.
        ListItem.LevelValue = Convert.ToInt32(SqlReader.IsDBNull(DB_LEVEL) ? 0 : SqlReader.GetDecimal(DB_LEVEL));
        ListItem.CreditsValue = Convert.ToInt32(SqlReader.IsDBNull(DB_CREDITS) ? 0 : SqlReader.GetDecimal(DB_CREDITS));
        // Only the points query fills GI_AWARD_ON_PROMOBOX at this ordinal; NULL reads as false.
        ListItem.CanShow = SqlReader.IsDBNull(DB_GI_AWARD_ON_PROMOGAME) ? false : SqlReader.GetBoolean(DB_GI_AWARD_ON_PROMOGAME);
        ListItem.GiftId = SqlReader.IsDBNull(DB_GI_GIFT_ID) ? 0 : SqlReader.GetInt64(DB_GI_GIFT_ID);

      return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_ListItemDataMapper");
        Log.Exception(_ex);
      }

      ListItem = null;
      return false;
    }

    /// <summary>
    /// Creates a fresh item for each row and fills it. On a mapping failure it logs the promotion
    /// ID, rereading ordinal 0, and still returns the partly filled item, so it never returns null.
    /// </summary>
    private InTouchListItem ListItemMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      InTouchListItem _item = new InTouchListItem();

      if (!DB_ListItemDataMapper(_item, SqlReader, SqlTrx))
      {
        Log.Error(String.Format("InTouchListItem.ListItemMappFromSqlReader -> Error on load PromotionId: {0}", SqlReader.GetInt64(DB_PROMOTION_ID)));
      }

      return _item;
    }

    private List<InTouchListItem> DB_GetAllPointsListItem(SqlTransaction SqlTrx, Int64 AccountId, int AccountLevel, String GiftsFilter)
    {
      List<InTouchListItem> _list;
      InTouchListItem _item;

      _list = new List<InTouchListItem>();

      // Level 0 is read as level 1, so the SQL names GI_POINTS_LEVEL1; any other value goes into
      // the column names unchanged.
      if (AccountLevel == 0) {
        AccountLevel = 1; 
      }
      
      try
      {
        using (SqlCommand _cmd = new SqlCommand(DB_PointsListItemQuery_Select(AccountLevel, GiftsFilter), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          _cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(1);
          _cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.ERROR);
          _cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED_NOT_ADDED);
          _cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER);
          _cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ((Int32)ACCOUNT_PROMO_STATUS.CANCELLED);



          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _item = ListItemMappFromSqlReader(_reader, SqlTrx);
              if (_item != null)
              {
                // Every item from this query is stamped PlayPoint, whatever the promogame's own
                // type.
                _item.PromoGameType = (int)WELVOLIA.Common.PromoGame.GameType.PlayPoint;
                _list.Add(_item);
              }
            }

            return _list;
          } // using _reader
        } // using _cmd
      }
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    }

    /// <summary>
    /// Builds the points query with AccountLevel written into three places: the selected points
    /// column, its IS NOT NULL test and the subquery's ACP_POINTS test. Example: level 3 selects
    /// GI_POINTS_LEVEL3 AS POINTS_LEVEL.
    /// </summary>
    private String DB_PointsListItemQuery_Select(int AccountLevel, String GiftFilter)
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("            SELECT   PM_PROMOTION_ID ");
      // A constant 0 fills the UniqueId slot, because no ACCOUNT_PROMOTIONS row is joined here.
      _sql_txt.AppendLine("                   , 0               ");
      _sql_txt.AppendLine("                   , PM_NAME         ");
      _sql_txt.AppendLine("                   , PM_TYPE         ");
      _sql_txt.AppendLine("                   , PM_DATE_FINISH  ");
      _sql_txt.AppendLine("                   , PG_ID           ");
      _sql_txt.AppendLine("                   , PG_GAME_URL     ");
      _sql_txt.AppendLine("                   , PG_PRICE_UNITS  ");
      _sql_txt.AppendLine("                   , PG_RETURN_UNITS ");
      _sql_txt.AppendLine(String.Format("     , GI_POINTS_LEVEL{0}   AS POINTS_LEVEL", AccountLevel)); ;
      _sql_txt.AppendLine("                   , GI_CONVERSION_TO_NRC AS CREDITS ");
      _sql_txt.AppendLine("                   , GI_AWARD_ON_PROMOBOX ");
      _sql_txt.AppendLine("                   , GI_GIFT_ID ");
      _sql_txt.AppendLine("                   , PM_SMALL_RESOURCE_ID ");
      _sql_txt.AppendLine("                   , PM_LARGE_RESOURCE_ID ");
      // An empty description keeps ordinal 15 non-null for the unchecked GetString.
      _sql_txt.AppendLine("                   , '' AS PM_DESCRIPTION ");
      _sql_txt.AppendLine("              FROM   PROMOTIONS ");
      _sql_txt.AppendLine("        INNER JOIN   PROMOGAMES ON PG_ID = PM_PROMOGAME_ID ");
      // Gives one row per gift tied to the promotion's points-to-credits ID, so a promotion can
      // appear several times.
      _sql_txt.AppendLine("        INNER JOIN   GIFTS      ON GI_POINTS_TO_CREDITS_ID = PM_POINTS_TO_CREDITS_ID ");
      _sql_txt.AppendLine("             WHERE   PM_ENABLED = 1 ");
      // GiftFilter must not be null; an empty filter adds only a blank line, leaving all gifts
      // eligible.
      _sql_txt.AppendLine(GiftFilter.Length>0? GiftFilter:string.Empty);
      _sql_txt.AppendLine("               AND   PM_DATE_START  <= @pOpeningTime ");
      _sql_txt.AppendLine("               AND   PM_DATE_FINISH  > GETDATE() ");
      // Drops gifts that have no price at this level.
      _sql_txt.AppendLine(String.Format(" AND   GI_POINTS_LEVEL{0} IS NOT NULL", AccountLevel));
      // The subquery refers to GI_POINTS_LEVEL of the outer GIFTS row, so a promotion is excluded
      // for a gift only when today's journey-limited record has the same points amount as that
      // gift.
      _sql_txt.AppendLine(String.Format(" AND   PM_PROMOTION_ID NOT IN ({0})  ", GetJourneyLimitNotAvailableFilter(AccountLevel)));
      // Keeps each promotion's gifts together, with the lowest GI_CONVERSION_TO_NRC first.
      _sql_txt.AppendLine("          ORDER BY   PM_PROMOTION_ID, GI_CONVERSION_TO_NRC ASC ");

      return _sql_txt.ToString();
    }


    private string GetJourneyLimitNotAvailableFilter(Int32 AccountLevel = 0, Boolean IsPlayReward = false)
    {
      StringBuilder _sql_txt = new StringBuilder();

      _sql_txt.AppendLine("     SELECT   ACP_PROMO_ID                              ");
      _sql_txt.AppendLine(" 	     FROM	  ACCOUNT_PROMOTIONS                        ");
      _sql_txt.AppendLine(" INNER JOIN   PROMOTIONS                                ");
      _sql_txt.AppendLine("         ON   PM_PROMOTION_ID   = ACP_PROMO_ID          ");
      _sql_txt.AppendLine(" 		  WHERE   PM_JOURNEY_LIMIT  = 1                     ");
      _sql_txt.AppendLine(" 			  AND   ACP_ACCOUNT_ID    = @pAccountId           ");
      _sql_txt.AppendLine(" 			  AND   ACP_CREATED	      >= @pOpeningTime        ");
      _sql_txt.AppendLine(" 			  AND   ACP_CREATED       < @pClosingTime         ");
      _sql_txt.AppendLine(" 			  AND   ACP_STATUS NOT IN ( @pError               ");
      _sql_txt.AppendLine(" 			                          , @pCancelledNotAdded   ");
      _sql_txt.AppendLine(" 			                          , @pCancelledByPlayer   ");
      _sql_txt.AppendLine(" 			                          , @pCancelled         ) ");
      // Needs @pStatusPendingPlayer bound by the outer command, and only the promo game reader
      // binds it.
      if (IsPlayReward)
      {
        _sql_txt.AppendLine("      AND   ACP_STATUS      != @pStatusPendingPlayer  ");
      }
      // Valid only inside a query that joins GIFTS, because GI_POINTS_LEVEL comes from the outer
      // row; the promo game query passes 0 and skips this step.
      if (AccountLevel > 0)
      {
        _sql_txt.AppendLine(String.Format(" AND   ACP_POINTS = GI_POINTS_LEVEL{0} ", AccountLevel));
      }

      return _sql_txt.ToString();
    }
    #endregion
  }
}
