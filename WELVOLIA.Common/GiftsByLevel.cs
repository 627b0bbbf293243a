using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using Bralavia.Logger;
using WELVOLIA.Common.Utilities;
using Log = Bralavia.Logger.Log;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Represents a list of gifts by levels
  /// </summary>
  public class GiftsByLevel
  {
    /// <summary>
    /// EnumGiftBy
    /// </summary>
    public enum EnumGiftBy
    {
      Level = 0,
      Global = 1
    }

    /// <summary>
    /// Gift or Gifts by level  property
    /// </summary>
    public EnumGiftBy GiftBy { get; set; }

    /// <summary>
    /// Gift or Gifts by level  list
    /// </summary>
    public List<GiftByLevel> Gifts { get; set; }

    /// <summary>
    /// Contains the tiers view state
    /// </summary>
    public List<TierStatu> Tiers { get; set; }

    /// <summary>
    /// Number of levels
    /// </summary>
    public int m_num_levels { get; set; }

    /// <summary>
    /// LoyaltyProgram General Levels Parameters
    /// </summary>
    public static GetBralaviaGeneralParamsDto LoyaltyProgramLevelsParams
    {
      get
      {
        return loyaltyProgramLevelsParams;
      }

      set
      {
        loyaltyProgramLevelsParams = value;
      }
    }

    /// <summary>
    /// Initialize an instance of the GiftsByLevels class.
    /// </summary>
    public GiftsByLevel()
    {
      // Depends on the static parameters loaded when the type is first touched; GetTiers
      // overwrites them, so instances built afterwards take the refreshed level count.
      this.m_num_levels = loyaltyProgramLevelsParams.DefinedLevels;
    }

    /// <summary>
    /// Return decription of level
    /// </summary>
    /// <param name="LevelId"></param>
    /// <returns></returns>
    public string LevelDescription(int LevelId)
    {
      string _level_desc = "---";

      // -1 marks the single gift shared by all levels, as created by GiftByLevelFactory.Create().
      if (LevelId == -1)
      {
        _level_desc = Resource.String("STR_GROUPS_ALL");
      }
      else if (LevelId >= 0 && LevelId < initialTierLevelList.Count)
      {
        _level_desc = initialTierLevelList[LevelId].Name;
      }

      return _level_desc;
    }

    public String ToXml()
    {
      String _str_chips_sales_by_tier;

      _str_chips_sales_by_tier = XmlSerializationHelper.CleanSerialize(this);

      return _str_chips_sales_by_tier;
    }

    public string Audit()
    {
      // Joins the lines with " - ", e.g. two levels give three parts: the mode line then one per
      // gift.
      return string.Join(" - ", this.Audits());
    }

    /// <summary>
    /// Returns the audit lines of the gifts configuration.
    /// </summary>
    /// <returns></returns>
    public string[] Audits ()
    {
      string _audit_sql_line;
      List<string> _results = new List<string>();

      _audit_sql_line = Resource.String("STR_UC_GIFT_DELIVERY_003") + " = ";
      _audit_sql_line += this.GiftBy == EnumGiftBy.Global ? Resource.String("STR_PROMOTION_GIFT_BY_GLOBAL") : Resource.String("STR_PROMOTION_GIFT_BY_LEVEL");
      _results.Add(_audit_sql_line);


      switch (this.GiftBy)
      {
        case EnumGiftBy.Level:

          // One line per gift in list order; a tier whose LevelId is out of range shows as "---".
          foreach (GiftByLevel _gifts_by_level in this.Gifts)
          {
            _audit_sql_line = string.Format("{0} = {1}, {2} = {3}",
                                                LevelDescription(_gifts_by_level.Tier.LevelId),
                                                _gifts_by_level.GiftName,
                                                Resource.String("STR_COST_IN_POINTS"),
                                                _gifts_by_level.CostInPoints);
           
            _results.Add(_audit_sql_line);
          }
          break;
        case EnumGiftBy.Global:

          //to gifts all
          _audit_sql_line = Resource.String("STR_GROUPS_ALL") + " = ";
          // Only the first gift counts in global mode; with none the line ends in " = " and
          // carries no gift.
          if (this.Gifts.Count > 0)
          {
            _audit_sql_line += string.Format("{0}, {1} = {2}",
                                            this.Gifts[0].GiftName,
                                            Resource.String("STR_COST_IN_POINTS"),
                                            this.Gifts[0].CostInPoints);
          }
          _results.Add(_audit_sql_line);

          break;
      }
      return _results.ToArray();
    }

    /// <summary>
    /// Deserialize xml string
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static GiftsByLevel GetObject(string xml)
    {
      GiftsByLevel _object;
      try
      {
        // Null or empty XML yields the default global setup with one empty gift and no tiers.
        if (String.IsNullOrEmpty(xml))
        {
          return GiftsByLevelFactory.Create();
        }

        _object = XmlSerializationHelper.Deserialize<GiftsByLevel>(xml);
        // Names stored in the XML are replaced by current database names; a gift missing from the
        // table keeps its stored name.
        UpdateGiftsName(_object.Gifts);
      }
      catch
      {
        _object = GiftsByLevelFactory.Create();
      }

      return _object;
    }

    /// <summary>
    /// Return a default list
    /// </summary>
    /// <returns></returns>
    public static List<GiftByLevel> GetTiers()
    {
      List<GiftByLevel> _gifts_by_level = null;

      // In the Windows Forms designer no database is reached and null is returned, so callers must
      // cope with a null list.
      if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
      {
        return _gifts_by_level;
      }
      loyaltyProgramLevelsController = new LoyaltyProgramLevelsController(Log.GetLogger());
      // Refreshes the shared static tier list and parameters, so LevelDescription and every later
      // constructor use these values, not the ones loaded at type initialization.
      initialTierLevelList = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
      loyaltyProgramLevelsParams = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
      var _tier_default = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetLevels(initialTierLevelList);

      _gifts_by_level = new List<GiftByLevel>();

      foreach (TierLevelDto _tier_level_dto in _tier_default)
      {
        // Indexes initialTierLevelList by the tier Id, which assumes Ids are zero-based positions
        // in that list; an Id at or past its Count throws ArgumentOutOfRangeException.
        _gifts_by_level.Add(GiftByLevelFactory.Create(_tier_level_dto.Id, _tier_level_dto.Name, initialTierLevelList[_tier_level_dto.Id].Color.ToArgb(), 0, string.Empty, 0));
      }

      return _gifts_by_level;
    }

    /// <summary>
    /// Creates a default list of gifts
    /// </summary>
    /// <returns></returns>
    public static List<GiftByLevel> GetGlobal()
    {
      return new List<GiftByLevel>() { GiftByLevelFactory.Create() };
    }

    ///<summary>
    /// Returns gift name
    ///</summary>
    ///<param name="GiftId"></param>
    ///<returns></returns>
    private static string GetGiftName(Int64 GiftId)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine("SELECT GI_NAME              ");
        _sb.AppendLine("FROM GIFTS                  ");
        _sb.AppendLine("WHERE GI_GIFT_ID = @pGiftId ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString()))
          {
            _sql_cmd.Parameters.Add("@pGiftId", System.Data.SqlDbType.BigInt).Value = GiftId;

            using (SqlDataReader _sql_reader = _db_trx.ExecuteReader(_sql_cmd))
            {
              // Only the first row is read; no row gives an empty string, which UpdateGiftsName
              // treats as "keep the existing name".
              return _sql_reader.Read() ? _sql_reader.GetSqlString(0).Value : string.Empty;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and reported as an empty name, so a database outage leaves stored
        // names unchanged instead of failing the load.
        Log.Exception(ex);
      }

      return string.Empty;
    }

    private static void UpdateGiftsName(List<GiftByLevel> gifts)
    {
      string gift_name_by_id;
      foreach (GiftByLevel _gift in gifts)
      {
        gift_name_by_id = GetGiftName(_gift.GiftId);
        // Empty is the sentinel for "not found", so a gift whose database name really is empty
        // keeps its old name.
        gift_name_by_id = gift_name_by_id == string.Empty ? _gift.GiftName : gift_name_by_id;
        _gift.GiftName = gift_name_by_id;
      }
    }

    /// <summary>
    /// Static initializers run in textual order, so this controller must stay declared above the
    /// two fields below that read from it; moved lower, they would see a null controller on first
    /// use of the class.
    /// </summary>
    private static ILoyaltyProgramLevelsController loyaltyProgramLevelsController = new LoyaltyProgramLevelsController(Log.GetLogger());
    /// <summary>
    /// gets the General Levels Params
    /// </summary>
    private static GetBralaviaGeneralParamsDto loyaltyProgramLevelsParams = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
    /// <summary>
    /// gets the Initial TierLevelDictionary
    /// </summary>
    private static IList<TierLevelDto> initialTierLevelList = loyaltyProgramLevelsController.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
  }

  /// <summary>
  /// Represents Gift or Gifts by tier
  /// </summary>
  public class GiftByLevelFactory
  {
    /// <summary>
    /// Create a new object of type GiftByLevel with specific parameters 
    /// </summary>
    /// <param name="levelID"></param>
    /// <param name="levelName"></param>
    /// <param name="levelColor"></param>
    /// <param name="giftID"></param>
    /// <param name="giftName"></param>
    /// <param name="costInPoints"></param>
    /// <param name="show"></param>
    /// <returns></returns>
    public static GiftByLevel Create(int levelID, string levelName, int levelColor, long giftID, string giftName, int costInPoints, bool show = true)
    {
      return new GiftByLevel()
      {
        GiftId = giftID,
        LevelName = levelName,
        LevelColor = levelColor,
        GiftName = giftName,
        CostInPoints = costInPoints,
        Tier = TierStatuFactory.Create(levelID, show)
      };
    }

    /// <summary>
    /// Creates a new object of type GiftByLevel with default parameters
    /// </summary>
    /// <returns></returns>
    public static GiftByLevel Create()
    {
      if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
      {
        // The designer shows a fixed "All" label because resources are not loaded at design time.
        return Create(-1, "All", Color.Transparent.ToArgb(), 0, string.Empty, 0);
      }

      return Create(-1, Resource.String("STR_GROUPS_ALL"), Color.Transparent.ToArgb(), 0, string.Empty, 0);
    }

    /// <summary>
    /// Returns an List GiftByLevel copy
    /// </summary>
    /// <param name="gifts"></param>
    /// <returns></returns>
    public static List<GiftByLevel> Create(List<GiftByLevel> gifts)
    {
      List<GiftByLevel> _gifts = new List<GiftByLevel>();
      foreach (GiftByLevel _gift in gifts)
      {
        // Rebuilds each gift and its TierStatu so the copy shares no objects with the source; a
        // null Tier throws.
        _gifts.Add(Create(_gift.Tier.LevelId, _gift.LevelName, _gift.LevelColor, _gift.GiftId, _gift.GiftName, _gift.CostInPoints, _gift.Tier.Show));
      }

      return _gifts;
    }
  }

  /// <summary>
  /// Factory para la clase GiftsByLevels
  /// </summary>
  public class GiftsByLevelFactory
  {
    /// <summary>
    /// Create a GiftsByLevel with specific parameters
    /// </summary>
    /// <param name="enumGiftBy"></param>
    /// <param name="gifts"></param>
    /// <param name="tiers"></param>
    /// <returns></returns>
    public static GiftsByLevel Create(GiftsByLevel.EnumGiftBy enumGiftBy, List<GiftByLevel> gifts, List<TierStatu> tiers)
    {
      return new GiftsByLevel()
      {
        GiftBy = enumGiftBy,
        Gifts = gifts,
        Tiers = tiers
      };
    }

    /// <summary>
    /// Create a GiftsByLevel with default parameters
    /// </summary>
    /// <returns></returns>
    public static GiftsByLevel Create()
    {
      // Global mode always starts with a one-element list, so Audits in Global mode has a gift to
      // read.
      var _global = GiftsByLevel.GetGlobal();
      return new GiftsByLevel()
      {
        GiftBy = GiftsByLevel.EnumGiftBy.Global,
        Gifts = _global,
        Tiers = new List<TierStatu>()
      };
    }
  }

  public class TierStatuFactory
  {
    /// <summary>
    /// Create NonVisibleTiersStatu with Tiers with specific parameters
    /// </summary>
    /// <param name="tiers"></param>
    /// <returns></returns>
    public static List<TierStatu> Create(Dictionary<int, bool> tiers)
    {
      List<TierStatu> _tiers = new List<TierStatu>();

      // Order follows the dictionary enumeration, which is not guaranteed to match level order.
      foreach (var _tier in tiers)
      {
        _tiers.Add(Create(_tier.Key, _tier.Value));
      }

      return _tiers;
    }

    /// <summary>
    /// Create TierStatu with specific parameters
    /// </summary>
    /// <param name="levelID"></param>
    /// <param name="show"></param>
    /// <returns></returns>
    public static TierStatu Create(int levelID, bool show)
    {
      return new TierStatu()
      {
        LevelId = levelID,
        Show = show
      };
    }
  }

  /// <summary>
  /// Result of performing an operation. Used for Cashier Concept.
  /// </summary>
  public class CashierConceptOperationResult
  {

    #region Members

    long m_concept_id;
    int m_quantity;
    decimal m_amount;
    string m_iso_code;
    CurrencyExchangeType m_currency_type;
    string m_comment;

    /// <summary>
    /// Operation identifier
    /// </summary>
    public Int64 OperationId;

    #endregion

    #region Properties

    /// <summary>
    /// Quantity
    /// </summary>
    public int Quantity
    {
      get { return m_quantity; }
      set { m_quantity = value; }
    }

    /// <summary>
    /// Amount
    /// </summary>
    public decimal Amount
    {
      get { return m_amount; }
      set { m_amount = value; }
    }

    /// <summary>
    /// Iso Code
    /// </summary>
    public String IsoCode
    {
      get { return m_iso_code; }
      set { m_iso_code = value; }
    }

    /// <summary>
    /// CurrencyType
    /// </summary>
    public CurrencyExchangeType CurrencyType
    {
      get { return m_currency_type; }
      set { m_currency_type = value; }
    }

    /// <summary>
    /// ConceptId
    /// </summary>
    public long ConceptId
    {
      get { return m_concept_id; }
      set { m_concept_id = value; }
    }

    /// <summary>
    /// Operation Comment
    /// </summary>
    public string Comment
    {
      get { return m_comment; }
      set { m_comment = value; }
    }

    /// <summary>
    /// Ticket
    /// </summary>
    public Ticket Ticket { get; set; }

    /// <summary>
    /// Boolean which indicates if concept is paid with a ticket
    /// </summary>
    public Boolean isPaymentByTicket { get; set; }

    /// <summary>
    /// Concept Description
    /// </summary>
    public String ConceptDescription { get; set; }

    #endregion
  }

  /// <summary>
  /// Used for accounts multiple recharges
  /// </summary>
  public class CancellableData: ICloneable
  {
    #region Members

    /// <summary>
    /// Total balance registered
    /// </summary>
    public decimal TotalOperationAmount = 0;

    /// <summary>
    /// Total cashIn tax amount
    /// </summary>
    public decimal TotalCashInTaxAmount = 0;

    /// <summary>
    /// Total amount to return
    /// </summary>
    public MultiPromos.AccountBalance TotalBalance = MultiPromos.AccountBalance.Zero;

    /// <summary>
    /// Not played amount
    /// </summary>
    public decimal TotalNotPlayedRecharge = 0;

    /// <summary>
    /// Amounts from Plays
    /// </summary>
    public List<CancellableOperation> Operations = new List<CancellableOperation>();

    /// <summary>
    /// HaveTerminalDrawPromo
    /// </summary>
    public Boolean HaveTerminalDrawPromo = false;

    #endregion


    #region Public Methods

    public Object Clone()
    {
      CancellableData _clonedObject = new CancellableData()
      {
        TotalOperationAmount = this.TotalOperationAmount,
        TotalCashInTaxAmount = this.TotalCashInTaxAmount,
        TotalNotPlayedRecharge = this.TotalNotPlayedRecharge,
        HaveTerminalDrawPromo = this.HaveTerminalDrawPromo,
        TotalBalance = (MultiPromos.AccountBalance)this.TotalBalance.Clone(),
        Operations= this.CopyList(this.Operations)
      };

      return _clonedObject;
    }

    /// <summary>
    /// Copies a list of CancellableOperation
    /// </summary>
    /// <param name="CancellableOperations"></param>
    /// <returns></returns>
    private List<CancellableOperation> CopyList (List<CancellableOperation> CancellableOperations)
    {
      var _list = new List<CancellableOperation>();

      foreach (var _data in CancellableOperations)
      {
        // A null element in the list throws here.
        _list.Add((CancellableOperation)_data.Clone());
      }

      return _list;
    }

    #endregion
  }

  /// <summary>
  /// Used for accounts operations amounts recharges
  /// </summary>
  public class CancellableOperation : ICloneable
  {
    public long OperationId;
    public decimal OperationAmount;
    public decimal CashInTaxAmount;
    public MultiPromos.AccountBalance Balance = MultiPromos.AccountBalance.Zero;
    /// <summary>
    /// -1 is the starting value, distinct from a real zero commission.
    /// </summary>
    public decimal CommissionToBAmount = -1;
    public Boolean IsTerminalDraw = false;

    #region Public Methods
    public Object Clone()
    {
      CancellableOperation _clonedObject = new CancellableOperation()
      {
        OperationId = this.OperationId,
        OperationAmount = this.OperationAmount,
        CashInTaxAmount = this.CashInTaxAmount,
        Balance = (MultiPromos.AccountBalance)this.Balance.Clone(),
        CommissionToBAmount = this.CommissionToBAmount,
        IsTerminalDraw = this.IsTerminalDraw
      };

      return _clonedObject;
    }

    #endregion
  }
}
