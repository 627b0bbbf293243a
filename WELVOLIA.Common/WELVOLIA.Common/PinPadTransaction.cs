// PinPadTransaction: the states a PIN pad transaction is stored with in PINPAD_TRANSACTIONS.PT_STATUS
// (the older PinPadTransactions writes its MetaTransaction.STATUS there: APPROVED = 1).
namespace WELVOLIA.Common
{
  public static class PinPadTransaction
  {
    public enum LocalStatus
    {
      Approved = (System.Int32)PinPad.MetaTransaction.STATUS.APPROVED
    } // LocalStatus
  } // PinPadTransaction
}
