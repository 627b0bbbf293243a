/*
 * Records network events in one file per day for each source name under ..\LogFiles\NetLog. Add
 * filters and formats an event on the caller's thread and queues the line. A thread started in the
 * constructor dequeues each line, reads the source field back out of the text, and appends the
 * line to that source's daily file, opening and closing it for every line. Close has no body, so
 * it does not stop the writer thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


using System.IO;


namespace WELVOLIA.Common
{
  public class NetLoggerPerTerminal : INetLogger
  {
    private DateTime clear_date;
    /// <summary>
    /// Lines travel from Add to the writer thread only through this queue; Add never touches files.
    /// </summary>
    WaitableQueue netlogger_per_term_queue;

    public NetLoggerPerTerminal()
    {
      netlogger_per_term_queue = new WaitableQueue();
      Thread _th = new Thread(NetLoggerPerTerminalThread);
      _th.Start();

      DirectoryInfo _di;

      // Create LogFiles\NetLog folder if it doesn't exits
      _di = new DirectoryInfo("..\\LogFiles\\\\NetLog");
      if (!_di.Exists)
      {
        _di.Create();
      }

      // Cleanup first becomes due five minutes after construction, and the writer thread moves it
      // one hour ahead each time it runs.
      clear_date = DateTime.Now.AddMinutes(5);
    }

    public void Close()
    {
    }

    public void Add(NetEvent Event, string Who, string Msg)
    {
      string _event_alias;
      string _terminal_alias;
      DateTime _now;

      _now = DateTime.Now; 

      _event_alias = Event.ToString();
      // DataReceived and DataSent return without producing a line; message events get an arrow in
      // front of the event name.
      switch (Event)
      {
        case NetEvent.DataReceived: return;
        case NetEvent.DataSent: return;

        case NetEvent.MessageReceived:
        case NetEvent.MessageFormatError:
          {
            _event_alias = "-->  " + _event_alias;
          }
          break;

        case NetEvent.MessageSent:
          {
            _event_alias = " <-- " + _event_alias;
          }
          break;
      }

      // Event text is padded to 20 characters but never cut. The source name is made exactly 20
      // characters by padding or truncation, and Who must not be null.
      while (_event_alias.Length < 20)
      {
        _event_alias += " ";
      }

      _terminal_alias = Who;
      while (_terminal_alias.Length < 20)
      {
        _terminal_alias += " ";
      }

      if (_terminal_alias.Length > 20)
      {
        _terminal_alias = _terminal_alias.Substring(0, 20);
      }

      // Stores the event into the queue in order to send it to the logger thread.
      for (int i = 0; i < 3; i++)
      {
        try
        {
          string _log_msg;
          // The line is laid out as date, time, source, event and text separated by single spaces;
          // the writer thread locates the source by counting those spaces.
          _log_msg = _now.Year.ToString("0000") + "/" + _now.Month.ToString("00") + "/" + _now.Day.ToString("00");
          _log_msg += " " + _now.Hour.ToString("00") + ":" + _now.Minute.ToString("00") + ":" + _now.Second.ToString("00");
          _log_msg += "." + _now.Millisecond.ToString("000");

          _log_msg = _log_msg + " " + _terminal_alias + " " + _event_alias + " " + Msg;

          netlogger_per_term_queue.Enqueue(_log_msg);

          break;
        }
        catch
        {
          // A failed attempt waits 20 ms; after three failures the event is dropped.
          System.Threading.Thread.Sleep(20);
        }
      }
    }

    private void NetLoggerPerTerminalThread()
    {
      string stackItem;

      while (true)
      {
        // Get Item from the Queue
        stackItem = (string)this.netlogger_per_term_queue.Dequeue();

        // Clear log files and update clear time.
        if (clear_date <= DateTime.Now)
        {
          // Checked only after a line arrives, since Dequeue blocks while the queue is empty.
          Misc.ClearHistoryLogFiles("..\\LogFiles\\NetLog", "*.txt", 7);
          clear_date = DateTime.Now.AddHours(1);
        }

        string _terminal_name;
        string _event_date;
        DateTime _now;

        // The file date comes from the time of writing, not from the timestamp inside the line, so
        // a line queued just before midnight can land in the next day's file.
        _now = DateTime.Now;

        // The terminal name is the field that follows the date and the time
        _terminal_name = stackItem.Substring(stackItem.IndexOf(" ", stackItem.IndexOf(" ") + 1) + 1,
                                            stackItem.IndexOf(" ", stackItem.IndexOf(" ", stackItem.IndexOf(" ", stackItem.IndexOf(" ") + 1) + 1) + 1) -
                                            (stackItem.IndexOf(" ", stackItem.IndexOf(" ") + 1) + 1));

        // The extracted text runs from after the second space to before the fourth space, so it
        // begins with the source field. The line is written only if that text has no colon, or if
        // its last colon is at index 0; text containing "A:B", for example, is skipped.
        if (_terminal_name.LastIndexOf(":") <= 0)
        {
          // The path is ..\LogFiles\NetLog\NETLOG_yyyyMMdd_<extracted text>.txt, which gives one
          // file per day per source.
          _event_date = "..\\LogFiles\\NetLog\\NETLOG_" + _now.Year.ToString("0000") + _now.Month.ToString("00") + _now.Day.ToString("00") +
                       "_" + _terminal_name + ".txt";

          // Add to the LogFiles
          for (int i = 0; i < 3; i++)
          {
            try
            {
              // The file is opened in append mode, then flushed and closed for every line, so no
              // handle is kept between lines. A failure waits 20 ms and retries, up to three
              // attempts.
              StreamWriter w = new StreamWriter(_event_date, true);

              w.WriteLine(stackItem);
              w.Flush();

              w.Close();
              break;
            }
            catch
            {
              System.Threading.Thread.Sleep(20);
            }
          } //3 times loop
        }

      } //while true
    } //NetLoggerPerTerminalThread
  }
}
