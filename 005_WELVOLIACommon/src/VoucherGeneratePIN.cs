/*
 * Builds the PIN change voucher for one account from the PIN change template. It sets the account
 * id before loading the general data, then adds the account info lines, the new-PIN label and the
 * new PIN itself.
 */
namespace WELVOLIA.Common //Do not change namespace !!!
{
    using System;
    using System.Data.SqlClient;

    public class VoucherGeneratePIN : Voucher //Do not change class declaration
    {
        public VoucherGeneratePIN(
            String[] VoucherAccountInfo,
            Int64 AccountId,
            TYPE_SPLITS SplitInformation,
            String NewPin,
            PrintMode Mode,
            SqlTransaction SQLTransaction)
            : base(Mode, SQLTransaction)
        {
            LoadVoucher("Voucher.PIN.Change");

            SetValue("CV_ACCOUNT_ID", AccountId);

            LoadVoucherGeneralData(true);

            AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
            AddString("VOUCHER_CARD_CHANGE_PIN_INFO", Resource.String("STR_VOUCHER_CARD_CHANGE_PIN_NEW_PIN"));
            // The PIN is printed exactly as it was passed in.
            AddString("VOUCHER_CARD_CHANGE_PIN_NEW_PIN", NewPin);
        } // VoucherGeneratePIN
    }
}
