using System;
using System.Data;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application
{
  // Voucher model: gaming table, as the voucher code fills and reads it.
  public class GamingTable
  {
    public Currency CashierSessionDrop { get; set; }
    public DataTable CashierSessionDropSummary { get; set; }
    public DateTime CashierSessionOpening { get; set; }
    public DataTable CashierSessionSummary { get; set; }
    public string GamingTableName { get; set; }
  } // GamingTable
}
