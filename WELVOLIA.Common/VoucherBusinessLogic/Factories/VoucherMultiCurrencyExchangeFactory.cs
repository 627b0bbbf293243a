/*
 * Builds the multi-currency exchange voucher DTO. base.Create fills the common fields from the
 * operation id, print mode and transaction, then the given exchange record is attached unchanged
 * and the same VoucherInformation instance is returned.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherMultiCurrencyExchangeFactory : VoucherInformationFactory<VoucherMultiCurrencyExchangeDto>
  {
    /// <summary>
    /// Forwards 0 as operationId when the caller has no operation to link.
    /// </summary>
    public VoucherMultiCurrencyExchangeDto Create(PrintMode mode, CurrencyExchangeVoucher currencyExchange, SqlTransaction sqlTransaction)
      => Create(0, mode, currencyExchange, sqlTransaction);
    
    public VoucherMultiCurrencyExchangeDto Create(long operationId, PrintMode mode, CurrencyExchangeVoucher currencyExchange, SqlTransaction sqlTransaction)
    {
      // Unlike several sibling factories, no CashierVoucherType is passed to the base here.
      base.Create(operationId, mode, sqlTransaction);
      VoucherInformation.CurrencyExchange = currencyExchange;
      return VoucherInformation;
    }
  }
}
