// CageMeters.CageSourceTarget: the cage source/target ids the collection import updates meters on
// (Terminals = 12, the terminals' id of CAGE_SOURCE_TARGETS).
namespace WELVOLIA.Common
{
  public partial class CageMeters
  {
    public enum CageSourceTarget
    {
      Terminals = 12
    } // CageSourceTarget
  } // CageMeters
}
