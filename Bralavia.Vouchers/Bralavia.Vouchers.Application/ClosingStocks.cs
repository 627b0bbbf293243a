namespace Bralavia.Vouchers.Application
{
  // Voucher model: closing stocks, as the voucher code fills and reads it.
  public class ClosingStocks
  {
    public bool SleepsOnTable { get; set; }
  } // ClosingStocks
}
