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
    TITA     = Cashless,
    // The names Sessions (Jackpot Xpress handpay) uses: TITO mode, else the special permissions mode
    // (no number in the code: in order).
    ME_TITO  = TiTo,
    SPECIAL_PERMISSIONS = 3
  }
}
