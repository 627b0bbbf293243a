/*
 * Holds one prize portion and its federal, state and municipal tax amounts.
 */
using System;

namespace WELVOLIA.Common.MexicoRoute
{
  public class PlaySessionCashOutPrize
  {
    public Decimal Prize { get; set; }
    public Decimal FederalTax { get; set; }
    public Decimal StateTax { get; set; }
    public Decimal MunicipalTax { get; set; }
  }
}
