/*
 * Builds the lists of gifts a player account can see and redeem. GetPlayerGiftsInternal reads the
 * account, loads the "future gift" settings, and runs one large UNION query built by GetGiftsQuery
 * and its Add* helpers. It then passes the rows through ProcessGiftSqlReader,
 * ProcessGiftTotalPointsRedeemption, GetFilteredAndSortedGiftsByTotalRedemptionPoints and
 * MaxAllowedUnits, in that order, all working on the caller's DataSet: Tables[0] holds gifts
 * affordable now and Tables[1] holds gifts within reach. GetEarnedPendingToPickUpGifts builds a
 * separate three-table view of affordable, next and cancellable gifts, including instances already
 * earned from promotions and won in draws. Column positions are a shared contract: query column
 * order, the indexes used in AsignValuesToRow and the indexes read in MaxAllowedUnits must stay
 * aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.Controllers;
using Bralavia.Drawings.Application.Controllers.Interfaces;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Drawings.Application.CoreFramework;
using DrawingFactory = WELVOLIA.Common.DrawingFactory;

namespace WELVOLIA.CommonA
{

  public static partial class PlayerGiftBusinessLogic
  {
    #region Constants

    /// <summary>
    /// Ordinal positions of the eight columns in the table that GetEarnedPendingToPickUpGifts
    /// builds on its API path. They must match the order of the Columns.Add calls there, because
    /// rows are filled by index.
    /// </summary>
    private const Int32 DB_GIN_GIFT_ID = 0;
    private const Int32 DB_GIN_GIFT_NAME = 1;
    private const Int32 DB_GIN_GIFT_TYPE = 2;
    private const Int32 DB_GIN_GIFT_INSTANCE_ID = 3;
    private const Int32 DB_GIN_OPER_REQUEST_ID = 4;
    private const Int32 DB_GIN_EXPIRATION = 5;
    private const Int32 DB_GI_SMALL_RESOURCE_ID = 6;
    private const Int32 DB_GI_LARGE_RESOURCE_ID = 7;
    /// <summary>
    /// Ordinal positions that follow the column order of the table built in GetGiftResourceData:
    /// id, length, extension, hash.
    /// </summary>
    private const Int32 DB_RES_RESOURCE_ID = 0;
    private const Int32 DB_RES_LENGTH = 1;
    private const Int32 DB_RES_EXTENSION = 2;
    private const Int32 DB_RES_HASH = 3;
    /// <summary>
    /// Custom numeric format with digit grouping and no decimals. With a culture that groups by
    /// commas, 1234567.8 formats as "1,234,568".
    /// </summary>
    private const String FORMAT_POINTS = "#,##0";

    #endregion

    #region public methods

    /// <summary>
    /// Each public overload supplies defaults and forwards down the chain to GetGiftsInternal. This
    /// one defaults the touch-terminal flag to 0, so the call goes to the Int32 overload below.
    /// </summary>
    public static WCP_ResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts)
    {
      return GetPlayerGifts(AccountId, Gifts, 0);
    }

    /// <summary>
    /// The touch-terminal flag arrives as an integer and Convert.ToBoolean maps 0 to false and any
    /// other value to true, so 1 and 2 both select the touch layout. IsNotPlayPoint defaults to
    /// false.
    /// </summary>
    public static WCP_ResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts, Int32 IsInTouchTerminal)
    {
      return GetPlayerGifts(AccountId, Gifts, false, Convert.ToBoolean(IsInTouchTerminal));
    }

    /// <summary>
    /// Defaults the touch-terminal flag to false and keeps the caller's IsNotPlayPoint choice.
    /// </summary>
    public static WCP_ResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts, Boolean IsNotPlayPoint)
    {
      return GetPlayerGifts(AccountId, Gifts, IsNotPlayPoint, false);
    }

    /// <summary>
    /// Final public overload. The flags end up changing the SQL text: IsNotPlayPoint decides
    /// whether promo-game joins are added, and IsInTouchTerminal picks which large resource id
    /// column is returned.
    /// </summary>
    public static WCP_ResponseCodes GetPlayerGifts(Int64 AccountId, DataSet Gifts, Boolean IsNotPlayPoint, Boolean IsInTouchTerminal)
    {
      return GetPlayerGiftsInternal(AccountId, Gifts, IsNotPlayPoint, IsInTouchTerminal);
    } // GetPlayerGifts

    /// <summary>
    /// Returns a DataSet of pending gifts. With fromApi false it has three tables: affordable gifts
    /// with earned promotion and draw instances prepended, up to three next gifts, and cancellable
    /// gifts. With fromApi true it has one table listing the pending gift instances reported by
    /// GiftInstance.GetPendingGifts, with a fixed eight-column schema.
    /// </summary>
    public static DataSet GetEarnedPendingToPickUpGifts(Int64 accountId, CardData cardData, Boolean fromApi = false)
    {
      DataSet _ds_earned_pending_to_pick_up;
      DataSet _ds_pending_internal;
      DataTable _tbl_adjust_table_points;
      DataTable _dt_gift_of_draws;

      // A missing card is loaded from the database. GetAccountCardData logs and returns null if
      // that load throws, and the code below reads cardData without a further null check.
      if (cardData == null)
      {
        cardData = GetAccountCardData(accountId);
      }

      if (!fromApi)
      {
        // The internal call returns Tables[0] (available), Tables[1] (next) and Tables[2]
        // (cancellable), or null if its query throws.
        _ds_pending_internal = GetEarnedPendingToPickUpGiftsInternal(cardData);

        _ds_earned_pending_to_pick_up = new DataSet();
        // The order matters for what appears first. GetGiftOfMonth prepends earned promotion
        // instances, then GetGiftOfDraws prepends draw wins on top of that result, so draw wins
        // come first, then promotion gifts, then catalog gifts.
        _tbl_adjust_table_points = GetGiftOfMonth(cardData.AccountId, _ds_pending_internal.Tables[0]);
        _dt_gift_of_draws = GetGiftOfDraws(cardData.AccountId, _tbl_adjust_table_points);
        _ds_earned_pending_to_pick_up.Tables.Add(_dt_gift_of_draws);
        // Copy is needed because a DataTable can belong to only one DataSet, and Tables.Add throws
        // if the table is still owned by _ds_pending_internal.
        _ds_earned_pending_to_pick_up.Tables.Add(_ds_pending_internal.Tables[1].Copy());
        _ds_earned_pending_to_pick_up.Tables.Add(_ds_pending_internal.Tables[2].Copy());

        return _ds_earned_pending_to_pick_up;
      }

      // API path: reads pending gift instances inside a DB_TRX and reshapes them into a table with
      // fixed column types, so the result does not depend on the shape of the source table.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        DataTable _pending_gift_table = GiftInstance.GetPendingGifts(cardData.AccountId, _db_trx.SqlTransaction, true);

        _ds_earned_pending_to_pick_up = new DataSet();

        // The column order here defines the DB_GIN_* and DB_GI_* ordinals used below. Inserting or
        // reordering a column would shift every indexed assignment.
        DataTable earned_gift_table = new DataTable();
        earned_gift_table.Columns.Add("GIN_GIFT_ID", Type.GetType("System.Int64"));
        earned_gift_table.Columns.Add("GIN_GIFT_NAME", Type.GetType("System.String"));
        earned_gift_table.Columns.Add("GIN_GIFT_TYPE", Type.GetType("System.Int32"));
        earned_gift_table.Columns.Add("GIN_GIFT_INSTANCE_ID", Type.GetType("System.Int64"));
        earned_gift_table.Columns.Add("GIN_OPER_REQUEST_ID", Type.GetType("System.Int64"));
        earned_gift_table.Columns.Add("GIN_EXPIRATION", Type.GetType("System.DateTime"));
        earned_gift_table.Columns.Add("GI_SMALL_RESOURCE_ID", Type.GetType("System.Int64"));
        earned_gift_table.Columns.Add("GI_LARGE_RESOURCE_ID", Type.GetType("System.Int64"));


        foreach (DataRow row in _pending_gift_table.Rows)
        {
          DataRow new_row = earned_gift_table.NewRow();
          // Each value is converted explicitly. A DBNull in any column other than the two resource
          // ids makes Convert throw, and nothing in this method catches that.
          new_row[DB_GIN_GIFT_ID] = Convert.ToInt64(row["GIN_GIFT_ID"]);
          new_row[DB_GIN_GIFT_NAME] = row["GIN_GIFT_NAME"].ToString();
          new_row[DB_GIN_GIFT_TYPE] = Convert.ToInt32(row["GIN_GIFT_TYPE"]);
          new_row[DB_GIN_GIFT_INSTANCE_ID] = Convert.ToInt64(row["GIN_GIFT_INSTANCE_ID"]);
          new_row[DB_GIN_OPER_REQUEST_ID] = Convert.ToInt64(row["GIN_OPER_REQUEST_ID"]);
          new_row[DB_GIN_EXPIRATION] = Convert.ToDateTime(row["GIN_EXPIRATION"]);
          // Gifts without an image have NULL resource ids. These become 0 instead of DBNull, so
          // consumers can test for 0.
          new_row[DB_GI_SMALL_RESOURCE_ID] = Convert.ToInt64(row["GI_SMALL_RESOURCE_ID"] == DBNull.Value ? 0 : row["GI_SMALL_RESOURCE_ID"]);
          new_row[DB_GI_LARGE_RESOURCE_ID] = Convert.ToInt64(row["GI_LARGE_RESOURCE_ID"] == DBNull.Value ? 0 : row["GI_LARGE_RESOURCE_ID"]);
          earned_gift_table.Rows.Add(new_row);
          // Marks the new row as Unchanged, so the returned table reports no pending changes.
          earned_gift_table.AcceptChanges();
        }

        _ds_earned_pending_to_pick_up.Tables.Add(earned_gift_table);
      }

      return _ds_earned_pending_to_pick_up;

    }//GetEarnedPendingToPickUpGifts


    /// <summary>
    /// Gets the basic account data
    /// </summary>
    /// <param name="AccountId"></param>
    /// <returns></returns>
    private static CardData GetAccountCardData(Int64 AccountId)
    {
      // Returns a fully loaded CardData for the account, or null after logging if
      // DB_CardGetAllData throws.
      CardData _card;

      try
      {
        _card = new CardData();
        CardData.DB_CardGetAllData(AccountId, _card);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }

      return _card;
    }

    /// <summary>
    /// Get the info for a gift's resources
    /// </summary>
    /// <param name="GiftId"></param>
    /// <param name="ResourceData"></param>
    public static void GetGiftResourceData(Int64 GiftId, out DataTable ResourceData)
    {
      // Fills a four-column table with the resource rows whose RES_RESOURCE_ID equals the GiftId
      // argument. An id with no match yields an empty table with the schema still present. A NULL
      // in any selected column would throw, because values are read with typed getters and no
      // IsDBNull check.
      StringBuilder _sb;
      SqlCommand _sql_cmd;
      DataRow _row;

      _sb = new StringBuilder();
      ResourceData = new DataTable();


      // Column types must match the typed reader getters below: BIGINT, INT, string and varbinary.
      ResourceData.Columns.Add("RES_RESOURCE_ID", Type.GetType("System.Int64"));
      ResourceData.Columns.Add("RES_LENGTH", Type.GetType("System.Int32"));
      ResourceData.Columns.Add("RES_EXTENSION", Type.GetType("System.String"));
      ResourceData.Columns.Add("RES_HASH", Type.GetType("System.Byte[]"));

      using (DB_TRX _db_trx = new DB_TRX())
      {
        _sql_cmd = new SqlCommand(GetGiftResourceDataInternal().ToString());
        // The GiftId argument is bound to @pResourceId, so the caller must pass a resource id as
        // it is stored in RES_RESOURCE_ID.
        _sql_cmd.Parameters.Add("@pResourceId", SqlDbType.BigInt).Value = GiftId;

        using (SqlDataReader reader = _db_trx.ExecuteReader(_sql_cmd))
        {
          while (reader.Read())
          {
            _row = ResourceData.NewRow();

            _row[0] = reader.GetInt64(0);
            _row[1] = reader.GetInt32(1);
            _row[2] = reader.GetString(2);
            // GetValue returns the varbinary as a byte array, and the cast fails if the column
            // type differs.
            _row[3] = (byte[])reader.GetValue(3);
            _row.Table.Rows.Add(_row);
          }
        } // SqlDataReader
      }
    } // GetGiftResourceData

    #endregion

    #region Private methods

    /// <summary>
    /// Convenience overload that forwards with IsInTouchTerminal set to false.
    /// </summary>
    private static WCP_ResponseCodes GetPlayerGiftsInternal(Int64 AccountId, DataSet Gifts, Boolean IsNotPlayPoint)
    {
      return GetPlayerGiftsInternal(AccountId, Gifts, IsNotPlayPoint, false);
    }

    /// <summary>
    /// Fills Gifts.Tables[0] with affordable gifts and Tables[1] with gifts shown as coming soon,
    /// then sets redeemable unit counts. Returns OK with an empty DataSet for anonymous accounts or
    /// unvalidated emails. Returns ENTRY_DATA_DOES_NOT_MATCH_ANY_ELEMENT, with Gifts cleared, when
    /// the account is missing, the unit check fails or anything throws. The caller's DataSet must
    /// already have at least two tables whose column layout matches AsignValuesToRow.
    /// </summary>
    private static WCP_ResponseCodes GetPlayerGiftsInternal(Int64 AccountId, DataSet Gifts, Boolean IsNotPlayPoint, Boolean IsInTouchTerminal)
    {
      Decimal _player_points;
      Int32 _gifts_extra_points_pct = 0;
      Decimal _future_player_points = 0;
      Decimal _future_pct_points = 0;
      Int32 _future_player_min_gifts = 0;
      Int32 _future_player_max_gifts = 0;
      DateTime _sql_today;
      DateTime _sql_1st_day_month;
      Int32 _holder_level;
      Int32 _holder_gender;
      Boolean _is_vip;
      Int32 _holder_email_validation_status;
      DataSet _gifts_all_without_filters;

      try
      {
        // Clone copies only the schema. This second DataSet collects every row that passes the
        // VIP, level and gender filters, before the next-gift limits apply, so the total-points
        // redemption step can see gifts that were not listed.
        _gifts_all_without_filters = Gifts.Clone();
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd_account = new SqlCommand(GetAccountQuery().ToString()))
          {
            // The points balance is read through DBO.GETBUCKETVALUE with bucket id 1 for this
            // account.
            _sql_cmd_account.Parameters.Add("@pBucketId", SqlDbType.Int).Value = 1;
            _sql_cmd_account.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader _sql_reader_account = _db_trx.ExecuteReader(_sql_cmd_account))
            {
              // No ACCOUNTS row for the id. Gifts.Clear removes the rows but keeps the schema.
              if (!_sql_reader_account.Read())
              {
                Gifts.Clear();

                return WCP_ResponseCodes.WCP_RC_ENTRY_DATA_DOES_NOT_MATCH_ANY_ELEMENT;
              }

              // Balance is clamped and rounded down before any comparison. For example, 1234.7
              // becomes 1234 and -5 becomes 0, so gift prices are always compared with a whole,
              // non-negative number.
              _player_points = _sql_reader_account.GetDecimal(0);
              _player_points = Math.Max(_player_points, 0);
              _player_points = Math.Floor(_player_points);
              _holder_level = _sql_reader_account.GetInt32(1);
              _holder_gender = _sql_reader_account.GetInt32(2);
              _is_vip = _sql_reader_account.GetBoolean(3);
              _holder_email_validation_status = _sql_reader_account.GetInt32(4);
            }
          }

          if (_holder_level <= 0)
          {
            // Unknown or anonymous user.
            // He can not redeem anything. Only display the gifts from which he is not yet entitled
            Gifts.Clear();

            // Returns OK rather than an error, so the caller treats the empty lists as a valid
            // answer. A missing account is reported differently.
            return WCP_ResponseCodes.WCP_RC_OK;
          }

          // This rule applies only when the promotion-blocking setting is on and the holder's
          // validation status is not validated.
          if (Misc.IsEmailValidationBlockPromotionsEnabled() && !Misc.IsEmailValidated(_holder_email_validation_status))
          {
            // Holder email is not validated
            // Only display the gifts from which he is not yet entitled
            Gifts.Clear();

            return WCP_ResponseCodes.WCP_RC_OK;
          }

          // If ExtraPointsPct is missing or not numeric, no extra percentage applies,
          // _future_pct_points stays 0 and FutureGifts.MinCount is never read.
          if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.ExtraPointsPct"), out _gifts_extra_points_pct))
          {
            _gifts_extra_points_pct = Math.Max(_gifts_extra_points_pct, 0);

            if (_gifts_extra_points_pct != 0)
            {
              // Include gifts to which the user doesn't have points, but the sum of the player's points and the 
              // extra points given by Promobox allows him to redeem the gift

              _future_pct_points = (Decimal)_gifts_extra_points_pct;
              // Integer percentage divided by a decimal gives a decimal fraction. With 1234 points
              // and 10 percent: Floor(1234 * 1.10) = Floor(1357.4) = 1357, which is the ceiling
              // AddRowToNextGifts uses for "close" gifts.
              _future_player_points = Math.Floor(_player_points * (1.0m + _gifts_extra_points_pct / (Decimal)100.0));
            }

            if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.MinCount"), out _future_player_min_gifts))
            {
              // Negative values are clamped to 0. A minimum of 0 switches off the rule that admits
              // far-off gifts while Tables[1] is short.
              _future_player_min_gifts = Math.Max(0, _future_player_min_gifts);
            }
          }

          // Read independently of ExtraPointsPct, into the same scratch integer, then clamped at
          // zero. A missing or non-numeric value leaves the maximum at 0, which AddRowToNextGifts
          // treats as no cap.
          if (Int32.TryParse(GeneralParam.Value("BralaviaKiosk", "FutureGifts.MaxCount"), out _gifts_extra_points_pct))
          {
            _future_player_max_gifts = Math.Max(0, _gifts_extra_points_pct);
          }

          // Get SQL Server dates
          _sql_today = Misc.TodayOpening();
          // Keeps the time of day of the opening and moves to day 1. An opening on day 17 at 08:00
          // gives day 1 at 08:00, so monthly sums use the same business-day boundary as daily
          // ones.
          _sql_1st_day_month = new DateTime(_sql_today.Year, _sql_today.Month, 1, _sql_today.Hour, _sql_today.Minute, _sql_today.Second);

          // Assign the gifts to the players
          using (SqlCommand _sql_cmd_gifts = new SqlCommand(GetGiftsQuery(IsNotPlayPoint, _holder_level).ToString()))
          {
            // Every parameter the composed query references must be added here. The fun-credit
            // parameter is added under the same feature checks that AddFunPlays uses for the SQL
            // text.
            AddParametersToGiftQuery(AccountId, _sql_today, _sql_1st_day_month, IsInTouchTerminal, _player_points, _sql_cmd_gifts);

            using (SqlDataReader _sql_reader_gifts = _db_trx.ExecuteReader(_sql_cmd_gifts))
            {
              // Sorts reader rows into Gifts.Tables[0] and [1] and into the unfiltered copy. It
              // must consume the reader fully before the two steps below, which work only on the
              // DataSets.
              ProcessGiftSqlReader(Gifts,
                                   _player_points,
                                   _future_player_points,
                                   _future_pct_points,
                                   _future_player_min_gifts,
                                   _future_player_max_gifts,
                                   _holder_level,
                                   _holder_gender,
                                   _is_vip,
                                   _gifts_all_without_filters,
                                   _sql_reader_gifts);

              // Adds synthetic "redeem all points" rows to Gifts.Tables[0], built from the
              // unfiltered copy. This must run before the filter step, because the added rows
              // carry zeroed limits and available flags set to true so that they pass it.
              ProcessGiftTotalPointsRedeemption(AccountId, _gifts_all_without_filters, Gifts, _player_points);

              // Replaces every table in Gifts with a filtered, sorted copy. Any reference a caller
              // held to the old DataTable objects no longer points into Gifts after this call.
              GetFilteredAndSortedGiftsByTotalRedemptionPoints(Gifts);
            }
          }

          // Writes the redeemable unit count into column 8 of each affordable row. A failure
          // empties the whole result rather than returning rows without counts.
          if (!MaxAllowedUnits(AccountId, Gifts, _db_trx.SqlTransaction))
          {
            Gifts.Clear();

            return WCP_ResponseCodes.WCP_RC_ENTRY_DATA_DOES_NOT_MATCH_ANY_ELEMENT;
          }

        }

        return WCP_ResponseCodes.WCP_RC_OK;
      }
      catch (Exception _ex)
      {
        // Any exception, including ones rethrown by the total-points or filter steps, ends here.
        // The partial lists are cleared and the not-match code is returned.
        Log.Exception(_ex);
        Gifts.Clear();
        return WCP_ResponseCodes.WCP_RC_ENTRY_DATA_DOES_NOT_MATCH_ANY_ELEMENT;
      }
    } // GetPlayerGiftsInternal

    /// <summary>
    /// Reads every row of the gift query and routes it. Affordable rows go to Gifts.Tables[0].
    /// Unaffordable rows accepted by AddRowToNextGifts go to Gifts.Tables[1]. Every row that passes
    /// the filters is also recorded in GiftsAllWithoutFilters, in the table matching its
    /// affordability. Reader ordinals here follow the SELECT column order of GetGiftsQuery.
    /// </summary>
    private static void ProcessGiftSqlReader(DataSet Gifts,
                                             Decimal player_points,
                                             Decimal future_player_points,
                                             Decimal future_pct_points,
                                             Int32 min_gifts,
                                             Int32 max_gifts,
                                             Int32 holder_level,
                                             Int32 holder_gender,
                                             bool is_vip,
                                             DataSet GiftsAllWithoutFilters,
                                             SqlDataReader sql_reader)
    {
      while (sql_reader.Read())
      {
        // Reader column 21 is GI_VIP. Misc.IsVIP decides from the holder flag and the gift flag
        // whether the row is visible. Rows that fail this check are not recorded anywhere.
        if (Misc.IsVIP(is_vip, sql_reader.GetBoolean(21)))
        {
          DataRow _row;
          DataRow _all_available_gifts_row;
          Decimal _price_points;
          // Reader column 37 is the GIFT_SOURCE alias: 0 for catalog, 1 for promotion, 2 for
          // drawing and 3 for drawing execution, as the SQL comments label them. NULL is treated
          // as 0.
          Int32 _filter_by_max_level = (sql_reader.IsDBNull(37) ? 0 : sql_reader.GetInt32(37));

          _price_points = sql_reader.IsDBNull(1) ? 0 : sql_reader.GetDecimal(1);

          // Catalog rows (source 0) with no positive price for the holder's level are dropped.
          // Non-catalog rows are kept even at 0 points.
          if (_price_points <= 0 && _filter_by_max_level == 0)
          {
            continue;
          }

          // Level and gender filters apply only to drawing rows (source 2) with a non-zero draw id
          // in column 10. Column 19 is the level filter and column 20 the gender filter, which the
          // draw branch of the query fills from DR_LEVEL_FILTER and DR_GENDER_FILTER.
          if (sql_reader.GetInt64(10) != 0 
            && _filter_by_max_level == 2
            && (!(Misc.IsLevelAllowed(holder_level, sql_reader.GetInt32(19)))
                || !(Misc.IsGenderAllowed(holder_gender, (DrawGenderFilter)sql_reader.GetInt32(20))))
          )
          {
            continue;
          }

          // A price equal to the balance counts as affordable. With 1000 points, a 1000-point gift
          // goes to Tables[0].
          if (_price_points <= player_points)
          {
            // User might redeem this gift
            _row = Gifts.Tables[0].NewRow();
            _all_available_gifts_row = GiftsAllWithoutFilters.Tables[0].NewRow();
            AsignValuesToRow(_all_available_gifts_row, sql_reader);
            _all_available_gifts_row.Table.Rows.Add(_all_available_gifts_row);
          }
          else
          {
            // Gift out of reach for now (but user might redeem it soon)
            if (!AddRowToNextGifts(Gifts,
                                   future_player_points,
                                   future_pct_points,
                                   min_gifts,
                                   max_gifts,
                                   _price_points))
            {
              // Rejected next gifts still go into the unfiltered copy's second table, so the
              // total-points step can use them as upper bounds.
              _all_available_gifts_row = GiftsAllWithoutFilters.Tables[1].NewRow();
              AsignValuesToRow(_all_available_gifts_row, sql_reader);
              _all_available_gifts_row.Table.Rows.Add(_all_available_gifts_row);
              continue;
            }

            _row = Gifts.Tables[1].NewRow();
            _all_available_gifts_row = GiftsAllWithoutFilters.Tables[1].NewRow();
            AsignValuesToRow(_all_available_gifts_row, sql_reader);
            _all_available_gifts_row.Table.Rows.Add(_all_available_gifts_row);
          }

          // _row was created from either Tables[0] or Tables[1] above. Rows.Add on its own Table
          // puts it in the matching list.
          AsignValuesToRow(_row, sql_reader);
          _row.Table.Rows.Add(_row);
        }
      }
    }

    /// <summary>
    /// Decides whether an unaffordable gift joins Tables[1]. A gift is "close" when no extra
    /// percentage is set, or when its price is within the boosted balance. Close gifts are accepted
    /// until max_gifts is reached. Far gifts are accepted only while Tables[1] holds fewer than
    /// min_gifts rows. Example: 1000 points, 20 percent, min 3, max 5 gives a ceiling of 1200. A
    /// 1100 gift is accepted while the list has fewer than 5 rows. A 1500 gift is accepted only
    /// while it has fewer than 3.
    /// </summary>
    private static Boolean AddRowToNextGifts(DataSet Gifts,

                                             Decimal future_player_points,
                                             Decimal future_pct_points,
                                             Int32 min_gifts,
                                             Int32 max_gifts,
                                             Decimal price_points)
    {
      Boolean _is_a_close_gift;
      Boolean _is_an_accepted_gift;

      _is_a_close_gift = false;
      _is_an_accepted_gift = false;
      // With no extra percentage every gift counts as close. With a percentage, a zero boosted
      // balance (zero points) makes no gift close.
      if (future_pct_points == 0 || (future_player_points > 0 && price_points <= future_player_points))
      {
        _is_a_close_gift = true;
        _is_an_accepted_gift = _is_a_close_gift;
      }

      // Admits any gift, close or not, while the list is below the configured minimum. This
      // applies only when a percentage is set.
      if (future_pct_points > 0 && min_gifts > 0)
      {
        if (Gifts.Tables[1].Rows.Count < min_gifts)
        {
          _is_an_accepted_gift = true;
        }
      }

      if (max_gifts > 0)
      {
        // When a cap exists, it overrides both earlier outcomes. Once Tables[1] holds max_gifts
        // rows, nothing more is accepted, and below the cap this may set acceptance back to true.
        _is_an_accepted_gift = (Gifts.Tables[1].Rows.Count < max_gifts);
      }

      // Do not include expensive gifts if max gifts not reached
      if (_is_an_accepted_gift
         && !_is_a_close_gift
         && future_pct_points > 0
         && Gifts.Tables[1].Rows.Count >= min_gifts)
      {
        _is_an_accepted_gift = false;
      }

      return _is_an_accepted_gift;
    }

    private static void AddParametersToGiftQuery(Int64 AccountId,
                                                 DateTime today,
                                                 DateTime first_day_of_month,
                                                 Boolean IsInTouchTerminal,
                                                 Decimal PlayerRedeemptionPoints,
                                                 SqlCommand sql_cmd)
    {
      sql_cmd.Parameters.Add("@pGiftTypeObject", SqlDbType.Int).Value = GIFT_TYPE.OBJECT;
      sql_cmd.Parameters.Add("@pGiftTypeNRC", SqlDbType.Int).Value = GIFT_TYPE.NO_REDEEMABLE;
      sql_cmd.Parameters.Add("@pGiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.RECHARGE_REQUEST;
      sql_cmd.Parameters.Add("@pGiftTypeServices", SqlDbType.Int).Value = GIFT_TYPE.SERVICES;
      sql_cmd.Parameters.Add("@pGiftTypeDrawNumbers", SqlDbType.Int).Value = GIFT_TYPE.DRAW_NUMBERS;
      sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
      sql_cmd.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = today;
      sql_cmd.Parameters.Add("@pFirstDayOfMonth", SqlDbType.DateTime).Value = first_day_of_month;
      sql_cmd.Parameters.Add("@pGiftStatusEarned", SqlDbType.Int).Value = Legacy.GIFT_REQUEST_STATUS.EARNED;
      sql_cmd.Parameters.Add("@pIsInTouchTerminal", SqlDbType.Bit).Value = IsInTouchTerminal;
      sql_cmd.Parameters.Add("@pPlayerPoints", SqlDbType.Decimal).Value = PlayerRedeemptionPoints;

      // Same two feature checks as AddFunPlays and the earned-gifts query. If they ever differ,
      // the SQL references an undeclared parameter, or the parameter is bound but unused.
      if (FeatureFunPlays.IsFeatureFunPlaysEnabled() && FeatureFunPlays.IsFunPlaysEnabled())
      {
        sql_cmd.Parameters.Add("@GiftTypeFunCredits", SqlDbType.Int).Value = GIFT_TYPE.FUN_CREDITS;
      }
    }

    /// <summary>
    /// Copies one reader row into a DataRow by position. Positions 0 to 18 map to reader columns 0
    /// to 18. From position 19 on, each row column takes the reader column three higher (row 19
    /// from reader 22, and so on up to row 34 from reader 37). Reader columns 19 to 21 (level
    /// filter, gender filter, VIP) are therefore not copied. NULLs become 0, false or an empty
    /// string, according to the type.
    /// </summary>
    private static void AsignValuesToRow(DataRow row, SqlDataReader sql_reader)
    {
      row[0] = sql_reader.GetInt64(0);                  // Gift.ID
      row[1] = sql_reader.IsDBNull(1) ? 0 : sql_reader.GetDecimal(1);    // Gift.Points
      row[2] = sql_reader.GetString(2);                 // Gift.Name
      row[3] = sql_reader.GetString(3);                 // Gift.Description
      row[4] = sql_reader.IsDBNull(4) ? 0 : sql_reader.GetInt64(4);      // Gift.SmallResourceId
      row[5] = sql_reader.IsDBNull(5) ? 0 : sql_reader.GetInt64(5);      // Gift.LargeResourceId
      row[6] = sql_reader.GetInt32(6);                  // Gift.Type
      // Stock is read as a 64-bit value and capped to fit an Int32 column. A stock of 5000000000
      // is stored as 2147483647.
      row[7] = sql_reader.GetInt64(7) > Int32.MaxValue
                 ? Int32.MaxValue
                 : (Int32)sql_reader.GetInt64(7);       // Gift.CurrentStock
      row[8] = sql_reader.GetInt32(8);                  // Gift.MaxAllowedUnits
      row[9] = sql_reader.IsDBNull(9) ? 0 : sql_reader.GetDecimal(9);    // Gift.NonRedeemableDevolution
      row[10] = sql_reader.GetInt64(10);                 // Gift.DrawId
      row[11] = sql_reader.IsDBNull(11) ? 0 : sql_reader.GetInt32(11);     // Gift.AccountDailyLimit
      row[12] = sql_reader.IsDBNull(12) ? 0 : sql_reader.GetInt32(12);     // Gift.AccountDailyTotalSpent
      row[13] = sql_reader.IsDBNull(13) ? 0 : sql_reader.GetInt32(13);     // Gift.AccountMonthlyLimit
      row[14] = sql_reader.IsDBNull(14) ? 0 : sql_reader.GetInt32(14);     // Gift.AccountMonthlyTotalSpent
      row[15] = sql_reader.IsDBNull(15) ? 0 : sql_reader.GetInt32(15);     // Gift.GlobalDailyLimit
      row[16] = sql_reader.IsDBNull(16) ? 0 : sql_reader.GetInt32(16);     // Gift.GlobalDailyTotalSpent
      row[17] = sql_reader.IsDBNull(17) ? 0 : sql_reader.GetInt32(17);     // Gift.GlobalMonthlyLimit
      row[18] = sql_reader.IsDBNull(18) ? 0 : sql_reader.GetInt32(18);     // Gift.GlobalMonthlyTotalSpent
      // Following the three-column shift, row columns 19 to 29 hold, in order, the values aliased
      // PM_CREDIT_TYPE, GI_POINTS_TO_CREDITS_ID, PTC_TOTAL_REDEMPTION_POINTS_ENABLED,
      // PTC_NAME_PREFIX, GI_AVAILABLE, GI_AWARD_ON_PROMOBOX, the four TOT_REQUESTED totals and
      // PTC_ENABLED. Later steps read these by column name.
      row[19] = sql_reader.IsDBNull(22) ? 0 : sql_reader.GetInt32(22);     // Gift.DrawLevelFilter
      row[20] = sql_reader.IsDBNull(23) ? 0 : sql_reader.GetInt64(23);     // Gift.DrawGenderFilter
      row[21] = sql_reader.IsDBNull(24) ? 0 : sql_reader.GetInt32(24);     // Gift.IsVip
      row[22] = sql_reader.IsDBNull(25) ? string.Empty : sql_reader.GetString(25);   // Gift.CreditType
      row[23] = sql_reader.IsDBNull(26) ? false : sql_reader.GetBoolean(26);     // Gift.PointsToCreditEnabled
      row[24] = sql_reader.IsDBNull(27) ? false : sql_reader.GetBoolean(27);     // Gift.TotalRedemptionPointsEnabled
      row[25] = sql_reader.IsDBNull(28) ? 0 : sql_reader.GetInt32(28);     // Gift.ReqAccountDailyTotalSpent
      row[26] = sql_reader.IsDBNull(29) ? 0 : sql_reader.GetInt32(29);     // Gift.ReqAccountMonthTotalSpent
      row[27] = sql_reader.IsDBNull(30) ? 0 : sql_reader.GetInt32(30);     // Gift.ReqGlobalDailyTotalSpent
      row[28] = sql_reader.IsDBNull(31) ? 0 : sql_reader.GetInt32(31);     // Gift.ReqGlobalMonthlyTotalSpent
      row[29] = sql_reader.IsDBNull(32) ? false : sql_reader.GetBoolean(32);     // Gift.PtcEnabled
      row[30] = sql_reader.IsDBNull(33) ? 0 : sql_reader.GetDecimal(33);   //Promogame Price
      row[31] = sql_reader.IsDBNull(34) ? 0 : sql_reader.GetInt64(34);   //Promogame Id
      // A NULL promo-game type defaults to 99, the same value the query emits for rows that have
      // no promo game.
      row[32] = sql_reader.IsDBNull(35) ? (Int64)99 : sql_reader.GetInt32(35);   //Promogame Type
      row[33] = sql_reader.IsDBNull(36) ? 0 : sql_reader.GetInt64(36);   //Promotion Id
      row[34] = sql_reader.IsDBNull(37) ? 0 : sql_reader.GetInt32(37);   //Gift Source
    }

    /// <summary>
    /// Composes a four-part UNION: catalog gifts priced for the holder's level, earned promotion
    /// instances plus open draws (from AddGiftOfTheMonthQuery), and validated draw-win instances.
    /// Every branch must produce the same 38 columns in the same order, because UNION matches
    /// columns by position. The final ORDER BY applies to the whole union.
    /// </summary>
    private static StringBuilder GetGiftsQuery(Boolean IsNotPlayPoint, Int32 holder_level)
    {
      StringBuilder _sb;
      string _gift_points_level_column;
      string _draw_points_level_column;

      _sb = new StringBuilder();
      // Per-level price columns are chosen by name. holder_level 2 reads GI_POINTS_LEVEL2 and
      // DR_POINTS_LEVEL2. The caller has already rejected levels 0 and below.
      _gift_points_level_column = "GI_POINTS_LEVEL" + holder_level;
      _draw_points_level_column = "DR_POINTS_LEVEL" + holder_level;

      // The promo-game flag is inverted once here. The same value must go to AddCommonGiftsColumns
      // and AddPromoGamesInnerJoin, because the selected PG columns exist only when those joins
      // are present.
      AddCommonGiftsColumns(ref _sb, _gift_points_level_column, !IsNotPlayPoint);
      _sb.AppendLine("  FROM   GIFTS                                                                           ");
      AddPromoGamesInnerJoin(ref _sb, !IsNotPlayPoint);
      _sb.AppendLine("  LEFT   JOIN                                                                                                                                         ");
      // Month-to-date request totals per gift. The WHERE clause limits rows to the current month,
      // so ACC_MONTH and GLOBAL_MONTH are plain sums, and the day totals count requests since
      // today's opening. For example, 2 items this account requested today plus 3 earlier this
      // month give ACC_DAY 2 and ACC_MONTH 5.
      _sb.AppendLine("   (SELECT   SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening AND GIN_ACCOUNT_ID    = @pAccountId THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_DAY              ");
      _sb.AppendLine("           , SUM(CASE WHEN GIN_ACCOUNT_ID = @pAccountId                                        THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_MONTH            ");
      _sb.AppendLine("           , SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening                                     THEN GIN_NUM_ITEMS ELSE 0 END) AS GLOBAL_DAY           ");
      _sb.AppendLine("           , SUM(GIN_NUM_ITEMS)                                                                                               AS GLOBAL_MONTH         ");
      _sb.AppendLine("           , GIN_GIFT_ID                                                                                                                              ");
      _sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                                                           ");
      // Rows with request status 3 are left out of every total.
      _sb.AppendLine("     WHERE   GIN_REQUESTED >= @pFirstDayOfMonth  AND GIN_REQUEST_STATUS <> 3                                                                          ");
      _sb.AppendLine("  GROUP BY   GIN_GIFT_ID                                                                                                                              ");
      _sb.AppendLine("   ) AS TOT_REQUESTED ON TOT_REQUESTED.GIN_GIFT_ID = GI_GIFT_ID                                                                                       ");
      _sb.AppendLine(" LEFT JOIN   POINTS_TO_CREDITS                                                                                                                        ");
      _sb.AppendLine("        ON   GI_POINTS_TO_CREDITS_ID = PTC_POINTS_TO_CREDITS_ID                                                                                       ");
      // Object gifts need stock left after outstanding requests: with stock 10 and 10 requests
      // counted, the gift is excluded. The other listed types have no stock condition.
      _sb.AppendLine("     WHERE (    ( GIFTS.GI_TYPE = @pGiftTypeObject                                       ");
      _sb.AppendLine("              AND GIFTS.GI_CURRENT_STOCK > 0                                             ");
      _sb.AppendLine("              AND GIFTS.GI_CURRENT_STOCK > GIFTS.GI_REQUEST_COUNTER)                     ");
      _sb.AppendLine("          OR  GIFTS.GI_TYPE = @pGiftTypeNRC                                              ");
      _sb.AppendLine("          OR  GIFTS.GI_TYPE = @pGiftTypeRC                                               ");
      _sb.AppendLine("          OR  GIFTS.GI_TYPE = @pGiftTypeServices                                         ");
      AddFunPlays(ref _sb);
      _sb.AppendLine("           )                                                                             ");
      // Appended after the closing parenthesis, so when IsNotPlayPoint is true it narrows only
      // this catalog branch, to type codes 0 and 3.
      AddGiftFilterByType(ref _sb, !IsNotPlayPoint);
      // UNION, not UNION ALL, so rows that are identical across branches appear once.
      _sb.AppendLine("     UNION                                                                               ");
      AddGiftOfTheMonthQuery(ref _sb, _draw_points_level_column);
      _sb.AppendLine("     UNION                                                                               ");
      AddGiftOfDraws(ref _sb);
      // Ordering by price ascending is what ProcessGiftSqlReader relies on when it fills Tables[1]
      // up to its minimum and maximum counts.
      _sb.AppendLine("ORDER BY GI_POINTS ASC                                                                   ");
      _sb.AppendLine("       , GI_NAME ASC                                                                     ");
      return _sb;
    }

    /// <summary>
    /// Emits the SELECT list shared by the catalog branch. Placeholder zeros keep positional
    /// alignment with the other union branches, and the last five columns come from
    /// AddPromoGameInfo.
    /// </summary>
    private static void AddCommonGiftsColumns(ref StringBuilder sb, string PointsColumn, Boolean IsPlayPoint)
    {
      sb.AppendLine("SELECT   GI_GIFT_ID                                                                             ");
      sb.AppendLine("       , " + PointsColumn + "                           AS GI_POINTS                            ");
      // Uses the kiosk text when it is non-empty, otherwise the gift name.
      sb.AppendLine("       , CASE WHEN LEN(GI_TEXT_ON_PROMOBOX) > 0                                                 ");
      sb.AppendLine("              THEN ISNULL (GI_TEXT_ON_PROMOBOX, GI_NAME)                                        ");
      sb.AppendLine("              ELSE GI_NAME END                          AS GI_NAME                              ");
      sb.AppendLine("       , GI_DESCRIPTION                                                                         ");
      sb.AppendLine("       , GI_SMALL_RESOURCE_ID                                                                   ");
      // Touch terminals get the alternate small image id in the large-resource position, so
      // readers of column 5 need no special case.
      sb.AppendLine("       , CASE WHEN @pIsInTouchTerminal = 0                                                      ");
      sb.AppendLine("              THEN GI_LARGE_RESOURCE_ID                                                         ");
      sb.AppendLine("              ELSE GI_SMALL_RESOURCE_ID_55 END          AS GI_LARGE_RESOURCE_ID                 ");
      sb.AppendLine("       , GI_TYPE                                                                                ");
      sb.AppendLine("       , GI_CURRENT_STOCK                                                                       ");
      // Catalog rows report 0 units here. MaxAllowedUnits later computes the real value into this
      // position.
      sb.AppendLine("       , 0                                              AS GI_MAX_ALLOWED_UNITS                 ");
      sb.AppendLine("       , GI_CONVERSION_TO_NRC                           AS GI_NON_REDEEMABLE                    ");
      sb.AppendLine("       , 0                                              AS GI_EXTERNAL_IDENTIFIER               ");
      sb.AppendLine("       , ISNULL(GI_ACCOUNT_DAILY_LIMIT     , 0)         AS GI_ACCOUNT_DAILY_LIMIT               ");
      sb.AppendLine("       , ISNULL(GI_ACCOUNT_MONTHLY_LIMIT   , 0)         AS GI_ACCOUNT_MONTHLY_LIMIT             ");
      sb.AppendLine("       , ISNULL(GI_GLOBAL_DAILY_LIMIT      , 0)         AS GI_GLOBAL_DAILY_LIMIT                ");
      sb.AppendLine("       , ISNULL(GI_GLOBAL_MONTHLY_LIMIT    , 0)         AS GI_GLOBAL_MONTHLY_LIMIT              ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_DAY      , 0)         AS REQ_ACCOUNT_DAILY_TOTAL_SPENT        ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_MONTH    , 0)         AS REQ_ACCOUNT_MONTH_TOTAL_SPENT        ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_DAY   , 0)         AS REQ_GLOBAL_DAILY_TOTAL_SPENT         ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_MONTH , 0)         AS REQ_GLOBAL_MONTHLY_TOTAL_SPENT       ");
      sb.AppendLine("       , 0                                              AS GI_DRAW_LEVEL_FILTER                 ");
      sb.AppendLine("       , 0                                              AS GI_GENDER_FILTER                     ");
      sb.AppendLine("       , ISNULL(GI_VIP, 0)                              AS GI_VIP                               ");
      sb.AppendLine("       , 0                                              AS PM_CREDIT_TYPE                       ");
      sb.AppendLine("       , ISNULL(GI_POINTS_TO_CREDITS_ID,0)              AS GI_POINTS_TO_CREDITS_ID              ");
      sb.AppendLine("       , ISNULL(PTC_TOTAL_REDEMPTION_POINTS_ENABLED, 0) AS PTC_TOTAL_REDEMPTION_POINTS_ENABLED  ");
      sb.AppendLine("       , ISNULL(PTC_NAME_PREFIX, '')                    AS PTC_NAME_PREFIX                      ");
      sb.AppendLine("       , ISNULL(GI_AVAILABLE, 0)                        AS GI_AVAILABLE                         ");
      sb.AppendLine("       , ISNULL(GI_AWARD_ON_PROMOBOX, 0)                AS GI_AWARD_ON_PROMOBOX                 ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_DAY, 0)               AS TOT_REQUESTED_ACC_DAY                ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)             AS TOT_REQUESTED_ACC_MONTH              ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)            AS TOT_REQUESTED_GLOBAL_DAY             ");
      sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0)          AS TOT_REQUESTED_GLOBAL_MONTH           ");
      sb.AppendLine("       , ISNULL(PTC_ENABLED, 0)                         AS PTC_ENABLED                          ");
      // Supplies PG_PRICE, PG_ID, PG_TYPE, PM_PROMOTION_ID and GIFT_SOURCE, making up the 38
      // columns.
      AddPromoGameInfo(ref sb, IsPlayPoint);
    }

    /// <summary>
    /// Adds the fun-credits type to the catalog type filter only when both feature checks pass.
    /// </summary>
    private static void AddFunPlays(ref StringBuilder sb)
    {
      if (FeatureFunPlays.IsFeatureFunPlaysEnabled() && FeatureFunPlays.IsFunPlaysEnabled())
      {
        sb.AppendLine("               OR   GIFTS.GI_TYPE = @GiftTypeFunCredits                                                                                             ");
      }
    }

    /// <summary>
    /// Emits two SELECTs joined by UNION. The first lists this account's earned, unexpired gift
    /// instances linked to an account promotion through GIN_DATA_01 (source 1). The second lists
    /// open draws whose level price is positive (source 2). PointsCoilumn is the DR_POINTS_LEVEL
    /// column for the holder's level.
    /// </summary>
    private static void AddGiftOfTheMonthQuery(ref StringBuilder sb, string PointsCoilumn)
    {
      sb.AppendLine("      SELECT   GI_GIFT_ID                                                                                                                             ");
      // For earned instances the price is the points recorded on the instance, not a per-level
      // catalog price.
      sb.AppendLine("             , GIN_POINTS                            AS GI_POINTS                                                                                     ");
      sb.AppendLine("             , CASE WHEN LEN(GI_TEXT_ON_PROMOBOX) > 0 THEN ISNULL(GI_TEXT_ON_PROMOBOX, GI_NAME)                                                       ");
      sb.AppendLine("                    ELSE GI_NAME END AS GI_NAME                                                                                                       ");
      sb.AppendLine("             , GI_DESCRIPTION                                                                                                                         ");
      sb.AppendLine("             , GI_SMALL_RESOURCE_ID                                                                                                                   ");
      sb.AppendLine("             , CASE WHEN @pIsInTouchTerminal = 0 THEN GI_LARGE_RESOURCE_ID ELSE GI_SMALL_RESOURCE_ID_55 END AS GI_LARGE_RESOURCE_ID                   ");
      sb.AppendLine("             , GI_TYPE                                                                                                                                ");
      sb.AppendLine("             , GI_CURRENT_STOCK                                                                                                                       ");
      sb.AppendLine("             , 0                                     AS GI_MAX_ALLOWED_UNITS                                                                          ");
      sb.AppendLine("             , GI_CONVERSION_TO_NRC                  AS GI_NON_REDEEMABLE                                                                             ");
      sb.AppendLine("             , 0                                     AS GI_EXTERNAL_IDENTIFIER                                                                        ");
      sb.AppendLine("             , ISNULL(GI_ACCOUNT_DAILY_LIMIT, 0)     AS GI_ACCOUNT_DAILY_LIMIT                                                                        ");
      sb.AppendLine("             , ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0)   AS GI_ACCOUNT_MONTHLY_LIMIT                                                                      ");
      sb.AppendLine("             , ISNULL(GI_GLOBAL_DAILY_LIMIT, 0)      AS GI_GLOBAL_DAILY_LIMIT                                                                         ");
      sb.AppendLine("             , ISNULL(GI_GLOBAL_MONTHLY_LIMIT, 0)    AS GI_GLOBAL_MONTHLY_LIMIT                                                                       ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_DAY, 0)      AS REQ_ACCOUNT_DAILY_TOTAL_SPENT                                                                 ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)    AS REQ_ACCOUNT_MONTH_TOTAL_SPENT                                                                 ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)   AS REQ_GLOBAL_DAILY_TOTAL_SPENT                                                                  ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0) AS REQ_GLOBAL_MONTHLY_TOTAL_SPENT                                                                ");
      sb.AppendLine("             , 0                                     AS GI_DRAW_LEVEL_FILTER                                                                          ");
      sb.AppendLine("             , 0                                     AS GI_GENDER_FILTER                                                                              ");
      sb.AppendLine("             , ISNULL(GI_VIP, 0)                     AS GI_VIP                                                                                        ");
      sb.AppendLine("             , PM_CREDIT_TYPE                        AS PM_CREDIT_TYPE                                                                                ");
      sb.AppendLine("             , CAST(0 AS BIGINT)                     AS GI_POINTS_TO_CREDITS_ID                                                                       ");
      sb.AppendLine("             , CAST(0 AS INT)                        AS PTC_TOTAL_REDEMPTION_POINTS_ENABLED                                                           ");
      sb.AppendLine("             , ''                                    AS PTC_NAME_PREFIX                                                                               ");
      sb.AppendLine("             , ISNULL(GI_AVAILABLE, 0)               AS GI_AVAILABLE                                                                                  ");
      sb.AppendLine("             , ISNULL(GI_AWARD_ON_PROMOBOX, 0)       AS GI_AWARD_ON_PROMOBOX                                                                          ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_DAY, 0)      AS TOT_REQUESTED_ACC_DAY                                                                         ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)    AS TOT_REQUESTED_ACC_MONTH                                                                       ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)   AS TOT_REQUESTED_GLOBAL_DAY                                                                      ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0) AS TOT_REQUESTED_GLOBAL_MONTH                                                                    ");
      sb.AppendLine("             , CAST(0 AS BIT)                        AS PTC_ENABLED                                                                                   ");
      sb.AppendLine("             , 0                                     AS PG_PRICE                                                                                      ");
      sb.AppendLine("             , 0                                     AS PG_ID                                                                                         ");
      sb.AppendLine("             , 99                                    AS PG_TYPE                                                                                       ");
      sb.AppendLine("             , CAST(0 AS BIGINT)                     AS PM_PROMOTION_ID                                                                               ");
      sb.AppendLine("             , 1                                     AS GIFT_SOURCE -- Promotion                                                                      ");
      sb.AppendLine("        FROM   GIFT_INSTANCES                                                                                                                         ");
      sb.AppendLine("  INNER JOIN   GIFTS ON GIN_GIFT_ID = GI_GIFT_ID                                                                                                      ");
      // The inner joins drop instances whose GIN_DATA_01 has no matching account promotion or
      // promotion.
      sb.AppendLine("  INNER JOIN   ACCOUNT_PROMOTIONS ON ACP_UNIQUE_ID    = GIN_DATA_01                                                                                   ");
      sb.AppendLine("  INNER JOIN   PROMOTIONS         ON PM_PROMOTION_ID  = ACP_PROMO_ID                                                                                  ");
      sb.AppendLine("  LEFT   JOIN                                                                                                                                         ");
      sb.AppendLine("   (SELECT   SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening AND GIN_ACCOUNT_ID    = @pAccountId THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_DAY              ");
      sb.AppendLine("           , SUM(CASE WHEN GIN_ACCOUNT_ID = @pAccountId                                        THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_MONTH            ");
      sb.AppendLine("           , SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening                                     THEN GIN_NUM_ITEMS ELSE 0 END) AS GLOBAL_DAY           ");
      sb.AppendLine("           , SUM(GIN_NUM_ITEMS)                                                                                               AS GLOBAL_MONTH         ");
      sb.AppendLine("           , GIN_GIFT_ID                                                                                                                              ");
      sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                                                           ");
      sb.AppendLine("     WHERE   GIN_REQUESTED >= @pFirstDayOfMonth  AND GIN_REQUEST_STATUS <> 3                                                                          ");
      sb.AppendLine("  GROUP BY   GIN_GIFT_ID                                                                                                                              ");
      sb.AppendLine("   ) AS TOT_REQUESTED ON TOT_REQUESTED.GIN_GIFT_ID = GI_GIFT_ID                                                                                       ");
      // Restricts to this account's instances in the earned status that have not expired by the
      // server clock. GETDATE is evaluated on the database server.
      sb.AppendLine("       WHERE   GIN_ACCOUNT_ID = @pAccountId                                                                                                           ");
      sb.AppendLine("\t       AND   GIN_REQUEST_STATUS = @pGiftStatusEarned                                                                                                 ");
      sb.AppendLine("        AND\tGIN_EXPIRATION > GETDATE()                                                                                                               ");
      sb.AppendLine("     AND NOT   GIN_DATA_01 IS NULL                                                                                                                    ");
      sb.AppendLine(" UNION                                                                                                                                                ");
      // Draw rows use gift id 0 and carry the draw id in GI_EXTERNAL_IDENTIFIER, which
      // ProcessGiftSqlReader tests to apply level and gender filters.
      sb.AppendLine(" SELECT  0                                AS GI_GIFT_ID                                                                                               ");
      sb.AppendLine("       , " + PointsCoilumn + "            AS GI_POINTS                                                                                                ");
      sb.AppendLine("       , CASE WHEN LEN(DR_TEXT_ON_PROMOBOX) > 0 THEN ISNULL (DR_TEXT_ON_PROMOBOX, DR_NAME) ELSE DR_NAME END AS GI_NAME                                ");
      sb.AppendLine("       , DR_NAME                          AS GI_DESCRIPTION                                                                                           ");
      sb.AppendLine("       , ISNULL(DR_SMALL_RESOURCE_ID, 0)  AS GI_SMALL_RESOURCE_ID                                                                                     ");
      sb.AppendLine("       , CASE WHEN @pIsInTouchTerminal = 0 THEN ISNULL(DR_LARGE_RESOURCE_ID, 0) ELSE ISNULL(DR_SMALL_RESOURCE_ID_55, 0) END AS GI_LARGE_RESOURCE_ID   ");
      sb.AppendLine("       , @pGiftTypeDrawNumbers            AS GI_TYPE                                                                                                  ");
      // Remaining draw numbers. For a draw from 1 to 100 that has issued none (last number -1),
      // the stock is 100 - 1 + 1 = 100. If the last issued number is 40, the stock is 100 - 40 =
      // 60.
      sb.AppendLine("       , CASE WHEN DR_LAST_NUMBER = -1                                                                                                                ");
      sb.AppendLine("              THEN DR_MAX_NUMBER - DR_INITIAL_NUMBER + 1                                                                                              ");
      sb.AppendLine("              ELSE DR_MAX_NUMBER - DR_LAST_NUMBER                                                                                                     ");
      sb.AppendLine("         END AS GI_CURRENT_STOCK                                                                                                                      ");
      sb.AppendLine("       , 0                               AS GI_MAX_ALLOWED_UNITS                                                                                      ");
      sb.AppendLine("       , DR_NUMBER_PRICE                 AS GI_NON_REDEEMABLE                                                                                         ");
      sb.AppendLine("       , DR_ID                           AS GI_EXTERNAL_IDENTIFIER                                                                                    ");
      // Eight unnamed zeros fill the four limit and four request-total positions. Their names come
      // from the first SELECT of the union.
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , 0                                                                                                                                            ");
      sb.AppendLine("       , DR_LEVEL_FILTER                 AS GI_DRAW_LEVEL_FILTER                                                                                      ");
      sb.AppendLine("       , DR_GENDER_FILTER                AS GI_GENDER_FILTER                                                                                          ");
      sb.AppendLine("       , ISNULL(DR_VIP, 0)               AS GI_VIP                                                                                                    ");
      sb.AppendLine("       , 0                               AS PM_CREDIT_TYPE                                                                                            ");
      sb.AppendLine("       , CAST(0 AS BIGINT)               AS GI_POINTS_TO_CREDITS_ID                                                                                   ");
      sb.AppendLine("       , CAST(0 AS INT)                  AS PTC_TOTAL_REDEMPTION_POINTS_ENABLED                                                                       ");
      sb.AppendLine("       , ''                              AS PTC_NAME_PREFIX                                                                                           ");
      sb.AppendLine("       , CAST(1 AS BIT)                  AS GI_AVAILABLE                                                                                              ");
      sb.AppendLine("       , DR_AWARD_ON_PROMOBOX            AS GI_AWARD_ON_PROMOBOX                                                                                      ");
      sb.AppendLine("       , CAST(0 AS INT)                  AS TOT_REQUESTED_ACC_DAY                                                                                     ");
      sb.AppendLine("       , CAST(0 AS INT)                  AS TOT_REQUESTED_ACC_MONTH                                                                                   ");
      sb.AppendLine("       , CAST(0 AS INT)                  AS TOT_REQUESTED_GLOBAL_DAY                                                                                  ");
      sb.AppendLine("       , CAST(0 AS INT)                  AS TOT_REQUESTED_GLOBAL_MONTH                                                                                ");
      sb.AppendLine("       , CAST(0 AS BIT)                  AS PTC_ENABLED                                                                                               ");
      sb.AppendLine("       , 0                               AS PG_PRICE                                                                                                  ");
      sb.AppendLine("       , 0                               AS PG_ID                                                                                                     ");
      sb.AppendLine("       , 99                              AS PG_TYPE                                                                                                   ");
      sb.AppendLine("       , CAST(0 AS BIGINT)               AS PM_PROMOTION_ID                                                                                           ");
      sb.AppendLine("       , 2                               AS GIFT_SOURCE -- Drawing                                                                                    ");
      sb.AppendLine("  FROM   DRAWS                                                                                                                                        ");
      // Only running draws with numbers left, a positive price for this level and the kiosk award
      // flag set are offered.
      sb.AppendLine(" WHERE   DR_STARTING_DATE <= GETDATE ()                                                                                                               ");
      sb.AppendLine("   AND   DR_ENDING_DATE   >  GETDATE ()                                                                                                               ");
      sb.AppendLine("   AND   DR_STATUS        = 0                                                                                                                         ");
      sb.AppendLine("   AND   DR_LAST_NUMBER   < DR_MAX_NUMBER                                                                                                             ");
      sb.AppendLine("   AND   " + PointsCoilumn + " > 0                                                                                                                    ");
      sb.AppendLine("   AND   DR_AWARD_ON_PROMOBOX = 1                                                                                                                     ");
    }

    /// <summary>
    /// Emits the branch for this account's earned, unexpired gift instances that are attached to a
    /// winning entry of a draw execution with status 3, which the SQL labels Validated. These rows
    /// carry GIFT_SOURCE 3 and credit type 10.
    /// </summary>
    private static void AddGiftOfDraws(ref StringBuilder sb)
    {
      sb.AppendLine("      SELECT   GI_GIFT_ID                                                                                                                             ");
      sb.AppendLine("             , GIN_POINTS                            AS GI_POINTS                                                                                     ");
      sb.AppendLine("             , CASE WHEN LEN(GI_TEXT_ON_PROMOBOX) > 0 THEN ISNULL(GI_TEXT_ON_PROMOBOX, GI_NAME)                                                       ");
      sb.AppendLine("                    ELSE GI_NAME END AS GI_NAME                                                                                                       ");
      sb.AppendLine("             , GI_DESCRIPTION                                                                                                                         ");
      sb.AppendLine("             , GI_SMALL_RESOURCE_ID                                                                                                                   ");
      sb.AppendLine("             , CASE WHEN @pIsInTouchTerminal = 0 THEN GI_LARGE_RESOURCE_ID ELSE GI_SMALL_RESOURCE_ID_55 END AS GI_LARGE_RESOURCE_ID                   ");
      sb.AppendLine("             , GI_TYPE                                                                                                                                ");
      sb.AppendLine("             , GI_CURRENT_STOCK                                                                                                                       ");
      sb.AppendLine("             , 0                                     AS GI_MAX_ALLOWED_UNITS                                                                          ");
      sb.AppendLine("             , GI_CONVERSION_TO_NRC                  AS GI_NON_REDEEMABLE                                                                             ");
      sb.AppendLine("             , 0                                     AS GI_EXTERNAL_IDENTIFIER                                                                        ");
      sb.AppendLine("             , ISNULL(GI_ACCOUNT_DAILY_LIMIT, 0)     AS GI_ACCOUNT_DAILY_LIMIT                                                                        ");
      sb.AppendLine("             , ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0)   AS GI_ACCOUNT_MONTHLY_LIMIT                                                                      ");
      sb.AppendLine("             , ISNULL(GI_GLOBAL_DAILY_LIMIT, 0)      AS GI_GLOBAL_DAILY_LIMIT                                                                         ");
      sb.AppendLine("             , ISNULL(GI_GLOBAL_MONTHLY_LIMIT, 0)    AS GI_GLOBAL_MONTHLY_LIMIT                                                                       ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_DAY, 0)      AS REQ_ACCOUNT_DAILY_TOTAL_SPENT                                                                 ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)    AS REQ_ACCOUNT_MONTH_TOTAL_SPENT                                                                 ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)   AS REQ_GLOBAL_DAILY_TOTAL_SPENT                                                                  ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0) AS REQ_GLOBAL_MONTHLY_TOTAL_SPENT                                                                ");
      sb.AppendLine("             , 0                                     AS GI_DRAW_LEVEL_FILTER                                                                          ");
      sb.AppendLine("             , 0                                     AS GI_GENDER_FILTER                                                                              ");
      sb.AppendLine("             , ISNULL(GI_VIP, 0)                     AS GI_VIP                                                                                        ");
      sb.AppendLine("             , 10                                    AS PM_CREDIT_TYPE                                                                                ");
      sb.AppendLine("             , CAST(0 AS BIGINT)                     AS GI_POINTS_TO_CREDITS_ID                                                                       ");
      sb.AppendLine("             , CAST(0 AS INT)                        AS PTC_TOTAL_REDEMPTION_POINTS_ENABLED                                                           ");
      sb.AppendLine("             , ''                                    AS PTC_NAME_PREFIX                                                                               ");
      sb.AppendLine("             , ISNULL(GI_AVAILABLE, 0)               AS GI_AVAILABLE                                                                                  ");
      sb.AppendLine("             , ISNULL(GI_AWARD_ON_PROMOBOX, 0)       AS GI_AWARD_ON_PROMOBOX                                                                          ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_DAY, 0)      AS TOT_REQUESTED_ACC_DAY                                                                         ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)    AS TOT_REQUESTED_ACC_MONTH                                                                       ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)   AS TOT_REQUESTED_GLOBAL_DAY                                                                      ");
      sb.AppendLine("             , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0) AS TOT_REQUESTED_GLOBAL_MONTH                                                                    ");
      sb.AppendLine("             , CAST(0 AS BIT)                        AS PTC_ENABLED                                                                                   ");
      sb.AppendLine("             , 0                                     AS PG_PRICE                                                                                      ");
      sb.AppendLine("             , 0                                     AS PG_ID                                                                                         ");
      sb.AppendLine("             , 99                                    AS PG_TYPE                                                                                       ");
      sb.AppendLine("             , CAST(0 AS BIGINT)                     AS PM_PROMOTION_ID                                                                               ");
      sb.AppendLine("             , 3                                     AS GIFT_SOURCE -- DrawingExecution                                                               ");
      sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                                                           ");
      sb.AppendLine("      INNER JOIN   GIFTS ON GIN_GIFT_ID = GI_GIFT_ID                                                                                                  ");
      // Winner entries are matched by gift instance id. The instance appears once per matching
      // winning entry, and the outer UNION removes exact duplicates.
      sb.AppendLine("      INNER JOIN DRAWS_EXECUTIONS_ENTRIES ON DEE_GIFT_INSTANCE_ID = GIN_GIFT_INSTANCE_ID                                                              ");
      sb.AppendLine("                                             AND DEE_IS_WINNER = 1                                                                                    ");
      sb.AppendLine("      INNER JOIN DRAWS_EXECUTIONS ON DE_ID = DEE_DRAW_EXECUTIONS_ID                                                                                   ");
      sb.AppendLine("                                  AND DE_STATUS = 3 -- Validated                                                                                      ");
      sb.AppendLine("  LEFT   JOIN                                                                                                                                         ");
      sb.AppendLine("   (SELECT   SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening AND GIN_ACCOUNT_ID    = @pAccountId THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_DAY              ");
      sb.AppendLine("           , SUM(CASE WHEN GIN_ACCOUNT_ID = @pAccountId                                        THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_MONTH            ");
      sb.AppendLine("           , SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening                                     THEN GIN_NUM_ITEMS ELSE 0 END) AS GLOBAL_DAY           ");
      sb.AppendLine("           , SUM(GIN_NUM_ITEMS)                                                                                               AS GLOBAL_MONTH         ");
      sb.AppendLine("           , GIN_GIFT_ID                                                                                                                              ");
      sb.AppendLine("      FROM   GIFT_INSTANCES                                                                                                                           ");
      sb.AppendLine("     WHERE   GIN_REQUESTED >= @pFirstDayOfMonth  AND GIN_REQUEST_STATUS <> 3                                                                          ");
      sb.AppendLine("  GROUP BY   GIN_GIFT_ID                                                                                                                              ");
      sb.AppendLine("   ) AS TOT_REQUESTED ON TOT_REQUESTED.GIN_GIFT_ID = GI_GIFT_ID                                                                                       ");
      sb.AppendLine("      WHERE   GIN_ACCOUNT_ID = @pAccountId                                                                                                            ");
      sb.AppendLine("\t       AND   GIN_REQUEST_STATUS = @pGiftStatusEarned                                                                                                 ");
      sb.AppendLine("        AND   GIN_EXPIRATION > GETDATE()                                                                                                              ");
    }

    /// <summary>
    /// Used for the non-play-point case. The caller passes the inverted IsNotPlayPoint flag, so
    /// this runs when IsNotPlayPoint is true.
    /// </summary>
    private static void AddGiftFilterByType(ref StringBuilder sb, Boolean IsPlayPoint)
    {
      if (!IsPlayPoint)
      {
        sb.AppendLine("   AND  GI_TYPE IN (0,3)                                                                                                                            ");
      }
    }

    /// <summary>
    /// Both branches yield five columns with the same aliases, so the union stays aligned whichever
    /// flag is passed. With play points, any row that has a promo game gets type 3, otherwise 99.
    /// </summary>
    private static void AddPromoGameInfo(ref StringBuilder sb, Boolean IsPlayPoint)
    {
      if (IsPlayPoint)
      {
        sb.AppendLine("       , ISNULL(PG_PRICE, 0)                  AS PG_PRICE                         ");
        sb.AppendLine("       , ISNULL(PG_ID, 0)                     AS PG_ID                            ");
        sb.AppendLine("       , CASE WHEN ISNULL(PG_ID, 0) > 0                                           ");
        sb.AppendLine("              THEN 3  -- PlayPoint (All Gifts with PromoGameId > 0 is PlayPoint)  ");
        sb.AppendLine("              ELSE 99 -- Unknown                                                  ");
        sb.AppendLine("         END                                  AS PG_TYPE                          ");
        sb.AppendLine("       , ISNULL(PM_PROMOTION_ID, 0)           AS PM_PROMOTION_ID                  ");
        sb.AppendLine("       , 0                                    AS GIFT_SOURCE -- Catalog           ");
      }
      else
      {
        sb.AppendLine("       , 0                                    AS PG_PRICE                         ");
        sb.AppendLine("       , 0                                    AS PG_ID                            ");
        sb.AppendLine("       , 99                                   AS PG_TYPE                          ");
        sb.AppendLine("       , CAST(0 AS BIGINT)                    AS PM_PROMOTION_ID                  ");
        sb.AppendLine("       , 0                                    AS GIFT_SOURCE -- Catalog           ");
      }
    }

    /// <summary>
    /// Emits LEFT joins, so catalog gifts without a linked promotion or promo game still appear,
    /// with NULL PG values that AddPromoGameInfo turns into defaults.
    /// </summary>
    private static void AddPromoGamesInnerJoin(ref StringBuilder sb, Boolean IsPlayPoint)
    {
      if (IsPlayPoint)
      {
        sb.AppendLine("  LEFT JOIN PROMOTIONS ON GI_POINTS_TO_CREDITS_ID = PM_POINTS_TO_CREDITS_ID  ");
        sb.AppendLine("  LEFT JOIN PROMOGAMES ON PG_ID = PM_PROMOGAME_ID                            ");
      }
    }

    /// <summary>
    /// Returns one row with the points bucket value, level, gender, VIP flag and email validation
    /// status. GetPlayerGiftsInternal reads these by ordinals 0 to 4 in this order. The email
    /// status has no ISNULL, so a NULL makes GetInt32 throw.
    /// </summary>
    private static StringBuilder GetAccountQuery()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.Length = 0;

      _sb.AppendLine("SELECT   DBO.GETBUCKETVALUE(@pBucketId, @pAccountId)      ");
      _sb.AppendLine("       , ISNULL(AC_HOLDER_LEVEL, 0)  AS AC_HOLDER_LEVEL   ");
      _sb.AppendLine("       , ISNULL(AC_HOLDER_GENDER, 0) AS AC_HOLDER_GENDER  ");
      _sb.AppendLine("       , ISNULL(AC_HOLDER_IS_VIP, 0) AS AC_HOLDER_IS_VIP  ");
      _sb.AppendLine("       , AC_HOLDER_EMAIL_VALIDATION_STATUS                ");
      _sb.AppendLine("  FROM   ACCOUNTS                                         ");
      _sb.AppendLine(" WHERE   AC_ACCOUNT_ID = @pAccountId                      ");

      return _sb;
    }

    /// <summary>
    /// Runs the available and next queries as one batch, producing DataSet tables Table and Table1.
    /// Rows failing the VIP, level, gender or draw-flag checks are removed, the filter-only columns
    /// are dropped, and cancellable gifts are appended as a third table. Returns null after logging
    /// if anything throws.
    /// </summary>
    private static DataSet GetEarnedPendingToPickUpGiftsInternal(CardData cardData)
    {
      StringBuilder _sb;
      DataSet _ds_earned_pending_to_pick_up;
      DateTime _sql_today = Misc.TodayOpening();
      DateTime _sql_1st_day_month = new DateTime(_sql_today.Year, _sql_today.Month, 1, _sql_today.Hour, _sql_today.Minute, _sql_today.Second);

      _sb = new StringBuilder();

      // The two statements are separated by ";" so that Fill creates one DataTable per result set,
      // in this order.
      _sb.AppendLine(GetEarnedPendingToPickUpGiftsQuery(cardData, true));
      _sb.AppendLine(" ; ");
      _sb.AppendLine(GetEarnedPendingToPickUpGiftsQuery(cardData, false));
      _sb.AppendLine(" ; ");

      _ds_earned_pending_to_pick_up = new DataSet();

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlDataAdapter _da = new SqlDataAdapter())
          {
            _da.SelectCommand = new SqlCommand(_sb.ToString());
            // Points are passed as SQL money using the truncated balance, so comparisons use whole
            // points.
            _da.SelectCommand.Parameters.Add("@AccountPoints", SqlDbType.Money).Value = cardData.PlayerTracking.TruncatedPoints.SqlMoney;
            _da.SelectCommand.Parameters.Add("@GiftTypeObject", SqlDbType.Int).Value = GIFT_TYPE.OBJECT;
            _da.SelectCommand.Parameters.Add("@GiftTypeNRC", SqlDbType.Int).Value = GIFT_TYPE.NO_REDEEMABLE;
            _da.SelectCommand.Parameters.Add("@GiftTypeRC", SqlDbType.Int).Value = GIFT_TYPE.RECHARGE_REQUEST;
            _da.SelectCommand.Parameters.Add("@GiftTypeDrawNumbers", SqlDbType.Int).Value = GIFT_TYPE.DRAW_NUMBERS;
            _da.SelectCommand.Parameters.Add("@GiftTypeServices", SqlDbType.Int).Value = GIFT_TYPE.SERVICES;
            _da.SelectCommand.Parameters.Add("@CancelStatus", SqlDbType.Int).Value = Legacy.GIFT_REQUEST_STATUS.CANCELED;
            _da.SelectCommand.Parameters.Add("@AccountId", SqlDbType.BigInt).Value = cardData.AccountId;
            _da.SelectCommand.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = _sql_today;
            _da.SelectCommand.Parameters.Add("@pFirstDayOfMonth", SqlDbType.DateTime).Value = _sql_1st_day_month;
            _da.SelectCommand.Parameters.Add("@RaffleTitle", SqlDbType.NVarChar).Value = Resource.String("STR_RAFFLE_TITLE");

            if (FeatureFunPlays.IsFeatureFunPlaysEnabled() && FeatureFunPlays.IsFunPlaysEnabled())
            {
              _da.SelectCommand.Parameters.Add("@GiftTypeFunCredits", SqlDbType.Int).Value = GIFT_TYPE.FUN_CREDITS;
            }

            // Fill adds rows as Unchanged, which is why Delete below only marks them. The
            // collection keeps its size, so the foreach loop can continue.
            _db_trx.Fill(_da, _ds_earned_pending_to_pick_up);
            foreach (DataTable _dt in _ds_earned_pending_to_pick_up.Tables)
            {
              // Every row is checked against the holder. Column positions follow
              // GetEarnedPendingToPickUpGiftsQuery: 5 is the external id, 11 the level filter, 12
              // the gender filter, 13 VIP, 20 and 21 the flag-requirement values.
              foreach (DataRow _dr in _dt.Rows)
              {
                // Is VIP ??
                if (!Misc.IsVIP(cardData.PlayerTracking.HolderIsVIP, (Boolean)_dr[13]))   // GI_VIP
                {
                  _dr.Delete();

                  continue;
                }
              
                // Check DrawId
                if ((Int64)_dr[5] != 0)   // GI_EXTERNAL_IDENTIFIER
                {
                  // Level filter
                  if (!(Misc.IsLevelAllowed(cardData.PlayerTracking.CardLevel, (Int32)_dr[11])))   // GI_DRAW_LEVEL_FILTER
                  {
                    _dr.Delete();

                    continue;
                  }

                  // Gender filter
                  if (!(Misc.IsGenderAllowed(cardData.PlayerTracking.HolderGender, (DrawGenderFilter)_dr[12])))   // GI_GENDER_FILTER
                  {
                    _dr.Delete();

                    continue;
                  }

                  // When the draw requires flags, the account must pass ValidateAccountDrawsFlags.
                  // A failed flag lookup also removes the row.
                  if (Convert.ToBoolean(_dr[20])   // GI_FLAG_REQUIRE
                    && !ValidateAccountDrawsFlags(cardData.AccountId, (Int64)_dr[5], Convert.ToBoolean(_dr[21]), _db_trx.SqlTransaction))
                  {
                    _dr.Delete();

                    continue;
                  }
                }
              }


              // filter columns
              if (_dt.Columns.Contains("GI_DRAW_LEVEL_FILTER"))
              {
                _dt.Columns.Remove("GI_DRAW_LEVEL_FILTER");
              }

              if (_dt.Columns.Contains("GI_GENDER_FILTER"))
              {
                _dt.Columns.Remove("GI_GENDER_FILTER");
              }

              if (_dt.Columns.Contains("GI_VIP"))
              {
                _dt.Columns.Remove("GI_VIP");
              }

              if (_dt.Columns.Contains("GI_FLAG_REQUIRE"))
              {
                _dt.Columns.Remove("GI_FLAG_REQUIRE");
              }

              if (_dt.Columns.Contains("GI_FLAG_REQUIRE_TYPE"))
              {
                _dt.Columns.Remove("GI_FLAG_REQUIRE_TYPE");
              }

              // Commits the deletions, so marked rows leave the table.
              _dt.AcceptChanges();
            }

            // Cancellable gifts are appended as the third table after columns the caller does not
            // need are removed. Removal is guarded by Contains, so a missing column is not an
            // error.
            DataTable _dt_earned_pending_to_cancel = GiftInstance.GetCancellableGift(cardData.AccountId, _db_trx.SqlTransaction);

            if (_dt_earned_pending_to_cancel.Columns.Contains("GI_DESCRIPTION"))
            {
              _dt_earned_pending_to_cancel.Columns.Remove("GI_DESCRIPTION");
            }

            if (_dt_earned_pending_to_cancel.Columns.Contains("GI_SMALL_RESOURCE_ID"))
            {
              _dt_earned_pending_to_cancel.Columns.Remove("GI_SMALL_RESOURCE_ID");
            }

            if (_dt_earned_pending_to_cancel.Columns.Contains("GI_LARGE_RESOURCE_ID"))
            {
              _dt_earned_pending_to_cancel.Columns.Remove("GI_LARGE_RESOURCE_ID");
            }

            if (_dt_earned_pending_to_cancel.Columns.Contains("GIN_REQUESTED"))
            {
              _dt_earned_pending_to_cancel.Columns.Remove("GIN_REQUESTED");
            }

            if (_dt_earned_pending_to_cancel.Columns.Contains("GIN_NUM_ITEMS"))
            {
              _dt_earned_pending_to_cancel.Columns.Remove("GIN_NUM_ITEMS");
            }

            // Add Earned gifts
            _ds_earned_pending_to_pick_up.Tables.Add(_dt_earned_pending_to_cancel);
            return _ds_earned_pending_to_pick_up;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only after an exception has been logged.
      return null;
    }

    /// <summary>
    /// Returns true only when the draw's flags can be read and the account satisfies them.
    /// flagRequireType is passed through to the request factory unchanged.
    /// </summary>
    private static Boolean ValidateAccountDrawsFlags(Int64 accountId, Int64 drawId, Boolean flagRequireType, SqlTransaction sqlTransaction)
    {
      IDrawsController drawingsControllerFlagsByDrawingId = new DrawsController(Log.GetLogger());
      ResponseDto<IList<DrawingFlagsDto>> flagsByDrawing = drawingsControllerFlagsByDrawingId.DrawsBusinessLogic.ReadDrawingFlags(drawId, null, sqlTransaction);

      if (!flagsByDrawing.Success)
      {
        return false;
      }

      var request = DrawingFactory.CheckAccountFlagsDrawingFilterFactory.Create(accountId, flagsByDrawing.DataOut, flagRequireType);

      if (!drawingsControllerFlagsByDrawingId.DrawsBusinessLogic.CheckAccountFlagsDrawingFilter(request, sqlTransaction))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds one statement: catalog gifts UNION open draws, priced at the card level. With
    /// available true it lists affordable gifts within their limits, highest price first. With
    /// available false it lists the three cheapest gifts not yet affordable.
    /// </summary>
    private static String GetEarnedPendingToPickUpGiftsQuery(CardData cardData, Boolean available)
    {
      StringBuilder _sb;
      String _points_lvl_gifts;
      String _points_lvl_draws;

      // A card below level 1 has no per-level price column, so no statement is produced. This half
      // of the batch is then empty text.
      if (cardData.PlayerTracking.CardLevel < 1)
      {
        return "";
      }

      _sb = new StringBuilder();
      _points_lvl_gifts = "GI_POINTS_LEVEL" + cardData.PlayerTracking.CardLevel;
      _points_lvl_draws = "DR_POINTS_LEVEL" + cardData.PlayerTracking.CardLevel;

      if (available)
      {
        _sb.AppendLine("SELECT ");
      }
      else
      {
        // The union is wrapped in a derived table so that TOP 3 and ORDER BY apply to catalog and
        // draw rows together. With 500 points and prices 600, 800, 1000 and 1200, it returns 600,
        // 800 and 1000.
        _sb.AppendLine("SELECT   TOP 3 * ");
        _sb.AppendLine("  FROM ( ");
        _sb.AppendLine("SELECT ");
      }

      _sb.AppendLine("         GI_GIFT_ID                                                        ");
      _sb.AppendLine("       , GI_TYPE                                                           ");
      _sb.AppendLine("       , GI_NAME                                                           ");
      _sb.AppendLine("       , " + _points_lvl_gifts + " AS GI_POINTS                                  ");
      _sb.AppendLine("       , ISNULL (GI_CONVERSION_TO_NRC, 0) GI_NON_REDEEMABLE                ");
      _sb.AppendLine("       , 0 GI_EXTERNAL_IDENTIFIER                                          ");
      _sb.AppendLine("       , 0 GI_INSTANCE_ID                                                  ");
      _sb.AppendLine("       , ISNULL (GI_ACCOUNT_DAILY_LIMIT  , 0) GI_ACCOUNT_DAILY_LIMIT       ");
      _sb.AppendLine("       , ISNULL (GI_ACCOUNT_MONTHLY_LIMIT, 0) GI_ACCOUNT_MONTHLY_LIMIT     ");
      _sb.AppendLine("       , ISNULL (GI_GLOBAL_DAILY_LIMIT   , 0) GI_GLOBAL_DAILY_LIMIT        ");
      _sb.AppendLine("       , ISNULL (GI_GLOBAL_MONTHLY_LIMIT , 0) GI_GLOBAL_MONTHLY_LIMIT      ");
      _sb.AppendLine("       , 0                                    GI_DRAW_LEVEL_FILTER         ");
      _sb.AppendLine("       , 0                                    GI_GENDER_FILTER             ");
      _sb.AppendLine("       , ISNULL(GI_VIP, 0)                    GI_VIP                       ");
      _sb.AppendLine("       , ISNULL(GI_CURRENT_STOCK, 0)           GI_CURRENT_STOCK            ");
      _sb.AppendLine("       , ISNULL(GI_REQUEST_COUNTER, 0)         GI_REQUEST_COUNTER          ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_DAY, 0)      TOT_REQUESTED_ACC_DAY       ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.ACC_MONTH, 0)    TOT_REQUESTED_ACC_MONTH     ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0)   TOT_REQUESTED_GLOBAL_DAY    ");
      _sb.AppendLine("       , ISNULL(TOT_REQUESTED.GLOBAL_MONTH, 0) TOT_REQUESTED_GLOBAL_MONTH  ");
      // Catalog rows select 0 for the flag columns, so the flag check in the caller never applies
      // to them.
      _sb.AppendLine("       , 0                                     GI_FLAG_REQUIRE             ");
      _sb.AppendLine("       , 0                                     GI_FLAG_REQUIRE_TYPE        ");
      _sb.AppendLine("       , 0 AS GIFT_SOURCE -- Catalog                                       ");
      _sb.AppendLine("FROM GIFTS LEFT JOIN                                                  ");
      _sb.AppendLine("( SELECT  SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening AND GIN_ACCOUNT_ID\t  = @AccountId  THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_DAY       ");
      _sb.AppendLine("        , SUM(CASE WHEN GIN_ACCOUNT_ID = @AccountId \t\t\t\t\t\t\t\t\t                      THEN GIN_NUM_ITEMS ELSE 0 END) AS ACC_MONTH     ");
      _sb.AppendLine(" \t     , SUM(CASE WHEN GIN_REQUESTED >= @pTodayOpening                                    THEN GIN_NUM_ITEMS ELSE 0 END) AS GLOBAL_DAY    ");
      _sb.AppendLine(" \t     , SUM(GIN_NUM_ITEMS)\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t                                                   AS GLOBAL_MONTH  ");
      _sb.AppendLine("        , GIN_GIFT_ID                                                                 ");
      _sb.AppendLine("   FROM   GIFT_INSTANCES                                                              ");
      _sb.AppendLine("  WHERE   GIN_REQUESTED >= @pFirstDayOfMonth AND GIN_REQUEST_STATUS <> @CancelStatus  ");
      _sb.AppendLine(" GROUP BY GIN_GIFT_ID ) AS TOT_REQUESTED ON TOT_REQUESTED.GIN_GIFT_ID = GI_GIFT_ID    ");
      // Only gifts marked available are considered in either variant.
      _sb.AppendLine("  WHERE   GI_AVAILABLE <> 0                                                           ");

      if (available)
      {
        // Limits are checked only for affordable gifts. A limit of 0 or NULL means no limit.
        // Otherwise the count already requested must be below it, so a daily limit of 2 with 2
        // requested today excludes the gift.
        _sb.AppendLine("AND   " + _points_lvl_gifts + " > 0                                                                                         ");
        _sb.AppendLine("AND   " + _points_lvl_gifts + " <= @AccountPoints                                                                           ");
        _sb.AppendLine("AND   ( ISNULL(GI_ACCOUNT_DAILY_LIMIT  , 0) = 0 OR GI_ACCOUNT_DAILY_LIMIT   > ISNULL(TOT_REQUESTED.ACC_DAY  , 0))     ");
        _sb.AppendLine("AND   ( ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0) = 0 OR GI_ACCOUNT_MONTHLY_LIMIT > ISNULL(TOT_REQUESTED.ACC_MONTH   , 0))  ");
        _sb.AppendLine("AND   ( ISNULL(GI_GLOBAL_DAILY_LIMIT   , 0) = 0 OR GI_GLOBAL_DAILY_LIMIT    > ISNULL(TOT_REQUESTED.GLOBAL_DAY, 0))    ");
        _sb.AppendLine("AND   ( ISNULL(GI_GLOBAL_MONTHLY_LIMIT , 0) = 0 OR GI_GLOBAL_MONTHLY_LIMIT  > ISNULL(TOT_REQUESTED.GLOBAL_MONTH , 0)) ");
      }
      else
      {
        // Next gifts are chosen by price only, with no limit checks.
        _sb.AppendLine("AND   " + _points_lvl_gifts + " > @AccountPoints ");
      }

      _sb.AppendLine("AND (   ( GI_TYPE = @GiftTypeObject AND GI_CURRENT_STOCK > 0 AND GI_CURRENT_STOCK > GI_REQUEST_COUNTER ) ");
      _sb.AppendLine("        OR ( GI_TYPE = @GiftTypeNRC )           ");
      _sb.AppendLine("        OR ( GI_TYPE = @GiftTypeRC )            ");
      _sb.AppendLine("        OR ( GI_TYPE = @GiftTypeServices    )   ");
      if (FeatureFunPlays.IsFeatureFunPlaysEnabled() && FeatureFunPlays.IsFunPlaysEnabled())
      {
        _sb.AppendLine("        OR ( GI_TYPE = @GiftTypeFunCredits)   ");
      }
      _sb.AppendLine("        )                                       ");
      // Column names of the result come from the first SELECT, so the draw branch's
      // GR_FLAG_REQUIRE columns surface as GI_FLAG_REQUIRE and GI_FLAG_REQUIRE_TYPE.
      _sb.AppendLine("UNION                                           ");

      _sb.AppendLine("SELECT  0 AS GI_GIFT_ID                             ");
      _sb.AppendLine("       , @GiftTypeDrawNumbers AS GI_TYPE            ");
      // The localized raffle title is prefixed to the draw name.
      _sb.AppendLine("       , @RaffleTitle + DR_NAME as GI_NAME       ");
      _sb.AppendLine("       , " + _points_lvl_draws + " as GI_POINTS           ");
      _sb.AppendLine("       , 0 as GI_NON_REDEEMABLE                     ");
      _sb.AppendLine("       , DR_ID as GI_EXTERNAL_IDENTIFIER            ");
      _sb.AppendLine("       , 0 as GI_INSTANCE_ID                        ");
      _sb.AppendLine("       , 0                                          ");
      _sb.AppendLine("       , 0                                          ");
      _sb.AppendLine("       , 0                                          ");
      _sb.AppendLine("       , 0                                          ");
      _sb.AppendLine("       , DR_LEVEL_FILTER AS GI_DRAW_LEVEL_FILTER    ");
      _sb.AppendLine("       , DR_GENDER_FILTER AS GI_GENDER_FILTER       ");
      _sb.AppendLine("       , ISNULL(DR_VIP, 0) AS GI_VIP                ");
      _sb.AppendLine("       , 0 AS GI_CURRENT_STOCK                      ");
      _sb.AppendLine("       , 0 AS GI_REQUEST_COUNTER                    ");
      _sb.AppendLine("       , 0 AS TOT_REQUESTED_ACC_DAY                 ");
      _sb.AppendLine("       , 0 AS TOT_REQUESTED_ACC_MONTH               ");
      _sb.AppendLine("       , 0 AS TOT_REQUESTED_GLOBAL_DAY              ");
      _sb.AppendLine("       , 0 AS TOT_REQUESTED_GLOBAL_MONTH            ");
      _sb.AppendLine("       , ISNULL(DR_FLAG_REQUIRE, 0) AS GR_FLAG_REQUIRE           ");
      _sb.AppendLine("       , ISNULL(DR_FLAG_REQUIRE_TYPE, 0) AS GR_FLAG_REQUIRE_TYPE ");
      _sb.AppendLine("       , 2 AS GIFT_SOURCE -- Drawing                ");
      _sb.AppendLine(" FROM   DRAWS                                       ");
      _sb.AppendLine("WHERE   DR_STARTING_DATE <= GETDATE ()              ");
      _sb.AppendLine("  AND   DR_ENDING_DATE   >  GETDATE ()              ");
      _sb.AppendLine("  AND   DR_STATUS        = 0                        ");
      _sb.AppendLine("  AND   DR_LAST_NUMBER   < DR_MAX_NUMBER            ");
      _sb.AppendLine("  AND   " + _points_lvl_draws + " > 0                  ");

      if (available)
      {
        _sb.AppendLine("  AND   " + _points_lvl_draws + " <= @AccountPoints  ");
      }
      else
      {
        _sb.AppendLine("  AND   " + _points_lvl_draws + " > @AccountPoints   ");
      }

      // Affordable lists run from most to least expensive, and next gifts from cheapest upwards.
      if (available)
      {
        _sb.AppendLine("ORDER BY GI_POINTS DESC, GI_NAME ASC       ");
      }
      else
      {
        _sb.AppendLine(") TT ");
        _sb.AppendLine("ORDER BY GI_POINTS ASC, GI_NAME ASC       ");
      }

      return _sb.ToString();
    }

    /// <summary>
    /// Returns a copy of TableGifts with this account's earned, unexpired promotion gift instances
    /// inserted at the top. If the query fails, it logs and returns the original TableGifts
    /// unchanged instead of the partly filled copy.
    /// </summary>
    private static DataTable GetGiftOfMonth(Int64 AccountId, DataTable TableGifts)
    {
      StringBuilder _sql_str;
      DataTable _return_table;
      DataRow _new_row;

      // Clone plus ImportRow keeps the input table untouched and preserves row values and states
      // in the copy.
      _return_table = TableGifts.Clone();
      foreach (DataRow row in TableGifts.Rows)
      {
        _return_table.ImportRow(row);
      }

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("SELECT  GIN_GIFT_ID                                           ");
        _sql_str.AppendLine("      ,\tGIN_GIFT_NAME                                         ");
        _sql_str.AppendLine("\t\t  , GIN_DATA_01                                           ");
        _sql_str.AppendLine("\t\t  , GIN_GIFT_INSTANCE_ID                                  ");
        _sql_str.AppendLine("\t\t  , GIN_POINTS                                            ");
        _sql_str.AppendLine("      , 1 AS GIFT_SOURCE -- Promotion                         ");
        _sql_str.AppendLine("FROM GIFT_INSTANCES                                           ");
        // Only instances linked to an account promotion through GIN_DATA_01 are listed.
        _sql_str.AppendLine("INNER JOIN ACCOUNT_PROMOTIONS ON ACP_UNIQUE_ID = GIN_DATA_01  ");
        _sql_str.AppendLine("WHERE GIN_REQUEST_STATUS = @pStatusEarned                     ");
        _sql_str.AppendLine("  AND\tGIN_EXPIRATION > GETDATE()                              ");
        _sql_str.AppendLine("  AND GIN_ACCOUNT_ID = @pAccountId                            ");
        _sql_str.AppendLine("ORDER BY GIN_REQUESTED                                        ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString()))
          {
            _cmd.Parameters.Add("@pStatusEarned", SqlDbType.Int).Value = Legacy.GIFT_REQUEST_STATUS.EARNED;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader reader = _db_trx.ExecuteReader(_cmd))
            {
              while (reader.Read())
              {
                _new_row = _return_table.NewRow();
                _new_row["GI_GIFT_ID"] = reader.GetInt64(0);
                // Every inserted instance is typed as an object gift, whatever the underlying
                // gift's type is.
                _new_row["GI_TYPE"] = GIFT_TYPE.OBJECT;
                _new_row["GI_NAME"] = reader.GetString(1);
                _new_row["GI_POINTS"] = reader.GetDecimal(4);
                _new_row["GI_NON_REDEEMABLE"] = (Int32)0;
                // GIN_DATA_01 is read as Int64 into the external identifier. Columns not assigned
                // here stay at their defaults.
                _new_row["GI_EXTERNAL_IDENTIFIER"] = reader.GetInt64(2);
                _new_row["GI_INSTANCE_ID"] = reader.GetInt64(3);
                _new_row["GI_ACCOUNT_DAILY_LIMIT"] = 0;
                _new_row["GI_ACCOUNT_MONTHLY_LIMIT"] = 0;
                _new_row["GI_GLOBAL_DAILY_LIMIT"] = 0;
                _new_row["GI_GLOBAL_MONTHLY_LIMIT"] = 0;
                _new_row["GIFT_SOURCE"] = reader.GetInt32(5);          //Gift Source

                // Rows are read oldest first and each is inserted at index 0, so the newest ends
                // up on top. Instances A then B give B, A, followed by the original rows.
                _return_table.Rows.InsertAt(_new_row, 0);
              }
            } // SqlDataReader
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Warning("Could not get promotion type gifts");
        Log.Exception(_ex);
        _return_table = TableGifts;
      }
      return _return_table;
    }

    /// <summary>
    /// Same process as GetGiftOfMonth, but for earned, unexpired instances attached to winning
    /// entries of executions with status 3. Each row gets GIFT_SOURCE 3 and is inserted newest
    /// first above the input rows. On failure the input table is returned.
    /// </summary>
    private static DataTable GetGiftOfDraws(Int64 AccountId, DataTable TableGifts)
    {
      StringBuilder _sql_str;
      DataTable _return_table;
      DataRow _new_row;

      _return_table = TableGifts.Clone();
      foreach (DataRow row in TableGifts.Rows)
      {
        _return_table.ImportRow(row);
      }

      try
      {
        _sql_str = new StringBuilder();
        _sql_str.AppendLine("SELECT  GIN_GIFT_ID                                                                  ");
        _sql_str.AppendLine("      , GIN_GIFT_NAME                                                                ");
        _sql_str.AppendLine("      , GIN_DATA_01                                                                  ");
        _sql_str.AppendLine("      , GIN_GIFT_INSTANCE_ID                                                         ");
        _sql_str.AppendLine("      , GIN_POINTS                                                                   ");
        _sql_str.AppendLine("      , 3 AS GIFT_SOURCE -- DrawingExecution                                         ");
        _sql_str.AppendLine("FROM GIFT_INSTANCES                                                                  ");
        _sql_str.AppendLine("INNER JOIN DRAWS_EXECUTIONS_ENTRIES ON DEE_GIFT_INSTANCE_ID = GIN_GIFT_INSTANCE_ID   ");
        _sql_str.AppendLine("                                       AND DEE_IS_WINNER = 1                         ");
        _sql_str.AppendLine("INNER JOIN DRAWS_EXECUTIONS ON DE_ID = DEE_DRAW_EXECUTIONS_ID                        ");
        _sql_str.AppendLine("                            AND DE_STATUS = 3 -- Validated                           ");
        _sql_str.AppendLine("WHERE GIN_REQUEST_STATUS = @pStatusEarned                                            ");
        _sql_str.AppendLine("  AND  GIN_EXPIRATION > GETDATE()                                                    ");
        _sql_str.AppendLine("  AND GIN_ACCOUNT_ID = @pAccountId                                                   ");
        _sql_str.AppendLine("ORDER BY GIN_REQUESTED                                                               ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_str.ToString()))
          {
            _cmd.Parameters.Add("@pStatusEarned", SqlDbType.Int).Value = Legacy.GIFT_REQUEST_STATUS.EARNED;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

            using (SqlDataReader reader = _db_trx.ExecuteReader(_cmd))
            {
              while (reader.Read())
              {
                _new_row = _return_table.NewRow();
                _new_row["GI_GIFT_ID"] = reader.GetInt64(0);
                _new_row["GI_TYPE"] = GIFT_TYPE.OBJECT;
                _new_row["GI_NAME"] = reader.GetString(1);
                _new_row["GI_POINTS"] = reader.GetDecimal(4);
                _new_row["GI_NON_REDEEMABLE"] = (Int32)0;
                _new_row["GI_EXTERNAL_IDENTIFIER"] = reader.GetInt64(2);
                _new_row["GI_INSTANCE_ID"] = reader.GetInt64(3);
                _new_row["GI_ACCOUNT_DAILY_LIMIT"] = 0;
                _new_row["GI_ACCOUNT_MONTHLY_LIMIT"] = 0;
                _new_row["GI_GLOBAL_DAILY_LIMIT"] = 0;
                _new_row["GI_GLOBAL_MONTHLY_LIMIT"] = 0;
                _new_row["GIFT_SOURCE"] = reader.GetInt32(5);          //Gift Source

                _return_table.Rows.InsertAt(_new_row, 0);
              }
            } // SqlDataReader
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Warning("Could not get drawing type gifts");
        Log.Exception(_ex);
        _return_table = TableGifts;
      }
      return _return_table;
    }

    /// <summary>
    /// Changes a column's type in place by copying converted values into a new column and swapping
    /// it in at the same position. Returns false if the column is missing or the swap throws, and
    /// true if the type already matches. For example, an Int32 column holding 100 becomes a Decimal
    /// column holding 100.
    /// </summary>
    public static bool ChangeColumnDataType(DataTable DataTable, string ColumnName, Type NewType)
    {
      if (!DataTable.Columns.Contains(ColumnName))
      {
        return false;
      }

      DataColumn _column = DataTable.Columns[ColumnName];

      if (_column.DataType == NewType) return true;

      try
      {
        // The helper name "temporary" must be free. If the table already has such a column, Add
        // throws, the catch returns false and the table is left unchanged.
        DataColumn _new_column = new DataColumn("temporary", NewType);

        DataTable.Columns.Add(_new_column);

        foreach (DataRow _row in DataTable.Rows)
        { 
          // Values that fail conversion are skipped, leaving DBNull in the new column for that
          // row.
          try { _row["temporary"] = Convert.ChangeType(_row[ColumnName], NewType); }
          catch { }
        }

        // Moving the new column to the old ordinal shifts the old one right by one. Removing it
        // then leaves the new column exactly where the original was.
        _new_column.SetOrdinal(_column.Ordinal);

        DataTable.Columns.Remove(ColumnName);

        _new_column.ColumnName = ColumnName;
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

  

    #region get gift sql commands

    /// <summary>
    /// Query text for GetGiftResourceData. It selects the four resource columns in the order that
    /// method reads them by ordinal.
    /// </summary>
    private static StringBuilder GetGiftResourceDataInternal()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb = new StringBuilder();
      _sb.AppendLine("\tSELECT\t\tRES_RESOURCE_ID \t\t        ");
      _sb.AppendLine(" \t\t\t    ,\tRES_LENGTH                  ");
      _sb.AppendLine(" \t\t\t    ,\tRES_EXTENSION               ");
      _sb.AppendLine(" \t\t\t    ,\tRES_HASH                    ");
      _sb.AppendLine(" \tFROM WKT_RESOURCES                    ");
      _sb.AppendLine(" \tWHERE RES_RESOURCE_ID = @pResourceId  ");

      return _sb;
    } // GetGiftResourceDataInternal



    #endregion

    /// <summary>
    /// Validates if an account can request another gift depending on the max allowed
    /// units for each gift
    /// </summary>
    /// <param name="AccountId"></param>
    /// <param name="Gifts"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private static Boolean MaxAllowedUnits(Int64 AccountId, DataSet Gifts, SqlTransaction SqlTrx)
    {
      // Fills column 8 of each affordable row with the number of units the account may request,
      // then caps it by the gift's remaining availability. Returns false, and the caller then
      // clears all gifts, if card data, credit limits or any per-row step throws or fails.
      try
      {
        CardData _card;
        Currency _max_redim;
        Currency _max_no_red;

        _card = new CardData();
        CardData.DB_CardGetAllData(AccountId, _card, SqlTrx);

        Boolean _can_redim;
        Boolean _can_no_red;
        
        // Checks once per call whether the account may request non-redeemable and redeemable
        // credit. The per-type cases below reuse these answers.
        CanRequestCredit(_card, out _can_redim, out _can_no_red);

        if (!GiftRequest.MaxBuyableCredits(_card, out _max_redim, out _max_no_red, SqlTrx))
        {
          Log.Error("MaxAllowedUnits. Cannot get max redeem and no redeem  allowed credits for account with Id: " + AccountId + " .");

          return false;
        }

        foreach (DataRow _gift in Gifts.Tables[0].Rows)
        {
          // Starts each row at 0, so accounts whose points status is not OK get 0 units for every
          // gift.
          _gift[8] = 0;

          if (_card.PointsStatus == ACCOUNT_POINTS_STATUS.OK)
          {
            switch ((GIFT_TYPE) _gift[6])
            {
              case GIFT_TYPE.OBJECT:
              case GIFT_TYPE.SERVICES:
              case GIFT_TYPE.FUN_CREDITS:
                // These types allow at most one unit per request.
                _gift[8] = 1;
                break;

              case GIFT_TYPE.DRAW_NUMBERS:
                    // A draw row must pass CheckDrawNumbersGift. If it does, the count is how many
                    // numbers the spend limit buys: a limit of 250 points at 100 per number gives
                    // Floor(2.5) = 2.
                    GiftInstance _draw = new GiftInstance(new Gift(_gift), _card);
                    GiftInstance.GIFT_INSTANCE_MSG _msg;

                    if (! _draw.CheckDrawNumbersGift(out _msg))
                    {
                      _gift[8] = 0;
                      break;
                    }

                    _gift[8] = Math.Floor(_draw.DrawMaxPointsToSpend / _draw.DrawNumberPointsPrice);
                    break;

              case GIFT_TYPE.NO_REDEEMABLE:

                    if (_can_no_red)
                    {
                      // A buyable maximum of -1 means unbounded and maps to int.MaxValue.
                      // Otherwise the maximum is divided by the gift's credit value in column 9: a
                      // maximum of 100 with 25 per unit gives 4. A value of 0 in column 9 throws,
                      // and the whole call returns false.
                      _gift[8] = ((Decimal)_max_no_red == -1) ? int.MaxValue : Math.Floor((Decimal)_max_no_red / (Decimal)_gift[9]);
                    }
                    else
                    {
                      _gift[8] = 0;
                    }
                    
                    break;

              case GIFT_TYPE.RECHARGE_REQUEST:

                    if (_can_redim)
                    {
                      _gift[8] = ((Decimal)_max_redim == -1) ? int.MaxValue : Math.Floor((Decimal)_max_redim / (Decimal)_gift[9]);
                    }
                    else
                    {
                      _gift[8] = 0;
                    }
                    break;

              default:
                    Log.Error("MaxAllowedUnits. Unknown Gift Type with Id: " + _gift[0] + " .");
                    _gift[8] = 0;
                    break;
            }
          }
          // Clamps negative results to 0. The unboxing cast requires the stored value to be an
          // Int32.
          _gift[8] = Math.Max(0, (Int32)_gift[8]);
          
          // Limit to the number of gifts still available

          GiftInstance _giftInstance = new GiftInstance(new Gift(_gift), _card);
          // Positions 15 to 18 hold the requested totals for account day, account month, global
          // day and global month, which GetNumOfAvailableGifts uses to work out the units still
          // allowed.
          _giftInstance.GetNumOfAvailableGifts((Int32)_gift[15], (Int32)_gift[16], (Int32)_gift[17], (Int32)_gift[18]); 
          // The final count is the smaller of the credit or type-based count and the remaining
          // availability. For example, 4 buyable and 1 left gives 1.
          _gift[8] = Math.Min(_giftInstance.NumAvailable, (Int32)_gift[8]);
        }
      }
      catch (Exception _ex)
      {
        Log.Error("MaxAllowedUnits. Cannot get max allowed units assigned for account with Id: " + AccountId + " .");
        Log.Exception(_ex);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Can an account request redeemable and no redeemable credit depending on the 
    /// AccountDailyLimit, AccountMonthlyLimit, GlobalDailyLimit and GlobalMonthlyLimit 
    /// for the gift credit
    /// </summary>
    /// <param name="Card"></param>
    /// <param name="CanRedeemableCredit"></param>
    /// <param name="CanNoRedeemableCredit"></param>
    private static void CanRequestCredit(CardData Card, out Boolean CanRedeemableCredit, out Boolean CanNoRedeemableCredit)
    {
      // Uses a blank, available Gift switched between the two credit types to ask CheckGiftRequest
      // whether the card may request each kind. The error messages are discarded.
      Gift _gf_red_cred;
      Gift.GIFT_MSG _err_msg;

      _gf_red_cred = new Gift();
      _gf_red_cred.Available = true;

      _gf_red_cred.Type = GIFT_TYPE.NO_REDEEMABLE;

      CanNoRedeemableCredit = _gf_red_cred.CheckGiftRequest(Card, false, out _err_msg);

      _gf_red_cred.Type = GIFT_TYPE.RECHARGE_REQUEST;

      CanRedeemableCredit = _gf_red_cred.CheckGiftRequest(Card, false, out _err_msg);
    }

    /// <summary>
    /// For each points-to-credit conversion that appears on an affordable row with total redemption
    /// and PTC enabled, adds a row that redeems exactly the player's balance. The amount is derived
    /// from the conversion's gifts that bracket the balance. Nothing is added when a gift already
    /// costs exactly the balance or none of the conversion's gifts is available. Exceptions are
    /// logged and rethrown.
    /// </summary>
    private static void ProcessGiftTotalPointsRedeemption(Int64 AccountId, DataSet GiftsAllWithoutFilters, DataSet GiftsReturn, Decimal PlayerRedeemptionPoints)
    {
      List<Int64> _lst_points_to_credit_id = new List<Int64>();
      List<DataRow> _lst_gift_table_changes_data_row;
      DataRow _new_data_row_gift;
      Decimal _amount_for_total_points_redeemption;

      _amount_for_total_points_redeemption = 0;

      try
      {
        // Works on a copy so the row selection below is not affected by changes to the original.
        DataSet _gifts_aux = GiftsAllWithoutFilters.Copy();

        foreach (DataRow _dr in _gifts_aux.Tables[0].Rows)
        {
          // The list of ids handled so far ensures that each conversion id produces at most one
          // added row, even when several affordable gifts share it.
          if (!_lst_points_to_credit_id.Contains((Int64)_dr["GI_POINTS_TO_CREDITS_ID"])
                && (Int32) _dr["PTC_TOTAL_REDEMPTION_POINTS_ENABLED"] == 1
                && (Boolean) _dr["PTC_ENABLED"]
                && (Int64) _dr["GI_POINTS_TO_CREDITS_ID"] > 0)
          {
            
            _lst_points_to_credit_id.Add((Int64)_dr["GI_POINTS_TO_CREDITS_ID"]);

            // Check exist point equals to initial gifts
            DataRow[] _found_rows = GiftsAllWithoutFilters.Tables[0].Select(" GI_POINTS = " + PlayerRedeemptionPoints.ToString() 
                                                                                  + " AND PTC_TOTAL_REDEMPTION_POINTS_ENABLED = 1 " 
                                                                                  + " AND GI_POINTS_TO_CREDITS_ID = " + ((Int64)_dr["GI_POINTS_TO_CREDITS_ID"]).ToString());

            // Check exist points availables
            if (GiftsAllWithoutFilters.Tables[0].Select(" GI_AVAILABLE = 1 " 
                                                        + " AND PTC_TOTAL_REDEMPTION_POINTS_ENABLED = 1 "
                                                        + " AND GI_POINTS_TO_CREDITS_ID = " + ((Int64)_dr["GI_POINTS_TO_CREDITS_ID"]).ToString()).Length > 0
                  && _found_rows.Length == 0)
            {
              _lst_gift_table_changes_data_row = GetCalculationTypeTotalRedeempPoints(_gifts_aux, (Int64)_dr["GI_POINTS_TO_CREDITS_ID"], PlayerRedeemptionPoints);

              // Check Total Redemption Points Enabled
              if (_lst_gift_table_changes_data_row.Count <= 0 //Points Out total rage, show points without convertion.
                  || CheckLimitsTotalPointsRedeemption(_lst_gift_table_changes_data_row, (Int64)_lst_gift_table_changes_data_row[0]["GI_GIFT_ID"]))
              {
                _amount_for_total_points_redeemption = GetAmountForTotalRedeempPoints(_lst_gift_table_changes_data_row, PlayerRedeemptionPoints);

                if (_lst_gift_table_changes_data_row.Count == 0
                    || _amount_for_total_points_redeemption == 0)
                {
                  Log.Error(String.Format("ProcessGiftTotalPointsRedeemption() => Amount equal to 0. AccountId:{0}; GiftId:{1}; PlayerRedeemptionPoints:{2}; PointsToCreditId:{3}",
                                          AccountId.ToString(),
                                          ((Int64)_dr["GI_GIFT_ID"]).ToString(),
                                          PlayerRedeemptionPoints.ToString(),
                                          ((Int64)_dr["GI_POINTS_TO_CREDITS_ID"]).ToString()));
                }
                else
                {
                  _new_data_row_gift = GiftsReturn.Tables[0].NewRow();

                  // Formatting with "0.##" and parsing back rounds the amount to two decimals, for
                  // example 12.3456 becomes 12.35. Both steps use the current culture, so the
                  // round trip agrees.
                  if (!Decimal.TryParse(_amount_for_total_points_redeemption.ToString("0.##"), out _amount_for_total_points_redeemption))
                  {
                    Log.Error(String.Format("ProcessGiftTotalPointsRedeemption() => TryParse Error. AccountId:{0}; GiftId:{1}; Amount:{2}; AmountFormat:{3}; PlayerRedeemptionPoints:{4}; PointsToCreditId:{5}",
                                            AccountId.ToString(),
                                            ((Int64)_dr["GI_GIFT_ID"]).ToString(),
                                            _amount_for_total_points_redeemption.ToString(),
                                            _amount_for_total_points_redeemption.ToString("0.##"),
                                            PlayerRedeemptionPoints.ToString(),
                                            ((Int64)_dr["GI_POINTS_TO_CREDITS_ID"]).ToString()));
                  }
                  else
                  {
                    // The new row starts as a copy of the lower bracketing gift. Limits are
                    // cleared and both flags set so it passes the later filter, and its price
                    // becomes the whole balance.
                    _new_data_row_gift.ItemArray = _lst_gift_table_changes_data_row[0].ItemArray;
                    _new_data_row_gift["GI_AVAILABLE"] = true;
                    _new_data_row_gift["GI_AWARD_ON_PROMOBOX"] = true;
                    _new_data_row_gift["GI_ACCOUNT_DAILY_LIMIT"] = 0;
                    _new_data_row_gift["GI_ACCOUNT_MONTHLY_LIMIT"] = 0;
                    _new_data_row_gift["GI_GLOBAL_DAILY_LIMIT"] = 0;
                    _new_data_row_gift["GI_GLOBAL_MONTHLY_LIMIT"] = 0;

                    _new_data_row_gift["GI_POINTS"] = PlayerRedeemptionPoints;
                    _new_data_row_gift["GI_NAME"] = GetStringForTotalPointsRedeem(_new_data_row_gift, _amount_for_total_points_redeemption);
                    _new_data_row_gift["GI_NON_REDEEMABLE"] = _amount_for_total_points_redeemption;

                    // Add to return
                    GiftsReturn.Tables[0].Rows.Add(_new_data_row_gift);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        // Rethrown so that GetPlayerGiftsInternal clears the result rather than returning a partly
        // processed list.
        throw;
      }
    }

    /// <summary>
    /// Returns false only when the gift with GifId, in the table of the first listed row, fails one
    /// of the four limit checks. An empty or null list, or an exception during Select, returns
    /// true.
    /// </summary>
    private static Boolean CheckLimitsTotalPointsRedeemption(List<DataRow> ListGiftTableChangesDataRow, Int64 GifId)
    {
      try
      {
        if (ListGiftTableChangesDataRow == null
            || ListGiftTableChangesDataRow.Count == 0)
        {
          return true;
        }

        // Runs the same limit expression as the SQL queries, through DataTable.Select. A limit of
        // 0 or NULL means no limit, otherwise the requested total must be below it.
        DataRow[] _rows = ListGiftTableChangesDataRow[0].Table.Select("GI_GIFT_ID = " + GifId.ToString()
                                                                      + " AND ( ISNULL(GI_ACCOUNT_DAILY_LIMIT  , 0) = 0 OR GI_ACCOUNT_DAILY_LIMIT   > ISNULL(TOT_REQUESTED_ACC_DAY, 0)) "
                                                                      + " AND ( ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0) = 0 OR GI_ACCOUNT_MONTHLY_LIMIT > ISNULL(TOT_REQUESTED_ACC_MONTH, 0))"
                                                                      + " AND ( ISNULL(GI_GLOBAL_DAILY_LIMIT   , 0) = 0 OR GI_GLOBAL_DAILY_LIMIT    > ISNULL(TOT_REQUESTED_GLOBAL_DAY, 0))"
                                                                      + " AND ( ISNULL(GI_GLOBAL_MONTHLY_LIMIT , 0) = 0 OR GI_GLOBAL_MONTHLY_LIMIT  > ISNULL(TOT_REQUESTED_GLOBAL_MONTH, 0))");
        if (_rows.Length == 0)
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return true;
    }

    /// <summary>
    /// Returns the conversion's gifts that bracket the balance: the most expensive gift below it
    /// and the cheapest above it, or only the one below when nothing costs more. Returns an empty
    /// list when nothing is cheaper or on error.
    /// </summary>
    private static List<DataRow> GetCalculationTypeTotalRedeempPoints(DataSet GiftsAux, Int64 PointsToCreditId, Decimal PlayerRedeemptionPoints)
    {
      DataTable _dt_gifts_aux;
      List<DataRow> _lst_gift_changes_data_row;

      try
      {
        _lst_gift_changes_data_row = new List<DataRow>();
        // Both tables' matching rows, each in ascending price order, are merged into one table
        // with the affordable-table schema.
        _dt_gifts_aux = GiftsAux.Tables[0].Clone();
        DataRow[] _rows = GiftsAux.Tables[0].Select("GI_POINTS_TO_CREDITS_ID = " + PointsToCreditId, " GI_POINTS ASC ");
        DataRow[] _rows_2 = GiftsAux.Tables[1].Select("GI_POINTS_TO_CREDITS_ID = " + PointsToCreditId, " GI_POINTS ASC ");

        foreach (DataRow _dr in _rows)
        {
          _dt_gifts_aux.ImportRow(_dr);
        }
        foreach (DataRow _dr in _rows_2)
        {
          _dt_gifts_aux.ImportRow(_dr);
        }
        
        // The comparisons are strict, so a gift priced exactly at the balance falls in neither
        // set.
        DataRow[] _dr_less_points_that_player = _dt_gifts_aux.Select("GI_POINTS <  " + PlayerRedeemptionPoints, " GI_POINTS DESC ");
        DataRow[] _dr_more_points_that_player = _dt_gifts_aux.Select("GI_POINTS >  " + PlayerRedeemptionPoints);

        // Rows priced above the balance can come only from the second, ascending table, so the
        // first one found is the cheapest above. With 1500 points and gifts at 1000, 1200 and
        // 2000, the list is [1200, 2000].
        if (_dr_less_points_that_player.Length != 0
            && _dr_more_points_that_player.Length != 0)
        {
          _lst_gift_changes_data_row.Add(_dr_less_points_that_player[0]);
          _lst_gift_changes_data_row.Add(_dr_more_points_that_player[0]);
        }
        else if (_dr_less_points_that_player.Length != 0
                 && _dr_more_points_that_player.Length == 0)
        {
          _lst_gift_changes_data_row.Add(_dr_less_points_that_player[0]);
        }
        else
        {
          // Case not available
          Log.Error(String.Format("Case not available. PointsToCreditId:{0}; PlayerRedeemptionPoints:{1}", PointsToCreditId.ToString(), PlayerRedeemptionPoints.ToString()));

          return new List<DataRow>(); // The empty list of DataRow should return the points
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return new List<DataRow>(); // The empty list of DataRow should return the points
      }

      return _lst_gift_changes_data_row;
    }

    /// <summary>
    /// Turns the bracketing rows into a credit amount. Two rows pass both (points, non-redeemable)
    /// pairs and the balance to StraightLineEquation. One row passes its points, the balance and
    /// its amount to RuleOfThree. Any other count, or an exception, returns 0, which the caller
    /// logs.
    /// </summary>
    private static Decimal GetAmountForTotalRedeempPoints(List<DataRow> ListDataRow, Decimal PlayerRedeemptionPoints)
    {
      try
      {
        // validate Params
        if (ListDataRow == null
            || ListDataRow.Count == 0)
        {
          Log.Error(String.Format("Case not available. PlayerRedeemptionPoints:{0}", PlayerRedeemptionPoints.ToString()));


          return 0;
        }

        Decimal _decimal_more_no_reedemable;
        Decimal _decimal_more_points;
        Decimal _decimal_less_no_reedemable;
        Decimal _decimal_less_points;

        // IF dataTable.Rows.Count = 2 (Player point is between two list items)
        // IF dataTable.Rows.Count = 1 (Player point is out range of points)
        if (ListDataRow.Count == 2)
        {
          _decimal_less_points = (Decimal)ListDataRow[0]["GI_POINTS"];
          _decimal_less_no_reedemable = (Decimal)ListDataRow[0]["GI_NON_REDEEMABLE"];

          _decimal_more_points = (Decimal)ListDataRow[1]["GI_POINTS"];
          _decimal_more_no_reedemable = (Decimal)ListDataRow[1]["GI_NON_REDEEMABLE"];

          return WELVOLIA.Common.Misc.StraightLineEquation(_decimal_less_points, _decimal_more_points, _decimal_less_no_reedemable, _decimal_more_no_reedemable, PlayerRedeemptionPoints);
        }
        else
        {
          if (ListDataRow.Count == 1)
          {
            // The player are away from the limits, the value must update with the equivalence of less or more than PlayerRedeemptionPoints
            Decimal _max_point = (Decimal)ListDataRow[0]["GI_POINTS"];
            _decimal_more_no_reedemable = (Decimal)ListDataRow[0]["GI_NON_REDEEMABLE"];

            return WELVOLIA.Common.Misc.RuleOfThree(_max_point, PlayerRedeemptionPoints, _decimal_more_no_reedemable);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return 0;
    }

    /// <summary>
    /// Builds the display name as the conversion prefix, the formatted amount and the gift type
    /// name, separated by spaces. For example, prefix "Get" gives "Get", the formatted amount and
    /// the type name. Returns an empty string if any step throws.
    /// </summary>
    private static String GetStringForTotalPointsRedeem(DataRow Row, Decimal AmountForTotalPointsRedeemption)
    {
      try
      {
        Gift _gift = new Gift();
        String _gift_name = (String)Row["PTC_NAME_PREFIX"];

        _gift.Type = (GIFT_TYPE)(Int32)Row["GI_TYPE"];

        _gift_name = _gift_name + " " +
                     Format.FormatCurrency(AmountForTotalPointsRedeemption, true) +
                     " " + _gift.TypeName;

        return _gift_name;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return string.Empty;
    }

    /// <summary>
    /// Applies the availability, kiosk-award and four-limit filter to Tables[0] and sorts it by
    /// conversion id, price descending and name. Each table is then replaced in Gifts by a new
    /// DataTable produced from its default view. Tables other than Tables[0] are copied through
    /// their own default views, which this method does not change.
    /// </summary>
    private static void GetFilteredAndSortedGiftsByTotalRedemptionPoints(DataSet Gifts)
    {
      try
      {
        List<DataTable> _list_tb_filtered = new List<DataTable>();

        Gifts.Tables[0].DefaultView.RowFilter = " GI_AVAILABLE = 1 " +
                                                " AND GI_AWARD_ON_PROMOBOX = 1 " +
                                                " AND ( ISNULL(GI_ACCOUNT_DAILY_LIMIT  , 0) = 0 OR GI_ACCOUNT_DAILY_LIMIT   > ISNULL(TOT_REQUESTED_ACC_DAY, 0)) " +
                                                " AND ( ISNULL(GI_ACCOUNT_MONTHLY_LIMIT, 0) = 0 OR GI_ACCOUNT_MONTHLY_LIMIT > ISNULL(TOT_REQUESTED_ACC_MONTH, 0))" +
                                                " AND ( ISNULL(GI_GLOBAL_DAILY_LIMIT   , 0) = 0 OR GI_GLOBAL_DAILY_LIMIT    > ISNULL(TOT_REQUESTED_GLOBAL_DAY, 0))" +
                                                " AND ( ISNULL(GI_GLOBAL_MONTHLY_LIMIT , 0) = 0 OR GI_GLOBAL_MONTHLY_LIMIT  > ISNULL(TOT_REQUESTED_GLOBAL_MONTH, 0))";

        Gifts.Tables[0].DefaultView.Sort = "GI_POINTS_TO_CREDITS_ID ASC, GI_POINTS DESC, GI_NAME ASC";

        foreach (DataTable _dt in Gifts.Tables)
        {
          // ToTable materializes the filtered and sorted view into a new table. Copies are taken
          // before Clear, because clearing the collection detaches the originals.
          _list_tb_filtered.Add(_dt.DefaultView.ToTable());
        }

        Gifts.Tables.Clear();

        // Tables are added back in their original order, so Tables[0] and Tables[1] keep their
        // meaning for MaxAllowedUnits and the caller.
        _list_tb_filtered.ForEach(x => Gifts.Tables.Add(x));
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        throw;
      }
    }

    #endregion
  }
}
