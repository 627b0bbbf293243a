/*
 * Calls the device's currency update through the context's logger service and records the outcome
 * on the shared context. A result other than NO_ERROR becomes the error code and its enum name.
 * Otherwise both are cleared.
 */
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Commands.Counts
{
  public class CurrencyUpdateCommand : Command
  {
    public CurrencyUpdateCommand(CommPointContext context) : base(context) { }

    // Comando
    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("CurrencyUpdate", _context.CurrencyUpdate);           
      if (_context.ResponseValue != (int)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString(); 

        _context.LoggerService.AppendLine($"  Error: {{ Value:'{ _context.Error }'}},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = string.Empty;
      }

      // Written on both paths, after any error line.
      _context.LoggerService.AppendLine("},");
    }
  }
}
