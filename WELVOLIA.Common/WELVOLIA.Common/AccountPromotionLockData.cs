// AccountPromotionLockData: a locked account promotion as it is sent on: ids, name and the amounts
// in cents, with its unlock state.
using System;

namespace WELVOLIA.Common
{
  public class AccountPromotionLockData
  {
    public Int64 UniqueId { get; set; }
    public Int64 PromotionId { get; set; }
    public String Name { get; set; }
    public Int64 Balance { get; set; }
    public Int64 AccountTotalBalance { get; set; }
    public Int64 ConvertedAmount { get; set; }
    public Boolean AutomaticUnlock { get; set; }
    public Boolean ReadyToUnlock { get; set; }
    public Int64 LockPercentage { get; set; }
  } // AccountPromotionLockData
}
