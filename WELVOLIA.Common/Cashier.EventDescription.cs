/*
 * Turns one device-status or operation event into a single readable line of text, built from
 * localized resource strings. One static method on the partial Cashier class branches first on the
 * event type. Severity events join a severity label, a device label and a status label. Operation
 * events pick one resource string per operation code and, for many codes, fold the OperationData
 * payload into it. Numeric payloads are parsed from OperationData's text, and most amounts are
 * divided by 100 before formatting. If building the text throws, the inputs are logged and the
 * method returns whatever text it had assembled up to that point.
 */
using System;
using WELVOLIA.Common.CreditsTransferDetail;
using WELVOLIA.Common.PlaySession;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common.Underage;
using WELVOLIA.Common.ChipsSaleRegister;
using WELVOLIA.Common.ElectronicInvoicing.Services;
using Bralavia.Taxes.Application.Exceptions;
using WELVOLIA.Common.BilletaValidadora;

namespace WELVOLIA.Common
{
    public partial class Cashier
    {
        /// <summary>
        /// Returns the description for one event. The result is an empty string when the event
        /// type, code or status has no mapped text, or when parsing fails before anything was
        /// appended. OperationData is always read through ToString, so a null payload ends in the
        /// catch block for every operation code that reads it. TechnicalAccoundID and TechMode mean
        /// different things per operation code: ticket number, second amount, transfer direction or
        /// validation type. AccountId, Account_name and Ps_started are read only by the
        /// AFT_NOT_AUTHORIZED case, so other callers can leave their defaults.
        /// </summary>
        public static string EvOpGetDescription(EnumEventType EventType,
            EnumDeviceCode DeviceCode,
            EnumDeviceStatus DeviceStatus,
            EnumEventSeverity EventSeverity,
            EnumOperationCode OperationCode,
            object OperationData,
            long TechnicalAccoundID,
            Int16 TechMode,
            Int64 AccountId = 0, string Account_name = "",
            DateTime Ps_started = new DateTime())
        {
            // Every branch appends to this accumulator. For a severity event the result is up to
            // three resource strings joined in a fixed order: severity, device, status.
            String _msg = "";

            // The try covers all parsing and lookups. A bad payload, such as a non-numeric amount,
            // therefore gives a logged error and a partial or empty string instead of an exception
            // for the caller.
            try
            {
                // EventType decides which group of arguments is read. Severity uses EventSeverity,
                // DeviceCode and DeviceStatus. Operation uses OperationCode, OperationData and the
                // technical arguments.
                switch (EventType)
                {
                    case EnumEventType.Severity:
                        // The severity label comes first. WARNING and ERROR put a ". " separator
                        // after their label while OK does not. An unmapped severity adds nothing,
                        // so the device label then starts the message.
                        switch (EventSeverity)
                        {
                            case EnumEventSeverity.OK:
                                _msg += Resource.String("STR_FRM_CONTAINER_SEVERITY_OK"); break;
                            case EnumEventSeverity.WARNING:
                                _msg += Resource.String("STR_FRM_CONTAINER_SEVERITY_WARNING") + ". "; break;
                            case EnumEventSeverity.ERROR:
                                _msg += Resource.String("STR_FRM_CONTAINER_SEVERITY_ERROR") + ". "; break;
                            default:
                                break;
                        }
                        if (_msg == " ")
                        {
                            _msg = "";
                        }

                        // Each device case appends the device label plus ". " and then one status
                        // label from a nested switch. For example WARNING, PRINTER and
                        // PRINTER_PAPER_OUT give the warning label, ". ", the printer label, ". ",
                        // then the paper-out label. A status not listed under that device leaves
                        // the message ending with the device label and its ". ".
                        switch (DeviceCode)
                        {
                            // The printer takes the widest set of statuses.
                            case EnumDeviceCode.PRINTER:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_PRINTER") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    // PRINTER_ERROR and the generic ERROR use the same resource
                                    // key, so both read the same in the output.
                                    case EnumDeviceStatus.PRINTER_ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.PRINTER_OFFLINE:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_PRINTER_OFFLINE"); break;
                                    case EnumDeviceStatus.PRINTER_NOT_READY:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_PRINTER_NOT_READY"); break;
                                    case EnumDeviceStatus.PRINTER_READY:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_PRINTER_READY"); break;
                                    case EnumDeviceStatus.PRINTER_PAPER_OUT:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_PRINTER_PAPER_OUT"); break;
                                    case EnumDeviceStatus.PRINTER_PAPER_LOW:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_PRINTER_PAPER_LOW"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The bill acceptor's label comes from the NOTE_ACCEPTOR key. Besides
                            // the four common statuses it has its own texts for serial-number
                            // error, jam, stacker full and stacker open.
                            case EnumDeviceCode.BILL_ACCEPTOR:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_NOTE_ACCEPTOR") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_SN_ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_SN_ERROR"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_JAM:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_JAM"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_STACKER_FULL:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_STACKER_FULL"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_STACKER_OPEN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_STACKER_OPEN"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The smartcard reader handles only ERROR, UNKNOWN, NOT_INSTALLED and
                            // OK. Any device-specific status sent for it yields just the device
                            // label with its trailing ". ".
                            case EnumDeviceCode.SMARTCARD_READER:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_SMARTCARD_READER") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The customer display takes the same four common statuses. A new
                            // display status has to be added here and in each other display case
                            // separately.
                            case EnumDeviceCode.CUSTOMER_DISPLAY:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_CUSTOMER_DISPLAY") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // TOP_DISPLAY takes its label from the UPPER_DISPLAY key. It is a
                            // separate code from DISPLAY_TOP further down, which has its own label
                            // key.
                            case EnumDeviceCode.TOP_DISPLAY:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UPPER_DISPLAY") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The bar code reader also supports only the four common statuses.
                            case EnumDeviceCode.BAR_CODE_READER:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_BAR_CODE_READER") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The UPS adds five power-related statuses (no AC, battery low,
                            // overload, off, battery fail) to the four common ones.
                            case EnumDeviceCode.UPS:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UPS") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UPS_NO_AC:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UPS_NO_AC"); break;
                                    case EnumDeviceStatus.UPS_BATTERY_LOW:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UPS_BATTERY_LOW"); break;
                                    case EnumDeviceStatus.UPS_OVERLOAD:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UPS_OVERLOAD"); break;
                                    case EnumDeviceStatus.UPS_OFF:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UPS_OFF"); break;
                                    case EnumDeviceStatus.UPS_BATTERY_FAIL:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UPS_BATTERY_FAIL"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // ALARM_IO_MODULE takes its label from the MODULE_IO key and supports
                            // only the common statuses.
                            case EnumDeviceCode.ALARM_IO_MODULE:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_MODULE_IO") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // Each of the four Unicash kit components has its own label but the
                            // same four common statuses. A component-specific status needs a case
                            // in that component's own nested switch.
                            case EnumDeviceCode.UnicashKitSELLEVAN:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UNICASH_KIT_SELLEVAN") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The keypad component follows the same pattern as the other kit
                            // components.
                            case EnumDeviceCode.UnicashKitKeypad:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UNICASH_KIT_KEYPAD") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The card reader component follows the same pattern.
                            case EnumDeviceCode.UnicashKitCardReader:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UNICASH_KIT_CARD_READER") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The board component follows the same pattern.
                            case EnumDeviceCode.UnicashKitBoard:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_UNICASH_KIT_BOARD") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The coin acceptor reuses the note acceptor's serial-number, jam and
                            // stacker-full status texts. NOTE_ACCEPTOR_STACKER_OPEN is not listed
                            // here, so for this device it gives only the device label.
                            case EnumDeviceCode.COIN_ACCEPTOR:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_COIN_ACCEPTOR") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_SN_ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_SN_ERROR"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_JAM:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_JAM"); break;
                                    case EnumDeviceStatus.NOTE_ACCEPTOR_STACKER_FULL:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOTE_ACCEPTOR_STACKER_FULL"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // Intrusion maps ERROR to an intrusion-specific resource key instead
                            // of the shared error key. It has no NOT_INSTALLED case, so that
                            // status gives only the device label.
                            case EnumDeviceCode.INTRUSION:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_INTRUSION") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_INTURSION_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;

                            // DISPLAY_MAIN and DISPLAY_TOP each have their own label key and take
                            // the four common statuses.
                            case EnumDeviceCode.DISPLAY_MAIN:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_DISPLAY_MAIN") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            case EnumDeviceCode.DISPLAY_TOP:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_DISPLAY_TOP") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The touch pad takes the four common statuses.
                            case EnumDeviceCode.TOUCH_PAD:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_TOUCH_PAD") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // The keyboard takes the four common statuses.
                            case EnumDeviceCode.KEYBOARD:
                                _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_CODE_KEYBOARD") + ". ";
                                switch (DeviceStatus)
                                {
                                    case EnumDeviceStatus.ERROR:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_ERROR"); break;
                                    case EnumDeviceStatus.UNKNOWN:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_UNKNOWN"); break;
                                    case EnumDeviceStatus.NOT_INSTALLED:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_NOT_INSTALLED"); break;
                                    case EnumDeviceStatus.OK:
                                        _msg += Resource.String("STR_FRM_CONTAINER_DEVICE_STATUS_OK"); break;
                                    default:
                                        break;
                                }
                                break;
                            // An unmapped device code adds nothing, leaving only the severity
                            // label, followed by ". " for WARNING and ERROR.
                            default: break;

                        }
                        break;

                    // Operation events ignore severity, device code and device status. The text
                    // depends on OperationCode and, for most codes, on the payload.
                    case EnumEventType.Operation:
                        switch (OperationCode)
                        {
                            // For this code the payload is read as an alarm number. Its text is
                            // found by building a resource key from that number.
                            case EnumOperationCode.SET_FIRMWARE_VERSION:
                                Int32 _alarm_id;
                                String _alarm_descr;
                                Boolean _alarm_found;

                                _alarm_id = 0;
                                // A payload that is not an integer leaves _alarm_id at 0. The next
                                // check then treats it as no alarm and appends nothing.
                                Int32.TryParse(OperationData.ToString(), out _alarm_id);

                                // Zero and negative numbers give an empty description.
                                if (_alarm_id <= 0)
                                {
                                    break;
                                }

                                // Alarm 255 is read through its fixed key before the generic
                                // lookup runs.
                                if (_alarm_id == 255)
                                {
                                    _msg += Resource.String("STR_ALARM_REASON_255");

                                    break;
                                }

                                // This overload reports through its out flag whether the key
                                // exists, so a missing text can fall through to the range fallback
                                // below. For example, payload "7" looks up STR_ALARM_REASON_7 and,
                                // if found, that text becomes the whole message.
                                _alarm_descr = Resource.String("STR_ALARM_REASON_" + _alarm_id.ToString(), out _alarm_found);
                                if (_alarm_found)
                                {
                                    _msg += _alarm_descr;

                                    break;
                                }

                                // Unmatched numbers are split by range. 1 to 64 build an
                                // eBox-prefixed string and 65 to 128 a WinBoard-prefixed one, and
                                // each is still passed through Resource.String. A number such as
                                // 200 with no resource falls in neither range and leaves the
                                // message empty.
                                if (_alarm_id > -1 && _alarm_id < 65)
                                {
                                    _msg += Resource.String("eBox - " + _alarm_id.ToString() + " Unknown");
                                }

                                if (_alarm_id > 64 && _alarm_id < 129)
                                {
                                    _msg += Resource.String("WinBoard - " + _alarm_id.ToString() + " Unknown");
                                }

                                break;

                            // Shutdown, restart, explorer launch and screen tuning append fixed
                            // texts and ignore the payload.
                            case EnumOperationCode.SHUTDOWN:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_SHUTDOWN");
                                break;

                            case EnumOperationCode.RESTART:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_RESTART");
                                break;

                            case EnumOperationCode.LAUNCH_EXPLORER:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_LAUNCH_EXPLORER");
                                break;

                            case EnumOperationCode.TUNE_SCREEN:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TUNE_SCREEN");
                                break;

                            case EnumOperationCode.ASSIGN_KIOSK:
                                // The payload text is passed unchanged as an extra argument to the
                                // resource lookup. The other cases below that pass
                                // OperationData.ToString() work the same way.
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_ASSIGN_KIOSK", OperationData.ToString());
                                break;

                            case EnumOperationCode.DEASSIGN_KIOSK:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_DEASSIGN_KIOSK", OperationData.ToString());
                                break;

                            case EnumOperationCode.UNLOCK_DOOR:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_UNLOCK_DOOR");
                                break;

                            // Login and logout include the payload text. A failed login, further
                            // down, uses a fixed text with no payload.
                            case EnumOperationCode.LOGIN:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_LOGIN", OperationData.ToString());
                                break;

                            case EnumOperationCode.LOGOUT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_LOGOUT", OperationData.ToString());
                                break;

                            case EnumOperationCode.DISPLAY_SETTINGS:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_DISPLAY_SETTINGS");
                                break;

                            // Door opened and door closed pass the payload text through unchanged.
                            case EnumOperationCode.DOOR_OPENED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_DOOR_OPENED", OperationData.ToString());
                                break;

                            case EnumOperationCode.DOOR_CLOSED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_DOOR_CLOSED", OperationData.ToString());
                                break;

                            // Blocking and unblocking the kiosk append fixed texts.
                            case EnumOperationCode.BLOCK_KIOSK:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_BLOCK_KIOSK");
                                break;

                            case EnumOperationCode.UNBLOCK_KIOSK:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_UNBLOCK_KIOSK");
                                break;

                            // Jackpot and high-prize block pass the payload text without parsing
                            // it. Unlike the handpay cases they are not divided by 100.
                            case EnumOperationCode.JACKPOT_WON:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_JACKPOT_WON", OperationData.ToString());
                                break;

                            case EnumOperationCode.KIOSK_BLOCKED_HIGH_PRIZE:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_KIOSK_BLOCKED_HIGH_PRIZE", OperationData.ToString());
                                break;

                            // The cases from here down to CONFIG_SETTINGS_MODIFIED append fixed
                            // texts and never read OperationData, so a null payload does no harm
                            // for them.
                            case EnumOperationCode.CALL_ATTENDANT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_CALL_ATTENDANT");
                                break;

                            case EnumOperationCode.TEST_MODE_ENTER:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TEST_MODE_ENTER");
                                break;

                            case EnumOperationCode.TEST_MODE_LEAVE:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TEST_MODE_LEAVE");
                                break;

                            case EnumOperationCode.LOGIN_ERROR:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_LOGIN_ERROR");
                                break;

                            case EnumOperationCode.ATTENDANT_MENU_ENTER:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_ATTENDANT_MENU_ENTER");
                                break;

                            case EnumOperationCode.ATTENDANT_MENU_EXIT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_ATTENDANT_MENU_EXIT");
                                break;

                            case EnumOperationCode.OPERATOR_MENU_ENTER:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_OPERATOR_MENU_ENTER");
                                break;

                            case EnumOperationCode.OPERATOR_MENU_EXIT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_OPERATOR_MENU_EXIT");
                                break;

                            case EnumOperationCode.CONFIG_SETTINGS_MODIFIED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_CONFIG_SETTINGS_MODIFIED");
                                break;

                            // The handpay amount arrives as a whole number of hundredths and is
                            // divided by 100, so "12345" becomes 123.45. Decimal.Parse throws on
                            // non-numeric text, which ends in the catch block with an empty
                            // message.
                            case EnumOperationCode.HANDPAY_REQUESTED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_HANDPAY_REQUESTED",
                                  Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            // A handpay reset scales its amount in the same way as a handpay
                            // request.
                            case EnumOperationCode.HANDPAY_RESET:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_HANDPAY_RESET",
                                  Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            case EnumOperationCode.CARD_ABANDONED:
                                // The ticket-mode flag picks one of two abandoned-card texts. Both
                                // receive the same payload text.
                                if (TITO.Utils.IsTitoMode())
                                {
                                    _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TITO_CARD_ABANDONED",
                                            OperationData.ToString());
                                }
                                else
                                {
                                    _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_CARD_ABANDONED",
                                            OperationData.ToString());
                                }
                                break;

