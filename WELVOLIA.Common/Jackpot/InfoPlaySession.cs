/*
 * Carries one open play session's account, holder and terminal data, as filled row by row from the
 * database by PrizeAwards, and is the unit that PrizeAwards.GetWinners draws winners from.
 */
using System;

namespace WELVOLIA.Common.Jackpot
{
    public class InfoPlaySession
    {
        public Int32 TerminalId { get; set; }
        public Int64 AccountId { get; set; }
        public DateTime AccountCreated { get; set; }
        public DateTime AccountHolderBirth { get; set; }
        public Int32 AccountHolderLevel { get; set; }
        public Int32 AccountHolderGender { get; set; }
        public Boolean HasPromotion { get; set; }
        public Boolean IsAnonymousAccount { get; set; }
        public Decimal MinBet { get; set; }
        public Int32 TerminalBankId { get; set; }
        public Int32 TerminalAreaId { get; set; }
        public Boolean IsVip { get; set; }
        public string AccountHolder { get; set; }
        public string TerminalName { get; set; }
        /// <summary>
        /// Left at zero when the holder's birth date is null.
        /// </summary>
        public Int32 Age { get; set; }
        /// <summary>
        /// Set to -1 by the PrizeAwards row mapper.
        /// </summary>
        public Int64 HotSeatParticipantId { get; set; }
        public Int64 PlaySessionId { get; set; }
    }
}
