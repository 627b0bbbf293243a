// ElectronicDrawing: the constants of electronic draw executions. The numbers of the 005 copies
// (005 ElectronicDrawing/Models: ExecutionDrawStatus, DrawResultCode, OrigenExecutionType) are kept under the
// newer names: an execution not yet stored is Created (005 NotExist), PENDING is 005 Pending,
// DRAW_ALREADY_EXECUTED is 005 CloseOrDisableDraw and NO_ENTRIES is 005 NotFindWinners; Played follows in order.
namespace Bralavia.Constants.Legacy
{
  public static class ElectronicDrawing
  {
    // ExecutionDrawStatus: the state of an execution (DRAWS_EXECUTIONS.DE_STATUS).
    public enum ExecutionDrawStatus
    {
      Created = 0,
      PENDING = 1,
      Canceled = 2,
      Validated = 3,
      Played = 4,
    } // ExecutionDrawStatus

    // DrawResultCode: the result of executing a draw.
    public enum DrawResultCode
    {
      Ok = 1,
      DRAW_ALREADY_EXECUTED = 2,
      NO_ENTRIES = 3,
    } // DrawResultCode

    // OrigenExecutionType: where an execution was asked from.
    public enum OrigenExecutionType
    {
      FromReport = 1,
      FromLaunch = 2,
    } // OrigenExecutionType
  } // ElectronicDrawing
}
