// The account operations (ACCOUNT_OPERATIONS) as the undo of an operation reads them.
using System;

namespace WELVOLIA.Common
{
  public static class AccountOperations
  {
    // One account operation: its id, code, account and amounts.
    public class Operation
    {
      public Int64 OperationId;
      public OperationCode Code;
      public Int64 AccountId;
      public Currency Amount;
      public Currency NonRedemable;
      public Currency Redeemable;
      public Currency PromoRedeemable;
      public Currency PromoNonRedeemable;
    } // Operation
  } // AccountOperations
}
