/*
 * Value holder for an auto-print draw-ticket voucher: ticket id, account, print status and voucher
 * HTML, with equality based on the ticket id alone.
 */
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.AutoPrint.BusinessLogic
{
    public class AutoPrintVoucherTickets : IEquatable<AutoPrintVoucherTickets>
    {
        private long m_draw_ticket_id;
        private long m_account_id;
        private string m_voucher_html;
        private Bralavia.Constants.Legacy.AutoPrintConfig.AutoPrintStatus m_draw_ticket_status;
        public long DrawTicketId
        {
            set { this.m_draw_ticket_id = value; }
            get { return this.m_draw_ticket_id; }
        }
        public long AccountId
        {
            set { this.m_account_id = value; }
            get { return this.m_account_id; }
        }
        public string VoucherHtml
        {
            set { this.m_voucher_html = value; }
            get { return this.m_voucher_html; }
        }
        public Bralavia.Constants.Legacy.AutoPrintConfig.AutoPrintStatus DrawTicketStatus
        {
            set { this.m_draw_ticket_status = value; }
            get { return this.m_draw_ticket_status; }
        }

        public AutoPrintVoucherTickets(long DrawTicketId, long AccountId, Bralavia.Constants.Legacy.AutoPrintConfig.AutoPrintStatus DrawTicketStatus, String VoucherHtml)
        {
            this.m_draw_ticket_id = DrawTicketId;
            this.m_voucher_html = VoucherHtml;
            this.m_account_id = AccountId;
            this.m_draw_ticket_status = DrawTicketStatus;
        }
        /// <summary>
        /// Two instances are equal when they are the same object or share DrawTicketId. Account,
        /// status and HTML are ignored, so a lookup such as List.Contains finds a ticket even after
        /// its status or HTML has changed.
        /// </summary>
        public bool Equals(AutoPrintVoucherTickets ObjectCompare)
        {
            // The cast to Object forces a plain reference null check rather than any == operator.
            if ((Object)ObjectCompare == null)
                return false;

            if (Object.ReferenceEquals(this, ObjectCompare))
                return true;

            if (ObjectCompare.DrawTicketId == this.m_draw_ticket_id)
                return true;

            return false;
        }
        /// <summary>
        /// Any argument that is null or not an AutoPrintVoucherTickets compares unequal; otherwise
        /// the typed overload decides.
        /// </summary>
        public override bool Equals(object Obj)
        {
            AutoPrintVoucherTickets _other = Obj as AutoPrintVoucherTickets;

            if ((Object)_other == null)
                return false;

            return Equals(_other);
        }
    }
}
