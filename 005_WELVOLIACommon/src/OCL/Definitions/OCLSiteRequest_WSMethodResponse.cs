/*
 * Web service call outcomes; OK is zero and every error value is nonzero.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public enum OCLSiteRequest_WSMethodResponse
  {
    OK = 0,
    ERROR_GENERIC_EXCEPTION = 1,
    ERROR_BUSINESS_EXCEPTION = 2,
    ERROR_DUPLICATED_TRANSACTION = 3,
    ERROR_TIMEOUT = 4
  }
}
