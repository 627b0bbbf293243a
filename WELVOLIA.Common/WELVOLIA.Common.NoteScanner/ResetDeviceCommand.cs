// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Resets the counter.
  /// </summary>
  public class ResetDeviceCommand : Command
  {
    public ResetDeviceCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      // The device answers with ENUM_RETURN_VALUE codes: OK (0) or a negative error.
      _context.ResponseValue = _context.LoggerService.Call("ResetDevice", _context.ResetDevice);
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
        _context.StatusConnection = STATUS_CONNECTION.RESETED;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // ResetDeviceCommand
}
