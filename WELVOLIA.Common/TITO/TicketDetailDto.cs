//------------------------------------------------------------------------------
// 
//   MODULE NAME: TicketsBox.cs
// 
//   DESCRIPTION: View TicketsBox Methods 
//
//------------------------------------------------------------------------------
#region " Using "

using System;
using System.Data.SqlClient;

#endregion

namespace WELVOLIA.Common.TITO
{
  /// <summary>
  /// Report Ticket Detail
  /// </summary>
  public class TicketDetailDto
  {
    /// <summary>
    /// Identifier of the ticket shown in the report detail.
    /// </summary>
    public Int64 TicketId { get; set; }
    /// <summary>
    /// Current TITO status of the ticket.
    /// </summary>
    public TITO_TICKET_STATUS Status { get; set; }

  } // TicketDetailDto
} // WELVOLIA.Common.TITO
