/*
 * Keeps the gaming tables of the selected bank current by reading them on a background thread and
 * raising an event with a sequence number. `Init` starts that thread. The loop waits on a static
 * `AutoResetEvent` for up to two seconds, so `ForceRefresh` can wake it early. Changing `BankId`
 * clears the stored tables. A null bank or `PauseThread` makes the loop skip reading. The stored
 * dictionary and the sequence counter are guarded by `lock(this)`, which is held during both the
 * read and the event invocation.
 */
using System;

namespace WELVOLIA.Common
{
  public class PlayerTracking_InterfaceRefresh
  {
    public const int GAMING_TABLE_READ_TIMEOUT = 10 * 1000;  // 10 segs
    public const int GAMING_TABLE_READ_TIME = 2 * 1000;  // 2 segs
    /// <summary>
    /// This event is static, so it is shared by every instance. It starts signaled, so the first
    /// wait returns at once.
    /// </summary>
    private static System.Threading.AutoResetEvent m_ev_gaming_table_changed = new System.Threading.AutoResetEvent(true);

    private Nullable<int> m_bank_id;
    private bool m_pause_thread;
    private System.Collections.Generic.Dictionary<int, GamingTable> m_gaming_tables;
    #region Properties

    public System.Collections.Generic.Dictionary<int, GamingTable> GamingTablesInterface
    {
      get
      {
        lock (this)
        {
          return this.m_gaming_tables;
        }
      }
      set
      {
        lock (this)
        {
          this.m_gaming_tables = value;
        }
      }
    }

    public Nullable<int> BankId
    {
      get
      {
        return m_bank_id;
      }
      set
      {
        if (m_bank_id != value)
        {
          // Any change of bank, including to null, sets the tables to null. Readers then see null
          // until the next successful read.
          GamingTablesInterface = null;
        }

        m_bank_id = value;
      }
    }

    public bool PauseThread
    {
      get
      {
        return m_pause_thread;
      }
      set
      {
        m_pause_thread = value;
      }
    }

    #endregion

    /// <summary>
    /// Each call starts a separate thread, and that thread never ends.
    /// </summary>
    public void Init()
    {
      // Initialize control updater thread
      System.Threading.Thread _thread = new System.Threading.Thread(PlayerTracking_RefreshGamingTableThread);
      _thread.Name = "PlayerTracking_RefreshGamingTableThread";
      _thread.IsBackground = true;
      _thread.Start();
    }

    public delegate void GamingTablesValuesChanged(long ThreadTimestamp, System.Collections.Generic.Dictionary<int, GamingTable> GamingTables);
    /// <summary>
    /// ControlValuesChanged Event
    /// </summary>
    public event GamingTablesValuesChanged GamingTablesValuesChangedEvent;

    //------------------------------------------------------------------------------
    // PURPOSE : Reads the gaming tables of the current bank to refresh the view
    //
    //  PARAMS :
    //      - INPUT :
    //
    //      - OUTPUT :
    //
    // RETURNS :

    private long m_internal_sequence;
    /// <summary>
    /// Exceptions are logged and the loop carries on, so one failed read does not stop later
    /// refreshes.
    /// </summary>
    public void PlayerTracking_RefreshGamingTableThread()
    {
      while (true)
      {
        Boolean _must_inform_event;
        System.Collections.Generic.Dictionary<int, GamingTable> _gaming_tables;

        try
        {
          _must_inform_event = false;
          _gaming_tables = null;

          // The wait's return value is ignored, so a timeout and a forced wake-up both lead to a
          // read.
          m_ev_gaming_table_changed.WaitOne(GAMING_TABLE_READ_TIME, false);

          // `continue` goes straight back to the wait, so the tables and the sequence stay
          // unchanged.
          if (m_bank_id == null || PauseThread)
          {
            continue;
          }

          // `lock(this)` is reentrant, so the property setter used inside can take the lock again.
          // Event handlers run on this background thread while the lock is still held.
          lock (this)
          {
            // Only a successful read increments the sequence and replaces the tables. A failed
            // read keeps the previous dictionary.
            if (GamingTableBusinessLogic.ReadTables((long)m_bank_id.Value, out _gaming_tables))
            {
              _must_inform_event = true;
            }

            if (_must_inform_event)
            {
              m_internal_sequence++;
              GamingTablesInterface = _gaming_tables;
              if (GamingTablesValuesChangedEvent != null)
              {
                GamingTablesValuesChangedEvent.Invoke(m_internal_sequence, GamingTablesInterface);
              }
            }
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }
    }

    /// <summary>
    /// Returns the number the next successful refresh will carry. For example, if the counter is 4,
    /// this returns 5, and the read it triggers raises the event with 5 if it succeeds.
    /// </summary>
    public long ForceRefresh()
    {
      long _current_sequence;

      lock (this)
      {
        _current_sequence = m_internal_sequence + 1;
        m_ev_gaming_table_changed.Set();
      }

      return _current_sequence;
    }

  }
}
