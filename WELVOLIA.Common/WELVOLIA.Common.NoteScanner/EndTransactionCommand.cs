// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Ends the deposit transaction; the counts come back in the context's DenomiCount.
  /// </summary>
  public class EndTransactionCommand : Command
  {
    public EndTransactionCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      // The device answers with ENUM_RETURN_VALUE codes: OK (0) or a negative error.
      _context.ResponseValue = _context.LoggerService.Call("EndTransaction", _context.EndTransaction);
      if (_context.ResponseValue != (Int32)ENUM_RETURN_VALUE.OK)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        _context.StatusTransaction = STATUS_TRANSACTION.ENDED;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // EndTransactionCommand
}
