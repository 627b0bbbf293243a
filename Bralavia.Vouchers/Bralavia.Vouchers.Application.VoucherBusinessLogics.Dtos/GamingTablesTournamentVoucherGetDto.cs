using System;
using Bralavia.Enums;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos
{
  // Voucher data for gaming tables tournament voucher get: what its factory fills in and its voucher reads.
  public class GamingTablesTournamentVoucherGetDto : VoucherInformation
  {
    public CurrencyExchangeType CurrencyExchangeType { get; set; }
    public bool Free { get; set; }
    public GamingTablesTournamentsConfig GamingTablesTournamentsConfig { get; set; }
    public String[] VoucherAccountInfo { get; set; }
    public GamingTablesTournamentVoucherType VoucherType { get; set; }
  } // GamingTablesTournamentVoucherGetDto
}
