// WCP_CommandStatus: the status of a command queued in WCP_COMMANDS (CMD_STATUS); a new command is inserted as 0.
namespace WELVOLIA.Common
{
  public enum WCP_CommandStatus
  {
    Pending = 0
  } // WCP_CommandStatus
}
