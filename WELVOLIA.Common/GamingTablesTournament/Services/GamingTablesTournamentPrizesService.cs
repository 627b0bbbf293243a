/*
 * Wraps GamingTablesTournamentPrizesBusinessLogic for reading, paying and undoing prizes, saving
 * and reading rankings, and choosing a cash redeem order. Each method forwards its arguments
 * unchanged and returns the business logic's Boolean. The business logic is created on first
 * access and, unlike in the other services, is also exposed publicly through PrizesBusinessLogic,
 * so callers may use that same instance directly.
 */
using System;
using System.Data;
using WELVOLIA.Common.GamingTablesTournament.Classes;
using WELVOLIA.Common.GamingTablesTournament.Entities;

namespace WELVOLIA.Common.GamingTablesTournament.Services
{
    public class GamingTablesTournamentPrizesService
    {
        #region Propierties
        private GamingTablesTournamentPrizesBusinessLogic m_prizes_business_logic;
        public GamingTablesTournamentPrizesBusinessLogic PrizesBusinessLogic
        {
            get
            {
                if (m_prizes_business_logic == null)
                {
                    m_prizes_business_logic = new GamingTablesTournamentPrizesBusinessLogic();
                }

                return m_prizes_business_logic;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets a tournament prize
        /// </summary>
        /// <param name="Prize"></param>
        /// <returns></returns>
        public Boolean ReadPrize(eGamingTablesTournamentPrize Prize)
        {
            // Prize is passed in rather than returned, so any data that is read comes back through
            // its properties.
            return PrizesBusinessLogic.ReadPrize(Prize);
        }

        /// <summary>
        /// Pay the tournament prize
        /// </summary>
        /// <param name="Prize"></param>
        /// <param name="InputParams"></param>
        /// <param name="OutputParams"></param>
        /// <returns></returns>
        public Boolean PayTournamentPrize(eGamingTablesTournamentPrize Prize, eGamingTablesTournamentPrizePaymentInputParameters InputParams, eGamingTablesTournamentPrizePaymentOutputParameters OutputParams)
        {
            // OutputParams is an ordinary parameter, not out. The caller supplies the instance,
            // whose constructor presets an empty voucher list, an empty message and
            // TOURNAMENT_ERROR_PRIZE_NONE, and the business logic reports through it.
            return PrizesBusinessLogic.PayTournamentPrize(Prize, InputParams, OutputParams);
        }

        public Boolean UndoPayTournamentPrize(eGamingTablesTournamentPrize Prize, eGamingTablesTournamentPrizePaymentInputParameters InputParams, eGamingTablesTournamentPrizePaymentOutputParameters OutputParams)
        {
            // Takes the same three objects as PayTournamentPrize; the input type also carries the
            // optional UndoOperationId.
            return PrizesBusinessLogic.UndoPayTournamentPrize(Prize, InputParams, OutputParams);
        }

        public Boolean SaveRanking(DataTable Ranking, Int64 TournamentId, decimal PrizeTournament)
        {
            return PrizesBusinessLogic.SaveRanking(Ranking, TournamentId, PrizeTournament);
        }

        public Boolean GetRankingTournament(Int64 TournamentId, out DataTable Ranking)
        {
            return PrizesBusinessLogic.GetRankingTournament(TournamentId, out Ranking);
        }

        public Boolean GetCashRedeemOrderPayment(CardData Card, decimal PrizeAmount, out TYPE_CASH_REDEEM RedeemOrderPayment)
        {
            // The chosen redeem order comes back in the out parameter; the Boolean only reports
            // whether the business logic succeeded.
            return PrizesBusinessLogic.GetCashRedeemOrderPayment(Card, PrizeAmount, out RedeemOrderPayment);
        }
        #endregion
    }
}
