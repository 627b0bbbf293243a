/*
 * Stops a count through the context's logger service and stores the result on the shared context.
 * A result other than NO_ERROR becomes the error code and its name, and success clears both.
 */
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Commands.Counts
{
  public class StopCountCommand : Command
  {
    public StopCountCommand(CommPointContext context) : base(context) { }

    // Comando
    public override void Execute()
    {
      // The raw result stays in ResponseValue alongside the mapped ErrorCode and text.
      _context.ResponseValue = _context.LoggerService.Call("StopCount", _context.StopCount);         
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

      _context.LoggerService.AppendLine("},");
    }
  }
}
