using System.Collections.Generic;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips swap with ticket tito: what its factory fills in and its voucher reads.
  public class VoucherChipsSwapWithTicketTitoDto : VoucherInformation
  {
    public ChipsInformation ChipsInformation { get; set; }
    public System.Func<System.Int64, System.Int32, System.Boolean, System.Boolean, System.String> FormatValidationNumber { get; set; }
    public bool IsDealerCopy { get; set; }
    public System.Func<System.Int64, WELVOLIA.CommonA.Ticket> LoadTicket { get; set; }
    public Bralavia.Vouchers.Application.Structs.CommonDefinitions.TypeSplits Splits { get; set; }
    public IDictionary<long, decimal> Tickets { get; set; }
    public string[] VoucherAccountInfo { get; set; }
  } // VoucherChipsSwapWithTicketTitoDto
}
