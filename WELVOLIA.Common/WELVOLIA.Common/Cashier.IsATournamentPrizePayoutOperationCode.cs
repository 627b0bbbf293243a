// Cashier.IsATournamentPrizePayoutOperationCode: whether an operation pays a gaming table tournament prize
// (DevolutionPrizeParts then reads the tournament prize taxes).
using System;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static Boolean IsATournamentPrizePayoutOperationCode(OperationCode OpCode)
    {
      return OpCode == OperationCode.GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT;
    } // IsATournamentPrizePayoutOperationCode
  } // Cashier
}
