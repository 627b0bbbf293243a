namespace WELVOLIA.Common
{
  // VoucherWorkmode: how a voucher is made with the local payment system (LPS) installed: built in the LPS
  // thread, or printed in the data thread from the voucher the LPS made (its id)
  public enum VoucherWorkmode
  {
    CreateInThread = 0,
    PrintInDataThread = 1
  } // VoucherWorkmode
}
