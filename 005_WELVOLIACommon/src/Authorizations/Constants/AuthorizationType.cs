/*
 * Lists authorization kinds; HANDPAY, value 1, is the only one defined.
 */
namespace WELVOLIA.Common.Authorizations.Constants
{
  public enum AuthorizationType
  {
    HANDPAY = 1
  }
}
