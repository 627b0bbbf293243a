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
    // The methods Entrance.AddEntrance records (numbered in order after the ones above): a paid ticket in
    // a foreign currency, by card for more than one gaming day (credit) or for one (debit), and any other.
    CURRENCY,
    CARD_CREDIT,
    CARD_DEBIT,
    OTHERS = OTHER,
  }

}
