// CreateMovementsItemDto: one account of a list of bucket changes: its balance before and after and the amounts added and taken.
using System;
using System.Collections;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;

namespace Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos
{
  public class CreateMovementsItemDto
  {
    public Int64 AccountId { get; set; }
    public String TrackData { get; set; }
    public Decimal InitialBalance { get; set; }
    public Decimal AddAmount { get; set; }
    public Decimal SubAmount { get; set; }
    public Decimal FinalBalance { get; set; }
    public String Details { get; set; }
  } // CreateMovementsItemDto
}
