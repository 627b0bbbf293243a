namespace WELVOLIA.Common.HotSeats
{
  // HotSeatBase (launch parameters part): the units of a hot seat's earn-requirement window and what
  // its minimum counts. The numbers are the values stored in EarnRequirementScheduleType and
  // EarnRequirementMinimumType.
  public partial class HotSeatBase
  {
    public enum HOT_SEATS_LAUNCH_PARAMETERS_TIMES
    {
      SECONDS = 0,
      MINUTES = 1,
      HOURS = 2,
      DAYS = 3
    } // HOT_SEATS_LAUNCH_PARAMETERS_TIMES

    public enum HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE
    {
      COIN_IN = 0,
      REDIMIBLE_COIN_IN = 1,
      ACCUMULATED_POINTS = 2
    } // HOT_SEATS_LAUNCH_PARAMETERS_EARN_REQUIREMENT_TYPE
  } // HotSeatBase
}
