using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// In-memory model of a gaming table: identity, bet limits, seats keyed by seat id, speeds,
  /// sessions and player tracking settings. It holds state only and does no database work itself.
  /// </summary>
  public class GamingTable
  {
    #region Attributes

    private Int32 m_gaming_table_id;
    private String m_gaming_table_name;
    private Int32 m_gaming_table_type;
    private Int32 m_user_id;
    private Int32 m_dealer_id;
    private Currency m_bet_min;
    private Currency m_bet_max;

    private Dictionary<Int64, Seat> m_seats;
    private Int32 m_current_speed;
    private GTPlayerTrackingSpeed m_selected_speed;
    private Dictionary<GTPlayerTrackingSpeed, Int32> m_table_speeds;

    private GamingTablesSessions m_gaming_table_session;
    private GamingTablesDealerSessions m_gaming_table_dealer_session;
    private bool m_gaming_table_paused;
    private Int32? m_cashier_id;
    private Int64 m_sequence;

    private Int32 m_table_idle_plays;

    private DataTable m_cashier_session_movements;
    private DataTable m_cashier_session_summary;
    private DataTable m_cashier_session_drop_summary;
    private Currency m_cashier_session_drop;
    private DateTime m_cashier_session_opening;
    private Boolean m_is_integrated;
    private Decimal m_theoric_hold;
    private TableLimitsDictionary m_table_acepted_iso_codes;

    private Currency m_validated_dealer_copy_amount;

    private Int32 m_plays_to_auto_pause;
    private Int32 m_plays_to_auto_excluded;
    private Int64 m_plays; // TablePlays in DB
    private Int32 m_max_players_allowed;
    private String m_gaming_table_code;
    private Boolean m_player_must_enter_in_pause_mode;
    private Boolean m_player_needs_buy_or_chips_in;

    #endregion

    #region Properties

    /// <summary>
    /// Gaming Table Identifier. Integer Constant
    /// </summary>
    public Int32 GamingTableId
    {
      get { return m_gaming_table_id; }
      set { m_gaming_table_id = value; }
    }

    /// <summary>
    /// Gaming Table Name. String Variable
    /// </summary>
    public String GamingTableName
    {
      get { return m_gaming_table_name; }
      set { m_gaming_table_name = value; }
    }

    /// <summary>
    /// Gaming Table Code. String Variable
    /// </summary>
    public String GamingTableCode
    {
      get { return m_gaming_table_code; }
      set { m_gaming_table_code = value; }
    }

    /// <summary>
    /// Gaming Table type. Int32 
    /// </summary>
    public Int32 GamingTableType
    {
      get { return m_gaming_table_type; }
      set { m_gaming_table_type = value; }
    }

    /// <summary>
    /// Gaming Table User Id Int32 
    /// </summary>
    public Int32 UserId
    {
      get { return m_user_id; }
      set { m_user_id = value; }
    }

    /// <summary>
    /// Gaming Table Dealer Id, person assigned to this table
    /// </summary>
    public Int32 DealerId
    {
      get { return m_dealer_id; }
      set { m_dealer_id = value; }
    }

    /// <summary>
    /// Gaming Table current speed. Integer Variable
    /// </summary>
    public Int32 CurrentSpeed
    {
      get
      {
        // The stored m_current_speed is never read back. The value comes from the speed table for
        // the selected speed, so when SelectedSpeed is not Unknown, TableSpeeds must already hold
        // an entry for it or the lookup throws.
        if (m_selected_speed == GTPlayerTrackingSpeed.Unknown)
          return 0;
        else
          return this.m_table_speeds[m_selected_speed];
      }
      // Assigning here has no effect on what the getter returns.
      set { m_current_speed = value; }
    }

    /// <summary>
    /// Gaming Table Selected Speed. GTPlayerTrackingSpeed (Enum) Variable
    /// Value Unknown (0) is used for an undefined value
    /// </summary>
    public GTPlayerTrackingSpeed SelectedSpeed
    {
      get { return this.m_selected_speed; }
      set { this.m_selected_speed = value; }
    }

    /// <summary>
    /// Gaming Table Speeds. Dictionary <GTPlayerTrackingSpeed, Int32> Variable
    /// GTPlayerTrackingSpeed , enum, is a constant with value (1,2,3)=(slow, normal, fast)
    /// </summary>
    public Dictionary<GTPlayerTrackingSpeed, Int32> TableSpeeds
    {
      // Keys are the tracking speeds and values are the configured speed for each one;
      // CurrentSpeed reads from this map.
      get { return m_table_speeds; }
      set { m_table_speeds = value; }
    }

    /// <summary>
    /// Gaming Table Betting Minimum. Currency variable
    /// </summary>
    public Currency BetMin
    {
      get { return m_bet_min; }
      set { m_bet_min = value; }
    }

    /// <summary>
    /// Gaming Table Betting Maximum. Currency Variable
    /// </summary>
    public Currency BetMax
    {
      get { return m_bet_max; }
      set { m_bet_max = value; }
    }

    /// <summary>
    /// Gaming Table Seats. Dictionary<Int64, Seat> variable
    /// </summary>
    public Dictionary<Int64, Seat> Seats
    {
      // Keyed by seat id; GamingTableLight adds seats here lazily while reading rows.
      get { return m_seats; }
      set { m_seats = value; }
    }

    /// <summary>
    /// Gaming Table Session. GamingTablesSessions Variable
    /// </summary>
    public GamingTablesSessions GamingTableSession
    {
      get { return m_gaming_table_session; }
      set { m_gaming_table_session = value; }
    } 
    
    /// <summary>
    /// Gaming Table Dealer Session. GamingTablesDealerSessions Variable
    /// </summary>
    public GamingTablesDealerSessions GamingTableDealerSession
    {
      get { return m_gaming_table_dealer_session; }
      set { m_gaming_table_dealer_session = value; }
    }

    /// <summary>
    /// Gaming Table paused or active state. Boolean Variable
    /// </summary>
    public Boolean GamingTablePaused
    {
      get { return m_gaming_table_paused; }
      set { m_gaming_table_paused = value; }
    }

    /// <summary>
    /// Gaming Table Session: Cashier identifier. integer variable
    /// </summary>
    public Int32? CashierId
    {
      get { return m_cashier_id; }
      set { m_cashier_id = value; }
    }

    /// <summary>
    /// Gaming Table Sequence. Integer constant
    /// </summary>
    public Int64 Sequence
    {
      get { return m_sequence; }
      set { m_sequence = value; }
    }

    /// <summary>
    /// Gaming Table Idle Plays. Idle plays to show a marker on the interface of the gaming table player tracking
    /// </summary>
    public Int32 TableIdlePlays
    {
      get { return m_table_idle_plays; }
      set { m_table_idle_plays = value; }
    }

    public Currency CashierSessionDrop
    {
      get { return m_cashier_session_drop; }
      set { m_cashier_session_drop = value; }
    }

    /// <summary>
    /// Gaming Table relate to Cashier Session Movements
    /// </summary>
    public DataTable CashierSessionMovements
    {
      get { return m_cashier_session_movements; }
      set { m_cashier_session_movements = value; }
    }

    /// <summary>
    /// Gaming Table relate to Cashier Session Sumary on open/close cash
    /// </summary>
    public DataTable CashierSessionSummary
    {
      get { return m_cashier_session_summary; }
      set { m_cashier_session_summary = value; }
    }

    /// <summary>
    /// Gaming Table relate to Cashier Session Drop information of summary
    /// </summary>
    public DataTable CashierSessionDropSummary
    {
      get { return m_cashier_session_drop_summary; }
      set { m_cashier_session_drop_summary = value; }
    }

    /// <summary>
    /// Gaming Table relate to Cashier Session Date Opening
    /// </summary>
    public DateTime CashierSessionOpening
    {
      get { return m_cashier_session_opening; }
      set { m_cashier_session_opening = value; }
    }


    /// <summary>
    /// Boolean Variable integrated with site or center
    /// </summary>
    public Boolean IsIntegrated
    {
      get { return m_is_integrated; }
      set { m_is_integrated = value; }
    }

    /// <summary>
    /// Decimal
    /// </summary>
    public Decimal TheoricHold
    {
      get { return m_theoric_hold; }
      set { m_theoric_hold = value; }
    }

    /// <summary>
    /// TableAcceptedIsoCode variable is a class that contains iso codes accepted in gaming tables for Chips Purchase and Chips Sale
    /// </summary>
    public TableLimitsDictionary TableAceptedIsoCode
    {
      get { return m_table_acepted_iso_codes; }
      set { m_table_acepted_iso_codes = value; }
    }
    
    /// <summary>
    /// Validated dealer copy amount.
    /// </summary>
    public Currency ValidatedDealerCopyAmount
    {
      get { return m_validated_dealer_copy_amount; }
      set { m_validated_dealer_copy_amount = value; }
    }

    /// <summary>
    /// Plays all Seats for this gaming table
    /// </summary>
    public Int64 Plays
    {
      // Total plays across all seats of the table, loaded from the table's play counter.
      get { return m_plays;  }
      set { m_plays = value; }
    }

        /// <summary>
        /// Plays to activate auto pasue
        /// </summary>
        public Int32 PlaysToAutoPause
        {
            get { return m_plays_to_auto_pause; }
            set { m_plays_to_auto_pause = value; }
        }

        /// <summary>
        /// Plays to activate auto excluded
        /// </summary>
        public Int32 PlaysToAutoExcluded
        {
            get { return m_plays_to_auto_excluded; }
            set { m_plays_to_auto_excluded = value; }
        }

    public Int32 MaxPlayersAllowed
    {
      get { return m_max_players_allowed; }
      set { m_max_players_allowed = value; }
    }

    public Boolean PlayerMustEnterInPauseMode
    {
      get { return m_player_must_enter_in_pause_mode; }
      set { m_player_must_enter_in_pause_mode = value; }
    }

    public Boolean PlaysNeedsToHaveBuyChipsIn
    {
      get { return m_player_needs_buy_or_chips_in; }
      set { m_player_needs_buy_or_chips_in = value; }
    }

    #endregion

  }//class Gaming Table
}//namespace WELVOLIA.Common
