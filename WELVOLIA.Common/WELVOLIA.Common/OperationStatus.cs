// OperationStatus: the state of a terminal draw recharge (TDR_STATUS of TERMINAL_DRAWS_RECHARGES)
// that CardData reads; WAITING_EXECUTION is the pending state (0, StatusTerminalDraw.PENDING).
namespace WELVOLIA.Common
{
  public enum OperationStatus
  {
    WAITING_EXECUTION = 0,
  } // OperationStatus
}
