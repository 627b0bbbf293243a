namespace WELVOLIA.Common
{
  // WCP_CommandCode: code of a command queued for a terminal in WCP_COMMANDS.
  // WCP_CMD_TERMINAL_CHANGE_STACKER and SmibChangeStacker are other names of RequestChangeStacker.
  public enum WCP_CommandCode
  {
    RequestChangeStacker = 0,
    ChangeStackerHandOperation = 1,
    GenericExecuteCommand = 2,
    SiteJackpotAwarded = 3,
    WCP_CommandSetJackpot = 4,
    WCP_CmdMobiBankRechargeNotification = 5,
    WCP_CmdMobiBankCancelRequest = 6,
    GetLogger = 7,

    WCP_CMD_TERMINAL_CHANGE_STACKER = RequestChangeStacker,
    SmibChangeStacker = RequestChangeStacker,
    WCP_CommandGenericExecuteCommand = GenericExecuteCommand
  } // WCP_CommandCode
}
