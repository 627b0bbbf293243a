// Kind of a terminal event (see Cashier.EvOpGetDescription).
namespace Bralavia.Constants.Legacy
{
  public enum EnumEventType
  {
    Operation = 0,
    Severity = 1
  } // EnumEventType
}
