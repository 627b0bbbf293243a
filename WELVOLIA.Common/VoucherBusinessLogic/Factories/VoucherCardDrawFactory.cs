/*
 * Builds a card draw voucher with only the common fields from the base set-up.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardDrawFactory : VoucherInformationFactory<VoucherCardDrawDto>
  {    public VoucherCardDrawDto Create(long operationId,  PrintMode printMode, SqlTransaction sqlTransaction)
    {
      // No draw-specific data is added; the voucher holds only what the base step sets.
      base.Create(operationId, printMode, sqlTransaction);

      return VoucherInformation;
    }  
  }
}
