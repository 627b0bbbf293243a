/*
 * Kinds of network event passed to NetLog.Add; NetLogger and NetLoggerPerTerminal drop
 * DataReceived and DataSent and mark message events with arrows.
 */
namespace WELVOLIA.Common
{
  public enum NetEvent
  {
    Connected = 0,
    Disconnected = 1,
    RemoteClosedConnection = 2,
    ConnectionTimeout = 3,
    Authenticated = 4,
    AuthenticationError = 5,
    DataReceived = 6,
    DataSent = 7,
    DataSendError = 8,
    IdentityChange = 9,
    ListenerStarted = 10,
    ListenerStopped = 11,
    ListenerError = 12,
    MessageReceived = 13,
    MessageFormatError = 14,
    MessageSent = 15,
  } // NetEvent
}
