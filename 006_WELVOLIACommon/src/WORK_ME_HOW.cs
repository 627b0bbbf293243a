namespace WELVOLIA.Common
{
  /// <summary>
  /// Starts at 1; a default of zero matches neither mode.
  /// </summary>
  public enum WORK_ME_HOW
  {
    Cashless = 1,
    TiTo     = 2
  }
}
