/*
 * Copies only SleepsOnTable from the closing stocks into the voucher-side ClosingStocks object.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class ClosingStocksMapper : MapperBase<ClosingStocks, Bralavia.Vouchers.Application.ClosingStocks>
  {
    protected override Bralavia.Vouchers.Application.ClosingStocks OnMap(ClosingStocks from)
    {
      return new Bralavia.Vouchers.Application.ClosingStocks
      {
        SleepsOnTable = from.SleepsOnTable
      };
    }
  }
}
