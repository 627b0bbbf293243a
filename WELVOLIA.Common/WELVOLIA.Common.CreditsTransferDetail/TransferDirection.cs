// Direction of an AFT credits transfer, as Cashier.EvOpGetDescription reads it from the event's
// TechMode ("ToEgm" / "FromEgm"); no number is given anywhere, so numbered in order.
namespace WELVOLIA.Common.CreditsTransferDetail
{
  public enum TransferDirection
  {
    TransferToEgm = 0,
    TransferFromEgm = 1
  } // TransferDirection
}
