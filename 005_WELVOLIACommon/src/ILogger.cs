/*
 * Contract for text loggers: write a line, or close with an optional final message.
 */
namespace WELVOLIA.Common
{
  public interface ILogger
  {
    void WriteLine(string LogMsg);
    void Close();
    void Close(string CloseMsg);
  } // ILogger
}
