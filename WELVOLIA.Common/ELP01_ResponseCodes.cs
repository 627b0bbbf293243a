/*
 * Outcome codes for ELP01 requests: zero is unknown, one is OK, and values two to six name
 * specific error kinds.
 */
namespace WELVOLIA.Common
{
  public enum ELP01_ResponseCodes
  {
    ELP01_RESPONSE_CODE_UNKNOWN = 0,
    ELP01_RESPONSE_CODE_OK = 1,
    ELP01_RESPONSE_CODE_ERROR = 2,
    ELP01_RESPONSE_CODE_WS_URL_FAILED = 3,
    ELP01_RESPONSE_CODE_TIMEOUT = 4,
    ELP01_RESPONSE_CODE_INCORRECT_VOUCHER = 5,
    ELP01_RESPONSE_CODE_TOKEN_ERROR = 6,
  }
}
