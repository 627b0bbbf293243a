/*
 * Chooses and owns one scanner and moves its events onto a dedicated worker thread. The
 * constructor builds DummyScan when the Cage general parameter enables it; otherwise it
 * instantiates the type named by ConfigInfo.Model through reflection. Scanner events are queued,
 * ev_pending is signalled, and MessagesThread dequeues each item and raises
 * NoteCountReceivedEvent. InitializeScanner must run before events flow. CloseScanner signals
 * ev_shutdown so the thread leaves its loop, and ResetScanner re-subscribes, replaces the queue
 * and starts a fresh thread.
 */
namespace WELVOLIA.Common.NoteScanner
{
  using System;
  using System.IO.Ports;
  using System.Threading;
  using Bralavia.Constants.Legacy;
  using Bralavia.Logger;
  using Bralavia.Utilities;

  public class ScannerManager
  {
    private IScanner m_scanner;
    private WaitableQueue m_queue;
    private Thread m_thread;
    private readonly NoteCounterInfo m_note_counter_info;

    public event NoteCounterReceivedEventHandler NoteCountReceivedEvent;

    #region " Constructor"

    private Boolean IsDummyScanner
    {
      // Read on each access, so the setting is evaluated at the time the constructor runs; it
      // defaults to false when absent.
      get { return GeneralParam.GetBoolean("Cage", "BillCounter.DummyScanner.Enabled", false); }
    }

    /// <summary>
    /// Signalled by every enqueue, and reset by the worker when the queue turns out empty.
    /// </summary>
    private ManualResetEvent ev_pending = new ManualResetEvent(false);
    private ManualResetEvent ev_shutdown = new ManualResetEvent(false);
    public ScannerManager(NoteCounterInfo ConfigInfo)
    {
      Type _type;

      if (IsDummyScanner)
      {
        _type = typeof(DummyScan);
        // The cast requires the configuration to be a NoteCounterDummyScanInfo, or the constructor
        // throws InvalidCastException.
        m_scanner = new DummyScan((NoteCounterDummyScanInfo)ConfigInfo);
      }
      else
      {
        // Model must be a class name in this namespace whose constructor accepts this
        // configuration; if Type.GetType finds nothing, _type is null and CreateInstance throws.
        _type = Type.GetType(String.Format("WELVOLIA.Common.NoteScanner.{0}", ConfigInfo.Model));
        m_scanner = (IScanner)Activator.CreateInstance(_type, ConfigInfo);
      }

      m_scanner.NoteCounterReceivedEvent += m_scanner_NoteCountReceivedEvent;
      m_queue = new WaitableQueue();
      // Created but not started; an unstarted thread is not alive, so InitializeScanner replaces
      // it.
      m_thread = new Thread(MessagesThread);
      m_note_counter_info = ConfigInfo;
    }
    #endregion

    #region " Public Methods"

    /// <summary>
    /// Open Scanner according model selected
    /// </summary>
    /// <returns></returns>
    public bool InitializeScanner()
    {
      try
      {
        #region "Model Selected"
        // A false result from the scanner leaves the worker thread unstarted.
        if (!m_scanner.Initialize())
        {
          return false;
        }
        #endregion

        #region "Thread Creation"
        // Starts a thread only when none is running, so a repeated call does not add a second
        // consumer.
        if (m_thread == null || !m_thread.IsAlive)
        {
          ev_shutdown.Reset();

          m_thread = new Thread(MessagesThread);
          m_thread.SetApartmentState(ApartmentState.STA);
          m_thread.Name = "ScannerManagerThread";
          m_thread.Start();
        }
        #endregion

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("Error Initializing BillCounter: " + ex.Message);
      }

      return false;
    } // Initialize

    public Boolean IsInitialized()
    {
      return (m_scanner != null) && m_scanner.IsInitialized();
    }
    #endregion

    #region "private methods"

