namespace Bralavia.LPS
{
  // OperationType: the kind of a live operation (LIVE_OPERATIONS.LO_OPERATION_TYPE, stored by name).
  public enum OperationType
  {
    TITO = 0,
    HANDPAY = 1,
    CashDesk = 2,
    CashFlow = 3,
    CashFlowCommitted = 4,
  } // OperationType
}
