// WCP_ActionMeter: the action a meter item of the WCP meters XML asks for (stored as a byte); TerminalMetersInfo writes REMOVE as an empty value.
namespace WELVOLIA.Common
{
  public enum WCP_ActionMeter : byte
  {
    REMOVE = 0,
  } // WCP_ActionMeter
}
