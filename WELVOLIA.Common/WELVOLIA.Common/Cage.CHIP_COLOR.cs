// Cage.CHIP_COLOR: the special denomination of the promotional (ticket) row of a collection; the
// collection form counts tickets in it and reads it as the ticket row (-200, CageDenominations).
namespace WELVOLIA.Common
{
  public partial class Cage
  {
    public enum CHIP_COLOR
    {
      PROMOTIONAL = -200
    } // CHIP_COLOR
  } // Cage
}
