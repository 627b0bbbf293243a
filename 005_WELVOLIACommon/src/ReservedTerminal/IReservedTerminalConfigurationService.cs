/*
 * Disposable service that saves and reads the reserved terminal configuration; both calls return
 * ReservedTerminalResponseBase.
 */
using System;

namespace WELVOLIA.Common.ReservedTerminal
{
	public interface IReservedTerminalConfigurationService : IDisposable
  {
    ReservedTerminalResponseBase Save(ReservedTerminalSaveRequest request);

    ReservedTerminalResponseBase Read();
  }
}
