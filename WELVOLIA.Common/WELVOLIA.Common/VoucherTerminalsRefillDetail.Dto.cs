// VoucherTerminalsRefillDetail (part): the voucher built from the DTO that VoucherTerminalsRefillDetailFactory fills.
using System;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsRefillDetail
  {
    /// <summary>
    /// From the data VoucherTerminalsRefillDetailFactory fills: terminal name and amount to refill.
    /// </summary>
    public VoucherTerminalsRefillDetail(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsRefillDetailDto VoucherInformation)
      : this(VoucherInformation.TerminalName, VoucherInformation.TotalToRefill)
    {
    }
  } // VoucherTerminalsRefillDetail
}
