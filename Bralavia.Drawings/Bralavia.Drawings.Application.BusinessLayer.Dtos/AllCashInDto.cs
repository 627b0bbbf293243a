using System;

namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // AllCashInDto: a cash-in of an account: amount, time and the part that came from an offer.
  public class AllCashInDto
  {
    public decimal Amount { get; set; }
    public DateTime DateTime { get; set; }
    public decimal Offer { get; set; }
  } // AllCashInDto
}
