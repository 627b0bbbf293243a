// PromotionsBusinessLogic: the work on the promotions (PROMOTIONS), through WGDB and DB_TRX.
// GetPeriods: the period a promotion studies the account's play and recharges over, from the columns the
// library's SQL names on PROMOTIONS: its dates (PM_DATE_START / PM_DATE_FINISH) and its two day schedules
// (PM_SCHEDULE1_TIME_FROM/TO, PM_SCHEDULE2_ENABLED, PM_SCHEDULE2_TIME_FROM/TO, seconds from midnight, as
// Promotion.ReadPromotionData reads them). No column holds a second study period or an accumulated mode: both are off.
// A promotion that is not found gives success with no data (the callers then use the plain hour window).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Dto;
using Bralavia.Promotions.Application.BusinessLayer.Promotions.Interfaces;

namespace Bralavia.Promotions.Application.BusinessLayer.Promotions
{
  public class PromotionsBusinessLogic : IPromotionsBusinessLogic
  {
    private readonly ILogger m_logger;

    public PromotionsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // PromotionsBusinessLogic

    public ResponseDto<InfoStudyPeriodDto> GetPeriods(Int64 PromotionId, SqlTransaction Trx)
    {
      ResponseDto<InfoStudyPeriodDto> _response;
      StringBuilder _sb;
      InfoStudyPeriodDto _periods;

      _response = new ResponseDto<InfoStudyPeriodDto>();

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   PM_DATE_START ");
      _sb.AppendLine("       , PM_DATE_FINISH ");
      _sb.AppendLine("       , ISNULL(PM_SCHEDULE1_TIME_FROM, 0) ");
      _sb.AppendLine("       , ISNULL(PM_SCHEDULE1_TIME_TO, 0) ");
      _sb.AppendLine("       , ISNULL(PM_SCHEDULE2_ENABLED, 0) ");
      _sb.AppendLine("       , ISNULL(PM_SCHEDULE2_TIME_FROM, 0) ");
      _sb.AppendLine("       , ISNULL(PM_SCHEDULE2_TIME_TO, 0) ");
      _sb.AppendLine("  FROM   PROMOTIONS ");
      _sb.AppendLine(" WHERE   PM_PROMOTION_ID = @pPromotionId ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromotionId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (_reader.Read())
            {
              _periods = new InfoStudyPeriodDto();
              _periods.StudyPeriod1From = _reader.GetDateTime(0);
              _periods.StudyPeriod1To = _reader.GetDateTime(1);
              _periods.Schedule1TimeFrom = DateTime.MinValue.AddSeconds(_reader.GetInt32(2));
              _periods.Schedule1TimeTo = DateTime.MinValue.AddSeconds(_reader.GetInt32(3));
              _periods.StudyPeriod2Enabled = false;
              _periods.StudyPeriodAccumulated = false;

              if (_reader.GetBoolean(4))
              {
                _periods.Schedule2TimeFrom = DateTime.MinValue.AddSeconds(_reader.GetInt32(5));
                _periods.Schedule2TimeTo = DateTime.MinValue.AddSeconds(_reader.GetInt32(6));
              }

              _response.DataOut = _periods;
            }
          }
        }

        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetPeriods
  } // PromotionsBusinessLogic
}
