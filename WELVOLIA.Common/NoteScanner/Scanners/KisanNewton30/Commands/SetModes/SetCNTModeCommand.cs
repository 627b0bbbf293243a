/*
 * Sends the CNT-mode command code with no payload and stores success or failure on the shared
 * CommPointContext.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.SetModes
{
    public class SetCNTModeCommand : Command
    {
        public SetCNTModeCommand(CommPointContext context)
            : base(context)
        {
        }

        /// <summary>
        /// The success fields are set only if SendCommand returns normally; any exception is caught
        /// and written to the context instead of thrown.
        /// </summary>
        public override void Execute()
        {
            try
            {
                SendCommand(CONST_KISAN.COMMANDS.SET_CNT_MODE_CODE, null);

                _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
                _context.Error = string.Empty;
                _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
                _context.ResponseValue = 0;
            }
            catch (Exception ex)
            {
                _context.ResponseValue = 0;
                // HandleDevice, cast to ENUM_RETURN_ERROR, supplies the error code and its logged
                // name.
                _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
                _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();

                _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + ex.ToString() + "'},");
            }
            finally
            {
                // Runs after either branch, closing the log record with "},".
                _context.LoggerService.AppendLine("},");
            }
        }
    }
}
