// IPromotionsBusinessLogic: the work on the promotions (PROMOTIONS).
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Dto;

namespace Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces
{
  public interface IPromotionsBusinessLogic
  {
    /// <summary>
    /// Success with a null DataOut means no promotion has that id; Success false means the read
    /// threw, and Message holds why.
    /// </summary>
    ResponseDto<InfoStudyPeriodDto> GetPeriods(Int64 PromotionId, SqlTransaction Trx);
  } // IPromotionsBusinessLogic
}
