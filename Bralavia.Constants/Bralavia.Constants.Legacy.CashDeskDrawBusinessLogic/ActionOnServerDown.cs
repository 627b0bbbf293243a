// ActionOnServerDown: what a recharge does when the draw server is down. RechargeDisabled keeps the number of
// the 005 copy (005 CashDeskDrawBusinessLogic.cs); EnableRecharge follows in order.
namespace Bralavia.Constants.Legacy.CashDeskDrawBusinessLogic
{
  public enum ActionOnServerDown
  {
    RechargeDisabled = 0,
    EnableRecharge = 1,
  } // ActionOnServerDown
}
