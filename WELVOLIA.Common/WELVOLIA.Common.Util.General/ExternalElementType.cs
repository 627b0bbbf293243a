// ExternalElementType: the kinds of external element a promotion query filters on; the numbers are the
// ones its SQL parameters name (@_EET_2, @_EET_3, @_EET_6, @_EET_19, @_EET_20).
namespace WELVOLIA.Common.Util.General
{
  public enum ExternalElementType
  {
    Promotions = 2,
    PromoGames = 3,
    Software = 6,
    COMProvider = 19,
    MachineProvider = 20,
  } // ExternalElementType
}
