/*
 * Holds in-memory state for gaming tables as plain data objects, with one derived speed value as
 * the only computed member. LinkedGamingTable pairs a table and its type with a cashier session
 * and a gaming table session. Its UnknownSession factory fills those ids with -1 when no link is
 * known. GamingTable gathers a table's identity, bet limits, seats, cashier session totals, speed
 * settings and play counters. Callers fill and read its settable members in no required order, and
 * CurrentSpeed is worked out from SelectedSpeed and TableSpeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common
{
  public class LinkedGamingTable
  {
    public Int32 TypeId;
    public String TypeName;
    public Int32 TableId;
    public String TableName;
    public Int64 CashierSession;
    public Int64 GamingTableSession;

    /// <summary>
    /// Returns a link whose four ids are all -1, so callers can test any id against -1 rather than
    /// null; TypeName and TableName stay null because the initializer leaves them unset.
    /// </summary>
    public static LinkedGamingTable UnknownSession()
    {
      return new LinkedGamingTable()
      {
        TableId = -1,
        TypeId = -1,
        GamingTableSession = -1,
        CashierSession = -1
      };
    }
  }

  public class GamingTable
  {
    private Int32 m_gaming_table_id;

    public Int32 GamingTableId
    {
      get { return m_gaming_table_id; }
      set { m_gaming_table_id = value; }
    }

    private String m_gaming_table_name;

    public String GamingTableName
    {
      get { return m_gaming_table_name; }
      set { m_gaming_table_name = value; }
    }

    private Int32 m_gaming_table_type;

    public Int32 GamingTableType
    {
      get { return m_gaming_table_type; }
      set { m_gaming_table_type = value; }
    }

    private Int32 m_user_id;

    public Int32 UserId
    {
      get { return m_user_id; }
      set { m_user_id = value; }
    }

    private Int32 m_current_speed;

    /// <summary>
    /// The getter works its value out from SelectedSpeed and TableSpeeds rather than reading the
    /// field that the setter assigns.
    /// </summary>
    public Int32 CurrentSpeed
    {
      get
      {
        // NotSet yields 0 without touching TableSpeeds, so a table with no selected speed reads as
        // speed 0 even while TableSpeeds is still null.
        if (m_selected_speed == GTPlayerTrackingSpeed.NotSet)
        {
          return 0;
        }

        // Any other speed is looked up in TableSpeeds: if it maps the selected speed to 60,
        // CurrentSpeed returns 60; a speed missing from the dictionary throws
        // KeyNotFoundException, and a null dictionary throws NullReferenceException.
        return m_table_speeds[m_selected_speed];
      }

      set { m_current_speed = value; }
    }

    private GTPlayerTrackingSpeed m_selected_speed;

    public GTPlayerTrackingSpeed SelectedSpeed
    {
      get
      {
        return m_selected_speed;
      }
      set
      {
        m_selected_speed = value;
      }
    }

    /// <summary>
    /// Maps each tracking speed to its numeric value; CurrentSpeed uses it as its lookup table.
    /// </summary>
    private Dictionary<GTPlayerTrackingSpeed, Int32> m_table_speeds;

    public Dictionary<GTPlayerTrackingSpeed, Int32> TableSpeeds
    {
      get
      {
        return m_table_speeds;
      }
      set
      {
        m_table_speeds = value;
      }
    }

    private Currency m_bet_min;

    public Currency BetMin
    {
      get { return m_bet_min; }
      set { m_bet_min = value; }
    }

    private Currency m_bet_max;

    public Currency BetMax
    {
      get { return m_bet_max; }
      set { m_bet_max = value; }
    }

    /// <summary>
    /// Seats keyed by a 64-bit id; the class never creates this dictionary, so it stays null until
    /// a caller assigns one.
    /// </summary>
    private Dictionary<Int64, Seat> m_seats;

    public Dictionary<Int64, Seat> Seats
    {
      get { return m_seats; }
      set { m_seats = value; }
    }

    private GamingTablesSessions m_gaming_table_session;

    public GamingTablesSessions GamingTableSession
    {
      get { return m_gaming_table_session; }
      set { m_gaming_table_session = value; }
    }

    private Boolean m_gaming_table_paused;

    public Boolean GamingTablePaused
    {
      get { return m_gaming_table_paused; }
      set { m_gaming_table_paused = value; }
    }

    /// <summary>
    /// Null by default, meaning no cashier id has been assigned; the nullable type keeps that case
    /// apart from an id of 0.
    /// </summary>
    private Int32? m_cashier_id = null;

    public Int32? CashierId
    {
      get { return m_cashier_id; }
      set { m_cashier_id = value; }
    }

    private Int64 m_sequence;

    public Int64 Sequence
    {
      get { return m_sequence; }
      set { m_sequence = value; }
    }

    private Int32 m_table_idle_plays;

    public Int32 TableIdlePlays
    {
      get
      {
        return m_table_idle_plays;
      }
      set
      {
        m_table_idle_plays = value;
      }
    }

    private Currency m_cashier_session_drop;

    public Currency CashierSessionDrop
    {
      get { return m_cashier_session_drop; }
      set { m_cashier_session_drop = value; }
    }

    private System.Data.DataTable m_cashier_session_movements;

    public System.Data.DataTable CashierSessionMovements
    {
      get { return m_cashier_session_movements; }
      set { m_cashier_session_movements = value; }
    }

    private System.Data.DataTable m_cashier_session_summary;

    public System.Data.DataTable CashierSessionSummary
    {
      get { return m_cashier_session_summary; }
      set { m_cashier_session_summary = value; }
    }


    private System.DateTime m_cashier_session_opening;

    public System.DateTime CashierSessionOpening
    {
      get { return m_cashier_session_opening; }
      set { m_cashier_session_opening = value; }
    }

    private Boolean m_is_integrated;

    public Boolean IsIntegrated
    {
      get { return m_is_integrated; }
      set { m_is_integrated = value; }
    }

    private Decimal m_theoric_hold;

    public Decimal TheoricHold
    {
      get { return m_theoric_hold; }
      set { m_theoric_hold = value; }
    }

    /// <summary>
    /// Accepted currencies keyed by ISO code, each entry carrying its display order and its minimum
    /// and maximum bet, in the form TableLimitsDictionary builds from the table's accepted
    /// currencies.
    /// </summary>
    private TableLimitsDictionary m_table_acepted_iso_codes;

    public TableLimitsDictionary TableAceptedIsoCode
    {
      get { return m_table_acepted_iso_codes; }
      set { m_table_acepted_iso_codes = value; }
    }

    private Currency m_validated_dealer_copy_amount;

    public Currency ValidatedDealerCopyAmount
    {
      get { return m_validated_dealer_copy_amount; }
      set { m_validated_dealer_copy_amount = value; }
    }

    private Int64 m_plays;

    public Int64 Plays
    {
      get { return m_plays; }
      set { m_plays = value; }
    }

    private Int32 m_plays_to_auto_pause;

    public Int32 PlaysToAutoPause
    {
      get { return m_plays_to_auto_pause; }
      set { m_plays_to_auto_pause = value; }
    }

    private Int32 m_plays_to_auto_excluded;

    public Int32 PlaysToAutoExcluded
    {
      get { return m_plays_to_auto_excluded; }
      set { m_plays_to_auto_excluded = value; }
    }

    private Int32 m_max_players_allowed;

    public Int32 MaxPlayersAllowed
    {
      get { return m_max_players_allowed; }
      set { m_max_players_allowed = value; }
    }
  }
}
