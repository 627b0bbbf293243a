/*
 * Sends the fit-mix-mode command code with a null payload and writes success or failure into the
 * shared CommPointContext.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.SetModes
{
    public class SetFitMixModeCommand : Command
    {
        public SetFitMixModeCommand(CommPointContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Exceptions from SendCommand are not rethrown, so the only failure signal is a
        /// non-NO_ERROR ErrorCode and a non-empty Error on the context.
        /// </summary>
        public override void Execute()
        {
            try
            {
                SendCommand(CONST_KISAN.COMMANDS.SET_FIT_MIX_MODE_CODE, null);

                _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
                _context.Error = string.Empty;
                _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
                _context.ResponseValue = 0;
            }
            catch (Exception ex)
            {
                _context.ResponseValue = 0;
                // The error code comes from HandleDevice, not from the exception, and is logged by
                // name.
                _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
                _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();

                _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + ex.ToString() + "'},");
            }
            finally
            {
                // Closes the log entry after either branch.
                _context.LoggerService.AppendLine("},");
            }
        }
    }
}
