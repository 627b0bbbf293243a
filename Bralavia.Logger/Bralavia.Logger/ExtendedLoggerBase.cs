using System;

namespace Bralavia.Logger
{
  // ExtendedLoggerBase: a logger that hands every line on to another logger and adds trace lines, written
  // only while the subclass says trace mode is on.
  public abstract class ExtendedLoggerBase : ILogger
  {
    private readonly ILogger m_logger;

    protected ExtendedLoggerBase(ILogger Logger)
    {
      m_logger = Logger;
    } // ExtendedLoggerBase

    // Whether trace lines are written now.
    public abstract Boolean IsTraceMode();

    public void WriteLine(String LogMsg)
    {
      if (m_logger != null)
      {
        m_logger.WriteLine(LogMsg);
      }
    } // WriteLine

    // A trace line: written only in trace mode.
    public void Trace(String LogMsg)
    {
      if (IsTraceMode())
      {
        WriteLine("Trace: " + LogMsg);
      }
    } // Trace

    public void Close()
    {
      if (m_logger != null)
      {
        m_logger.Close();
      }
    } // Close

    public void Close(String CloseMsg)
    {
      if (m_logger != null)
      {
        m_logger.Close(CloseMsg);
      }
    } // Close
  } // ExtendedLoggerBase
}
