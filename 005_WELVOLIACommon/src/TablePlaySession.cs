/*
 * Carries the state of one player's session at a gaming table: where it is played, bet totals and
 * extremes, chip movements, skill and speed, awarded points, status and sequence. Walk, ActualWalk
 * and GameTime work out time values from Started, the accumulated walk seconds and Started_walk,
 * measured against WGDB.Now. Setting Started_walk marks a walk as in progress. While it is set,
 * the walk getters keep growing and GameTime stops growing. IsInAutoPause combines Status with
 * AutoAction.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  public class TablePlaySession
  {
    private Int64 m_play_session_id;
    private Int64 m_account_id;
    private Int32 m_gaming_table_id;
    private Int64 m_seat_id;
    private Int32 m_terminal_id;
    private DateTime m_started;
    private Int64 m_plays_count;
    private Currency m_played_amount;
    private Currency m_played_min;
    private Currency m_played_max;
    private Currency m_played_avg;
    private Currency m_net_win;
    private GTPlaySessionPlayerSkill m_player_skill;
    private GTPlayerTrackingSpeed m_player_speed;
    private Points m_awarded_points;
    private Points m_awarded_points_calculated;
    /// <summary>
    /// Seconds from finished walks; the Walk getter adds any walk still in progress on top of this
    /// value.
    /// </summary>
    private Int64 m_walk;
    /// <summary>
    /// Start of the walk in progress, or null when no walk is running.
    /// </summary>
    private DateTime? m_started_walk;
    private Int64 m_sequence;
    private Int32 m_current_table_speed;
    public enum GT_REGISTER_MODE
    {
      UNKOWN = 0,
      BY_TOTAL = 1,
      BY_AVERAGE = 2,
    };
    /// <summary>
    /// A new instance starts with UNKOWN, because that is the enum's zero value.
    /// </summary>
    private GT_REGISTER_MODE m_register_mode;

    private Currency m_current_bet;
    private Currency m_total_sell_chips;
    private Currency m_chips_out;
    private Currency m_chips_in;
    private DateTime? m_updated;
    private DateTime? m_updated_played_current;
    private Currency m_last_played_amount;
    private Int64 m_last_plays_count;
    private String m_player_iso_code;

    private Int64 m_plays;
    private GTPlaySessionStatus m_status;

    private Boolean m_auto_action;
    private Int64 m_initial_play_table;

    public Int64 PlaySessionId
    {
      get { return m_play_session_id; }
      set { m_play_session_id = value; }
    }

    public Int64 AccountId
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    public Int32 GamingTableId
    {
      get { return m_gaming_table_id; }
      set { m_gaming_table_id = value; }
    }

    public Int64 SeatId
    {
      get { return m_seat_id; }
      set { m_seat_id = value; }
    }

    public Int32 TerminalId
    {
      get { return m_terminal_id; }
      set { m_terminal_id = value; }
    }

    public DateTime Started
    {
      get { return m_started; }
      set { m_started = value; }
    }

    public Int64 InitialPlayInTable
    {
      get { return m_initial_play_table; }
      set { m_initial_play_table = value; }
    }

    public Int64 PlaysCount
    {
      get { return m_plays_count; }
      set { m_plays_count = value; }
    }

    public Currency PlayedAmount
    {
      get { return m_played_amount; }
      set { m_played_amount = value; }
    }

    public Currency PlayedMin
    {
      get { return m_played_min; }
      set { m_played_min = value; }
    }

    public Currency PlayedMax
    {
      get { return m_played_max; }
      set { m_played_max = value; }
    }

    public Currency PlayedAvg
    {
      get { return m_played_avg; }
      set { m_played_avg = value; }
    }

    public Currency NetWin
    {
      get { return m_net_win; }
      set { m_net_win = value; }
    }

    public GTPlaySessionPlayerSkill PlayerSkill
    {
      get { return m_player_skill; }
      set { m_player_skill = value; }
    }

    public GTPlayerTrackingSpeed PlayerSpeed
    {
      get { return m_player_speed; }
      set { m_player_speed = value; }
    }

    public Points AwardedPoints
    {
      get { return m_awarded_points; }
      set { m_awarded_points = value; }
    }

    public Points AwardedPointsCalculated
    {
      get { return m_awarded_points_calculated; }
      set { m_awarded_points_calculated = value; }
    }

    public Int64 Walk
    {
      get
      {
        TimeSpan _walk;

        // The stored seconds pass through an Int32 cast, so the accumulated total must fit in
        // Int32 to reach the TimeSpan unchanged.
        _walk = new TimeSpan(0, 0, (int)m_walk);

        if (m_started_walk != null)
        {
          // With a walk running, the time since it began is added: 120 stored seconds and a walk
          // begun 30 seconds ago give 150. Writing this result back while Started_walk is still
          // set would therefore count the running part twice on the next read.
          _walk += WGDB.Now - (DateTime)m_started_walk;
        }

        return (long)_walk.TotalSeconds;
      }

      set { m_walk = value; }
    }

    /// <summary>
    /// Seconds of the walk in progress only, ignoring the accumulated total; 0 when no walk is
    /// running.
    /// </summary>
    public Int64 ActualWalk
    {
      get
      {
        TimeSpan _walk;

        _walk = new TimeSpan(0, 0, 0);

        if (m_started_walk != null)
        {
          _walk = WGDB.Now - (DateTime)m_started_walk;
        }

        return (long)_walk.TotalSeconds;
      }
    }


    public DateTime? Started_walk
    {
      get { return m_started_walk; }
      set { m_started_walk = value; }
    }

    public double GameTime
    {
      get
      {
        TimeSpan _walk;
        Int32 _walk_acumulated_seconds;

        // get accumulated walk
        _walk_acumulated_seconds = (int)m_walk;

        // if a walk is in progress, count only up to its start
        if (m_started_walk != null)
        {
          // Game time is session length minus walk time, and a running walk stops the clock at its
          // start: a session begun 1800 seconds ago with 300 stored walk seconds and a walk begun
          // 600 seconds ago gives (1800 - 600) - 300 = 900.
          _walk = (DateTime)m_started_walk - m_started - new TimeSpan(0, 0, _walk_acumulated_seconds);
        }
        else
        {
          // With no walk running, the span runs up to now: the same session gives 1800 - 300 =
          // 1500 seconds, and the result goes negative if the stored walk exceeds the elapsed
          // time.
          _walk = WGDB.Now - m_started - new TimeSpan(0, 0, _walk_acumulated_seconds);
        }

        return _walk.TotalSeconds;
      }
    }

    public long Sequence
    {
      get { return m_sequence; }
      set { m_sequence = value; }
    }

    public Int32 CurrentTableSpeed
    {
      get { return m_current_table_speed; }
      set { m_current_table_speed = value; }
    }


    public GT_REGISTER_MODE RegisterMode
    {
      get
      {
        return m_register_mode;
      }
      set
      {
        m_register_mode = value;
      }
    }

    public Currency CurrentBet
    {
      get
      {
        return m_current_bet;
      }
      set
      {
        m_current_bet = value;
      }
    }

    public Currency TotalSellChips
    {
      get
      {
        return m_total_sell_chips;
      }
      set
      {
        m_total_sell_chips = value;
      }
    }

    public Currency ChipsOut
    {
      get
      {
        return m_chips_out;
      }
      set
      {
        m_chips_out = value;
      }
    }

    public Currency ChipsIn
    {
      get
      {
        return m_chips_in;
      }
      set
      {
        m_chips_in = value;
      }
    }

    public DateTime? Updated
    {
      get { return m_updated; }
      set { m_updated = value; }
    }

    public DateTime? UpdatedPlayedCurrent
    {
      get { return m_updated_played_current; }
      set { m_updated_played_current = value; }
    }

    public Currency LastPlayedAmount
    {
      get { return m_last_played_amount; }
      set { m_last_played_amount = value; }
    }

    public Int64 LastPlaysCount
    {
      get { return m_last_plays_count; }
      set { m_last_plays_count = value; }
    }

    public String PlayerIsoCode
    {
      get { return m_player_iso_code; }
      set { m_player_iso_code = value; }
    }

    /// <summary>
    /// Backed by its own field, separate from PlaysCount, so the two counters are set
    /// independently.
    /// </summary>
    public Int64 TablePlays
    {
      get { return m_plays; }
      set { m_plays = value; }
    }

    public GTPlaySessionStatus Status
    {
      get { return m_status; }
      set { m_status = value; }
    }

    public Boolean AutoAction
    {
      get { return m_auto_action; }
      set { m_auto_action = value; }
    }

    public Boolean IsInAutoPause
    {
      get
      {
        // True only for an Away session whose AutoAction flag is set; an Away session with
        // AutoAction false reads false.
        return Status == GTPlaySessionStatus.Away
               && AutoAction;
      }
    }
  }
}
