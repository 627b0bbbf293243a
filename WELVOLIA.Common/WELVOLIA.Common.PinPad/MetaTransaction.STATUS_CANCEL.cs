// MetaTransaction.STATUS_CANCEL: the state of the queued cancellation (UNDO_PIN_PAD_TRANSACTION) of a card
// transaction, beside its STATUS.
namespace WELVOLIA.Common.PinPad
{
  public partial class MetaTransaction
  {
    public enum STATUS_CANCEL
    {
      NOT_STARTED_APPROVED = 0,  // the cancellation never started: the transaction was approved
    } // STATUS_CANCEL
  } // MetaTransaction
}
