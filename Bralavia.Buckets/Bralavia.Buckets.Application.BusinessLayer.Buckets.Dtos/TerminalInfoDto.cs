// TerminalInfoDto: the terminal a bucket request comes from.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class TerminalInfoDto
  {
    public Int32 TerminalId { get; set; }
    public String CurrencyCode { get; set; }
    public Decimal PvPointsMultiplier { get; set; }
  } // TerminalInfoDto
}
