using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetSpecificAccountDrawNumbersRequestDto: the request the draw engine takes (get specific account draw numbers request), with the values and callbacks its factory sets.
  public class GetSpecificAccountDrawNumbersRequestDto
  {
    public long AccountId { get; set; }
    public bool IsPromoBox { get; set; }
    public bool OnlyToday { get; set; }
    public DateTime LowerLimitDateTime { get; set; }
    public bool DrawsIgnoreOnlyToday { get; set; }
    public long DrawId { get; set; }
  } // GetSpecificAccountDrawNumbersRequestDto
}
