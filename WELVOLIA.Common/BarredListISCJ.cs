/*
 * Plain data holders for one barred-list person and an optional assignee, with auto-implemented
 * properties and no validation or behavior.
 */
namespace WELVOLIA.Common
{
    public class BarredListISCJ
    {
        public int id { get; set; }
        public string run { get; set; }
        public string name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string second_last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string mobile_phone { get; set; }
        public bool has_assignee { get; set; }
        /// <summary>
        /// Nullable, so it can be left unset when there is no answer yet, unlike the plain bool
        /// has_assignee.
        /// </summary>
        public bool? has_assignee_accepted { get; set; }
        public BarredListISCJ_Assignee assignee { get; set; }
    }

    public class BarredListISCJ_Assignee
    {
        public string name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string second_last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string mobile_phone { get; set; }
    }
}
