/*
 * Sends the fitness count-data command code with no payload and writes success or failure to the
 * shared CommPointContext, always closing its log entry.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Count
{
  public class FitnessCountDataCommand : Command
  {
    public FitnessCountDataCommand(CommPointContext context)
      : base(context)
    {

    }

    public override void Execute()
    {
      try
      {
        SendCommand(CONST_KISAN.COMMANDS.FITNESS_COUNT_DATA_CODE, null);

        // Success resets the error fields and marks the connection opened, since the send went
        // through.
        _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
        _context.Error = string.Empty;
        _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
        _context.ResponseValue = 0;
      }
      catch (Exception exc)
      {
        _context.ResponseValue = 0;
        // On failure the status connection is left as it was; the code and message are both
        // derived from HandleDevice cast to the error enum.
        _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
        _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();
        _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + exc.ToString() + "'},");
      }
      finally
      {
        // Runs on both paths, so every execution appends the same closing text to the log.
        _context.LoggerService.AppendLine("},");
      }
    }
  }
}
