/*
 * Records network events as single text lines in files named by date and hour under
 * ..\LogFiles\NetLog. Add runs on the caller's thread: it filters and formats the event and puts
 * the line on a WaitableQueue. A thread started in the constructor takes lines off that queue,
 * opens the file for the current hour and appends to it, and it also runs history cleanup for the
 * folder. Close pauses one second, aborts that thread and closes the file.
 */
using System;
using System.IO;

namespace WELVOLIA.Common
{
  public class NetLogger : INetLogger
  {
    private DateTime clear_date;
    private WaitableQueue netlogger_queue;
    private System.Threading.Thread th;
    private StreamWriter file;

    public NetLogger()
    {
      this.netlogger_queue = new WaitableQueue();
      DirectoryInfo di;

      // Create LogFiles\NetLog folder if it doesn't exits
      di = new DirectoryInfo("..\\LogFiles\\NetLog");
      if (!di.Exists)
      {
        di.Create();
      }

      // The first cleanup is due five minutes after construction; after that the writer thread
      // moves it one hour ahead each time it runs.
      clear_date = DateTime.Now.AddMinutes(5);

      th = new System.Threading.Thread(NetLoggerThread);
      th.Start();
    }

    public void Close()
    {
      // Lines the writer thread has not taken within this second are not written, because Abort
      // ends the thread.
      System.Threading.Thread.Sleep(1000);
      th.Abort();
      if (file != null)
      {
        file.Close();
        file = null;
      }
    }

    public void Add(NetEvent Event, string Who, string Msg)
    {
      string str;
      string aux_str;
      string who_str;
      DateTime now;

      now = DateTime.Now;

      aux_str = Event.ToString();
      // DataReceived and DataSent produce no line. MessageReceived and MessageFormatError get "-->
      // " in front of the event name, and MessageSent gets " <-- ".
      switch (Event)
      {
        case NetEvent.DataReceived: return;
        case NetEvent.DataSent: return;
        case NetEvent.MessageReceived:
        case NetEvent.MessageFormatError:
          {
            aux_str = "-->  " + aux_str;
          }
          break;
        case NetEvent.MessageSent:
          {
            aux_str = " <-- " + aux_str;
          }
          break;
      }

      // Event text is padded to 20 characters but never cut, so "-->  MessageFormatError" stays 23
      // characters and pushes Msg to the right.
      while (aux_str.Length < 20)
      {
        aux_str += " ";
      }

      // Who must not be null. It is padded or truncated to exactly 20 characters; a 25-character
      // name, for example, keeps its first 20.
      who_str = Who;
      while (who_str.Length < 20)
      {
        who_str += " ";
      }

      if (who_str.Length > 20)
      {
        who_str = who_str.Substring(0, 20);
      }

      // Builds "yyyy/MM/dd HH:mm:ss.fff <who> <event> <msg>" from the time Add was called, not the
      // time of writing. A failed attempt is retried up to three times, 20 ms apart, after which
      // the event is dropped.
      for (int i = 0; i < 3; i++)
      {
        try
        {
          str = now.Year.ToString("0000") + "/" + now.Month.ToString("00") + "/" + now.Day.ToString("00");
          str += " " + now.Hour.ToString("00") + ":" + now.Minute.ToString("00") + ":" + now.Second.ToString("00");
          str += "." + now.Millisecond.ToString("000");

          str = str + " " + who_str + " " + aux_str + " " + Msg;

          this.netlogger_queue.Enqueue(str);

          break;
        }
        catch
        {
          System.Threading.Thread.Sleep(20);
        }
      }

    }

    private void NetLoggerThread()
    {
      file = null;

      string stackItem = "";
      // Starting one day back means the date check opens a file before the first line is written.
      DateTime _previous_time = DateTime.Now.AddDays(-1);
      while (true)
      {
        // Get Item from the Queue
        stackItem = (string)this.netlogger_queue.Dequeue();

        // Clear log files and update clear time.
        if (clear_date <= DateTime.Now)
        {
          // Runs only after a line has been dequeued, because Dequeue blocks while the queue is
          // empty.
          Misc.ClearHistoryLogFiles("..\\LogFiles\\NetLog", "*.txt", 7);
          clear_date = DateTime.Now.AddHours(1);
        }

        // Add to the LogFiles
        for (int i = 0; i < 3; i++)
        {
          try
          {
            DateTime _actual;

            // When the year, month, day or hour differs from _previous_time, the open file is
            // closed and the file named for the current hour is opened in append mode; a line
            // written at 14:35, for example, goes to NETLOG_<yyyyMMdd>_1400.txt.
            _actual = DateTime.Now;

            // Check if we changed of hour or day
            if (_previous_time.Year != _actual.Year || _previous_time.Month != _actual.Month || _previous_time.Day != _actual.Day || _previous_time.Hour != _actual.Hour)
            {
              if (file != null)
              {
                file.Close();
              }
              // Open the StreamWriter.
              String _log_filename = "..\\LogFiles\\NetLog\\NETLOG_";
              _log_filename += _actual.Year.ToString("0000") + _actual.Month.ToString("00") + _actual.Day.ToString("00");
              _log_filename += "_" + _actual.Hour.ToString("00") + "00";
              _log_filename += ".txt";

              file = new StreamWriter(_log_filename, true);
            }

            // A failure to open or write sleeps 20 ms and retries; after the third failure the
            // line is dropped and the loop waits for the next one.
            file.WriteLine(stackItem);
            break;
          }
          catch
          {
            System.Threading.Thread.Sleep(20);
          }
        } //3 times loop
      } //while true
    } //NetLoggerThread
  }
}
