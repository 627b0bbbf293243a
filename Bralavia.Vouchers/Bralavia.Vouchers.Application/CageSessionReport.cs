using System.Data;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: cage session report, as the voucher code fills and reads it.
  public class CageSessionReport
  {
    public Currency CageDeposits { get; set; }
    public DataTable CageDtCounts { get; set; }
    public DataTable CageDtCustomLiabilities { get; set; }
    public DataTable CageDtSessionOtherSystemConcepts { get; set; }
    public DataTable CageDtSessionSummary { get; set; }
    public DataTable CageDtStock { get; set; }
    public DataTable CageDtTransactions { get; set; }
    public Currency CageResult { get; set; }
    public Currency CageWithdraws { get; set; }
    public bool StockIsStored { get; set; }
  } // CageSessionReport
}
