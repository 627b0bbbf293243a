// How a cage concept movement is cancelled with the cashier close it came from.
namespace Bralavia.Enums
{
  public enum CageConceptMovementCancelType
  {
    None = 0,
    Cage_From_CashierClose = 1,
    Cage_To_CashierClose = 2
  } // CageConceptMovementCancelType
}
