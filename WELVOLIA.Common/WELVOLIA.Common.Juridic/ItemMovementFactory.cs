using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.Juridic
{
  // Builds the entries of the tax movement tables (see Tax.GetAccountMovement and Tax.GetCashierMovement).
  public static class ItemMovementFactory<T>
  {
    public static ItemMovement<T> Create(Tax.NumberType NumberType, ENUM_TAX_TYPE TaxType, T Movement)
    {
      return new ItemMovement<T>
      {
        NumberType = NumberType,
        TaxType = TaxType,
        Movement = Movement
      };
    } // Create
  } // ItemMovementFactory
}
