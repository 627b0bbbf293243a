/*
 * Runs a note counter through a CommPointContext and turns its count results into scanned events.
 * Initialize registers the control, builds the context, applies the main and optional sub serial
 * settings, then resets the device and hands it CountEnd as the completion callback. CountEnd
 * reads deposit counts and tickets into pipe-joined ScannedValue items. ProcessPendingScanned
 * parses each item into a NotesReceived, TicketReceived, ErrorReceived or InformationReceived and
 * raises NoteCounterReceivedEvent. The saved denomination counts are shared between calls:
 * CountEnd passes them to the mapper, and Initialize and ResetScanner start them over.
 */
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.NoteScanner
{
  using System;
  using System.Collections.Generic;
  using Bralavia.Logger;
  using System.Text;
  using WELVOLIA.Common.NoteScanner.Scanners.Glory;
  using WELVOLIA.Common.NoteScanner.Scanners.Glory.Services;

  /// <summary>
  /// Drives a counter through the CommPoint control; results arrive in the CountEnd callback and
  /// are raised as scanned items.
  /// </summary>
  public class GloryUW : IScanner
  {
    /// <summary>
    /// Stays null until Initialize creates it and again after CloseConnection; CountEnd and
    /// ResetScanner use it without a null check, so Initialize must have run first.
    /// </summary>
    private CommPointContext _context;
    /// <summary>
    /// Starts as null; each CountEnd passes it to DenominationsCountMapper.
    /// </summary>
    private Dictionary<String, Int32> saved_denominations;
    /// <summary>
    /// Every raise site in this class invokes it directly, so a handler must be attached before
    /// Initialize, which can already raise the stacker warning.
    /// </summary>
    public event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;

    /// <summary>
    /// Passed as the attempt count to every Manager.Reset call, here and in ResetScanner.
    /// </summary>
    public const int TOTAL_ATTEMPS_RESET_TRANSACTION = 3;
    public const int TOTAL_ATTEMPS_CREATE_CONTEXT = 10;

    private readonly SerialConfigGloryMapper m_serialConfigGloryMapper;
    private readonly List<AcceptedCurrencies> m_currencies_accepted;
    private readonly string m_configured_currency;
    private readonly SerialConfigParams m_serial_config;
    private readonly SerialConfigParams m_serial_config_sub;

    public GloryUW(NoteCounterGloryUWInfo ConfigInfo)
    {
      m_serialConfigGloryMapper = new SerialConfigGloryMapper();
      m_currencies_accepted = ConfigInfo.CurrenciesAccepted;
      m_configured_currency = ConfigInfo.ConfiguredCurrency;
      m_serial_config = ConfigInfo.SerialConfig;
      m_serial_config_sub = ConfigInfo.SerialConfigSub;

      // Filters the caller's list in place to the configured currency, the same way DummyScan
      // does.
      for (int i = 0; i <= m_currencies_accepted.Count - 1; i++)
      {
        if (m_currencies_accepted[i].Currency != ConfigInfo.ConfiguredCurrency)
        {
          m_currencies_accepted.RemoveAt(i);
          // Stepping back after RemoveAt keeps the shifted element from being skipped: for [USD,
          // EUR, EUR] with USD configured, removing index 1 moves the second EUR to index 1, and
          // i-- makes the loop test that index again.
          i--;
        }
      }
    }

    /// <summary>
    /// Holds one result until ProcessPendingScanned parses it: a kind plus a '|'-separated argument
    /// string.
    /// </summary>
    private class ScannedValue
    {
      public ScannedType ScannedType { get; set; }
      public string Arguments { get; set; }
    }

    public bool Initialize()
    {
      var _result = false;
      try
      {
        // The control is registered from the application folder before the context is created.
        new RegisterDllService().Register(AppDomain.CurrentDomain.BaseDirectory + "CommPoint.ocx", true);

        _context = new CommPointContextFactory(new LoggerService(new StringBuilder())).Create(TOTAL_ATTEMPS_CREATE_CONTEXT);

        // Converts the NO_ERROR value by its underlying number into the enum type the context
        // field uses.
        _context.ErrorCode = (ENUM_RETURN_ERROR)Scanners.Glory.Enums.ENUM_RETURN_ERROR.NO_ERROR;
        _context.CurrencyCode = m_configured_currency;

        // The main settings are mapped first with the flag false; the sub settings follow with
        // true, so they are applied after the main ones.
        m_serialConfigGloryMapper.Map(_context, m_serial_config, false);

        if (m_serial_config_sub != null)
          m_serialConfigGloryMapper.Map(_context, m_serial_config_sub, true);

        // Saved counts start empty on every Initialize, and the mapper updates them by reference.
        saved_denominations = new Dictionary<String, Int32>();

        bool stackerIsNotEmpty = false;

        // CountEnd is registered here, so later count results reach this class only through that
        // callback.
        _result = _context.Manager.Reset(ref stackerIsNotEmpty, TOTAL_ATTEMPS_RESET_TRANSACTION, CountEnd);

        // A stacker that still holds notes makes initialization fail even when the reset
        // succeeded.
        if (stackerIsNotEmpty)
        {
          _result = false;
          SendInfoStackerIsNotEmpty();
        }
      }
      catch (Exception ex)
      {
        // Any failure returns false, but if it happens after the factory call, _context stays set
        // and IsInitialized reports true.
        Log.Exception(ex);
      }

      return _result;
    }

    /// <summary>
    /// The status value is only logged; it does not change how the counts are read.
    /// </summary>
    private void CountEnd(Int16 status)
    {
      var _logString = string.Format("{{ RaiseEvent : '{0}', Status : '{1}' }}", "CountEnd", status);

      _context.LoggerService.LogMessage(_logString);
      _context.LoggerService.LogChangeStatus();

      var _list = new List<ScannedValue>();

      try
      {
        String m_deposits_counts = _context.DepositCounts;

        // Each returned string is one denomination entry that is later split on ','. An entry such
        // as "a,20,3" yields denomination 20 and quantity 3.
        var _denominationsCount = new DenominationsCountMapper().Map(m_deposits_counts, ref saved_denominations);
        // If the mapper returns no entries, no Currencies item is added, so no NotesReceived is
        // raised.
        if (_denominationsCount.Count > 0)
        {
          _list.Add(new ScannedValue
          {
            ScannedType = ScannedType.Currencies,
            Arguments = String.Join("|", _denominationsCount.ToArray())
          });
        }
        

        // Each ticket becomes "barcode|0". ProcessPendingScanned parses both parts as long, so a
        // barcode that is not numeric is reported as error information.
        if (_context.Manager.HasTickets())
        {
          foreach (CommPointContext.TicketInfo _ticket in _context.Manager.GetListTickets())
          {
            _list.Add(new ScannedValue
            {
              ScannedType = ScannedType.Tickets,
              Arguments = String.Format("{0}|{1}",
                _ticket.BarCode, 0)
            });
            }
        }
        

      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        _list.Add(new ScannedValue
        {
          ScannedType = ScannedType.Information,
          Arguments = String.Format("Error : {0}", !string.IsNullOrEmpty(ex.Message) &&
              ex.Message.Length >= 250 ? ex.Message.Substring(0, 250) : ex.Message)
        });
      }

      // Runs even after an error, so the truncated error message is still delivered.
      ProcessPendingScanned(_list);

      _context.LoggerService.LogChangeStatus();
    }

    private void ProcessPendingScanned(IList<ScannedValue> ScannedList)
    {
      IScanned _value_received;

      foreach (ScannedValue _value in ScannedList)
      {
        // Each item is handled on its own, so one bad item becomes an error message while the rest
        // are still raised.
        try
        {
          _value_received = null;
          // For Currencies, each element is one denomination entry. Information items use the
          // whole Arguments string instead.
          String[] _values = _value.Arguments.Split(new char[] {'|'});

          switch (_value.ScannedType)
          {
            case ScannedType.Currencies:
              _value_received = new NotesReceived();
              ((NotesReceived)_value_received).IsoCode = m_configured_currency;
              List<NoteReceived> _notes = new List<NoteReceived>();
              // Entries with a denomination that is not accepted are reported on their own and
              // dropped before parsing.
              _values = CheckAcceptedCurrencies(_values);

              foreach (String note in _values)
              {
                String[] _line_amount_type = note.Split(new char[] { ',' });
                if (_line_amount_type.Length == 3)
                {
                  NoteReceived _note_value = new NoteReceived
                  {
                    Denomination = decimal.Parse(_line_amount_type[1]),
                    Quantity = int.Parse(_line_amount_type[2])
                  };

                  _notes.Add(_note_value);
                }
                else
                {
                  // The throw is caught below, so one malformed entry replaces the whole
                  // Currencies item with a single error message and none of its notes are raised.
                  throw new Exception(String.Format("Error format in currency '{0}'", note));
                }
              } // foreach(note)
              ((NotesReceived)_value_received).Notes = _notes;
              break;
            case ScannedType.Tickets:
              _value_received = new TicketReceived();
              ((TicketReceived)_value_received).ValidationNumber = long.Parse(_values[0]);
              ((TicketReceived)_value_received).Amount = long.Parse(_values[1]);
              break;
            // Arguments are ignored here, and a fixed generic alarm is sent.
            case ScannedType.Error:
              _value_received = new ErrorReceived();
              // Acción genérica
              ((ErrorReceived)_value_received).AlarmCode = AlarmCode.NoteCounter_Generic_Error;
              ((ErrorReceived)_value_received).Severity = AlarmSeverity.Error;
              break;
            case ScannedType.Information:
              _value_received = new InformationReceived();
              ((InformationReceived)_value_received).InformationType = InformationType.DIRECT_MESSAGE;
              ((InformationReceived)_value_received).Info = _value.Arguments;
              break;
          }
        }
        catch (Exception ex)
        {
          Log.Exception(ex);
          _value_received = new InformationReceived();
          ((InformationReceived)_value_received).InformationType = InformationType.DIRECT_MESSAGE;
          ((InformationReceived)_value_received).Info = string.Format("Error : {0}", 
                                                            !string.IsNullOrEmpty(ex.Message) && 
                                                            ex.Message.Length >= 250 ? ex.Message.Substring(0, 250) : ex.Message);
        }

        // Stays null only when the item's kind matches no case, and then nothing is raised.
        if (_value_received != null)
        {
          NoteCounterReceivedEvent(_value_received);
        }
      }

    }

    /// <summary>
    /// This checks by denomination, unlike DummyScan, which checks by currency Id. The list was
    /// already cut down to the configured currency, so denomination is enough.
    /// </summary>
    private String[] CheckAcceptedCurrencies(String[] currencies)
    {
      Decimal _denomination;
      String _currency_code;
      List<String> _list_currencies_accepted = new List<String>();
      Decimal _currency_valid;
      Boolean _is_valid=false;

      for (int i = 0; i < currencies.Length; i++)
      {
        _is_valid = false;
        // An entry with fewer than three comma fields throws here, before the length check in
        // ProcessPendingScanned, and that method's catch turns it into error information.
        _denomination = decimal.Parse(currencies[i].Split(new char[] { ',' })[1]);
        _currency_code = currencies[i].Split(new char[] { ',' })[2];
        for (int j = 0; j < m_currencies_accepted.Count; j++)
        {
          _currency_valid = m_currencies_accepted[j].Denomination;
          // The break stops at the first matching accepted denomination, so repeated entries in
          // the accepted list do not copy the entry.
          if ( _denomination == _currency_valid)
          {
            _list_currencies_accepted.Add(currencies[i]);
            _is_valid = true;
          }
          if (_is_valid)
            break;
        }
        // Example: with accepted denominations 5 and 10, an entry for 10 is kept and one for 50 is
        // reported. That report is raised at once, so subscribers get it before the NotesReceived
        // for the same count.
        if (!_is_valid)
        {
          InformationReceived _info = new InformationReceived();
          _info.Info = string.Format("{0}-{1}", Currency.Format(_denomination, m_configured_currency), _currency_code);
          _info.InformationType = InformationType.UNDEFINED_CURRENCY;
          NoteCounterReceivedEvent(_info);
        }
      }
      return _list_currencies_accepted.ToArray();
    }

    /// <summary>
    /// Nothing is sent to the counter for this model.
    /// </summary>
    public void PauseRead()
    {
    }

    public void ResumeRead()
    {
      // Resuming runs the count-end handling at once, so counts the device already holds are read
      // and published.
      CountEnd(0);
    }

    public void ResetScanner()
    {
      Boolean _stacker_not_empty = false;
      // Uses the same reset and callback as Initialize. A successful reset raises nothing, and a
      // failed one raises either the stacker warning or a reset warning.
      if (!_context.Manager.Reset(ref _stacker_not_empty, TOTAL_ATTEMPS_RESET_TRANSACTION, CountEnd))
      {
        if (_stacker_not_empty)
        {
          SendInfoStackerIsNotEmpty();
        }
        else
        {
          ErrorReceived _error = new ErrorReceived();
          // Error en reset
          _error.AlarmCode = AlarmCode.NoteCounter_Reset_Error;
          _error.Severity = AlarmSeverity.Warning;
          NoteCounterReceivedEvent(_error);
        }
      }
      // The saved counts are cleared whether or not the reset worked.
      saved_denominations = new Dictionary<String, Int32>();
    }

    private void SendInfoStackerIsNotEmpty()
    {
      ErrorReceived _error = new ErrorReceived();
      // Stacker no vacio
      _error.AlarmCode = AlarmCode.NoteCounter_Stacker_Is_Not_Empty;
      _error.Severity = AlarmSeverity.Warning;
      NoteCounterReceivedEvent(_error);
    }

    public bool IsInitialized()
    {
      // Only checks that a context exists, not that the reset in Initialize succeeded.
      return _context != null;
    }

    public bool CloseConnection()
    {
      if (_context != null)
      {
        // The result of End is passed to Close, so End must run first.
        _context.Manager.Close(_context.Manager.End());
        // The context is cleared after Dispose, so a second CloseConnection skips the block; the
        // method returns true in every case.
        _context.Dispose();
        _context = null;
      }
      return true;
    }
  }
}
