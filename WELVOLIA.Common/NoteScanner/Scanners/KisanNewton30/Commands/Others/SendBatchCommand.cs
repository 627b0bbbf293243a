/*
 * Packs a list of numeric strings into a fixed-width digit buffer, four digits per item for
 * COMPASS and three otherwise, and sends it with the send-batch command code. The outcome is
 * written to the shared CommPointContext, and any exception is caught and recorded there, not
 * rethrown.
 */
using System;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.Others
{
    public class SendBatchCommand : Command
    {
        /// <summary>
        /// Chooses both the buffer length and the digit width of each item.
        /// </summary>
        private readonly ENUM_PROTOCOL_TYPE m_ProtocolType;
        /// <summary>
        /// Items must parse as Int32; a null item converts to 0.
        /// </summary>
        private readonly string[] m_batch_array_items;

        public SendBatchCommand(CommPointContext Context, string[] BatchArrayItems, ENUM_PROTOCOL_TYPE ProtocolType)
            :base(Context)
        {
            m_ProtocolType = ProtocolType;
            m_batch_array_items = BatchArrayItems;
        }


        public override void Execute()
        {
            try
            {
                var _index = 0;
                // Both sizes hold eight items: 8 × 4 = 32 for COMPASS and 8 × 3 = 24 otherwise. A
                // ninth item writes past the end and throws, which the catch below records.
                // Unfilled slots stay '\0'.
                var _param = m_ProtocolType == ENUM_PROTOCOL_TYPE.COMPASS ? new char[32] : new char[24];
                // Walks the array from last to first, so the last item lands at the front. For
                // example, {"5","120"} without COMPASS gives "120005", followed by 18 '\0' chars.
                for (var _i = m_batch_array_items.Length - 1; _i > -1; _i--)
                {
                    if (m_ProtocolType == ENUM_PROTOCOL_TYPE.COMPASS)
                    {
                        // D4 zero-pads to four digits, turning 7 into "0007". Only the first four
                        // characters are copied, so 12345 is sent as "1234".
                        var _item_formated = string.Format("{0:D4}", Convert.ToInt32(m_batch_array_items[_i])).ToString()
                            ;
                        _param[_index++] = _item_formated[0];
                        _param[_index++] = _item_formated[1];
                        _param[_index++] = _item_formated[2];
                        _param[_index++] = _item_formated[3];
                    }
                    else
                    {
                        // D3 pads to three digits, turning 7 into "007". A non-numeric item throws
                        // FormatException before anything is sent.
                        var _item_formated = string.Format("{0:D3}", Convert.ToInt32(m_batch_array_items[_i])).ToString();
                        _param[_index++] = _item_formated[0];
                        _param[_index++] = _item_formated[1];
                        _param[_index++] = _item_formated[2];
                    }
                }

                SendCommand(CONST_KISAN.COMMANDS.SEND_BATCH_CODE, _param);

                _context.ErrorCode = ENUM_RETURN_ERROR.NO_ERROR;
                _context.Error = string.Empty;
                _context.StatusConnection = ENUM_STATUS_CONNECTION.OPENED;
                _context.ResponseValue = 0;
            }
            catch (Exception ex)
            {
                _context.ResponseValue = 0;
                // Failure is coded from HandleDevice, not from the exception type.
                _context.ErrorCode = (ENUM_RETURN_ERROR)_context.HandleDevice;
                _context.Error = ((ENUM_RETURN_ERROR)_context.HandleDevice).ToString();

                _context.LoggerService.AppendLine("  Error: { Value:'" + _context.Error + "', Exception: '" + ex.ToString() + "'},");
            }
        }
    }
}
