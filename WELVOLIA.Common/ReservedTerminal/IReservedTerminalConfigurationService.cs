using System;

namespace WELVOLIA.Common.ReservedTerminal
{
  /// <summary>
  /// Implementations hold resources, so callers should dispose them after use.
  /// </summary>
  public interface IReservedTerminalConfigurationService : IDisposable
  {
    /// <summary>
    /// Insert or update the Reserved Terminal configuration
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalResponseBase Save(ReservedTerminalSaveRequest request);

    /// <summary>
    /// Get the Reserved Ternminal configuration
    /// </summary>
    /// <returns></returns>
    ReservedTerminalResponseBase Read();
  }
}
