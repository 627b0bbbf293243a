/*
 * Account-level containers for a terminal draw. TerminalDrawAccountEntity holds one account and
 * terminal with a list of games. Its AddRecharge splits a RechargeData into a
 * TerminalDrawGamesEntity and a TerminalDrawRechargeEntity. The game carries the welcome screen
 * texts, timeouts, play session and balance; the recharge carries the amounts and prizes and is
 * filed under the first game. TerminalDrawPrizePlanGames separately collects one
 * TerminalDrawPrizePlanDetail per PrizePlanData passed to AddPrizePlan. The constructors create
 * the lists so callers can add at once, but a list set to null through its setter makes the add
 * methods throw.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.TerminalDraw;

namespace WELVOLIA.Common.TerminalDraw.Persistence
{
  /// <summary>
  /// Groups the recharges of one account on one terminal. When filled only through AddRecharge,
  /// Games holds at most one entry, because later recharges join the first game.
  /// </summary>
  public class TerminalDrawAccountEntity
  {
    public long AccountId
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }
    public long TerminalId
    {
      get { return m_terminal_id; }
      set { m_terminal_id = value; }
    }
    public List<TerminalDrawGamesEntity> Games
    {
      get { return m_games; }
      set { m_games = value; }
    }

    /// <summary>
    /// Replaces the games list with an empty one, dropping any games already held; AccountId and
    /// TerminalId are left as they are.
    /// </summary>
    public void Initialize()
    {
      m_games = new List<TerminalDrawGamesEntity>();
    }

    public void AddRecharge(RechargeData InputRechargeData)
    {
      TerminalDrawGamesEntity _game = new TerminalDrawGamesEntity();
      TerminalDrawRechargeEntity _recharge = new TerminalDrawRechargeEntity();

      // Overwritten on every call, so the entity keeps the ids of the most recent recharge even
      // when that recharge joins an existing game.
      AccountId = InputRechargeData.AccountId;
      TerminalId = InputRechargeData.TerminalId;
      _recharge.TdrId = InputRechargeData.TdrId;
      _recharge.OperationId = InputRechargeData.OperationId;

      //Add Welocme Screen 1
      _game.GameUrl = InputRechargeData.GameUrl;
      _game.FirstScreenMessageLine0 = InputRechargeData.FirstScreenMessageLine0;
      _game.FirstScreenMessageLine1 = InputRechargeData.FirstScreenMessageLine1;
      _game.FirstScreenMessageLine2 = InputRechargeData.FirstScreenMessageLine2;
      _game.FirstScreenTimeOut = InputRechargeData.FirstScreenTimeOut;
      _game.TimeoutExpiresParticipateInDraw = InputRechargeData.TimeOutExpiresParticipateInDraw;
      _game.ForceParticipateInDraw = InputRechargeData.ForceParticipateInDraw;

      //Add Welocome Screen 2
      _game.SecondScreenMessageLine0 = InputRechargeData.SecondScreenMessageLine0;
      _game.SecondScreenMessageLine1 = InputRechargeData.SecondScreenMessageLine1;
      _game.SecondScreenMessageLine2 = InputRechargeData.SecondScreenMessageLine2;
      _game.SecondScreenMessageLine3 = InputRechargeData.SecondScreenMessageLine3;
      _game.SecondScreenTimeOut = InputRechargeData.SecondScreenTimeOut;
      _game.ForceExecuteDraw = InputRechargeData.ForceExecuteDraw;

      //Add Recharge
      _recharge.GameId = InputRechargeData.GameId;
      _recharge.GameType = InputRechargeData.GameType;
      _recharge.AmountTotalCashIn = InputRechargeData.AmountTotalCashIn;
      _recharge.AmountReBet = InputRechargeData.AmountReBet;
      _recharge.AmountNrBet = InputRechargeData.AmountNrBet;
      _recharge.AmountPointsBet = InputRechargeData.AmountPointsBet;
      _recharge.BasePrize = InputRechargeData.BasePrize;
      _recharge.NetPrize = InputRechargeData.NetPrize;
      _recharge.PyramidPrize = InputRechargeData.PyramidPrize;
      _recharge.DrawPrice = InputRechargeData.DrawPrice;
      _recharge.PriceReturn = InputRechargeData.PriceReturn;
      _recharge.TotalPrize = InputRechargeData.TotalPrize;
      _recharge.AccountPromoId = InputRechargeData.AccountPromoId;
      // The new Buffet is replaced at once by the input's value, so the recharge ends up with
      // whatever the input carries, null included.
      _recharge.Buffet = new Buffet();
      _recharge.Buffet = InputRechargeData.Buffet;

      //Override Play session and Balance
      _game.PlaySessionId = InputRechargeData.PlaySessionId;
      _game.TotalBetAmount = InputRechargeData.TotalBetAmount;
      _game.BalanceAmount = InputRechargeData.BalanceAmount;

      // The recharge is put in the new game first, which only matters when that game is the one
      // kept below.
      _game.Recharges.Add(_recharge);

      // If a game already exists, only the recharge joins the first game. The new game object,
      // with its screen texts, flags, play session, bet total and balance, is dropped, so those
      // values stay as the first call set them. Example: a call with TdrId 10 on an empty account
      // adds one game holding recharge 10. A second call with TdrId 11 leaves Games.Count at 1 and
      // Games[0].Recharges holding 10 and 11.
      if (Games.Count > 0)
      {
        Games[0].Recharges.Add(_recharge);
      }
      else
      {
        Games.Add(_game);
      }
    }

    /// <summary>
    /// Games starts empty through Initialize, so AddRecharge can read Games.Count without a null
    /// check.
    /// </summary>
    public TerminalDrawAccountEntity()
    {
      Initialize();
    }

    long m_account_id;
    long m_terminal_id;
    List<TerminalDrawGamesEntity> m_games;

  }

  /// <summary>
  /// One game shown on a terminal: two welcome screens of message lines with their timeouts and
  /// draw flags, the play session, bet total and balance, and the recharges that belong to it.
  /// </summary>
  public class TerminalDrawGamesEntity
  {
    public string GameUrl
    {
      get
      {
        return m_game_url;
      }
      set
      {
        m_game_url = value;
      }
    }
    public string FirstScreenMessageLine0
    {
      get
      {
        return m_first_screen_message_line_0;
      }
      set
      {
        m_first_screen_message_line_0 = value;
      }
    }
    public string FirstScreenMessageLine1
    {
      get
      {
        return m_first_screen_message_line_1;
      }
      set
      {
        m_first_screen_message_line_1 = value;
      }
    }
    public string FirstScreenMessageLine2
    {
      get
      {
        return m_first_screen_message_line_2;
      }
      set
      {
        m_first_screen_message_line_2 = value;
      }
    }
    public long FirstScreenTimeOut {
      get {
        return m_first_screen_time_out;
      }
      set {
        m_first_screen_time_out = value;
      }
    }
    public bool TimeoutExpiresParticipateInDraw
    {
      get
      {
        return m_timeout_expires_participate_in_draw;
      }
      set
      {
        m_timeout_expires_participate_in_draw = value;
      }
    }
    public bool ForceParticipateInDraw
    {
      get
      {
        return m_force_participate_in_draw;
      }
      set
      {
        m_force_participate_in_draw = value;
      }
    }
    public string SecondScreenMessageLine0
    {
      get
      {
        return m_second_screen_message_line_0;
      }
      set
      {
        m_second_screen_message_line_0 = value;
      }
    }
    public string SecondScreenMessageLine1
    {
      get
      {
        return m_second_screen_message_line_1;
      }
      set
      {
        m_second_screen_message_line_1 = value;
      }
    }
    public string SecondScreenMessageLine2
    {
      get
      {
        return m_second_screen_message_line_2;
      }
      set
      {
        m_second_screen_message_line_2 = value;
      }
    }
    public string SecondScreenMessageLine3
    {
      get
      {
        return m_second_screen_message_line_3;
      }
      set
      {
        m_second_screen_message_line_3 = value;
      }
    }
    public long SecondScreenTimeOut
    {
      get
      {
        return m_second_screen_time_out;
      }
      set
      {
        m_second_screen_time_out = value;
      }
    }
    public bool ForceExecuteDraw
    {
      get
      {
        return m_force_execute_draw;
      }
      set
      {
        m_force_execute_draw = value;
      }
    }
    public long PlaySessionId
    {
      get
      {
        return m_play_session_id;
      }
      set
      {
        m_play_session_id = value;
      }
    }
    /// <summary>
    /// Replacing this list changes where AddRecharge puts later recharges when this is the first
    /// game; setting it to null makes that add throw.
    /// </summary>
    public List<TerminalDrawRechargeEntity> Recharges
    {
      get
      {
        return m_recharges;
      }
      set
      {
        m_recharges = value;
      }
    }
    public decimal TotalBetAmount
    {
      get
      {
        return m_total_bet_amount;
      }
      set
      {
        m_total_bet_amount = value;
      }
    }
    public decimal BalanceAmount
    {
      get
      {
        return m_balance_amount;
      }
      set
      {
        m_balance_amount = value;
      }
    }

    /// <summary>
    /// Message lines start as empty strings so they can be shown without null checks; GameUrl is
    /// not set here and stays null until assigned.
    /// </summary>
    public TerminalDrawGamesEntity()
    {
      m_recharges = new List<TerminalDrawRechargeEntity>();
      m_first_screen_message_line_0 = String.Empty;
      m_first_screen_message_line_1 = String.Empty;
      m_first_screen_message_line_2 = String.Empty;
      m_second_screen_message_line_0 = String.Empty;
      m_second_screen_message_line_1 = String.Empty;
      m_second_screen_message_line_2 = String.Empty;
      m_second_screen_message_line_3 = String.Empty;
    }

    string m_game_url;
    string m_first_screen_message_line_0;
    string m_first_screen_message_line_1;
    string m_first_screen_message_line_2;
    long m_first_screen_time_out;
    bool m_timeout_expires_participate_in_draw;
    bool m_force_participate_in_draw;
    string m_second_screen_message_line_0;
    string m_second_screen_message_line_1;
    string m_second_screen_message_line_2;
    string m_second_screen_message_line_3;
    long m_second_screen_time_out;
    bool m_force_execute_draw;
    long m_play_session_id;
    List<TerminalDrawRechargeEntity> m_recharges;
    decimal m_total_bet_amount;
    decimal m_balance_amount;
  }

  /// <summary>
  /// One recharge's amounts and prizes in a terminal draw. The constructor sets nothing, so Buffet
  /// starts null and Status starts at PENDING, the enum's zero value.
  /// </summary>
  public class TerminalDrawRechargeEntity
  {
    public long TdrId
    {
      get
      {
        return m_tdr_id;
      }
      set
      {
        m_tdr_id = value;
      }
    }
    public decimal AmountTotalCashIn
    {
      get
      {
        return m_amount_total_cash_in;
      }
      set
      {
        m_amount_total_cash_in = value;
      }
    }
    public decimal AmountReBet
    {
      get
      {
        return m_amount_re_bet;
      }
      set
      {
        m_amount_re_bet = value;
      }
    }
    public decimal AmountNrBet
    {
      get
      {
        return m_amount_nr_bet;
      }
      set
      {
        m_amount_nr_bet = value;
      }
    }
    public decimal AmountPointsBet
    {
      get
      {
        return m_amount_points_bet;
      }
      set
      {
        m_amount_points_bet = value;
      }
    }
    public decimal PyramidPrize
    {
      get
      {
        return m_pyramid_prize;
      }
      set
      {
        m_pyramid_prize = value;
      }
    }
    public decimal DrawPrice
    {
      get
      {
        return m_draw_price;
      }
      set
      {
        m_draw_price = value;
      }
    }
    public decimal TotalPrize
    {
      get
      {
        return m_total_prize;
      }
      set
      {
        m_total_prize = value;
      }
    }
    public long AccountPromoId
    {
      get
      {
        return m_account_promo_id;
      }
      set
      {
        m_account_promo_id = value;
      }
    }
    public decimal BasePrize
    {
      get
      {
        return m_base_prize;
      }
      set
      {
        m_base_prize = value;
      }
    }
    public decimal NetPrize
    {
      get
      {
        return m_net_prize;
      }
      set
      {
        m_net_prize = value;
      }
    }
    public decimal PriceReturn
    {
      get
      {
        return m_price_return;
      }
      set
      {
        m_price_return = value;
      }
    }
    public TerminalDraw.StatusTerminalDraw Status
    {
      get
      {
        return m_status;
      }
      set
      {
        m_status = value;
      }
    }
    public long OperationId
    {
      get
      {
        return m_operation_id;
      }
      set
      {
        m_operation_id = value;
      }
    }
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
    public long GameType
    {
      get
      {
        return m_game_type;
      }
      set
      {
        m_game_type = value;
      }
    }
    /// <summary>
    /// Computed on each read and never stored: AmountTotalCashIn less AmountReBet and AmountNrBet,
    /// with AmountPointsBet not taken off. Example: cash-in 100, AmountReBet 30, AmountNrBet 20
    /// gives 100 - (30 + 20) = 50. If the two bets exceed the cash-in, the result is negative.
    /// </summary>
    public decimal MinimumPrize
    {
      get
      {
        return AmountTotalCashIn - (AmountReBet + AmountNrBet);
      }
    }
    public Buffet Buffet { get; set; }

    long m_tdr_id;
    decimal m_amount_total_cash_in;
    decimal m_amount_re_bet;
    decimal m_amount_nr_bet;
    decimal m_base_prize;
    decimal m_net_prize;
    decimal m_pyramid_prize;
    decimal m_draw_price;
    decimal m_price_return;
    decimal m_total_prize;
    decimal m_amount_points_bet;
    long m_account_promo_id;
    TerminalDraw.StatusTerminalDraw m_status;
    long m_operation_id;
    long m_game_id;
    long m_game_type;

    public TerminalDrawRechargeEntity()
    {

    }
  }

  /// <summary>
  /// Collects prize plan details, one per AddPrizePlan call, in call order.
  /// </summary>
  public class TerminalDrawPrizePlanGames
  {
    public List<TerminalDrawPrizePlanDetail> Games
    {
      get { return m_games; }
      set { m_games = value; }
    }

    public TerminalDrawPrizePlanGames()
    {
      m_games = new List<TerminalDrawPrizePlanDetail>();
    }

    /// <summary>
    /// Copies each field of PrizePlanData into a new TerminalDrawPrizePlanDetail and appends it.
    /// Nothing is checked, so two calls with the same GameId leave two entries.
    /// </summary>
    public void AddPrizePlan(PrizePlanData InputPrizePlanData)
    {
      TerminalDrawPrizePlanDetail _game = new TerminalDrawPrizePlanDetail();

      _game.GameId = InputPrizePlanData.GameId;
      _game.GameType = InputPrizePlanData.GameType;
      _game.TerminalGameUrl = InputPrizePlanData.TerminalGameUrl;
      _game.TerminalGameName = InputPrizePlanData.TerminalGameName;
      _game.ResultWinnerScreenMessageLine0 = InputPrizePlanData.ResultWinnerScreenMessageLine0;
      _game.ResultWinnerScreenMessageLine1 = InputPrizePlanData.ResultWinnerScreenMessageLine1;
      _game.ResultWinnerScreenMessageLine2 = InputPrizePlanData.ResultWinnerScreenMessageLine2;
      _game.ResultWinnerScreenMessageLine3 = InputPrizePlanData.ResultWinnerScreenMessageLine3;
      _game.ResultLooserScreenMessageLine0 = InputPrizePlanData.ResultLooserScreenMessageLine0;
      _game.ResultLooserScreenMessageLine1 = InputPrizePlanData.ResultLooserScreenMessageLine1;
      _game.ResultLooserScreenMessageLine2 = InputPrizePlanData.ResultLooserScreenMessageLine2;
      _game.ResultLooserScreenMessageLine3 = InputPrizePlanData.ResultLooserScreenMessageLine3;
      _game.IsWinner = InputPrizePlanData.IsWinner;
      _game.AmountRePlayedDraw = InputPrizePlanData.AmountRePlayedDraw;
      _game.AmountRePlayedWon = InputPrizePlanData.AmountRePlayedWon;
      _game.AmountNrPlayedDraw = InputPrizePlanData.AmountNrPlayedDraw;
      _game.AmountNrPlayedWon = InputPrizePlanData.AmountNrPlayedWon;
      _game.AmountPointsPlayedDraw = InputPrizePlanData.AmountPointsPlayedDraw;
      _game.AmountPointsPlayedWon = InputPrizePlanData.AmountPointsPlayedWon;
      _game.TerminalGameTimeOut = InputPrizePlanData.TerminalGameTimeOut;
      _game.AmountTotalBalance = InputPrizePlanData.AmountTotalBalance;
      _game.PlaySessionId = InputPrizePlanData.PlaySessionId;
      _game.Forced = InputPrizePlanData.Forced;

      Games.Add(_game);
    }
    private List<TerminalDrawPrizePlanDetail> m_games;
  }
}
