using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;

namespace Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos
{
  // CheckAccountFlagsDrawingFilterRequestDto: the request the draw engine takes (check account flags drawing filter request), with the values and callbacks its factory sets.
  public class CheckAccountFlagsDrawingFilterRequestDto
  {
    public long AccountId { get; set; }
    public IList<DrawingFlagsDto> Required { get; set; }
    public bool FlagRequireType { get; set; }
    public Func<long, IDbTransaction, ResponseDto<IList<AccountFlagsDto>>> PromotionGetActiveFlags { get; set; }
  } // CheckAccountFlagsDrawingFilterRequestDto
}
