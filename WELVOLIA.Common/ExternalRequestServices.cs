/*
 * External request service kinds: handpay is zero and Title 31 is one.
 */
namespace WELVOLIA.Common
{
  public enum ExternalRequestServices
  {
    HANDPAY            = 0x00
    , TITLE31            = 0x01
  }
}
