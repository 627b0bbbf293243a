using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // AssignAccountFlagsRequestDto: the request the draw engine takes (assign account flags request), with the values and callbacks its factory sets.
  public class AssignAccountFlagsRequestDto
  {
    public long AccountId { get; set; }
    public DrawTicketDto DrawTicket { get; set; }
    public Func<long, long, IDbTransaction, long, long, long, bool> AccountsAddAccountFlag { get; set; }
  } // AssignAccountFlagsRequestDto
}
