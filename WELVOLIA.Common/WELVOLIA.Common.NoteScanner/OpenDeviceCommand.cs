// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Opens the counter's device port (ComPort); the answer is the handle of the later calls, 0 or less is an error.
  /// </summary>
  public class OpenDeviceCommand : Command
  {
    public OpenDeviceCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.Call("OpenDevice", "bsCommPort", _context.OpenDevice);
      if (_context.ResponseValue <= 0)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.HandleDevice = _context.ResponseValue;
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        _context.StatusConnection = STATUS_CONNECTION.OPENED;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // OpenDeviceCommand
}
