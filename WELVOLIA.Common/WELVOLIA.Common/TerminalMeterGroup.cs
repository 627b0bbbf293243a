// TerminalMeterGroup: holds the ResultCode that ITerminalMeterGroup.UpdateMeters returns; nothing implements
// the interface, so its codes are the plain OK and ERROR in order.
namespace WELVOLIA.Common
{
  public class TerminalMeterGroup
  {
    public enum ResultCode
    {
      OK = 0,
      ERROR = 1
    } // ResultCode
  } // TerminalMeterGroup
}
