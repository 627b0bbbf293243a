/*
 * Represents one gift offered to an account and loads the list of gifts an account can request.
 * GetAllServiceOrObjectGift gets an availability filter from InTouchListItem and builds a SELECT
 * on GIFTS whose points column depends on the account level. It maps each row into a new item and
 * skips rows that fail to map. Gift images are not read with the rows: GiftImage loads one from
 * WKTResources the first time it is read, and GiftImageBytes converts that image on first use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common;

using System.Text;
using System.Drawing;

namespace WELVOLIA.Common.InTouch
{
  public class InTouchGiftListItem
  {

    #region Consts

    /// <summary>
    /// Column ordinals in the SELECT built by DB_GiftServiceOrObjectListItemQuery_Select; changing
    /// the column order there requires changing these.
    /// </summary>
    private const Int32 DB_GIFT_ID = 0;
    private const Int32 DB_GIFT_NAME = 1;
    private const Int32 DB_GIFT_DESCRIPTION = 2;
    private const Int32 DB_GIFT_POINTS_COST = 3;
    private const Int32 DB_GIFT_IMAGE_RESOURCE = 4;

    #endregion Consts

    #region Properties
    public Int64 GiftId
    {
      get;
      set;
    } // GiftId
    public String GiftName
    {
      get;
      set;
    } // GiftName
    public String GiftDescription
    {
      get;
      set;
    } // GiftDescription

    public Int64 GiftPointsCost
    {
      get;
      set;
    } // GiftPointsCost

    public Int64 GiftImageResourceId
    {
      get;
      set;
    } // GiftImageResourceId



    private byte[] m_GiftImageBytes;
    /// <summary>
    /// While m_GiftImage is null, each read opens its own DB_TRX, loads the image for
    /// GiftImageResourceId and caches it; assigning null forces a reload on the next read.
    /// </summary>
    public System.Drawing.Image GiftImage
    {
      get
      {
        if (m_GiftImage == null)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            this.m_GiftImage = this.LoadImage(this.GiftImageResourceId, _db_trx.SqlTransaction);
          }
        }
        return m_GiftImage;
      }
      set
      {
        m_GiftImage = value;
      }
    } // GiftImage
    /// <summary>
    /// The bytes are computed once from GiftImage and cached; later changes to GiftImage do not
    /// refresh them unless this property is reset to null.
    /// </summary>
    public byte[] GiftImageBytes
    {
      get
      {
        if (this.m_GiftImageBytes == null)
        {
          this.m_GiftImageBytes = this.ImageToByte(this.GiftImage);
        }
        return m_GiftImageBytes;
      }
      set
      {
        m_GiftImageBytes = value;
      }
    } // GiftImageBytes
    #endregion Properties
    private Image m_GiftImage;


    public InTouchGiftListItem()
    {

    } // InTouchGiftListItem

    #region "Public Functions"

    /// <summary>
    /// Returns whatever DB_GetAllGiftListItem produces, which is null if the query or reading
    /// fails. An instance is needed only to call the methods; its own fields are not used.
    /// </summary>
    public List<InTouchGiftListItem> GetAllServiceOrObjectGift(Int32 AccountLevel, Int64 AccountId)
    {
      String _GiftsFilter;

      using (DB_TRX _db_trx = new DB_TRX())
      {
        InTouchListItem _InTouchListItem = new InTouchListItem();

        _GiftsFilter = _InTouchListItem.FilterAvailableGifts(AccountId, true);

        return DB_GetAllGiftListItem(_db_trx.SqlTransaction, AccountId, AccountLevel, _GiftsFilter);
      }

    }// GetAllServiceOrObjectGift



    // LoadImage
    public Image LoadImage(Int64 ResourceId, SqlTransaction SqlTrx)
    {
      Image _image;
      _image = null;

      WKTResources.Load(ResourceId, out _image, SqlTrx);

      return _image;

    }// LoadImage

    // ImageToByte
    public byte[] ImageToByte(Image img)
    {
      ImageConverter converter = new ImageConverter();
      return (byte[])converter.ConvertTo(img, typeof(byte[]));
    }// ImageToByte

    #endregion

    #region "Private Functions"

    private List<InTouchGiftListItem> DB_GetAllGiftListItem(SqlTransaction SqlTrx, Int64 AccountId, Int32 AccountLevel, String GiftsFilter)
    {
      List<InTouchGiftListItem> _item;
      InTouchGiftListItem _aux_item;

      try
      {
        using (SqlCommand _sql_command = new SqlCommand(DB_GiftServiceOrObjectListItemQuery_Select(AccountLevel, GiftsFilter)
                                                         , SqlTrx.Connection
                                                         , SqlTrx))
        {
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            _item = new List<InTouchGiftListItem>();

            while (_sql_reader.Read())
            {
              _aux_item = ListGiftItemMappFromSqlReader(_sql_reader, SqlTrx);

              // ListGiftItemMappFromSqlReader returns null for a row that failed to map, so that
              // row is skipped.
              if (_aux_item != null)
              {
                _item.Add(_aux_item);
              }
            }
          }
          return _item;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    } // DB_GetAllGiftListItem

    // DB_GiftServiceOrObjectListItemQuery_Select
    private String DB_GiftServiceOrObjectListItemQuery_Select(Int32 AccountLevel, String GiftFilter)
    {
      StringBuilder _sql;

      _sql = new StringBuilder();

      _sql.AppendLine("            SELECT   GI_GIFT_ID                                                  ");
      _sql.AppendLine("                   , GI_NAME                                                     ");
      _sql.AppendLine("                   , GI_DESCRIPTION                                              ");
      // AccountLevel is concatenated into the column name, so level 2 selects GI_POINTS_LEVEL2 AS
      // POINTS_LEVEL, and the WHERE keeps only gifts with a cost at that level.
      _sql.AppendLine("     , GI_POINTS_LEVEL" + AccountLevel + "   AS POINTS_LEVEL");
      _sql.AppendLine("                   , GI_SMALL_RESOURCE_ID                                        ");
      _sql.AppendLine("              FROM   GIFTS                                                 ");
      _sql.AppendLine(" WHERE   GI_POINTS_LEVEL" + AccountLevel + " IS NOT NULL");

      // GiftFilter is appended as raw SQL directly after the WHERE condition, so a non-empty
      // filter must be text that can follow that condition.
      _sql.AppendLine(GiftFilter.Length > 0 ? GiftFilter : String.Empty);

      return _sql.ToString();

    } // DB_GiftServiceOrObjectListItemQuery_Select
    //------------------------------------------------------------------------------
    // PURPOSE : Mapping Dataset To InTouchGiftListItem
    //
    //  PARAMS:
    //     - INPUT : SqlReader
    //
    private InTouchGiftListItem ListGiftItemMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      InTouchGiftListItem _list_item;

      _list_item = new InTouchGiftListItem();

      // A failed mapping logs the row's id from column 0 and returns null, which the caller skips.
      if (!DB_ListGiftItemDataMapper(_list_item, SqlReader, SqlTrx))
      {
        Log.Error("InTouchListItem.ListItemMappFromSqlReader -> Error on load PromotionId: " + SqlReader.GetInt64(DB_GIFT_ID));
        _list_item = null;
      }

      return _list_item;

    } // ListGiftItemMappFromSqlReader

    private Boolean DB_ListGiftItemDataMapper(InTouchGiftListItem ListItem, SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      try
      {
        // A NULL gift id or points cost becomes 0, but a NULL name, description or resource id
        // throws, so the row is logged and reported as unmappable. Points go through
        // Convert.ToInt64, so integer or decimal column types are accepted.
        ListItem.GiftId = SqlReader.IsDBNull(DB_GIFT_ID) ? 0 : SqlReader.GetInt64(DB_GIFT_ID);
        ListItem.GiftName = SqlReader.GetString(DB_GIFT_NAME);
        ListItem.GiftDescription = SqlReader.GetString(DB_GIFT_DESCRIPTION);
        ListItem.GiftPointsCost = SqlReader.IsDBNull(DB_GIFT_POINTS_COST) ? 0 : Convert.ToInt64(SqlReader.GetValue(DB_GIFT_POINTS_COST));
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
    } // DB_ListGiftItemDataMapper

    #endregion "Private Functions"

  } // InTouchGiftListItem
} // WELVOLIA.Common.InTouch
