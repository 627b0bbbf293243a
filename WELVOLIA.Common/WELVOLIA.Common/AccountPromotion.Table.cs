// AccountPromotion.Table: the in-memory table of account promotions (the ACCOUNT_PROMOTIONS columns,
// the PromoGame id as PM_PROMOGAME_ID, the name Accounts filters it by)
// that AddPromotionToAccount fills and the inserts read. The SQL_COLUMN_ACP_* constants are the
// POSITIONS of their columns in this table (the callers index rows, readers and statuses with them):
// AddPromotionToAccount fills 0..9 by number (unique id, operation, account, promotion, credit type,
// balance, account level, promotion type, promotion name, promotion date), Trx_ActivatePromotion reads
// ACP_PRIZE_TAX2/TAX3 of its query at SQL_COLUMN_ACP_EXPIRATION (10) / SQL_COLUMN_ACP_WITHHOLD (11),
// ReadPreassignedPromotionsUniqueId looks for status PREASSIGNED (11) as SQL_COLUMN_ACP_WITHHOLD, and
// SetNextStatus_PromoGamePromotions sets PENDING_PLAYER (12) / PENDING_DRAW (13) as WONLOCK / STATUS.
using System;
using System.Data;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    public const Int32 SQL_COLUMN_ACP_EXPIRATION = 10;
    public const Int32 SQL_COLUMN_ACP_WITHHOLD = 11;
    public const Int32 SQL_COLUMN_ACP_WONLOCK = 12;
    public const Int32 SQL_COLUMN_ACP_STATUS = 13;
    public const Int32 SQL_COLUMN_ACP_CREATED = 14;
    public const Int32 SQL_COLUMN_ACP_CASH_IN = 19;
    public const Int32 SQL_COLUMN_ACP_POINTS = 20;
    public const Int32 SQL_COLUMN_ACP_PRIZE_TYPE = 21;
    public const Int32 SQL_COLUMN_ACP_PRIZE_GROSS = 22;
    public const Int32 SQL_COLUMN_ACP_PRIZE_TAX1 = 23;
    public const Int32 SQL_COLUMN_ACP_PRIZE_TAX2 = 24;
    public const Int32 SQL_COLUMN_ACP_PRIZE_TAX3 = 25;
    public const Int32 SQL_COLUMN_ACP_PYRAMID_PRIZE = 26;
    public const Int32 SQL_COLUMN_ACP_TOTAL_PRIZE = 27;
    public const Int32 SQL_COLUMN_ACP_DRAW_PRICE = 28;
    public const Int32 SQL_COLUMN_ACP_PROMOGAME_RETURN_PRICE_PCT = 29;
    public const Int32 SQL_COLUMN_ACP_PROMOGAME_ID = 30;
    public const Int32 SQL_COLUMN_ACP_PYRAMIDAL_DIST = 31;
    public const Int32 SQL_COLUMN_ACP_IMPORT_FILE = 32;
    public const Int32 SQL_COLUMN_ACP_SPENT_REQUIRED_FLAG = 33;

    public static DataTable CreateAccountPromotionTable()
    {
      DataTable _table;

      _table = new DataTable("ACCOUNT_PROMOTIONS");
      _table.Columns.Add("ACP_UNIQUE_ID", typeof(Int64));                     // 0
      _table.Columns.Add("ACP_OPERATION_ID", typeof(Int64));                  // 1
      _table.Columns.Add("ACP_ACCOUNT_ID", typeof(Int64));                    // 2
      _table.Columns.Add("ACP_PROMO_ID", typeof(Int64));                      // 3
      _table.Columns.Add("ACP_CREDIT_TYPE", typeof(Int32));                   // 4
      _table.Columns.Add("ACP_BALANCE", typeof(Decimal));                     // 5
      _table.Columns.Add("ACP_ACCOUNT_LEVEL", typeof(Int32));                 // 6
      _table.Columns.Add("ACP_PROMO_TYPE", typeof(Int32));                    // 7
      _table.Columns.Add("ACP_PROMO_NAME", typeof(String));                   // 8
      _table.Columns.Add("ACP_PROMO_DATE", typeof(DateTime));                 // 9
      _table.Columns.Add("ACP_EXPIRATION", typeof(DateTime));                 // 10
      _table.Columns.Add("ACP_WITHHOLD", typeof(Decimal));                    // 11
      _table.Columns.Add("ACP_WONLOCK", typeof(Decimal));                     // 12
      _table.Columns.Add("ACP_STATUS", typeof(Int32));                        // 13
      _table.Columns.Add("ACP_CREATED", typeof(DateTime));                    // 14
      _table.Columns.Add("ACP_PLAYED", typeof(Decimal));                      // 15
      _table.Columns.Add("ACP_WON", typeof(Decimal));                         // 16
      _table.Columns.Add("ACP_RECOMMENDED_ACCOUNT_ID", typeof(Int64));        // 17
      _table.Columns.Add("ACP_DETAILS", typeof(String));                      // 18
      _table.Columns.Add("ACP_CASH_IN", typeof(Decimal));                     // 19
      _table.Columns.Add("ACP_POINTS", typeof(Decimal));                      // 20
      _table.Columns.Add("ACP_PRIZE_TYPE", typeof(Int32));                    // 21
      _table.Columns.Add("ACP_PRIZE_GROSS", typeof(Decimal));                 // 22
      _table.Columns.Add("ACP_PRIZE_TAX1", typeof(Decimal));                  // 23
      _table.Columns.Add("ACP_PRIZE_TAX2", typeof(Decimal));                  // 24
      _table.Columns.Add("ACP_PRIZE_TAX3", typeof(Decimal));                  // 25
      _table.Columns.Add("ACP_PYRAMID_PRIZE", typeof(Decimal));               // 26
      _table.Columns.Add("ACP_TOTAL_PRIZE", typeof(Decimal));                 // 27
      _table.Columns.Add("ACP_DRAW_PRICE", typeof(Decimal));                  // 28
      _table.Columns.Add("ACP_PROMOGAME_RETURN_PRICE_PCT", typeof(Decimal));  // 29
      _table.Columns.Add("PM_PROMOGAME_ID", typeof(Int64));                   // 30
      _table.Columns.Add("ACP_PYRAMIDAL_DIST", typeof(String));               // 31
      _table.Columns.Add("ACP_IMPORT_FILE", typeof(String));                  // 32
      _table.Columns.Add("ACP_SPENT_REQUIRED_FLAG", typeof(Boolean));         // 33

      return _table;
    } // CreateAccountPromotionTable

    // A promotion row is of a PromoGame when its PromoGame id is above 1 (as Accounts splits
    // promotions with and without PromoGame: PM_PROMOGAME_ID > 1).
    public static Boolean ContainsPromoGamePromotion(DataRow Promotion)
    {
      Object _promogame_id;

      if (Promotion == null || !Promotion.Table.Columns.Contains("PM_PROMOGAME_ID"))
      {
        return false;
      }
      _promogame_id = Promotion["PM_PROMOGAME_ID"];

      return _promogame_id != DBNull.Value && Convert.ToInt64(_promogame_id) > 1;
    } // ContainsPromoGamePromotion
  } // AccountPromotion
}
