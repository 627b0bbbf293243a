/*
 * Logs network events: NetEvent names the events, INetLogger is the contract a sink implements,
 * and the static NetLog passes each Add call to every sink that AddListener registered, in the
 * order they were added.
 */
using System;
using Bralavia.Logger;
using System.Collections;

namespace Bralavia.Logger
{
  public enum NetEvent
  {
    Connected,
    Disconnected,
    RemoteClosedConnection,
    ConnectionTimeout,
    Authenticated,
    AuthenticationError,
    DataReceived,
    DataSent,
    DataSendError,
    IdentityChange,
    ListenerStarted,
    ListenerStopped,
    ListenerError,
    MessageReceived,
    MessageFormatError,
    MessageSent,

    // The names SecureTcpServer logs its listener with.
    Started = ListenerStarted,
    Stopped = ListenerStopped,
    StartFailed = ListenerError,
  }

  public interface INetLogger
  {
    void Add(NetEvent Event, string Who, string Msg);
    void Close();
  }

  public static class NetLog
  {
    private static ArrayList listeners = new ArrayList();
    
    public static void AddListener(INetLogger NewLogger)
    {
      lock (listeners)
      {
        listeners.Add(NewLogger);
      }
    }

    /// <summary>
    /// Closes each sink; the sinks stay in the list afterwards.
    /// </summary>
    public static void Close()
    {
      foreach (INetLogger LogEvent in listeners)
      {
        LogEvent.Close();
      }
    }

    /// <summary>
    /// Each sink gets the same Who and Msg unchanged; with no sinks registered the event goes
    /// nowhere.
    /// </summary>
    public static void Add(NetEvent Event, String Who, String Msg)
    {
      foreach (INetLogger LogEvent in listeners)
      {
        LogEvent.Add(Event, Who, Msg);
      }
    }
  }
}
