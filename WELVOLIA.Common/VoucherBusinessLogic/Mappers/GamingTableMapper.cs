/*
 * Copies a gaming table's name and its four cashier-session values (opening, drop, drop summary
 * and summary) into the voucher-side GamingTable.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public sealed class GamingTableMapper : MapperBase<GamingTable, Bralavia.Vouchers.Application.GamingTable>
  {
    protected override Bralavia.Vouchers.Application.GamingTable OnMap(GamingTable origin)
    {
      return new Bralavia.Vouchers.Application.GamingTable
      {
        CashierSessionDrop = origin.CashierSessionDrop,
        CashierSessionDropSummary = origin.CashierSessionDropSummary,
        CashierSessionOpening = origin.CashierSessionOpening,
        CashierSessionSummary = origin.CashierSessionSummary,
        GamingTableName = origin.GamingTableName
      };
    }
  }
}
