// Accounts.TransferCreditAmounts: the amounts of a credit transfer between two accounts, as the
// transfer voucher shows them.
using System;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    public class TransferCreditAmounts
    {
      public Decimal SourceInitialRedeemableBalance;
      public Decimal SourceTransferredAmount;
      public Decimal SourceFinalRedeemableBalance;
      public Decimal TargetInitialRedeemableBalance;
      public Decimal TargetTransferredAmount;
      public Decimal TargetFinalRedeemableBalance;
    } // TransferCreditAmounts
  } // Accounts
}
