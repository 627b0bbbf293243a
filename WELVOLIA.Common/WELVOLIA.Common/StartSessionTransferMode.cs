// StartSessionTransferMode: how the account credit goes to (or stays away from) the terminal when a play session starts.
namespace WELVOLIA.Common
{
  public enum StartSessionTransferMode
  {
    None = 0,
    Automatic = 1,
    ToTerminal = 2,
    ToCage = 3,
    TransferCredit = 4,
    BasicGM2SiteTITO = 5,
    SiteGM2SiteTITO = 6,
  } // StartSessionTransferMode
}
