// VoucherJunket (part): the promotional flyer voucher built from the DTO that VoucherJunketFactory fills (its account info, flyer title, text and code, operation and mode).
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherJunket
  {
    public VoucherJunket(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherJunketDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.VoucherAccountInfo, VoucherInformation.FlyerTitle, VoucherInformation.FlyerText, VoucherInformation.FlyerCode, VoucherInformation.OperationId, VoucherInformation.Mode, SQLTransaction)
    {
    }
  } // VoucherJunket
}
