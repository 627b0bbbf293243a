/*
 * Represents one account's enrollment in a tournament: tournament and account ids, status, rebuy
 * count, operation id and last update, plus a display name and track data. eGamingTablesTournament
 * sums NumRebuys over these records to get TotalRebuys. Three temporary fields carry the admission
 * price, the admission charge and the prize contribution alongside the stored data.
 */
using System;
using Bralavia.Constants.Legacy.GamingTablesTournament;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentEnrollament
    {
        #region Private Attributes
        CardData m_card_data;
        #endregion

        #region Fields
        public Int64 TournamentId { get; set; }
        public Int64 AccountId { get; set; }
        public GAMING_TABLES_TOURNAMENT_ENROLLMENT_STATUS Status { get; set; }
        public int NumRebuys { get; set; }
        public Int64 OperationId { get; set; }
        public DateTime LastUpdate { get; set; }
        #endregion

        #region Extra Fields
        public String Name { get; set; }
        public String TrackData { get; set; }

        public CardData CardData
        {
            get
            {
                // Loaded once. The first read builds a CardData and fills it through
                // DB_CardGetAllData for the AccountId at that moment. Later changes to AccountId
                // don't reload it, and whatever state the call leaves in the object is kept.
                if (m_card_data == null)
                {
                    m_card_data = new CardData();
                    CardData.DB_CardGetAllData(this.AccountId, m_card_data);
                }
                return m_card_data;
            }

            set
            {
                m_card_data = value;
            }
        }
        #endregion

        #region Temporal Fields
        /// <summary>
        /// TEMPORAL Admission Price
        /// </summary>
        public decimal AdmissionPrice { get; set; }

        /// <summary>
        /// TEMPORAL Admission Charge
        /// </summary>
        public decimal AdmissionCharge { get; set; }

        /// <summary>
        /// TEMPORAL Prize Contribution
        /// </summary>
        public decimal PrizeContribution { get; set; }
        #endregion
    }
}
