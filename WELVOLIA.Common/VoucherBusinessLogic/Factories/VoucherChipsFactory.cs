/*
 * Shared base for chips voucher factories. A derived class hands its DTO instance to the
 * constructor and then calls the protected Create. That Create runs the base Create for the
 * operation, then stores the account info lines, the splits converted by TypeSplitsMapper and the
 * chips operation converted by ChipsInformationMapper.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using System.Data.SqlClient;
  using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
  using Bralavia.CommonExtended;
  using _Taxes = Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
  using _Application = Bralavia.Vouchers.Application;

  public abstract class VoucherChipsFactory<T> : VoucherInformationFactory<T>
    where T : _Application.VoucherBusinessLogics.Dtos.VoucherChipsDto, new()
  {
    private readonly TypeSplitsMapper _typeSplitsMapper;
    private readonly ChipsInformationMapper _chipsInformationMapper;

    protected VoucherChipsFactory(T voucherInformation) : base(voucherInformation)
    {
      _typeSplitsMapper = new TypeSplitsMapper();
      _chipsInformationMapper = new ChipsInformationMapper();
    }

    /// <summary>
    /// Protected, so each derived factory exposes its own public Create. Unlike the card-withdrawal
    /// factory, splits are mapped here without any check, so a null splits argument throws inside
    /// TypeSplitsMapper.
    /// </summary>
    protected T Create(long operationId,
                       Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode,
                       string[] voucherAccountInfo,
                       _Taxes.TypeSplitsDto splits,
                       FeatureChips.ChipsOperation chipsInformation,
                       SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.Splits = _typeSplitsMapper.Map(splits);
      VoucherInformation.ChipsInformation = _chipsInformationMapper.Map(chipsInformation);

      return VoucherInformation;
    }
  }
}
