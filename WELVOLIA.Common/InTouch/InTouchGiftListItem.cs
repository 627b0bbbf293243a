/*
 * Loads the gifts an account can see at its level and maps each row of the GIFTS query into a new
 * InTouchGiftListItem. GetAllServiceOrObjectGift opens a transaction, asks InTouchListItem for
 * extra filter text, and passes both to DB_GetAllGiftListItem. That method builds the SQL, reads
 * the rows and maps each one through ListGiftItemMappFromSqlReader and DB_ListGiftItemDataMapper.
 * Images are not read with the list: GiftImage opens its own transaction on first access using
 * GiftImageResourceId, and GiftImageBytes converts that image, so both are cached after the first
 * successful read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;
using System.Drawing;

namespace WELVOLIA.Common.InTouch
{
    public class InTouchGiftListItem
    {
        #region Private Constants

        /// <summary>
        /// Column ordinals in the SELECT built by DB_GiftServiceOrObjectListItemQuery_Select; the
        /// column order there must match these values, because the mapper reads by position.
        /// </summary>
        private const int DB_GIFT_ID = 0;
        private const int DB_GIFT_NAME = 1;
        private const int DB_GIFT_DESCRIPTION  = 2;
        private const int DB_GIFT_POINTS_COST  = 3;
        private const int DB_GIFT_IMAGE_RESOURCE = 4;

        #endregion

        #region Private Parameters

        /// <summary>
        /// Caches for the lazy GiftImage and GiftImageBytes getters; null means not yet loaded, and
        /// either setter can pre-fill a value so the getter skips the load.
        /// </summary>
        private byte[] m_GiftImageBytes;
        private Image m_GiftImage;

        #endregion

        #region Public Properties
        public Int64 GiftId { get; set; }
        public String GiftName { get; set; }
        public String GiftDescription { get; set; }
        public Int64 GiftPointsCost { get; set; }
        public Int64 GiftImageResourceId { get; set; }
        public Image GiftImage
        {
            get 
            {
                // Loads only while the cache is null, so if the resource yields no image, the next
                // access queries again.
                if (m_GiftImage == null)
                {
                    using (DB_TRX _db_trx = new DB_TRX())
                    {
                        m_GiftImage = LoadImage(GiftImageResourceId, _db_trx.SqlTransaction);
                    }
                }
                
                return m_GiftImage; 
            }
            set { m_GiftImage = value; }
        }
        public byte[] GiftImageBytes
        {
            get 
            {
                // Reading GiftImage here may itself hit the database on first use; the converted
                // bytes are then kept, so a later change through the GiftImage setter does not
                // refresh them.
                if (m_GiftImageBytes == null)
                {
                    m_GiftImageBytes = ImageToByte(GiftImage);
                }

                return m_GiftImageBytes;
            }
            set { m_GiftImageBytes = value; }
        }
        #endregion


        #region Public Functions
        public InTouchGiftListItem()
        { 
        
        }

        public List<InTouchGiftListItem> GetAllServiceOrObjectGift(Int32 AccountLevel, Int64 AccountId)
        {
            String _giftFilter;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                InTouchListItem _inTouchListItem = new InTouchListItem();
                // The filter text is fetched before the query is built and is appended verbatim
                // after the level condition.
                _giftFilter = _inTouchListItem.FilterAvailableGifts(AccountId, true);

                return DB_GetAllGiftListItem(_db_trx.SqlTransaction, AccountId, AccountLevel, _giftFilter);
            }
        }

        public Image LoadImage( Int64 ResourceId , SqlTransaction SqlTrx)
        {
            Image _image = null;

            WKTResources.Load(ResourceId, out _image, SqlTrx);

            return _image;
        }

        public byte[] ImageToByte(Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        } 
        #endregion


        #region Private Functions
        private List<InTouchGiftListItem> DB_GetAllGiftListItem(SqlTransaction SqlTrx, Int64 AccountId, Int32 AccountLevel, String GiftsFilter)
        {
            List<InTouchGiftListItem> _giftList = new List<InTouchGiftListItem>();

            // Any exception is logged and swallowed, so callers get the rows mapped before the
            // failure, possibly an empty list, rather than an error.
            try
            {
                using (SqlCommand _sql_command = new SqlCommand(DB_GiftServiceOrObjectListItemQuery_Select(AccountLevel, GiftsFilter), SqlTrx.Connection, SqlTrx))
                {
                    // @pAccountId is always bound, though in the fixed query text only the
                    // appended filter can refer to it.
                    _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    InTouchGiftListItem _gift;
                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                    {
                        while (_sql_reader.Read())
                        {
                            _gift = ListGiftItemMappFromSqlReader(_sql_reader, SqlTrx);

                            // Rows the mapper rejects come back as null and are skipped, so one
                            // bad row does not stop the read.
                            if (_gift != null)
                            {
                                _giftList.Add(_gift);
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
                Log.Exception(_ex);
            }
            return _giftList;
        }

        private String DB_GiftServiceOrObjectListItemQuery_Select(Int32 AccountLevel, String GiftFilter)
        {
            StringBuilder _sb = new StringBuilder();

            _sb.AppendLine("            SELECT   GI_GIFT_ID                                                  ");
            _sb.AppendLine("                   , GI_NAME                                                     ");
            _sb.AppendLine("                   , GI_DESCRIPTION                                              ");
            // The cost column is chosen by level: AccountLevel 2 reads GI_POINTS_LEVEL2 AS
            // POINTS_LEVEL, and the WHERE below drops gifts with no cost at that level.
            _sb.AppendLine(String.Format("     , GI_POINTS_LEVEL{0}   AS POINTS_LEVEL",  AccountLevel));
            _sb.AppendLine("                   , GI_SMALL_RESOURCE_ID                                        ");
            _sb.AppendLine("              FROM   GIFTS                                                 ");
            _sb.AppendLine(String.Format(" WHERE   GI_POINTS_LEVEL{0} IS NOT NULL", AccountLevel));
            // GiftFilter must not be null, since its Length is read; an empty filter adds only a
            // blank line.
            _sb.AppendLine( (GiftFilter.Length > 0) ? GiftFilter : String.Empty);

            return _sb.ToString();
        }

        private InTouchGiftListItem ListGiftItemMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            InTouchGiftListItem _itemGift = new InTouchGiftListItem();

            if (!DB_ListGiftItemDataMapper(_itemGift, SqlReader, SqlTrx))
            {
                Log.Error(String.Format("InTouchListItem.ListItemMappFromSqlReader -> Error on load PromotionId: {0}", SqlReader.GetInt64(0)));
                _itemGift = null;
            }

            return _itemGift;
        }

        private Boolean DB_ListGiftItemDataMapper(InTouchGiftListItem ListItem, SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            try
            {
                // A NULL id or cost becomes 0, while a NULL name or description makes GetString
                // throw, which is caught and turns into false.
                ListItem.GiftId = SqlReader.IsDBNull(DB_GIFT_ID) ? 0 : SqlReader.GetInt64(DB_GIFT_ID);
                ListItem.GiftName = SqlReader.GetString(DB_GIFT_NAME);
                ListItem.GiftDescription = SqlReader.GetString(DB_GIFT_DESCRIPTION);
                // Convert.ToInt64 accepts whatever numeric type the level column has, e.g. an int
                // 500 becomes 500L.
                ListItem.GiftPointsCost = SqlReader.IsDBNull(DB_GIFT_POINTS_COST) ? 0 : Convert.ToInt64(SqlReader.GetValue(DB_GIFT_POINTS_COST));
                // Read by name rather than ordinal; the unboxing cast needs a non-NULL bigint
                // value, and anything else throws into the catch.
                ListItem.GiftImageResourceId = (Int64)SqlReader["GI_SMALL_RESOURCE_ID"];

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
        #endregion
    }
}
