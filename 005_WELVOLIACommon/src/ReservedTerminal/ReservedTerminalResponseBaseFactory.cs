/*
 * Builds response objects either from explicit code, message and success values or from a
 * configuration table.
 */
using System.Data;
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ReservedTerminalResponseBaseFactory : object
  {
    internal static ReservedTerminalResponseBase Create(int code, string message, bool success)
    {
      return new ReservedTerminalResponseBase()
      {
        Code = code,
        Message = message,
        Success = success
      };
    }
    /// <summary>
    /// The declared type is the base class, so callers must cast the result to reach
    /// Configurations. Code is always 1 and Success is always true.
    /// </summary>
    internal static ReservedTerminalResponseBase Create(DataTable table)
    {
      return new ReservedTerminalConfigurationResponse()
      {
        Code = 1,
        Message = "Done! get data collection from reserved_terminal_configuration",
        Success = true,
        Configurations = ReservedTerminalConfigurationFactory.Create(table)
      };
    }
  }
}
