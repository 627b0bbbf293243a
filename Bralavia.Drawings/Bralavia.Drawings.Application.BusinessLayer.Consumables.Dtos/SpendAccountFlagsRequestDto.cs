using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Consumables.Dtos
{
  // SpendAccountFlagsRequestDto: the request the draw engine takes (spend account flags request), with the values and callbacks its factory sets.
  public class SpendAccountFlagsRequestDto
  {
    public Func<long, long, int, IDbTransaction, bool> JunketsBusinessLogicSpendFlags { get; set; }
    public long AccountId { get; set; }
    public DrawTicketDto DrawTicket { get; set; }
  } // SpendAccountFlagsRequestDto
}
