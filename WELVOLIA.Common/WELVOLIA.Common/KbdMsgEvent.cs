// What the keyboard message filter tells its listeners: a reading in progress (two alternating
// values), a barcode, card track data, a bank card, a flyer, a reading that is not valid, or the end.
namespace WELVOLIA.Common
{
  public enum KbdMsgEvent
  {
    EventReading0 = 0,
    EventReading1 = 1,
    EventBarcode = 2,
    EventTrackData = 3,
    EventBankCard = 4,
    EventFlyer = 5,
    EventNotValid = 6,
    EventReadEnd = 7
  } // KbdMsgEvent
}
