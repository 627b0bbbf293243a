/*
 * Copies legacy card, flag and account-info objects into the DTOs the drawings layer uses. Each
 * mapper copies fields one by one and has no other logic. The card mappers read nested
 * PlayerTracking and session objects without null checks, so those objects must be present.
 */
using System.Collections.Generic;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.DataAccessLayer.Model;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class DrawingMappers
  {
    /// <summary>
    /// Needs non-null PlayerTracking and CurrentPlaySession, or a NullReferenceException is thrown;
    /// the current session id is copied as is, even when it is zero.
    /// </summary>
    public static CardDataDto CardDataMap(CardData cardData)
    {
      var cardDataMap = new CardDataDto
      {
        AccountId = cardData.AccountId,
        CardLevel = cardData.PlayerTracking.CardLevel,
        CurrentPlaySessionId = cardData.CurrentPlaySession.PlaySessionId,
        HolderGender = cardData.PlayerTracking.HolderGender,
        HolderIsVip = cardData.PlayerTracking.HolderIsVIP,
        HolderName = cardData.PlayerTracking.HolderName,
        TrackData = cardData.TrackData
      };

      return cardDataMap;
    }

    public static DrawingFlagsDto DrawingFlagsMap(DrawingFlags drawingFlags)
    {
      var dtoDrawingFlags = new DrawingFlagsDto
      {
        FlagCount = drawingFlags.FlagCount,
        FlagCountAssign = drawingFlags.FlagCountAssign,
        FlagCountExcluded = drawingFlags.FlagCountExcluded,
        FlagCountSpend = drawingFlags.FlagCountSpend,
        FlagId = drawingFlags.FlagId,
        FlagPurposeType = drawingFlags.FlagPurposeType,
      };

      return dtoDrawingFlags;
    }

    /// <summary>
    /// Keeps input order and maps each element with the single-item overload; an empty list gives
    /// an empty list, and a null list throws.
    /// </summary>
    public static IList<DrawingFlagsDto> DrawingFlagsMap(IList<DrawingFlags> drawingFlagsList)
    {
      IList<DrawingFlagsDto> list = new List<DrawingFlagsDto>();

      foreach (var drawingFlags in drawingFlagsList)
      {
        list.Add(DrawingFlagsMap(drawingFlags));
      }

      return list;
    }

    /// <summary>
    /// Copies an already built account-info object field by field; unlike the card-based mapper
    /// below, it does no lookups.
    /// </summary>
    public static GenerateTicketsAccountInfoDto GenerateTicketsAccountsInfoMap(GenerateTicketsAccountInfo generateTicketsAccountInfo)
    {
      var dtoGenerateTicketsAccountInfo = new GenerateTicketsAccountInfoDto()
      {
        AccountCreationDate = generateTicketsAccountInfo.AccountCreationDate,
        AccountId = generateTicketsAccountInfo.AccountId,
        CardLevel = generateTicketsAccountInfo.CardLevel,
        HolderBirthday = generateTicketsAccountInfo.HolderBirthday,
        HolderGender = generateTicketsAccountInfo.HolderGender,
        HolderIsVip = generateTicketsAccountInfo.HolderIsVIP,
        HolderName = generateTicketsAccountInfo.HolderName,
        HolderNationality = generateTicketsAccountInfo.HolderNationality,
        PlaySessionId = generateTicketsAccountInfo.PlaySessionId,
      };

      return dtoGenerateTicketsAccountInfo;
    }

    /// <summary>
    /// PlaySessionId comes from the card's own current-or-last lookup, so this mapper can reach the
    /// database. Nationality is stored as its int value.
    /// </summary>
    public static GenerateTicketsAccountInfoDto GenerateTicketsAccountsInfoFromCardData(CardData Card)
    {
      GenerateTicketsAccountInfoDto _generateTicketsAccountInfoDto = new GenerateTicketsAccountInfoDto
      {
        AccountId = Card.AccountId,
        HolderName = Card.PlayerTracking.HolderName,
        HolderGender = Card.PlayerTracking.HolderGender,
        CardLevel = Card.PlayerTracking.CardLevel,
        PlaySessionId = Card.GetCurrentOrLastPlaySessionId(),
        HolderIsVip = Card.PlayerTracking.HolderIsVIP,
        HolderBirthday = Card.PlayerTracking.HolderBirthDate,
        HolderNationality = (int)Card.PlayerTracking.HolderNationality,
        AccountCreationDate = Card.PlayerTracking.CreationDate
      };
      return _generateTicketsAccountInfoDto;
    }
  }
}
