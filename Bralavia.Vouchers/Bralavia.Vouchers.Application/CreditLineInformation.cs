namespace Bralavia.Vouchers.Application
{
  // Voucher model: credit line information, as the voucher code fills and reads it.
  public class CreditLineInformation
  {
    public decimal LimitAmount { get; set; }
    public decimal SpentAmount { get; set; }
  } // CreditLineInformation
}
