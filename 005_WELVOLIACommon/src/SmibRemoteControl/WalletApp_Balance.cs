/*
 * Wallet balance held as three cent amounts, with a derived total.
 */
namespace WELVOLIA.Common.SmibRemoteControl
{
    public class WalletApp_Balance
    {
        public long TotalCents
        {
            get
            {
                // Computed on each read and never stored, e.g. 100 + 20 + 30 = 150.
                return CashableCents + PromoNRCents + PromoRECents;
            }
        }

        public long CashableCents { get; set; }
        public long PromoNRCents { get; set; }
        public long PromoRECents { get; set; }

        public WalletApp_Balance(long cashableCents, long promoNRCents, long promoRECents)
        {
            CashableCents = cashableCents;
            PromoNRCents = promoNRCents;
            PromoRECents = promoRECents;
        }

        public WalletApp_Balance() : this(0, 0, 0)
        {

        }

        /// <summary>
        /// Resets the amounts on this instance rather than replacing it, so existing references
        /// stay valid.
        /// </summary>
        public void Zero()
        {
            CashableCents = 0;
            PromoNRCents = 0;
            PromoRECents = 0;
        }
    }
}
