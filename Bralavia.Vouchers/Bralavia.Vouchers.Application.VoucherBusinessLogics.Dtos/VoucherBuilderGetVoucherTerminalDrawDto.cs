using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for builder get voucher terminal draw: what its factory fills in and its voucher reads.
  public class VoucherBuilderGetVoucherTerminalDrawDto : VoucherInformation
  {
    public string[] AccountInfo { get; set; }
    public WELVOLIA.Common.TerminalDraw.Buffet Buffet { get; set; }
    public bool CheckPsStatus { get; set; }
    public Bralavia.Vouchers.Application.RechargeInputParameters InputParams { get; set; }
    public bool IsWinner { get; set; }
    public bool LoserVoucher { get; set; }
    public Bralavia.Vouchers.Application.RechargeOutputParameters OutputParams { get; set; }
  } // VoucherBuilderGetVoucherTerminalDrawDto
}
