/*
 * Address slots: home is 0, secondary is 1.
 */
namespace WELVOLIA.Common.Entrances.Enums
{
  public enum ENUM_ADDRESS
  {
    HOME_ADRESS = 0,
    SECONDARY_ADRESS = 1,
  }
}
