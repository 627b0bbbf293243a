// VoucherTerminalsWithdrawMoney (part): the voucher built from the DTO that VoucherTerminalsWithdrawMoneyFactory fills.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.CommonA
{
  public partial class VoucherTerminalsWithdrawMoney
  {
    /// <summary>
    /// From the data VoucherTerminalsWithdrawMoneyFactory fills; the terminals' rows come from the
    /// detail vouchers the caller adds, so no terminal list is handed on.
    /// </summary>
    public VoucherTerminalsWithdrawMoney(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsWithdrawMoneyDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, VoucherInformation.CashierVoucherType, VoucherInformation.OperationCode, new List<GamingHallTerminalWithdrawMoney>(), VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherTerminalsWithdrawMoney
}
