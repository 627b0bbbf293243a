// Meter: one meter of a terminal group, the item of ITerminalMeterGroup.Meters; ITerminalMeterGroup
// names it and nothing reads a member of it, so it has none.
namespace WELVOLIA.Common
{
  public class Meter
  {
  } // Meter
}
