/*
 * Holds the three cashier sessions and three operation ids that
 * UndoCollect.GetSessionAndOperationsCollected finds for one money collection, one pair for each
 * movement kind.
 */
namespace WELVOLIA.Common.GamingHall
{
  public class SessionOperationCollectInfo
  {
    public CashierSessionInfo CashierSessionTerminalCollect { get; set; }
    public CashierSessionInfo CashierSessionTerminalRefill { get; set; }
    public CashierSessionInfo CashierSessionCashier { get; set; }
    public long OperationIdTerminalCollect { get; set; }
    public long OperationIdTerminalRefill { get; set; }
    public long OperationIdCashier { get; set; }
  }
}
