/*
 * Typed activity record with site fields siteId, siteLocalId and siteContractId. Its counters and
 * payout are decimal, eventId and gamesPlayed are int, and recordDate is a DateTime. nuc, nuid and
 * serial share RD's names, though RD keeps everything as strings.
 */
using System;

namespace WELVOLIA.Common.SCLM.Entities
{
    public class SCLMCasinoActivity
    {
        public int siteId { get; set; }
        public string siteLocalId { get; set; }
        public string siteContractId { get; set; }
        public string nuc { get; set; }
        public string nuid { get; set; }
        public string serial { get; set; }
        public int eventId { get; set; }
        public decimal coinIn { get; set; }
        public decimal coinOut { get; set; }
        public decimal jackPot { get; set; }
        public decimal handPaid { get; set; }
        public decimal billIn { get; set; }
        public int gamesPlayed { get; set; }
        public decimal payout { get; set; }
        public DateTime recordDate { get; set; }
    }
}
