#region using
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Net.Sockets;

#endregion

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Specification Class for JetScan model 4090 & 4091.
  /// </summary>
  public class JetScan4091 : IScanner
  {

    #region Constants
    const byte STX = 0x02;
    const byte ETX = 0x03;
    const byte ACK = 0x06; // Acknowledgement
    const byte NACK = 0x15; // Negative Acknowledgement 

    const int ACK_TIMEOUT = 250; // ACK Timeout in miliseconds
    /// <summary>
    /// Number of read attempts per message in ReceiveCommand.
    /// </summary>
    const int NUM_RETRIES = 3;
    const int MAX_SIZE = 1024;

    const String STATUS = "S";
    const String POWER_UP = "M";

    #endregion

    #region Attributes
    private ICommunication m_communication;
    private CommunicationParams m_jetscan_config;

    // Thread
    private Thread m_thread;
    private ManualResetEvent ev_shutdown = new ManualResetEvent(false);
    private ManualResetEvent ev_resume = new ManualResetEvent(false);
    /// <summary>
    /// Checked once per loop pass; setting it ends the reading thread after its current pass.
    /// </summary>
    private Boolean m_stop_counting;

    private List<AcceptedCurrencies> m_currencies_accepted;
    private String m_configured_currency;

    #endregion

    #region Events 

    /// <summary>
    /// Occurs when the JetScan announce an event.
    /// </summary>
    public event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;

    #endregion 

    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="ConfigInfo">JetScan Parameters.</param>
    public JetScan4091(NoteCounterJetScan4091Info ConfigInfo)
    {
      String _scannerComName;
      Type _scanner_comtype;
      NoteCounterCommunication _communicationType = ConfigInfo.Communication;
      switch (_communicationType)
      {
        case NoteCounterCommunication.Serial:
          _scannerComName = "SerialCom";

          break;
        case NoteCounterCommunication.File:
          _scannerComName = "FileCom";

          break;
        default:

          _scannerComName = "";

          break;
      }

      // An unknown communication type gives an empty type name, and creating the instance then
      // fails.
      _scanner_comtype = Type.GetType("WELVOLIA.Common.NoteScanner." + _scannerComName);
      // The serial settings are passed even to FileCom, whose constructor ignores them.
      m_communication = (ICommunication)Activator.CreateInstance(_scanner_comtype, new object[] { ConfigInfo.m_serial_config });

      m_jetscan_config = new CommunicationParams()
      {
        ACK_TIMEOUT = JetScan4091.ACK_TIMEOUT,
        MAX_SIZE = JetScan4091.MAX_SIZE
      };

      m_currencies_accepted = ConfigInfo.m_currencies_accepted;
      m_configured_currency = ConfigInfo.ConfiguredCurrency;
      //Remove currencies with acceptor_id != accepted_currencies ['iso_code']
      for (int i = 0; i <= m_currencies_accepted.Count - 1; i++)
      {

        if (m_currencies_accepted[i].Currency != ConfigInfo.ConfiguredCurrency)
        {
          m_currencies_accepted.RemoveAt(i);
          i--;
        }
      }
    }

    #endregion

    #region IScanner Members
    /// <summary>
    /// Initializes the scanner.
    /// </summary> 
    /// <returns>Returns true if initialized is performed correctly.</returns>
    public bool Initialize()
    {
      try
      {
        if (!m_communication.Initialize(m_jetscan_config))
        {
          return false;
        }


        m_stop_counting = false;

        // The reading loop blocks on ev_resume, so it is set here to start or unpause reading.
        ev_resume.Set();

        // A thread that is still alive but in another state, such as Background, does not count as
        // running, so a second thread can start.
        if (m_thread == null || (m_thread.ThreadState != ThreadState.Running && m_thread.ThreadState != ThreadState.WaitSleepJoin))
        {
          // monitor thread is not running

          m_thread = new Thread(Thread);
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

    /// <summary>
    /// Returns true when the communication with JetScan has been established.
    /// </summary>
    /// <returns> Returns true if the serial port was initialized correctly</returns>
    public bool IsInitialized()
    {
      if (m_thread == null)
      {
        return false;
      }

      // Initialized needs both an open communication channel and a live reading thread.
      return (m_communication.IsInitialized() && m_thread.IsAlive);
    }

    /// <summary>
    /// Closes serial port connection.
    /// </summary>
    /// <returns> Returns true if the connection was closed correctly.</returns>
    public bool CloseConnection()
    {
      // The thread notices the stop flag only after the current read, and closes the channel in
      // its finally block.
      m_stop_counting = true;
      // Setting ev_resume releases a paused thread so it can see the stop flag and exit.
      ev_resume.Set();

      System.Threading.Thread _old_thread = m_thread;
      // Wait for the reading thread to finish, so a later Initialize cannot overlap with it.
      if (_old_thread != null && _old_thread != System.Threading.Thread.CurrentThread)
      {
        _old_thread.Join();
      }

      m_thread = null;
      return true;
    }

    /// <summary>
    /// Pauses the serial port read.
    /// </summary>
    public void PauseRead()
    {
      // Takes effect after the current read; the loop then blocks until ResumeRead or
      // CloseConnection.
      ev_resume.Reset();
    }

    /// <summary>
    /// Resumes the serial port read.
    /// </summary>
    public void ResumeRead()
    {
      ev_resume.Set();
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Receives a command since port. Every config retries.
    /// </summary>
    /// <param name="Message">Output message received.</param>
    /// <returns>Returns true if the message has been received correctly.</returns>
    private Boolean ReceiveCommand(out String Message)
    {
      String _aux;
      int _num_retries;
      bool _received = false;

      _num_retries = 0;
      _aux = String.Empty;
      Message = null;

      while (_num_retries < NUM_RETRIES)
      {
        _received = m_communication.ReceiveCommand(out _aux);
        // Text from every attempt is appended, so text from a failed attempt stays in front of the
        // final message.
        Message += _aux;

        if (_received)
        {
          break;
        }

        _num_retries++;
      }

      return _received;
    }

    /// <summary>
    /// This methods checks the events that comes from JetScan with timeout=60ms.
    /// </summary>
    private void Thread()
    {
      int _timeout = 0;

      try
      {
        while (!m_stop_counting)
        {
          // The first pass does not wait; later passes wait 60 ms after a handled message and 100
          // ms otherwise.
          System.Threading.Thread.Sleep(_timeout);

          if (!m_communication.IsInitialized())
          {
            if (!m_communication.Initialize(m_jetscan_config))
            {
              //An error has ocurred.
              ErrorReceived _error_app = new ErrorReceived();
              _error_app.AlarmCode = AlarmCode.Reader_Comunication_Error;
              _error_app.Severity = AlarmSeverity.Warning;
              // Without a subscriber this throws, which ends the loop and runs the outer handler.
              NoteCounterReceivedEvent(_error_app);
            }
          }
          else
          {

            if (ReadMessage())
            {
              _timeout = 60;
            }
            else
            {
              _timeout = 100;
            }
            // Blocks here while reading is paused.
            ev_resume.WaitOne();
          }
        }// While

      }
      catch (Exception _ex) // Error
      {
        Log.Exception(_ex); // Log the error.
        try
        {
          // An unknown error has Occurred
          ErrorReceived _error_app = new ErrorReceived();
          _error_app.AlarmCode = AlarmCode.Unknown;
          _error_app.Severity = AlarmSeverity.Error;
          NoteCounterReceivedEvent(_error_app);
        }
        catch
        {
        }
      }
      finally // Finish reading
      {

        // Close connection.
        try
        {
          // The channel is closed whichever way the loop ends.
          if (!m_communication.CloseConnection())
          {
            Log.Error(String.Format("Cannot Close Port Connection"));
          }
        }
        catch
        {
          // Close Connection Exception is catched in serial port driver 

          // No Action
        }
      }
    }  // END METHOD READ THREAD

    /// <summary>
    /// Reads a message and proceses it.
    /// </summary>
    private Boolean ReadMessage()
    {
      String _message;

      _message = String.Empty;

      try
      {
        if (ReceiveCommand(out _message))
        {
          // STX and ETX are removed before classifying by the first character.
          _message = RemoveTrxParameters(_message); // Remove STX, ETX

          if (_message.Length > 0)
          {
            // Order matters: a lowercase first character means notes, '_' a ticket, uppercase
            // other than "M" an error or label, and only "M" power-up.
            if (ProcessCurrencyMessage(_message))
            {
              return true;
            }
            if (ProcessTicketMessage(_message))
            {
              return true;
            }
            if (ProcessErrorMessage(_message))
            {
              return true;
            }
            if (ProcessInitializeMessage(_message))
            {
              return true;
            }

            Log.Message("NoteCounter: Unprocessed message: '" + _message + "'");
          }
        }
      }
      catch
      {
        //The readed message is not correct
        Log.Error("Undefined message received: " + _message);
        try
        {
          // An unknown error has Occurred
          ErrorReceived _error_app = new ErrorReceived();
          _error_app.AlarmCode = AlarmCode.Reader_Undefined_Message;
          _error_app.Severity = AlarmSeverity.Error;
          NoteCounterReceivedEvent(_error_app);
        }
        catch
        {
        }
      }
      return false;
    }

    /// <summary>
    /// Process the message to check  if it is a 
    /// currency event (a,b,c,d,e,f,g).
    /// </summary>
    private Boolean ProcessCurrencyMessage(String _message)
    {
      if (Char.IsLower(_message[0]))
      {
        List<NoteReceived> _list_currencies;
        // It is a currency message
        NotesReceived _notes = new NotesReceived();
        _notes.IsoCode = m_configured_currency;
        // A notes message is consumed even when no note was recognized; the notes event is then
        // not raised.
        if (ParseCurrenciesMessage(_message, out _list_currencies))
        {
          _notes.Notes = _list_currencies;
          NoteCounterReceivedEvent(_notes);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Function that parse a currency event message. 
    /// Unknown currencies are notified as information events.
    /// </summary>
    /// <param name="Message"> Message to parse.</param>
    /// <param name="_list_currencies">Output list of recognized notes.</param>
    /// <returns>Returns true if any note has been recognized.</returns>
    private Boolean ParseCurrenciesMessage(String Message, out List<NoteReceived> _list_currencies)
    {
      _list_currencies = new List<NoteReceived>();
      NoteReceived _currency;

      Boolean _readingMessage;
      Int32 _positionMessageToRead;
      String _current_message;

      Boolean currency_received;

      // Splitting on a capturing group keeps the letters; for example "a12c3" gives "", "a", "12",
      // "c", "3".
      String[] _message_to_process = new Regex(@"([abcdefg])").Split(Message);
      _readingMessage = false;
      _positionMessageToRead = 0;
      currency_received = false;

      while (!_readingMessage)
      {
        if (_message_to_process[_positionMessageToRead].Length > 0 && Char.IsLetter(_message_to_process[_positionMessageToRead][0]))
        {
          _currency = new NoteReceived();

          _current_message = _message_to_process[_positionMessageToRead];

          for (int j = 0; j < m_currencies_accepted.Count; j++)
          {
            currency_received = false;
            if (_current_message == m_currencies_accepted[j].Id)//Check IdCurrencyAcceptor                    
            {
              _currency.Denomination = m_currencies_accepted[j].Denomination;
              _positionMessageToRead++;
              // The element after the letter is the quantity; a letter at the very end throws
              // here.
              _currency.Quantity = Int32.Parse(_message_to_process[_positionMessageToRead]);
              _list_currencies.Add(_currency);
              currency_received = true;
            }
            if (currency_received)
            {
              break;
            }
          }

          // If the currency is not recognized by configuration, an error is raised. 
          if (!currency_received)
          {
            InformationReceived _news = new InformationReceived();
            _positionMessageToRead++;
            // An unrecognized letter still consumes its quantity, and is reported as
            // "letter-quantity", for example "g-5".
            _news.Info = _current_message + "-" + Int32.Parse(_message_to_process[_positionMessageToRead]);
            _news.InformationType = InformationType.UNDEFINED_CURRENCY;

            NoteCounterReceivedEvent(_news);
          }
        }
        _positionMessageToRead++;

        // If the message is not complitely read, other currency is in the buffer
        if (_positionMessageToRead >= _message_to_process.Length)
        {
          _readingMessage = true;
        }
      }

      return (_list_currencies.Count > 0);
    }

    /// <summary>
    /// Process the message to check  if it is a 
    /// ticket event  _ddddddddd_ddddddddd.
    /// </summary>
    private Boolean ProcessTicketMessage(String _message)
    {
      if (_message[0] == '_')
      {
        // It is a ticket message.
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
    }
    /// <summary>
    /// Function that parse a ticket event message. 
    ///  _ddddddddd_ddddddddd
    /// </summary>
    /// <param name="Message"> Message to parse.</param>
    /// <param name="Ticket">Output ticket.</param>
    private Boolean ParseTicketMessage(String Message, out TicketReceived Ticket)
    {
      Ticket = null;
      String _tmpValidation_number;
      // The length must be exactly 30: two leading characters, an 18-digit validation number and a
      // 10-digit amount.
      if (Message.Length == 30) // length = 2 + 18 + 10
      {
        Ticket = new TicketReceived();
        _tmpValidation_number = Message.Remove(0, 2);
        Ticket.ValidationNumber = Int64.Parse(_tmpValidation_number.Substring(0, 18));
        Ticket.Amount = Int64.Parse(_tmpValidation_number.Substring(18, 10));

      }
      else
      {
        //ERROR
        Log.Error("Incorrect ticket size: " + Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Process the message to check  if it is a error message.
    /// </summary>
    private Boolean ProcessErrorMessage(String _message)
    {
      // "M" is excluded because it is the power-up message.
      if (Char.IsUpper(_message[0]) && _message != POWER_UP)
      {
        JetScanError _error;
        ErrorReceived _error_app;
        InformationReceived _etiquetas;

        // Is an error message?
        if (ParseErrorMessage(_message, out _error))
        {
          // An error has Occurred
          _error_app = new ErrorReceived();
          _error_app.AlarmCode = _error.GetAlarmCode();
          _error_app.Severity = _error.GetAlarmSeverity();
          NoteCounterReceivedEvent(_error_app);
          return true;
        }
        else if (_message.Length > 1 && Char.IsUpper(_message[1])) //Etiqueta
        {
          _etiquetas = new InformationReceived();
          _etiquetas.InformationType = InformationType.LABEL_RECEIVED;

          NoteCounterReceivedEvent(_etiquetas);
        }
      }
      return false;
    }

    /// <summary>
    /// Function that parse a message and process an Error
    /// </summary>
    private Boolean ParseErrorMessage(String Message, out JetScanError ErrorCode)
    {

      ErrorCode = null;
      ErrorCode = new JetScanError(); // Received a known error 
      // The first character is cast straight to the error code, so any uppercase letter is
      // accepted, including ones the enum does not define.
      ErrorCode.Code = (JetScanErrorCode)Message[0]; // Set error code

      // A single character is an error without a denomination; a second uppercase character means
      // the message is not an error.
      if (Message.Length > 1)
      {
        //If it is an error, we can't have a uppercase.
        if (!Char.IsUpper(Message[1]))
        {
          ErrorCode.Denomination = Message[1]; // Set optional denomination code
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Process the message to check  if it is a initializatión message M.
    /// </summary>
    private Boolean ProcessInitializeMessage(String _message)
    {
      if (_message.Length == 1 && (_message == POWER_UP))
      {
        InformationReceived _power_up;
        _power_up = new InformationReceived();
        _power_up.InformationType = InformationType.NOTECOUNTER_INITIALIZED;
        NoteCounterReceivedEvent(_power_up);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes Trailing and Starting Parameters from a string  (STX,ETX)
    /// </summary>
    private String RemoveTrxParameters(String _message)
    {
      // Messages shorter than two characters are returned unchanged.
      if (_message.Length >= 2)
      {
        _message = _message.Trim(new char[] { ' ' });

        if (Convert.ToByte(_message[0]) == STX)
        {
          _message = _message.Remove(0, 1);   //Remove STX
        }

        if (Convert.ToByte(_message[_message.Length - 1]) == ETX)
        {
          _message = _message.Remove(_message.Length - 1, 1); // Remove ETX
        }
        _message = _message.Trim(new char[] { ' ' });
      }
      return _message;
    }

    /// <summary>
    /// Sets the StrapLimits.
    /// </summary>
    /// <returns> Returns true if the command ha been sent.</returns>
    private Boolean SetStrapLimits()
    {
      String denomination_limits = GeneralParam.GetString("Cage", "BillCounter.DenominationLimits");
      denomination_limits = denomination_limits.Replace(";", ""); ;

      String _message;

      // The limits are sent with one space before and after, once the ';' separators are removed.
      _message = denomination_limits.PadLeft(denomination_limits.Length + 1, ' ');
      _message = _message.PadRight(_message.Length + 1, ' ');

      if (!SendCommand(_message))
      {
        Log.Error(String.Format("Cannot set strap limits: {0}", _message));

        return false;
      }


      return ReceiveACKCommand();
    }

    /// <summary>
    /// Sets new operating mode.
    /// </summary>
    /// <param name="NewOperatingMode">The new operating mode.</param>
    /// <returns>Returns true if the command has been sent correctly.</returns>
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
    /// Checks if within the received information, the result of the  summation of all texts is equal to the last two characters. 
    /// If the result is incorrect a NoNtConfirm alarm is raised.
    /// </summary>
    /// <param name="Message">String that is going to be checked.</param>
    /// <returns>Returns true if the message string follows checksum rules.</returns>
    public Boolean CheckSum(String Message)
    {
      byte[] Data, Checksum, _messageByte;
      String _ComparationValue;
      Int32 _numOfDecrement = 32;


      // The expected checksum is "#1" with 32 subtracted from each byte; it is compared with bytes
      // 1 and 2 of the message.
      _ComparationValue = "#1";
      Data = new byte[2];
      Checksum = System.Text.Encoding.UTF8.GetBytes(_ComparationValue);
      _messageByte = System.Text.Encoding.UTF8.GetBytes(Message);

      // Messages of three bytes or fewer fail the check.
      if (_messageByte.Length > 3)
      {
        Data[0] = _messageByte[1];
        Data[1] = _messageByte[2];
      }
      else
      {
        return false;
      }

      for (int i = 0; i < Checksum.Length; i++)
      {
        Checksum[i] = (Byte)(Checksum[i] - _numOfDecrement);
      }

      return Data.SequenceEqual(Checksum);
    }

    private static Byte[] GetBytes(String str)
    {
      return new UTF8Encoding().GetBytes(str);
    }
    private static String GetString(Byte[] bytes)
    {
      return System.Text.Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Receives the ACK.
    /// </summary>
    /// <returns>Returns true if no error occurs.</returns>
    public bool ReceiveACKCommand()
    {
      try
      {
        string _message = String.Empty;

        // Receive indicator

        if (!m_communication.ReceiveCommand(out _message))
        {
          Log.Message("ReceivedACKCommand: None message received");

          return false;
        }

        // Only the first byte of the reply is tested; an empty reply throws and is logged,
        // returning false.
        if (GetBytes(_message)[0] == JetScan4091.NACK)
        {
          Log.Message("ReceivedACKCommand: Received NACK");
            
          return false;
        }

        if (GetBytes(_message)[0] == JetScan4091.ACK)
        {
          return true;
        }
        Log.Message("ReceivedACKCommand: Unknown Message");

        return false;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }
    /// <summary>
    /// Sets up the JetScan in serial mode.
    /// </summary>
    private void SetUpJetScan()
    {
      // Put the JetScan in Serial Mode.
      SendCommand(JetScanOperatingMode.R.ToString());

      if (!ReceiveACKCommand())
      {
        Log.Error(String.Format("Configuration cannot be setted"));
      }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Sends a command by port. Every config retries.
    /// </summary>
    /// <returns> Returns true if command has been sent correctly.</returns>
    private Boolean SendCommand(String Command)
    {
      try
      {
        // Send a command, start + command + end
        MemoryStream outStream = new MemoryStream();
        outStream.WriteByte(STX);
        // The ASCII byte count equals Command.Length only for ASCII text; other characters become
        // '?'.
        outStream.Write(System.Text.Encoding.ASCII.GetBytes(Command), 0, Command.Length);
        outStream.WriteByte(ETX);
        Byte[] bytes = outStream.ToArray();

        // The frame is STX, command, ETX, decoded back to a string for the channel.
        return m_communication.SendCommand(GetString(bytes));
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }
  #endregion 

  } // JetScan4091 class
}
