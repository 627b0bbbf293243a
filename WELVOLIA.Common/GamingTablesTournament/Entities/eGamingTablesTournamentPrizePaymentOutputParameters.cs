/*
 * Receives the results of a prize payment or its undo. The constructor presets an empty voucher
 * list, an empty message and TOURNAMENT_ERROR_PRIZE_NONE, so all three can be read even if nothing
 * else is set.
 */
using System;
using System.Collections;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrizePaymentOutputParameters
    {
        public ArrayList VoucherList { get; set; }
        public GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE ErrorCode { get; set; }
        public String ErrorMessage { get; set; }

        public eGamingTablesTournamentPrizePaymentOutputParameters()
        {
            VoucherList = new System.Collections.ArrayList();
            ErrorMessage = String.Empty;
            ErrorCode = GAMING_TABLES_TOURNAMENT_PRIZE_PAYMENT_ERROR_CODE.TOURNAMENT_ERROR_PRIZE_NONE;
        }
    }
}
