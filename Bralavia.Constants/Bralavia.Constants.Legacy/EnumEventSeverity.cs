// Severity of a terminal event (see Cashier.EvOpGetDescription).
namespace Bralavia.Constants.Legacy
{
  public enum EnumEventSeverity
  {
    ERROR = 0,
    OK = 1,
    WARNING = 2
  } // EnumEventSeverity
}
