/*
 * Loads one gift record for an enabled, currently running promo-game promotion at a given account
 * level. The two-argument constructor opens its own transaction and calls DB_GetGift, which builds
 * the query for that level, reads the first row and hands it to DB_GiftDataMapper to fill Id,
 * PointsLevel and TotalAmount. When no row matches, the properties stay at zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.InTouch
{
    public class InTouchGift
    {
        /// <summary>
        /// These column ordinals follow the order of the SELECT list in GetGiftsRequested_Query, so
        /// reordering the query means updating them.
        /// </summary>
        private const int DB_GIFT_ID = 0;
        private const int DB_POINTS_LEVEL = 1;
        private const int DB_TOTAL_AMOUNT = 2;

        public long Id { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PointsLevel { get; set; }

        public InTouchGift()
        {

        }

        public InTouchGift(long PromotionId, int AccountLevel)
        {
            // The transaction serves only this one read and is disposed when the block ends.
            using (DB_TRX _db_trx = new DB_TRX(null))
            {
                DB_GetGift(PromotionId, AccountLevel, _db_trx.SqlTransaction);
            }
        }

        private string GetGiftsRequested_Query(int AccountLevel)
        {
            StringBuilder _sql_sb;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine("        SELECT   GI_GIFT_ID            AS GIFT_ID                                 ");
            // The points column name is built from the account level, so level 2 selects
            // GI_POINTS_LEVEL2; AccountLevel must match an existing GI_POINTS_LEVELn column.
            _sql_sb.AppendLine(" , GI_POINTS_LEVEL" + AccountLevel + "    AS POINTS_LEVEL  ");
            _sql_sb.AppendLine("               , GI_CONVERSION_TO_NRC  AS TOTAL_AMOUNT                            ");
            _sql_sb.AppendLine("          FROM   PROMOTIONS                                                       ");
            // The LEFT JOIN keeps the promotion row even when no gift matches; the gift columns
            // then come back NULL and are mapped to zero.
            _sql_sb.AppendLine("     LEFT JOIN   GIFTS      ON  GI_POINTS_TO_CREDITS_ID = PM_POINTS_TO_CREDITS_ID ");
            _sql_sb.AppendLine("         WHERE   PM_ENABLED = 1                                                   ");
            _sql_sb.AppendLine("           AND   PM_PROMOTION_ID = @pPromotionId                                  ");
            _sql_sb.AppendLine("           AND   PM_POINTS_TO_CREDITS_ID IS NOT NULL                              ");
            _sql_sb.AppendLine("           AND   ISNULL(PM_PROMOGAME_ID, 0) > 0     -- Only PromoGames            ");
            _sql_sb.AppendLine("           AND   GETDATE() BETWEEN PM_DATE_START AND PM_DATE_FINISH               ");
            return _sql_sb.ToString();
        }

        private Boolean DB_GetGift(Int64 PromotionId, Int32 AccountLevel, SqlTransaction SqlTrx)
        {
            try
            {
                using (SqlCommand _cmd = new SqlCommand(GetGiftsRequested_Query(AccountLevel), SqlTrx.Connection, SqlTrx))
                {
                    _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromotionId;

                    using (SqlDataReader _reader = _cmd.ExecuteReader())
                    {
                        // Only the first row is read, and any further rows are ignored.
                        if (_reader.Read())
                        {
                            if (!this.DB_GiftDataMapper(_reader))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Failures are logged with the promotion id and not rethrown, so the constructor
                // still completes, leaving the properties as loaded so far.
                Log.Error(String.Format("InTouchGiftModel.DB_GetGift -> PromotionId: {0}", PromotionId));
                Log.Exception(_ex);
            }
            return false;
        }

        /// <summary>
        /// Class SQL Data Mapper.
        /// Loads the state of the class from the Database.
        /// </summary>
        /// <param name="SqlReader"></param>
        private Boolean DB_GiftDataMapper(SqlDataReader SqlReader)
        {
            try
            {
                // Each column maps to 0 when it is NULL; otherwise GetInt64 and GetDecimal need
                // bigint and decimal values, and any mismatch throws, which is caught and logged
                // below.
                this.Id            = ((SqlReader[DB_GIFT_ID]         == DBNull.Value) ? 0 : SqlReader.GetInt64(DB_GIFT_ID));
                this.PointsLevel   = ((SqlReader[DB_POINTS_LEVEL]    == DBNull.Value) ? 0 : SqlReader.GetDecimal(DB_POINTS_LEVEL));
                this.TotalAmount   = ((SqlReader[DB_TOTAL_AMOUNT]    == DBNull.Value) ? 0 : SqlReader.GetDecimal(DB_TOTAL_AMOUNT));

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }
            return false;
        }
    }
}
