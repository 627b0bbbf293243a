/*
 * Request kinds for ELP01 exchanges; zero stands for an unknown request.
 */
namespace WELVOLIA.Common
{
  public enum ELP01_Requests
  {
    ELP01_REQUEST_UNKNOWN = 0,
    ELP01_REQUEST_QUERY_POINTS = 1,
    ELP01_REQUEST_VOUCHER_REDEEM = 2,
    ELP01_REQUEST_CONFIRM_VOUCHER_REDEEM = 3,
  }
}
