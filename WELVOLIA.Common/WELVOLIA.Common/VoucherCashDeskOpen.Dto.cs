// VoucherCashDeskOpen (part): the voucher built from the DTO that VoucherCashDeskOpenFactory fills.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherCashDeskOpen
  {
    /// <summary>
    /// From the data VoucherCashDeskOpenFactory fills: operation, movement, voucher type and mode.
    /// </summary>
    public VoucherCashDeskOpen(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherCashDeskOpenDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, VoucherInformation.MovementType, VoucherInformation.CashierVoucherType, VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherCashDeskOpen
}
