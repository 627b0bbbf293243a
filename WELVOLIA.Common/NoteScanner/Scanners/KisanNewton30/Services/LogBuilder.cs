/*
 * Collects log lines in a StringBuilder and copies each one to the application log through
 * Log.Message with a fixed prefix. The constructors only choose the buffer: a new one or one the
 * caller shares. Append passes a list through line by line and ignores null.
 */
using System.Text;
using System.Collections.Generic;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;
using Bralavia.Logger;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
  public class LogBuilder : ILogBuilder
  {
    public StringBuilder StringBuilder { get; }

    //CONSTRUCTOR
    public LogBuilder()
    {
      StringBuilder = new StringBuilder();
    }

    //CONSTRUCTOR
    public LogBuilder(StringBuilder logBuilder)
    {
      StringBuilder = logBuilder;
    }

    public void AppendLine(string text)
    {
      StringBuilder.AppendLine(text);
      Log.Message(string.Format("BILL_COUNTER_LOG - KISAN_NEWTON_SERIES - {0}", text));
    }

    public void Append(IList<string> lines)
    {
      if (lines != null)
      {
        foreach (var item in lines)
          AppendLine(item);
      }
    }
  }
}
