/*
 * Records Peru external-protocol events for terminals, turning technical status changes and meter
 * changes into frames stored through PeruFramesTable inside a SQL transaction. Each insert path
 * first reads the ExternalProtocol.Enabled general parameter and does nothing when it is zero. It
 * then loads the terminal's codes with PeruTerminalInfo.Get and skips terminals that have no
 * machine registration code or MAC. The reported status bitmask for each terminal lives in
 * TERMINALS.TE_WXP_REPORTED_STATUS, together with its datetime. GetTechnicalEventFlagsToBeReported
 * reads and updates both and decides whether a technical frame is due. RepeatTerminalStatusReport
 * sends lasting conditions again for terminals whose status has not been reported for an hour.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Linq;
  using System.Text;
  using WELVOLIA.Common.PeruMCYT;

  public static class PeruEvents
  {
    /// <summary>
    /// Shortcut that sets a single event bit, in a transaction of its own.
    /// </summary>
    public static Boolean InsertTechnicalEvent(Int32 TerminalId, ENUM_TECHNICAL_EVENTS TechnicalEvent, DateTime EventDateTime)
    {
      return InsertTechnicalEvent(TerminalId, true, TechnicalEvent, EventDateTime);
    } // InsertTechnicalEvent

    /// <summary>
    /// Opens its own DB_TRX and commits only when the transactional overload returns true; on false
    /// the transaction is disposed without a commit.
    /// </summary>
    public static Boolean InsertTechnicalEvent(Int32 TerminalId, Boolean Activated, ENUM_TECHNICAL_EVENTS TechnicalEvent, DateTime EventDateTime)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (InsertTechnicalEvent(TerminalId, Activated, TechnicalEvent, EventDateTime, _db_trx.SqlTransaction))
        {
          _db_trx.Commit();

          return true;
        }
      }

      return false;
    } // InsertTechnicalEvent

    /// <summary>
    /// Sets one event bit inside the caller's transaction; committing is left to the caller.
    /// </summary>
    public static Boolean InsertTechnicalEvent(Int32 TerminalId, ENUM_TECHNICAL_EVENTS TechnicalEvent, DateTime EventDateTime, SqlTransaction SqlTrx)
    {
      return InsertTechnicalEvent(TerminalId, true, TechnicalEvent, EventDateTime, SqlTrx);
    } // InsertTechnicalEvent

    public static Boolean InsertTechnicalEvent(Int32 TerminalId, Boolean Activated, ENUM_TECHNICAL_EVENTS TechnicalEvent, DateTime EventDateTime, SqlTransaction SqlTrx)
    {
      Int64 _flags_to_set;
      Int64 _flags_to_reset;

      if (Activated)
      {
        // Turns the enum value into its bit: for PERU_TECHNICAL_EVENT_SAS_MACHINE_LOW_BATTERY (4)
        // the mask is 1 << 4 = 16. Activated puts the bit in the set mask and otherwise in the
        // reset mask, never in both.
        _flags_to_set = (int) 1 << (int) TechnicalEvent;
        _flags_to_reset = 0;
      }
      else
      {
        _flags_to_set = 0;
        _flags_to_reset = (int) 1 << (int) TechnicalEvent;
      }

      return InsertTechnicalEvent(TerminalId, _flags_to_set, _flags_to_reset, EventDateTime, SqlTrx);
    } // InsertTechnicalEvent

    /// <summary>
    /// Core path where the other technical overloads and RepeatTerminalStatusReport end. Returns
    /// true without writing anything when the protocol is disabled, the terminal lacks codes or no
    /// report is due. Returns false only when the terminal lookup, the status update or the frame
    /// save fails. It never commits.
    /// </summary>
    public static Boolean InsertTechnicalEvent(Int32 TerminalId, Int64 SetFlags, Int64 ResetFlags, DateTime EventDateTime, SqlTransaction SqlTrx)
    {
      Int32 _external_protocol_enabled;

      // A missing or non-numeric parameter counts as disabled.
      if (!Int32.TryParse(Misc.ReadGeneralParams("ExternalProtocol", "Enabled"), out _external_protocol_enabled))
        _external_protocol_enabled = 0;

      if (_external_protocol_enabled == 0)
      {
        return true;
      }

      String _site_registration_code;
      String _machine_registration_code;
      String _ebox_mac_address;
      Boolean _terminal_was_previously_reported;

      // DateTime.MinValue is taken as "no date given" and replaced by the database clock.
      if (EventDateTime == DateTime.MinValue)
      {
        EventDateTime = WGDB.Now;
      }

      // Remove Milliseconds (because we store datetime for frames without them...)
      EventDateTime = EventDateTime.AddMilliseconds(-EventDateTime.Millisecond);

      // Failing to load the terminal is logged as an error, unlike empty codes, which are skipped
      // quietly below.
      if (!PeruTerminalInfo.Get(TerminalId, out _site_registration_code, out _machine_registration_code, out _ebox_mac_address, out _terminal_was_previously_reported, SqlTrx))
      {
        Log.Error("PeruTerminalInfo.Get: return false. ");

        return false;
      }

      // Check for empty registration codes
      if (String.IsNullOrEmpty(_machine_registration_code) || String.IsNullOrEmpty(_ebox_mac_address))
      {
        // A terminal without a machine registration code or MAC returns success, so callers do not
        // log it as a failure.
        return true;
      }

      Boolean _to_be_reported;
      Int64 _tech_event_flags;

      // This call also writes the new status to TERMINALS within SqlTrx and overwrites
      // EventDateTime with the date it settles on, so the frame carries that date. The flags it
      // returns are the whole merged status, not just SetFlags.
      if (!GetTechnicalEventFlagsToBeReported(TerminalId, SetFlags, ResetFlags, out _to_be_reported, out EventDateTime, out _tech_event_flags, SqlTrx))
      {
        Log.Error("GetTechnicalEventFlagsToBeReported failed, TerminalId " + TerminalId + " Set/Reset: " + SetFlags.ToString() + "/" + ResetFlags.ToString());

        return false;
      }

      if (!_to_be_reported)
      {
        // Nothing to report...
        return true;
      }

      PeruFramesTable _peru_frames_table;
      Byte[] _tech_frame;

      _peru_frames_table = PeruFramesTable.CreatePeruFrameTable();

      // One technical frame per call, saved in the caller's transaction so that it commits or
      // rolls back together with the status update above.
      _tech_frame = PeruFrameCreator.TechnicalFrame(_site_registration_code, _machine_registration_code, _ebox_mac_address, EventDateTime, _tech_event_flags);

      _peru_frames_table.AddNewFrame(TerminalId, PERU_FRAME_TYPE.TYPE_TECHNICAL, _tech_frame);

      if (!_peru_frames_table.Save(SqlTrx))
      {
        Log.Error("_peru_frames.Save: return false. ");

        return false;
      }


      return true;
    }

    /// <summary>
    /// Compares the last known meters with the new ones. When the change counts as an event, it
    /// stores economical and technical frames in a transaction of its own, committing only when
    /// every step succeeds. Returns true when nothing needs sending; exceptions are logged and give
    /// false.
    /// </summary>
    public static Boolean InsertMachineMetersEvent(Int32 TerminalId, MachineMeters OldMachineMeters, MachineMeters NewMachineMeters)
    {

      // Checked before the protocol flag, so terminals without play/won meters never produce
      // frames here.
      if (!NewMachineMeters.PlayWonAvalaible)
      {
        // When PlayWon meters are disabled, sent nothing.
        return true;
      }

      Int32 _external_protocol_enabled;

      if (!Int32.TryParse(Misc.ReadGeneralParams("ExternalProtocol", "Enabled"), out _external_protocol_enabled))
        _external_protocol_enabled = 0;

      if (_external_protocol_enabled == 0)
      {
        return true;
      }

      PeruFramesTable _peru_frames_table;
      String _site_registration_code;
      String _machine_registration_code;
      String _ebox_mac_address;
      Boolean _terminal_was_previously_reported;
      Byte[] _peru_frame;
      Boolean _force_old_meters;
      ENUM_TECHNICAL_EVENTS _machine_event;
      DateTime _technical_event_date;
      Boolean _event_to_be_reported;
      Int64 _tech_event_flags;
      Int64 _flags_to_set;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!PeruTerminalInfo.Get(TerminalId, out _site_registration_code, out _machine_registration_code, out _ebox_mac_address, out _terminal_was_previously_reported, _db_trx.SqlTransaction))
          {
            Log.Error("PeruTerminalInfo.Get: return false. ");

            return false;
          }

          // Check for empty registration codes
          if (String.IsNullOrEmpty(_machine_registration_code) || String.IsNullOrEmpty(_ebox_mac_address))
          {
            return true;
          }

          _machine_event = ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_NONE;

          // Chooses at most one event. An unreported terminal gets a first-time report. Otherwise
          // a reset memory event is raised when all three new meters are zero and the old ones
          // were not, else a rollover when any meter went down. Example: old played 5000, won 3000
          // and new played 100, won 3100 gives a rollover, since played decreased.
          if (!_terminal_was_previously_reported)
          {
            _machine_event = ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_MACHINE_METER_FIRST_TIME_ON_REGISTER;
          }
          else
          {
            Boolean _new_meters_are_zero;
            Boolean _old_meters_are_zero;

            _new_meters_are_zero = (NewMachineMeters.PlayedCents == 0 && NewMachineMeters.WonCents == 0 && NewMachineMeters.JackpotCents == 0);
            _old_meters_are_zero = (OldMachineMeters.PlayedCents == 0 && OldMachineMeters.WonCents == 0 && OldMachineMeters.JackpotCents == 0);

            if (_new_meters_are_zero && !_old_meters_are_zero)
            {
              _machine_event = ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY;
            }
            else if (NewMachineMeters.PlayedCents < OldMachineMeters.PlayedCents
                     || NewMachineMeters.WonCents < OldMachineMeters.WonCents
                     || NewMachineMeters.JackpotCents < OldMachineMeters.JackpotCents)
            {
              _machine_event = ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER;
            }
          }

          // Meters that only grew or stayed the same raise no event, and nothing is sent.
          if (_machine_event == ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_NONE)
          {
            return true;
          }

          _flags_to_set = 0;

          // The first-time case keeps the set mask at 0, so the status update below adds no bit
          // but can still clear one-shot bits.
          if (_machine_event != ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_MACHINE_METER_FIRST_TIME_ON_REGISTER)
          {
            switch (_machine_event)
            {
              case ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY:
                _flags_to_set = 1 << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY;
                break;
              case ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER:
                _flags_to_set = 1 << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER;
                break;
              default:
                _flags_to_set = 0;
                Log.Error("Unexpected Event: " + _machine_event.ToString());

                return false;
            }
          }

          // Called for the first-time case too, so the reported status and its date are refreshed;
          // the returned date anchors the frame timestamps.
          if (!GetTechnicalEventFlagsToBeReported(TerminalId,
                                                  _flags_to_set, 0,
                                                  out _event_to_be_reported, out _technical_event_date, out _tech_event_flags,
                                                  _db_trx.SqlTransaction))
          {
            return false;
          }

          _peru_frames_table = PeruFramesTable.CreatePeruFrameTable();

          // Frames are spaced one second apart around the returned date T. Old meters go at T-1;
          // the technical frame, and the zero-meters frame after a reset, go at T; new meters go
          // at T+1. For a first-time registration only the new-meters frame is built, at T.
          _technical_event_date = _technical_event_date.AddSeconds(-1);

          if (_machine_event != ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_MACHINE_METER_FIRST_TIME_ON_REGISTER)
          {
            // Always send to the peru server our current meters
            _peru_frame = PeruFrameCreator.EconomicalFrame(_site_registration_code, _machine_registration_code,
              _technical_event_date,
              // Last known values
              OldMachineMeters.PlayedCents / (Decimal) 100.0,
              OldMachineMeters.WonCents / (Decimal) 100.0,
              OldMachineMeters.JackpotCents / (Decimal) 100.0);

            _peru_frames_table.AddNewFrame(TerminalId, PERU_FRAME_TYPE.TYPE_ECONOMICAL, _peru_frame);

            _technical_event_date = _technical_event_date.AddSeconds(1);

            _peru_frame = PeruFrameCreator.TechnicalFrame(_site_registration_code, _machine_registration_code, _ebox_mac_address,
                                                          _technical_event_date, _tech_event_flags);

            _peru_frames_table.AddNewFrame(TerminalId, PERU_FRAME_TYPE.TYPE_TECHNICAL, _peru_frame);

            // When it is "Reset Memory System", we send also a frame of meters at 0
            if (_machine_event == ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY)
            {
              // After a memory reset the server also gets an explicit zero-meters frame, in the
              // same second as the technical frame.
              _peru_frame = PeruFrameCreator.EconomicalFrame(_site_registration_code, _machine_registration_code,
                _technical_event_date,
                // New values
                0, 0, 0);

              _peru_frames_table.AddNewFrame(TerminalId, PERU_FRAME_TYPE.TYPE_ECONOMICAL, _peru_frame);
            }
          }

          // Reached on both paths: T-1 becomes T for a first-time report, and T becomes T+1
          // otherwise.
          _technical_event_date = _technical_event_date.AddSeconds(1);

          // Meters are held in cents; dividing by 100 gives currency units, which EconomicalFrame
          // multiplies back, e.g. 12345 cents gives 123.45 and then "0000012345".
          _peru_frame = PeruFrameCreator.EconomicalFrame(_site_registration_code, _machine_registration_code,
            _technical_event_date,
            // New values
            NewMachineMeters.PlayedCents / (Decimal) 100.0,
            NewMachineMeters.WonCents / (Decimal) 100.0,
            NewMachineMeters.JackpotCents / (Decimal) 100.0);

          _peru_frames_table.AddNewFrame(TerminalId, PERU_FRAME_TYPE.TYPE_ECONOMICAL, _peru_frame);

          // All frames of this call are saved together; any false return before Commit leaves the
          // transaction uncommitted.
          if (!_peru_frames_table.Save(_db_trx.SqlTransaction))
          {
            Log.Error("_peru_frames.Save: return false. ");

            return false;
          }

          _db_trx.Commit();

          return true;
        }
      }
      catch (Exception _ex)
      {
        // Exceptions from any step, including frame building, are logged and turned into a false
        // result.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Merges the set and reset masks into the terminal's stored status and decides whether a
    /// technical frame is due. When a report is due, it writes the new status and date back to
    /// TERMINALS in SqlTrx. Returns false when the terminal row is missing, the update does not hit
    /// exactly one row, or an exception occurs. True with ToBeReported false means there is nothing
    /// to send.
    /// </summary>
    public static Boolean GetTechnicalEventFlagsToBeReported(Int32 TerminalId,
                                                             Int64 SetBitMask, Int64 ResetBitMask,
                                                             out Boolean ToBeReported,
                                                             out DateTime TechEventDateTime, out Int64 TechEventFlags,
                                                             SqlTransaction SqlTrx)
    {
      StringBuilder _sql_sb;
      Int64 _current_status;
      DateTime _previous_date;
      DateTime _now;
      TimeSpan _time_since_last_event;

      _now = WGDB.Now;
      // Remove millliseconds
      _now.AddMilliseconds(-_now.Millisecond);

      // Defaults handed back when nothing is reported or the read fails.
      ToBeReported = false;
      TechEventFlags = 0;
      TechEventDateTime = _now;

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("SELECT   TE_WXP_REPORTED_STATUS           ");
      _sql_sb.AppendLine("       , TE_WXP_REPORTED_STATUS_DATETIME  ");
      _sql_sb.AppendLine("  FROM   TERMINALS ");
      _sql_sb.AppendLine(" WHERE   TE_TERMINAL_ID = @pTerminalId ");

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            _current_status = _sql_reader.GetInt64(0);
            _previous_date = _sql_reader.GetDateTime(1);
            // Remove millliseconds
            _previous_date = _previous_date.AddMilliseconds(-_previous_date.Millisecond);

            _time_since_last_event = _now - _previous_date;

            // If there is an event less than a second later, set this event 1 second later to avoid ambiguity.
            // If it is less than a second, it can be a duplicated event? Request this event to be delayed a second.

            if (_time_since_last_event.TotalMilliseconds > 0 && _time_since_last_event.TotalSeconds < 1)
            {
              _now = _previous_date.AddSeconds(1);
              _time_since_last_event = _now - _previous_date;
              TechEventDateTime = _now;
            }
          }
        }

        // Without a report, the caller gets the stored status unchanged.
        TechEventFlags = _current_status;

        Int64 _event_mask;

        // TechnicalEventIgnoreMask lists bits to suppress; the default 0 turns the filtering off.
        _event_mask = GeneralParam.GetInt64("ExternalProtocol", "TechnicalEventIgnoreMask", 0);

        if (_event_mask != 0)
        {
          // Memory reset and meter rollover are never ignored.
          _event_mask &= ~(((Int64) 1 << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY)
                         | ((Int64) 1 << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER));

          // Make sure we do not report bit masked as reset
          SetBitMask = SetBitMask & ~_event_mask;

          // Let the masked flags to be reseted
          ResetBitMask = ResetBitMask | _event_mask;
        }

        Int64 _new_flags;

        // Example: stored status 0x0A (bits 1 and 3) loses one-shot bit 3, giving 0x02. A set mask
        // of 0x20 then gives 0x22, which differs from 0x0A, so a report is made.
        _new_flags = _current_status;

        // One-shot events are not kept from the previous status
        _new_flags &= ~((1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESTORING_ON_POWER_UP)
                      | (1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_LOW_BATTERY)
                      | (1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_HOST_MEMORY_FAIL)
                      | (1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_MEMORY_FAIL)
                      | (1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY)
                      | (1L << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER));
        // Reset is applied before set, so a bit in both masks ends up set, unless the ignore mask
        // removed it from the set mask.
        _new_flags &= ~ResetBitMask;

        // Finally set the new flags
        _new_flags |= SetBitMask;

        Int32 _ignore_repeated_in_seconds;

        // Window for sending an unchanged non-zero status again; default 60 seconds, with 1 as the
        // lower bound.
        _ignore_repeated_in_seconds = GeneralParam.GetInt32("ExternalProtocol", "RepeatedTechnicalEventIgnoreSeconds", 60, 1, Int32.MaxValue);

        // Reports when the status changed, or when it is non-zero and the window has passed since
        // the last report, or when any bit other than 8 and 9 (reset memory and rollover, 0x300)
        // is set. && binds tighter than ||, so the time test pairs only with the non-zero test.
        if (_new_flags != _current_status || (_new_flags != 0 && _time_since_last_event.TotalSeconds >= _ignore_repeated_in_seconds || (_new_flags & ~0x300L) > 0))
        {
          _sql_sb.Length = 0;
          _sql_sb.AppendLine(" UPDATE   TERMINALS                                      ");
          _sql_sb.AppendLine("    SET   TE_WXP_REPORTED_STATUS          = @pNewStatus  ");
          _sql_sb.AppendLine("        , TE_WXP_REPORTED_STATUS_DATETIME = @pNow        ");
          _sql_sb.AppendLine("  WHERE   TE_TERMINAL_ID                  = @pTerminalId ");

          using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.BigInt).Value = _new_flags;
            _sql_cmd.Parameters.Add("@pNow", SqlDbType.DateTime).Value = _now;
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;

            // Update on the current trx
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }

          // The date written to TE_WXP_REPORTED_STATUS_DATETIME is the one later calls measure
          // their gap and window against.
          TechEventFlags = _new_flags;
          ToBeReported = true;
          TechEventDateTime = _now;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // GetTechnicalEventFlagsToBeReported

    /// <summary>
    /// Repeat status sent to external historian 
    /// </summary>
    /// <returns>True if success, false if any exception is raised or cannot send the status data</returns>
    public static bool RepeatTerminalStatusReport()
    {
      StringBuilder _sql_sb;
      long _flags;
      int _terminal_id;
      DataTable _terminals = new DataTable();

      // Filter Terminal type only for gaming and tables.
      // We can't repeat the status if the terminals is not on service

      _sql_sb = new StringBuilder();

      // Selects only the repeatable bits, at most 1000 terminals per run, most recently reported
      // first.
      _sql_sb.AppendLine(" SELECT   TOP 1000 TE_TERMINAL_ID, (TE_WXP_REPORTED_STATUS & @pRepeatBitMask)  ");
      _sql_sb.AppendLine("   FROM   TERMINALS                                                           ");
      _sql_sb.AppendLine("  WHERE   (TE_WXP_REPORTED_STATUS & @pRepeatBitMask) <> 0                     ");
      _sql_sb.AppendLine("    AND   DATEDIFF (MINUTE, TE_WXP_REPORTED_STATUS_DATETIME, GETDATE()) >= 60 ");
      _sql_sb.AppendLine("    AND   TE_STATUS = 0");
      _sql_sb.AppendLine("    AND   TE_TERMINAL_TYPE IN ( " + Misc.GamingTerminalTypeListToString(true) + " ) ");
      _sql_sb.AppendLine("  ORDER BY TE_WXP_REPORTED_STATUS_DATETIME DESC ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Bits 1, 2 and 5 (machine disconnected, host disconnected, cashbox door opened),
            // which is 0x26.
            _cmd.Parameters.Add("@pRepeatBitMask", SqlDbType.BigInt).Value = (Int64) ((1 << (int) ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_DISCONNECTED) |
                                                                              (1 << (int)ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_HOST_DISCONNECTED) |
                                                                              (1 << (int)ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_CASHBOX_DOOR_OPENED));

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              // Rows are read in one transaction, and each terminal is then handled in its own, so
              // one failure does not undo the others.
              _sql_da.Fill(_terminals);
            }
          }
        }

        foreach (DataRow _row in _terminals.Rows)
        {
          using (DB_TRX _db_trx = new DB_TRX())
          {
            _terminal_id = (int) _row[0];
            _flags = (long) _row[1];

            // The selected bits are passed as set flags with the current time, through the full
            // protocol and terminal checks of InsertTechnicalEvent.
            if (!InsertTechnicalEvent(_terminal_id, _flags, 0, WGDB.Now, _db_trx.SqlTransaction))
            {
              Log.Error("RepeatTerminalStatusReport.InsertTechnicalEvent (" + _terminal_id.ToString() + ", " + _flags.ToString());
              continue;
            }

            _db_trx.Commit();
          }
        } // foreach (DataRow _row in _terminals.Rows)
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }


      return true;
    } // RepeatTerminalStatusReport

    #region Enums
    /// <summary>
    /// Peru events enums
    /// </summary>
    public enum ENUM_TECHNICAL_EVENTS
    {
      /// <summary>
      /// NONE means no event; values 1 to 9 are bit positions in the status masks, value n standing
      /// for 1 &lt;&lt; n.
      /// </summary>
      PERU_TECHNICAL_EVENT_NONE = 0,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_DISCONNECTED = 1,
      PERU_TECHNICAL_EVENT_SAS_HOST_DISCONNECTED = 2,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_RESTORING_ON_POWER_UP = 3,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_LOW_BATTERY = 4,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_CASHBOX_DOOR_OPENED = 5,
      PERU_TECHNICAL_EVENT_SAS_HOST_MEMORY_FAIL = 6,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_MEMORY_FAIL = 7,
      /// <summary>
      /// Bits 8 and 9 are one-shot bits that the ignore mask never suppresses; together they form
      /// 0x300.
      /// </summary>
      PERU_TECHNICAL_EVENT_SAS_MACHINE_RESET_MEMORY = 8,
      PERU_TECHNICAL_EVENT_SAS_MACHINE_METER_ROLLOVER = 9,
      /// <summary>
      /// Marker for a terminal's first meter report; InsertMachineMetersEvent never turns it into a
      /// bit.
      /// </summary>
      PERU_TECHNICAL_EVENT_MACHINE_METER_FIRST_TIME_ON_REGISTER = -1,
    } // ENUM_TECHNICAL_EVENTS

    #endregion
  }
}
