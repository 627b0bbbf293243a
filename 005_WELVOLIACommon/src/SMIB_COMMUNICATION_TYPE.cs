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
    FRANCO = 5
  }

}
