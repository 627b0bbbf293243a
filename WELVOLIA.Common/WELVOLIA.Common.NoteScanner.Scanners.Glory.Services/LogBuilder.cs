// Log of the Glory note counter: keeps every line in memory and also sends it to the application log.
using System.Collections.Generic;
using System.Text;
using Bralavia.Logger;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Services
{
  public class LogBuilder : ILogBuilder
  {
    public StringBuilder StringBuilder { get; private set; }

    public LogBuilder(StringBuilder LogBuilder)
    {
      this.StringBuilder = LogBuilder;
    } // LogBuilder

    public void AppendLine(string Text)
    {
      this.StringBuilder.AppendLine(Text);
      Log.Message(string.Format("BILL_COUNTER_LOG - GLORY_UW - {0}", Text));
    } // AppendLine

    public void Append(IList<string> Lines)
    {
      if (Lines == null)
      {
        return;
      }
      foreach (string _line in Lines)
      {
        AppendLine(_line);
      }
    } // Append
  } // LogBuilder
}
