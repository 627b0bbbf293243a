/*
 * Carries one draw ticket's id, account, print status and entry type for auto-printing, with no
 * logic of its own. The constructor sets all four fields at once, and each property reads or
 * writes its backing field directly.
 */
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Draws;

namespace WELVOLIA.Common.AutoPrintDrawTicket
{
    /// <summary>
    /// Holds the id, account, status and entry type of one draw ticket for auto-printing. It has no
    /// equality members, so instances compare by reference.
    /// </summary>
    public class AutoPrintDrawVoucherTickets
    {
        private long m_draw_ticket_id;
        private long m_account_id;
        private Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus m_draw_ticket_status;
        private DrawEntryType m_draw_entry_type;

        public long DrawTicketId
        {
            set { this.m_draw_ticket_id = value; }
            get { return this.m_draw_ticket_id; }
        }
        public DrawEntryType DrawEntryType
        {
            set { this.m_draw_entry_type = value; }
            get { return this.m_draw_entry_type; }
        }

        public long AccountId
        {
            set { this.m_account_id = value; }
            get { return this.m_account_id; }
        }

        /// <summary>
        /// The setters do no validation, so any enum value, including an undefined one, is stored
        /// as given.
        /// </summary>
        public Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus DrawTicketStatus
        {
            set { this.m_draw_ticket_status = value; }
            get { return this.m_draw_ticket_status; }
        }

        /// <summary>
        /// The parameters share the property names, so inside the body those names refer to the
        /// arguments, and the fields are assigned directly rather than through the properties.
        /// </summary>
        public AutoPrintDrawVoucherTickets(long DrawTicketId, long AccountId, Bralavia.Constants.Legacy.AutoPrintDrawTickets.AutoPrintDrawTicketStatus DrawTicketStatus, DrawEntryType DrawEntryType)
        {
            this.m_draw_ticket_id = DrawTicketId;
            this.m_account_id = AccountId;
            this.m_draw_ticket_status = DrawTicketStatus;
            this.m_draw_entry_type = DrawEntryType;
        }
    }
}
