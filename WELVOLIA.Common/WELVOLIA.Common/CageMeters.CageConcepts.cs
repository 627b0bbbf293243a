// CageMeters.CageConcepts: the cage concepts the collection import updates meters on (cash in, and the
// sends to the safe of cash and of bills); no number stands in the code, so they are numbered in order.
namespace WELVOLIA.Common
{
  public partial class CageMeters
  {
    public enum CageConcepts
    {
      CashIn = 0,
      CashInOutA = 1,
      CashInOutF = 2
    } // CageConcepts
  } // CageMeters
}
