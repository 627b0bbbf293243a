// The system cage sources and targets (CAGE_SOURCE_TARGET_CONCEPTS).
namespace Bralavia.Constants.Legacy.CageMeters
{
  public enum CageSystemSourceTarget
  {
    CashierSessionClosing = 0,
    CashierTerminal = 1,
    GamingTables = 2,
    TablesTipsDealers = 3,
    TerminalsCage = 4
  } // CageSystemSourceTarget
}
