/*
 * Writes log text to a daily file per machine under ..\LogFiles, named
 * <BaseName>_yyyyMMdd_<MachineName>.txt. WriteLine only queues the text. A background thread
 * started by a constructor dequeues it, formats it with FormatEvent and appends it, and it also
 * deletes old history files once a day. Close stops accepting lines, queues a final message and
 * waits up to five seconds for the thread to finish. FormatEvent is static and is also used by
 * ConsoleLogger.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;


namespace WELVOLIA.Common
{
  public class SimpleLogger : ILogger
  {
    /// <summary>
    /// Retention passed to the history cleanup: 90 days with the two-argument constructor, 31 with
    /// the one-argument constructor, which overwrites it.
    /// </summary>
    private Int16 m_days_to_delete_log = 90;
    private bool m_hourly = false;

    public SimpleLogger(String BaseName)
    {
      this.m_log_queue = new WaitableQueue();
      DirectoryInfo di;

      // Create LogFiles folder if it doesn't exits
      di = new DirectoryInfo("..\\LogFiles");
      if (!di.Exists)
      {
        di.Create();
      }

      m_base_name = BaseName;

      m_days_to_delete_log = 31;
      // Cleanup runs once at construction, then again at each following midnight, checked whenever
      // the thread takes an item.
      Misc.ClearHistoryLogFiles("..\\LogFiles", "*.txt", 31);
      m_next_history_clear = DateTime.Now.AddDays(1).Date;

      th = new System.Threading.Thread(SimpleLoggerThread);
      // A background thread does not keep the process alive, so lines still queued when the
      // process exits without Close are not written.
      th.IsBackground = true;
      th.Start();
    }

    public SimpleLogger(String BaseName, bool Hourly)
    { SimpleLoggerInit(BaseName, Hourly); }

    #region ILogger Members

    public void Close(String Log)
    {
      // Order matters. m_stopping is set first so that later WriteLine calls are ignored, then the
      // final message is queued, and only then is m_stop set, so the thread cannot see m_stop with
      // an empty queue before the final message is in. Join gives up after 5000 ms.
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
      if (this.m_stopping)
      {
        return;
      }

      this.m_log_queue.Enqueue(Log);
    }
    #endregion

    /// <summary>
    /// These initializers run before either constructor body even though they are declared here;
    /// m_log_queue is null until a constructor assigns it.
    /// </summary>
    private DateTime m_next_history_clear;
    private WaitableQueue m_log_queue = null;
    private string m_base_name;
    private bool m_stopping = false;
    private bool m_stop = false;
    private Thread th;

    private void SimpleLoggerInit(String BaseName, bool Hourly)
    {
      this.m_log_queue = new WaitableQueue();
      DirectoryInfo di;

      // Create LogFiles folder if it doesn't exits
      di = new DirectoryInfo("..\\LogFiles");
      if (!di.Exists)
      {
        di.Create();
      }

      m_base_name = BaseName;
      m_hourly = Hourly;
      
      Misc.ClearHistoryLogFiles("..\\LogFiles", "*.txt", m_days_to_delete_log);
      m_next_history_clear = DateTime.Now.AddDays(1).Date;

      th = new System.Threading.Thread(SimpleLoggerThread);
      th.IsBackground = true;
      th.Start();
    }

    public static String FormatEvent(String Event)
    {
      StringBuilder _line;
      String _ret;
      String _str;
      String _res;
      String _msg;

      _line = new StringBuilder();
      _line.AppendLine();

      // Create Line Start
      _str = _line.ToString();
      DateTime _now;

      _now = DateTime.Now;
      _ret = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
      _ret += " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
      _ret += "." + _now.Millisecond.ToString("000");

      _res = "";
      // The timestamp "yyyy/MM/dd HH:mm:ss.fff" is 23 characters, so _res holds 22 spaces. With "|
      // " the continuation prefix is 24 characters, matching the timestamp plus its separating
      // space, so continued lines start in the same column as the first.
      while (_res.Length < _ret.Length - 1)
      {
        _res += " ";
      }
      _res = _str + _res + "| ";

      _msg = Event;

      // Leading and trailing line breaks are removed first, so a newline, "A", a newline, "B" and
      // a newline become "A" plus newline plus "B": the stamped line "A" and a "| B" continuation.
      // Event must not be null.
      while (_msg.StartsWith(_str))
      {
        _msg = _msg.Substring(_msg.IndexOf(_str) + _str.Length);
      }

      while (_msg.EndsWith(_str))
      {
        _msg = _msg.Substring(0, _msg.LastIndexOf(_str));
      }

      _ret = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
      _ret += " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
      _ret += "." + _now.Millisecond.ToString("000");

      _ret = _ret + " " + _msg.Replace(_str, _res);

      return _ret;
    }

    private void SimpleLoggerThread()
    {
      String _item; //Queue item
      Object _obj;
      String line;

      while (true)
      {
        // The stop test runs before each wait, so after Close the thread writes the remaining
        // items and exits once the queue is empty.
        if (m_stop && m_log_queue.Count == 0) break;

        // Waits at most one hour; on timeout the text "..." is written, so an idle logger still
        // adds a stamped line every hour.
        if (this.m_log_queue.Dequeue(out _obj, (int)3600 * 1000))
          _item = (String)_obj;
        else
          _item = "...";

        if (m_next_history_clear <= DateTime.Now)
        {
          Misc.ClearHistoryLogFiles("..\\LogFiles", "*.txt", m_days_to_delete_log);
          m_next_history_clear = DateTime.Now.AddDays(1).Date;
        }

        for (int i = 0; i < 3; i++)
        {
          try
          {
            DateTime _actual;

            _actual = DateTime.Now;
            // The file is opened for append and closed for each line, and the date in its name is
            // taken at the time of writing.
            using (StreamWriter file = new StreamWriter("..\\LogFiles\\" + m_base_name + "_" + _actual.Year.ToString("0000") + _actual.Month.ToString("00") + _actual.Day.ToString("00") + "_" + Environment.MachineName + ".txt", true))
            {
              line = FormatEvent(_item);
              file.WriteLine(line);
              file.Close();
            }
            break;
          }
          catch
          {
            // A failed write waits one second and retries; after three failures the item is
            // dropped.
            Thread.Sleep(1000);
          }
        }
      }
    }

  }
}
