//------------------------------------------------------------------------------
//
// MODULE NAME:   JetScan4091.cs
// DESCRIPTION:   Class to handle note counters
// 
// -------------------------------------------
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using WELVOLIA.Common;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Runs a background thread that reads framed messages through an ICommunication. It sorts each
  /// message by its first character and raises NoteCounterReceivedEvent with notes, tickets, errors
  /// or information.
  /// </summary>
  public class JetScan4091 : IScanner
  {
    /// <summary>
    /// SendCommand wraps outgoing commands in these framing bytes, and RemoveTrxParameters strips
    /// them from replies. ReceiveACKCommand compares ACK and NACK with the first byte of a reply.
    /// </summary>
    private const Byte STX = 0x02; //  Start transmission
    private const Byte ETX = 0x03; //  End of transmission
    private const Byte ACK = 0x06; //  Acknowlegment
    private const Byte NACK = 0x15; //  Not Acknowledged
    /// <summary>
    /// Copied into CommunicationParams for the communication layer.
    /// </summary>
    private const int ACK_TIMEOUT = 250;
    /// <summary>
    /// Number of read attempts the private ReceiveCommand makes per message.
    /// </summary>
    private const int NUM_RETRIES = 3;
    private const int MAX_SIZE = 1024;

    private const String STATUS = "S";
    /// <summary>
    /// A message made of this single character is reported as NOTECOUNTER_INITIALIZED.
    /// </summary>
    private const String POWER_UP = "M";

    private ICommunication m_communication;
    private CommunicationParams m_jetscan_config;
    private Thread m_thread;
    /// <summary>
    /// Set by CloseConnection and cleared by Initialize. The thread checks it at the top of each
    /// loop pass.
    /// </summary>
    private Boolean m_stop_counting;
    private List<AcceptedCurrencies> m_currencies_accepted;
    private String m_configured_currency;

    ManualResetEvent ev_shutdown = new ManualResetEvent(false);
    /// <summary>
    /// Gate for the reading thread: Reset pauses it after its current read, and Set lets it go on.
    /// It starts unsignalled, so Initialize must set it before the thread's first wait.
    /// </summary>
    ManualResetEvent ev_resume = new ManualResetEvent(false);

    /// <summary>
    /// Picks the communication class from the configured type, prepares the communication limits,
    /// and keeps only the accepted currencies of the configured currency.
    /// </summary>
    public JetScan4091(NoteCounterJetScan4091Info ConfigInfo)
    {
      String _class_name = "";
      NoteCounterCommunication _communication_type;

      _communication_type = ConfigInfo.Communication;

      switch (_communication_type)
      {
        case NoteCounterCommunication.Serial:
          _class_name = "SerialCom";
          break;
        case NoteCounterCommunication.File:
          _class_name = "FileCom";
          break;

      }

      // Serial maps to SerialCom and File to FileCom. Any other type leaves the name empty, so no
      // class is resolved.
      Type _c = Type.GetType("WELVOLIA.Common.NoteScanner." + _class_name);

      // The communication class must have a constructor taking the serial configuration object.
      m_communication = (ICommunication)Activator.CreateInstance(_c, ConfigInfo.m_serial_config);
      m_jetscan_config = new CommunicationParams();
      m_jetscan_config.ACK_TIMEOUT = ACK_TIMEOUT;
      m_jetscan_config.MAX_SIZE = MAX_SIZE;

      // This is the same list object held by ConfigInfo, so the removals below change it there
      // too.
      m_currencies_accepted = ConfigInfo.m_currencies_accepted;      
      m_configured_currency = ConfigInfo.ConfiguredCurrency;

      // The x-- after RemoveAt rechecks the index that now holds the next item. For example, [EUR,
      // USD, USD, EUR] with EUR configured removes index 1 twice and leaves [EUR, EUR].
      for (Int32 x = 0; x <= m_currencies_accepted.Count - 1; x++)
      {
        if (m_currencies_accepted[x].Currency != ConfigInfo.ConfiguredCurrency)
        {
          m_currencies_accepted.RemoveAt(x);
          x--;
        }
      }
    }
      
    #region IScanner
    /// <summary>
    /// The event is invoked from the reading thread, so handlers run on that thread.
    /// </summary>
    public event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;

    /// <summary>
    /// Opens the link, clears the stop flag, opens the gate and starts the reader thread. It
    /// returns false if the link fails or anything throws. A thread that is still running or
    /// waiting is reused, so repeated calls do not start a second reader.
    /// </summary>
    public bool Initialize()
    {
      try
      {
        if (!m_communication.Initialize(m_jetscan_config))
        {
          return false;
        }
        // Cleared before the thread check so that a reused, still-running thread keeps looping.
        m_stop_counting = false;
        
        ev_resume.Set();

        if (m_thread == null || (m_thread.ThreadState != System.Threading.ThreadState.Running 
          && m_thread.ThreadState != System.Threading.ThreadState.WaitSleepJoin))
        {
          m_thread = new System.Threading.Thread(new ThreadStart(Thread));
          m_thread.Name = "JetScanThread";
          m_thread.Start();          
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        
        return false;
      }
    }

    public Boolean IsInitialized()
    {
      // Before the first Initialize and after CloseConnection there is no thread, so the scanner
      // counts as not initialized.
      if (m_thread == null)
      {
        return false;
      }

      return (m_communication.IsInitialized() && m_thread.IsAlive);
    }

    /// <summary>
    /// Sets the stop flag and waits until the thread exits on its next loop check and closes the
    /// port in its finally block.
    /// </summary>
    public bool CloseConnection()
    {
      m_stop_counting = true;

      // A paused thread is blocked in WaitOne; setting the gate lets it reach the stop check and
      // exit.
      ev_resume.Set();

      // Waits for the reading thread to finish, so a later Initialize cannot overlap with it.
      System.Threading.Thread _old_thread = m_thread;
      // The join is skipped when CloseConnection runs on the reading thread itself, e.g. from an
      // event handler, because a thread cannot wait for itself to end.
      if (_old_thread != null && _old_thread != System.Threading.Thread.CurrentThread)
      {
        _old_thread.Join();
      }

      m_thread = null;

      return true;
    }

    /// <summary>
    /// The thread finishes its current read, then blocks at WaitOne until ResumeRead, Initialize or
    /// CloseConnection sets the gate.
    /// </summary>
    public void PauseRead()
    {
      ev_resume.Reset();
    }

    public void ResumeRead()
    {
      ev_resume.Set();
    }

    public void ResetScanner()
    {
    }
    #endregion

    /// <summary>
    /// Makes up to NUM_RETRIES (3) reads and stops at the first one that succeeds. Text from failed
    /// attempts is appended ahead of the final text. The result is that of the last attempt, so
    /// Message can hold text even when false is returned.
    /// </summary>
    private Boolean ReceiveCommand(out String Message)
    {
      String _msg;
      int _num_tries;
      bool _is_message_ok = false;

      Message = null;

      for (_num_tries = 0; _num_tries < NUM_RETRIES; _num_tries++)
      {
        _is_message_ok = m_communication.ReceiveCommand(out _msg);
        
        Message += _msg;

        if (_is_message_ok)
        {
          break;
        }
      }

      return _is_message_ok;
    }

    /// <summary>
    /// Each pass sleeps, reconnects if the link is down, and otherwise reads one message and waits
    /// on the gate. The loop ends on the stop flag or an exception, and the finally block closes
    /// the link in both cases.
    /// </summary>
    private void Thread()
    {
      Int32 _sleep = 0;

      try
      {
        while (!m_stop_counting)
        {
          // _sleep is 0 on the first pass and stays 0 while reconnects fail before any read, so
          // those retries run with no delay.
          System.Threading.Thread.Sleep(_sleep);

          if (!m_communication.IsInitialized())
          {
            // Each failed reconnect raises a CommunicationError event, once per pass, until the
            // link comes back.
            if (!m_communication.Initialize(m_jetscan_config))
            {
              ErrorReceived _error = new ErrorReceived();
              _error.AlarmCode = AlarmCode.CommunicationError;
              _error.Severity = AlarmSeverity.Error;
              NoteCounterReceivedEvent(_error);
            }
          }
          else
          {
            // When a message is processed the sleep is shorter.
            if (ReadMessage())
            {
              // A handled message means more may be queued, so the next read comes after 60 ms
              // rather than 100 ms.
              _sleep = 60;
            }
            else
            {
              _sleep = 100;
            }

            ev_resume.WaitOne();
          }
        }
      }
      catch (Exception _ex)
      {
        // An unexpected exception ends the thread. A Critical Unknown error is then raised, and
        // the inner try keeps a failing handler from escaping.
        Log.Exception(_ex);

        try
        {
          ErrorReceived _error = new ErrorReceived();
          _error.AlarmCode = AlarmCode.Unknown;
          _error.Severity = AlarmSeverity.Critical;
          NoteCounterReceivedEvent(_error);
        }
        catch 
        { }
      }
      finally
      {
        try
        {
          if (!m_communication.CloseConnection())
          {
            Log.Error(String.Format("Cannot Close Port Connection"));
          }
        }
        catch 
        { }
      }
    }  

    /// <summary>
    /// Reads one message, strips the framing, and offers it to each handler in turn; the first
    /// handler that claims it ends the search. Returns true only when a handler claims it. An
    /// exception, e.g. a non-numeric quantity, raises System_SoftwareError and returns false.
    /// </summary>
    private Boolean ReadMessage()
    {
      String _message = String.Empty;
      
      try
      {
        if (ReceiveCommand(out _message))
        {
          _message = RemoveTrxParameters(_message);

          // A message that is empty after stripping is ignored.
          if (_message.Length > 0)
          {            
            if (ProcessCurrencyMessage(_message))
              return true;

            if (ProcessTicketMessage(_message))
              return true;

            if (ProcessErrorMessage(_message))
              return true;

            if (ProcessInitializeMessage(_message))
              return true;

            Log.Message("NoteCounter: Unprocessed message: '" + _message + "'") ;
          }
        }
      }
      catch
      {
        Log.Error("Undefined message received: " + _message);

        try
        {
          ErrorReceived _error = new ErrorReceived();
          _error.AlarmCode = AlarmCode.System_SoftwareError;
          _error.Severity = AlarmSeverity.Critical;
          NoteCounterReceivedEvent(_error);
        }
        catch
        { }
      }

      return false;
    } //ReadMessage

    /// <summary>
    /// Returns true whenever the first character is lowercase, even if no accepted note is found.
    /// The message is then consumed and no notes event is raised.
    /// </summary>
    private Boolean ProcessCurrencyMessage(String _message)
    {
      // Description: messages starting with 'a' to 'z' correspond to note messages
      if (char.IsLower(_message[0]))
      {
        List<NoteReceived> _notes;
        NotesReceived _notes_received = new NotesReceived();

        _notes_received.IsoCode = m_configured_currency;
        
        if (ParseCurrenciesMessage(_message, out _notes))
        {
          _notes_received.Notes = _notes;

          NoteCounterReceivedEvent(_notes_received);
        }

        return true;
      }

      return false;
    } // ProcessCurrencyMessage

    /// <summary>
    /// Regex.Split with a capturing group keeps each letter as its own element, so "a18b0" becomes
    /// ["", "a", "18", "b", "0"]. Each letter is matched against the accepted Ids, and the element
    /// after it is its quantity, which _cont skips over. Returns true if at least one accepted
    /// letter was found.
    /// </summary>
    private Boolean ParseCurrenciesMessage(String Message, out List<NoteReceived> _list_currencies)
    {
      _list_currencies = new List<NoteReceived>();
      
      NoteReceived _added_currency;
      bool _finish = false;
      int _cont = 0;

      string _current_info;
      bool _currency_included = false;

      //From Port RS-232
      //a18b0c0d0e0f0g0h0h00i00j0k0l0m0n0o0p0q0r0s0t0u0v0w0x0y0z0_________________00502060A010

      string[] _array_received_labels = System.Text.RegularExpressions.Regex.Split(Message, "([a-z])");

      while (!_finish)
      {
        // Empty strings and digit runs fail this test and are passed over.
        if (_array_received_labels[_cont].Length > 0
            && char.IsLetter(_array_received_labels[_cont][0]))
        {
          _added_currency = new NoteReceived();
          _current_info = _array_received_labels[_cont];
          for (int i = 0; i < m_currencies_accepted.Count; i++)
          {
            _currency_included = false;

            if (_current_info == m_currencies_accepted[i].Id)
            {
              _added_currency.Denomination = m_currencies_accepted[i].Denomination;
              _cont++;
              // The element after the letter is the count, e.g. "18" gives 18.
              _added_currency.Quantity = int.Parse(_array_received_labels[_cont]);
              _list_currencies.Add(_added_currency);
              _currency_included = true;
            }

            if (_currency_included)
            {
              break;
            }
          }

          // A letter with no accepted currency is reported as information in the form
          // letter-quantity, e.g. "c-0", and its quantity element is skipped.
          if (!_currency_included)
          {
            InformationReceived _information = new InformationReceived();

            _cont++;
            _information.Info = _current_info + "-" + int.Parse(_array_received_labels[_cont]).ToString();
            _information.InformationType = InformationType.UNDEFINED_CURRENCY;
            NoteCounterReceivedEvent(_information);
          }
        }

        _cont++;
        if (_cont >= _array_received_labels.Length)
        {
          _finish = true;
        }
      }

      return (_list_currencies.Count > 0);
    } // ParseCurrenciesMessage

    /// <summary>
    /// Only messages starting with '_' are treated as tickets. A wrong length is logged and returns
    /// false, so ReadMessage keeps trying the other handlers.
    /// </summary>
    private Boolean ProcessTicketMessage(String _message)
    {
      // Description: messages starting with '_' correspond to ticket messages
      if (_message[0] == '_')
      {
        TicketReceived _ticket;
        if (!ParseTicketMessage(_message, out _ticket))
        {
          Log.Message("ErrorParsing Message: " + _message);

          return false;
        }
        NoteCounterReceivedEvent(_ticket);

        return true;
      }

      return false;
    } // ProcessTicketMessage

    private Boolean ParseTicketMessage(String Message, out TicketReceived Ticket)
    {
      Ticket = null;

      // The 30 characters are 2 leading characters, 18 validation digits and 10 amount digits.
      // After the first two are removed, characters 0 to 17 give ValidationNumber and 18 to 27
      // give Amount.
      if (Message.Length == 30 )
      {
        Ticket = new TicketReceived();
        
        String _string = Message.Remove(0,2);
        Ticket.ValidationNumber = long.Parse(_string.Substring(0,18));
        Ticket.Amount = long.Parse(_string.Substring(18,10));
      }
      else
      {
        Log.Error("Incorrect ticket size: " + Message);

        return false;
      }

      return true;
    } // ParseTicketMessage

    private Boolean ProcessErrorMessage(String _message)
    {
      // Takes messages that start with an uppercase letter, other than the lone power-up letter.
      // It returns true only when an error event is raised. Two leading uppercase letters produce
      // a LABEL_RECEIVED notice but return false, so ReadMessage goes on and later logs the
      // message as unprocessed.
      if (char.IsUpper(_message[0]) && _message != POWER_UP)
      {
        // Send and Error Message
        ErrorReceived _error;
        InformationReceived _information;
        JetScanError _error_code;

        if (ParseErrorMessage(_message, out _error_code))
        {
          // Possible error of the machine
          _error = new ErrorReceived();
          _error.AlarmCode = _error_code.GetAlarmCode();
          _error.Severity = _error_code.GetAlarmSeverity();
          NoteCounterReceivedEvent(_error);

          return true;
        }
        else
        {
          // Else, it's possible inform about the current status
          if (_message.Length > 1 && char.IsUpper(_message[1]))
          {
            _information = new InformationReceived();
            _information.InformationType = InformationType.LABEL_RECEIVED;
            NoteCounterReceivedEvent(_information);
          }
        }
      }

      return false;
    }

    /// <summary>
    /// The first character's numeric code is cast to JetScanErrorCode. An optional second character
    /// that is not uppercase is kept as Denomination, while an uppercase one makes the parse fail.
    /// </summary>
    private Boolean ParseErrorMessage(String Message, out JetScanError ErrorCode)
    {
      ErrorCode = null;
      ErrorCode = new JetScanError();
      ErrorCode.Code = (JetScanErrorCode)Message[0];

      if (Message.Length > 1)
      {
        if (!char.IsUpper(Message[1]))
          ErrorCode.Denomination = Message[1];
        else
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Matches only the single-character power-up message.
    /// </summary>
    private Boolean ProcessInitializeMessage(String _message)
    {
      if (_message.Length == 1 && _message == POWER_UP)
      {
        InformationReceived _information = new InformationReceived();
        _information.InformationType = InformationType.NOTECOUNTER_INITIALIZED;
        NoteCounterReceivedEvent(_information);

        return true;
      }
      
      return false;
    }

    /// <summary>
    /// For messages of two or more characters, trims spaces, drops a leading STX and a trailing
    /// ETX, and trims again. STX, "M", ETX becomes "M". Shorter messages are returned unchanged.
    /// </summary>
    private String RemoveTrxParameters(String _message)
    {
      // Removes STX & ETX from the message
      if (_message.Length >= 2)
      {
        _message = _message.Trim(new Char[]{' '});
        if (Convert.ToByte(_message[0]) == STX)
        {
          _message = _message.Remove(0, 1);
        }

        if (Convert.ToByte(_message[_message.Length -1]) == ETX)
        {
          _message = _message.Remove(_message.Length - 1, 1);
        }
        _message = _message.Trim(new Char[]{' '});

      }
      
      return _message;
    }
    #region Logic methods

    /// <summary>
    /// Reads the denomination limits parameter, removes semicolons and pads one space on each side,
    /// e.g. "1;2" becomes " 12 ". It sends the result framed and requires an ACK.
    /// </summary>
    private Boolean SetStrapLimits()
    {
      String _limits;

      _limits = GeneralParam.GetString("Cage", "BillCounter.DenominationLimits"); 
      _limits = _limits.Replace(";","");
      _limits = _limits.PadLeft(_limits.Length + 1, ' ');
      _limits = _limits.PadRight(_limits.Length + 1, ' ');

      if (!SendCommand(_limits))
      {
        Log.Error(String.Format("Cannot set strap limits: {0}", _limits));

        return false;
      }

      return ReceiveACKCommand();
    }
    /// <summary>
    /// Sends the enum member's name as the command and requires an ACK.
    /// </summary>
    private Boolean SetOperatingMode(JetScanOperatingMode NewOperatingMode)
    {
      if (!SendCommand(NewOperatingMode.ToString()))
      {
        Log.Error(String.Format("Cannot Set Operating Mode: {0}", NewOperatingMode.ToString()));

        return false;
      }
      return ReceiveACKCommand();
    }
    /// <summary>
    /// Frames the command as STX, ASCII bytes, ETX, then turns it back into a string because
    /// ICommunication takes strings. Bytes below 0x80 map one to one under UTF-8. Any exception is
    /// logged and gives false.
    /// </summary>
    private Boolean SendCommand(String Command)
    {
      try
      {
        System.IO.MemoryStream _memory_stream = new System.IO.MemoryStream();
        _memory_stream.WriteByte(STX);
        _memory_stream.Write(System.Text.Encoding.ASCII.GetBytes(Command), 0, Command.Length);
        _memory_stream.WriteByte(ETX);
        Byte[] array = _memory_stream.ToArray();

        return m_communication.SendCommand(GetString(array));
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }
    #endregion

    #region "De/Encoding"

    /// <summary>
    /// Reads one reply and checks only its first byte. An empty reply throws on the index, which is
    /// caught and gives false.
    /// </summary>
    public Boolean ReceiveACKCommand()
    {
      try
      {
        string _message = String.Empty;
        
        if (!m_communication.ReceiveCommand(out _message))
        {
          Log.Message("ReceivedACKCommand: None message received");

          return false;
        }

        if (GetBytes(_message)[0] == NACK)
        {
          Log.Message("ReceivedACKCommand: Received NACK");

          return false;
        }

        if (GetBytes(_message)[0] == ACK)
        {
          return true;
        }

        Log.Message("ReceivedACKCommand: Unknown Message");

        return false;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }
    }

    #endregion

    #region "Initialize NoteCounters"
    /// <summary>
    /// Sends "R" and logs an error if no ACK follows; the result of the send itself is not checked.
    /// </summary>
    private void SetUpJetScan()
    {
      SendCommand("R");
      if (!ReceiveACKCommand())
      {
        Log.Error(String.Format("Configuration cannot be setted"));
      }
    }
    #endregion

    #region "Check Sum" 
    /// <summary>
    /// Subtracts 0x20 from each byte of "#1", giving 0x03 and 0x11, and compares them with bytes 1
    /// and 2 of Message. A message of 3 bytes or fewer returns false.
    /// </summary>
    public Boolean CheckSum(String Message)
    {
      Byte[] text_in_byte, hex_in_byte, byte_result;
      String text_string;
      int ten_hex = 0x20;

      text_string = "#1";
      byte_result = new Byte[2];

      hex_in_byte = System.Text.Encoding.UTF8.GetBytes(text_string);
      text_in_byte = System.Text.Encoding.UTF8.GetBytes(Message);

      if (text_in_byte.Length > 3)
      {
        byte_result[0] = text_in_byte[1];
        byte_result[1] = text_in_byte[2];
      }
      else
      {
        return false;
      }

      for (int i = 0; i < hex_in_byte.Length; i++)
      {
        hex_in_byte[i] = (Byte)(hex_in_byte[i]-ten_hex);        
      }

      return (byte_result[0] == hex_in_byte[0] && byte_result[1] == hex_in_byte[1]);
    }
    #endregion

    #region Encoding
    /// <summary>
    /// UTF-8 is used in both directions, matching GetString, so ASCII framing bytes round-trip
    /// unchanged.
    /// </summary>
    private static byte[] GetBytes(string str)
    {
      return new UTF8Encoding().GetBytes(str);
    }
    private static string GetString(byte[] bytes)
    {
      return System.Text.Encoding.UTF8.GetString(bytes);
    }
    #endregion
  }
}
