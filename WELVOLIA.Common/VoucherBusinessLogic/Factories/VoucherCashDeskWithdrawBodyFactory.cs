/*
 * Fills the cash-desk withdrawal voucher body. The inherited Create runs first, then the ISO type,
 * the starting and withdrawn amounts, the balance flag and a currency exchange built from that
 * same ISO type are set on VoucherPrinter, which is returned.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using Bralavia.CommonExtended;
  using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

  public sealed class VoucherCashDeskWithdrawBodyFactory : VoucherPrinterFactory<VoucherCashDeskWithdrawBodyDto>
  {
    readonly CurrencyExchangeFactory _currencyExchangeFactory;

    public VoucherCashDeskWithdrawBodyFactory()
    {
      _currencyExchangeFactory = new CurrencyExchangeFactory();
    }

    /// <summary>
    /// Shorthand for the four-argument overload with showBalance set to true.
    /// </summary>
    public VoucherCashDeskWithdrawBodyDto Create(CurrencyIsoType isoType, decimal initial, decimal amount)
    {
      return Create(isoType, initial, amount, true);
    }

    public VoucherCashDeskWithdrawBodyDto Create(CurrencyIsoType isoType, decimal initial, decimal amount, bool showBalance)
    {
      Create();

      VoucherPrinter.IsoType = isoType;
      VoucherPrinter.Initial = initial;
      VoucherPrinter.Amount = amount;
      VoucherPrinter.ShowBalance = showBalance;
      VoucherPrinter.CurrencyExchange = _currencyExchangeFactory.Create(isoType);

      return VoucherPrinter;
    }
  }
}
