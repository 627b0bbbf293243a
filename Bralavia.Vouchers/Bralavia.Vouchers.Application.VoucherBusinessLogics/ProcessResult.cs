/*
 * Lists the outcome codes the voucher processes return.
 */
namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Process result values the voucher code names.
  public enum ProcessResult
  {
    /// <summary>
    /// Values are explicit, so stored codes stay stable, and ERROR is also an unset field's
    /// default.
    /// </summary>
    ERROR = 0,
    PARTIAL_EXECUTED = 1,
    NOT_EXECUTED = 2,
    OK = 3,
    CONTINUE = 4,
    EGMS_IN_PROGRESS = 5,
    FAILED = 6,
    CANCELLED = 7,
    AMOUNT_NOT_POPULATE = 8,
    AMOUNT_EXCEED_BANK = 9,
    GAMINGHALL_WITHDRAWMONEY_CONTINUE = 10,
    EGM_ACTION_IN_PROGRESS = 11,
    GENERIC_ERROR = 12,
    AMOUNT_GREATER_THAT_MAXIMUM_ALLOWED = 13
  } // ProcessResult
}
