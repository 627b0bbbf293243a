/*
 * Builds the totalizing strip voucher DTO. base.Create runs with only the print mode and
 * transaction, then the pin pad transaction table and cashier session time are stored on the
 * returned VoucherInformation.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTotalizingStripFactory : VoucherInformationFactory<VoucherTotalizingStripDto>
  {
    public VoucherTotalizingStripDto Create(PrintMode printMode, DataTable pinpadTable, System.DateTime cashierSessionDatetime, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, sqlTransaction);
      // The DataTable is stored by reference, so rows the caller adds or changes afterwards show
      // in the DTO.
      VoucherInformation.PinpadTrans = pinpadTable;
      VoucherInformation.CashierSessionDatetime = cashierSessionDatetime;
      return VoucherInformation;
    }
  }
}
