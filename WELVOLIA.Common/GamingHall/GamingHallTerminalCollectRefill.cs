/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace WELVOLIA.Common.GamingHall
{
  public class GamingHallTerminalCollectRefill
  {
    public GamingHallTerminalCollectRefill()
    { }
  }
}
