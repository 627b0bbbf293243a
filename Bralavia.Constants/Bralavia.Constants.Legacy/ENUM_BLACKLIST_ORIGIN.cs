// Where a blacklist entry came from. The numbers of WELVOLIA.Common.Entrances.Enums.ENUM_BLACKLIST_ORIGIN
// are kept (its UE is ORIGIN_UE here); WS and XML (imports through the web service and XML files) follow.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_BLACKLIST_ORIGIN
  {
    Excel = 1,
    ONU = 2,
    ORIGIN_UE = 3,
    SAT = 4,
    SCJ = 5,
    Custom = 6,
    WS = 7,
    XML = 8
  } // ENUM_BLACKLIST_ORIGIN
}
