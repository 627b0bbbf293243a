/*
 * Defines cashless modes: NONE is zero, and WIN and ALESIS are implicitly one and two.
 */
namespace WELVOLIA.Common
{
  public enum CashlessMode
  {
    NONE = 0,
    WIN,
    ALESIS
  }
}
