/*
 * Reads the counts through the context's logger service and records the outcome on the shared
 * context. A result other than NO_ERROR is stored as the error code and its name.
 */
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Commands.Counts
{
  public class GetCountsCommand : Command
  {
    public GetCountsCommand(CommPointContext context) : base(context) { }

    // Comando
    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("GetCounts", _context.GetCounts);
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
        // Only a successful read marks the transaction ended. A failure leaves StatusTransaction
        // as it was.
        _context.StatusTransaction = STATUS_TRANSACTION.ENDED;
      }

      _context.LoggerService.AppendLine("},");
    }
  }
}
