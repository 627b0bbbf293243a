// InfoStudyPeriodDto: the study period of a promotion.
using System;

namespace Bralavia.Promotions.Application.BusinessLayer.Promotions.Dto
{
  public class InfoStudyPeriodDto
  {
  } // InfoStudyPeriodDto
}
