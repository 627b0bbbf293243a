// DRAW_OFFER_SOURCE: where the play that earns draw numbers came from (slot machine, gaming table or both).
// The slot/EGM/terminal names and the table/gaming-table names are the same sources.
namespace Bralavia.Constants.Legacy.Draws
{
  public enum DRAW_OFFER_SOURCE
  {
    NONE = 0,
    NOT_ASSIGNED = 0,
    SLOT = 1,
    EGM = 1,
    TERMINAL = 1,
    TABLE = 2,
    GAMING_TABLE = 2,
    BUTH = 3,
  } // DRAW_OFFER_SOURCE
}
