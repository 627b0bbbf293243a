using System;

using System.Linq;
using System.Threading;
using System.Security.Cryptography;

using System.Net.Sockets;

namespace WELVOLIA.Common.NoteScanner
{
  public delegate void NoteCounterReceivedEventHandler(IScanned ReceivedEvent);

  /// <summary>
  ///  Class that manages the bill counter.
  /// </summary>
  public class ScannerManager
  {
    // Attributes
    private IScanner m_scanner;
    /// <summary>
    /// Decouples the scanner's reading thread from subscribers: events are queued here and raised
    /// from MessagesThread.
    /// </summary>
    private WaitableQueue m_queue;

    private ManualResetEvent ev_pending = new ManualResetEvent(false);
    private ManualResetEvent ev_shutdown = new ManualResetEvent(false);
    private Thread m_thread;

    #region Events

    /// <summary>
    /// Fires when a message is received from the bill counter.
    /// </summary>
    public event NoteCounterReceivedEventHandler NoteCountReceivedEvent;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ScannerManager(NoteCounterInfo ConfigInfo)
    {
      Type _scanner_type;
      _scanner_type = Type.GetType("WELVOLIA.Common.NoteScanner." + ConfigInfo.Model);
      m_scanner = (IScanner)Activator.CreateInstance(_scanner_type, new object[] { ConfigInfo });
      m_scanner.NoteCounterReceivedEvent += new NoteCounterReceivedEventHandler(m_scanner_NoteCountReceivedEvent);
      m_queue = new WaitableQueue();


      // This thread is never started; InitializeScanner replaces it with a new one.
      m_thread = new Thread(MessagesThread);
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// This method controls the Events that comes from JetScan, receives the events and send it to the suscribed ones.
    /// </summary>
    public void MessagesThread()
    {
      Object _scanned_message;
      int _wait_hint = 100;
      WaitHandle[] _wait_handles;

      try
      {
        _wait_handles = new WaitHandle[] { ev_pending, ev_shutdown };

        // The loop runs until CloseScanner sets ev_shutdown.
        while (!ev_shutdown.WaitOne(0))
        {
          // The wait result is ignored; the wait only paces the loop, and its length drops back to
          // the previous hint only while messages keep arriving.
          WaitHandle.WaitAny(_wait_handles, _wait_hint, false);

          // check incoming messages
          if (!m_queue.Dequeue(out _scanned_message, 500))
          {
            // After an empty dequeue the loop waits up to 1000 ms between checks until ev_pending
            // is set again.
            _wait_hint = 1000;
            ev_pending.Reset();

            continue;
          }

          // Each queued item is assumed to implement IScanned, since only the scanner callback
          // enqueues.
          NotifyEvent((IScanned)_scanned_message);
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        try
        {
          ErrorReceived _error_app = new ErrorReceived();
          _error_app.AlarmCode = AlarmCode.Unknown;
          _error_app.Severity = AlarmSeverity.Error;
          // Raised directly without a null check; the surrounding empty catch absorbs the failure
          // when nobody is subscribed.
          NoteCountReceivedEvent(_error_app);
        }
        catch
        {
        }
      }
    }
    /// <summary>
    /// Initializes the Bill Counter, sets the operating mode to idle.
    /// </summary>
    public bool InitializeScanner()
    {
      try
      {

        // Initializes Bill Counter
        if (!m_scanner.Initialize())
        {
          return false;
        }

        // Starts Thread to check Messages queue
        if (m_thread == null || !m_thread.IsAlive)
        {
          ev_shutdown.Reset();
          m_thread = new Thread(MessagesThread);
          // The thread is STA so that handlers it calls run in a single-threaded apartment.
          m_thread.SetApartmentState(ApartmentState.STA);
          m_thread.Name = "ScannerManagerThread";
          m_thread.Start();
        }


        return true;
      }
      catch (Exception _ex)
      {
        Log.Error("Error Initializing BillCounter: " + _ex.Message);

        return false;
      }

    }

    /// <summary>
    /// Close and Release resources used by Bill Counter Manager
    /// </summary>
    public void CloseScanner()
    {
      // Free used resources
      if (m_scanner != null)
      {
        try
        {
          m_scanner.CloseConnection();
        }
        catch
        {
          Log.Error("Error Closing Scanner");
        }
        m_scanner = null;
      }

      // Shutdown is signalled after the scanner is closed, so events already queued may still be
      // delivered once the loop wakes.
      ev_shutdown.Set();
      m_thread = null;
    }

    /// <summary>
    /// Pauses the reading of the bill counter.
    /// </summary>
    public void PauseScanner()
    {
      m_scanner.PauseRead();
    }
    /// <summary>
    /// Resumes the reading of the bill counter.
    /// </summary>
    public void ResumeScanner()
    {
      m_scanner.ResumeRead();
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Notifies a message to GUI
    /// </summary>
    /// <param name="IScanned"></param>
    private void NotifyEvent(IScanned IScanned)
    {
      try
      {
        if (NoteCountReceivedEvent != null)
        {
          NoteCountReceivedEvent(IScanned);
        }
      }
      catch (ObjectDisposedException _ex)
      {
        // An ObjectDisposedException means the receiving window was closed while items were being
        // added, so it is logged and not rethrown.
        Log.Error("Se cerró la ventana de forma inesperada durante la inserción de elementos en UI: " + _ex.Message);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    public Boolean IsEventHandlerRegistered()
    {
      return (NoteCountReceivedEvent != null);
    }
    #endregion

    #region Callback Events from BillCounter

    /// <summary>
    /// Runs on the scanner's reading thread; only queues the event and wakes MessagesThread.
    /// </summary>
    void m_scanner_NoteCountReceivedEvent(IScanned ReceivedEvent)
    {
      m_queue.Enqueue(ReceivedEvent);
      ev_pending.Set();
    }
    #endregion
  } // scannermanager
}
