/*
 * Closes the context's serial port if it is open and records the result on the shared
 * CommPointContext, ending the log entry in both cases.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Device
{
  public class CloseSerialPort : Command
  {
    public CloseSerialPort(CommPointContext context)
      : base(context)
    {

    }

    public override void Execute()
    {
      try
      {

        // Close is skipped for a port that is already closed, so closing twice is not an error and
        // still reports success.
        if (_context.SerialPort.IsOpen) _context.SerialPort.Close();

        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = string.Empty;
        // Set to closed even when the port was already closed before this call.
        _context.StatusConnection = ENUM_STATUS_CONNECTION.CLOSED;
        _context.ResponseValue = 0;

      }
      catch (Exception exc)
      {
        _context.ResponseValue = 0;
        // On failure the status is not changed and the error code comes from HandleDevice, not
        // from the exception.
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
        _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + exc.ToString() + "'},");
      }
      finally
      {
        _context.LoggerService.AppendLine("},");
      }
    }
  }
}
