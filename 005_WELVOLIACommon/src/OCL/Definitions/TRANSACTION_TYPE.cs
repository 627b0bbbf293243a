/*
 * Integer transaction type codes; only the closed-loop balance change is defined.
 */
namespace WELVOLIA.Common.OCL.Definitions
{
  public static class TRANSACTION_TYPE
  {
    public const int CLOSEDLOOPBALANCECHANGE = 0;
  }
}
