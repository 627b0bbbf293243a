// TerminalMeterGroup: holds the ResultCode that ITerminalMeterGroup.UpdateMeters returns; it stands so that
// ITerminalMeterGroup.cs compiles (nothing implements the interface), its codes the plain OK and ERROR in order.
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
