/*
 * Builds the card-withdrawal voucher information. The base Create fills the shared data for the
 * operation, voucher type and transaction, and then the movement type is stored. The split
 * parameters are read through a SplitController, and the success flag of that read is kept in
 * ResultInSplit. Only when that flag is true are the returned splits converted by TypeSplitsMapper
 * into TypeSplits.
 */
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Enums;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using System.Data.SqlClient;
  using _Application = Bralavia.Vouchers.Application;
  using _Taxes = Bralavia.Taxes.Application;
  using _Common = Bralavia.Vouchers.Application.Common;

  public sealed class VoucherCashDeskWithdrawCardFactory : VoucherInformationFactory<_Application.VoucherBusinessLogics.Dtos.VoucherCashDeskWithdrawCardDto>
  {
    private readonly TypeSplitsMapper _typeSplitsMapper;

    public VoucherCashDeskWithdrawCardFactory()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }

    public _Application.VoucherBusinessLogics.Dtos.VoucherCashDeskWithdrawCardDto Create(long operationId, 
                                                 _Common.Enums.VoucherBusinessLogic.PrintMode mode, 
                                                 _Common.Enums.SharedDefinitions.CashierVoucherType cashierVoucherType, 
                                                 CASHIER_MOVEMENT movementType, 
                                                 SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);

      VoucherInformation.MovementType = movementType;

      var splitParameters = new _Taxes.Controllers.SplitController(Bralavia.Logger.Log.GetLogger()).SplitBusinessLogic.ReadSplitParameters();
      
      VoucherInformation.ResultInSplit = splitParameters.Success;

      var splits = splitParameters.DataOut;

      // When the read fails, TypeSplits is not assigned here and DataOut never reaches the mapper,
      // which dereferences its input.
      if (VoucherInformation.ResultInSplit)
      {
        VoucherInformation.TypeSplits = this._typeSplitsMapper.Map(splits);
      }

      return VoucherInformation;
    }
  }
}
