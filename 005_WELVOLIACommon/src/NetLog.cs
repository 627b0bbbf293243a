/*
 * Static fan-out of network events: Add passes each event, source name and text to every
 * INetLogger registered with AddListener, and Close closes each of them in registration order.
 */
using System.Collections;

namespace WELVOLIA.Common
{
  public static class NetLog
  {
    static ArrayList listeners = new ArrayList();


    public static void AddListener(INetLogger NewLogger)
    {
      lock (listeners)
      {
        listeners.Add(NewLogger);
      }
    }

    public static void Close()
    {
      foreach (INetLogger item in listeners)
      {
        item.Close();
      }
    }

    public static void Add(NetEvent Event, string Who, string Msg)
    {
      foreach (INetLogger item in listeners)
      {
        item.Add(Event, Who, Msg);
      }
    }
  }

}
