namespace Bralavia.LPS
{
  // OperationSubType: the step of a live operation (lo_operation_subtype, stored by name).
  public enum OperationSubType
  {
    NONE = 0,
    OUTPUUT_TICKET = 1,
    HandPay = 2,
    BasicHandPay = 3,
    HandPayCancel = 4,
    Requested = 5,
    Cancelled = 6,
  } // OperationSubType
}
