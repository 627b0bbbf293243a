// ClosingStockType: how a gaming table's closing stock is kept (fixed, free, rolling float, full system, by value difference); stored as a number.
namespace Bralavia.Constants.Legacy
{
  public enum ClosingStockType
  {
    ByValueDifference = 0,
    Fixed = 1,
    FixedFloat = 2,
    FreeFloat = 3,
    FullSystem = 4,
    RollingFloat = 5
  } // ClosingStockType
}
