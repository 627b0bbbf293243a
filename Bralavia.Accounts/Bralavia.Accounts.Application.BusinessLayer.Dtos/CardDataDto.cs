// CardDataDto: the card data of an account a caller passes on (the points of the payment with
// points; the block state, balance and holder data the blacklist checks map from CardData).
using System;
using WELVOLIA.Common;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.Dtos
{
  public class CardDataDto
  {
    public Points CurrentPoints { get; set; }
    public Int64 AccountId { get; set; }
    public String TrackData { get; set; }
    public Boolean IsCardC2Go { get; set; }
    public Boolean Blocked { get; set; }
    public AccountBlockReason BlockReason { get; set; }
    public String BlockDescription { get; set; }
    public Decimal CurrentBalance { get; set; }
    public PlayerTrackingDataDto PlayerTracking { get; set; }
  } // CardDataDto
}
