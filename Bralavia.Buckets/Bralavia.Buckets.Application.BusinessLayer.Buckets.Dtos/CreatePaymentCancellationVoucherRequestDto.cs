// CreatePaymentCancellationVoucherRequestDto: the voucher of a cancelled payment with points.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class CreatePaymentCancellationVoucherRequestDto
  {
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    public Decimal Amount { get; set; }
    public String ProductName { get; set; }
  } // CreatePaymentCancellationVoucherRequestDto
}
