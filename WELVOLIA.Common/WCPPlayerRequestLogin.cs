/*
 * Logs a player in from card track data. The external track data is converted to internal form and
 * the account id is looked up by it. With CheckPin false only the blocked state is checked;
 * otherwise the PIN is handled. The Pin string may carry a functionality code after a semicolon,
 * and that code replaces the caller's SourceProcess. A code that maps to UpdatePin stores the
 * first part as the new PIN, and every other path ends in WCPPlayerPinRequest.ValidatePin.
 * Failures return false with a WCP_ResponseCodes value and a message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common.Enums;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
    public partial class WCPPlayerRequestLogin
    {
        /// <summary>
        /// Each read of this property builds a new AccountsController with the logger from
        /// Log.GetLogger(); nothing is cached.
        /// </summary>
        private static IAccountsController _accountsController
        {
            get
            {
                return new AccountsController(Log.GetLogger());
            }
        }

        public WCPPlayerRequestLogin()
        { }

        /// <summary>
        /// Extract PIN to source processes functionality
        /// PIN will be dependent of the Functionality() that enters in ServiceSELLEVAN() example: "CashierInfo" --> AccountInterface.Pin()
        /// </summary>
        /// <param name="ExternalTrackData"></param>
        /// <param name="Pin"></param>
        /// <param name="CheckPin"></param>
        /// <param name="AccountId"></param>
        /// <param name="ErrorCode"></param>
        /// <returns></returns>
        public static Boolean WKT_PlayerLogin(string ExternalTrackData, String Pin, Boolean CheckPin, out Int64 AccountId, out WCP_ResponseCodes ErrorCode)
        {
            string _errorMessage;
            // This short form uses source process Undefined and discards the error message.
            return WKT_PlayerLogin(ExternalTrackData, Pin, CheckPin, WELVOLIA.Common.Enums.RequestPin.SourceProcess.Undefined, out AccountId, out ErrorCode, out _errorMessage);
        }

        public static Boolean WKT_PlayerLogin(string ExternalTrackData, String Pin, Boolean CheckPin, WELVOLIA.Common.Enums.RequestPin.SourceProcess SourceProcess, out Int64 AccountId, out WCP_ResponseCodes ErrorCode, out String ErrorMessage)
        {
            String _internal_track_data;
            Int32 _track_number;

            Int32 _is_update_pin;
            string[] _pins;
            String _pin;
            _is_update_pin = 0;

            // The outputs start at the generic error with AccountId 0, so every early return
            // leaves them defined.
            ErrorCode = WCP_ResponseCodes.WCP_RC_ERROR;
            ErrorMessage = "";
            AccountId = 0;

            //
            // Convert external track data to internal
            //
            try
            {

                // Track data that cannot be converted is rejected before any database access.
                if (!CardNumber.TrackDataToInternal(ExternalTrackData, out _internal_track_data, out _track_number))
                {
                    ErrorCode = WCP_ResponseCodes.WCP_RC_INVALID_TRACKDATA;
                    ErrorMessage = "Invalid track data";

                    return false;
                }

                //
                // Get Account Id by Track Data
                //
                using (DB_TRX _trx = new DB_TRX())
                {

                    String _sql;
                    _sql = "";
                    _sql += "SELECT   AC_ACCOUNT_ID       ";
                    _sql += "  FROM   ACCOUNTS            ";
                    _sql += " WHERE   AC_TRACK_DATA = @pIntTrackData";

                    using (SqlCommand _sql_command = new SqlCommand(_sql))
                    {
                        _sql_command.Parameters.Add("@pIntTrackData", SqlDbType.NVarChar, 50).Value = _internal_track_data;

                        Object _res;
                        _res = _trx.ExecuteScalar(_sql_command);
                        // When no account matches, ExecuteScalar returns null, which is reported
                        // as invalid track data just like a failed conversion. A found id must
                        // come back as Int64 for the unbox below to succeed.
                        if (_res == null)
                        {
                            ErrorCode = WCP_ResponseCodes.WCP_RC_INVALID_TRACKDATA;
                            ErrorMessage = "Invalid track data";
                            return false;
                        }
                        AccountId = (Int64)_res;
                    }
                }

                //
                // Just Check Account Exists
                //
                if (!CheckPin)
                {
                    // With CheckPin false no PIN is read, only the blocked flag, in a second
                    // transaction. An unsuccessful IsAccountBlocked response throws, and the outer
                    // catch turns that into WCP_RC_ERROR with "Error in login".
                    Boolean _isBlocked;
                    using (DB_TRX _trx = new DB_TRX())
                    {

                        ResponseDto<bool> result =  _accountsController.AccountsBusinessLogic.IsAccountBlocked(AccountId, _trx.SqlTransaction);

                        if (!result.Success)
                            throw new InvalidOperationException("WCPPlayerRequestLogin-- > WKT_PlayerLogin()-- > IsAccountBlocked operation was not successful.");

                        _isBlocked = result.DataOut;
                    }

                    if (_isBlocked)
                    {
                        ErrorCode = WCP_ResponseCodes.WCP_RC_ACCOUNT_BLOCKED;
                        ErrorMessage = "Account Blocked";

                        return false;
                    }

                    // Success leaves ErrorMessage empty.
                    ErrorCode = WCP_ResponseCodes.WCP_RC_OK;

                    return true;
                }

                //The PIN can come from the Functionality
                if (!string.IsNullOrEmpty(Pin))
                {
                    // Pin has the form pin or pin;code. For example, "1234;<code>" gives _pin
                    // "1234" and a functionality code from the second part; any further parts are
                    // ignored.
                    _pins = Pin.Split(';');
                    _pin = _pins[0];

                    if (_pins.Length > 1)
                    {
                        // A non-numeric code leaves _is_update_pin at 0, which is then mapped like
                        // any other code.
                        int.TryParse(_pins[1], out _is_update_pin);

                        // When a code is present, the mapped process overrides the caller's
                        // SourceProcess; an unknown code maps to Undefined.
                        SourceProcess = getSourceProcessBySellevanFunctionality((TYPE_SELLEVAN_FUNCTIONALITIES)_is_update_pin);
                        // Only the UpdatePin mapping stores a PIN instead of validating it. An
                        // input such as ";<code>" reaches UpdatePin with an empty PIN and fails
                        // there.
                        if (IsUpdatePin(SourceProcess)) { return UpdatePin(AccountId, _pins[0], out ErrorCode, out ErrorMessage); }
                    }
                }
                else
                {
                    // A null or empty Pin is validated as "0".
                    _pin = "0";
                }
                // Every path that is not a PIN update ends here, with the possibly remapped
                // SourceProcess.
                return WCPPlayerPinRequest.ValidatePin(SourceProcess, AccountId, _pin, out ErrorCode, out ErrorMessage);

            }
            catch
            {
                // Any exception overwrites whatever code and message were set, and nothing is
                // logged.
                ErrorCode = WCP_ResponseCodes.WCP_RC_ERROR;
                ErrorMessage = "Error in login";
            }

            return false;
        }


        /// <summary>
        /// Check if SourceProcess is the UpdatePin process
        /// </summary>
        /// <param name="sourceProcess"></param>
        /// <returns></returns>
        private static bool IsUpdatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess sourceProcess)
        {

            if (sourceProcess == WELVOLIA.Common.Enums.RequestPin.SourceProcess.UpdatePin)
            {
                return true;
            }



            return false;
        }

        /// <summary>
        /// Change PIN in Database
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="NewPin"></param>
        /// <param name="ErrorCode"></param>
        /// <param name="ErrorMessage"></param>
        /// <returns></returns>
        private static bool UpdatePin(Int64 AccountId, String NewPin, out WCP_ResponseCodes ErrorCode, out String ErrorMessage)
        {
            ErrorCode = WCP_ResponseCodes.WCP_RC_OK;
            ErrorMessage = "";

            if (String.IsNullOrEmpty(NewPin))
            {
                ErrorCode = WCP_ResponseCodes.WCP_RC_INVALID_PIN;
                ErrorMessage = "New Pin is empty";
                return false;
            }

            // When Accounts.DB_UpdatePin reports false, the result is the same WCP_RC_INVALID_PIN
            // as for an empty PIN; only the message differs.
            if (!Accounts.DB_UpdatePin(AccountId, NewPin))
            {
                ErrorCode = WCP_ResponseCodes.WCP_RC_INVALID_PIN;
                ErrorMessage = "Error on update new pin";
                return false;
            }

            return true;

        }

        /// <summary>
        /// Mapeo de SELLEVAN_FUNCTIONALITY Enum => RequestPin.SourceProcess Enum
        /// </summary>
        /// <param name="Functionality"></param>
        /// <returns></returns>
        private static WELVOLIA.Common.Enums.RequestPin.SourceProcess getSourceProcessBySellevanFunctionality(TYPE_SELLEVAN_FUNCTIONALITIES Functionality)
        {
            // Several functionalities share one process: ACCOUNT_INFO and EDRAWINGS both validate
            // as CashierInfo, and all three transfer-credit variants as TransferCredit. CHANGE_PIN
            // maps to SelectWay, so only CONFIRM_NEW_PIN leads to writing a new PIN.
            switch (Functionality)
            {
                case TYPE_SELLEVAN_FUNCTIONALITIES.ACCOUNT_INFO:
                case TYPE_SELLEVAN_FUNCTIONALITIES.EDRAWINGS:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.CashierInfo;
                case TYPE_SELLEVAN_FUNCTIONALITIES.EXCHANGES:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.Exchange;
                case TYPE_SELLEVAN_FUNCTIONALITIES.FB:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.FB;
                case TYPE_SELLEVAN_FUNCTIONALITIES.MOVIBANK:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.MOVIBANK;
                case TYPE_SELLEVAN_FUNCTIONALITIES.TERMINAL_RESERVE:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.TerminalReserve;
                case TYPE_SELLEVAN_FUNCTIONALITIES.TRANSFER_CREDIT:
                case TYPE_SELLEVAN_FUNCTIONALITIES.AUTO_TRANSFER_CREDIT_PROMO:
                case TYPE_SELLEVAN_FUNCTIONALITIES.AUTO_TRANSFER_CREDIT_LADDER_PROMOS:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.TransferCredit;
                case TYPE_SELLEVAN_FUNCTIONALITIES.CHANGE_PIN:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.SelectWay;
                case TYPE_SELLEVAN_FUNCTIONALITIES.CONFIRM_NEW_PIN:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.UpdatePin;
                case TYPE_SELLEVAN_FUNCTIONALITIES.PROMOGAME:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.PromoGame; 
                case TYPE_SELLEVAN_FUNCTIONALITIES.BONUSING_GAMES:
                    return WELVOLIA.Common.Enums.RequestPin.SourceProcess.BonusingGames;
                default:
                    // Unmapped values, including 0 from a failed parse if no case matches it, are
                    // logged as a warning and fall through to Undefined.
                    Log.Warning(String.Format("SELLEVAN Functionality not found: '{0}'", Functionality));
                    break;
            }

            return WELVOLIA.Common.Enums.RequestPin.SourceProcess.Undefined;
        }
    }
}
