using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // GetPoSPendingDrawRequestDto: the request the draw engine takes (get po s pending draw request), with the values and callbacks its factory sets.
  public class GetPoSPendingDrawRequestDto
  {
    public int AccountLevel { get; set; }
    public Func<int, DecodeBirthdayFilterResponseDto> PromotionDecodeBirthdayFilter { get; set; }
    public Func<int, DecodeCreatedAccountFilterResponseDto> PromotionDecodeCreatedAccountFilter { get; set; }
    public long DrawId { get; set; }
  } // GetPoSPendingDrawRequestDto
}
