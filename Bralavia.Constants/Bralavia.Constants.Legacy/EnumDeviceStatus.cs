// Status of a terminal device in an event (see Cashier.EvOpGetDescription).
namespace Bralavia.Constants.Legacy
{
  /// <summary>
  /// Zero is ERROR, so a default or unset value reads as an error rather than OK; the explicit
  /// numbers follow the alphabetical order of the names.
  /// </summary>
  public enum EnumDeviceStatus
  {
    ERROR = 0,
    NOTE_ACCEPTOR_JAM = 1,
    NOTE_ACCEPTOR_SN_ERROR = 2,
    NOTE_ACCEPTOR_STACKER_FULL = 3,
    NOTE_ACCEPTOR_STACKER_OPEN = 4,
    NOT_INSTALLED = 5,
    OK = 6,
    PRINTER_ERROR = 7,
    PRINTER_NOT_READY = 8,
    PRINTER_OFFLINE = 9,
    PRINTER_PAPER_LOW = 10,
    PRINTER_PAPER_OUT = 11,
    /// <summary>
    /// A ready printer has its own value, 12, apart from the general OK at 6.
    /// </summary>
    PRINTER_READY = 12,
    UNKNOWN = 13,
    UPS_BATTERY_FAIL = 14,
    UPS_BATTERY_LOW = 15,
    UPS_NO_AC = 16,
    UPS_OFF = 17,
    UPS_OVERLOAD = 18
  } // EnumDeviceStatus
}
