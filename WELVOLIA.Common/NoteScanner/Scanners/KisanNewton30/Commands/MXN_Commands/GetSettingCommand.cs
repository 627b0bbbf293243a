/*
 * Sends the get-setting command code with no payload and stores the outcome on the shared
 * CommPointContext rather than returning it.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.MXN_Commands
{
    public class GetSettingCommand: Command
    {
        public GetSettingCommand(CommPointContext context)
            : base(context)
        {
        }

        /// <summary>
        /// On a normal return from SendCommand this clears any earlier error and marks the
        /// connection OPENED; on an exception it fills the error fields.
        /// </summary>
        public override void Execute()
        {
            try
            {
                SendCommand(CONST_KISAN.COMMANDS.GET_SETTING_CODE, null);

                _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
                _context.Error = string.Empty;
                _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
                _context.ResponseValue = 0;
            }
            catch (Exception ex)
            {
                _context.ResponseValue = 0;
                // The error code is taken from HandleDevice cast to ENUM_RETURN_ERROR, not from
                // the caught exception.
                _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
                _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();

                _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + ex.ToString() + "'},");
            }
            finally
            {
                // Both branches end with the closing "}," log line.
                _context.LoggerService.AppendLine("},");
            }
        }
    }
}
