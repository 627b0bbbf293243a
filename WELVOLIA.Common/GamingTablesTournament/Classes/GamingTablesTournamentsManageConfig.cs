/*
 * Exposes gaming-table tournament settings as static properties. Each property calls GeneralParam
 * by group and key on every access, falling back to false, an empty string or 0. The tournaments
 * count as enabled only when both the Features switch and the tournaments' own Enabled key are
 * true. The Features switch is checked first and short-circuits the second read.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Classes
{
    public class GamingTablesTournamentsManageConfig
    {
        #region Properties

        public static Boolean IsFeaturesGamingTablesTournamentsEnabled {
            get { return GeneralParam.GetBoolean("Features", "GamingTablesTournaments", false); }
        }

        public static Boolean IsGamingTablesTournamentsEnabled {
            get {
                return IsFeaturesGamingTablesTournamentsEnabled
                    && GeneralParam.GetBoolean("GamingTablesTournaments", "Enabled", false); }
        }

        public static Boolean ServiceChargesDevolution
        {
            get
            {
                return GeneralParam.GetBoolean("GamingTablesTournaments", "ServiceChargesDevolution", false);
            }
        }


        public static String VoucherHeader
        {
            get
            {
                return GeneralParam.GetString("GamingTablesTournaments", "Voucher.Header", string.Empty);
            }
        }

        public static String VoucherFooter
        {
            get
            {
                return GeneralParam.GetString("GamingTablesTournaments", "Voucher.Footer", string.Empty);
            }
        }

        public static Int32 PrizeExpirationDays
        {
            get
            {
                // A missing key yields 0 days.
                return GeneralParam.GetInt32("GamingTablesTournaments", "Prize.ExpirationDays", 0);
            }
        }

        public static Int32 PaymentUndoExpirationMins
        {
            get
            {
                return GeneralParam.GetInt32("GamingTablesTournaments", "Payment.UndoExpirationMins", 0);
            }
        }

        public static String AccountName
        {
            get
            {
                // Unlike the other settings, this one is read from the Cashier.Voucher group, with
                // an empty string when unset.
                return GeneralParam.GetString("Cashier.Voucher", "AnonymousAccount.Description", string.Empty);
            }
        }

        #endregion Properties
    }
}
