namespace WELVOLIA.Common
{
  /// <summary>
  /// Starts at 1; a default of zero matches neither mode.
  /// </summary>
  public enum WORK_ME_HOW
  {
    Cashless = 1,
    TiTo     = 2,
    // The names the handpays use: TITO mode, else the cashless (TITA) mode.
    TITO     = TiTo,
    TITA     = Cashless
  }
}
