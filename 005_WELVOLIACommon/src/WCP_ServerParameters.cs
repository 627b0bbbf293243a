/*
 * Enums for WWP and WCP connections: connection type, terminal type, connection status, multisite
 * request status and type, and session status.
 */
using WELVOLIA.Common;


namespace WELVOLIA.Common
{
  public enum WWP_CONNECTION_TYPE
  {
    UNKNOWN = 0,
    MULTISITE = 1,
    SUPERCENTER = 2
  };


  public enum WCP_TerminalType
  {
    IntermediateServer = 0
      , GamingTerminal = 1
  }

  public enum WWP_CONNECTION_STATUS
  {
    UNKNOWN = 0,
    CONNECTED = 1,
    DISCONNECTED = 2
  };

  /// <summary>
  /// Request statuses start at 1, so zero is not a defined status here.
  /// </summary>
  public enum WWP_MSRequestStatus
  {
    MS_REQUEST_STATUS_PENDING = 1,
    MS_REQUEST_STATUS_INPROGRESS = 2,
    MS_REQUEST_STATUS_OK = 3,
    MS_REQUEST_STATUS_ERROR = 4,
    MS_REQUEST_STATUS_TIMEOUT = 5
  };

  public enum WWP_MultiSiteRequestType
  {
    MULTISITE_REQUEST_TYPE_UNKNOWN = 0,
    MULTISITE_REQUEST_TYPE_ELP01 = 1
  };

  public enum WWP_SessionStatus
  {
    Opened = 0,
    Closed = 1,
    Abandoned = 2,
    Timeout = 3,
    Disconnected = 4
  };
}
