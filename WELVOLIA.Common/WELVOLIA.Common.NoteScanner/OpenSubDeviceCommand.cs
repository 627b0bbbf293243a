// A command of the Glory note counter, run by MethodInvoker on a CommPointContext.
using System;
using WELVOLIA.Common.NoteScanner.Scanners.Glory.Enums;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Opens the counter's sub-device port (SubComPort); the answer is the handle of the later calls, 0 or less is an error.
  /// </summary>
  public class OpenSubDeviceCommand : Command
  {
    public OpenSubDeviceCommand(CommPointContext context) : base(context) { }

    public override void Execute()
    {
      _context.ResponseValue = _context.LoggerService.CallSub("OpenSubDevice", "bsCommPort", _context.OpenSubDevice);
      if (_context.ResponseValue <= 0)
      {
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.ResponseValue;
        _context.Error = ((ENUM_RETURN_ERROR)_context.ResponseValue).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "'},");
      }
      else
      {
        _context.HandleSubDevice = _context.ResponseValue;
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = String.Empty;
        _context.StatusSubConnection = STATUS_SUB_CONNECTION.OPENED;
      }
      _context.LoggerService.AppendLine("},");
    } // Execute
  } // OpenSubDeviceCommand
}
