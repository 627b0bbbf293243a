/*
 * Keeps a list of imported tickets with running totals of amount and count, both overall and per
 * ticket type. AddTicket and RemoveTicket change the list and then call UpdateTotals with a sign
 * of +1 or -1, so the totals match the list as long as tickets only go through these two methods.
 * ImportedTicketNumber is the serializable ticket record the list holds, and both classes
 * serialize together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVOLIA.Common.CollectionImport
{
    [Serializable]
    public class ValidatedTickets
    {
        /// <summary>
        /// These fields are public, so writing them directly bypasses UpdateTotals. The counts are
        /// Decimal even though they change by one at a time.
        /// </summary>
        public Decimal m_total_tickets_amount;
        public Decimal m_total_tickets_count;

        public Decimal m_total_ticket_re_amount;
        public Decimal m_total_ticket_re_count;

        public Decimal m_total_ticket_promo_re_amount;
        public Decimal m_total_ticket_promo_re_count;

        public Decimal m_total_ticket_promo_nr_amount;
        public Decimal m_total_ticket_promo_nr_count;

        private List<ImportedTicketNumber> m_ticket_list;

        public ValidatedTickets()
        {
            m_total_ticket_promo_nr_amount = 0;
            m_total_ticket_promo_nr_count = 0;
            m_total_ticket_promo_re_amount = 0;
            m_total_ticket_promo_re_count = 0;
            m_total_ticket_re_amount = 0;
            m_total_ticket_re_count = 0;
            m_total_tickets_amount = 0;
            m_total_tickets_count = 0;

            m_ticket_list = new List<ImportedTicketNumber>();
        }

        /// <summary>
        /// Number of tickets in the list
        /// </summary>
        public Int64 Count
        {
            get
            {
                return (Int64)m_ticket_list.Count;
            }
        }

        /// <summary>
        /// Get the specified ticket from the list
        /// </summary>
        /// <param name="ListIdx"></param>
        /// <returns></returns>
        public ImportedTicketNumber GetTicket(Int32 ListIdx)
        {
            // ListIdx must be between 0 and Count - 1; otherwise List throws
            // ArgumentOutOfRangeException.
            return m_ticket_list[ListIdx];
        }

        /// <summary>
        /// Adds a ticket to the list
        /// </summary>
        /// <param name="Ticket"></param>
        public void AddTicket(ImportedTicketNumber Ticket)
        {
            m_ticket_list.Add(Ticket);
            UpdateTotals(Ticket,true);
        }

        /// <summary>
        /// Removes a ticket from the list
        /// </summary>
        /// <param name="Ticket"></param>
        public void RemoveTicket(ImportedTicketNumber Ticket)
        {
            // List.Remove drops the first entry equal to Ticket. Because ImportedTicketNumber has
            // no Equals override, that means the same instance.
            m_ticket_list.Remove(Ticket);
            UpdateTotals(Ticket,false);
        }

        /// <summary>
        /// Updates the number and amount of tickets 
        /// </summary>
        /// <param name="Ticket"></param>
        /// <param name="AddTicket"></param>
        private void UpdateTotals(ImportedTicketNumber Ticket, bool AddTicket)
        {
            int multiplier;

            // Removal reuses the same sums with a sign of -1. Adding a CASHABLE ticket of 50 makes
            // the overall and cashable totals 50 and 1; removing it brings both back to 0 and 0.
            multiplier = AddTicket ? 1 : -1;
            m_total_tickets_amount += Ticket.Amount * multiplier;
            m_total_tickets_count += 1 * multiplier;

            switch (Ticket.TicketType)
            {
                case TITO_TICKET_TYPE.CASHABLE:
                    m_total_ticket_re_amount += Ticket.Amount * multiplier;
                    m_total_ticket_re_count += 1 * multiplier;
                    break;

                case TITO_TICKET_TYPE.PROMO_NONREDEEMABLE:
                    m_total_ticket_promo_nr_amount += Ticket.Amount * multiplier;
                    m_total_ticket_promo_nr_count += 1 * multiplier;
                    break;

                case TITO_TICKET_TYPE.PROMO_REDEEM:
                    m_total_ticket_promo_re_amount += Ticket.Amount * multiplier;
                    m_total_ticket_promo_re_count += 1 * multiplier;
                    break;

                // Any other ticket type counts only in the overall totals.
                default:
                    break;
            }

        }

    }

    [Serializable]
    public class ImportedTicketNumber
    {
        public Int64 TicketId;
        public Int64 Number;
        public Decimal Amount;
        public TITO_TICKET_TYPE TicketType;
        public Int64 Ticket_Collected;

        public ImportedTicketNumber()
        {
            TicketId = 0;
            Number = 0;
            Amount = 0;
            // Ticket_Collected starts at -1 rather than 0, and TicketType keeps the enum default.
            Ticket_Collected = -1;
        }
    }
}
