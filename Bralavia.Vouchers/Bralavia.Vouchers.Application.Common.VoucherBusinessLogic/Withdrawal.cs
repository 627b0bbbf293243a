/*
 * Holds withdrawal totals, counts, reconciliation state and detail tables, which the voucher data
 * for closing a cash desk (VoucherBuilderCashDeskCloseDto.Withdrawal) carries to its voucher; the
 * class has no logic of its own.
 */
using Bralavia.Enums;

namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // Voucher model: withdrawal, as the voucher code fills and reads it.
  public class Withdrawal
  {
    public decimal AmountTotal { get; set; }
    public int Count { get; set; }
    public int CountDelivered { get; set; }
    public int CountDeliveredCutOff { get; set; }
    public int CountNoDeliveredCutOff { get; set; }
    public System.Data.DataTable Dt { get; set; }
    public System.Data.DataTable DtPinpad { get; set; }
    public bool Reconciliated { get; set; }
    public int ToRecon { get; set; }
    public CurrencyExchangeType Type { get; set; }
  } // Withdrawal
}
