/*
 * Writes ILogger text to daily files. WriteLine queues messages, and a background thread formats
 * each with FormatEvent and appends it to <BaseName>_yyyyMMdd_<machine name>.txt in ..\LogFiles,
 * opening the file for each line. Close marks the logger as stopping so later WriteLine calls are
 * ignored, queues one last message, and waits up to five seconds for the thread to empty the queue
 * and exit. Old .txt files in ..\LogFiles are deleted at construction and then the first time the
 * thread wakes after each midnight.
 */
using System;
using System.IO;
using System.Text;
using Bralavia.Utilities;
using System.Threading;

namespace Bralavia.Logger
{
  public class SimpleLogger : ILogger
  {
    /// <summary>
    /// The midnight after the last purge; the writer thread purges once this time is reached.
    /// </summary>
    private DateTime m_next_history_clear;
    private WaitableQueue m_log_queue;
    private String m_base_name;
    /// <summary>
    /// m_stopping makes WriteLine ignore new calls, and m_stop lets the thread exit once the queue
    /// is empty; Close sets both.
    /// </summary>
    private Boolean m_stopping = false;
    private Boolean m_stop = false;
    private Boolean m_hourly = false;    
    private Thread th;

    /// <summary>
    /// Days of history kept at start and by the daily purge: 31 for the one-argument constructor.
    /// </summary>
    private short m_days_to_delete_log = 90;//3 Months

    public SimpleLogger(String BaseName)
    {
      m_log_queue = new WaitableQueue();
      DirectoryInfo _base_dir = new DirectoryInfo("..\\LogFiles");
      if (!_base_dir.Exists)
      {
        _base_dir.Create();
      }
      m_base_name = BaseName;

      m_days_to_delete_log = 31;
      Tools.ClearHistoryLogFiles("..\\LogFiles", "*.txt", 31);
      m_next_history_clear = DateTime.Now.AddDays(1).Date;
      th = new Thread(SimpleLoggerThread);
      th.IsBackground = true;
      th.Start();
    }

    public SimpleLogger(String BaseName, Boolean Hourly)
    {
      SimpleLoggerInit(BaseName, Hourly);
    }

    /// <summary>
    /// The order matters. m_stopping is set before the last message is queued, so no WriteLine text
    /// can follow it. m_stop is set only after, so the thread cannot see an empty queue and exit
    /// first. If the thread is not done within 5000 ms, Close returns anyway.
    /// </summary>
    public void Close(String Log)
    {
      m_stopping = true;
      m_log_queue.Enqueue(Log);
      m_stop = true;
      th.Join(5000);
    }

    public void Close()
    {
      Close("");
    }

    public void WriteLine(String Log)
    {
      if (m_stopping)
      {
        return;
      }
      m_log_queue.Enqueue(Log);
    }

    /// <summary>
    /// Setup for the two-argument constructor. Its purge uses the field's starting value of 90
    /// days, because this path does not change it.
    /// </summary>
    private void SimpleLoggerInit(String BaseName, Boolean Hourly)
    {
      m_log_queue = new WaitableQueue();
      DirectoryInfo _base_dir = new DirectoryInfo("..\\LogFiles");
      if (!_base_dir.Exists)
      {
        _base_dir.Create();
      }
      m_base_name = BaseName;
      m_hourly = Hourly;

      Tools.ClearHistoryLogFiles("..\\LogFiles", "*.txt", m_days_to_delete_log);
      
      m_next_history_clear = DateTime.Now.AddDays(1).Date;
      th = new Thread(SimpleLoggerThread);
      th.IsBackground = true;
      th.Start();
    }

    /// <summary>
    /// Puts a yyyy/MM/dd HH:mm:ss.fff timestamp before the event, strips leading and trailing
    /// newlines, and indents each inner line under the timestamp behind a "| " gutter. Example:
    /// "a", a newline, "b" becomes the timestamp, a space and "a", then a new line of 22 spaces
    /// followed by "| b".
    /// </summary>
    public static String FormatEvent(String Event)
    {
      StringBuilder _nl = new StringBuilder();
      // AppendLine adds Environment.NewLine, so only that exact sequence counts as a line break.
      _nl.AppendLine(); 

      String nl;
      String _str_log_date;
      String blanks;
      String _event;
      DateTime _now;

      nl = _nl.ToString();
      _now = DateTime.Now;

      _str_log_date = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
      _str_log_date = _str_log_date + " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
      _str_log_date = _str_log_date + "." + _now.Millisecond.ToString("000");
      blanks = "";
      while (blanks.Length < _str_log_date.Length - 1)
      {
        blanks += " ";
      }
      blanks = nl + blanks + "| ";

      _event = Event;
      // An event made only of newlines ends up empty, leaving just the timestamp and a space.
      while (_event.StartsWith(nl))
      {
        _event = _event.Substring(_event.IndexOf(nl) + nl.Length);
      }
      while (_event.EndsWith(nl))
      {
        _event = _event.Substring(0, _event.LastIndexOf(nl));
      }

      _str_log_date = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
      _str_log_date = _str_log_date + " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
      _str_log_date = _str_log_date + "." + _now.Millisecond.ToString("000");
      _event = _event.Replace(nl, blanks);

      _str_log_date = _str_log_date + " " + _event;

      return _str_log_date;
    }

    private void SimpleLoggerThread()
    {
      String _event;
      String _str_log_date;
      Object _item;
      DateTime now;
      
      while (true)
      {
        // Checked before each wait: after Close, the thread keeps writing until the queue is
        // empty, then exits.
        if (m_stop && m_log_queue.Count == 0)
        {
          break;
        }
        // Waits up to one hour. On timeout it writes "...", so the file gets at least one line an
        // hour and the daily purge check still runs.
        if (m_log_queue.Dequeue(out _item, 60 * 60 * 1000))
        {
          _event = (String)_item;
        }
        else
        {
          _event = "...";
        }
        if (m_next_history_clear <= DateTime.Now)
        {
          Utilities.Tools.ClearHistoryLogFiles("..\\LogFiles", "*.txt", m_days_to_delete_log);
          m_next_history_clear = DateTime.Now.AddDays(1).Date;
        }

        // Up to three attempts, one second apart. The file name is rebuilt on each attempt, so its
        // date is the date of the write, not of the enqueue.
        for (int i = 0; i < 3; i++)
        {
          try
          {
            now = DateTime.Now;
            using (StreamWriter _sw = new StreamWriter("..\\LogFiles\\" + m_base_name + "_" + now.Year.ToString("0000") + now.Month.ToString("00") + now.Day.ToString("00") + "_" + System.Environment.MachineName + ".txt", true))
            {
              _str_log_date = FormatEvent(_event);
              _sw.WriteLine(_str_log_date);
              _sw.Close();
            }
            break;
          }
          catch
          {
            Thread.Sleep(1000);
          }
        }
      }
    }
  }
}
