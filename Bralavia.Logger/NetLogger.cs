/*
 * Writes network events to hourly files. Add formats each event on the caller's thread into a line
 * with fixed-width Who and event columns and queues it. A thread started by the constructor takes
 * the lines off the queue and appends them to files in ..\LogFiles\NetLog named by date and hour.
 * The same thread also deletes .txt files there through Tools.ClearHistoryLogFiles with 7, first
 * about five minutes after construction and then hourly. Close waits one second, aborts the thread
 * and closes the current file.
 */
using System;
using System.Threading;
using System.IO;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace Bralavia.Logger
{
  public class NetLogger : INetLogger
  {
    /// <summary>
    /// Time of the next purge; only the writer thread checks it and moves it forward.
    /// </summary>
    private DateTime clear_date;
    WaitableQueue netlogger_queue;
    Thread th;
    StreamWriter file;

    public NetLogger()
    {
      netlogger_queue = new WaitableQueue();

      DirectoryInfo base_dir = new DirectoryInfo("..\\LogFiles\\NetLog");
      if (!base_dir.Exists)
      {
        base_dir.Create();
      }

      clear_date = DateTime.Now.AddMinutes(5);

      th = new Thread(NetLoggerThread);
      th.Start();
    }

    public void Close()
    {
      Thread.Sleep(1000);
      th.Abort();
      if (file != null)
      {
        file.Close();
        file = null;
      }
    }

    public void Add(NetEvent Event, string Who, string Msg)
    {
      String event_log;
      String _event_str;
      String _who_str;
      DateTime _now = DateTime.Now;
      _event_str = Event.ToString();

      // DataReceived and DataSent are never logged. Incoming message events get a "-->" marker and
      // sent messages a "<--" marker, so the column shows direction.
      switch (Event)
      {
        case NetEvent.DataReceived:
          return;
        case NetEvent.DataSent:
          return;

        case NetEvent.MessageReceived:
        case NetEvent.MessageFormatError:
          _event_str = "-->  " + _event_str;
          break;
        case NetEvent.MessageSent:
          _event_str = " <-- " + _event_str;
          break;
        default:
          break;
      }

      // Pads the event column to at least 20 characters but never cuts it, unlike Who. Example:
      // "Connected" (9 characters) gets 11 trailing spaces.
      while (_event_str.Length < 20)
      {
        _event_str = _event_str + " ";
      }

      _who_str = Who;
      while (_who_str.Length < 20)
      {
        _who_str = _who_str + " ";
      }
      if (_who_str.Length > 20)
      {
        _who_str = _who_str.Substring(0, 20);
      }

      // The timestamp comes from _now, taken once on entry, so a retried enqueue keeps the
      // original time. After three failed attempts, 20 ms apart, the event is dropped.
      for (int i = 0; i < 3; i++)
      {
        try
        {
          event_log = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
          event_log = event_log + " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
          event_log = event_log + "." + _now.Millisecond.ToString("000");

          event_log = event_log + " " + _who_str + " " + _event_str + " " + Msg;
          netlogger_queue.Enqueue(event_log);
        }
        catch
        {
          Thread.Sleep(20);
          continue;
        }
        break;
      }
    }

    private void NetLoggerThread()
    {  
      String _log_str;
      String next_file_name;
      DateTime _now;
      DateTime _last_date;
      
      file = null;
      // Starting from a day in the past makes the first line open a file.
      _last_date = DateTime.Now.AddDays(-1);
      
      while (true)
      {
        _log_str = (String)netlogger_queue.Dequeue();

        if (clear_date <= DateTime.Now)
        {
          Tools.ClearHistoryLogFiles("..\\LogFiles\\NetLog", "*.txt", 7);
          clear_date = DateTime.Now.AddHours(1);
        }

        // Up to three attempts, 20 ms apart; after the third failure the line is dropped.
        for (int i = 0; i < 3; i++)
        {
          try
          {
            _now = DateTime.Now;
            if (_last_date.Year != _now.Year || _last_date.Month != _now.Month || _last_date.Day != _now.Day || _last_date.Hour != _now.Hour)
            {
              if (file != null)
              {
                file.Close();
              }
              // Name is NETLOG_ plus yyyyMMdd plus the hour and "00". Example: hour 14 gives a
              // name ending "_1400.txt". The file is opened in append mode, so existing lines are
              // kept.
              next_file_name = "..\\LogFiles\\NetLog\\NETLOG_";
              next_file_name = next_file_name + _now.Year.ToString("0000") + _now.Month.ToString("00") + _now.Day.ToString("00");
              next_file_name = next_file_name + "_" + _now.Hour.ToString("00") + "00";
              next_file_name += ".txt";
              file = new StreamWriter(next_file_name, true);
            }
            file.WriteLine(_log_str);
            break;
          }
          catch
          {
            Thread.Sleep(20);
          }
        }
      }
    }
  }
}
