/*
 * Builds base responses, either a plain code, message and success result or a successful
 * configuration response.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System.Data;
  
  public class ReservedTerminalResponseBaseFactory
  {
    internal static ReservedTerminalResponseBase Create(int code, string message, bool success)
    {
      return new ReservedTerminalResponseBase { Code = code
        , Message = message
        , Success = success
      };
    }

    /// <summary>
    /// Returns a ReservedTerminalConfigurationResponse typed as the base, so callers must cast to
    /// reach Configurations; mapping errors propagate to the caller.
    /// </summary>
    internal static ReservedTerminalResponseBase Create(DataTable table)
    {
      return new ReservedTerminalConfigurationResponse
      {
        Code = 1,
        Message = "Done! get data collection from reserved_terminal_configuration",
        Success = true,
        Configurations = ReservedTerminalConfigurationFactory.Create(table)
      };
    }
  }
}
