// CashierOperations: the data of a cashier operation that its caller hands boxed as Object to the code that
// books it (Accounts.CommonRecharge casts it back to TYPE_CARD_CASH_IN).
using System;

namespace WELVOLIA.Common
{
  public static class CashierOperations
  {
    // A card cash in: what Accounts.CommonRecharge reads and hands to DB_CardCreditAdd.
    public class TYPE_CARD_CASH_IN
    {
      public Currency amount_to_pay;
      public Int64 promotion_id;
      public Currency reward;
      public Currency won_lock;
      public Currency spent_used;
      public OperationCode operation_code;
    } // TYPE_CARD_CASH_IN
  } // CashierOperations
}
