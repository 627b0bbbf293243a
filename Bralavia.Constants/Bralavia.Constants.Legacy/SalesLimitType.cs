// Which sales limit of a cashier user (cash in, chips sale, what the session has left).
namespace Bralavia.Constants.Legacy
{
  public enum SalesLimitType
  {
    Cash_IN = 0,
    Chips_Sale_Total = 1,
    SessionRemaining = 2,
    TOTAL = 3
  } // SalesLimitType
}
