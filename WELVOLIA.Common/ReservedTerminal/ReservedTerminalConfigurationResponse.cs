/*
 * Response carrying the loaded configuration alongside the base code, message and success fields.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalConfigurationResponse : ReservedTerminalResponseBase
  {
    public ReservedTerminalConfiguration Configurations { get; set; }
  }
}
