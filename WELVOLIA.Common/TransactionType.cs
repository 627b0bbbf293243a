namespace WELVOLIA.Common
{
  /// <summary> TransactionType: used to search acceptors in the XML </summary>
  public enum TransactionType
  {
    /// <summary>
    /// Numbers are fixed because they are matched when looking up acceptors.
    /// </summary>
    CASH_ADVANCE = 0,
    RECHARGE = 1,
    RECHARGE_CARD_CREATION = 2,
    CARD_REPLACEMENT = 3,
    TOURNAMENT_PAYMENT = 4,
    CHIP_SALE = 5,
    ENTRANCE_SALE = 6
  }

}
