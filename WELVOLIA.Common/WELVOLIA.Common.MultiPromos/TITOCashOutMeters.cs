// TITOCashOutMeters: the cash out meters of a TITO play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class TITOCashOutMeters
  {
    public Decimal TaxOut;
  } // TITOCashOutMeters
}
