using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // LockApplicableDrawsNoDateRequestDto: the request the draw engine takes (lock applicable draws no date request), with the values and callbacks its factory sets.
  public class LockApplicableDrawsNoDateRequestDto
  {
    public int AccountLevel { get; set; }
    public bool IsAutoPrintDraw { get; set; }
    public bool IsPromoBox { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public long DrawId { get; set; }
  } // LockApplicableDrawsNoDateRequestDto
}
