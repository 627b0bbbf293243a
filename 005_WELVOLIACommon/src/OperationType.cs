namespace WELVOLIA.Common
{
  /// <summary>
  /// OperationType where the Import/Transfer process are executed
  /// </summary>
  public enum OperationType
  {
    CASHIER = 0,            // Indicate cashier operation from cashier
    GAMING_TABLE = 1,      // Indicate gamingtable operation from gambling table asociated with cashier
    EGM = 2,     // Indicate EGM operation from playsession from EGM machine
    // The CV_TYPE of the gaming table tournament vouchers (VoucherTournamentPlayerEnroll and Unenroll, Rebuy,
    // PrizePayment): numbered in order, the code gives them no number.
    TOURNAMENT_JOIN = 3,
    TOURNAMENT_REBUY = 4,
    TOURNAMENT_PAY_PRIZE = 5
  }
}
