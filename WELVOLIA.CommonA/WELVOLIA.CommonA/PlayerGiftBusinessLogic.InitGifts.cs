/*
 * Builds a DataSet with two empty DataTables that share one column schema, one table for each name
 * in the array. The tables are created in a loop so that each gets its own columns. No rows are
 * added, so the caller receives only the structure and fills it.
 */
using System;
using System.Data;

namespace WELVOLIA.CommonA
{
  // PlayerGiftBusinessLogic (gift tables part): the empty gift tables that GetPlayerGifts fills, with the
  // columns of AsignValuesToRow in its order and the names of the gift query that the filter, the sort and
  // Gift read.
  public static partial class PlayerGiftBusinessLogic
  {
    public static DataSet InitGifts()
    {
      DataSet _gifts;
      DataTable _dt_gifts;
      string[] _table_names;

      // The two tables differ only by these names. Any lookup through DataSet.Tables must use
      // these exact strings, spelling included.
      _table_names = new String[] { "RedeemeablesGifts", "NearRedeemableGifts" };

      _gifts = new DataSet();

      // A new DataTable is made on each pass because a DataColumn can belong to only one table.
      // Sharing the columns between the two tables would throw.
      foreach (var _table_name in _table_names)
      {
        _dt_gifts = new DataTable(_table_name);
        // Columns keep the order in which they are added here. Any code that reads a row by column
        // index depends on this order.
        _dt_gifts.Columns.Add("GI_GIFT_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("GI_POINTS", Type.GetType("System.Decimal"));
        _dt_gifts.Columns.Add("GI_NAME", Type.GetType("System.String"));
        _dt_gifts.Columns.Add("GI_DESCRIPTION", Type.GetType("System.String"));
        _dt_gifts.Columns.Add("GI_SMALL_RESOURCE_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("GI_LARGE_RESOURCE_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("GI_TYPE", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_CURRENT_STOCK", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_MAX_ALLOWED_UNITS", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_NON_REDEEMABLE", Type.GetType("System.Decimal"));
        _dt_gifts.Columns.Add("GI_EXTERNAL_IDENTIFIER", Type.GetType("System.Int64"));

        // These four columns hold the gift's daily and monthly limits, per account and global.
        // Their types are Int32, unlike the Int64 id columns above.
        _dt_gifts.Columns.Add("GI_ACCOUNT_DAILY_LIMIT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_ACCOUNT_MONTHLY_LIMIT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_GLOBAL_DAILY_LIMIT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_GLOBAL_MONTHLY_LIMIT", Type.GetType("System.Int32"));

        _dt_gifts.Columns.Add("REQ_ACCOUNT_DAILY_TOTAL_SPENT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("REQ_ACCOUNT_MONTH_TOTAL_SPENT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("REQ_GLOBAL_DAILY_TOTAL_SPENT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("REQ_GLOBAL_MONTHLY_TOTAL_SPENT", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("PM_CREDIT_TYPE", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("GI_POINTS_TO_CREDITS_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("PTC_TOTAL_REDEMPTION_POINTS_ENABLED", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("PTC_NAME_PREFIX", Type.GetType("System.String"));
        // Boolean columns hold true or false, or DBNull while unset, like every other column in a
        // new row.
        _dt_gifts.Columns.Add("GI_AVAILABLE", Type.GetType("System.Boolean"));
        _dt_gifts.Columns.Add("GI_AWARD_ON_PROMOBOX", Type.GetType("System.Boolean"));
        _dt_gifts.Columns.Add("TOT_REQUESTED_ACC_DAY", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("TOT_REQUESTED_ACC_MONTH", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("TOT_REQUESTED_GLOBAL_DAY", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("TOT_REQUESTED_GLOBAL_MONTH", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("PTC_ENABLED", Type.GetType("System.Boolean"));
        _dt_gifts.Columns.Add("PG_PRICE", Type.GetType("System.Decimal"));
        _dt_gifts.Columns.Add("PG_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("PG_TYPE", Type.GetType("System.Int32"));
        _dt_gifts.Columns.Add("PM_PROMOTION_ID", Type.GetType("System.Int64"));
        _dt_gifts.Columns.Add("GIFT_SOURCE", Type.GetType("System.Int32"));

        // Adding a second table with a name already in the DataSet would throw. The names in the
        // array are distinct, so both tables are added.
        _gifts.Tables.Add(_dt_gifts);
      }

      // Two tables, zero rows each.
      return _gifts;
    } // InitGifts
  } // PlayerGiftBusinessLogic
}
