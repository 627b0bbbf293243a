/*
 * Maps recharge output parameters to the application type. The draw result goes through a
 * ResultMapper created anew on each call, and VoucherList is assigned as it is, with no mapping.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;
  public class RechargeOutputParametersMapper : MapperBase<RechargeOutputParameters, _Application.RechargeOutputParameters>
  {
    protected override _Application.RechargeOutputParameters OnMap(RechargeOutputParameters rechargeOutputParameters)
    {
      var resultMapper = new ResultMapper();
      return new Bralavia.Vouchers.Application.RechargeOutputParameters
      {
        CashDeskDrawResult = resultMapper.Map(rechargeOutputParameters.CashDeskDrawResult),
        VoucherList = rechargeOutputParameters.VoucherList
      };
    }
  }
}
