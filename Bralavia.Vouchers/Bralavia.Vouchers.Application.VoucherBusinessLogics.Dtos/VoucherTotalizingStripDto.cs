using System.Data;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for totalizing strip: what its factory fills in and its voucher reads.
  public class VoucherTotalizingStripDto : VoucherInformation
  {
    public System.DateTime CashierSessionDatetime { get; set; }
    public DataTable PinpadTrans { get; set; }
  } // VoucherTotalizingStripDto
}
