/*
 * Fills the card-withdrawal voucher body with the delivered count, the total count and the amount
 * after the inherited Create, then returns VoucherPrinter.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

  public sealed class VoucherCashDeskWithdrawCardBodyFactory : VoucherPrinterFactory<VoucherCashDeskWithdrawCardBodyDto>
  {
    public VoucherCashDeskWithdrawCardBodyDto Create(int countDelivered, int count, decimal amount)
    {
      Create();

      VoucherPrinter.CountDelivered = countDelivered;
      VoucherPrinter.Count = count;
      VoucherPrinter.Amount = amount;

      return VoucherPrinter;
    }
  }
}
