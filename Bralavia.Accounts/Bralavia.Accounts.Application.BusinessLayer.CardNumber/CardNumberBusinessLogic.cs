// CardNumberBusinessLogic: the work on card numbers and their track data, through WGDB and DB_TRX.
using System;
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.CardNumber.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CardNumber
{
  public class CardNumberBusinessLogic : ICardNumberBusinessLogic
  {
    private readonly ILogger m_logger;

    public CardNumberBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CardNumberBusinessLogic

    // A new player card: the next card sequence (in the caller's transaction) after the site
    // identifier makes the internal track data, given back in its external form; Success is false
    // when the sequence can't be taken.
    public ResponseDto<CardTrackDataDto> CreateNewCardTrackData(SqlTransaction Trx)
    {
      ResponseDto<CardTrackDataDto> _response;
      Int64 _sequence;
      String _external_track_data;
      Boolean _is_correct;

      _response = new ResponseDto<CardTrackDataDto>();

      if (!Sequences.GetValue(Trx, SequenceId.CardTrackData, out _sequence))
      {
        _response.Success = false;
        _response.Message = "CreateNewCardTrackData: the card sequence can't be read.";

        return _response;
      }

      _is_correct = WELVOLIA.Common.CardNumber.TrackDataToExternal(out _external_track_data,
                                                                   WELVOLIA.Common.CardNumber.MakeInternalTrackData(GeneralParam.GetInt32("Site", "Identifier"), _sequence),
                                                                   (Int32)CardTrackData.CardsType.PLAYER);

      _response.DataOut = new CardTrackDataDto()
      {
        ExternalTrackData = _external_track_data,
        IsCorrectTrackData = _is_correct
      };
      _response.Success = true;

      return _response;
    } // CreateNewCardTrackData
  } // CardNumberBusinessLogic
}
