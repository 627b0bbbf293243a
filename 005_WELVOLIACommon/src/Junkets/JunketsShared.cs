/*
 * Checks a flyer code for an account and, when junkets are enabled, builds the ensuing account
 * processing and voucher from the junket data that check loaded. ValidateFlyerCode reads the
 * junket data inside a DB_TRX and turns the outcome into a JunketsResponse with a localized
 * message and label. The JunketsBusinessLogic it loads is the shared state: the overload without
 * an out parameter stores it on the BusinessLogic property, and ProcessJunketToAccount and
 * CreateVoucher read that property. So one of those calls must follow a validation that set the
 * property. When the feature is disabled, validation succeeds with no message and account
 * processing is a no-op.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.Junkets
{
    public class JunketsShared
    {
        /// <summary>
        /// The junket loaded by the two-argument ValidateFlyerCode; ProcessJunketToAccount,
        /// CreateVoucher and the one-argument message helpers all dereference it, so it must be set
        /// before any of them runs.
        /// </summary>
        public JunketsBusinessLogic BusinessLogic { get; set; }

        /// <summary>
        /// Inside this overload the name BusinessLogic means the out parameter, which hides the
        /// property. Every assignment here fills the caller's variable and leaves the property as
        /// it was.
        /// </summary>
        public JunketsResponse ValidateFlyerCode(Int64? AccountId, String FlyerCode, out JunketsBusinessLogic BusinessLogic)
        {
            JunketsResponse _rc;
            JunketsBusinessLogic _jbl;

            _rc = new JunketsResponse();
            _rc.Success = true;
            // An out parameter must be assigned on every path; null is what the caller gets back
            // when the feature is disabled.
            BusinessLogic = null;

            // If Junkets disabled => return

            if (!JunketsBusinessLogic.IsJunketsEnabled())
            {
                // A disabled feature counts as success, with Message and Label left unset.
                _rc.Success = true;

                return _rc;
            }

            _jbl = new JunketsBusinessLogic() { AccountId = AccountId, FlyerCode = FlyerCode };

            // The transaction only wraps the read of junket data; no Commit is called on it here.
            using (DB_TRX _trx = new DB_TRX())
            {

                // Get Junkets data
                if (!_jbl.GetJunketData(_trx.SqlTransaction))
                {
                    // The loaded object is returned even on failure, so ShowErrorMessage can read
                    // ErrorFlyer from it and the caller can inspect it.
                    BusinessLogic = _jbl;
                    _rc.Message = ShowErrorMessage(FlyerCode, BusinessLogic);
                    _rc.Success = false;
                    _rc.Label = Resource.String("STR_APP_GEN_MSG_ERROR");

                    return _rc;
                }

                BusinessLogic = _jbl;
                _rc.Message = ShowMessage(FlyerCode, BusinessLogic);
                _rc.Label = Resource.String("STR_APP_GEN_MSG_INFORMATION");
                _rc.Success = true;
            }

            return _rc;
        }

        /// <summary>
        /// If Junkets enabled and validate FlyerCode return message if unsuccesfull
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="FlyerCode"></param>
        /// <returns></returns>
        public JunketsResponse ValidateFlyerCode(Int64? AccountId, String FlyerCode)
        {
            // Unlike the out overload, this one stores the loaded junket on the BusinessLogic
            // property, so it can be followed by ProcessJunketToAccount and CreateVoucher.
            JunketsResponse _rc = new JunketsResponse();
            JunketsBusinessLogic _jbl;
            _rc.Success = true;

            // If Junkets disabled => return
            if (!JunketsBusinessLogic.IsJunketsEnabled())
            {
                _rc.Success = true;

                return _rc;
            }

            _jbl = new JunketsBusinessLogic() { AccountId = AccountId, FlyerCode = FlyerCode };

            using (DB_TRX _trx = new DB_TRX())
            {

                // Get Junkets data
                if (!_jbl.GetJunketData(_trx.SqlTransaction))
                {
                    // Assigned before ShowErrorMessage because that overload reads ErrorFlyer from
                    // the property.
                    BusinessLogic = _jbl;
                    _rc.Message = ShowErrorMessage(FlyerCode);
                    _rc.Success = false;
                    _rc.Label = Resource.String("STR_APP_GEN_MSG_ERROR");

                    return _rc;
                }

                // Assigned before ShowMessage because that overload reads TextPopUp from the
                // property.
                BusinessLogic = _jbl;
                _rc.Message = ShowMessage(FlyerCode);
                _rc.Label = Resource.String("STR_APP_GEN_MSG_INFORMATION");
                _rc.Success = true;
            }

            return _rc;
        }

        /// <summary>
        /// Stamps the operation on the loaded junket and then runs flag assignment before
        /// commission processing, stopping at the first step that returns false. Both steps use the
        /// caller's SqlTrx, so they take part in the caller's transaction.
        /// </summary>
        public Boolean ProcessJunketToAccount(Int64 OperationId, SqlTransaction SqlTrx)
        {
            if (!JunketsBusinessLogic.IsJunketsEnabled())
            {
                return true;
            }

            BusinessLogic.OperationId = OperationId;

            if (!BusinessLogic.AddFlagsToAccount(SqlTrx))
            {
                return false;
            }

            if (!BusinessLogic.ProcessCommissionsCustomerAndEnrolled(SqlTrx))
            {
                return false;
            }

            return true;
        }

        public VoucherJunket CreateVoucher(Int64 OperationId, CardData Card, PrintMode Mode, SqlTransaction SqlTrx)
        {
            // The title, text and flyer code come from the loaded junket, so the property must be
            // set. The voucher is built in every mode but saved only in PrintMode.Print.
            VoucherJunket _voucher = new VoucherJunket(Card.VoucherAccountInfo(), BusinessLogic.TitleVoucher, BusinessLogic.TextVoucher, BusinessLogic.FlyerCode, OperationId, Mode, SqlTrx);

            if (Mode == PrintMode.Print)
            {
                _voucher.Save(OperationId, SqlTrx);
            }

            return _voucher;
        }

        private String ShowErrorMessage(String FlyerCode)
        {
            String _show_message = String.Empty;

            // Maps ErrorFlyer to a localized warning. Only HasAlredy leaves out the flyer code,
            // and Unknown or any unlisted code falls back to a generic database-read error.
            switch (BusinessLogic.ErrorFlyer)
            {
                case ErrorCode.Applied:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_ALREDY_USED", FlyerCode);
                    break;

                case ErrorCode.Expired:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_EXPIRED", FlyerCode);
                    break;

                case ErrorCode.NotExist:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_NOT_EXIST", FlyerCode);
                    break;

                case ErrorCode.HasAlredy:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_HAS_EXISTING_FLYER");
                    break;

                case ErrorCode.Unknown:
                default:
                    _show_message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
                    break;
            }

            return _show_message;
        }

        private String ShowMessage(String FlyerCode)
        {
            // For example, a TextPopUp of "Welcome" yields the valid-code text, a newline, then
            // "Welcome". A null or empty TextPopUp leaves only the valid-code text.
            String _show_message = Resource.String("STR_APP_JUNKET_MSG_VALID_FLYER_CODE", FlyerCode);

            if (!String.IsNullOrEmpty(BusinessLogic.TextPopUp))
            {
                _show_message += Environment.NewLine + BusinessLogic.TextPopUp;
            }

            return _show_message;
        }

        /// <summary>
        /// Same mapping as the one-argument version, but it reads the passed instance, because the
        /// parameter hides the property. The out overload needs this since it never sets the
        /// property.
        /// </summary>
        private String ShowErrorMessage(String FlyerCode, JunketsBusinessLogic BusinessLogic)
        {
            String _show_message = String.Empty;

            switch (BusinessLogic.ErrorFlyer)
            {
                case ErrorCode.Applied:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_ALREDY_USED", FlyerCode);
                    break;

                case ErrorCode.Expired:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_EXPIRED", FlyerCode);
                    break;

                case ErrorCode.NotExist:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_NOT_EXIST", FlyerCode);
                    break;

                case ErrorCode.HasAlredy:
                    _show_message = Resource.String("STR_APP_JUNKET_MSG_WARNING_HAS_EXISTING_FLYER");
                    break;

                case ErrorCode.Unknown:
                default:
                    _show_message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
                    break;
            }

            return _show_message;
        }

        /// <summary>
        /// Same as the one-argument ShowMessage, reading TextPopUp from the passed instance rather
        /// than the property.
        /// </summary>
        private String ShowMessage(String FlyerCode, JunketsBusinessLogic BusinessLogic)
        {
            String _show_message = Resource.String("STR_APP_JUNKET_MSG_VALID_FLYER_CODE", FlyerCode);

            if (!String.IsNullOrEmpty(BusinessLogic.TextPopUp))
            {
                _show_message += Environment.NewLine + BusinessLogic.TextPopUp;
            }

            return _show_message;

        }
    }
}
