using System.Collections.Generic;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Structs;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for cage fill in fill out body: what its factory fills in and its voucher reads.
  public class VoucherCageFillInFillOutBodyDto : VoucherInformation
  {
    public Bralavia.Vouchers.Application.CageDenominationsDictionary CageAmounts { get; set; }
    public System.Func<Bralavia.Enums.CurrencyExchangeType, System.String, System.Boolean, Bralavia.Vouchers.Application.CurrencyExchange> CreateCurrencyExchange { get; set; }
    public Dictionary<CommonDefinitions.CageDenominationKey, CommonDefinitions.CageDenominationsItem> ItemsSorted { get; set; }
    public CASHIER_MOVEMENT MovementType { get; set; }
  } // VoucherCageFillInFillOutBodyDto
}
