namespace Bralavia.Vouchers.Application
{
  // Voucher model: pin pad transaction, as the voucher code fills and reads it.
  public class PinPadTransaction
  {
    public int AccountLevel { get; set; }
    public string AuthCode { get; set; }
    public string BankName { get; set; }
    public string CardHolder { get; set; }
    public string CardNumber { get; set; }
    public string ControlNumber { get; set; }
    public long? MerchantId { get; set; }
    public long PinPadId { get; set; }
    public object PinPadType { get; set; }
    public string Reference { get; set; }
  } // PinPadTransaction
}
