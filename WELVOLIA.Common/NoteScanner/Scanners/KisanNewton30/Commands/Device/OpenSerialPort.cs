/*
 * Opens the context's serial port, reopening it if it is already open, and records success or
 * failure on the shared CommPointContext before ending the log entry.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Device
{
  public class OpenSerialPort : Command
  {
    public OpenSerialPort(CommPointContext context)
      : base(context)
    {

    }

    public override void Execute()
    {
      try
      {

        // An open port is closed first, because SerialPort.Open throws on a port that is already
        // open; this makes the command work as a reopen.
        if (_context.SerialPort.IsOpen) _context.SerialPort.Close();
        _context.SerialPort.Open();

        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = string.Empty;
        _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
        // These fields are only set once Open has succeeded.
        _context.ResponseValue = 0;
      }
      catch (Exception exc)
      {
        _context.ResponseValue = 0;
        // If Open fails, the port is left closed when it had been open before, but
        // StatusConnection keeps its previous value.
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
