// VoucherTerminalsRefill (part): the voucher built from the DTO that VoucherTerminalsRefillFactory fills.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.Common
{
  public partial class VoucherTerminalsRefill
  {
    /// <summary>
    /// From the data VoucherTerminalsRefillFactory fills; the terminals' rows come from the detail
    /// vouchers the caller adds, so no terminal list is handed on.
    /// </summary>
    public VoucherTerminalsRefill(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsRefillDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, VoucherInformation.CashierVoucherType, VoucherInformation.OperationCode, new List<GamingHallTerminalRefill>(), VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherTerminalsRefill
}
