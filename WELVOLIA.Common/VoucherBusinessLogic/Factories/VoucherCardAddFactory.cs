/*
 * Builds a card add voucher carrying two display flags after the base set-up.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardAddFactory : VoucherInformationFactory<VoucherCardAddDto>
  {
    public VoucherCardAddDto Create(PrintMode mode, bool showDeposit, bool promotion, SqlTransaction sqlTransaction)
    {
      base.Create(mode, sqlTransaction);

      // Both flags are stored as given; no other card add data is set by this factory.
      VoucherInformation.ShowDeposit = showDeposit;
      VoucherInformation.Promotion = promotion;
 
      return VoucherInformation;
    } 
  }
}
