/*
 * Builds the recharges-summary voucher DTO. base.Create fills the common fields, then the account
 * lines, notes, total and account id are copied as given onto the same VoucherInformation
 * instance, which is returned.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherRechargesSummaryFactory : VoucherInformationFactory<VoucherRechargesSummaryDto>
  {
    /// <summary>
    /// Overload without an operation id; it passes 0, so Create(mode, info, notes, total, 42, tx)
    /// behaves as Create(0, mode, info, notes, total, 42, tx).
    /// </summary>
    public VoucherRechargesSummaryDto Create(PrintMode mode, string[] voucherAccountInfo, string[] notesList, Currency totalRecharges, long accountId, SqlTransaction sqlTransaction)
      => Create(0, mode, voucherAccountInfo, notesList, totalRecharges, accountId, sqlTransaction);

    public VoucherRechargesSummaryDto Create(long operationId, PrintMode mode, string[] voucherAccountInfo, string[] notesList, Currency totalRecharges, 
      long accountId, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);
      // Both string arrays are stored by reference, so later changes to them by the caller show in
      // the DTO.
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.NotesList = notesList;
      VoucherInformation.TotalRecharges = totalRecharges;
      VoucherInformation.AccountId = accountId;
      return VoucherInformation;
    }
  }
}
