/*
 * Intercepts keyboard messages for the whole application to tell fast device input, such as card
 * swipes and scanner codes, from normal typing, and delivers decoded readings to whichever
 * registered control has focus. Init installs one shared instance as a message filter and also
 * wires external barcode and NFC readers to the same delivery path. FilterMessage buffers each
 * WM_CHAR and counts WM_KEYUPs. On Enter or after a 35 ms pause, NotifyOrRepost decides whether
 * the buffer is a reading, which goes to NotifyDataRead, or typing, which is posted back to its
 * windows and let through when it returns. Buffers, counters and the listener list are guarded by
 * m_sync, and listener callbacks are issued while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WELVOLIA.Common.DeviceAsKeyboardReaders;
using Bralavia.Utilities;

namespace WELVOLIA.Common
{
  public class KeyboardMessageFilter : IMessageFilter
  {
    /// <summary>
    /// The single instance created by Init; while it is null, RegisterHandler and UnregisterHandler
    /// do nothing.
    /// </summary>
    private static KeyboardMessageFilter m_base = null;

    /// <summary>
    /// Created only when LKS_WITEK_BARCODE_READER parses to a positive number.
    /// </summary>
    private static Interfaces.IDataReadingDevice m_reader = null;
    /// <summary>
    /// A flyer reading is delivered only when the whole cleaned buffer has exactly this many
    /// characters.
    /// </summary>
    public const Int32 FLYER_LENGTH = 6;

    #region "Just for Magnetic Stripe Validator"


    // Ignore a read of the same card repeated by: 
    private static Int32 _ignoreRepeatedCardBy = 5000;      // If the time between reads if less than this value (in milliseconds) then ignore the card reading.
    private static Stopwatch _timer = new Stopwatch();     // Time the time between readings.
    private static String _lastReadCard = "";               // Store the last card reading to check if it's the same as new one.


    #endregion


    /// <summary>
    /// WM_KEYUP messages seen since the current buffer began; reset when a character arrives on an
    /// empty queue, and compared with the buffer length to tell typing from a device burst.
    /// </summary>
    private Int32 m_num_key_ups = 0;
    /// <summary>
    /// How many more buffered characters than counted key-ups are tolerated before the buffer is
    /// treated as typing and reposted; never below 1.
    /// </summary>
    private static Int32 m_num_extra_keyups = 1;
    /// <summary>
    /// Tick count when the current buffer started; used only for the elapsed time written to the
    /// console.
    /// </summary>
    private static Int32 m_tick_start = 0;
    /// <summary>
    /// Time of the last progress notification; reset when a new buffer starts, so the first one
    /// comes at least 100 ticks in.
    /// </summary>
    private static Int32 m_tick_reading = 0;
    /// <summary>
    /// Which of the two alternating progress events was sent last.
    /// </summary>
    private static KbdMsgEvent m_last_reading = KbdMsgEvent.EventReading1;

    // Posts a message to the message queue of a thread.
    [DllImport("user32.dll")]
    private static extern IntPtr PostMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);

    /// <summary>
    /// Private message id, WM_USER (0x0400) plus 0xF0, posted to this thread to make the filter
    /// repost buffered characters.
    /// </summary>
    public const Int32 WM_KB_WEDGE_REPOST_EVENT = 0x0400 + 0xF0;

    /// <summary>
    /// Must run once before RegisterHandler has any effect; later calls do nothing because m_base
    /// is already set.
    /// </summary>
    public static void Init()
    {
      Int32 _num_extra_keyups;

      if (m_base == null)
      {
        _num_extra_keyups = 1;
        try
        {
          // A missing or non-numeric variable makes TryParse yield 0, which Max raises to 1; e.g.
          // "3" gives 3 and "-2" gives 1.
          Int32.TryParse(Environment.GetEnvironmentVariable("LKS_KEYBOARD_FILTER_KEYUP"), out _num_extra_keyups);
          _num_extra_keyups = Math.Max(1, _num_extra_keyups);
        }
        catch
        {
        }
        m_num_extra_keyups = Math.Max(1, _num_extra_keyups);

        m_base = new KeyboardMessageFilter();
        // From here every message pumped by Application on this thread passes through
        // PreFilterMessage first.
        Application.AddMessageFilter(m_base);

        try
        {
          // The same local is reused as the barcode reader switch; any positive value enables the
          // reader.
          Int32.TryParse(Environment.GetEnvironmentVariable("LKS_WITEK_BARCODE_READER"), out _num_extra_keyups);
          if (_num_extra_keyups > 0)
          {
            m_reader = new DeviceAsKeyboardReaders.BarcodeReader();
            // Device readers bypass the key-stroke buffer and report whole strings through
            // NotifyBarcodeRead.
            m_reader.OnDataRead += m_base.NotifyBarcodeRead;
            m_reader.StartReader();
          }
          _num_extra_keyups = Math.Max(1, _num_extra_keyups);
        }
        catch
        {
        }

        // An NFC reader is attached only when the factory returns one.
        var _reader = NFCReaderFactory.Builder();

        if (_reader != null)
        {
          _reader.OnDataRead += m_base.NotifyBarcodeRead;
          _reader.StartReader();
        }
      }
    }

    /// <summary>
    /// Replaces any listener already registered for Ctrl, so each control has at most one, and the
    /// newest registration is looked up first.
    /// </summary>
    public static void RegisterHandler(Control Ctrl, BarcodeType FilterType, KbdMsgFilterHandler Handler)
    {
      if (m_base == null) { return; }
      m_base.PushHandler(new KbdMsgFilterListener(Ctrl, FilterType, Handler, true));
    }

    /// <summary>
    /// Listeners are matched by control alone, so every listener for Ctrl is removed whichever
    /// handler it holds.
    /// </summary>
    public static void UnregisterHandler(Control Ctrl, KbdMsgFilterHandler Handler)
    {
      if (m_base == null) { return; }
      m_base.PopHandler(Ctrl);
    }

    #region IMessageFilter Members

    /// <summary>
    /// Returning true swallows the message so it is not dispatched to its window; false lets it
    /// through.
    /// </summary>
    bool IMessageFilter.PreFilterMessage(ref Message Message)
    {
      return FilterMessage(ref Message);
    }

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE : User - defined class that contains information about a 
    //           Windows message. 
    //
    //  PARAMS:
    //      - INPUT:
    //          - Control Ctrl: Control that must have focus to filter events
    //          - BarcodeType FilterType: Filter events to this barcode type only
    //          - KbdMsgFilterHandler Handler: Callback function
    //          - Control Listening: Filter events or not
    //
    private class KbdMsgFilterListener
    {
      internal Control m_ctrl;
      internal KbdMsgFilterHandler m_handler;
      /// <summary>
      /// When false, Notify drops every event.
      /// </summary>
      internal bool m_listening;
      /// <summary>
      /// The kind of reading the control wants; it selects which branch of NotifyDataRead or
      /// NotifyBarcodeRead delivers to it.
      /// </summary>
      internal BarcodeType m_filter;

      internal KbdMsgFilterListener(Control Ctrl, BarcodeType FilterType, KbdMsgFilterHandler Handler, bool Listening)
      {
        m_ctrl = Ctrl;
        m_handler = Handler;
        m_listening = Listening;
        m_filter = FilterType;
      }

      /// <summary>
      /// Without a control the handler is called synchronously on the calling thread; with one,
      /// BeginInvoke queues the call on the control's UI thread and returns without waiting for it.
      /// </summary>
      internal void Notify(KbdMsgEvent Type, Object Barcode)
      {
        if (!m_listening) { return; }
        if (m_handler == null) { return; }

        if (m_ctrl == null)
        {
          m_handler(Type, Barcode);

          return;
        }

        object[] _args = { Type, Barcode };
        m_ctrl.BeginInvoke(m_handler, _args);
      }
    }

    // This class is a collection of KbdMsgFilterListener objects. 
    private class KbdMsgFilterListenerStack : List<KbdMsgFilterListener>
    {
    }

    private IntPtr m_window = IntPtr.Zero;
    /// <summary>
    /// WM_CHAR messages captured and withheld from their windows while a possible reading is in
    /// progress.
    /// </summary>
    private Queue<Message> m_queue = new Queue<Message>();
    private Queue<String> m_code = new Queue<String>();
    private Object m_sync = new Object();
    /// <summary>
    /// Copies of the last batch posted back by RepostMessages, in order, so each can be recognised
    /// and let through when it returns as WM_CHAR.
    /// </summary>
    private Queue<Message> m_repost_queue = new Queue<Message>();

    /// <summary>
    /// Forms timer, ticking on the UI thread; it is restarted on every captured character, so it
    /// fires only after 35 ms with no new character.
    /// </summary>
    private Timer m_repost_timer = new Timer();    // For repost event control

    private KbdMsgFilterListenerStack m_listeners = new KbdMsgFilterListenerStack();

    /// <summary>
    /// When false, FilterMessage lets every message through untouched.
    /// </summary>
    private bool m_enabled = true;

    private KeyboardMessageFilter()
    {
      m_repost_timer = new Timer();
      m_repost_timer.Interval = 35;
      m_repost_timer.Tick += RepostTimerTick;
    }

    /// <summary>
    /// PopHandler runs under the same lock because Monitor is re-entrant, and it also drops
    /// listeners whose controls are disposed.
    /// </summary>
    private void PushHandler(KbdMsgFilterListener Listener)
    {
      lock (m_sync)
      {
        PopHandler(Listener.m_ctrl);
        m_listeners.Add(Listener);
      }
    }

    /// <summary>
    /// Compacts the list in place, keeping order: entries whose control is Ctrl or is disposed are
    /// skipped and the tail is trimmed. E.g. [A, B(disposed), C] with Ctrl A becomes [C]. A null
    /// Ctrl removes listeners registered without a control.
    /// </summary>
    private void PopHandler(Control Ctrl)
    {
      lock (m_sync)
      {
        Int32 _last_item;

        _last_item = 0;
        // Move in-use items to the beginning and find the last one
        for (Int32 _idx = 0; _idx < m_listeners.Count; _idx++)
        {
          if (m_listeners[_idx].m_ctrl != Ctrl && (m_listeners[_idx].m_ctrl == null || !m_listeners[_idx].m_ctrl.IsDisposed))
          {
            m_listeners[_last_item++] = m_listeners[_idx];
          }
        }
        // Remove out-of-use last items
        while (m_listeners.Count > _last_item)
        {
          m_listeners.RemoveAt(m_listeners.Count - 1);
        }
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : This method pull messages from m_queue queue an post them to window queue
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:
    //      
    private void RepostMessages()
    {
      Message _message;

      lock (m_sync)
      {
        //add repost flags to not intercept them later
        m_repost_queue.Clear();

        // Posting keeps order, so the copies come back as WM_CHAR in the same order and
        // FilterMessage matches them by peeking at the head of m_repost_queue; copies from an
        // earlier batch that have not yet returned are no longer recognised after the clear.
        while (m_queue.Count > 0)
        {
          _message = m_queue.Dequeue();

          m_repost_queue.Enqueue(_message);
          PostMessage(_message.HWnd, _message.Msg, _message.WParam, _message.LParam);
        }
      }
    }

    /// <summary>
    /// Sends a progress event during long readings, but only once more than 25 characters are
    /// buffered and at least 100 elapsed ticks (per Tools.GetElapsedTicks) have passed since the
    /// previous one. It alternates EventReading0 and EventReading1 so each call differs from the
    /// last.
    /// </summary>
    private void NotifyReading()
    {
      KbdMsgFilterListener _listener;

      lock (m_sync)
      {
        if (m_queue.Count <= 25)
        {
          return;
        }
        if (Tools.GetElapsedTicks(m_tick_reading) < 100)
        {
          return;
        }
        m_tick_reading = Environment.TickCount;

        if (m_last_reading == KbdMsgEvent.EventReading0)
        {
          m_last_reading = KbdMsgEvent.EventReading1;
        }
        else
        {
          m_last_reading = KbdMsgEvent.EventReading0;
        }

        _listener = GetListener();
        if (_listener == null || !_listener.m_listening)
        {
          return;
        }

        // Listeners with the default filter get no progress events.
        if (_listener.m_filter != default(BarcodeType))
        {
          _listener.Notify(m_last_reading, null);
        }
      }  // lock
    }

    /// <summary>
    /// Scans newest first, so the most recently registered control that passes IsFocused wins; any
    /// exception yields null.
    /// </summary>
    private KbdMsgFilterListener GetListener()
    {
      try
      {
        lock (m_sync)
        {
          for (Int32 _idx = m_listeners.Count - 1; _idx >= 0; _idx--)
          {
            if (IsFocused(m_listeners[_idx].m_ctrl))
            {
              return m_listeners[_idx];
            }
          }
        }
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// True when Ctrl is visible and focused, when a visible ancestor is focused, or when its
    /// top-level ancestor is the active form. A null Ctrl throws on the first check and ends up
    /// false, so listeners registered without a control are never selected.
    /// </summary>
    private Boolean IsFocused(Control Ctrl)
    {
      try
      {
        if (Ctrl.IsDisposed)
        {
          return false;
        }
        if (!Ctrl.Visible)
        {
          return false;
        }
        if (Ctrl.Focused)
        {
          return true;
        }
        Control _ctrl = Ctrl;
        while (_ctrl.Parent != null)
        {
          _ctrl = _ctrl.Parent;
          if (!_ctrl.IsDisposed && _ctrl.Visible && _ctrl.Focused)
          {
            return true;
          }
        }

        // _ctrl is now the top of the parent chain, so any visible control on the active form
        // counts as focused.
        if (Form.ActiveForm != null && Form.ActiveForm == _ctrl)
        {
          return true;
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Handles complete strings from the barcode and NFC readers. A string equal to the last
    /// delivered one is ignored while _timer shows under 5000 ms, and the timer restarts on every
    /// reading not ignored, whether delivered or not. E.g. X is delivered at 0 s and an unparsable
    /// Y arrives at 1 s; when X arrives at 2 s the timer shows 1 s and the last delivered string is
    /// X, so X is ignored.
    /// </summary>
    private void NotifyBarcodeRead(Object sender, String ReadBarcode)
    {
      Barcode _barcode;
      KbdMsgFilterListener _listener;
      lock (m_sync)
      {
        if (_timer.IsRunning
          && _lastReadCard == ReadBarcode
          && _timer.ElapsedMilliseconds < _ignoreRepeatedCardBy)
        {
          return;
        }

        _timer.Stop();
        _timer.Reset();
        _timer.Start();
        _listener = GetListener();

        if (_listener == null || !_listener.m_listening)
        {
          return;
        }
        // Only parsed barcodes are delivered; the any-filters accept every type, and other filters
        // accept only their own.
        if (Common.Barcode.TryParse(ReadBarcode, out _barcode))
        {
          if (
            _listener.m_filter == BarcodeType.FilterAnyBarcode 
            || _listener.m_filter == BarcodeType.FilterAnyTito 
            || _listener.m_filter == BarcodeType.FilterAny
            || _listener.m_filter == _barcode.Type
            )
          {
            _lastReadCard = ReadBarcode;
            _listener.Notify(KbdMsgEvent.EventBarcode, _barcode);
          }
        }
      } // lock

    }

    /// <summary>
    /// Turns the buffered characters into one reading for the focused listener. With no listener
    /// the buffer is discarded, not reposted. Otherwise EventReadEnd is sent last through the
    /// finally block, on every return and on an exception.
    /// </summary>
    private void NotifyDataRead()
    {
      String _buf;
      System.Windows.Forms.Message _message;
      Int32 _char_int;
      Barcode _barcode;
      KbdMsgFilterListener _listener;
      String[] _tracks;

      Console.WriteLine(String.Format("Reading: {0} ms.", Tools.GetElapsedTicks(m_tick_start)));

      lock (m_sync)
      {
        _listener = GetListener();
        if (_listener == null || !_listener.m_listening)
        {
          m_queue.Clear();

          return;
        }

        try
        {
          _buf = "";
          while (m_queue.Count > 0)
          {
            _message = m_queue.Dequeue();
            // For WM_CHAR, WParam holds the character code.
            _char_int = (Int32)_message.WParam;
            _buf += ((Char)(_char_int)).ToString();
          }

          // Carriage returns are dropped and the text is uppercased, so parsers and begin-mark
          // checks see uppercase only.
          _buf = _buf.Replace("\r", "");

          _buf = _buf.ToUpper();

          // A non-empty buffer with no end mark still yields one track, the whole buffer less a
          // leading begin mark, so the branches below apply to plain scans too.
          _tracks = MagneticStripe.SplitTracks(_buf);
          if (_tracks.Length > 0)
          {
            if (_listener.m_filter == BarcodeType.FilterTrackData)
            {
              _listener.Notify(KbdMsgEvent.EventTrackData, _tracks[0]);

              return;
            }

            if (_listener.m_filter == BarcodeType.FilterBankCard)
            {
              MagneticStripeBankCard _bank;

              if (MagneticStripeBankCard.TryParse(_buf, out _bank))
              {
                _listener.Notify(KbdMsgEvent.EventBankCard, _bank);
              }

              return;
            }

            // Flyer checks the cleaned buffer, not a track, so begin and end marks count toward
            // the six characters.
            if (_listener.m_filter == BarcodeType.Flyer)
            {
              if (_buf.Length == Common.KeyboardMessageFilter.FLYER_LENGTH)
              {
                _listener.Notify(KbdMsgEvent.EventFlyer, _buf);
              }
              
              return;
            }
            // Get the first track
            _buf = _tracks[0];
          }

          // When tracks were found, barcode parsing sees only the first one; e.g. "%123?" becomes
          // "123".
          if (Common.Barcode.TryParse(_buf, out _barcode))
          {
            Boolean _barcode_notify = false;
            switch (_listener.m_filter)
            {
              // Gift and the any-filters accept any parsed barcode type.
              case BarcodeType.Gift:
              case BarcodeType.FilterAnyBarcode:
              case BarcodeType.FilterAnyTito:
              case BarcodeType.FilterAny:
                _barcode_notify = true;
                break;

              case BarcodeType.Account:
                _barcode_notify = false;

                //Review if the Barcode type is an Account or an External Loyalty Program code.
                if (!CardTrackData.AdmitAnyData())
                {
                  _barcode_notify = _listener.m_filter == _barcode.Type;
                  break;
                }

                //If so, the frame read is converted into a barcode with Type=BarcodeType.Account and subtype=ExternalTrackData
                               
                if (CardTrackData.IsTrackData(_buf))
                {
                  _barcode = new Common.Barcode(new ExternalTrackData(_buf));

                  _barcode_notify = true;
                }

                // Reaching here without IsTrackData means nothing is delivered, even for a parsed
                // account barcode.
                break;

              default:
                _barcode_notify = _listener.m_filter == _barcode.Type;
                break;
            }

            if (_barcode_notify)
            {
              _listener.Notify(KbdMsgEvent.EventBarcode, _barcode);
            }

            return;
          }

          // Unparsable text goes out as EventNotValid only to FilterAny listeners; the default
          // filter gets EventReading0, and other filters get nothing before EventReadEnd.
          if (_listener.m_filter == BarcodeType.FilterAny)
          {
            _listener.Notify(KbdMsgEvent.EventNotValid, _buf);

            return;
          }

          if (_listener.m_filter == default(BarcodeType))
          {
            _listener.Notify(KbdMsgEvent.EventReading0, null);
          }
        }
        finally
        {
          _listener.Notify(KbdMsgEvent.EventReadEnd, null);
        }
      }  // lock
    }

    /// <summary>
    /// Decides what a finished buffer is. E.g. 10 characters with 4 key-ups: 4 &lt; 10/2 = 5, so
    /// the characters are handed back as typing through the posted repost event; with 5 key-ups
    /// they are decoded by NotifyDataRead. Five characters or fewer are always handed back.
    /// </summary>
    private void NotifyOrRepost()
    {
      lock (m_sync)
      {
        m_repost_timer.Stop();

        //Service EntranceRegistrator sends a messages every time a Timer_Wizard_ticked event occurs. those messages causes Bralavia to enter here. 
        //to ensure that a message is a repost message lets check the number of key_up messages is 2 times grater than the number of key_down messages.
        if (m_queue.Count <= 5 || this.m_num_key_ups < (m_queue.Count / 2))
        {
          // A null window handle posts to this thread's queue, so the event reaches FilterMessage,
          // which calls RepostMessages.
          PostMessage(IntPtr.Zero, WM_KB_WEDGE_REPOST_EVENT, IntPtr.Zero, IntPtr.Zero);
        }
        else
        {
          NotifyDataRead();
        }
      }
    }

    private void RepostTimerTick(object sender, EventArgs e)
    {
      NotifyOrRepost();
    }

    /// <summary>
    /// Called for every message on the UI thread. It handles key down (0x0100), key up (0x0101),
    /// character (0x0102) and the private repost event, and lets all other messages through.
    /// </summary>
    private bool FilterMessage(ref Message Message)
    {
      Message _message;
      int _num_queue;

      lock (m_sync)
      {
        if (!m_enabled)
        {
          return false;
        }

        _num_queue = m_queue.Count;
        switch (Message.Msg)
        {
          case 0x0100:
            // Enter (virtual key 13) after at least five buffered characters ends the reading at
            // once, and the Enter itself is swallowed.
            if (Message.WParam.ToInt32() == 13 && m_queue.Count >= 5)
            {
              NotifyOrRepost();
              return true;
            }

            return false;

          case 0x0101:
            // Key-ups are counted but never withheld.
            m_num_key_ups += 1;
            return false;

          case WM_KB_WEDGE_REPOST_EVENT:
            RepostMessages();
            return true;

          case 0x0102:
            // Stopped here and restarted below, so the 35 ms timeout counts from the latest
            // character.
            m_repost_timer.Stop();

            // Check if we get a message we've posted.
            if (m_repost_queue.Count > 0)
            {
              Message _repost_message = m_repost_queue.Peek();
              // A match with the head is one of the reposted characters; it is let through and not
              // buffered again.
              if (_repost_message.HWnd == Message.HWnd &&
                   _repost_message.Msg == Message.Msg &&
                   _repost_message.WParam == Message.WParam &&
                   _repost_message.LParam == Message.LParam)
              {
                _repost_message = m_repost_queue.Dequeue();
                return false;
              }
            }

            _message = new Message();
            _message.HWnd = Message.HWnd;
            _message.Msg = Message.Msg;
            _message.WParam = Message.WParam;
            _message.LParam = Message.LParam;
            _message.Result = Message.Result;

            // First character of a new buffer, so the key-up count and start times are reset.
            if (_num_queue == 0)
            {
              m_num_key_ups = 0;

              m_tick_start = Environment.TickCount;
              m_tick_reading = Environment.TickCount;
            }
            m_queue.Enqueue(_message);

            // Check this character
            if (m_queue.Count > m_num_key_ups + m_num_extra_keyups)
            {
              // Characters have outpaced key-ups by more than the tolerance. E.g. with tolerance 1
              // and 2 key-ups, the 4th character (4 > 3) sends the whole buffer, this one
              // included, back to the windows, and this copy is swallowed because its repost will
              // arrive.
              RepostMessages();
              return true;
            }
            m_repost_timer.Start();
            NotifyReading();

            // Buffered characters stay withheld until NotifyOrRepost or RepostMessages decides
            // what happens to them.
            return true;

          default:
            return false;
        }  // switch
      } // lock
    }

  }
}
