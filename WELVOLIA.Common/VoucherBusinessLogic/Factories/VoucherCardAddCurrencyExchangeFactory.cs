/*
 * Builds the voucher for adding credit to a card through a currency exchange. It stores the
 * account, the exchange result and type and a comission-only flag. The split data is mapped from
 * the taxes layer DTO to the voucher's split type.
 */
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Enums;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardAddCurrencyExchangeFactory : VoucherInformationFactory<VoucherCardAddCurrencyExchangeDto>
  {
    private readonly TypeSplitsMapper _typeSplitsMapper; 
    public VoucherCardAddCurrencyExchangeFactory()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }
    public VoucherCardAddCurrencyExchangeDto Create(PrintMode printMode, string[] voucherAccountInfo, long AccountId, TypeSplitsDto splitInformation, CurrencyExchangeResult exchangeResult, CurrencyExchangeType exchangeType, bool showOnlyComission, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.AccountId = AccountId;
      // The one converted field: the taxes DTO is mapped, and all the others are stored as passed.
      VoucherInformation.Splits = _typeSplitsMapper.Map(splitInformation);
      VoucherInformation.ExchangeResult = exchangeResult;
      VoucherInformation.ExchangeType = exchangeType;
      // Passed straight through; the renderer decides what showing only the comission means.
      VoucherInformation.ShowOnlyComission = showOnlyComission;

      return VoucherInformation;
    }
  }
}
