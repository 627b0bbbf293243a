// Meter: one meter of a terminal group, the item of ITerminalMeterGroup.Meters; it stands so that
// ITerminalMeterGroup.cs compiles, and nothing reads a member of it, so it has none.
namespace WELVOLIA.Common
{
  public class Meter
  {
  } // Meter
}
