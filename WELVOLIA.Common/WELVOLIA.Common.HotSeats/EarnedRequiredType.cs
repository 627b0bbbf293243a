namespace WELVOLIA.Common.HotSeats
{
  // EarnedRequiredType: what a hot seat's earn requirement minimum counts when accounts are chosen
  // (the same numbers as HotSeatBase.HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE)
  public enum EarnedRequiredType
  {
    PlayedAmount = 0,
    RedeemableCashinAmount = 1,
    EarnedPoints = 2
  } // EarnedRequiredType
}
