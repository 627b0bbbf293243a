// StartSessionInput: what a terminal sends to start a card play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class StartSessionInput
  {
    public AccountBalance AccountBalanceToTransfer;
    public Boolean IsTitoMode;
    public Boolean IsVirtualAccount;
    public Int32 TerminalId;
    public String TrackData;
    public Int64 TransactionId;
    public StartSessionTransferMode TransferMode;
    public Boolean TransferWithBuckets;
  } // StartSessionInput
}
