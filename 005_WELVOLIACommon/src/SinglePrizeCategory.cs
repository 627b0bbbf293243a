/*
 * A prize category records a fixed amount, a percentage, a probability, an id, a winner flag and a
 * prize type paired with a promotional credit type. Either constructor takes one of the pair and
 * derives the other through the two mapping switches, and both leave m_position at 0. Copy clones
 * a category with a chosen position. CompareTo orders categories by that position alone, so
 * sorting only means something once positions are set. ToArray turns a list of categories into an
 * array holding the same instances.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Collections.Generic;

    public class SinglePrizeCategory : IComparable<SinglePrizeCategory>
    {
        #region Attributes

        public Currency m_fixed;
        public decimal m_percent;
        public decimal m_percent_probability;
        public int m_prize_id;
        public ACCOUNT_PROMO_CREDIT_TYPE m_credit_type;
        public PrizeType m_prize_type;
        /// <summary>
        /// Zero from both constructors; only Copy or a direct write sets it, and it is the sole key
        /// CompareTo reads.
        /// </summary>
        public int m_position;
        public bool m_is_winner_type;

        #endregion

        #region Constructors

        public SinglePrizeCategory(Currency Fixed, decimal Percent, decimal PercentageProbability, int PrizeId, PrizeType PrizeType, bool IsWinnerType)
        {
            m_fixed = Fixed;
            m_percent = Percent;
            m_percent_probability = PercentageProbability;
            m_prize_id = PrizeId;
            m_prize_type = PrizeType;
            m_is_winner_type = IsWinnerType;
            // Derived from the prize type, so for example PrizeType.UNR always yields UNR2 and
            // never UNR1.
            m_credit_type = GetPromoCreditTypeByPrizeType(PrizeType);
        }

        /// <summary>
        /// Lets a caller keep a credit type such as NR3 or UNR1, which the prize-type constructor
        /// can never produce.
        /// </summary>
        public SinglePrizeCategory(Currency Fixed, decimal Percent, decimal PercentageProbability, int PrizeId, ACCOUNT_PROMO_CREDIT_TYPE PromoPrizeType, bool IsWinnerType)
        {
            m_fixed = Fixed;
            m_percent = Percent;
            m_percent_probability = PercentageProbability;
            m_prize_id = PrizeId;
            // The reverse mapping is lossy: a category built here with NR3 or UNR1 keeps that
            // credit type, and a Copy of it takes the credit type over as is.
            m_prize_type = GetPrizeTypeByPromoCreditType(PromoPrizeType);
            m_is_winner_type = IsWinnerType;
            m_credit_type = PromoPrizeType;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies references in list order into an array of equal length; an empty list yields an
        /// empty array, and a null list throws on Count.
        /// </summary>
        internal static SinglePrizeCategory[] ToArray(IList<SinglePrizeCategory> prizes)
        {
            SinglePrizeCategory[] _list;

            _list = new SinglePrizeCategory[prizes.Count];

            for (Int32 _i = 0; _i < _list.Length; _i++)
            {
                _list[_i] = prizes[_i];
            }

            return _list;
        }

        /// <summary>
        /// Builds through the prize-type constructor, then takes m_credit_type over as is, so a
        /// category built with NR3 or UNR1 keeps it.
        /// </summary>
        internal SinglePrizeCategory Copy(int position)
        {
            return new SinglePrizeCategory(
                m_fixed,
                m_percent,
                m_percent_probability,
                m_prize_id,
                m_prize_type,
                m_is_winner_type)
            { m_position = position, m_credit_type = this.m_credit_type };
        }

        internal ACCOUNT_PROMO_CREDIT_TYPE GetPromoCreditTypeByPrizeType(PrizeType Type)
        {
            switch (Type)
            {
                case PrizeType.NoRedeemable:                    
                    return ACCOUNT_PROMO_CREDIT_TYPE.NR1;

                case PrizeType.NoRedeemable2:                    
                    return ACCOUNT_PROMO_CREDIT_TYPE.NR2;

                case PrizeType.Redeemable:                    
                    return ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE;

                case PrizeType.UNR:                    
                    return ACCOUNT_PROMO_CREDIT_TYPE.UNR2;

                case PrizeType.ReInKind:
                    return ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND;

                // Unknown and any unlisted enum value fall through to UNKNOWN rather than
                // throwing.
                case PrizeType.Unknown:
                default:                    
                    return ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// Several credit types share a prize type, so mapping back is not one to one: NR3 gives
        /// NoRedeemable2, which maps forward to NR2.
        /// </summary>
        internal PrizeType GetPrizeTypeByPromoCreditType(ACCOUNT_PROMO_CREDIT_TYPE Type)
        {
            switch (Type)
            {
                case ACCOUNT_PROMO_CREDIT_TYPE.NR1:                    
                    return PrizeType.NoRedeemable;

                case ACCOUNT_PROMO_CREDIT_TYPE.NR2:                
                case ACCOUNT_PROMO_CREDIT_TYPE.NR3:                
                    return PrizeType.NoRedeemable2;

                case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:                    
                    return PrizeType.Redeemable;

                case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:                
                case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:                
                    return PrizeType.UNR;

                case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:                    
                    return PrizeType.ReInKind;

                case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:
                default:                    
                    return PrizeType.Unknown;
            }
        }

        #endregion

        #region IComparable Implementation
        /// <summary>
        /// Returns the comparison between 2 Prize Types
        /// </summary>
        public int CompareTo(SinglePrizeCategory other)
        {
            if (other == null)
            {
                // A non-null category sorts after null.
                return 1;
            }

            // Ids and amounts are ignored: positions 2 and 5 give -1, and two different prizes at
            // the same position compare as equal.
            return m_position < other.m_position ? -1 : m_position == other.m_position ? 0 : 1;
        }

        #endregion
    }
}
