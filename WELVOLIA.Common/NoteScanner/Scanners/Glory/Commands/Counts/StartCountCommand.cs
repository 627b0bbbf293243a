/*
 * Starts a count through the context's logger service and stores the result on the shared context.
 * A result other than NO_ERROR becomes the error code and its name, and success clears both.
 */
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Commands.Counts
{
  public class StartCountCommand : Command
  {
    public StartCountCommand(CommPointContext context) : base(context) { }

    // Comando
    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("StartCount", _context.StartCount);      
      if (_context.ResponseValue != (int)ENUM_RETURN_ERROR.NO_ERROR)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        // Casting to the enum works even for a value with no named member, and ToString then gives
        // the number as text.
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
