/*
 * Builds the reception voucher DTO on top of the reception base factory. The base call takes the
 * account, amounts, exchange result, ticket data and gaming-day count. This factory then adds the
 * coupon, an external-code lookup and junket details to the same VoucherInformation instance
 * before returning it.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Entrances;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;
using WELVOLIA.Common.Junkets;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public class VoucherReceptionFactory : VoucherReceptionBaseFactory<VoucherReceptionDto>
  {
    private readonly JunketInformationMapper _junketInformationMapper;

    public VoucherReceptionFactory()
    {
      _junketInformationMapper = new JunketInformationMapper();
    }

    public VoucherReceptionDto Create(long operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode, CashierVoucherType cashierVoucherType, string[] voucherAccountInfo, long accountId, Currency[] amount, CurrencyExchangeResult exchangeResult, TicketData ticketData, int validGamingDays, string coupon,
      System.Func<long, string> getExternalCode, JunketsBusinessLogic junketsBusinessLogic, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, voucherAccountInfo, accountId, amount, exchangeResult, ticketData, validGamingDays, sqlTransaction);
      VoucherInformation.Coupon = coupon;
      // The delegate is stored, not invoked, so any lookup it performs happens only when something
      // later calls it.
      VoucherInformation.GetExternalCode = getExternalCode;
      // Junket details are mapped from the business-logic object by a mapper created once in the
      // constructor.
      VoucherInformation.JunketInformation = _junketInformationMapper.Map(junketsBusinessLogic);

      return VoucherInformation;
    }
  }
}
