namespace WELVOLIA.Common
{
  // Communication type values for update terminals config proceduture.
  public enum SMIB_COMMUNICATION_TYPE
  {
    NONE = 0,
    WCP = 1,
    SAS = 2,
    PULSES = 3,
    SAS_IGT_POKER = 4,
    FRANCO = 5,
    // The pulses link is the PCD (its configuration is the SMIB_CONFIGURATION of SC_COMM_TYPE = PULSES,
    // TerminalMetersInfo.ReadPCDConfiguration; TE_PCD_COMM = comm type PULSES in SAS_Meter); MGS next in order.
    PCD = PULSES,
    MGS_NEW_HOST_COMMANDS = 6
  }

}
