namespace WELVOLIA.Common.Entrances.Enums
{
  /// <summary>
  /// Values have no explicit numbers, so inserting a member shifts every value after it.
  /// </summary>
  public enum ENUM_RECEPTION_PAYMENT_METHOD
  {
    CASH,
    CARD,
    DAILY_INVITATION,
    SEMIANNUAL_INVITATION,
    OTHER,
  }

}
