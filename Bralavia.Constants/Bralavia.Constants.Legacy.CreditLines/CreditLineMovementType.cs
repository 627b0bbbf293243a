namespace Bralavia.Constants.Legacy.CreditLines
{
  // CreditLineMovementType: kind of a logged credit line change (CreditLineAction.MovementType)
  public enum CreditLineMovementType
  {
    UnMark_SpentUsed = 0,
    UnMark_SpentUsed_vouchers = 1
  } // CreditLineMovementType
}
