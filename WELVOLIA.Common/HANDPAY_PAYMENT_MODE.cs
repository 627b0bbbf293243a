/*
 * Ways a handpay is paid: manual, automatic or bonusing, stored as an int.
 */
namespace WELVOLIA.Common
{
  public enum HANDPAY_PAYMENT_MODE : int
  {
    MANUAL = 0x00,
    AUTOMATIC = 0x01,
    BONUSING = 0x02
  }
}
