/*
 * Builds the TITO ticket printout voucher DTO. base.Create fills the common fields from the
 * operation id, print mode, voucher type and transaction. Every ticket detail is then copied
 * unchanged onto the same VoucherInformation instance, which is returned: ticket id, validation
 * number, amount, both timestamps, promotion id and font path.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public class VoucherTitoTicketPrintoutFactory : VoucherInformationFactory<VoucherTitoTicketPrintoutDto>
  {
    /// <summary>
    /// The validation number arrives as a string and is stored as is, with none of the formatting
    /// the ticket operation factory applies.
    /// </summary>
    public VoucherTitoTicketPrintoutDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, string[] VoucherAccountInfo, long TicketId,
      string ValidationNumber, Currency Amount, DateTime CreatedDateTime, DateTime ExpirationDateTime, Number PromotionId, string MrvFontPath, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);
      VoucherInformation.VoucherAccountInfo = VoucherAccountInfo;
      VoucherInformation.TicketId = TicketId;
      VoucherInformation.ValidationNumber = ValidationNumber;
      VoucherInformation.Amount = Amount;
      VoucherInformation.CreatedDateTime = CreatedDateTime;
      VoucherInformation.ExpirationDateTime = ExpirationDateTime;
      VoucherInformation.PromotionId = PromotionId;
      VoucherInformation.MrvFontPath = MrvFontPath;
      return VoucherInformation;
    }
  }
}
