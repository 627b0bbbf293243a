/*
 * Builds the lists of promotion items and redeemable gifts shown to one player account. Everything
 * is read from SQL Server through SQL text that is assembled at run time. The promo-game lists and
 * the points list each run one query inside a transaction. Each result row is mapped into a new
 * InTouchListItem, using the column positions defined by the DB_* constants. Before the points
 * list is built, the player's gift catalogue is computed into a two-table DataSet: table 0 holds
 * gifts the player can afford now and table 1 holds gifts close to affordable. The ids in table 0
 * become an IN filter for the points query. The catalogue step reads the account, reads gift and
 * draw rows ordered by point cost, then sets the units the player may request for each affordable
 * gift.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace WELVOLIA.Common.InTouch
{
  public class InTouchListItem
  {

    /// <summary>
    /// Column ordinals in the SELECT lists of both list queries, which return twelve columns in
    /// this order. The gift code below also uses 10 and 11 as plain column indexes into the gift
    /// query and the gift DataTable.
    /// </summary>
    const Int32 DB_PROMOTION_ID = 0;
    const Int32 DB_UNIQUE_ID = 1;
    const Int32 DB_PROMOTION_NAME = 2;
    const Int32 DB_PROMOTION_TYPE = 3;
    const Int32 DB_PROMOTION_DATE = 4;
    const Int32 DB_PROMOGAME_ID = 5;
    const Int32 DB_PROMOGAME_URL = 6;
    const Int32 DB_PROMOGAME_UNITS_TYPE = 7;
    const Int32 DB_LEVEL = 8;
    const Int32 DB_CREDITS = 9;
    const Int32 DB_GI_AWARD_ON_PROMOGAME = 10;
    const Int32 DB_GI_GIFT_ID = 11;

    #region Properties

    public Int64 PromotionId { get; set; }
    public String PromotionName { get; set; }
    public Int32 PromotionType { get; set; }
    /// <summary>
    /// Raw finish date of the promotion as read from the database; PromotionDate holds the same
    /// value formatted with ToLongDateString in the current culture.
    /// </summary>
    public DateTime PromotionServerDate { get; set; }
    public String PromotionDate { get; set; }
    public Int64 PromoGameId { get; set; }
    public String PromoGameUrl { get; set; }
    public String ItemRedirect { get; set; }
    public Decimal LevelValue { get; set; }
    public Decimal CreditsValue { get; set; }
    public String PrizeValue { get; set; }
    public String EnableButton { get; set; }
    public Int64 PromoGameReturnUnitsId { get; set; }
    public Boolean CanShow { get; set; }
    public Int64 GiftId { get; set; }
    public Int64 UniqueId { get; set; }
    public Boolean Available { get; set; }
    #endregion

    #region Public Methods

    /// <summary>
    /// Get all active Promo Games of the given game type
    /// </summary>
    public List<InTouchListItem> GetAllPromoGameItemList(Int64 AccountId, PromoGame.GameType gameType)
    {
      // Opens its own DB_TRX for the duration of the read. The result is null, not an empty list,
      // if the query throws.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_GetAllListItem_ByGameType(_db_trx.SqlTransaction, AccountId, gameType);
      }
    } // GetAllPromoGameItemList


    /// <summary>
    /// Get all PlayReward active Promo Games
    /// </summary>
    public List<InTouchListItem> GetAllRewardItemList(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetAllRewardItemList(_db_trx.SqlTransaction, AccountId);
      }
    } // GetAllRewardItemList


    /// <summary>
    /// Overloads that take a SqlTransaction let a caller run the read inside a transaction it
    /// already holds; the other overloads open and dispose one of their own.
    /// </summary>
    public List<InTouchListItem> GetAllRewardItemList(SqlTransaction SqlTrx, Int64 AccountId)
    {
      return DB_GetAllListItem_ByGameType(SqlTrx, AccountId, PromoGame.GameType.PlayReward);
    } // GetAllRewardItemList

    /// <summary>
    /// Get all PlayCash active Promo Games
    /// </summary>
    public List<InTouchListItem> GetAllPlayCashItemList(Int64 AccountId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetAllPlayCashItemList(_db_trx.SqlTransaction, AccountId);
      }
    } // GetAllPlayCashItemList


    /// <summary>
    /// Get all PlayCash active Promo Games
    /// </summary>
    public List<InTouchListItem> GetAllPlayCashItemList(SqlTransaction SqlTrx, Int64 AccountId)
    {
      return DB_GetAllListItem_ByGameType(SqlTrx, AccountId, PromoGame.GameType.PlayCash);
    } // GetAllPlayCashItemList


    /// <summary>
    /// Computes the player's affordable gifts first, then lists the points promotions restricted to
    /// those gift ids. A null result means the points query threw.
    /// </summary>
    public List<InTouchListItem> GetAllPointsItemList(Int32 AccountLevel, Int64 AccountId)
    {
      String sqlFilterGifts;

      List<InTouchListItem> _tempList;
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // FilterAvailableGifts runs GetPlayerGifts, which opens a separate DB_TRX of its own, so
        // the gift catalogue is not read inside _db_trx.
        sqlFilterGifts = FilterAvailableGifts(AccountId);

        _tempList = DB_GetAllPointsListItem(_db_trx.SqlTransaction, AccountId, AccountLevel, sqlFilterGifts);
        return _tempList;
      }
    } // GetAllPointsItemList

    /// <summary>
    /// Returns a WHERE fragment restricting GI_GIFT_ID to the gifts in the redeemable table, for
    /// example " AND GI_GIFT_ID IN (5,9)". It returns an empty string when the lookup fails or no
    /// gift is affordable, and the points query then applies no gift-id restriction.
    /// Near-redeemable gifts in table 1 are not part of the filter.
    /// </summary>
    public string FilterAvailableGifts(long AccountId, bool IsNotPlayPoints = false)
    {
      DataSet Gifts;
      int _idx;
      string _gift_ids_in_format;
      string sqlFilter = string.Empty;

      // Same condition as in WELVOLIA.Common.Gift.GiftGetRedeemeables

      Gifts = InitGifts();

      // GetPlayerGifts fills Gifts in place. On any non-OK code the DataSet has been cleared and
      // the filter stays empty.
      if (GetPlayerGifts(AccountId, Gifts, IsNotPlayPoints) == WCPPlayerRequestResponseCodes.WCP_RC_WKT_OK)
      {
        _gift_ids_in_format = string.Empty;
        sqlFilter = string.Empty;

        // Build In ( gift_id )
        if (Gifts.Tables[0].Rows.Count > 0)
        {
          for (_idx = 0; _idx < Gifts.Tables[0].Rows.Count; _idx++)
          {
            // Each id is followed by a comma, for example rows 5 and 9 give "5,9,". The Substring
            // below drops the final comma, which is safe because this branch runs only when there
            // is at least one row.
            _gift_ids_in_format += Gifts.Tables[0].Rows[_idx][0] + ",";
          }

          // Remove last comma
          _gift_ids_in_format = _gift_ids_in_format.Substring(0, _gift_ids_in_format.Length - 1);

          // The ids come from the Int64 first column and are formatted into the SQL text rather
          // than bound as parameters.
          sqlFilter = string.Format(" AND GI_GIFT_ID IN ({0})", _gift_ids_in_format);
        }
      }
      return sqlFilter;
    }

    #endregion

    #region Privates Methods

    /// <summary>
    /// Runs the promo-game list query for one account and game type and maps every row. The same
    /// command also carries the status and time parameters that the embedded journey-limit subquery
    /// needs. Any exception is logged and null is returned instead of a partial list.
    /// </summary>
    private List<InTouchListItem> DB_GetAllRewardListItem(SqlTransaction SqlTrx, Int64 AccountId, PromoGame.GameType gameType)
    {
      List<InTouchListItem> _ret_val;
      InTouchListItem _promotion;
      String _promo_list_item_stmt;

      _promo_list_item_stmt = DB_PromoListItemQuery_Select();

      _ret_val = new List<InTouchListItem>();
      try
      {


        using (SqlCommand _sql_cmd = new SqlCommand(_promo_list_item_stmt, SqlTrx.Connection, SqlTrx))
        {
          // The enum values are bound as parameter values; the PM_TYPE list in the query compares
          // against these promotion-type values.
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = gameType;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pPeriodicPerLevel", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_LEVEL;
          _sql_cmd.Parameters.Add("@pPeriodicPerLevelAndMinPlayed", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_LEVEL_AND_MIN_PLAYED;
          _sql_cmd.Parameters.Add("@pPeriodicPerBirthDay", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PERIODIC_PER_BIRTHDAY;
          _sql_cmd.Parameters.Add("@pPreassigned", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.PREASSIGNED;
          _sql_cmd.Parameters.Add("@pMSPreassigned", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.MULTISITE_PREASIGNED_PROMOTION;
          _sql_cmd.Parameters.Add("@pBonusSpinReward", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_REWARD;
          _sql_cmd.Parameters.Add("@pBonusSpinPlay", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_PLAY;
          _sql_cmd.Parameters.Add("@pBonusSpinCashBack", SqlDbType.BigInt).Value = Promotion.PROMOTION_TYPE.BONUS_SPIN_CASHBACK;
          _sql_cmd.Parameters.Add("@pStatusPendingPlayer", SqlDbType.BigInt).Value = ACCOUNT_PROMO_STATUS.PENDING_PLAYER;
          // Today's opening time bounds both the promotion start date and the journey-limit
          // window, which runs from opening to the same time one day later.
          _sql_cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _sql_cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(1);
          _sql_cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ERROR;
          _sql_cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_NOT_ADDED;
          _sql_cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          _sql_cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;

          // The reader is used inside the caller's transaction, so no other command can run on
          // that connection until it is disposed.
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {

            while (_sql_reader.Read())
            {
              // The mapper returns a new item even when mapping a column failed; the failure is
              // only logged, so such rows are still added with whatever fields were set.
              _promotion = ListItemMappFromSqlReader(_sql_reader, SqlTrx);

              if (_promotion != null)
              {
                _ret_val.Add(_promotion);
              }
            }

            return _ret_val;
          }
        }
      }
      catch (Exception _db_ex)
      {
        // This handler also catches failures from ExecuteReader and parameter binding, not only
        // from mapping.
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_db_ex);
      }
      return null;
    }

    /// <summary>
    /// Single dispatch point used by every public promo-game list method; all game types go through
    /// the same query.
    /// </summary>
    private List<InTouchListItem> DB_GetAllListItem_ByGameType(SqlTransaction SqlTrx, Int64 AccountId, PromoGame.GameType gameType)
    {
      List<InTouchListItem> _ret_val;
      _ret_val = DB_GetAllRewardListItem(SqlTrx, AccountId, gameType);
      return _ret_val;
    }

    /// <summary>
    /// The SELECT list must match the DB_* ordinals. Positions 8 to 11 are NULL here, so the mapper
    /// gives LevelValue and CreditsValue 0, CanShow false and GiftId 0 for these items.
    /// </summary>
    private String DB_PromoListItemQuery_Select()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("           SELECT    PM_PROMOTION_ID                                        ");
      _sb.AppendLine("                   , ACP_UNIQUE_ID                                          ");
      _sb.AppendLine("                   , PM_NAME                                                ");
      _sb.AppendLine("                   , PM_TYPE                                                ");
      _sb.AppendLine("                   , PM_DATE_FINISH                                         ");
      _sb.AppendLine("                   , PG_ID                                                  ");
      _sb.AppendLine("                   , PG_GAME_URL                                            ");
      _sb.AppendLine("                   , PG_RETURN_UNITS                                        ");
      _sb.AppendLine("                   , NULL                                                   ");
      _sb.AppendLine("                   , NULL                                                   ");
      _sb.AppendLine("                   , NULL                                                   ");
      _sb.AppendLine("                   , NULL                                                   ");
      _sb.AppendLine("              FROM   PROMOTIONS                                             ");
      // PROMOGAMES is joined with LEFT JOIN, but the later PG_TYPE = @pType condition means only
      // promotions whose promo game has the requested type come back.
      _sb.AppendLine("         LEFT JOIN   PROMOGAMES         ON PG_ID = PM_PROMOGAME_ID          ");
      _sb.AppendLine("        INNER JOIN   ACCOUNT_PROMOTIONS ON PM_PROMOTION_ID  = ACP_PROMO_ID  ");
      _sb.AppendLine("             WHERE   PM_ENABLED = 1                                         ");
      // The parenthesis opened here closes after the account condition, so the type list, the
      // pending-player status and the account id must all hold together.
      _sb.AppendLine("               AND   (PM_TYPE IN  ( @pPeriodicPerLevel                      ");
      _sb.AppendLine("                                  , 0          ");
      _sb.AppendLine("                                  , @pPeriodicPerLevelAndMinPlayed          ");
      _sb.AppendLine("                                  , @pPeriodicPerBirthDay                   ");
      _sb.AppendLine("                                  , @pPreassigned                           ");
      _sb.AppendLine("                                  , @pMSPreassigned                         ");
      _sb.AppendLine("                                  , @pBonusSpinReward                       ");
      _sb.AppendLine("                                  , @pBonusSpinPlay                         ");
      _sb.AppendLine("                                  , @pBonusSpinCashBack)                    ");
      // Only account promotions still waiting on the player are listed; other statuses drop out
      // here.
      _sb.AppendLine("               AND   ACP_STATUS   IN(   @pStatusPendingPlayer )             ");
      _sb.AppendLine("               AND   ACP_ACCOUNT_ID   = @pAccountId)                        ");
      _sb.AppendLine("               AND   PG_TYPE          = @pType                              ");

      // Excludes journey-limited promotions this account already has today in a non-error,
      // non-cancelled status. With IsPlayReward true, pending-player rows are not counted, so a
      // promotion still pending stays listed.
      _sb.AppendLine(string.Format(" AND   PM_PROMOTION_ID NOT IN ({0})  ", GetJourneyLimitNotAvailableFilter(0, true)));

      // A promotion must have started by today's opening and not yet finished at the server's
      // current time.
      _sb.AppendLine("               AND   PM_DATE_START  <= @pOpeningTime                        ");
      _sb.AppendLine("               AND   PM_DATE_FINISH  > GETDATE()                            ");
      // Grouping on every selected column collapses duplicate rows. It also groups by
      // PM_NEXT_EXECUTION, which is not selected, so two rows differing only in that column both
      // remain.
      _sb.AppendLine("          GROUP BY   PM_PROMOTION_ID                                        ");
      _sb.AppendLine("                   , ACP_UNIQUE_ID                                          ");
      _sb.AppendLine("                   , PM_NAME                                                ");
      _sb.AppendLine("                   , PM_TYPE                                                ");
      _sb.AppendLine("                   , PM_DATE_FINISH                                         ");
      _sb.AppendLine("                   , PM_NEXT_EXECUTION                                      ");
      _sb.AppendLine("                   , PG_ID                                                  ");
      _sb.AppendLine("                   , PG_GAME_URL                                            ");
      _sb.AppendLine("                   , PG_RETURN_UNITS                                        ");

      return _sb.ToString();
    }

    /// <summary>
    /// Overload that maps the current row into this instance instead of a new object.
    /// </summary>
    private Boolean DB_ListItemDataMapper(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      return DB_ListItemDataMapper(this, SqlReader, SqlTrx);
    }

    /// <summary>
    /// Reads the current reader row by the DB_* ordinals. PromotionId, PromotionName, PromotionType
    /// and the finish date are read without a null check, so a NULL in any of them throws and is
    /// handled by the catch. Other columns default to 0, empty or false when NULL.
    /// </summary>
    private Boolean DB_ListItemDataMapper(InTouchListItem ListItem, SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {


      try
      {

        ListItem.PromotionId = SqlReader.GetInt64(DB_PROMOTION_ID);
        // Read through GetValue and Convert because the points query returns a literal 0 in this
        // position while the promo-game query returns ACP_UNIQUE_ID.
        ListItem.UniqueId = (SqlReader.IsDBNull(DB_UNIQUE_ID)) ? 0 : Convert.ToInt64(SqlReader.GetValue(DB_UNIQUE_ID));
        ListItem.PromotionName = SqlReader.GetString(DB_PROMOTION_NAME);
        ListItem.PromotionType = SqlReader.GetInt32(DB_PROMOTION_TYPE);
        ListItem.PromotionServerDate = SqlReader.GetDateTime(DB_PROMOTION_DATE);
        ListItem.PromoGameId = SqlReader.IsDBNull(DB_PROMOGAME_ID) ? 0 : SqlReader.GetInt64(DB_PROMOGAME_ID);
        ListItem.PromoGameUrl = SqlReader.IsDBNull(DB_PROMOGAME_URL) ? String.Empty : SqlReader.GetString(DB_PROMOGAME_URL);
        ListItem.PromoGameReturnUnitsId = SqlReader.IsDBNull(DB_PROMOGAME_UNITS_TYPE) ? 0 : SqlReader.GetInt32(DB_PROMOGAME_UNITS_TYPE);
        // Derived from PromotionServerDate, so it must follow the line that sets that date.
        ListItem.PromotionDate = ListItem.PromotionServerDate.ToLongDateString();
        // The decimal goes through Convert.ToInt32, which rounds to the nearest whole number with
        // ties to even: 12.5 gives 12 and 13.5 gives 14. The stored Decimal therefore never has a
        // fractional part.
        ListItem.LevelValue = Convert.ToInt32(SqlReader.IsDBNull(DB_LEVEL) ? 0.0m : SqlReader.GetDecimal(DB_LEVEL));
        ListItem.CreditsValue = Convert.ToInt32(SqlReader.IsDBNull(DB_CREDITS) ? 0.0m : SqlReader.GetDecimal(DB_CREDITS));
        // In the points query this position holds GI_AWARD_ON_PROMOBOX; in the promo-game query it
        // is NULL, which gives false.
        ListItem.CanShow = (SqlReader.IsDBNull(DB_GI_AWARD_ON_PROMOGAME)) ? false : SqlReader.GetBoolean(DB_GI_AWARD_ON_PROMOGAME);
        ListItem.GiftId = (SqlReader.IsDBNull(DB_GI_GIFT_ID)) ? 0 : SqlReader.GetInt64(DB_GI_GIFT_ID);

        return true;
      }
      catch (Exception _db_ex)
      {
        // Fields assigned before the failing column keep their values on the item; later fields
        // keep their defaults.
        Log.Error("Error on DB_ListItemDataMapper");
        Log.Exception(_db_ex);
      }

      ListItem = null;
      return false;
    }

    /// <summary>
    /// Always returns the new instance, so the null checks in the callers do not filter out rows
    /// whose mapping failed.
    /// </summary>
    private InTouchListItem ListItemMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      InTouchListItem _promotion = new InTouchListItem();

      if (!DB_ListItemDataMapper(_promotion, SqlReader, SqlTrx))
      {
        // Reads the promotion id again for the log message. If that id column is what failed, this
        // call throws inside the caller's loop and reaches the caller's catch.
        Log.Error(String.Format("InTouchListItem.ListItemMappFromSqlReader -> Error on load PromotionId: {0}", SqlReader.GetInt64(DB_PROMOTION_ID)));
      }

      return _promotion;
    }

    /// <summary>
    /// Runs the points query for one account. Each returned row is one promotion paired with one
    /// gift, mapped into its own item. It returns null, not an empty list, if anything throws.
    /// </summary>
    private List<InTouchListItem> DB_GetAllPointsListItem(SqlTransaction SqlTrx, Int64 AccountId, Int32 AccountLevel, String GiftsFilter)
    {
      List<InTouchListItem> _ret_val;
      InTouchListItem _promotion;
      string _sql_query;

      // Level 0 is treated as level 1 so that the spliced column name GI_POINTS_LEVEL1 exists; any
      // other value is used as given.
      if (AccountLevel == 0)
      {
        AccountLevel = 1;
      }

      _sql_query = DB_PointsListItemQuery_Select(AccountLevel, GiftsFilter);

      _ret_val = new List<InTouchListItem>();
      try
      {
        // Only the parameters used by the journey-limit subquery are bound; the subquery is built
        // with IsPlayReward false, so it does not reference @pStatusPendingPlayer.
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_query, SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pOpeningTime", SqlDbType.DateTime).Value = Misc.TodayOpening();
          _sql_cmd.Parameters.Add("@pClosingTime", SqlDbType.DateTime).Value = Misc.TodayOpening().AddDays(1);
          _sql_cmd.Parameters.Add("@pError", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.ERROR;
          _sql_cmd.Parameters.Add("@pCancelledNotAdded", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_NOT_ADDED;
          _sql_cmd.Parameters.Add("@pCancelledByPlayer", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED_BY_PLAYER;
          _sql_cmd.Parameters.Add("@pCancelled", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.CANCELLED;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            while (_sql_reader.Read())
            {
              _promotion = ListItemMappFromSqlReader(_sql_reader, SqlTrx);

              if (_promotion != null)
              {
                _ret_val.Add(_promotion);
              }
            }

            return _ret_val;
          }
        }

      }
      catch (Exception _db_ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_db_ex);
      }
      return null;
    }

    /// <summary>
    /// Produces one row per enabled, current promotion and each gift sharing its points-to-credits
    /// id. The twelve columns follow the DB_* ordinals, with a literal 0 in the UniqueId position.
    /// </summary>
    private String DB_PointsListItemQuery_Select(Int32 AccountLevel, String GiftFilter)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("            SELECT   PM_PROMOTION_ID                                                  ");
      _sb.AppendLine("                   , 0                                                                ");
      _sb.AppendLine("                   , PM_NAME                                                          ");
      _sb.AppendLine("                   , PM_TYPE                                                          ");
      _sb.AppendLine("                   , PM_DATE_FINISH                                                   ");
      _sb.AppendLine("                   , PG_ID                                                            ");
      _sb.AppendLine("                   , PG_GAME_URL                                                      ");
      _sb.AppendLine("                   , PG_RETURN_UNITS                                                  ");
      // The points column is chosen by splicing the level into the column name, for example level
      // 3 selects GI_POINTS_LEVEL3 AS POINTS_LEVEL.
      _sb.AppendLine(string.Format("     , GI_POINTS_LEVEL{0}   AS POINTS_LEVEL", AccountLevel));
      _sb.AppendLine("                   , GI_CONVERSION_TO_NRC AS CREDITS                                  ");
      _sb.AppendLine("                   , GI_AWARD_ON_PROMOBOX                                             ");
      _sb.AppendLine("                   , GI_GIFT_ID                                                       ");
      _sb.AppendLine("              FROM   PROMOTIONS                                                       ");
      _sb.AppendLine("        INNER JOIN   PROMOGAMES ON PG_ID = PM_PROMOGAME_ID                            ");
      // The join is on points-to-credits id, so a promotion appears once for every gift with a
      // matching id.
      _sb.AppendLine("        INNER JOIN   GIFTS      ON GI_POINTS_TO_CREDITS_ID = PM_POINTS_TO_CREDITS_ID  ");
      _sb.AppendLine("             WHERE   PM_ENABLED = 1                                                   ");
      // The fragment from FilterAvailableGifts starts with AND and continues the WHERE clause;
      // when it is empty a blank line is appended and no gift-id restriction applies.
      _sb.AppendLine(GiftFilter.Length > 0 ? GiftFilter : string.Empty);
      _sb.AppendLine("               AND   PM_DATE_START  <= @pOpeningTime                                  ");
      _sb.AppendLine("               AND   PM_DATE_FINISH  > GETDATE()                                      ");
      // Gifts with no point cost defined for this level are left out.
      _sb.AppendLine(string.Format(" AND   GI_POINTS_LEVEL{0} IS NOT NULL", AccountLevel));
      // With a level, the subquery compares ACP_POINTS with the outer row's GI_POINTS_LEVELn. A
      // promotion is therefore hidden only for gifts whose point cost matches a journey-limited
      // entry the account already has today.
      _sb.AppendLine(string.Format(" AND   PM_PROMOTION_ID NOT IN ({0})  ", GetJourneyLimitNotAvailableFilter(AccountLevel)));

      // Rows of the same promotion are adjacent and ordered from the lowest credit conversion.
      _sb.AppendLine("          ORDER BY   PM_PROMOTION_ID, GI_CONVERSION_TO_NRC ASC                        ");

      return _sb.ToString();
    }

    private string GetJourneyLimitNotAvailableFilter(Int32 AccountLevel = 0, Boolean IsPlayReward = false)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.AppendLine("     SELECT   ACP_PROMO_ID                              ");
      _sb.AppendLine(" 	     FROM	  ACCOUNT_PROMOTIONS                        ");
      _sb.AppendLine(" INNER JOIN   PROMOTIONS                                ");
      _sb.AppendLine("         ON   PM_PROMOTION_ID   = ACP_PROMO_ID          ");
      _sb.AppendLine(" 		  WHERE   PM_JOURNEY_LIMIT  = 1                     ");
      _sb.AppendLine(" 			  AND   ACP_ACCOUNT_ID    = @pAccountId           ");
      _sb.AppendLine(" 			  AND   ACP_CREATED	      >= @pOpeningTime        ");
      _sb.AppendLine(" 			  AND   ACP_CREATED       < @pClosingTime         ");
      _sb.AppendLine(" 			  AND   ACP_STATUS NOT IN ( @pError               ");
      _sb.AppendLine(" 			                          , @pCancelledNotAdded   ");
      _sb.AppendLine(" 			                          , @pCancelledByPlayer   ");
      _sb.AppendLine(" 			                          , @pCancelled         ) ");
      // Play-reward listings do not count pending-player entries, so those promotions stay listed;
      // the embedding command must also bind @pStatusPendingPlayer.
      if (IsPlayReward)
      {
        _sb.AppendLine("      AND   ACP_STATUS      != @pStatusPendingPlayer  ");
      }
      // Level 0 skips this condition. A positive level ties the check to the outer query's GIFTS
      // column, so that text only works inside a query that joins GIFTS.
      if (AccountLevel > 0)
      {
        _sb.AppendLine(string.Format(" AND   ACP_POINTS = GI_POINTS_LEVEL{0} ", AccountLevel));
      }

      return _sb.ToString();
    }

    #region InTouch

    /// <summary>
    /// Public entry point that always passes false for IsNotPlayPoint, so the GI_TYPE restriction
    /// in the gift query is not applied.
    /// </summary>
    public static WCPPlayerRequestResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts)
    {
      return GetPlayerGifts(AccountId, Gifts, false);
    }

    /// <summary>
    /// Fills Gifts, which InitGifts creates, in these steps: read the account's points, level,
    /// gender and VIP flag; apply the email check; read the future-gift settings; load affordable
    /// and near-affordable gifts and draws; then compute allowed units for the affordable ones.
    /// Every error path clears Gifts and returns WCP_RC_WKT_ERROR. The email block instead clears
    /// Gifts and returns WCP_RC_WKT_OK.
    /// </summary>
    private static WCPPlayerRequestResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts, Boolean IsNotPlayPoint = true)
    {
      StringBuilder _account_query;

      Int32 _ext_points_pct;
      Int32 _min_gifts;
      Int32 _max_gifts;
      Int32 _holder_level;
      Int32 _holder_gender;
      DateTime _today;
      DateTime _first_day_of_month;

      Boolean _is_vip;

      Decimal _player_points;
      Decimal _future_player_points;
      Decimal _future_pct;

      // Holder bucket RedemptionPoints
      Int32 _holder_bucket_points;

      try
      {
        // The reader below reads columns 0 to 4 by position, so the SELECT order in
        // GetAccountQuery must not change.
        _account_query = GetAccountQuery();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_account_query.ToString()))
          {
            _sql_cmd.Parameters.Add("@pBucketId", SqlDbType.Int).Value = (Int32)Buckets.BucketId.RedemptionPoints;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_cmd))
            {
              // No row means the account id does not exist; the caller gets an empty DataSet and
              // an error code.
              if (!_sql_reader.Read())
              {
                // Error. Account cannot be found!
                Gifts.Clear();

                return WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
              }

              // Points are clamped and then floored, for example 123.7 gives 123 and -5 gives 0.
              // This value decides which gifts are redeemable now.
              _player_points = _sql_reader.GetDecimal(0);
              _player_points = Math.Max(_player_points, 0);  // The minimum is forced to cero points.
              _player_points = Math.Floor(_player_points);

              // Level, gender and VIP are read without null checks. The level also picks the
              // points column in the gift query, and level 0 is used as given there.
              _holder_level = _sql_reader.GetInt32(1);

              _holder_gender = _sql_reader.GetInt32(2);

              _is_vip = _sql_reader.GetBoolean(3);

              _holder_bucket_points = _sql_reader.GetInt32(4);
            }
          }

          // Read General params for Future Gifts.
          _future_player_points = 0;
          // These defaults mean no future points and no count limits when the settings are missing
          // or cannot be parsed.
          _future_pct = 0;
          _max_gifts = 0;
          _min_gifts = 0;

          // Emails Blocking
          if (Misc.IsEmailValidationBlockPromotionsEnabled() && !Misc.IsEmailValidated(_holder_bucket_points))
          {
            // Returns OK with an empty catalogue, so FilterAvailableGifts builds no gift-id filter
            // and the points list is not restricted by gift.
            Gifts.Clear();
            return WCPPlayerRequestResponseCodes.WCP_RC_WKT_OK;
          }

          // The extra percentage turns current points into future points. For example 200 points
          // with 10 percent gives floor(200 * 110 / 100) = 220, and gifts up to 220 points can go
          // to the near table. MinCount is read only when this setting parses.
          if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.ExtraPointsPct"), out _ext_points_pct))
          {

            _ext_points_pct = Math.Max(_ext_points_pct, 0);
            if (_ext_points_pct != 0)
            {

              _future_pct = _ext_points_pct;
              // Math.Floor keeps future points whole, matching the floored current points.
              _future_player_points = Math.Floor(_player_points * (100 + _ext_points_pct) / 100);
            }

            if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.MinCount"), out _min_gifts))
            {
              _min_gifts = Math.Max(0, _min_gifts);
            }
          }

          // MaxCount is read independently of the percentage, reusing _ext_points_pct only as a
          // temporary; negative values become 0, meaning no maximum.
          if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.MaxCount"), out _ext_points_pct))
          {
            _max_gifts = Math.Max(0, _ext_points_pct);
          }

          _today = Misc.TodayOpening();
          // Keeps the opening time of day. For example, an opening on day 17 at 08:00 gives day 1
          // of the same month at 08:00, which starts the monthly request totals.
          _first_day_of_month = new DateTime(_today.Year, _today.Month, 1, _today.Hour, _today.Minute, _today.Second);

          // The query chooses the points columns by _holder_level and returns rows ordered by
          // point cost; ProcessGiftSqlReader relies on that order.
          _account_query = GetGiftsQuery(IsNotPlayPoint, _holder_level);

          using (SqlCommand _sql_cmd = new SqlCommand(_account_query.ToString()))
          {
            AddParametersToGiftQuery(AccountId, _today, _first_day_of_month, _sql_cmd);

            using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_cmd))
            {
              // Splits the gift rows into table 0, affordable now, and table 1, near-affordable.
              ProcessGiftSqlReader(Gifts, _player_points, _future_player_points, _future_pct, _min_gifts, _max_gifts, _holder_level, _holder_gender, _is_vip, _sql_reader);
            }
          }

          // Only table 0 rows receive MAX_ALLOWED_UNITS here. A failure discards everything read
          // so far.
          if (!MaxAllowedUnits(AccountId, Gifts, _db_trx.SqlTransaction))
          {
            Gifts.Clear();

            return WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
          }
        }
      }
      catch (Exception _ex)
      {
        // Any exception, including one from the DB_TRX or from the readers, is logged and ends in
        // an empty DataSet with an error code.
        Log.Exception(_ex);

        Gifts.Clear();

        return WCPPlayerRequestResponseCodes.WCP_RC_WKT_ERROR;
      }


      return WCPPlayerRequestResponseCodes.WCP_RC_WKT_OK;
    }

    /// <summary>
    /// Walks the gift query rows in ascending point order and sorts each into table 0 or table 1.
    /// The first near gift rejected by AddRowToNextGifts stops the walk, and no later, costlier
    /// rows are considered.
    /// </summary>
    private static void ProcessGiftSqlReader(DataSet Gifts, decimal player_points, decimal future_player_points, decimal future_pct_points, int min_gifts, int max_gifts, Int32 holder_level, Int32 holder_gender, Boolean is_vip, SqlDataReader sql_reader)
    {
      while (sql_reader.Read())
      {

        // Column 21 is the VIP flag of the gift or draw; rows that Misc.IsVIP rejects for this
        // player are skipped.
        if (!Misc.IsVIP(is_vip, sql_reader.GetBoolean(21)))
        {
          // Player is not vip so no gifts for the vips are available.
          continue;
        }

        // Gifts with no cost for this level, or a cost of 0 or less, are never offered.
        decimal _points = (sql_reader.IsDBNull(1)) ? 0 : sql_reader.GetDecimal(1);

        if (_points <= 0)
        {
          continue;
        }

        // Index 10 is the GI_DRAW_ID column of the gift query, which is 0 for ordinary gifts. Only
        // draw rows are checked against the draw's level filter in column 19 and gender filter in
        // column 20.
        if (sql_reader.GetInt64(DB_GI_AWARD_ON_PROMOGAME) != 0
            && (!Misc.IsLevelAllowed(holder_level, sql_reader.GetInt32(19)) || !Misc.IsGenderAllowed(holder_gender, (DrawGenderFilter)sql_reader.GetInt32(20))))
        {
          continue;
        }

        DataRow _gift;

        // Affordable when the cost is at most the floored current points, for example 120 with 123
        // points.
        if (_points <= player_points)
        {
          // Redeemable gift
          _gift = Gifts.Tables[0].NewRow();
        }
        else
        {
          // filter the gifts to apply to the player as a future gift
          if (AddRowToNextGifts(Gifts, future_player_points, future_pct_points, min_gifts, max_gifts, _points))
          {
            // Near gifts are counted by rows already in table 1, so each accepted row changes the
            // next AddRowToNextGifts decision.
            _gift = Gifts.Tables[1].NewRow();
          }
          else
          {
            // Ends the whole loop, not just this row; because rows are sorted by cost, any rows
            // after it cost at least as much.
            break;
          }

        }

        AsignValuesToRow(_gift, sql_reader);

        _gift.Table.Rows.Add(_gift);
      }


    }
    /// <summary>
    /// Decides whether one more over-budget gift of cost price_points may join the near table,
    /// given its current row count. For example, with 10 percent, 220 future points, minimum 2 and
    /// maximum 5: a 210-point gift is added while fewer than 5 rows exist. A 230-point gift is
    /// added only while fewer than 2 rows exist. With 0 percent, every near gift is added until the
    /// maximum, and without limit when the maximum is 0.
    /// </summary>
    static private bool AddRowToNextGifts(DataSet Gifts, decimal future_player_points, decimal future_pct_points, int min_gifts, int max_gifts, decimal price_points)
    {
      Boolean _add_new = false;
      Boolean _points_under_future = false;

      // Zero percent accepts every near gift; otherwise the cost must fit within the future
      // points.
      if (future_pct_points == 0 || (future_player_points > 0 && price_points <= future_player_points))
      {
        _add_new = true;
        _points_under_future = true;
      }

      // With a percentage, a positive minimum lets gifts beyond the future points in until the
      // near table holds that many rows.
      if (future_pct_points > 0 && min_gifts > 0 && Gifts.Tables[1].Rows.Count < min_gifts)
      {
        _add_new = true;
      }

      // A positive maximum replaces both earlier decisions with a plain row-count check, so it can
      // both accept and reject.
      if (max_gifts > 0)
      {
        _add_new = (Gifts.Tables[1].Rows.Count < max_gifts);
      }

      // Undoes an acceptance granted only by the maximum check for a gift beyond the future points
      // once the minimum is already met.
      if (_add_new && !_points_under_future && future_pct_points > 0 && Gifts.Tables[1].Rows.Count >= min_gifts)
      {
        _add_new = false;
      }

      return _add_new;
    }

    /// <summary>
    /// Binds the gift type values and the date bounds used by both halves of the gift query's UNION
    /// and by its request-totals subquery.
    /// </summary>
    private static void AddParametersToGiftQuery(Int64 AccountId, DateTime today, DateTime first_day_of_month, SqlCommand sql_cmd)
    {
      sql_cmd.Parameters.Add("@pGiftTypeObject", SqlDbType.Int).Value = GIFT_TYPE.OBJECT;
      sql_cmd.Parameters.Add("@pGiftTypeNRC", SqlDbType.Int).Value = GIFT_TYPE.NOT_REDEEMABLE_CREDIT;
      sql_cmd.Parameters.Add("@pGiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.REDEEMABLE_CREDIT;
      sql_cmd.Parameters.Add("@pGiftTypeServices", SqlDbType.Int).Value = GIFT_TYPE.SERVICES;
      sql_cmd.Parameters.Add("@pGiftTypeDrawNumbers", SqlDbType.Int).Value = GIFT_TYPE.DRAW_NUMBERS;
      sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
      sql_cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = today;
      sql_cmd.Parameters.Add("@pFirstDayOfMonth", SqlDbType.DateTime).Value = first_day_of_month;
    }

    /// <summary>
    /// Copies gift query columns 0 to 18 into a row built from InitGifts, relying on both having
    /// the same column order. Columns 19 to 21, the filters and the VIP flag, are used only during
    /// filtering and are not stored.
    /// </summary>
    private static void AsignValuesToRow(DataRow row, SqlDataReader sql_reader)
    {
        row[0] = sql_reader.GetInt64(0);  // GI_GIFT_ID
        row[1] = (sql_reader.IsDBNull(1)) ? 0 : sql_reader.GetDecimal(1);  // GI_POINTS
        row[2] = sql_reader.GetString(2); // GI_NAME 
        row[3] = sql_reader.GetString(3); // GI_DESCRIPTION 
        row[4] = (sql_reader.IsDBNull(4)) ? 0 : sql_reader.GetInt64(4);  // GI_SMALL_RESOURCE_ID
        row[5] = (sql_reader.IsDBNull(5)) ? 0 : sql_reader.GetInt64(5);  // GI_LARGE_RESOURCE_ID
        row[6] = sql_reader.GetInt32(6);  // GI_TYPE
        // Stock larger than Int32.MaxValue is capped so it fits the Int32 column.
        row[7] = (sql_reader.GetInt64(7) > Int32.MaxValue) ? Int32.MaxValue : (Int32)sql_reader.GetInt64(7);  // GI_CURRENT_STOCK
        // The query returns 0 here; MaxAllowedUnits sets the real value later for table 0 rows
        // only.
        row[8] = sql_reader.GetInt32(8);  // GI_MAX_ALLOWED_UNITS - will be calculated later
        row[9] = (sql_reader.IsDBNull(9)) ? 0 : sql_reader.GetDecimal(9);  // GI_NON_REDEEMABLE
        // The constants 10 and 11 are used only as column positions here; they hold the draw id
        // and the per-account daily limit.
        row[DB_GI_AWARD_ON_PROMOGAME] = sql_reader.GetInt64(DB_GI_AWARD_ON_PROMOGAME);  // GI_DRAW_ID
        row[DB_GI_GIFT_ID] = (sql_reader.IsDBNull(DB_GI_GIFT_ID)) ? 0 : sql_reader.GetInt32(DB_GI_GIFT_ID); // GI_ACCOUNT_DAILY_LIMIT
        row[12] = (sql_reader.IsDBNull(12)) ?  0 : sql_reader.GetInt32(12); // GI_ACCOUNT_MONTHLY_LIMIT
        row[13] = (sql_reader.IsDBNull(13)) ?  0 : sql_reader.GetInt32(13); // GI_GLOBAL_DAILY_LIMIT
        row[14] = (sql_reader.IsDBNull(14)) ? 0 : sql_reader.GetInt32(14); // GI_GLOBAL_MONTHLY_LIMIT
        row[15] = (sql_reader.IsDBNull(15)) ? 0 : sql_reader.GetInt32(15); // REQ_ACCOUNT_DAILY_TOTAL_SPENT
        row[16] = (sql_reader.IsDBNull(16)) ? 0 : sql_reader.GetInt32(16); // REQ_ACCOUNT_MONTHLY_TOTAL_SPENT
        row[17] = (sql_reader.IsDBNull(17)) ? 0 : sql_reader.GetInt32(17); // REQ_GLOBAL_DAILY_TOTAL_SPENT
        row[18] = (sql_reader.IsDBNull(18)) ? 0 : sql_reader.GetInt32(18); // REQ_GLOBAL_MONTHLY_TOTAL_SPENT

    }

    /// <summary>
    /// Builds one result set combining ordinary gifts and open draws in the same column layout,
    /// ordered by points and then name. The level picks the points columns, for example level 2
    /// reads GI_POINTS_LEVEL2 and DR_POINTS_LEVEL2, so a level without such columns makes the query
    /// fail.
    /// </summary>
    private static StringBuilder GetGiftsQuery(Boolean IsNotPlayPoint, Int32 holder_level)
    {
      String _field_name;
      String _field_name_draw;
      StringBuilder _sb;
      _field_name = "GI_POINTS_LEVEL" + holder_level;
      _field_name_draw = "DR_POINTS_LEVEL" + holder_level;


      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   GI_GIFT_ID                                                         ");
      _sb.AppendLine("       , " + _field_name + " AS GI_POINTS                                ");
      _sb.AppendLine("       , CASE WHEN LEN(GI_TEXT_ON_PROMOBOX) > 0 THEN ISNULL (GI_TEXT_ON_PROMOBOX, GI_NAME) ELSE GI_NAME END AS GI_NAME ");
      _sb.AppendLine("       , GI_DESCRIPTION                                                     ");
      _sb.AppendLine("       , GI_SMALL_RESOURCE_ID                                               ");
      _sb.AppendLine("       , GI_LARGE_RESOURCE_ID                                               ");
      _sb.AppendLine("       , GI_TYPE                                                            ");
      _sb.AppendLine("       , GI_CURRENT_STOCK                                                   ");
      _sb.AppendLine("       , 0                                     AS GI_MAX_ALLOWED_UNITS  ");
      _sb.AppendLine("       , GI_CONVERSION_TO_NRC                  AS GI_NON_REDEEMABLE     ");
      _sb.AppendLine("       , 0                                     AS GI_DRAW_ID            ");
      _sb.AppendLine("       , ISNULL(GI_ACCOUNT_DAILY_LIMIT     , 0)AS GI_ACCOUNT_DAILY_LIMIT     ");
      _sb.AppendLine("       , ISNULL(GI_ACCOUNT_MONTHLY_LIMIT   , 0)AS GI_ACCOUNT_MONTHLY_LIMIT  ");
      _sb.AppendLine("       , ISNULL(GI_GLOBAL_DAILY_LIMIT      , 0)AS GI_GLOBAL_DAILY_LIMIT        ");
      _sb.AppendLine("       , ISNULL(GI_GLOBAL_MONTHLY_LIMIT    , 0)AS GI_GLOBAL_MONTHLY_LIMIT    ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_DAY      , 0)AS REQ_ACCOUNT_DAILY_TOTAL_SPENT    ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_MONTH    , 0)AS REQ_ACCOUNT_MONTH_TOTAL_SPENT    ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_DAY   , 0)AS REQ_GLOBAL_DAILY_TOTAL_SPENT    ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_MONTH , 0)AS REQ_GLOBAL_MONTHLY_TOTAL_SPENT    ");
      _sb.AppendLine("       , 0                                     AS GI_DRAW_LEVEL_FILTER      ");
      _sb.AppendLine("       , 0                                     AS GI_GENDER_FILTER          ");
      _sb.AppendLine("       , ISNULL(GI_VIP, 0)                     AS GI_VIP          ");
      _sb.AppendLine("  FROM   GIFTS                                                        ");
      _sb.AppendLine("  LEFT   JOIN                                                         ");
      // Sums requested units per gift since the first day of the month, for this account and for
      // all accounts. Request status 3 is excluded, and the daily sums start at today's opening.
      _sb.AppendLine("   (SELECT   SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening AND GIN_ACCOUNT_ID    = @pAccountId THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_DAY      ");
      _sb.AppendLine("           , SUM(CASE WHEN GIN_ACCOUNT_ID = @pAccountId                                        THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_MONTH    ");
      _sb.AppendLine("           , SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening                                     THEN GIN_NUM_ITEMS ELSE 0 END) AS GLOBAL_DAY   ");
      _sb.AppendLine("           , SUM(GIN_NUM_ITEMS)                                                                                               AS GLOBAL_MONTH ");
      _sb.AppendLine("           , GIN_GIFT_ID   ");
      _sb.AppendLine("      FROM   GIFT_INSTANCES                           ");
      _sb.AppendLine("     WHERE   GIN_REQUESTED >= @pFirstDayOfMonth  AND GIN_REQUEST_STATUS <> 3 ");
      _sb.AppendLine("  GROUP BY   GIN_GIFT_ID   ");
      _sb.AppendLine("   ) AS TOT_REQUESTED ON TOT_REQUESTED.GIN_GIFT_ID = GI_GIFT_ID     ");
      _sb.AppendLine("     WHERE   GIFTS.GI_AVAILABLE = 1                                   ");
      // A limit of 0 or NULL means no limit; otherwise the gift is listed only while its limit is
      // above the requested total. For example, a daily limit of 3 with 3 already requested today
      // hides it.
      _sb.AppendLine("       AND  ( ISNULL(GI_ACCOUNT_DAILY_LIMIT  , 0) = 0 OR GI_ACCOUNT_DAILY_LIMIT   > ISNULL(TOT_REQUESTED.ACC_DAY    , 0))  ");
      _sb.AppendLine("       AND  ( ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0) = 0 OR GI_ACCOUNT_MONTHLY_LIMIT > ISNULL(TOT_REQUESTED.ACC_MONTH     , 0))  ");
      _sb.AppendLine("       AND  ( ISNULL(GI_GLOBAL_DAILY_LIMIT   , 0) = 0 OR GI_GLOBAL_DAILY_LIMIT    > ISNULL(TOT_REQUESTED.GLOBAL_DAY  , 0))  ");
      _sb.AppendLine("       AND  ( ISNULL(GI_GLOBAL_MONTHLY_LIMIT , 0) = 0 OR GI_GLOBAL_MONTHLY_LIMIT  > ISNULL(TOT_REQUESTED.GLOBAL_MONTH   , 0)) ");
      // Objects need stock above both zero and the request counter; the credit and service types
      // have no stock condition.
      _sb.AppendLine("       AND (( GIFTS.GI_TYPE = @pGiftTypeObject  AND  GIFTS.GI_CURRENT_STOCK > 0 AND   GIFTS.GI_CURRENT_STOCK > GIFTS.GI_REQUEST_COUNTER )");
      _sb.AppendLine("               OR   GIFTS.GI_TYPE = @pGiftTypeNRC                      ");
      _sb.AppendLine("               OR   GIFTS.GI_TYPE = @pGiftTypeRC                       ");
      _sb.AppendLine("               OR   GIFTS.GI_TYPE = @pGiftTypeServices                 ");
      _sb.AppendLine("           )                                                           ");
      _sb.AppendLine("       AND  GI_AWARD_ON_PROMOBOX = 1                                   ");

      // Added in order to allow Play Points Promotions.
      if (IsNotPlayPoint)
        _sb.AppendLine("   AND  GI_TYPE IN (0,3)                                  ");

      // UNION also removes exact duplicate rows between the two halves.
      _sb.AppendLine("     UNION                                                             ");
      _sb.AppendLine("SELECT   0                                AS GI_GIFT_ID            ");
      _sb.AppendLine("       , " + _field_name_draw + "           AS GI_POINTS             ");
      _sb.AppendLine("       , CASE WHEN LEN(DR_TEXT_ON_PROMOBOX) > 0 THEN ISNULL (DR_TEXT_ON_PROMOBOX, DR_NAME) ELSE DR_NAME END AS GI_NAME ");
      _sb.AppendLine("       , DR_NAME                          AS GI_DESCRIPTION        ");
      _sb.AppendLine("       , ISNULL(DR_SMALL_RESOURCE_ID, 0)  AS GI_SMALL_RESOURCE_ID  ");
      _sb.AppendLine("       , ISNULL(DR_LARGE_RESOURCE_ID, 0)  AS GI_LARGE_RESOURCE_ID  ");
      _sb.AppendLine("       , @pGiftTypeDrawNumbers            AS GI_TYPE               ");
      // Remaining draw numbers: when no number has been issued yet (last = -1), initial 1 and max
      // 100 give 100; with last 40 they give 60.
      _sb.AppendLine("       , CASE WHEN DR_LAST_NUMBER = -1                             ");
      _sb.AppendLine("              THEN DR_MAX_NUMBER - DR_INITIAL_NUMBER + 1           ");
      _sb.AppendLine("              ELSE DR_MAX_NUMBER - DR_LAST_NUMBER                  ");
      _sb.AppendLine("         END AS GI_CURRENT_STOCK                                   ");
      _sb.AppendLine("       , 0                               AS GI_MAX_ALLOWED_UNITS   ");
      _sb.AppendLine("       , DR_NUMBER_PRICE                 AS GI_NON_REDEEMABLE      ");
      _sb.AppendLine("       , DR_ID                           AS GI_DRAW_ID             ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , 0                                     ");
      _sb.AppendLine("       , DR_LEVEL_FILTER                 AS GI_DRAW_LEVEL_FILTER   ");
      _sb.AppendLine("       , DR_GENDER_FILTER                AS GI_GENDER_FILTER       ");
      _sb.AppendLine("       , ISNULL(DR_VIP, 0)               AS GI_VIP                 ");
      _sb.AppendLine("  FROM   DRAWS                                                     ");
      _sb.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()                            ");
      _sb.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()                            ");
      _sb.AppendLine("   AND   DR_STATUS        = 0                                      ");
      _sb.AppendLine("   AND   DR_LAST_NUMBER   < DR_MAX_NUMBER                          ");
      _sb.AppendLine("   AND   " + _field_name_draw + " > 0                                ");
      _sb.AppendLine("   AND   DR_AWARD_ON_PROMOBOX = 1                                  ");
      // The ORDER BY applies to the whole UNION; the ascending point order is what lets
      // ProcessGiftSqlReader stop at the first rejected near gift.
      _sb.AppendLine(" ORDER BY GI_POINTS ASC, GI_NAME ASC                               ");
      return _sb;
    }

    /// <summary>
    /// Column order is the positional contract read in GetPlayerGifts: bucket value, level, gender,
    /// VIP flag defaulting to 0, and email validation status.
    /// </summary>
    private static StringBuilder GetAccountQuery()
    {
      StringBuilder _account_query;

      _account_query = new StringBuilder { Length = 0 };

      _account_query.AppendLine("SELECT   DBO.GETBUCKETVALUE(@pBucketId, @pAccountId) ");
      _account_query.AppendLine("        ,AC_HOLDER_LEVEL              ");
      _account_query.AppendLine("        ,AC_HOLDER_GENDER             ");
      _account_query.AppendLine("        ,ISNULL(AC_HOLDER_IS_VIP, 0)  ");
      _account_query.AppendLine("        ,AC_HOLDER_EMAIL_VALIDATION_STATUS ");
      _account_query.AppendLine("  FROM   ACCOUNTS                     ");
      _account_query.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId  ");

      return _account_query;

    }

    /// <summary>
    /// Sets MAX_ALLOWED_UNITS on every table 0 row from the account's points status, the gift type,
    /// and the credit the account can buy. The result is then capped by GiftInstance.NumAvailable,
    /// computed from the limits and request totals. It returns false if buyable credit cannot be
    /// read or anything throws.
    /// </summary>
    private static Boolean MaxAllowedUnits(Int64 AccountId, DataSet Gifts, SqlTransaction SqlTrx)
    {
      CardData _card;
      GiftInstance _gift;
      GiftInstance.GIFT_INSTANCE_MSG _gi_error;
      Currency _max_redeemable_credit;
      Currency _max_nrc;
      Boolean _can_request_no_redeemable_credit;
      Boolean _can_request_redeemable_credit;

      try
      {
        _card = new CardData();
        CardData.DB_CardGetAllData(AccountId, _card, SqlTrx);

        // MaxAllowedUnits - Various use cases (Services or Object not restricted by limits)
        // Records without availability based on limits and DrawFilters ==> MaxAllowedUnits = 0
        // Records with availability based on limits
        //   Draw => mxu = min (GiftInstance.NumAvailable, floor(pts_availables / points_price))
        //   Service => mxu = min (GiftInstance.NumAvailable, 1)
        //   Not Redeemable => mxu = min (GiftInstance.NumAvailable, floor(available_nrc / NrcPointsCost))
        //   Redeemable => mxu = min (GiftInstance.NumAvailable, floor(max_redeemable_credit / RcPointsCost))


        CanRequestCredit(_card, out _can_request_redeemable_credit, out _can_request_no_redeemable_credit);

        // Store max redeemable credit buckets available
        if (!GiftRequest.MaxBuyableCredits(_card, out _max_redeemable_credit, out _max_nrc, SqlTrx))
        {
          // Without the buyable credit amounts no credit gift can be sized, so the whole catalogue
          // is rejected.
          Log.Error("MaxAllowedUnits. Cannot get max redeem and no redeem  allowed credits for account with Id: " + AccountId + " .");

          return false;
        }

        // Only affordable gifts are processed; near gifts in table 1 keep the 0 returned by the
        // query.
        foreach (DataRow _gift_row in Gifts.Tables[0].Rows)
        {

          // First, by default, gift is not possible to request by limits
          _gift_row["MAX_ALLOWED_UNITS"] = 0;

          // When points status is not Valid, every gift keeps 0 units, and the NumAvailable step
          // below cannot raise it.
          if (_card.PointsStatus == ACCOUNT_POINTS_STATUS.Valid)
          {

            switch ((GIFT_TYPE)_gift_row["GI_TYPE"])
            {
              case GIFT_TYPE.OBJECT:
              case GIFT_TYPE.SERVICES:
                // Objects and services are capped at one unit before the availability cap below.
                _gift_row["MAX_ALLOWED_UNITS"] = 1;  // Always one. After that GiftInstance.NumAvailable will determine the quantity available to request 
                break;

              case GIFT_TYPE.DRAW_NUMBERS:
                _gift = new GiftInstance(new Gift(_gift_row), _card);
                if (!_gift.CheckDrawNumbersGift(out _gi_error))
                {
                  _gift_row["MAX_ALLOWED_UNITS"] = 0;
                  break;
                }
                // Draw units are the points the gift may spend divided by the price of one number,
                // rounded down.
                _gift_row["MAX_ALLOWED_UNITS"] = Math.Floor(_gift.DrawMaxPointsToSpend / _gift.DrawNumberPointsPrice);

                break;

              case GIFT_TYPE.NOT_REDEEMABLE_CREDIT:
                if (_can_request_no_redeemable_credit)
                {
                  // Decimal.MaxValue means no credit cap and maps to Int32.MaxValue. Otherwise
                  // units are credit divided by the gift's conversion, rounded down, for example
                  // 250 of credit at 100 per unit gives 2.
                  _gift_row["MAX_ALLOWED_UNITS"] = (((Decimal)_max_nrc == Decimal.MaxValue) ? Int32.MaxValue : Math.Floor((Decimal)_max_nrc / (Decimal)_gift_row["GI_NON_REDEEMABLE"]));
                  break;

                }

                _gift_row["MAX_ALLOWED_UNITS"] = 0;
                break;

              case GIFT_TYPE.REDEEMABLE_CREDIT:
                if (_can_request_redeemable_credit)
                {
                  _gift_row["MAX_ALLOWED_UNITS"] = (((Decimal)_max_redeemable_credit == Decimal.MaxValue) ? Int32.MaxValue : Math.Floor((Decimal)_max_redeemable_credit / (Decimal)_gift_row["GI_NON_REDEEMABLE"]));
                  break;
                }

                _gift_row["MAX_ALLOWED_UNITS"] = 0;
                break;

              case GIFT_TYPE.UNKNOWN:
              default:
                // Unknown types are logged and get 0 units.
                Log.Error("MaxAllowedUnits. Unknown Gift Type with Id: " + _gift_row["GI_GIFT_ID"] + " .");
                _gift_row["MAX_ALLOWED_UNITS"] = 0;
                break;
            } // switch

          }

          //  If status is negative => MaxAllowUnits = 0
          _gift_row["MAX_ALLOWED_UNITS"] = Math.Max(0, (Int32)_gift_row["MAX_ALLOWED_UNITS"]);

          // Negative units are raised to 0, then a GiftInstance built from the updated row
          // computes NumAvailable from the four request totals. The final units are the smaller of
          // the two values.
          _gift = new GiftInstance(new Gift(_gift_row), _card);

          _gift.GetNumOfAvailableGifts(
                                (Int32)_gift_row["REQ_ACCOUNT_DAILY_TOTAL_SPENT"],
                                (Int32)_gift_row["REQ_ACCOUNT_MONTHLY_TOTAL_SPENT"],
                                (Int32)_gift_row["REQ_GLOBAL_DAILY_TOTAL_SPENT"],
                                (Int32)_gift_row["REQ_GLOBAL_MONTHLY_TOTAL_SPENT"]
                                );

          // New MaxAllowUnits is calculated based on gift stock
          _gift_row["MAX_ALLOWED_UNITS"] = Math.Min(_gift.NumAvailable, (Int32)_gift_row["MAX_ALLOWED_UNITS"]);
        }

      }
      catch (Exception _ex)
      {
        // Any failure, including a cast on an unexpected row value, discards the whole catalogue
        // through the caller.
        Log.Error("MaxAllowedUnits. Cannot get max allowed units assigned for account with Id: " + AccountId + " .");
        Log.Exception(_ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Probes whether the card may request each credit type by validating a throwaway available
    /// gift of that type; the validation messages are discarded.
    /// </summary>
    private static void CanRequestCredit(CardData Card, out Boolean CanRedeemableCredit, out Boolean CanNoRedeemableCredit)
    {
      Gift _gift_no_redeem;
      Gift _gift_redeem;
      Gift.GIFT_MSG _gift_msg;

      _gift_no_redeem = new Gift();
      _gift_no_redeem.Available = true;
      _gift_no_redeem.Type = GIFT_TYPE.NOT_REDEEMABLE_CREDIT;

      CanNoRedeemableCredit = _gift_no_redeem.CheckGiftRequest(Card, false, out _gift_msg);

      _gift_redeem = new Gift();
      _gift_redeem.Available = true;
      _gift_redeem.Type = GIFT_TYPE.REDEEMABLE_CREDIT;

      CanRedeemableCredit = _gift_redeem.CheckGiftRequest(Card, false, out _gift_msg);

    }

    /// <summary>
    /// Creates two tables with identical columns: index 0 for gifts redeemable now and index 1 for
    /// near-redeemable gifts. Other code addresses them by index, so the order of this array
    /// matters.
    /// </summary>
    public DataSet InitGifts()
    {
      DataSet Gifts;
      DataTable Gifts_DataTable;
      String[] DataTableName;

      Gifts = new DataSet();

      DataTableName = new String[] { "RedeemeablesGifts", "NearRedeemableGifts" };

      foreach (String name in DataTableName)
      {
        Gifts_DataTable = new DataTable(name);
        // Column order must match the positions written by AsignValuesToRow, and the names must
        // match those read in MaxAllowedUnits.
        Gifts_DataTable.Columns.Add("GI_GIFT_ID", Type.GetType("System.Int64"));
        Gifts_DataTable.Columns.Add("GI_POINTS", Type.GetType("System.Decimal"));
        Gifts_DataTable.Columns.Add("GI_NAME", Type.GetType("System.String"));
        Gifts_DataTable.Columns.Add("GI_DESCRIPTION", Type.GetType("System.String"));
        Gifts_DataTable.Columns.Add("GI_SMALL_RESOURCE_ID", Type.GetType("System.Int64"));
        Gifts_DataTable.Columns.Add("GI_LARGE_RESOURCE_ID", Type.GetType("System.Int64"));
        Gifts_DataTable.Columns.Add("GI_TYPE", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("GI_CURRENT_STOCK", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("MAX_ALLOWED_UNITS", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("GI_NON_REDEEMABLE", Type.GetType("System.Decimal"));
        Gifts_DataTable.Columns.Add("GI_DRAW_ID", Type.GetType("System.Int64"));
        Gifts_DataTable.Columns.Add("GI_ACCOUNT_DAILY_LIMIT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("GI_ACCOUNT_MONTHLY_LIMIT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("GI_GLOBAL_DAILY_LIMIT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("GI_GLOBAL_MONTHLY_LIMIT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("REQ_ACCOUNT_DAILY_TOTAL_SPENT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("REQ_ACCOUNT_MONTHLY_TOTAL_SPENT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("REQ_GLOBAL_DAILY_TOTAL_SPENT", Type.GetType("System.Int32"));
        Gifts_DataTable.Columns.Add("REQ_GLOBAL_MONTHLY_TOTAL_SPENT", Type.GetType("System.Int32"));

        Gifts.Tables.Add(Gifts_DataTable);
      }

      return Gifts;
    }


    #endregion // InTouch

    #endregion
  }
}
