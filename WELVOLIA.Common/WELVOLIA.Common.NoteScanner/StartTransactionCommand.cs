// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Starts a deposit transaction on the counter.
  /// </summary>
  public class StartTransactionCommand : Command
  {
    public StartTransactionCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      // The device answers with ENUM_RETURN_VALUE codes: OK (0) or a negative error.
      _context.ResponseValue = _context.LoggerService.Call("StartTransaction", _context.StartTransaction);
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
        _context.StatusTransaction = STATUS_TRANSACTION.STARTED;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // StartTransactionCommand
}
