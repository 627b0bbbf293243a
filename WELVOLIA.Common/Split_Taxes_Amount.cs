/*
 * Picks which amount of a tax split applies: total, card or company B.
 */
namespace WELVOLIA.Common
{
  public enum Split_Taxes_Amount
  {
    TOTAL = 0,
    CARD = 1,
    COMPANY_B = 2,
  }
}
