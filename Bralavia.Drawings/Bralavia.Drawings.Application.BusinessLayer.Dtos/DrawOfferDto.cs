using System;
using Bralavia.Constants.Legacy.Draws;

namespace Bralavia.Drawings.Application.BusinessLayer.Dtos
{
  // DrawOfferDto: one draw offer (N numbers for every M) of a promotion's offer list, as stored in
  // its DrawOfferList XML.
  public class DrawOfferDto
  {
    public String Key { get; set; }
    public Int32 N { get; set; }
    public Int32 M { get; set; }
    public DrawGenderFilter GenderFilter { get; set; }
    public Int32 Weekday { get; set; }
    public DateTime Day { get; set; }
    public Int32 TimeFrom { get; set; }
    public Int32 TimeTo { get; set; }
    public DRAW_OFFER_SOURCE OfferSource { get; set; }
    public Int32 LevelTierMask { get; set; }
  } // DrawOfferDto
}
