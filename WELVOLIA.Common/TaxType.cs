/*
 * Custody and BillIn share the value zero, so the two names cannot be told apart at run time.
 */
namespace WELVOLIA.Common
{
  public enum TaxType
  {
    Custody = 0,
    BillIn = 0,
  }
}
