namespace Bralavia.LPS
{
  // OperationType: the kind of a live operation (lo_operation_type, stored by name).
  public enum OperationType
  {
    TITO = 0,
    HANDPAY = 1,
    CashDesk = 2,
    CashFlow = 3,
    CashFlowCommitted = 4,
  } // OperationType
}
