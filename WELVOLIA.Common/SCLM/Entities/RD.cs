/*
 * All-string record: counters such as coinIn and gamesPlayed, plus porcentajeTeorico and
 * fechaEventSignificativo, are text, so number and date formatting happen wherever these objects
 * are filled or read.
 */
namespace WELVOLIA.Common.SCLM.Entities
{
    public class RD
    {
        public string nuc { get; set; }
        public string nuid { get; set; }
        public string serial { get; set; }
        public string coinIn { get; set; }
        public string coinOut { get; set; }
        public string jackPot { get; set; }
        public string handPaid { get; set; }
        public string billIn { get; set; }
        public string gamesPlayed { get; set; }
        public string porcentajeTeorico { get; set; }
        public string eventSignificativo { get; set; }
        public string fechaEventSignificativo { get; set; }
    }
}
