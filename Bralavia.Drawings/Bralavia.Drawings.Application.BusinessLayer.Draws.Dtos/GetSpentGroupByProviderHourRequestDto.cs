using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetSpentGroupByProviderHourRequestDto: the request the draw engine takes (get spent group by provider hour request), with the values and callbacks its factory sets.
  public class GetSpentGroupByProviderHourRequestDto
  {
    public Func<long, DateTime, IDbTransaction, IList<AllCashInDto>> AccountsGetCashInFromDate { get; set; }
    public long AccountId { get; set; }
    public int CommonCashierInformationTerminalId { get; set; }
    public string CommonCashierInformationTerminalName { get; set; }
    public string CommonCashierInformationUserName { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public bool OnlyCheck { get; set; }
  } // GetSpentGroupByProviderHourRequestDto
}
