namespace WELVOLIA.Common
{
  /// <summary>
  /// Internal; NONE means no action on the handpay.
  /// </summary>
  internal enum HANDPAY_QUERY_TYPE
  {
    // NONE for no operation
    NONE = 0x00,
    UPDATE_TO_PAY = 0x01,
    CANCEL_PAY = 0x02,
    INSERT_PAY = 0x03,
  }
}
