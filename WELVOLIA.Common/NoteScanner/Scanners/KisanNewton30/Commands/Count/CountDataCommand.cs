/*
 * Sends the count-data command code with no payload through the base SendCommand and records the
 * outcome on the shared CommPointContext, ending the log entry whether or not the send failed.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Count
{
  public class CountDataCommand : Command
  {
    public CountDataCommand(CommPointContext context)
      : base(context)
    {

    }

    public override void Execute()
    {
      try
      {
        SendCommand(CONST_KISAN.COMMANDS.COUNT_DATA_CODE, null);

        // After a successful send, every result field on the context is overwritten, so error
        // state left by an earlier command does not carry over.
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = string.Empty;
        _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
        _context.ResponseValue = 0;
      }
      catch (Exception exc)
      {
        _context.ResponseValue = 0;
        // The error code comes from HandleDevice cast to the error enum, not from the exception;
        // the exception text only reaches the log.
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
