// TIER_LEVELS_ORDER: the order in which the defined tier levels are listed (005 ILoyaltyProgramLevels
// takes it). No caller names a value; callers pass the order as a number.
namespace Bralavia.Constants.Legacy.LoyaltyProgram
{
  public enum TIER_LEVELS_ORDER
  {
  } // TIER_LEVELS_ORDER
}
