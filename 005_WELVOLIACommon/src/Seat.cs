/*
 * Describes one seat at a gaming table: the table and table session it belongs to, the account
 * seated there with its holder data, the virtual terminal it maps to, its enabled state and the
 * play session in progress. Init clears the player-related fields so the seat can take a new
 * player. It leaves the seat's identity, terminal, position and enabled data as they are.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  public class Seat
  {
    private Int64 m_seat_id;

    public Int64 SeatId
    {
      get { return m_seat_id; }
      set { m_seat_id = value; }
    }

    private Int32 m_gaming_table_id;

    public Int32 GamingTableId
    {
      get { return m_gaming_table_id; }
      set { m_gaming_table_id = value; }
    }

    private Int64 m_gaming_table_session_id;

    public Int64 GamingTableSessionId
    {
      get { return m_gaming_table_session_id; }
      set { m_gaming_table_session_id = value; }
    }

    private Int64 m_account_id;

    public Int64 AccountId
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    private Int32 m_holder_level;

    public Int32 HolderLevel
    {
      get { return m_holder_level; }
      set { m_holder_level = value; }
    }

    private Int32 m_holder_gender;

    public Int32 HolderGender
    {
      get { return m_holder_gender; }
      set { m_holder_gender = value; }
    }

    private String m_holder_name;

    public String HolderName
    {
      get { return m_holder_name; }
      set { m_holder_name = value; }
    }
    private String m_first_name;

    public String FirstName
    {
      get { return m_first_name; }
      set { m_first_name = value; }
    }

    private Points m_points;

    public Points Points
    {
      get { return m_points; }
      set { m_points = value; }
    }
    /// <summary>
    /// Starts as Unknown, the same value Init writes back when it clears the seat.
    /// </summary>
    private GTPlayerType m_player_type = GTPlayerType.Unknown;

    public GTPlayerType PlayerType
    {
      get { return m_player_type; }
      set { m_player_type = value; }
    }
    private String m_track_data;

    public String TrackData
    {
      get { return m_track_data; }
      set { m_track_data = value; }
    }
    private Int32 m_virtual_terminal_id;

    public Int32 VirtualTerminalId
    {
      get { return m_virtual_terminal_id; }
      set { m_virtual_terminal_id = value; }
    }
    private String m_virtual_terminal_name;

    public String VirtualTerminalName
    {
      get { return m_virtual_terminal_name; }
      set { m_virtual_terminal_name = value; }
    }
    private Boolean m_enabled;

    public Boolean Enabled
    {
      get { return m_enabled; }
      set { m_enabled = value; }
    }

    private DateTime? m_enabled_date;

    public DateTime? EnabledDate
    {
      get { return m_enabled_date; }
      set { m_enabled_date = value; }
    }

    private DateTime? m_disabled_date;

    public DateTime? DisabledDate
    {
      get { return m_disabled_date; }
      set { m_disabled_date = value; }
    }

    private TablePlaySession m_play_session;

    public TablePlaySession PlaySession
    {
      get { return m_play_session; }
      set { m_play_session = value; }
    }

    private Boolean m_has_pending_changes;

    public Boolean HasPendingChanges
    {
      get { return m_has_pending_changes; }
      set { m_has_pending_changes = value; }
    }

    /// <summary>
    /// Null by default, so a seat with no assigned position stays distinct from position 0.
    /// </summary>
    private Int32? m_seat_position = null;

    public Int32? SeatPosition
    {
      get { return m_seat_position; }
      set { m_seat_position = value; }
    }

    private Decimal m_theoric_hold;

    public Decimal TheoricHold
    {
      get { return m_theoric_hold; }
      set { m_theoric_hold = value; }
    }

    private Int32 m_counter_update_bet;

    public Int32 CounterUpdateBet
    {
      get { return m_counter_update_bet; }
      set { m_counter_update_bet = value; }
    }

    /// <summary>
    /// Inicializa la clase seat 
    /// </summary>
    /// <returns></returns>
    public Boolean Init()
    {
      // Resets only the player fields; SeatId, GamingTableId, GamingTableSessionId, the terminal
      // fields, Enabled and its dates, HasPendingChanges, SeatPosition and CounterUpdateBet keep
      // their current values.
      try
      {
        PlayerType = GTPlayerType.Unknown;
        AccountId = 0;
        HolderGender = 0;
        HolderLevel = 0;
        HolderName = "";
        FirstName = "";
        Points = 0;
        TrackData = "";
        // Replaces the play session with a new TablePlaySession instead of clearing the old one,
        // so any caller still holding the previous object keeps its data.
        PlaySession = new TablePlaySession();
        TheoricHold = 0;

        return true;
      }
      catch (Exception _ex)
      {
        // An exception is logged and turned into a false result instead of propagating, so callers
        // must check the return value; fields assigned before the failure stay reset.
        Log.Exception(_ex);
      }
      return false;
    }
  }
}
