// AccountPromotion.Table: the in-memory table of account promotions (the ACCOUNT_PROMOTIONS columns,
// the PromoGame id as PM_PROMOGAME_ID, the name Accounts filters it by)
// that AddPromotionToAccount fills and the inserts read, with the names of its columns. The first
// nine columns stand in the order AddPromotionToAccount fills them by position (unique id, operation,
// account, promotion, status, balance, account level, promotion type, promotion name).
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    public const String SQL_COLUMN_ACP_STATUS = "ACP_STATUS";
    public const String SQL_COLUMN_ACP_CREATED = "ACP_CREATED";
    public const String SQL_COLUMN_ACP_EXPIRATION = "ACP_EXPIRATION";
    public const String SQL_COLUMN_ACP_WITHHOLD = "ACP_WITHHOLD";
    public const String SQL_COLUMN_ACP_WONLOCK = "ACP_WONLOCK";
    public const String SQL_COLUMN_ACP_CASH_IN = "ACP_CASH_IN";
    public const String SQL_COLUMN_ACP_POINTS = "ACP_POINTS";
    public const String SQL_COLUMN_ACP_PRIZE_TYPE = "ACP_PRIZE_TYPE";
    public const String SQL_COLUMN_ACP_PRIZE_GROSS = "ACP_PRIZE_GROSS";
    public const String SQL_COLUMN_ACP_PRIZE_TAX1 = "ACP_PRIZE_TAX1";
    public const String SQL_COLUMN_ACP_PRIZE_TAX2 = "ACP_PRIZE_TAX2";
    public const String SQL_COLUMN_ACP_PRIZE_TAX3 = "ACP_PRIZE_TAX3";
    public const String SQL_COLUMN_ACP_PYRAMID_PRIZE = "ACP_PYRAMID_PRIZE";
    public const String SQL_COLUMN_ACP_TOTAL_PRIZE = "ACP_TOTAL_PRIZE";
    public const String SQL_COLUMN_ACP_DRAW_PRICE = "ACP_DRAW_PRICE";
    public const String SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT = "ACP_PROMOGAME_RETURN_PRICE_PCT";
    public const String SQL_COLUMN_ACP_PROMOGAME_ID = "PM_PROMOGAME_ID";
    public const String SQL_COLUMN_ACP_PYRAMIDAL_DIST = "ACP_PYRAMIDAL_DIST";
    public const String SQL_COLUMN_ACP_IMPORT_FILE = "ACP_IMPORT_FILE";
    public const String SQL_COLUMN_ACP_SPENT_REQUIRED_FLAG = "ACP_SPENT_REQUIRED_FLAG";

    public static DataTable CreateAccountPromotionTable()
    {
      DataTable _table;

      _table = new DataTable("ACCOUNT_PROMOTIONS");
      _table.Columns.Add("ACP_UNIQUE_ID", typeof(Int64));
      _table.Columns.Add("ACP_OPERATION_ID", typeof(Int64));
      _table.Columns.Add("ACP_ACCOUNT_ID", typeof(Int64));
      _table.Columns.Add("ACP_PROMO_ID", typeof(Int64));
      _table.Columns.Add(SQL_COLUMN_ACP_STATUS, typeof(Int32));
      _table.Columns.Add("ACP_BALANCE", typeof(Decimal));
      _table.Columns.Add("ACP_ACCOUNT_LEVEL", typeof(Int32));
      _table.Columns.Add("ACP_PROMO_TYPE", typeof(Int32));
      _table.Columns.Add("ACP_PROMO_NAME", typeof(String));
      _table.Columns.Add(SQL_COLUMN_ACP_CREATED, typeof(DateTime));
      _table.Columns.Add("ACP_CREDIT_TYPE", typeof(Int32));
      _table.Columns.Add(SQL_COLUMN_ACP_EXPIRATION, typeof(DateTime));
      _table.Columns.Add(SQL_COLUMN_ACP_WITHHOLD, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_WONLOCK, typeof(Decimal));
      _table.Columns.Add("ACP_PLAYED", typeof(Decimal));
      _table.Columns.Add("ACP_WON", typeof(Decimal));
      _table.Columns.Add("ACP_RECOMMENDED_ACCOUNT_ID", typeof(Int64));
      _table.Columns.Add("ACP_DETAILS", typeof(String));
      _table.Columns.Add("ACP_PROMO_DATE", typeof(DateTime));
      _table.Columns.Add(SQL_COLUMN_ACP_CASH_IN, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_POINTS, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PRIZE_TYPE, typeof(Int32));
      _table.Columns.Add(SQL_COLUMN_ACP_PRIZE_GROSS, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PRIZE_TAX1, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PRIZE_TAX2, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PRIZE_TAX3, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PYRAMID_PRIZE, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_TOTAL_PRIZE, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_DRAW_PRICE, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT, typeof(Decimal));
      _table.Columns.Add(SQL_COLUMN_ACP_PROMOGAME_ID, typeof(Int64));
      _table.Columns.Add(SQL_COLUMN_ACP_PYRAMIDAL_DIST, typeof(String));
      _table.Columns.Add(SQL_COLUMN_ACP_IMPORT_FILE, typeof(String));
      _table.Columns.Add(SQL_COLUMN_ACP_SPENT_REQUIRED_FLAG, typeof(Boolean));

      return _table;
    } // CreateAccountPromotionTable

    // A promotion row is of a PromoGame when its PromoGame id is above 1 (as Accounts splits
    // promotions with and without PromoGame: PM_PROMOGAME_ID > 1).
    public static Boolean ContainsPromoGamePromotion(DataRow Promotion)
    {
      Object _promogame_id;

      if (Promotion == null || !Promotion.Table.Columns.Contains(SQL_COLUMN_ACP_PROMOGAME_ID))
      {
        return false;
      }
      _promogame_id = Promotion[SQL_COLUMN_ACP_PROMOGAME_ID];

      return _promogame_id != DBNull.Value && Convert.ToInt64(_promogame_id) > 1;
    } // ContainsPromoGamePromotion
  } // AccountPromotion
}
