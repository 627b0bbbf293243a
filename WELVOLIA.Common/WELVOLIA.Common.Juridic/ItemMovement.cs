using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.Juridic
{
  // One entry of a tax movement table: the movement (account or cashier) used for a tax number and tax type.
  public class ItemMovement<T>
  {
    public Tax.NumberType NumberType { get; set; }
    public ENUM_TAX_TYPE TaxType { get; set; }
    public T Movement { get; set; }
  } // ItemMovement
}
