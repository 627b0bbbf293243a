// How a redeem pays out; numbered as in 005 WELVOLIA.Common.Enums.cs.
namespace Bralavia.Constants.Legacy
{
  public enum CASH_MODE
  {
    PARTIAL_REDEEM = 0,
    TOTAL_REDEEM = 1,
    C2GO_PARTIAL_REDEEM = 2,
    NONE = 3,
    NOT_SET = 4,
    TOTAL_ANONYMOUS_ACCOUNT = 5
  } // CASH_MODE
}
