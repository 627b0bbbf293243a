/*
 * Base for vouchers holding account details, with a signature flag read from a general parameter
 * whenever an instance is constructed.
 */
namespace WELVOLIA.Common
{
  public abstract class VoucherC2goBase
  {
    public string AccountId { get; set; }
    public string C2GOAccount { get; set; }
    public string[] AccountInfo { get; set; }
    public string ShowSignature { get; set; }

    public VoucherC2goBase()
    {
      Init();
    }

    private void Init()
    {
      // Kept as the lowercase text "true" or "false" rather than a bool.
      ShowSignature = GeneralParam.GetBoolean ("Cashier.Voucher", "Card2Go.Footer.ShowSignature") ? "true" : "false";
    }
  }
}
