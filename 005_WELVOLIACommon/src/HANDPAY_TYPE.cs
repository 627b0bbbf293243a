namespace WELVOLIA.Common
{
  /// <summary>
  /// Values are grouped in ranges; the 1000 block mirrors the codes of the manual handpay kinds.
  /// </summary>
  public enum HANDPAY_TYPE
  {
    CANCELLED_CREDITS = 0,
    JACKPOT = 1,
    ORPHAN_CREDITS = 2,
    MANUAL = 10,
    SITE_JACKPOT = 20,
    SPECIAL_PROGRESSIVE = 30,
    SAS_PROGRESSIVE = 60,
    UNKNOWN = 999,
    // By convention, automatic handpays are identified with code XYZ
    // X --> Type automatic (0), manual(1)
    // YZ --> Subtype jackpot (1), cancelled credits (2), orphan credits (3)
    // These codes can be found in ENUM_MANUAL_HANDPAY_TYPE
    MANUAL_CANCELLED_CREDITS = 1000,
    MANUAL_JACKPOT = 1001,
    MANUAL_OTHERS = 1010,
    // Added for store handpay on GUI tables
    JACKPOT_PROGRESSIVE = 8888,
    JACKPOT_PROGRESSIVE_40 = 9999
  }
}
