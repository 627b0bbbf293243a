/*
 * Quick access functions numbered 0 to 3, POINTS_EXCHANGE being the default.
 */
namespace WELVOLIA.Common
{
  public enum SELLEVAN_QUICK_ACCESS_FUNCTIONALITIES
  {
    POINTS_EXCHANGE = 0,
    TRANSFER_CREDITS = 1,
    MOBILE_BANK_REQUEST = 2,
    TERMINAL_RESERVE = 3
  }     
}
