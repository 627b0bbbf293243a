using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Cash desk opening voucher built from its voucher information: the cashier's VoucherCashDeskOpen
  // for the movement, voucher type and mode the factory set.
  public class VoucherCashDeskOpen : WELVOLIA.Common.VoucherCashDeskOpen
  {
    public VoucherCashDeskOpen(VoucherCashDeskOpenDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.MovementType, VoucherInformation.CashierVoucherType, VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherCashDeskOpen
}
