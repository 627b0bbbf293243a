// Cage.CageOrigin: where a cage count row comes from (the ORIGIN column of the cage session report),
// numbered as the cage's special denominations (CageDenominations).
namespace WELVOLIA.Common
{
  public partial class Cage
  {
    public enum CageOrigin
    {
      Tickets = -200,
      Coins = -100,
      Cards2GO = -4,
      Checks = -2,
      Cards = -1
    } // CageOrigin
  } // Cage
}
