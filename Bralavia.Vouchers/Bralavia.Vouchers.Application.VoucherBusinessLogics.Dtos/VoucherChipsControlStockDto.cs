using System.Collections.Generic;
using Bralavia.CommonExtended;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for chips control stock: what its factory fills in and its voucher reads.
  public class VoucherChipsControlStockDto : VoucherInformation
  {
    public SortedDictionary<CurrencyExchangeType, SortedDictionary<long, ChipItem>> Chips { get; set; }
    public List<WELVOLIA.Common.CurrencyExchange> CurrenciesStock { get; set; }
  } // VoucherChipsControlStockDto
}
