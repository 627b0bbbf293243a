/*
 * Fills the cash-desk opening voucher body. The inherited parameterless Create runs first. Then
 * the cashier movement, the opening and moved amounts, the two display flags and a currency
 * exchange built from the ISO type are written onto VoucherPrinter, and that same object is
 * returned.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
	using Bralavia.CommonExtended;
  using Bralavia.Enums;
  using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

  public sealed class VoucherCashDeskOpenBodyFactory : VoucherPrinterFactory<VoucherCashDeskOpenBodyDto>
  {
    /// <summary>
    /// Built once in the constructor and reused on every Create call to turn the ISO type into a
    /// currency exchange.
    /// </summary>
    readonly CurrencyExchangeFactory _currencyExchangeFactory;

    public VoucherCashDeskOpenBodyFactory()
    {
      _currencyExchangeFactory = new CurrencyExchangeFactory();
    }

		public VoucherCashDeskOpenBodyDto Create(CASHIER_MOVEMENT cashierMovement, CurrencyIsoType currencyIsoType, decimal initial, decimal amount, bool showBalance = true, bool isCollector = false)
    {
      Create();

      VoucherPrinter.CashierMovement = cashierMovement;
      VoucherPrinter.CurrencyExchange = _currencyExchangeFactory.Create(currencyIsoType);
      VoucherPrinter.Initial = initial;
      VoucherPrinter.Amount = amount;
      VoucherPrinter.ShowBalance = showBalance;
      VoucherPrinter.IsCollector = isCollector;

      return VoucherPrinter;
    }
  }
}
