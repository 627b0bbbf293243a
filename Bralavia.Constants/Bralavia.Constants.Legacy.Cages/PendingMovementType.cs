// Where a pending cage movement goes.
namespace Bralavia.Constants.Legacy.Cages
{
  public enum PendingMovementType
  {
    TITO = 0,
    ToCage = 1
  } // PendingMovementType
}
