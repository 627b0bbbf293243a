/*
 * Multi-site request states run from pending and in progress to OK, error or timeout; a default
 * value of zero matches no member.
 */
namespace WELVOLIA.Common
{
  public enum WWP_MSRequestStatus
  {
    MS_REQUEST_STATUS_PENDING = 1,
    MS_REQUEST_STATUS_INPROGRESS = 2,
    MS_REQUEST_STATUS_OK = 3,
    MS_REQUEST_STATUS_ERROR = 4,
    MS_REQUEST_STATUS_TIMEOUT = 5,
  }
}
