// ICardNumberBusinessLogic: the work on card numbers and their track data.
using System.Data.SqlClient;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;

namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces
{
  public interface ICardNumberBusinessLogic
  {
    ResponseDto<CardTrackDataDto> CreateNewCardTrackData(SqlTransaction Trx);
  } // ICardNumberBusinessLogic
}
