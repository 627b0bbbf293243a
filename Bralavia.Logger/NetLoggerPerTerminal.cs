/*
 * Writes network events to a separate daily file for each terminal. Add builds the same
 * fixed-width line as NetLogger and queues it. A thread started in the constructor takes each
 * line, cuts out the Who column, and appends the line to NETLOG_yyyyMMdd_<key>.txt in
 * ..\LogFiles\NetLog, opening and closing the file for every line. Lines whose key holds a colon
 * after its first character are skipped. The same thread deletes .txt files there with
 * Tools.ClearHistoryLogFiles and 7, about five minutes after construction and then hourly.
 */
using System;
using System.Threading;
using System.IO;
using Bralavia.Logger;
using Bralavia.Utilities;


namespace Bralavia.Logger
{
  public class NetLoggerPerTerminal : INetLogger
  {
    private DateTime clear_date;

    private WaitableQueue netlogger_per_term_queue;

    public NetLoggerPerTerminal()
    {
      netlogger_per_term_queue = new WaitableQueue();

      Thread th = new Thread(NetLoggerPerTerminalThread);
      th.Start();

      DirectoryInfo base_dir = new DirectoryInfo("..\\LogFiles\\" + "\\NetLog");
      if (!base_dir.Exists)
      {
        base_dir.Create();
      }

      clear_date = DateTime.Now.AddMinutes(5);
    }

    /// <summary>
    /// No file stays open between lines, so there is nothing to close here.
    /// </summary>
    public void Close()
    {
    }
    /// <summary>
    /// Same formatting as NetLogger.Add. The Who column, padded or cut to exactly 20 characters, is
    /// what the writer thread later cuts back out as the file key.
    /// </summary>
    public void Add(NetEvent Event, string Who, string Msg)
    {
      String event_log;
      String _event_str;
      String _who_str;
      DateTime _now = DateTime.Now;

      _event_str = Event.ToString();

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

      for (int i = 0; i < 3; i++)
      {
        try
        {
          event_log = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
          event_log = event_log + " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
          event_log = event_log + "." + _now.Millisecond.ToString("000");

          event_log = event_log + " " + _who_str + " " + _event_str + " " + Msg;
          netlogger_per_term_queue.Enqueue(event_log);
        }
        catch
        {
          Thread.Sleep(20);
          continue;
        }
        break;
      }

    }

    private void NetLoggerPerTerminalThread()
    {
      String _log_str;
      String _next_file_name;
      DateTime _now;
      String _siteid_pt;

      while (true)
      {
        _log_str = (String)netlogger_per_term_queue.Dequeue();

        if (clear_date <= DateTime.Now)
        {
          Tools.ClearHistoryLogFiles("..\\LogFiles\\NetLog", "*.txt", 7);
          clear_date = DateTime.Now.AddHours(1);
        }

        _now = DateTime.Now;
        // Takes the text between the line's second and third spaces. The timestamp holds one space
        // and is followed by another, so this is the Who column up to its first space. Example:
        // Who "T0042" gives "T0042"; an empty Who gives an empty key.
        _siteid_pt = _log_str.Substring(_log_str.IndexOf(" ", _log_str.IndexOf(" ") + 1) + 1, (_log_str.IndexOf(" ", _log_str.IndexOf(" ", _log_str.IndexOf(" ") + 1) + 1) - (_log_str.IndexOf(" ", _log_str.IndexOf(" ") + 1) + 1)));

        if (_siteid_pt.LastIndexOf(":") > 0)
        {
          continue;
        }
        _next_file_name = "..\\LogFiles\\NetLog\\NETLOG_" + _now.Year.ToString("0000") + _now.Month.ToString("00") + _now.Day.ToString("00") + "_" + _siteid_pt  + ".txt";

        // Three attempts, 20 ms apart, then the line is dropped.
        for (int i = 0; i < 3; i++)
        {
          try
          {
            using (StreamWriter file = new StreamWriter(_next_file_name, true))
            {
              file.WriteLine(_log_str);
              file.Flush();
              file.Close();
            }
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
