using System;

namespace WELVOLIA.Common.ReservedTerminal
{
  /// <summary>
  /// All answers come wrapped in a response object, so callers must check it rather than assume the
  /// bool or int alone.
  /// </summary>
  public interface IReservedTerminalService : IDisposable
  {
    /// <summary>
    /// This method to know if a terminal is reserved
    /// </summary>
    /// <param name="terminalID">Terminal identifier</param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> IsReservedTerminal(int terminalID);

    /// <summary>
    /// This method to know if a  account is reserved
    /// </summary>
    /// <param name="accountID">Account identifier</param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> IsReservedAccount(Int64 accountID);

    /// <summary>
    /// Canreserved the terminal
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> TerminalItCanReserve(ReservedTerminalReservedRequest request);

    /// <summary>
    /// Exists  play  Session
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> ExistsPlaySession(ReservedTerminalReservedRequest request);

    /// <summary>
    /// Add reserved the terminal
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> Add(ReservedTerminalReservedRequest request);

    /// <summary>
    /// Remove reserved account
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalResponse<bool> Remove(ReservedTerminalReservedRequest request);

    /// <summary>
    /// Remove reserved terminal
    /// </summary>
    /// <returns></returns>
    ReservedTerminalResponse<bool> RemoveAll();

    /// <summary>
    /// Get minuntes reserved by account, the minuntes that the player has to play on ANY reserved terminal
    /// </summary>
    /// <param name="accountID">Account identifier</param>
    /// <returns></returns>
    ReservedTerminalResponse<int> GetMinutesReservedByAccoount(Int64 accountID);

    /// <summary>
    /// DB_GetTransaction
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    ReservedTerminalTransaction GetTransaction(ReservedTerminalReservedRequest request);
    /// <summary>
    /// Remaining minutes for the account in the request, as opposed to the total reserved minutes
    /// above.
    /// </summary>
    ReservedTerminalResponse<int> GetMinutesRemainingByAccount(ReservedTerminalReservedRequest request);
  }
}
