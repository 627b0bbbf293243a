// TITA_TERMINAL_STATUS: the status of a terminal (TE_STATUS), numbered as the older TerminalStatus; the web game draws ask for the active ones.
namespace WELVOLIA.Common
{
  public enum TITA_TERMINAL_STATUS
  {
    ACTIVE = 0,
  } // TITA_TERMINAL_STATUS
}
