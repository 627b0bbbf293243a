// Kind of a customer's address. HOME_ADRESS and SECONDARY_ADRESS keep the numbers of the 005 copy
// (WELVOLIA.Common.Entrances.Enums.ENUM_ADDRESS); None (no address given) follows.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_ADDRESS
  {
    HOME_ADRESS = 0,
    SECONDARY_ADRESS = 1,
    None = 2
  } // ENUM_ADDRESS
}
