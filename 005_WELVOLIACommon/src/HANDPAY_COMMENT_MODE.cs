/*
 * Four handpay comment modes, numbered 0 to 3 by declaration order.
 */
namespace WELVOLIA.Common
{
  public enum HANDPAY_COMMENT_MODE
  {
    DEFAULT,
    AUTOMATIC,
    MANUAL,
    DISABLED
  }
}
