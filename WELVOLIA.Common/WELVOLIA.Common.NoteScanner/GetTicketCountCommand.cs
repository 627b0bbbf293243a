// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Asks the counter how many tickets it read; the count is left in ResponseValue.
  /// </summary>
  public class GetTicketCountCommand : Command
  {
    public GetTicketCountCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("GetTicketCount", _context.GetTicketCount);
      if (_context.ResponseValue < 0)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // GetTicketCountCommand
}
