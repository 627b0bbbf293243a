namespace WELVOLIA.Common.AutoPrintDrawTicket
{
    /// <summary>
    /// Empty type with no members.
    /// </summary>
    public partial class AutoPrintDrawTicketPrintingTickets
    {
    }
}
