/*
 * Builds the CommonGenerateTickets3RequestDto used by the drawings layer to generate draw tickets.
 * The overloads fill in missing flags and account info and end in Create3, which loads card data
 * when none is supplied, copies the caller's values and cashier settings, and attaches lambdas
 * that call back into CommonDrawingsDelegates. The drawings code can therefore read accounts,
 * promotions, schedules and terminal groups, and write operations, flags and vouchers, without
 * referencing WELVOLIA types. Create3 returns null when it cannot load the card, and callers must
 * check for that.
 */
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using WELVOLIA.Common.TITO;
using Bralavia.Logger;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using System.Data;
using System.Collections.Generic;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CommonGenerateTickets3Factory
  {
    /// <summary>
    /// Same as the full overload with isAutoPrintDraw set to false.
    /// </summary>
    public static CommonGenerateTickets3RequestDto Create(CardData cardData, bool onlyCheck, IList<DrawNumbersDto> drawsToGenerate, long sessionId, bool isPromoBox)
    {
      CommonGenerateTickets3RequestDto _commonGenerate3RequestDto = CommonGenerateTickets3Factory.Create(cardData, onlyCheck, drawsToGenerate, sessionId, false, isPromoBox);
      return _commonGenerate3RequestDto;
    }

    /// <summary>
    /// Same as the full overload with isAutoPrintDraw and isPromoBox both false.
    /// </summary>
    public static CommonGenerateTickets3RequestDto Create(CardData cardData, bool onlyCheck, IList<DrawNumbersDto> drawsToGenerate, long sessionId)
    {
      CommonGenerateTickets3RequestDto _commonGenerate3RequestDto = CommonGenerateTickets3Factory.Create(cardData, onlyCheck, drawsToGenerate, sessionId, false, false);
      return _commonGenerate3RequestDto;
    }

    /// <summary>
    /// Derives the short account info from the card, so cardData must not be null here; the mapper
    /// dereferences it.
    /// </summary>
    public static CommonGenerateTickets3RequestDto Create(CardData cardData, bool onlyCheck, IList<DrawNumbersDto> drawsToGenerate, long sessionId, bool isAutoPrintDraw, bool isPromoBox)
    {
      GenerateTicketsAccountInfoDto shortAccountInfo = DrawingMappers.GenerateTicketsAccountsInfoFromCardData(cardData);
      // The mapper already copies cardData.AccountId, so this writes the same value a second time.
      shortAccountInfo.AccountId = cardData.AccountId;
      var commonGenerate3RequestDto = CommonGenerateTickets3Factory.Create(shortAccountInfo, cardData, onlyCheck, drawsToGenerate, sessionId, isAutoPrintDraw, isPromoBox);
      return commonGenerate3RequestDto;
    }

    public static CommonGenerateTickets3RequestDto Create(GenerateTicketsAccountInfoDto shortAccountInfo, CardData cardData, bool onlyCheck, IList<DrawNumbersDto> drawsToGenerate, long sessionId, bool isAutoPrintDraw, bool isPromoBox)
    {
      // fromCashier is left at its default of true.
      var commonGenerate3ResponseDto = CommonGenerateTickets3Factory.Create3(shortAccountInfo, cardData, onlyCheck, drawsToGenerate, sessionId, isAutoPrintDraw, isPromoBox);
      return commonGenerate3ResponseDto;
    }

    /// <summary>
    /// This is the only overload that accepts a null card. It then loads the card by
    /// shortAccountInfo.AccountId, so shortAccountInfo must be set.
    /// </summary>
    public static CommonGenerateTickets3RequestDto Create3(GenerateTicketsAccountInfoDto shortAccountInfo, CardData cardData, bool onlyCheck, IList<DrawNumbersDto> drawsToGenerate, long sessionId, bool isAutoPrintDraw, bool isPromoBox, bool fromCashier = true)
    {
      if (cardData == null)
      {
        cardData = new CardData();
        // The card is read in its own short transaction, scoped to this block and separate from
        // any transaction the caller may hold.
        using (Bralavia.Database.DB_TRX _db_trx = new Bralavia.Database.DB_TRX())
        {
          if (!CardData.DB_CardGetAllData(shortAccountInfo.AccountId, cardData, false, _db_trx.SqlTransaction))
          {
            Log.Error(@"CommonGenerateTickets() ==> DB_CardGetAllData().");
            // A failed load is logged and yields null instead of a request with an empty card.
            return null;
          }
        }
      }

      // LowerLimitDateTime is computed once here as a value (onlyToday false, so the configured
      // hours apply), while the other callbacks run only when the drawings layer invokes them.
      // DefaultMaxTicketsPerOperation and the fallback for MaxTicketsPerOperation are both 100, so
      // the limit is 100 unless the parameter sets another value. PromotionGetActiveFlags sits
      // among the constants but is a callback like the others. The fixed values, including the
      // exploit element type later passed to GroupsServiceIsTerminalIncluded, are set here and
      // cannot be changed by callers.
      CommonGenerateTickets3RequestDto requestDto = new CommonGenerateTickets3RequestDto
      {
        SessionId = sessionId,
        IsAutoPrintDraw = isAutoPrintDraw,
        IsPromoBox = isPromoBox,
        FromCashier = fromCashier,
        OnlyCheck = onlyCheck,
        CardData = DrawingMappers.CardDataMap(cardData),
        ShortAccountInfo = shortAccountInfo,
        DrawsToGenerate = drawsToGenerate,
        IsTitoMode = Utils.IsTitoMode(),
        DefaultMaxTicketsPerOperation = 100,
        MaxTicketsPerOperation = GeneralParam.GetInt32("Cashier.DrawTicket", "MaxTicketsPerOperation", 100),
        //DELEGATES BELOW
        LowerLimitDateTime = CommonDrawingsDelegates.GetLowerLimitDateTime(false),
        MiscOpening = (date) => (CommonDrawingsDelegates.MiscOpening(date)),
        OperationsDBInsertOperationDrawings = (accountId, playSessionId, transaction) => (CommonDrawingsDelegates.OperationsDBInsertOperationDrawings(accountId, playSessionId, transaction)),
        AccountsAddAccountFlag = (flagId, accountId, sqlTrx, promoId, userId, drawId) => (CommonDrawingsDelegates.AccountsAddAccountFlag(flagId, accountId, sqlTrx, promoId, userId, drawId)),
        AccountsGetCashInFromDate = (accountId, lowerLimiteDateTime, transaction) => (CommonDrawingsDelegates.AccountsGetCashInFromDate(accountId, lowerLimiteDateTime, transaction)),
        GroupServiceRefreshTerminals = (refreshTerminals) => (CommonDrawingsDelegates.GroupServiceRefreshTerminals(refreshTerminals)),
        GroupsServiceIsTerminalIncluded = (terminalLists, elementType, fieldName, fieldId) => (CommonDrawingsDelegates.GroupsServiceIsTerminalIncluded(terminalLists, elementType, fieldName, fieldId)),
        JunketsBusinessLogicSpendFlags = (accountId, flagId, numOfFlags, sqlTrx) => (CommonDrawingsDelegates.JunketsBusinessLogicSpendFlags(accountId, flagId, numOfFlags, sqlTrx)),
        MiscIsGenderAllowed = (accountGenderFilter, drawGenderFilter) => (CommonDrawingsDelegates.MiscIsGenderAllowed(accountGenderFilter, drawGenderFilter)),
        MiscIsLevelAllowed = (accLevel, levelMask) => (CommonDrawingsDelegates.MiscIsLevelAllowed(accLevel, levelMask)),
        MiscIsVip = (isVIPAccount, vipMask) => (CommonDrawingsDelegates.MiscIsVip(isVIPAccount, vipMask)),
        PromotionCheckNationality = (nationalityList, nationalityId) => (CommonDrawingsDelegates.PromotionCheckNationality(nationalityList, nationalityId)),
        PromotionDecodeBirthdayFilter = (sqlBirthdayFilter) => (CommonDrawingsDelegates.PromotionDecodeBirthdayFilter(sqlBirthdayFilter)),
        PromotionDecodeCreatedAccountFilter = (sqlCreatedAccountFilter) => (CommonDrawingsDelegates.PromotionDecodeCreatedAccountFilter(sqlCreatedAccountFilter)),
        PromotionIsCreatedAccountCompliant = (dateToFest, createdAccountDate, filter, daysIncluded, anniversaryYearFrom, anniversaryYearTo) => (CommonDrawingsDelegates.PromotionIsCreatedAccountCompliant(dateToFest, createdAccountDate, filter, daysIncluded, anniversaryYearFrom, anniversaryYearTo)),
        PromotionIsDateBirthdayCompliant = (dateToFest, birthDate, birthdayFilter, ageFilter, ageFrom, ageTo) => (CommonDrawingsDelegates.PromotionIsDateBirthdayCompliant(dateToFest, birthDate, birthdayFilter, ageFilter, ageFrom, ageTo)),
        ScheduleDayIsTimeInRange = (timeToTest, intervalStart, intervalEnd) => (CommonDrawingsDelegates.ScheduleDayIsTimeInRange(timeToTest, intervalStart, intervalEnd)),
        ScheduleDayWeekDayIsInSchedule = (weekDay, scheduleDays) => (CommonDrawingsDelegates.ScheduleDayWeekDayIsInSchedule(weekDay, scheduleDays)),

        //CONSTANTS
        DrawsIgnoreOnlyToday = GeneralParam.GetBoolean("Cashier", "Draws.IgnoreOnlyToday"),
        UndoStatusNone = 0,
        PromotionBirthdayFilterNotSet = 0,
        PromotionCreatedAccountFilterNotSet = 0,
        PromotionGetActiveFlags = (accountId, sqlTrx) => (CommonDrawingsDelegates.PromotionGetActiveFlags(accountId, sqlTrx)),
        ExploitElementTypeDraws = 17,
        GetCurrentOrLastPlaySessionId = (currentPlaySession, accountId) => (CommonDrawingsDelegates.GetCurrentOrLastPlaySessionId(currentPlaySession, accountId)),
        GetCurrentOrLastGamingSessionId = (accountId) => (CommonDrawingsDelegates.GetCurrentOrLastGamingSessionId(accountId)),
        GetCurrentOrLastGameSessionId = (accountId, gameSessionId, origin) => (CommonDrawingsDelegates.GetCurrentOrLastGameSessionId(accountId, gameSessionId, origin)),
        VoucherGenerationAndSave = (drawTicket, operationId, transaction) => (CommonDrawingsDelegates.VoucherGenerationAndSave(drawTicket, operationId, transaction))
      };
      // The DTO owns no resources; the callbacks reach the database only through the transactions
      // the drawings layer passes to them.
      return requestDto;
    }

  }

}
