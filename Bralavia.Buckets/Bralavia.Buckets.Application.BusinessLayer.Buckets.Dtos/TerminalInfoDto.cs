// TerminalInfoDto: the terminal a bucket request comes from.
using System;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class TerminalInfoDto
  {
    public Int32 TerminalId { get; set; }
    public String CurrencyCode { get; set; }
    public Decimal PvPointsMultiplier { get; set; }
  } // TerminalInfoDto
}
