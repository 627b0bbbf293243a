/*
 * Contract for network-event loggers: record an event with its source and text, then close.
 */
namespace WELVOLIA.Common
{
  public interface INetLogger
  {
    void Add(NetEvent Event, string Who, string Msg);
    void Close();
  } // INetLogger
}
