namespace Bralavia.Vouchers.Application
{
  // Voucher model: recharge input parameters, as the voucher code fills and reads it.
  public class RechargeInputParameters
  {
    public long AccountId { get; set; }
  } // RechargeInputParameters
}
