// Creates the Glory note counter's context (the device control), trying again when the control can't
// be created.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Services
{
  public class CommPointContextFactory
  {
    private const int WAIT_BETWEEN_ATTEMPTS = 2000;

    private readonly ILoggerService _loggerService;

    public CommPointContextFactory(ILoggerService LoggerService)
    {
      this._loggerService = LoggerService;
    } // CommPointContextFactory

    /// <summary>
    /// Up to TotalAttemps tries, 2 s apart; null when none gave a context.
    /// </summary>
    public CommPointContext Create(int TotalAttemps)
    {
      CommPointContext _context;
      int _attempt;

      _context = null;
      _loggerService.AppendLine("{ Name: CreateContext, ");
      _loggerService.AppendLine(" TotalAttemps: '" + TotalAttemps + "', ");
      _loggerService.AppendLine(" Attemps: [ ");
      for (_attempt = 1; _attempt <= TotalAttemps; _attempt++)
      {
        try
        {
          _context = new CommPointContext(_loggerService);
          _context.CreateControl();
          _loggerService.AppendLine("           { Attemp: '" + _attempt + "', Result: { Result: 'Success' } }, ");

          break;
        }
        catch (Exception _ex)
        {
          _context = null;
          _loggerService.AppendLine("           { Attemp: '" + _attempt + "', Result: { Result: 'Error', Exception: '" + _ex.Message + "' } }, ");
        }
        if (_attempt < TotalAttemps)
        {
          System.Threading.Thread.Sleep(WAIT_BETWEEN_ATTEMPTS);
        }
      }
      _loggerService.AppendLine("          ], ");
      _loggerService.AppendLine("}, ");

      return _context;
    } // Create
  } // CommPointContextFactory
}
