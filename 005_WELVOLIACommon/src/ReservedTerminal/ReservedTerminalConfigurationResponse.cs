/*
 * A base response that also carries the loaded configuration.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalConfigurationResponse : WELVOLIA.Common.ReservedTerminal.ReservedTerminalResponseBase
  {
    public ReservedTerminalConfiguration Configurations { get; set; }
  }
}
