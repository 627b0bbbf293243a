// TITO_TERMINAL_TYPE: the kind of terminal that created or last handled a TITO ticket (a cashier, a gaming
// terminal or a note counter). Numbered in order; COUNTER and COUNTR are the same note counter.
namespace WELVOLIA.Common
{
  public enum TITO_TERMINAL_TYPE
  {
    CASHIER = 0,
    TERMINAL = 1,
    COUNTR = 2,
    COUNTER = 2,
  } // TITO_TERMINAL_TYPE
}
