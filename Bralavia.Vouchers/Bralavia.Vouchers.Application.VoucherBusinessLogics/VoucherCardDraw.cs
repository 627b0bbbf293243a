using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Draw ticket voucher built from its voucher information: the cashier's VoucherCardDraw (template
  // "VoucherCardDraw", labels and common data); the caller fills the ticket numbers.
  public class VoucherCardDraw : WELVOLIA.Common.VoucherCardDraw
  {
    public VoucherCardDraw(VoucherCardDrawDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherCardDraw
}
