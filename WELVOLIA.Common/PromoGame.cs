/*
 * Holds one row of the PROMOGAMES table, plus data joined from PROMOTIONS and a set of
 * personalized images, and contains the SQL that reads and writes it. Reads build a SELECT that
 * LEFT JOINs PROMOTIONS and copy each row into a PromoGame by column position. Writes go through
 * DB_Save, which inserts while Id is -1, updates once LastModification is set, and otherwise does
 * nothing. Before either statement runs, SetImagesSqlParameters saves the attached images in the
 * same transaction so their ids can go into the row. CheckImageExist turns stored images,
 * DisplayTouch settings and files on disk into image file names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELVOLIA.Common.InTouch.Interface;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Database;
using System.IO;

namespace WELVOLIA.Common
{
  /// <summary>
  /// A single instance serves two roles: it is one promo game, and it runs the list queries, which
  /// return new instances. Some instance state still leaks into those queries. GetPromoGameById
  /// overwrites this object, and m_force_charge_images on the querying instance decides how images
  /// are loaded for every row it maps.
  /// </summary>
  public class PromoGame : IPromoGame
  {
    #region Enums
    /// <summary>
    /// The numeric values are written to PG_TYPE, read back by casting, and sent as integers in the
    /// IN lists built by GameTypeListToString, so changing a value changes what matches in the
    /// database. The member names are also used as DisplayTouch setting keys, so renaming a member
    /// changes which image settings are found.
    /// </summary>
    public enum GameType
    {
      Welcome = 0,
      PlayCash = 1,
      PlayReward = 2,
      PlayPoint = 3,
      All = 4,
      Unknown = 99,
    }
    #endregion

    #region Constants
    /// <summary>
    /// Each DB_ constant is a column position in the SELECT lists built by DB_PromoGameQuery_Select
    /// and DB_ComboPromoGameQuery_Select. The mapper reads by position, not by name, so these
    /// numbers must follow the SELECT order exactly. Inserting a column in the middle of either
    /// query shifts every later position.
    /// </summary>
    private const Int32 DB_PG_ID = 0;
    private const Int32 DB_PG_NAME = 1;
    private const Int32 DB_PG_TYPE = 2;
    private const Int32 DB_PG_PRICE = 3;
    private const Int32 DB_PG_PRICE_UNITS = 4;
    private const Int32 DB_PG_RETURN_PRICE = 5;
    private const Int32 DB_PG_RETURN_UNITS = 6;
    private const Int32 DB_PG_PERCENTATGE_COST_RETURN = 7;
    private const Int32 DB_PG_GAME_URL = 8;
    private const Int32 DB_PG_MANDATORY_IC = 9;
    private const Int32 DB_PG_SHOW_BUY_DIALOG = 10;
    private const Int32 DB_PG_PLAYER_CAN_CANCEL = 11;
    private const Int32 DB_PG_AUTOCANCEL = 12;
    private const Int32 DB_PG_TRANSFER_SCREEN = 13;
    private const Int32 DB_PG_TRANSFER_TIME_OUT = 14;
    /// <summary>
    /// PG_LAST_UPDATE can be NULL. The mapper checks for DBNull before reading it and otherwise
    /// leaves LastUpdate as it was.
    /// </summary>
    private const Int32 DB_PG_LAST_UPDATE = 15;
    /// <summary>
    /// Positions 16, 17, 18 and 29 come from the LEFT JOIN wrapped in ISNULL, so a game with no
    /// promotion row reads 0 in each of them.
    /// </summary>
    private const Int32 DB_PG_PROMOTION_ID = 16;
    private const Int32 DB_PG_PROMOTION_TYPE = 17;
    private const Int32 DB_PM_PROMO_CREDIT_TYPE = 18;

    // PGI Personalization
    private const Int32 DB_PM_GRAPHIC_PERSONALIZED = 19;
    /// <summary>
    /// Positions 20 to 27 hold image ids and shared flags in the order closed, closed shared,
    /// closed 2, closed 3, opened, opened shared, opened 2, opened 3. Both SELECT builders list
    /// them in that same order.
    /// </summary>
    private const Int32 DB_PM_GRAPHIC_CLOSED = 20;
    private const Int32 DB_PM_GRAPHIC_CLOSED_SHARED = 21;
    private const Int32 DB_PM_GRAPHIC_CLOSED_2 = 22;
    private const Int32 DB_PM_GRAPHIC_CLOSED_3 = 23;
    private const Int32 DB_PM_GRAPHIC_OPENED = 24;
    private const Int32 DB_PM_GRAPHIC_OPENNED_SHARED = 25;
    private const Int32 DB_PM_GRAPHIC_OPENED_2 = 26;
    private const Int32 DB_PM_GRAPHIC_OPENED_3 = 27;
    private const Int32 DB_PM_REQUEST_PIN = 28;   
    private const Int32 DB_PM_ORDER = 29;

    /// <summary>
    /// Id -1 marks an object that has not been inserted yet. The default constructor and Reset set
    /// it, IsNew tests it, and DB_Save inserts while it holds.
    /// </summary>
    public const Int32 DEFAULT_ID_VALUE = -1;
    public const Int32 DEFAULT_INT_VALUE = 0;
    public const Decimal DEFAULT_DECIMAL_VALUE = 0M;
    public const Int32 DEFAULT_TIME_VALUE = -1;
    public const Int32 DEFAULT_TIME_FROM_VALUE = 0;
    public const Int32 DEFAULT_TIME_TO_VALUE = 1439;
    #endregion

    #region Properties
    /// <summary>
    /// Only an Id of exactly -1 counts as new. An object built from an id whose row is not found
    /// keeps the language default Id of 0, so it is not treated as new.
    /// </summary>
    public Boolean IsNew
    {
      get { return Id == DEFAULT_ID_VALUE; }
    }
    /// <summary>
    /// Ids are read with GetInt64, so the PG_ID column must come back as a 64-bit integer. After a
    /// successful insert, Id is set from the SCOPE_IDENTITY output parameter.
    /// </summary>
    public Int64 Id { get; set; }
    public String Name { get; set; }
    /// <summary>
    /// Stored as an integer. The mapper reads it with GetInt64 and casts it, so a stored value with
    /// no matching member still loads as that raw number.
    /// </summary>
    public PromoGame.GameType Type { get; set; }
    public Decimal Price
    {
      get; set;
    }
    /// <summary>
    /// When DB_GetComboBoxItems gets a prize type list, it keeps only games whose PG_RETURN_PRICE
    /// is true.
    /// </summary>
    public Boolean ReturnPrice
    {
      get; set;
    }
    /// <summary>
    /// Treated as a whole percentage of Price: CalculateTotalPriceReturn divides by 100, so 25
    /// means a quarter of the price. Zero or a negative value yields 0.
    /// </summary>
    public Decimal PercentatgeCostReturn
    {
      get; set;
    }
    public ACCOUNT_PROMO_CREDIT_TYPE PriceUnits
    {
      get; set;
    }
    public ACCOUNT_PROMO_CREDIT_TYPE ReturnPriceUnits
    {
      get; set;
    }
    /// <summary>
    /// Not stored in PROMOGAMES. It is filled from the joined promotion's PM_CREDIT_TYPE, or 0 when
    /// no promotion row exists. RecalculateAccountBalance compares it with ReturnPriceUnits.
    /// </summary>
    public ACCOUNT_PROMO_CREDIT_TYPE PromoPrizeUnits
    {
      get; set;
    }
    public String GameURL
    {
      get; set;
    }
    public Boolean MandatoryIC
    {
      get; set;
    }
    public Boolean ShowBuyDialog
    {
      get; set;
    }
    public Boolean PlayerCanCancel
    {
      get; set;
    }
    /// <summary>
    /// Changed together with TransferTimeOut and Price by UpdateTransfer, which then saves.
    /// </summary>
    public Int32 AutoCancel
    {
      get; set;
    }
    public Boolean TransferScreen
    {
      get; set;
    }
    public Int32 TransferTimeOut
    {
      get; set;
    }
    /// <summary>
    /// Comes only from the PROMOTIONS join, and is 0 when there is none. The insert and update
    /// statements never write it, so setting it has no effect on the PROMOGAMES row.
    /// </summary>
    public Int64 PromotionId
    {
      get; set;
    }

    // From prize
    public Int64 GiftId { get; set; }
    /// <summary>
    /// Not stored in PROMOGAMES. The mapper resets it to 0, along with PyramidPrize and GiftId, on
    /// each load.
    /// </summary>
    public Currency NetPrize { get; set; }
    /// <summary>
    /// The insert stamps it with WGDB.Now. The update copies LastModification into it, so after an
    /// update it holds the modification time rather than the write time.
    /// </summary>
    public DateTime LastUpdate
    {
      get; set;
    }
    /// <summary>
    /// Not read from the database. IsModified depends on it, and UpdateTransfer sets it to
    /// WGDB.Now. Clone does not copy it, so a clone starts at WGDB.MinDate and is not considered
    /// modified.
    /// </summary>
    public DateTime LastModification { get; set; }
    /// <summary>
    /// DB_Save updates an existing row only while this is true. A loaded object counts as modified
    /// only after something sets LastModification later than WGDB.MinDate.
    /// </summary>
    public Boolean IsModified
    {
      get { return LastModification > WGDB.MinDate; }
    }

    /// <summary>
    /// Taken from the joined PM_TYPE, or 0 without a promotion. It is never written back.
    /// </summary>
    public Int32 PromotionType 
    { 
      get; set; 
    }
    public Currency PyramidPrize { get; set; }
    /// <summary>
    /// Worked example: NetPrize 100 and PyramidPrize 30 give 70. Both are reset to 0 on load, so a
    /// freshly loaded game reports 0.
    /// </summary>
    public Currency BasePrize 
    { 
      get { return NetPrize - PyramidPrize; }
    }
    /// <summary>
    /// The test is strictly greater than 1, so a new object (-1), Id 0 and Id 1 all report false.
    /// </summary>
    public Boolean IsPromoGame
    {
      get { return Id > 1; }
    }
    /*
     * Calculated as a percentage of the price
     */
    public Decimal TotalPriceCalculated
    {
      // Recomputed on every read, so it follows later changes to Price or PercentatgeCostReturn.
      get
      {
        return CalculateTotalPriceReturn();
      }
    }

    #endregion

    #region Personalization

    /// <summary>
    /// Stored as PG_USE_PERSONALIZED_IMAGE. When it is false on load and m_force_charge_images is
    /// not set, only default names are put on ImageClosed and ImageOpened, and the numbered image
    /// slots are not loaded.
    /// </summary>
    public Boolean GraphicsSpecified { get; set; }


    /// <summary>
    /// Unlike the numbered slots, this one is not created on demand and can be null.
    /// CheckImageExist and SetImagesSqlParameters both allow for a null here.
    /// </summary>
    public BralaviaImage ImageOpened { get; set; }

    /// <summary>
    /// The backing field can be null, but the property getter creates an empty image on first read,
    /// so ImageOpened_2 never returns null. The Selected methods read the field directly and can
    /// therefore pass null to CheckImageExist. Clone and SetImagesSqlParameters read the property
    /// and so materialize an empty image on this object.
    /// </summary>
    private BralaviaImage m_image_opened_2;
    public BralaviaImage ImageOpened_2
    {
      get
      {
        if (m_image_opened_2 == null)
        {
          m_image_opened_2 = new BralaviaImage();
        }
        return m_image_opened_2;
      }
      set { m_image_opened_2 = value; }
    }

    private BralaviaImage m_image_opened_3;
    public BralaviaImage ImageOpened_3
    {
      get
      {
        if (m_image_opened_3 == null)
        {
          m_image_opened_3 = new BralaviaImage();
        }
        return m_image_opened_3;
      }
      set { m_image_opened_3 = value; }
    }

    /// <summary>
    /// Obtains the specific Image or if not exists the general one.
    /// </summary>
    public String SelectedImageOpened(String Path, String Type)
    {
      // Passing Opened as true makes CheckImageExist look up the OutCome settings and ignore any
      // modifier.
      return CheckImageExist(this.ImageOpened, Path, true, Type);      
    }
    
    public String SelectedImageOpened_2(String Path, String Type)
    {
      // While the opened images are shared, slot 2 shows the primary opened image and its own
      // image is ignored.
      if (!ImageOpenedShared)
      {
        return CheckImageExist(this.m_image_opened_2, Path, true, Type);
      } 
      else
      {
        return CheckImageExist(this.ImageOpened, Path, true, Type);
      }
    }
    
    public String SelectedImageOpened_3(String Path, String Type)
    {
      // Same rule as slot 2: the shared flag redirects slot 3 to the primary opened image.
      if (!ImageOpenedShared)
      {
        return CheckImageExist(this.m_image_opened_3, Path, true, Type);
      }
      else
      {
        return CheckImageExist(this.ImageOpened, Path, true, Type);
      }
    }

    public BralaviaImage ImageClosed { get; set; }

    private BralaviaImage m_image_closed_2;
    public BralaviaImage ImageClosed_2
    {
      get
      {
        if (m_image_closed_2 == null)
        {
          m_image_closed_2 = new BralaviaImage();
        }
        return m_image_closed_2;
      }
      set { m_image_closed_2 = value; }
    }

    private BralaviaImage m_image_closed_3;
    public BralaviaImage ImageClosed_3
    {
      get
      {
        if (m_image_closed_3 == null)
        {
          m_image_closed_3 = new BralaviaImage();
        }
        return m_image_closed_3;
      }
      set { m_image_closed_3 = value; }
    }

    /// <summary>
    /// Modifier is appended to the Selection key only for the specific lookup, not for the generic
    /// fallback. For example, Type "X" with Modifier "_A" first tries the key
    /// "Picture.X.Selection_A".
    /// </summary>
    public String SelectedImageClosed(String Path, String Type, String Modifier)
    {
      return CheckImageExist(this.ImageClosed, Path, false, Type, Modifier);
    }

    public String SelectedImageClosed_2(String Path, String Type, String Modifier)
    {
      // While the closed images are shared, slot 2 resolves through ImageClosed. Otherwise it uses
      // the slot's own field, which may still be null and then falls back to settings.
      if (!ImageClosedShared)
      {
        return CheckImageExist(this.m_image_closed_2, Path, false, Type, Modifier);
      }
      else
      {
        return CheckImageExist(this.ImageClosed, Path, false, Type, Modifier);
      }
    }

    public String SelectedImageClosed_3(String Path, String Type, String Modifier)
    {
      if (!ImageClosedShared)
      {
        return CheckImageExist(this.m_image_closed_3, Path, false, Type, Modifier);
      }
      else
      {
        return CheckImageExist(this.ImageClosed, Path, false, Type, Modifier);
      }
    }

    /// <summary>
    /// The default constructor sets it to true. While it is true, SetImagesSqlParameters neither
    /// saves the closed 2 and 3 images nor stores their ids, and writes 0 for both.
    /// </summary>
    public Boolean ImageClosedShared
    {
      get;
      set;
    }

    /// <summary>
    /// Same effect as ImageClosedShared, applied to the opened 2 and 3 images.
    /// </summary>
    public Boolean ImageOpenedShared
    {
      get;
      set;
    }


    public Boolean RequestPin
    {
      get; set;
    }

    /// <summary>
    /// Only the constructor that takes a transaction sets this. It makes the mapper load every
    /// stored image id even when GraphicsSpecified is false. Because the mapper reads it from this
    /// instance, it also applies to every object this instance maps in the list queries.
    /// </summary>
    private Boolean m_force_charge_images;

    /// <summary>
    /// Read from the joined PM_ORDER, or 0 without a promotion. It is not written back.
    /// </summary>
    public Int32 PromotionOrder
    {
      get; set;
    }
    #endregion

    #region Contructors
    /// <summary>
    /// Starts with Id -1, so the first Save inserts. Both shared flags start as true. ImageClosed,
    /// ImageOpened and PyramidPrize are left unset.
    /// </summary>
    public PromoGame()
    {
      Id = DEFAULT_ID_VALUE;
      Name = String.Empty;
      Type = GameType.PlayCash;
      Price = 0;
      PriceUnits = ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
      ReturnPrice = false;
      ReturnPriceUnits = ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
      PromoPrizeUnits = ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
      PercentatgeCostReturn = 0;
      GameURL = String.Empty;
      MandatoryIC = false;
      ShowBuyDialog = false;
      PlayerCanCancel = false;
      AutoCancel = DEFAULT_INT_VALUE;
      TransferScreen = false;
      TransferTimeOut = DEFAULT_INT_VALUE;
      PromotionId = DEFAULT_ID_VALUE;
      NetPrize = (Currency)0;
      LastModification = WGDB.MinDate;
      LastUpdate = WGDB.MinDate;
      PromotionType = 0;

      this.ImageClosedShared = true;
      this.ImageOpenedShared = true;
    }

    /// <summary>
    /// This constructor does not chain to the default one. Every field starts at its language
    /// default (Id 0, Name null, shared flags false) and keeps it when the row is missing or the
    /// read throws; the read failure is only logged.
    /// </summary>
    public PromoGame(Int64 PromoGameId)
    {
      DB_ByGameId(PromoGameId);
    }

    public PromoGame(Int64 PromoGameId, SqlTransaction SqlTrx)
    {
      // The flag must be set before loading, because the mapper reads it while filling the images.
      m_force_charge_images = true;
      DB_ByGameId(PromoGameId, SqlTrx);
    }

    /// <summary>
    /// Copies only Id and Name and forces the type to PlayCash. All other fields stay at their
    /// language defaults, with the shared flags false.
    /// </summary>
    public PromoGame(IPromoGame PromoGameRepos)
    {
      Id = PromoGameRepos.Id;
      Name = PromoGameRepos.Name;
      Type = PromoGame.GameType.PlayCash;
    }

    /// <summary>
    /// Unlike Clone, this copies LastModification and keeps references to the same image objects
    /// instead of cloning them. Changes to an image through either object are seen by both. Reading
    /// the numbered image properties on repos creates empty images there if none existed.
    /// </summary>
    public PromoGame(PromoGame repos)
    {
      Id = repos.Id;
      Name = repos.Name;
      Type = repos.Type;
      Price = repos.Price;
      PriceUnits = repos.PriceUnits;
      ReturnPrice = repos.ReturnPrice;
      ReturnPriceUnits = repos.ReturnPriceUnits;
      PromoPrizeUnits = repos.PromoPrizeUnits;
      PercentatgeCostReturn = repos.PercentatgeCostReturn;
      GameURL = repos.GameURL;
      MandatoryIC = repos.MandatoryIC;
      ShowBuyDialog = repos.ShowBuyDialog;
      PlayerCanCancel = repos.PlayerCanCancel;
      AutoCancel = repos.AutoCancel;
      TransferScreen = repos.TransferScreen;
      TransferTimeOut = repos.TransferTimeOut;
      PromotionId = repos.PromotionId;
      NetPrize = repos.NetPrize;
      LastModification = repos.LastModification;
      LastUpdate = repos.LastUpdate;
      PromotionType = repos.PromotionType;

      // Personalization
      GiftId = repos.GiftId;
      GraphicsSpecified = repos.GraphicsSpecified;
      ImageClosed = repos.ImageClosed;
      ImageOpened = repos.ImageOpened;
      this.ImageClosedShared = repos.ImageClosedShared;
      this.m_image_closed_2 = repos.ImageClosed_2;
      this.m_image_closed_3 = repos.ImageClosed_3;
      this.ImageOpenedShared = repos.ImageOpenedShared;
      this.m_image_opened_2 = repos.ImageOpened_2;
      this.m_image_opened_3 = repos.ImageOpened_3;

      RequestPin = repos.RequestPin;
      PromotionOrder = repos.PromotionOrder;
    }
    #endregion

    #region Public functions
    public virtual Boolean Save()
    {
      // The save runs in its own transaction. Commit is called only when the inner Save reports
      // success, and Commit's own result is what is returned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (Save(_db_trx.SqlTransaction))
        {
          return _db_trx.Commit();
        }
      }

      return false;
    }

    //
    // Save
    //
    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      // Everything is delegated to DB_Save, so whether this inserts, updates or does nothing
      // depends on IsNew and IsModified.
      return DB_Save(SqlTrx);
    }

    public PromoGame Clone()
    {
      // The object initializer runs after the default constructor, so any field not listed here
      // keeps its default. LastModification is one of them and stays WGDB.MinDate, leaving the
      // clone unmodified. Images are deep-copied with BralaviaImage.Clone.
      return new PromoGame
    {
      Id = Id,
      Name = Name,
      Type = Type,
      Price = Price,
      PriceUnits = PriceUnits,
      ReturnPrice = ReturnPrice,
      ReturnPriceUnits = ReturnPriceUnits,
      PromoPrizeUnits = PromoPrizeUnits,
      PercentatgeCostReturn = PercentatgeCostReturn,
      GameURL = GameURL,
      MandatoryIC = MandatoryIC,
      ShowBuyDialog = ShowBuyDialog,
      PlayerCanCancel = PlayerCanCancel,
      AutoCancel = AutoCancel,
      TransferScreen = TransferScreen,
      TransferTimeOut = TransferTimeOut,
      PromotionId = PromotionId,
      NetPrize = NetPrize,
      LastUpdate = LastUpdate,
      PromotionType = PromotionType,
      // Personalization
      GiftId = GiftId,
      GraphicsSpecified = GraphicsSpecified,
      ImageClosed = ImageClosed != null ? ImageClosed.Clone() : null,
      ImageOpened = ImageOpened != null ? ImageOpened.Clone() : null,
      ImageClosedShared = ImageClosedShared,
      ImageClosed_2 = ImageClosed_2 != null ? ImageClosed_2.Clone() : null,
      ImageClosed_3 = ImageClosed_3 != null ? ImageClosed_3.Clone() : null,
      ImageOpenedShared = ImageOpenedShared,
      ImageOpened_2 = ImageOpened_2 != null ? ImageOpened_2.Clone() : null,
      ImageOpened_3 = ImageOpened_3 != null ? ImageOpened_3.Clone() : null,
      RequestPin = RequestPin,
      PromotionOrder = PromotionOrder,
    };
    }

    public virtual void Reset()
    {
      // Only the Id is cleared. The next Save therefore inserts a new row carrying all the current
      // values and images, and replaces Id with the new identity.
      this.Id = DEFAULT_ID_VALUE;
    }

    public virtual Boolean Delete(SqlTransaction SqlTrx)
    {
      // Succeeds only when exactly one PROMOGAMES row with this Id is removed. A missing row
      // returns false without logging.
      return DB_Delete(SqlTrx);
    }

    public virtual Boolean CheckPromotionWithPromogame()
    {
      // This check only reads and never commits. It reports whether a PROMOTIONS row points at
      // this Id.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_CheckPromotionWithPromogame(_db_trx.SqlTransaction);
      }
    }

    public bool UpdateTransfer(Int32 AutoCancel, Int32 TransferTimeOut, Decimal Price)
    {
      // Setting LastModification to now makes IsModified true, so Save takes the update path for
      // an existing row. The update then writes the same time into PG_LAST_UPDATE. A new object is
      // inserted instead.
      this.AutoCancel = AutoCancel;
      this.TransferTimeOut = TransferTimeOut;
      this.Price = Price;
      LastModification = WGDB.Now;

      return Save();
    }

    /// <summary>
    /// Get PromoGame all data by Game type list
    /// </summary>
    public List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, Int64 PromotionId)
    {
      // Returns the games of the listed types that either have no promotion or belong to
      // PromotionId. The inner method catches all exceptions itself, so on failure this returns
      // null either way.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return GetByGameTypeListAndPromotionId(GameTypeList, PromotionId, _db_trx.SqlTransaction);
        }
      }
      catch (ArgumentException _ex)
      {

      }

      return null;
    }

    //
    // Get PromoGame all data by Game type list
    //
    public List<PromoGame> GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, Int64 PromotionId, SqlTransaction SqlTrx)
    {
      // The DB_ method does its own error handling and returns null on any exception. The
      // ArgumentException catch here only adds another path to the same null.
      try
      {
        return DB_GetByGameTypeListAndPromotionId(GameTypeList, PromotionId, SqlTrx);
      }
      catch (ArgumentException _ex)
      {

      }

      return null;
    }

    //
    // Get PromoGame comboBox list
    //
    public List<PromoGame> GetGetComboBoxItems(List<PromoGame.GameType> GameTypeList, List<ACCOUNT_PROMO_CREDIT_TYPE> PrizeTypeList, Int64 PromotionId)
    {
      // Unlike GetByGameTypeListAndPromotionId, empty lists here drop their filter instead of
      // failing. A non-empty prize type list also restricts the results to games whose price is
      // returned.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          return DB_GetComboBoxItems(GameTypeList, PrizeTypeList, PromotionId, _db_trx.SqlTransaction);
        }
      }
      catch (ArgumentException _ex)
      {

      }

      return null;
    }

    //
    // Calculate the percentage of the price to return
    //
    public Decimal CalculateTotalPriceReturn()
    {
      Decimal _total_price;

      _total_price = 0;
      // Worked example: Price 20 and percentage 25 give 20 * 25 / 100 = 5. A percentage of 0 or
      // less skips the calculation and returns 0.
      if (this.PercentatgeCostReturn > 0)
      {
        _total_price = this.Price * this.PercentatgeCostReturn / 100;
      }

      return _total_price;
    }

    public MultiPromos.AccountBalance GetPriceBalanceToSubstract()
    {
      // Puts the negated price in the first constructor argument and zero in the other two. For
      // example, Price 10 gives (-10, 0, 0).
      return new MultiPromos.AccountBalance(this.Price * -1, 0, 0);
    }

    public MultiPromos.AccountBalance GetPriceBalance(bool IsNegative)
    {
      // Unlike GetPriceBalanceToSubstract, this places the price in the second or third argument
      // depending on ReturnPriceUnits, not PriceUnits.
      var price = this.Price;      
      if (IsNegative)
      {
        price *= -1;
      }

      // Example: Price 10 with IsNegative true and REDEEMABLE return units gives (0, -10, 0). Any
      // other unit gives (0, 0, -10).
      if (this.ReturnPriceUnits == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE)
      {
        return new MultiPromos.AccountBalance(0, price, 0);
      }

      return new MultiPromos.AccountBalance(0, 0, price);
    }

    #endregion // public Functions

    #region Private Methods
    internal Boolean DB_Insert()
    {
      // Opens a transaction of its own and inserts within it. The result of the insert is returned
      // as is.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_Insert(_db_trx.SqlTransaction);
      }
    }

    //
    // Insert PromoGame in database
    //
    internal Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      // The insert saves the images first, then writes the row, then reads the new identity back
      // into Id. It returns true only when exactly one row is affected. PromotionId and
      // PromotionOrder belong to PROMOTIONS and are not written.
      StringBuilder _sql_str;
      SqlCommand _sql_cmd;
      SqlParameter _sqlparam;

      _sql_str = new StringBuilder();
      try
      {
        _sql_str.AppendLine(" INSERT INTO    PROMOGAMES                                    ");
        _sql_str.AppendLine("              ( PG_NAME                                       ");
        _sql_str.AppendLine("              , PG_TYPE                                       ");
        _sql_str.AppendLine("              , PG_PRICE                                      ");
        _sql_str.AppendLine("              , PG_PRICE_UNITS                                ");
        _sql_str.AppendLine("              , PG_RETURN_PRICE                               ");
        _sql_str.AppendLine("              , PG_RETURN_UNITS                               ");
        _sql_str.AppendLine("              , PG_PERCENTATGE_COST_RETURN                    ");
        _sql_str.AppendLine("              , PG_GAME_URL                                   ");
        _sql_str.AppendLine("              , PG_MANDATORY_IC                               ");
        _sql_str.AppendLine("              , PG_SHOW_BUY_DIALOG                            ");
        _sql_str.AppendLine("              , PG_PLAYER_CAN_CANCEL                          ");
        _sql_str.AppendLine("              , PG_AUTOCANCEL                                 ");
        _sql_str.AppendLine("              , PG_TRANSFER_SCREEN                            ");
        _sql_str.AppendLine("              , PG_TRANSFER_TIMEOUT                           ");
        _sql_str.AppendLine("              , PG_LAST_UPDATE                                ");
        // PGI Personalization
        _sql_str.AppendLine("              , PG_USE_PERSONALIZED_IMAGE                     ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_CLOSED                  ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_OPENED                  ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_CLOSED_SHARED           ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_CLOSED_2                ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_CLOSED_3                ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_OPENED_SHARED           ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_OPENED_2                ");
        _sql_str.AppendLine("              , PG_PERSONALIZED_IMAGE_OPENED_3                ");
        _sql_str.AppendLine("              , PG_REQUEST_PIN  )                             ");
        _sql_str.AppendLine("      VALUES                                                  ");
        _sql_str.AppendLine("              ( @pName                                        ");
        _sql_str.AppendLine("              , @pType                                        ");
        _sql_str.AppendLine("              , @pPrice                                       ");
        _sql_str.AppendLine("              , @pPriceUnits                                  ");
        _sql_str.AppendLine("              , @pReturnPrice                                 ");
        _sql_str.AppendLine("              , @pReturnUnits                                 ");
        _sql_str.AppendLine("              , @pPercentatgeCostReturn                       ");
        _sql_str.AppendLine("              , @pGameURL                                     ");
        _sql_str.AppendLine("              , @pMandatoryIC                                 ");
        _sql_str.AppendLine("              , @pShowBuyDialog                               ");
        _sql_str.AppendLine("              , @pPlayerCanCancel                             ");
        _sql_str.AppendLine("              , @pAutoCancel                                  ");
        _sql_str.AppendLine("              , @pTransferScreen                              ");
        _sql_str.AppendLine("              , @pTransferTimeOut                             ");
        _sql_str.AppendLine("              , @pLastUpdate                                  ");
        // PGI Personalization
        _sql_str.AppendLine("              , @pUsePersonalizedGraphics                     ");
        _sql_str.AppendLine("              , @pImageClosed                                 ");
        _sql_str.AppendLine("              , @pImageOpened                                 ");
        _sql_str.AppendLine("              , @pImageClosedShared                           ");
        _sql_str.AppendLine("              , @pImageClosed2                                ");
        _sql_str.AppendLine("              , @pImageClosed3                                ");
        _sql_str.AppendLine("              , @pImageOpenedShared                           ");
        _sql_str.AppendLine("              , @pImageOpened2                                ");
        _sql_str.AppendLine("              , @pImageOpened3                                ");
        _sql_str.AppendLine("              , @pRequestPin  )                               ");
        // SCOPE_IDENTITY returns the identity created by this INSERT in this scope. The output
        // parameter is read back into Id after a successful insert.
        _sql_str.AppendLine(" SET     @pPromoGameID = SCOPE_IDENTITY()                       ");

        // The command runs on the transaction's connection and inside that transaction. A null
        // SqlTrx throws here, which the outer catch logs before returning false.
        using (_sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          _sql_cmd.Parameters.Add("@pPrice", SqlDbType.Decimal).Value = Price;
          _sql_cmd.Parameters.Add("@pPriceUnits", SqlDbType.Int).Value = PriceUnits;
          _sql_cmd.Parameters.Add("@pReturnPrice", SqlDbType.Int).Value = ReturnPrice;
          _sql_cmd.Parameters.Add("@pReturnUnits", SqlDbType.Int).Value = ReturnPriceUnits;
          _sql_cmd.Parameters.Add("@pPercentatgeCostReturn", SqlDbType.Decimal).Value = PercentatgeCostReturn;
          _sql_cmd.Parameters.Add("@pGameURL", SqlDbType.NVarChar).Value = GameURL;
          _sql_cmd.Parameters.Add("@pMandatoryIC", SqlDbType.Bit).Value = MandatoryIC;
          _sql_cmd.Parameters.Add("@pShowBuyDialog", SqlDbType.Bit).Value = ShowBuyDialog;
          _sql_cmd.Parameters.Add("@pPlayerCanCancel", SqlDbType.Bit).Value = PlayerCanCancel;
          _sql_cmd.Parameters.Add("@pAutoCancel", SqlDbType.Int).Value = AutoCancel;
          _sql_cmd.Parameters.Add("@pTransferScreen", SqlDbType.Bit).Value = TransferScreen;
          _sql_cmd.Parameters.Add("@pTransferTimeOut", SqlDbType.Int).Value = TransferTimeOut;
          // LastUpdate is overwritten with the current time before the statement runs, and stays
          // changed even if the insert fails.
          this.LastUpdate = WGDB.Now;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = this.LastUpdate == WGDB.MinDate ? DBNull.Value : (Object)this.LastUpdate;

          // PGI Personalization
          _sql_cmd.Parameters.Add("@pUsePersonalizedGraphics", SqlDbType.Bit).Value = GraphicsSpecified;          
          _sql_cmd.Parameters.Add("@pRequestPin", SqlDbType.Bit).Value = this.RequestPin;          
          // Building these parameters saves the images immediately, in the same transaction, so
          // their ids exist before the PROMOGAMES row refers to them.
          _sql_cmd.Parameters.AddRange(SetImagesSqlParameters(SqlTrx));
          
          // SCOPE_IDENTITY is assigned to this output parameter by the final SET statement. Its
          // value is only available after ExecuteNonQuery returns.
          _sqlparam = new SqlParameter("@pPromoGameID", SqlDbType.Int);
          _sqlparam.Direction = System.Data.ParameterDirection.Output;
          _sql_cmd.Parameters.Add(_sqlparam);
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            this.Id = Convert.ToInt64(_sqlparam.Value);
            return true;
          }
          
          // This line is reached when the statement runs without error but does not affect exactly
          // one row.
          Log.Error(String.Format("PromoGame.DB_Insert -> PromoGame: {0}", Name));
        }

      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PromoGame.DB_Insert -> PromoGame: {0}", Name));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert

    /// <summary>
    /// Wraps a name, type and value into a parameter so that SetImagesSqlParameters can build its
    /// list in one call per entry.
    /// </summary>
    private SqlParameter Parameter(String ParameterName, SqlDbType Type, Object ParamValue)
    {      
      return new SqlParameter(ParameterName, Type) { Value = ParamValue };
    }

    /// <summary>
    /// Every path adds exactly eight parameters: the two shared flags and six image ids, which is
    /// what both the insert and the update expect. Each image that passes its check is saved here
    /// as a side effect, and its Id is read after the save.
    /// </summary>
    private SqlParameter[] SetImagesSqlParameters(SqlTransaction SqlTrx)
    {
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(Parameter("@pImageClosedShared", SqlDbType.Bit, ImageClosedShared));
      parameters.Add(Parameter("@pImageOpenedShared", SqlDbType.Bit, ImageOpenedShared));

      // ImageClosed is saved whenever it is not null, while the other slots also require
      // ImageIsLoaded before they are saved.
      if (ImageClosed != null)
      {
        ImageClosed.Save(SqlTrx);
        parameters.Add(Parameter("@pImageClosed", SqlDbType.BigInt, ImageClosed.Id));
      }
      else
      {
        // Id 0 stands for "no image". It is read back as 0 through ISNULL and passed to the
        // BralaviaImage constructor on load.
        parameters.Add(Parameter("@pImageClosed", SqlDbType.BigInt, 0));
      }

      // When the closed images are shared, slots 2 and 3 are stored as 0 even if images are held
      // in memory, and those images are not saved.
      if (!ImageClosedShared)
      {
        // Save the images from the New PGI images section.
        if (ImageClosed_2 != null && ImageClosed_2.ImageIsLoaded)
        {
          ImageClosed_2.Save(SqlTrx);          
          parameters.Add(Parameter("@pImageClosed2", SqlDbType.BigInt, ImageClosed_2.Id));
        }
        else 
        {
          parameters.Add(Parameter("@pImageClosed2", SqlDbType.BigInt, 0));
        }

        if (ImageClosed_3 != null && ImageClosed_3.ImageIsLoaded)
        {
          ImageClosed_3.Save(SqlTrx);          
          parameters.Add(Parameter("@pImageClosed3", SqlDbType.BigInt, ImageClosed_3.Id));
        }
        else
        {
          parameters.Add(Parameter("@pImageClosed3", SqlDbType.BigInt, 0));
        }
      }
      else
      { 
        parameters.Add(Parameter("@pImageClosed2", SqlDbType.BigInt, 0));
        parameters.Add(Parameter("@pImageClosed3", SqlDbType.BigInt, 0));
      }

      // The opened images follow the same pattern, except that the primary opened image also needs
      // ImageIsLoaded before it is saved.
      if (ImageOpened != null && ImageOpened.ImageIsLoaded)
      {
        ImageOpened.Save(SqlTrx);        
        parameters.Add(Parameter("@pImageOpened", SqlDbType.BigInt, ImageOpened.Id));
      }
      else 
      {
        parameters.Add(Parameter("@pImageOpened", SqlDbType.BigInt, 0));
      }

      // As with the closed images, a shared opened set stores 0 for slots 2 and 3.
      if (!ImageOpenedShared)
      {
        if (ImageOpened_2 != null && ImageOpened_2.ImageIsLoaded)
        {
          ImageOpened_2.Save(SqlTrx);          
          parameters.Add(Parameter("@pImageOpened2", SqlDbType.BigInt, ImageOpened_2.Id));
        }
        else
        {
          parameters.Add(Parameter("@pImageOpened2", SqlDbType.BigInt, 0));
        }

        if (ImageOpened_3 != null && ImageOpened_3.ImageIsLoaded)
        {
          ImageOpened_3.Save(SqlTrx);          
          parameters.Add(Parameter("@pImageOpened3", SqlDbType.BigInt, ImageOpened_3.Id));
        }
        else
        {
          parameters.Add(Parameter("@pImageOpened3", SqlDbType.BigInt, 0));
        }
      }
      else
      {
        parameters.Add(Parameter("@pImageOpened2", SqlDbType.BigInt, 0));
        parameters.Add(Parameter("@pImageOpened3", SqlDbType.BigInt, 0));
      }

      return parameters.ToArray();
    }
    
    //
    // Update PromoGame in database
    //
    internal Boolean DB_Update(SqlTransaction SqlTrx)
    {
      // Rewrites every stored column of the row matching Id, including the eight image values. It
      // returns true only when exactly one row changes, and 0 rows is logged as an error.
      StringBuilder _sql_str;
      SqlCommand _sql_cmd;

      _sql_str = new StringBuilder();
      try
      {
        _sql_str.AppendLine(" UPDATE   PROMOGAMES                                                   ");
        _sql_str.AppendLine("    SET   PG_NAME                                   = @pName                     ");
        _sql_str.AppendLine("        , PG_TYPE                                   = @pType                     ");
        _sql_str.AppendLine("        , PG_PRICE                                  = @pPrice                    ");
        _sql_str.AppendLine("        , PG_PRICE_UNITS                            = @pPriceUnits               ");
        _sql_str.AppendLine("        , PG_RETURN_PRICE                           = @pReturnPrice              ");
        _sql_str.AppendLine("        , PG_RETURN_UNITS                           = @pReturnUnits              ");
        _sql_str.AppendLine("        , PG_PERCENTATGE_COST_RETURN                = @pPercentatgeCostReturn    ");
        _sql_str.AppendLine("        , PG_GAME_URL                               = @pGameURL                  ");
        _sql_str.AppendLine("        , PG_MANDATORY_IC                           = @pMandatoryIC              ");
        _sql_str.AppendLine("        , PG_SHOW_BUY_DIALOG                        = @pShowBuyDialog            ");
        _sql_str.AppendLine("        , PG_PLAYER_CAN_CANCEL                      = @pPlayerCanCancel          ");
        _sql_str.AppendLine("        , PG_AUTOCANCEL                             = @pAutoCancel               ");
        _sql_str.AppendLine("        , PG_TRANSFER_SCREEN                        = @pTransferScreen           ");
        _sql_str.AppendLine("        , PG_TRANSFER_TIMEOUT                       = @pTransferTimeOut          ");
        _sql_str.AppendLine("        , PG_LAST_UPDATE                            = @pLastUpdate               ");
        // PGI Personalization
        _sql_str.AppendLine("        , PG_USE_PERSONALIZED_IMAGE                 = @pUsePersonalizedGraphics  ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_CLOSED              = @pImageClosed              ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_CLOSED_SHARED       = @pImageClosedShared        ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_CLOSED_2            = @pImageClosed2             ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_CLOSED_3            = @pImageClosed3             ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_OPENED              = @pImageOpened              ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_OPENED_SHARED       = @pImageOpenedShared        ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_OPENED_2            = @pImageOpened2             ");
        _sql_str.AppendLine("        , PG_PERSONALIZED_IMAGE_OPENED_3            = @pImageOpened3             ");
        _sql_str.AppendLine("        , PG_REQUEST_PIN                            = @pRequestPin               ");
        _sql_str.AppendLine("  WHERE   PG_ID                                     = @pId                       ");
        using (_sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
          _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = Type;
          _sql_cmd.Parameters.Add("@pPrice", SqlDbType.Decimal).Value = Price;
          _sql_cmd.Parameters.Add("@pPriceUnits", SqlDbType.Int).Value = PriceUnits;
          _sql_cmd.Parameters.Add("@pReturnPrice", SqlDbType.Int).Value = ReturnPrice;
          _sql_cmd.Parameters.Add("@pReturnUnits", SqlDbType.Int).Value = ReturnPriceUnits;
          _sql_cmd.Parameters.Add("@pPercentatgeCostReturn", SqlDbType.Decimal).Value = PercentatgeCostReturn;
          _sql_cmd.Parameters.Add("@pGameURL", SqlDbType.NVarChar).Value = GameURL;
          _sql_cmd.Parameters.Add("@pMandatoryIC", SqlDbType.Bit).Value = MandatoryIC;
          _sql_cmd.Parameters.Add("@pShowBuyDialog", SqlDbType.Bit).Value = ShowBuyDialog;
          _sql_cmd.Parameters.Add("@pPlayerCanCancel", SqlDbType.Bit).Value = PlayerCanCancel;
          _sql_cmd.Parameters.Add("@pAutoCancel", SqlDbType.Int).Value = AutoCancel;
          _sql_cmd.Parameters.Add("@pTransferScreen", SqlDbType.Bit).Value = TransferScreen;
          _sql_cmd.Parameters.Add("@pTransferTimeOut", SqlDbType.Int).Value = TransferTimeOut;
          // The stored time is the modification time set by the caller, not the moment of writing.
          // For an object never marked modified, it is whatever LastModification holds.
          this.LastUpdate = LastModification;
          _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

          // PGI Personalization
          _sql_cmd.Parameters.Add("@pUsePersonalizedGraphics", SqlDbType.Bit).Value = GraphicsSpecified;         
          _sql_cmd.Parameters.Add("@pRequestPin", SqlDbType.Bit).Value = this.RequestPin;
          _sql_cmd.Parameters.AddRange(SetImagesSqlParameters(SqlTrx));

          // The image parameters were added just before, so any images saved during their creation
          // stay in the transaction even if this update affects no row.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
          Log.Error(String.Format("PromoGame.DB_Update -> PromoGameId: {0}", Id));
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PromoGame.DB_Update -> PromoGameId: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Update

    internal Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_str = new StringBuilder();
        _sql_str.AppendLine(" DELETE                 ");
        _sql_str.AppendLine("   FROM   PROMOGAMES    ");
        _sql_str.AppendLine("  WHERE   PG_ID = @pId  ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;
          // Any count other than one, including zero for an already-missing row, returns false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PROMOGAMES.DB_Delete -> Id: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    } // Delete

    /// <summary>
    /// ExecuteScalar returns the first column of the first matching row, or null when no rows
    /// match. So the method answers true when at least one PROMOTIONS row references this Id and
    /// that first value is not NULL.
    /// </summary>
    internal Boolean DB_CheckPromotionWithPromogame(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_str = new StringBuilder();
        _sql_str.AppendLine(" SELECT *                                 ");
        _sql_str.AppendLine("   FROM   PROMOTIONS                      ");
        _sql_str.AppendLine("  WHERE   PM_PROMOGAME_ID = @pPromogameID ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pPromogameID", SqlDbType.Int).Value = Id;
          Object _ret_val = _sql_cmd.ExecuteScalar();
          if (_ret_val != null && _ret_val != DBNull.Value)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PROMOGAME.DB_Delete -> PG_ID: {0}", Id));
        Log.Exception(_ex);
      }

      return false;
    } // DB_CheckPromotionWithPromogame
    /// <summary>
    /// The flags and lists choose optional filters. The list strings come from the ToString helpers
    /// as comma-separated numbers and are placed directly into IN clauses. The SELECT order must
    /// stay in step with the DB_ position constants.
    /// </summary>
    private String DB_PromoGameQuery_Select(Boolean PromoGameIdFilter, String GameTypeListString, String ReturnTypeListString, Boolean PromotionIdFilter)
    {
      StringBuilder _str_sql = new StringBuilder();

      _str_sql.AppendLine("     SELECT   PG_ID                                                                                             ");
      _str_sql.AppendLine("            , PG_NAME                                                                                           ");
      _str_sql.AppendLine("            , PG_TYPE                                                                                           ");
      _str_sql.AppendLine("            , PG_PRICE                                                                                          ");
      _str_sql.AppendLine("            , PG_PRICE_UNITS                                                                                    ");
      _str_sql.AppendLine("            , PG_RETURN_PRICE                                                                                   ");
      _str_sql.AppendLine("            , PG_RETURN_UNITS                                                                                   ");
      _str_sql.AppendLine("            , PG_PERCENTATGE_COST_RETURN                                                                        ");
      _str_sql.AppendLine("            , PG_GAME_URL                                                                                       ");
      _str_sql.AppendLine("            , PG_MANDATORY_IC                                                                                   ");
      _str_sql.AppendLine("            , PG_SHOW_BUY_DIALOG                                                                                ");
      _str_sql.AppendLine("            , PG_PLAYER_CAN_CANCEL                                                                              ");
      _str_sql.AppendLine("            , PG_AUTOCANCEL                                                                                     ");
      _str_sql.AppendLine("            , PG_TRANSFER_SCREEN                                                                                ");
      _str_sql.AppendLine("            , PG_TRANSFER_TIMEOUT                                                                               ");
      _str_sql.AppendLine("            , PG_LAST_UPDATE                                                                                    ");
      _str_sql.AppendLine("            , ISNULL(PM_PROMOTION_ID, 0) AS PROMOTION_ID                                                        ");
      _str_sql.AppendLine("            , ISNULL(PM_TYPE, 0) AS PROMOTION_TYPE                                                              ");
      _str_sql.AppendLine("            , ISNULL(PM_CREDIT_TYPE, 0) AS PM_CREDIT_TYPE                                                       ");
      // PGI Personalization
      _str_sql.AppendLine("            , ISNULL(PG_USE_PERSONALIZED_IMAGE,0 ) AS PG_USE_PERSONALIZED_IMAGE                                 ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED, 0) AS PG_PERSONALIZED_IMAGE_CLOSED                           ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_SHARED, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_SHARED             ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_2, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_2                       ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_3, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_3                       ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_OPENED,0) AS PG_PERSONALIZED_IMAGE_OPENED                            ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_SHARED, 0) AS PG_PERSONALIZED_IMAGE_OPENED_SHARED             ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_2, 0) AS PG_PERSONALIZED_IMAGE_OPENED_2                       ");
      _str_sql.AppendLine("            , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_3, 0) AS PG_PERSONALIZED_IMAGE_OPENED_3                       ");
      _str_sql.AppendLine("            , ISNULL(PG_REQUEST_PIN, 0)  AS PG_REQUEST_PIN                                                      ");
      _str_sql.AppendLine("            , ISNULL(PM_ORDER, 0) AS PM_ORDER                                                                   ");
      _str_sql.AppendLine("       FROM   PROMOGAMES                                   ");
      _str_sql.AppendLine("  LEFT JOIN   PROMOTIONS  ON PG_ID = PM_PROMOGAME_ID       ");
      // The constant true condition lets each optional filter below start with AND.
      _str_sql.AppendLine("      WHERE   1 = 1                                        ");

      if (PromoGameIdFilter)
      {
        _str_sql.AppendLine(" AND PG_ID = @pPromoGameId ");
      }

      // An empty string means no type filter. GameTypeListToString returns one for a null or empty
      // list.
      if (GameTypeListString != String.Empty)
      {
        _str_sql.AppendLine(" AND PG_TYPE IN (" + GameTypeListString + ") ");
      }

      // SQL Server converts the string 'TRUE' to bit 1, so this keeps games whose price is
      // returned.
      if (ReturnTypeListString != String.Empty)
      {
        _str_sql.AppendLine("    AND   PG_RETURN_UNITS IN (" + ReturnTypeListString + ") ");
        _str_sql.AppendLine("    AND   PG_RETURN_PRICE = 'TRUE'");
      }

      // Keeps games with no promotion row at all, plus games linked to the given promotion. Games
      // linked only to other promotions are dropped. The caller must add @pPromotionId whenever
      // this flag is set.
      if (PromotionIdFilter)
      {
        _str_sql.AppendLine(" AND (PM_PROMOGAME_ID IS NULL OR PM_PROMOTION_ID = @pPromotionId) ");
      }      
      // Groups by every selected base column, including those inside ISNULL. This only merges join
      // rows that are fully identical, so a game linked to two different promotions still yields
      // two rows.
      _str_sql.AppendLine(" GROUP BY   PG_ID                           ");
      _str_sql.AppendLine("          , PG_NAME                         ");
      _str_sql.AppendLine("          , PG_TYPE                         ");
      _str_sql.AppendLine("          , PG_PRICE                        ");
      _str_sql.AppendLine("          , PG_PRICE_UNITS                  ");
      _str_sql.AppendLine("          , PG_RETURN_PRICE                 ");
      _str_sql.AppendLine("          , PG_RETURN_UNITS                 ");
      _str_sql.AppendLine("          , PG_PERCENTATGE_COST_RETURN      ");
      _str_sql.AppendLine("          , PG_GAME_URL                     ");
      _str_sql.AppendLine("          , PG_MANDATORY_IC                 ");
      _str_sql.AppendLine("          , PG_SHOW_BUY_DIALOG              ");
      _str_sql.AppendLine("          , PG_PLAYER_CAN_CANCEL            ");
      _str_sql.AppendLine("          , PG_AUTOCANCEL                   ");
      _str_sql.AppendLine("          , PG_TRANSFER_SCREEN              ");
      _str_sql.AppendLine("          , PG_TRANSFER_TIMEOUT             ");
      _str_sql.AppendLine("          , PG_LAST_UPDATE                  ");
      _str_sql.AppendLine("          , PM_PROMOTION_ID                 ");
      _str_sql.AppendLine("          , PM_TYPE                         ");
      _str_sql.AppendLine("          , PM_CREDIT_TYPE                  ");
      // PGI Personalization
      _str_sql.AppendLine("          , PG_USE_PERSONALIZED_IMAGE       ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_CLOSED    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_CLOSED_SHARED    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_CLOSED_2    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_CLOSED_3    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_OPENED    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_OPENED_SHARED  ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_OPENED_2    ");
      _str_sql.AppendLine("          , PG_PERSONALIZED_IMAGE_OPENED_3    ");
      _str_sql.AppendLine("          , PG_REQUEST_PIN                  ");
      _str_sql.AppendLine("          , PM_ORDER                        ");
      

      return _str_sql.ToString();
    } // DB_PromoGameQuery_Select

    //
    // Read PromoGame List
    //
    private List<PromoGame> DB_GetAll(SqlTransaction SqlTrx)
    {
      // Runs the unfiltered query, so a game appears once for each distinct promotion row joined
      // to it. Any exception discards the partial list and returns null.
      PromoGame _trofeo_modalidad;
      List<PromoGame> _trofeos_modalidades_list;

      _trofeos_modalidades_list = new List<PromoGame>();

      try
      {
        using (SqlCommand _command = new SqlCommand(DB_PromoGameQuery_Select(false, String.Empty, String.Empty, false), SqlTrx.Connection, SqlTrx))
        {
          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              // Each row becomes a new object. The image loading mode follows this instance's
              // m_force_charge_images flag.
              _trofeo_modalidad = PromoGameMappFromSqlReader(_reader, SqlTrx);
              if (_trofeo_modalidad != null)
              {
                _trofeos_modalidades_list.Add(_trofeo_modalidad);
              }
            }
          }
          return _trofeos_modalidades_list;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read all Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    } // DB_GetAll

      //
      // Read PromoGame List
      //
    private List<PromoGame> DB_GetByGameTypeListAndPromotionId(List<PromoGame.GameType> GameTypeList, Int64 PromotionId, SqlTransaction SqlTrx)
    {
      // Uses the combo query, which always filters by promotion and type. A null or empty type
      // list produces an empty IN (), the command throws, and the method logs the error and
      // returns null.
      PromoGame _trofeo_modalidad;
      List<PromoGame> _trofeos_modalidades_list;

      _trofeos_modalidades_list = new List<PromoGame>();

      try
      {
        using (SqlCommand _command = new SqlCommand(DB_ComboPromoGameQuery_Select(this.GameTypeListToString(GameTypeList)), SqlTrx.Connection, SqlTrx))
        {
          // Bound as a 32-bit integer even though PromotionId is 64-bit.
          _command.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              _trofeo_modalidad = PromoGameMappFromSqlReader(_reader, SqlTrx);
              if (_trofeo_modalidad != null)
              {
                _trofeos_modalidades_list.Add(_trofeo_modalidad);
              }
            }
          }
          return _trofeos_modalidades_list;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    } // DB_GetByGameTypeListAndPromotionId

      //
      // Read PromoGame List to combo Box
      //
    private List<PromoGame> DB_GetComboBoxItems(List<PromoGame.GameType> GameTypeList, List<ACCOUNT_PROMO_CREDIT_TYPE> PrizeTypeList, Int64 PromotionId, SqlTransaction SqlTrx)
    {
      // Uses the general query with the type filter, the prize filter and the promotion filter.
      // Here empty type or prize lists simply drop their filter. A null prize list throws inside
      // the try and also ends in null.
      PromoGame _trofeo_modalidad;
      List<PromoGame> _trofeos_modalidades_list;

      _trofeos_modalidades_list = new List<PromoGame>();

      try
      {
        using (SqlCommand _command = new SqlCommand(DB_PromoGameQuery_Select(false, GameTypeListToString(GameTypeList), PrizeTypeListToString(PrizeTypeList), true), SqlTrx.Connection, SqlTrx))
        {
          _command.Parameters.Add("@pPromotionId", SqlDbType.Int).Value = PromotionId;
          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            while (_reader.Read())
            {
              _trofeo_modalidad = PromoGameMappFromSqlReader(_reader, SqlTrx);
              if (_trofeo_modalidad != null)
              {
                _trofeos_modalidades_list.Add(_trofeo_modalidad);
              }
            }
          }
          return _trofeos_modalidades_list;
        }
      }
      catch (Exception _ex)
      {
        Log.Error("PromoGame.DB_GetAllPromoGame --> Error on read Promo Games list");
        Log.Exception(_ex);
      }

      return null;
    } // DB_GetComboBoxItems

    //
    // Convert list of enum game types to string comma delimited
    //
    private String GameTypeListToString(List<PromoGame.GameType> GameTypeList)
    {
      // Worked example: [PlayCash, PlayPoint] becomes "1,3". TrimEnd removes the trailing comma,
      // and a null or empty list gives an empty string.
      StringBuilder _train_games;
      _train_games = new StringBuilder();

      if (GameTypeList != null)
      {
        foreach (PromoGame.GameType _game_type in GameTypeList)
        {
          _train_games.Append((Int16)_game_type + ",");
        }
      }

      return _train_games.ToString().TrimEnd(',');
    } // GameTypeListToString

    //
    // Convert list of enum prize types to string comma delimited
    //
    private String PrizeTypeListToString(List<ACCOUNT_PROMO_CREDIT_TYPE> ReturnTypeList)
    {
      // There is no null check on the list, so a null argument throws here. An empty list gives an
      // empty string and no prize filter.
      StringBuilder _train_unit_type;
      _train_unit_type = new StringBuilder();

      foreach (ACCOUNT_PROMO_CREDIT_TYPE _game_type in ReturnTypeList)
      {
        _train_unit_type.Append((Int16)_game_type + ",");
      }

      return _train_unit_type.ToString().TrimEnd(',');
    } // PrizeTypeListToString

    //
    // Get data by PromoGame Id
    //
    private Boolean DB_ByGameId(Int64 PromoGameId)
    {
      // Opens its own transaction for a single read, and nothing is committed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_ByGameId(PromoGameId, _db_trx.SqlTransaction);
      }
    }

    //
    // Get data by PromoGame Id
    //
    private Boolean DB_ByGameId(Int64 PromoGameId, SqlTransaction SqlTrx)
    {
      // Returns false only when an exception occurs. When no row is found, it returns true and
      // leaves the object untouched.
      try
      {

        using (SqlCommand _command = new SqlCommand(DB_PromoGameQuery_Select(true, String.Empty, String.Empty, false), SqlTrx.Connection, SqlTrx))
        {
          _command.Parameters.Add("@pPromoGameId", SqlDbType.Int).Value = PromoGameId;

          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            // Only the first row is mapped. A game joined to several promotions returns several
            // rows, and because there is no ORDER BY, which promotion's data is used is not fixed.
            if (_reader.Read())
            {

              return DB_PromoGameDataMapper(_reader, SqlTrx);
            }
          }
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("PromoGame.DB_ByGameId -> PromoGameId: {0}", PromoGameId));
        Log.Exception(_ex);
      }

      return false;
    } // DB_ByGameId

    private Boolean DB_PromoGameDataMapper(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      // Fills this instance from the current reader row.
      return DB_PromoGameDataMapper(this, SqlReader, SqlTrx);
    }

    private Boolean DB_PromoGameDataMapper(PromoGame PromoGame, SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      try
      {
        // Values are read by position. If a read fails partway through, the fields assigned so far
        // stay set and the rest keep their previous values.
        PromoGame.Id = SqlReader.GetInt64(DB_PG_ID);
        PromoGame.Name = SqlReader.GetString(DB_PG_NAME);
        PromoGame.Type = (PromoGame.GameType)SqlReader.GetInt64(DB_PG_TYPE);
        PromoGame.Price = SqlReader.GetDecimal(DB_PG_PRICE);
        PromoGame.PriceUnits = (ACCOUNT_PROMO_CREDIT_TYPE)SqlReader.GetInt32(DB_PG_PRICE_UNITS);
        PromoGame.ReturnPrice = SqlReader.GetBoolean(DB_PG_RETURN_PRICE);
        PromoGame.ReturnPriceUnits = (ACCOUNT_PROMO_CREDIT_TYPE)SqlReader.GetInt32(DB_PG_RETURN_UNITS);
        PromoGame.PercentatgeCostReturn = SqlReader.GetDecimal(DB_PG_PERCENTATGE_COST_RETURN);
        PromoGame.GameURL = SqlReader.GetString(DB_PG_GAME_URL);
        PromoGame.MandatoryIC = SqlReader.GetBoolean(DB_PG_MANDATORY_IC);
        PromoGame.ShowBuyDialog = SqlReader.GetBoolean(DB_PG_SHOW_BUY_DIALOG);
        PromoGame.PlayerCanCancel = SqlReader.GetBoolean(DB_PG_PLAYER_CAN_CANCEL);
        PromoGame.AutoCancel = SqlReader.GetInt32(DB_PG_AUTOCANCEL);
        PromoGame.TransferScreen = SqlReader.GetBoolean(DB_PG_TRANSFER_SCREEN);
        PromoGame.TransferTimeOut = SqlReader.GetInt32(DB_PG_TRANSFER_TIME_OUT);
        PromoGame.PromotionId = SqlReader.GetInt64(DB_PG_PROMOTION_ID);     // From Promotions
        PromoGame.PromotionType = SqlReader.GetInt32(DB_PG_PROMOTION_TYPE);

        PromoGame.PromoPrizeUnits = (ACCOUNT_PROMO_CREDIT_TYPE)SqlReader.GetInt32(DB_PM_PROMO_CREDIT_TYPE);

        // These three values are not columns of this query, so each load resets them to 0.
        PromoGame.NetPrize = 0;
        PromoGame.PyramidPrize = 0;
        PromoGame.GiftId = 0;

        // When the stored value is NULL, LastUpdate keeps its previous value: WGDB.MinDate for a
        // default-constructed object, the language default otherwise.
        if (SqlReader[DB_PG_LAST_UPDATE] != DBNull.Value)
        {
          PromoGame.LastUpdate = SqlReader.GetDateTime(DB_PG_LAST_UPDATE);
        }

        // PGI Personalization
        PromoGame.GraphicsSpecified = SqlReader.GetBoolean(DB_PM_GRAPHIC_PERSONALIZED);

        PromoGame.ImageClosedShared = SqlReader.GetBoolean(DB_PM_GRAPHIC_CLOSED_SHARED);
        PromoGame.ImageOpenedShared = SqlReader.GetBoolean(DB_PM_GRAPHIC_OPENNED_SHARED);
        
        // Setting keys use the upper-cased enum name, for example "Picture.PLAYCASH.Selection".
        // When a setting is absent, the fallback is "Diamond.png" for closed images and
        // "DiamondResult.png" for opened ones.
        String _diamond_image_default       = GeneralParam.GetString("DisplayTouch", String.Format("Picture.{0}.{1}", PromoGame.Type.ToString().ToUpper(), "Selection"), "Diamond.png");
        String _diamond_image_result_default= GeneralParam.GetString("DisplayTouch", String.Format("Picture.{0}.{1}", PromoGame.Type.ToString().ToUpper(), "OutCome"), "DiamondResult.png");

        // Without personalization, and unless loading is forced, only the two primary images are
        // created and given default names. The numbered slots keep whatever they held before.
        if (!PromoGame.GraphicsSpecified && !m_force_charge_images)
        {        
          // New personalized Images

          PromoGame.ImageClosed = new BralaviaImage();
          PromoGame.ImageClosed.ImageName = _diamond_image_default;

          // New personalized Images

          PromoGame.ImageOpened = new BralaviaImage();
          PromoGame.ImageOpened.ImageName = _diamond_image_result_default;
        }
        else
        {          
          // New personalized Images
          PromoGame.ImageClosed = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_CLOSED));
          // If the image built from the stored id (0 when unset) has no name, the default closed
          // name is used instead.
          if (String.IsNullOrEmpty(PromoGame.ImageClosed.ImageName))
            PromoGame.ImageClosed.ImageName = _diamond_image_default;

          // New personalized Images
          PromoGame.ImageClosed_2 = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_CLOSED_2));
          if (String.IsNullOrEmpty(PromoGame.ImageClosed_2.ImageName))
            PromoGame.ImageClosed_2.ImageName = _diamond_image_default;

          // New personalized Images
          PromoGame.ImageClosed_3 = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_CLOSED_3));
          if (String.IsNullOrEmpty(PromoGame.ImageClosed_3.ImageName))
            PromoGame.ImageClosed_3.ImageName = _diamond_image_default;
          
          // New personalized Images
          PromoGame.ImageOpened = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_OPENED));
          // Opened slots fall back to the result image name rather than the selection name.
          if (String.IsNullOrEmpty(PromoGame.ImageOpened.ImageName))
            PromoGame.ImageOpened.ImageName = _diamond_image_result_default;

          // Load new personalized Images.          
          PromoGame.ImageOpened_2 = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_OPENED_2));
          if (String.IsNullOrEmpty(PromoGame.ImageOpened_2.ImageName))
            PromoGame.ImageOpened_2.ImageName = _diamond_image_result_default;

          // Load new personalized Images.          
          PromoGame.ImageOpened_3 = new BralaviaImage((int)SqlReader.GetInt64(DB_PM_GRAPHIC_OPENED_3));
          if (String.IsNullOrEmpty(PromoGame.ImageOpened_3.ImageName))
            PromoGame.ImageOpened_3.ImageName = _diamond_image_result_default;
        }         

        // RequestPin is read from position 28 and PromotionOrder from position 29. Both come after
        // all the image columns, so image changes in the SELECT also move them.
        PromoGame.RequestPin = SqlReader.GetBoolean(DB_PM_REQUEST_PIN);

        PromoGame.PromotionOrder = SqlReader.GetInt32(DB_PM_ORDER);
        
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error on DB_PromoGameDataMapper");
        Log.Exception(_ex);
      }

      // Only the parameter variable is cleared. The caller still holds the partly filled object
      // and learns of the failure from the false result.
      PromoGame = null;

      return false;

    } // DB_PromoGameDataMapper

    private PromoGame PromoGameMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
    {
      // A new object is returned even when mapping failed. The failure is only logged, so callers
      // receive a partly filled game.
      PromoGame PromoGame = new PromoGame();
      if (!DB_PromoGameDataMapper(PromoGame, SqlReader, SqlTrx))
      {
        Log.Error(String.Format("PromoGame.PromoGameMappFromSqlReader -> Error on load PromoGameId: {0}", SqlReader.GetInt64(0)));
      }

      return PromoGame;
    } // PromoGameMappFromSqlReader

    /// <summary>
    /// Keeps the same column order as the general query. Some aliases differ, which does not matter
    /// because the mapper reads by position. The promotion filter is always present, and the type
    /// list is placed directly into the IN clause.
    /// </summary>
    private String DB_ComboPromoGameQuery_Select(String GameTypeListString)
    {
      StringBuilder _str_sql = new StringBuilder();

      _str_sql.AppendLine("    SELECT   PG_ID                                                                                          ");
      _str_sql.AppendLine("           , PG_NAME                                                                                        ");
      _str_sql.AppendLine("           , PG_TYPE                                                                                        ");
      _str_sql.AppendLine("           , PG_PRICE                                                                                       ");
      _str_sql.AppendLine("           , PG_PRICE_UNITS                                                                                 ");
      _str_sql.AppendLine("           , PG_RETURN_PRICE                                                                                ");
      _str_sql.AppendLine("           , PG_RETURN_UNITS                                                                                ");
      _str_sql.AppendLine("           , PG_PERCENTATGE_COST_RETURN                                                                     ");
      _str_sql.AppendLine("           , PG_GAME_URL                                                                                    ");
      _str_sql.AppendLine("           , PG_MANDATORY_IC                                                                                ");
      _str_sql.AppendLine("           , PG_SHOW_BUY_DIALOG                                                                             ");
      _str_sql.AppendLine("           , PG_PLAYER_CAN_CANCEL                                                                           ");
      _str_sql.AppendLine("           , PG_AUTOCANCEL                                                                                  ");
      _str_sql.AppendLine("           , PG_TRANSFER_SCREEN                                                                             ");
      _str_sql.AppendLine("           , PG_TRANSFER_TIMEOUT                                                                            ");
      _str_sql.AppendLine("           , PG_LAST_UPDATE                                                                                 ");
      _str_sql.AppendLine("           , ISNULL(PM_PROMOTION_ID, 0) AS PROMOTION_ID                                                     ");
      _str_sql.AppendLine("           , ISNULL(PM_TYPE, 0) AS PROMOTION_TYPE                                                           ");
      _str_sql.AppendLine("           , ISNULL(PM_CREDIT_TYPE, 0) AS PM_CREDIT_TYPE                                                    ");

      // PGI Personalization
      _str_sql.AppendLine("           , ISNULL(PG_USE_PERSONALIZED_IMAGE,0 ) AS PG_USE_PERSONALIZED_IMAGE                              ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED, 0) AS PG_PERSONALIZED_IMAGE_CLOSED                        ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_SHARED, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_SHARED          ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_2, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_2                    ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_CLOSED_3, 0) AS PG_PERSONALIZED_IMAGE_CLOSED_3                    ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_OPENED, 0) AS PG_PERSONALIZED_IMAGE_OPEN                          ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_SHARED, 0) AS PG_PERSONALIZED_IMAGE_OPENED_SHARED          ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_2, 0) AS PG_PERSONALIZED_IMAGE_OPENENED_2                  ");
      _str_sql.AppendLine("           , ISNULL(PG_PERSONALIZED_IMAGE_OPENED_3, 0) AS PG_PERSONALIZED_IMAGE_OPENENED_3                  ");
      _str_sql.AppendLine("           , ISNULL(PG_REQUEST_PIN, 0)  AS PG_REQUEST_PIN                                                   ");
      _str_sql.AppendLine("           , ISNULL(PM_ORDER, 0) AS PM_ORDER                                                                ");
      _str_sql.AppendLine("      FROM   PROMOGAMES                                                                                     ");
      _str_sql.AppendLine("LEFT  JOIN   PROMOTIONS  ON PG_ID = PM_PROMOGAME_ID                                                         ");
      // The caller must bind @pPromotionId. There is no GROUP BY here, so join duplicates are not
      // merged.
      _str_sql.AppendLine("     WHERE  (PM_PROMOGAME_ID IS NULL OR PM_PROMOTION_ID = @pPromotionId)                                    ");
      _str_sql.AppendLine("       AND   PG_TYPE IN (" + GameTypeListString + ")                                                        ");

      return _str_sql.ToString();

    } // DB_ComboPromoGameQuery_Select

    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Example: Id -1 inserts. An existing Id with LastModification at WGDB.MinDate returns true
      // without touching the database. An existing Id with a later LastModification updates.
      if (IsNew)
      {
        return DB_Insert(SqlTrx);
      }

      return (IsModified ? DB_Update(SqlTrx) : true);
    }

    #endregion // Private
    
    internal void RecalculateAccountBalance(ref MultiPromos.AccountBalance AccountBalance)
    {
      // Nothing changes when the promotion's credit type already matches the return units.
      if (this.PromoPrizeUnits != this.ReturnPriceUnits)
      {
        // The calculated return amount moves between the two promo balances. Example: Price 20 and
        // percentage 25 give 5. With REDEEMABLE return units, PromoRedeemable rises by 5 and
        // PromoNotRedeemable falls by 5. Any other unit moves it the opposite way.
        switch (this.ReturnPriceUnits)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
            AccountBalance.PromoRedeemable += this.TotalPriceCalculated;
            AccountBalance.PromoNotRedeemable -= this.TotalPriceCalculated;

            break;
          default:
            AccountBalance.PromoRedeemable -= this.TotalPriceCalculated;
            AccountBalance.PromoNotRedeemable += this.TotalPriceCalculated;

            break;
        }
      }
    }
    
    public List<PromoGame> GetListPromoGame(SqlTransaction SqlTrans)
    {
      try
      {
        // Lists all games through the unfiltered query. DB_GetAll returns null on any error it
        // catches.
        return this.DB_GetAll(SqlTrans);
      }
      catch (ArgumentException _ex)
      {

      }

      return null;
    }

    public PromoGame GetPromoGameById(long PromoGameId)
    {
      try
      {
        // Overwrites this instance in place and returns it. The load result is ignored, so a
        // missing row or failed read still returns this object unchanged or partly filled.
        this.DB_ByGameId(PromoGameId);
        return this;
      }
      catch (ArgumentException _ex)
      {

      }

      return null;
    }

    public bool InsertPromoGame(SqlTransaction SqlTrans)
    {
      try
      {
        // Inserts without checking IsNew. Calling this on an existing game writes a second row and
        // replaces Id with the new identity.
        return this.DB_Insert(SqlTrans);
      }
      catch (ArgumentException _ex)
      {

      }

      return false;
    }

    public bool UpdatePromoGame(SqlTransaction SqlTrans)
    {
      try
      {
        // Updates without checking IsModified. The stored PG_LAST_UPDATE becomes whatever
        // LastModification currently holds.
        return this.DB_Update(SqlTrans);
      }
      catch (ArgumentException _ex)
      {

      }

      return false;
    }

    #region Methods for Personalization

    /// <summary>
    /// Obtains the specific Image or if not exists the general one.
    /// </summary>
    private String CheckImageExist(BralaviaImage Image, String Path, Boolean Opened)
    {
      // Uses the enum name as written, for example "PlayCash". The mapper, by contrast,
      // upper-cases the name when building its keys.
      return CheckImageExist(Image, Path, Opened, this.Type.ToString(), "");
    }

    private String CheckImageExist(BralaviaImage Image, String Path, Boolean Opened, String Type)
    {
      return CheckImageExist(Image, Path, Opened, Type, "");
    }
    
    /// <summary>
    /// Resolves in three steps. First it reads the setting for the type and key, with a built-in
    /// default. A named image is used instead when CheckAndCreateFile succeeds for Path. If no file
    /// with the chosen name exists in Path, the generic "All" setting is returned without checking
    /// the disk again.
    /// </summary>
    private String CheckImageExist(BralaviaImage Image, String Path, Boolean Opened, String Type, String Modifier)
    {
      String _selection;
      String _spec;      
      String _generic;

      String _spec_result;
      String _generic_result;

      // Opened lookups use OutCome for both the specific and the generic key, so Modifier has no
      // effect here.
      if (Opened)
      {        
        _spec       = "OutCome";
        _generic    = "OutCome";

        _spec_result    = "DiamondResult.png";
        _generic_result = "DiamondResult.png";
      }
      else
      {
        // Example: Modifier "_A" gives the specific key "Selection_A", while the generic fallback
        // stays "Selection".
        _spec       = "Selection" + Modifier;
        _generic    = "Selection";

        _spec_result    = "Diamond.png"; // Default image
        _generic_result = "Diamond.png"; // Default image
      }

      // Get the specific or generic spec images.
      _selection = GeneralParam.GetString(
          "DisplayTouch", String.Format("Picture.{0}.{1}", Type, _spec), _spec_result);
      
      if (Image != null)
      {
        if (!String.IsNullOrEmpty(Image.ImageName))
        {
          // The stored image name replaces the setting only when CheckAndCreateFile reports
          // success for the given folder.
          if (Image.CheckAndCreateFile(Path))
          {
            _selection = Image.ImageName; 
          }
        }
      }

      // if not exits set the spec image (_selection_result)
      // if no spec image fount set the generic spec image.
      if (!File.Exists(System.IO.Path.Combine(Path, _selection)))
      {        
        // Final fallback under the type "All", used when the chosen file is missing from Path.
        // This name is returned even if that file does not exist either.
        _selection = GeneralParam.GetString(
             "DisplayTouch", String.Format("Picture.{0}.{1}", "All", _generic), _generic_result);
      }

      return _selection;
    }
    #endregion
  }
}