    /// <summary>
    /// Thread for receive events and transport to user interface
    /// </summary>
    public void MessagesThread()
    {
      try
      {
        Object _obj;
        int _time_queue_sleep;
        WaitHandle[] _wait_objects;

        _time_queue_sleep = 100;
        _wait_objects = new WaitHandle[2];
        _wait_objects[0] = ev_pending;
        _wait_objects[1] = ev_shutdown;

        while (!ev_shutdown.WaitOne(0))
        {
          // Wakes on a new item, on shutdown, or after the timeout, whichever comes first.
          WaitHandle.WaitAny(_wait_objects, _time_queue_sleep, false);

          // When nothing is dequeued, the wait timeout grows from 100 to 1000 and stays there, and
          // ev_pending is cleared so the next wait blocks until an enqueue or shutdown.
          if (!m_queue.Dequeue(out _obj, 500))
          {
            _time_queue_sleep = 1000;
            ev_pending.Reset();
            continue;
          }

          // Handlers therefore run on ScannerManagerThread, one event at a time, in queue order.
          NotifyEvent((IScanned)_obj);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        // Any exception ends the loop. Subscribers get a last Unknown alarm, and failures while
        // raising it, including having no subscriber, are swallowed.
        try
        {
          ErrorReceived _error = new ErrorReceived();
          // Error Desconocido
          _error.AlarmCode = AlarmCode.Unknown;
          _error.Severity = AlarmSeverity.Error;
          NoteCountReceivedEvent(_error);
        }
        catch { }
      }
    }

    private void NotifyEvent(IScanned IScanned)
    {
      try
      {
        // Items dequeued while no handler is attached are dropped.
        if (NoteCountReceivedEvent != null)
        {
          NoteCountReceivedEvent(IScanned);
        }
      }
      catch (ObjectDisposedException ex)
      {
        Log.Error("Se cerró la ventana de forma inesperada durante la inserción de elementos en UI: " + ex.Message);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return;
    }

    public Boolean IsEventHandlerRegistered()
    {
      return (NoteCountReceivedEvent != null);
    }

    /// <summary>
    /// Runs on whatever thread the scanner raises its event on; it only queues the item and wakes
    /// the worker.
    /// </summary>
    private void m_scanner_NoteCountReceivedEvent(IScanned ReceivedEvent)
    {
      m_queue.Enqueue(ReceivedEvent);
      ev_pending.Set();
    }
    #endregion

    public void CloseScanner()
    {
      if (m_scanner != null)
      {
        try
        {
          // Close Scanner
          m_scanner.CloseConnection();
        }
        catch
        {
          Log.Error("Error Closing Scanner");
        }

        // When the user changes the properties of the serial port (BaudRate, DataBits, ...), 
        // the process is not releasing the object SerialPort in a better way, then a new instance is done in
        // the next call to ScannerManager.InitializeScanner() method.
        m_scanner = null;
      }

      // The worker sees this on its next loop check and exits.
      ev_shutdown.Set();

      // Destroy Thread so that scanner can be properly reinitialized
      m_thread = null;
    }

    public void PauseScanner()
    {
      m_scanner.PauseRead();
    }

    public void ResumeScanner()
    {
      m_scanner.ResumeRead();
    }

    public void ResetScanner()
    {
      m_scanner.ResetScanner();

      // Removing the handler before adding it keeps exactly one subscription, even if this runs
      // repeatedly.
      m_scanner.NoteCounterReceivedEvent -= m_scanner_NoteCountReceivedEvent;
      m_scanner.NoteCounterReceivedEvent += m_scanner_NoteCountReceivedEvent;

      // A new queue discards any events not yet delivered.
      m_queue = new WaitableQueue();

      m_thread = new Thread(MessagesThread);

      try
      {
        ev_shutdown.Reset();

        m_thread = new Thread(MessagesThread);
        m_thread.SetApartmentState(ApartmentState.STA);
        m_thread.Name = "ScannerManagerThread";
        m_thread.Start();
      }
      catch (Exception _ex)
      {
        Log.Error("Error Resetting BillCounter: " + _ex.ToString());
      }
    }
  }
}
