/*
 * Maps the caller-side RechargeInputParameters to the application type of the same name, copying
 * AccountId only; every other target member keeps its default value.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;
  public class RechargeInputParametersMapper : MapperBase<RechargeInputParameters, _Application.RechargeInputParameters>
  {
    protected override _Application.RechargeInputParameters OnMap(RechargeInputParameters rechargeInputParameters)
    {
      return new _Application.RechargeInputParameters
      {
        AccountId = rechargeInputParameters.AccountId
      };
    }
  }
}
