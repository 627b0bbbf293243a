// AccountsMapper: CardData to and from the DTOs the blacklist business layer takes (CardDataDto,
// PlayerTrackingDataDto): the account's block state, balance and holder data.
using System;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos;

namespace WELVOLIA.Common.AccountsBusiness
{
  /// <summary>
  /// Every Map overload returns null for null input, except the PlayerTrackingDataDto one, which
  /// returns an empty CardData.
  /// </summary>
  public static class AccountsMapper
  {
    public static CardDataDto Map(CardData Card)
    {
      if (Card == null)
      {
        return null;
      }

      // A card without player tracking maps to zero points and a null PlayerTracking in the DTO.
      return new CardDataDto()
      {
        AccountId = Card.AccountId,
        TrackData = Card.TrackData,
        IsCardC2Go = Card.IsCardC2Go,
        Blocked = Card.Blocked,
        BlockReason = Card.BlockReason,
        BlockDescription = Card.BlockDescription,
        CurrentBalance = (Decimal)Card.CurrentBalance,
        CurrentPoints = Card.PlayerTracking == null ? (Points)0 : Card.PlayerTracking.CurrentPoints,
        PlayerTracking = MapHolder(Card.PlayerTracking),
      };
    } // Map

    public static CardData Map(CardDataDto CardDto)
    {
      CardData _card;

      if (CardDto == null)
      {
        return null;
      }

      // The lines below write into _card.PlayerTracking directly, so a new CardData has to come
      // with that object already created.
      _card = new CardData();
      _card.AccountId = CardDto.AccountId;
      _card.TrackData = CardDto.TrackData;
      _card.IsCardC2Go = CardDto.IsCardC2Go;
      _card.Blocked = CardDto.Blocked;
      _card.BlockReason = CardDto.BlockReason;
      _card.BlockDescription = CardDto.BlockDescription;
      _card.CurrentBalance = CardDto.CurrentBalance;
      // Holder fields are copied only when the DTO carries them. Otherwise the card keeps the
      // defaults of a new CardData.
      if (CardDto.PlayerTracking != null)
      {
        CopyHolder(CardDto.PlayerTracking, _card.PlayerTracking);
      }
      // This runs after CopyHolder, so the DTO's top-level AccountId overrides the one copied from
      // its PlayerTracking.
      _card.PlayerTracking.AccountId = CardDto.AccountId;
      _card.PlayerTracking.CurrentPoints = CardDto.CurrentPoints;

      return _card;
    } // Map

    public static CardData Map(PlayerTrackingDataDto PlayerTrackingDto)
    {
      CardData _card;

      _card = new CardData();
      // A null DTO yields a blank card rather than null.
      if (PlayerTrackingDto != null)
      {
        _card.AccountId = PlayerTrackingDto.AccountId;
        CopyHolder(PlayerTrackingDto, _card.PlayerTracking);
      }

      return _card;
    } // Map

    /// <summary>
    /// The holder data alone (CardData.PlayerTrackingData asks for its own barred-list check).
    /// </summary>
    public static CardDataDto Map(CardData.PlayerTrackingData PlayerTracking)
    {
      if (PlayerTracking == null)
      {
        return null;
      }

      // Only the account id, points and holder data are set. The block fields and balance keep
      // their DTO defaults.
      return new CardDataDto()
      {
        AccountId = PlayerTracking.AccountId,
        CurrentPoints = PlayerTracking.CurrentPoints,
        PlayerTracking = MapHolder(PlayerTracking),
      };
    } // Map

    private static PlayerTrackingDataDto MapHolder(CardData.PlayerTrackingData PlayerTracking)
    {
      if (PlayerTracking == null)
      {
        return null;
      }

      return new PlayerTrackingDataDto()
      {
        AccountId = PlayerTracking.AccountId,
        HolderName = PlayerTracking.HolderName,
        HolderName1 = PlayerTracking.HolderName1,
        HolderName2 = PlayerTracking.HolderName2,
        HolderName3 = PlayerTracking.HolderName3,
        HolderIdType = PlayerTracking.HolderIdType,
        HolderId = PlayerTracking.HolderId,
        HolderId1Type = PlayerTracking.HolderId1Type,
        HolderId1 = PlayerTracking.HolderId1,
        HolderId2Type = PlayerTracking.HolderId2Type,
        HolderId2 = PlayerTracking.HolderId2,
        HolderBirthDate = PlayerTracking.HolderBirthDate,
      };
    } // MapHolder

    /// <summary>
    /// From must not be null. Both callers check it before calling.
    /// </summary>
    private static void CopyHolder(PlayerTrackingDataDto From, CardData.PlayerTrackingData To)
    {
      To.AccountId = From.AccountId;
      To.HolderName = From.HolderName;
      To.HolderName1 = From.HolderName1;
      To.HolderName2 = From.HolderName2;
      To.HolderName3 = From.HolderName3;
      To.HolderIdType = From.HolderIdType;
      To.HolderId = From.HolderId;
      To.HolderId1Type = From.HolderId1Type;
      To.HolderId1 = From.HolderId1;
      To.HolderId2Type = From.HolderId2Type;
      To.HolderId2 = From.HolderId2;
      To.HolderBirthDate = From.HolderBirthDate;
    } // CopyHolder
  } // AccountsMapper
}
