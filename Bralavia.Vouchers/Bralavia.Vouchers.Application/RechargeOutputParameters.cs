using System.Collections;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: recharge output parameters, as the voucher code fills and reads it.
  public class RechargeOutputParameters
  {
    public Bralavia.Vouchers.Application.CashdeskDrawResult CashDeskDrawResult { get; set; }
    public ArrayList VoucherList { get; set; }
  } // RechargeOutputParameters
}
