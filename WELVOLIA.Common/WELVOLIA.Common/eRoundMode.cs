namespace WELVOLIA.Common
{
  // eRoundMode: how tax amounts are rounded (general param JackpotTax / 1042S.DecimalRounding.Mode)
  public enum eRoundMode
  {
    DO_NOT_ROUND = 0,
    ROUND_NEAREST = 1,
    ROUND_UP = 2,
    TRUNCATED = 3
  } // eRoundMode
}
