namespace Bralavia.Constants.Legacy
{
  // AlarmSourceCode: what raised an alarm (ALARMS.AL_SOURCE_CODE). The SAS event queries read 4, 5 and 7
  // as the terminal sources.
  public enum AlarmSourceCode
  {
    User = 1,
    Cashier = 2,
    Service = 3,
    TerminalSASMachine = 4,
    TerminalSystem = 5,
    TerminalPromobox = 6,
    TerminalUser = 7,
    System = 8,
    SystemUser = 9,
    Terminal = 10,
    GameTerminal = 11,
    EGM = 12,
    Pattern = 13,
    Tito = 14,
    CountR = 15,
    Lkt = 16,
    AlarmService = 17,
    AlarmBlacklist = 18,
    SellevanMessages = 19,
    WinLossStatus = 20,
    Canceled = 21
  } // AlarmSourceCode
}