                            // The security cashout amount is parsed and divided by 100. CASHOUT
                            // below uses the same resource key but passes the payload text as it
                            // is, without parsing or scaling.
                            case EnumOperationCode.SECURITY_CASHOUT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_SECURITY_CASHOUT",
                                  Decimal.Parse(OperationData.ToString()) / 100);
                                break;
                            case EnumOperationCode.CASHOUT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_SECURITY_CASHOUT",
                                  (OperationData.ToString()));

                                break;

                            // The payload is parsed as an unsigned error code and turned into a
                            // key of eight uppercase hex digits, so 26 gives "STR_EA_0x0000001A".
                            // Negative or non-numeric text leaves err_code at 0, and the key
                            // becomes STR_EA_0x00000000.
                            case EnumOperationCode.EA_DEVICE_ERROR:
                                UInt32 err_code;

                                UInt32.TryParse(OperationData.ToString(), out err_code);
                                _msg += Resource.String("STR_EA_0x" + err_code.ToString("X").PadLeft(8, '0'));
                                break;

                            // Stacker change and game fatal error pass the payload text through
                            // without parsing it.
                            case EnumOperationCode.STACKER_CHANGED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_STACKER_CHANGED",
                                  OperationData.ToString());
                                break;

                            case EnumOperationCode.GAME_FATAL_ERROR:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_GAME_FATAL_ERROR",
                                  OperationData.ToString());
                                break;

                            // Pending transfer amounts in either direction are divided by 100,
                            // like the handpay amounts.
                            case EnumOperationCode.PENDING_TRANSFER_IN:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PENDING_TRANSFER_IN",
                                  Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            case EnumOperationCode.PENDING_TRANSFER_OUT:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_PENDING_TRANSFER_OUT",
                                  Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            case EnumOperationCode.TECH_ACCOUNT_INSERTED:
                                // The payload is compared with zero as a number. "0" selects the
                                // plain inserted text and any other number, such as "5", selects
                                // the with-card text. Non-numeric text throws into the catch
                                // block.
                                if (Decimal.Parse(OperationData.ToString()) == 0)
                                {
                                    _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TECH_OFFLINE_INSERTED");
                                }
                                else
                                {
                                    _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TECH_OFFLINE_INSERTED_WITH_CARD");
                                }
                                break;

                            case EnumOperationCode.TECH_ACCOUNT_REMOVED:
                                _msg += Resource.String("STR_FRM_CONTAINER_EVENTS_DESC_TECH_OFFLINE_REMOVED");
                                break;

                            // The two memory-corruption codes append different fixed alarm texts.
                            // Neither reads the payload.
                            case EnumOperationCode.RAM_CORRUPTION_ONE:
                                _msg += Resource.String("STR_ALARM_MEMORY_CORRUPTION_ONE");

                                break;

                            case EnumOperationCode.RAM_CORRUPTION_ALL:
                                _msg += Resource.String("STR_ALARM_MEMORY_CORRUPTION_BOTH");

                                break;

                            case EnumOperationCode.TITO_WRONG_PRINTED_TICKET_ID:
                                // Here the resource text is the format string, so it is expected
                                // to hold a {0} placeholder, which receives TechnicalAccoundID. A
                                // placeholder index above 0 would make String.Format throw into
                                // the catch block.
                                _msg += String.Format(Resource.String("STR_ALARM_TITO_WRONG_PRINTED_TICKET_ID"),
                                        TechnicalAccoundID);

                                break;

                            case EnumOperationCode.TITO_CANT_READ_TICKET_INFO:
                                String _ticket_validation_info;
                                // For this code TechnicalAccoundID carries the ticket number and
                                // TechMode the validation type. With 1001, "500" and 2 the inner
                                // text reads "Ticket: 1001 - Amount: 500 - ValidationType: 2". The
                                // amount here is not scaled.
                                _ticket_validation_info = String.Format("Ticket: {0} - Amount: {1} - ValidationType: {2}", TechnicalAccoundID, OperationData.ToString(), TechMode);
                                _msg += String.Format(Resource.String("STR_ALARM_TITO_CANT_READ_TICKET_INFO"),
                                       _ticket_validation_info);

                                break;

                            case EnumOperationCode.AFT_NOT_AUTHORIZED:
                                String _tranfer_flags;

                                // This starting value stays in the text whenever TechMode matches
                                // neither direction below.
                                _tranfer_flags = "UNKNOWN";

                                // TechMode is reinterpreted as a TransferDirection. Only the two
                                // listed directions map to short labels.
                                switch ((TransferDirection)TechMode)
                                {
                                    case TransferDirection.TransferToEgm:
                                        _tranfer_flags = "ToEgm";
                                        break;
                                    case TransferDirection.TransferFromEgm:
                                        _tranfer_flags = "FromEgm";
                                        break;
                                    default:
                                        break;
                                }

                                // The resource text takes six placeholders in this order: amount
                                // divided by 100, direction label, TechnicalAccoundID, account id,
                                // account name and session start. With the defaults, the last
                                // three show as "0", an empty string and DateTime's minimum value.
                                _msg += String.Format(Resource.String("STR_ALARM_AFT_NOT_AUTHORIZED"), Decimal.Parse(OperationData.ToString()) / 100, _tranfer_flags,
                                        TechnicalAccoundID, AccountId.ToString(), Account_name, Ps_started.ToString());
                                break;

                            case EnumOperationCode.LOCK_AFT_MISMATCH:
                                // The locked AFT mismatch amount is divided by 100 and put into
                                // the resource's {0} placeholder.
                                _msg += String.Format(Resource.String("STR_ALARM_LOCK_AFT_MISMATCH"),
                                            Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            case EnumOperationCode.TICKET_NOT_EVEN_MULTIPLE_MACHINE_DENOM:
                                // The ticket amount is scaled the same way before formatting.
                                _msg += String.Format(Resource.String("STR_ALARM_TICKET_NOT_EVEN_MULTIPLE_MACHINE_DENOM"),
                                            Decimal.Parse(OperationData.ToString()) / 100);
                                break;

                            // BILL_IN_OK produces an empty message.
                            case EnumOperationCode.BILL_IN_OK:
                                break;
                            // The bill-in limit cases parse the payload and cast it to Currency
                            // without dividing by 100. The number reaches the {0} placeholder at
                            // its parsed value.
                            case EnumOperationCode.BILL_IN_LIMIT_EXCEEDED_NOTE_ACCEPTOR_LOCK:
                                _msg += String.Format(Resource.String("STR_ALARM_BILL_IN_LIMIT_EXCEEDED_NOTE_ACCEPTOR_LOCK"),
                                             (Currency)Decimal.Parse(OperationData.ToString()));
                                break;
                            case EnumOperationCode.BILL_IN_LIMIT_EXCEEDEDT_EGM_LOCK:
                                _msg += String.Format(Resource.String("STR_ALARM_BILL_IN_LIMIT_EXCEEDEDT_EGM_LOCK"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;
                            case EnumOperationCode.BILL_IN_LIMIT_EXCEEDED_HANDPAY_LOCK:
                                _msg += String.Format(Resource.String("STR_ALARM_BILL_IN_LIMIT_EXCEEDED_HANDPAY_LOCK"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;

                            //SAS connection events ****************************************************************************
                            case EnumOperationCode.SAS_WCP_CONNECTED:
                                // The SAS host connect and disconnect events format their payload
                                // like the bill-in limits: parsed, cast to Currency and not
                                // scaled. A payload that is not numeric throws, even though only
                                // an amount placeholder receives it.
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_WCP_CONNECTED"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;

                            case EnumOperationCode.SAS_WCP_DISCONNECTED:
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_WCP_DISCONNECTED"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;

                            case EnumOperationCode.SAS_WC2_CONNECTED:
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_WC2_CONNECTED"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;

                            case EnumOperationCode.SAS_WC2_DISCONNECTED:
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_WC2_DISCONNECTED"),
                                          (Currency)Decimal.Parse(OperationData.ToString()));
                                break;

                            case EnumOperationCode.SAS_STACKER_STEALING_ALERT:
                                // The stacker stealing alert divides by 100 before the Currency
                                // cast, so "2500" becomes 25.
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_STACKER_STEALING_ALERT"),
                                    (Currency)(Decimal.Parse(OperationData.ToString()) / 100));
                                break;

                            //SAS connection events ****************************************************************************

                            case EnumOperationCode.SAS_SASHOST_VIRTUAL_DEVICES:
                                // The payload must parse as an Int32. It is shown in hex with at
                                // least four digits, so 10 becomes "0x000A" and 70000 becomes
                                // "0x11170".
                                _msg += String.Format(Resource.String("STR_ALARM_SAS_SASHOST_VIRTUAL_DEVICES"), String.Format("0x{0:X4}", Int32.Parse(OperationData.ToString())));
                                break;

                            // The first boot event appends a fixed text.
                            case EnumOperationCode.SAS_FIRST_BOOT:
                                _msg += Resource.String("STR_ALARM_SAS_FIRST_BOOT");
                                break;

                            case EnumOperationCode.SAS_AFT_INCORRECT_AMOUNT_PARSED:
                                // Two amounts are shown side by side: the payload and
                                // TechnicalAccoundID. Each is divided by 100 and rendered through
                                // Currency.ToString, so "1000" and 990 become 10 and 9.9 before
                                // formatting.
                                _msg += Resource.String("STR_ALARM_SAS_AFT_AMOUNT_MISMATCH", ((Currency)(Decimal.Parse(OperationData.ToString()) / 100)).ToString(),
                                    ((Currency)(Decimal.Parse(TechnicalAccoundID.ToString()) / 100)).ToString());
                                break;
                            // Operation codes not listed above give an empty string.
                            default:
                                break;
                        }
                        break;

                    // Event types other than Severity and Operation give an empty string.
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // Logs every input together with the runtime type of OperationData, which shows
                // whether a failed parse came from a boxed number or a string. A null payload is
                // logged with an empty type.
                Log.Error(String.Format("Cashier.EvOpGetDescription EventType: {0} | DeviceCode: {1} | DeviceStatus: {2} | OperationCode: {3} OperationData: {4} {5}", EventType
                                                                                                                                      , DeviceCode
                                                                                                                                      , DeviceStatus
                                                                                                                                      , OperationCode
                                                                                                                                      , OperationData
                                                                                                                                      , OperationData == null ? null : OperationData.GetType()));
                // A second log line carries the exception message. The exception is not rethrown.
                Log.Error("Cashier.EvOpGetDescription " + ex.Message);
            }

            // After an exception this is whatever had been appended before the failing step. Each
            // operation case appends only once, after its whole expression has been evaluated, so
            // a failure there returns an empty string. A severity event can still return its
            // severity or device part.
            return _msg;
        } // EvOpGetDescription
    } // Cashier
} // WELVOLIA.Common
