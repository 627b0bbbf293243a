// Device of a terminal that an event is about (see Cashier.EvOpGetDescription).
namespace Bralavia.Constants.Legacy
{
  public enum EnumDeviceCode
  {
    ALARM_IO_MODULE = 0,
    BAR_CODE_READER = 1,
    BILL_ACCEPTOR = 2,
    COIN_ACCEPTOR = 3,
    CUSTOMER_DISPLAY = 4,
    DISPLAY_MAIN = 5,
    DISPLAY_TOP = 6,
    INTRUSION = 7,
    KEYBOARD = 8,
    PRINTER = 9,
    SMARTCARD_READER = 10,
    TOP_DISPLAY = 11,
    TOUCH_PAD = 12,
    UPS = 13,
    UnicashKitBoard = 14,
    UnicashKitCardReader = 15,
    UnicashKitKeypad = 16,
    UnicashKitSELLEVAN = 17
  } // EnumDeviceCode
}
