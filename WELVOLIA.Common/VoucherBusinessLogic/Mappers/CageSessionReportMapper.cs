/*
 * Converts a cage global session report into the Bralavia.Vouchers.Application CageSessionReport.
 * It copies the deposits, withdrawals, stock, transactions, custom liabilities, summary,
 * other-system concepts and counts, along with the result and the stored-stock flag.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  public class CageSessionReportMapper : MapperBase<CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT, Bralavia.Vouchers.Application.CageSessionReport>
  {
    protected override Bralavia.Vouchers.Application.CageSessionReport OnMap(CageSessionReport.TYPE_CAGE_GLOBAL_SESSION_REPORT cageSessionReportCommon)
    {
      // Every member is assigned unchanged and nothing is recomputed, so the result is only as
      // consistent as its source.
      return new Bralavia.Vouchers.Application.CageSessionReport()
      {
        CageDeposits = cageSessionReportCommon.CageDeposits,
        CageWithdraws = cageSessionReportCommon.CageWithdraws,
        CageDtStock = cageSessionReportCommon.CageDtStock,
        CageDtTransactions = cageSessionReportCommon.CageDtTransactions,
        CageDtCustomLiabilities = cageSessionReportCommon.CageDtCustomLiabilities,
        CageDtSessionSummary = cageSessionReportCommon.CageDtSessionSummary,
        CageDtSessionOtherSystemConcepts = cageSessionReportCommon.CageDtSessionOtherSystemConcepts,
        CageDtCounts = cageSessionReportCommon.CageDtCounts,
        CageResult = cageSessionReportCommon.CageResult,
        StockIsStored = cageSessionReportCommon.StockIsStored
      };
    }
  }
}
