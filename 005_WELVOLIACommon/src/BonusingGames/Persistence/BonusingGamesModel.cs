/*
 * Data carriers for bonusing games: a game's configuration with its schedule, filters, limits,
 * four bet amounts and pyramidation rows, plus account limits and the request and response shapes
 * of the amounts and bet steps. BonusingGamesGetAmountsResponse wraps a BonusingGamesAmountsEntity
 * that gathers AmountsData pairs through AddAmount. BonusingGamesProcessAmountEntity carries one
 * bet and its win. None of the types check values; the constructors only create empty lists or
 * nested objects so callers can add to them at once.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.BonusingGames.Persistence
{
  /// <summary>
  /// One pyramidation row of a game; the constructor takes the four values in field order and does
  /// no range checks, so any percentage or probability is kept as given.
  /// </summary>
  public class BonusingGamesGamePiramidiationEntity
  {
    public decimal PiramidationFixed { get; set; }
    public decimal PiramidationPercentage { get; set; }
    public decimal PiramidationProbability { get; set; }
    public int PiramidationItemId { get; set; }

    public BonusingGamesGamePiramidiationEntity(decimal ParamPiramidationFixed, decimal ParamPiramidationPercentage, decimal ParamPiramidationProbability, int ParamPiramidationItemId)
    {
      PiramidationFixed = ParamPiramidationFixed;
      PiramidationPercentage = ParamPiramidationPercentage;
      PiramidationProbability = ParamPiramidationProbability;
      PiramidationItemId = ParamPiramidationItemId;
    }
  }

  public class BonusingGamesGameEntity
  {
    public long GameId {get; set;}
    public string Name { get; set; }
    public string Description { get; set; }
    public int Status { get; set; }
    public int Type { get; set; }
    public DateTime DateStart { get; set; }
    public DateTime DateFinish { get; set; }
    public int ScheduleWeekday { get; set; }
    public int Schedule1TimeFrom { get; set; }
    public int Schedule1TimeTo { get; set; }
    public bool Schedule2Enabled { get; set; }
    public int Schedule2TimeFrom { get; set; }
    public int Schedule2TimeTo { get; set; }
    public decimal MinPoints { get; set; }
    public ProviderList ProviderList { get; set; }
    public int GenderFilter { get; set; }
    public int LevelFilter { get; set; }
    public decimal DailyLimit { get; set; }
    public decimal MonthlyLimit { get; set; }
    public long BetAmount1 { get; set; }
    public long BetAmount2 { get; set; }
    public long BetAmount3 { get; set; }
    public long BetAmount4 { get; set; }
    public string BetMessage { get; set; }

    /// <summary>
    /// A public field, not a property; the constructor starts it as an empty list, and assigning
    /// null to it makes later Add calls throw.
    /// </summary>
    public List<BonusingGamesGamePiramidiationEntity> PiramidationConfig;

    public BonusingGamesGameEntity()
    {
      PiramidationConfig = new List<BonusingGamesGamePiramidiationEntity>();
    }
  }

  public class BonusingGamesAccountLimitsEntity
  {
    public long WorkingDayLimit {get;set;}
    public long MonthLimit { get; set; }

    public BonusingGamesAccountLimitsEntity() { }
  }

  /// <summary>
  /// A value type, so each copy put in a list is independent of the caller's variable; Enabled is a
  /// long, not a bool.
  /// </summary>
  public struct AmountsData
  {
    public long Amount;
    public long Enabled;

    public AmountsData(long ParamAmount, long ParamEnabled)
    {
      Amount = ParamAmount;
      Enabled = ParamEnabled;
    }
  }

  public class BonusingGamesAmountsEntity
  {
    private long m_game_id;
    private List<AmountsData> m_amounts;

    public long GameId
    {
      get
      {
        return m_game_id;
      }
      set
      {
        m_game_id = value;
      }
    }
    public List<AmountsData> Amounts
    {
      get
      {
        return m_amounts;
      }
      set
      {
        m_amounts = value;
      }
    }

    public BonusingGamesAmountsEntity()
    {
      m_amounts = new List<AmountsData>();
    }

    /// <summary>
    /// Builds a new AmountsData from the input's two fields and appends it without checking for
    /// duplicates; if Amounts was set to null this throws NullReferenceException.
    /// </summary>
    public void AddAmount(AmountsData InputAmountData)
    {
      AmountsData _amount = new AmountsData(InputAmountData.Amount, InputAmountData.Enabled);
      Amounts.Add(_amount);
    }
  }

  public class BonusingGamesGetAmountsResponse
  {
    public BonusingGamesAmountsEntity AmountsEntity { get; set; }
    public long BalanceAmount { get; set; }
    public long MinAmount { get; set; }
    public string BetMessage { get; set; }

    public BonusingGames.ResponseMessageGetAmounts Status { get; set; }

    public BonusingGamesGetAmountsResponse()
    {
      // A fresh response already holds an empty amounts list, while the other properties keep
      // their defaults until set.
      AmountsEntity = new BonusingGamesAmountsEntity();
    }
  }

  public class BonusingGamesProcessAmountEntity
  {
    public long AccountId { get; set; }
    public long GameId { get; set; }
    public int TerminalId { get; set; }
    public string TerminalName { get; set; }
    public long BetAmount { get; set; }
    /// <summary>
    /// Decimal while BetAmount is a long, so a win can hold fractions that the bet cannot.
    /// </summary>
    public decimal WinAmount { get; set; }
    public long GameProbabilityItemId { get; set; }
    public string CombinationBet { get; set; }
    public string CombinationWon { get; set; }
    public long PlaySessionId { get; set; }

    public BonusingGames.ResponseMessageBetAmount Status { get; set; }

    public BonusingGamesProcessAmountEntity() { }

  }

}
