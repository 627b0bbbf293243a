using System.Collections.Generic;
using Bralavia.Vouchers.Application;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for tito ticket operation: what its factory fills in and its voucher reads.
  public class VoucherTitoTicketOperationDto : VoucherInformation
  {
    public bool AddFooter { get; set; }
    public bool IsDiscardOperation { get; set; }
    public bool ShowTerminalName { get; set; }
    public Bralavia.Vouchers.Application.Ticket Ticket { get; set; }
    public List<string> ValidationNumber { get; set; }
    public List<VoucherValidationNumber> ValidationNumbers { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherTitoTicketOperationDto
}
