/*
 * Adapts legacy WELVOLIA helpers (Promotion, GroupsService, CardData, Misc, Accounts, ScheduleDay,
 * JunketsBusinessLogic and the card-draw voucher) to plain signatures that the Bralavia drawings
 * layer calls through delegates. Most methods only translate types: ints become legacy enums,
 * IDbTransaction becomes SqlTransaction, XML text becomes list objects, and out parameters or
 * DataTables become DTOs. The factories in this folder wrap each method in a lambda and place it
 * on a request DTO. The transaction casts are direct, so a transaction that is not a
 * SqlTransaction throws InvalidCastException. The only shared state is the static operations
 * controller and the GroupsService.RefreshTerminals flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Draws.Dtos;
using Bralavia.Drawings.Application.CoreFramework;
using Bralavia.Drawings.Application.DataAccessLayer.Model;
using Bralavia.Logger;
using Bralavia.Operations.Application.Controllers.Interfaces;
using WELVOLIA.Common.OperationsBusiness;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.Common.Junkets;

namespace WELVOLIA.Common.DrawingFactory
{
  public static class CommonDrawingsDelegates
  {

    /// <summary>
    /// Moves today's opening back by a number of hours and passes that moment to Misc.Opening. With
    /// onlyToday the shift is zero, so the result is Misc.Opening of today's opening; otherwise the
    /// shift comes from configuration. For example, a setting of 24 hands Misc.Opening a moment one
    /// day before today's opening.
    /// </summary>
    public static DateTime GetLowerLimitDateTime(bool onlyToday)
    {

      int hoursBeforeTodayOpening;

      if (onlyToday)
      {
        hoursBeforeTodayOpening = 0;
      }
      else
      {
        // Read on every call with no default, so a change to the parameter applies to the next
        // request built.
        hoursBeforeTodayOpening = GeneralParam.GetInt32("Cashier", "Draws.HoursBeforeTodayOpening");
      }

      return WELVOLIA.CommonA.Misc.Opening(WELVOLIA.CommonA.Misc.TodayOpening().AddHours(-hoursBeforeTodayOpening));
    }

    public static bool PromotionCheckNationality(string nationalityList, int nationalityId)
    {
      // Nationality lists cross the delegate boundary as XML text; the list is initialised before
      // FromXml fills it, then handed to the legacy check.
      ItemList itemList = new ItemList();
      itemList.Init();
      itemList.FromXml(nationalityList);
      return Promotion.CheckNationality(itemList, nationalityId);
    }

    public static bool PromotionIsDateBirthdayCompliant(DateTime dateToFest, DateTime birthDate, int birthdayFilter, int ageFilter, int ageFrom, int ageTo)
    {
      // Both filter ints are cast to the same PROMOTION_BIRTHDAY_FILTER enum, and enum casts are
      // unchecked, so any int value is passed through as is.
      return Promotion.IsDateBirthdayCompliant(dateToFest, birthDate, (Promotion.PROMOTION_BIRTHDAY_FILTER)birthdayFilter, (Promotion.PROMOTION_BIRTHDAY_FILTER)ageFilter, ageFrom, ageTo);
    }

    public static bool PromotionIsCreatedAccountCompliant(DateTime dateToFest, DateTime createdAccountDate, int filter, int daysIncluded, int anniversaryYearFrom, int anniversaryYearTo)
    {
      return Promotion.IsCreatedAccountCompliant(dateToFest, createdAccountDate,
        (Promotion.PROMOTION_CREATED_ACCOUNT_FILTER)filter, daysIncluded, anniversaryYearFrom, anniversaryYearTo);
    }

    public static DecodeBirthdayFilterResponseDto PromotionDecodeBirthdayFilter(int sqlBirthdayFilter)
    {

      Promotion.PROMOTION_BIRTHDAY_FILTER birthdayFilter;
      Promotion.PROMOTION_BIRTHDAY_FILTER ageFilter;
      int ageFrom;
      int ageTo;
      // The out arguments follow the legacy signature (age filter before birthday filter); the DTO
      // below maps each one by name, so reordering here would swap the two filters.
      Promotion.DecodeBirthdayFilter(sqlBirthdayFilter, out ageFilter, out birthdayFilter, out ageFrom, out ageTo);

      return new DecodeBirthdayFilterResponseDto
      {
        AgeFilter = (int)ageFilter,
        BirthdayFilter = (int)birthdayFilter,
        AgeFrom = ageFrom,
        AgeTo = ageTo
      };
    }

    public static DecodeCreatedAccountFilterResponseDto PromotionDecodeCreatedAccountFilter(int sqlCreatedAccountFilter)
    {
      Promotion.PROMOTION_CREATED_ACCOUNT_FILTER createdAccountFilter;
      int workingDays;
      int anniversaryYearFrom; ;
      int anniversaryYearTo;
      // Same decoding pattern as the birthday filter: the packed SQL int is split into the filter
      // kind, working days and the anniversary year range.
      Promotion.DecodeCreatedAccountFilter(sqlCreatedAccountFilter, out createdAccountFilter, out workingDays, out anniversaryYearFrom, out anniversaryYearTo);

      return new DecodeCreatedAccountFilterResponseDto
      {
        CreatedAccountFilter = (int)createdAccountFilter,
        WorkingDays = workingDays,
        AnniversaryYearFrom = anniversaryYearFrom,
        AnniversaryYearTo = anniversaryYearTo
      };
    }

    public static bool GroupsServiceIsTerminalIncluded(string terminalLists, int elementType, string fieldName, string fieldId)
    {
      TerminalList list = new TerminalList();
      list.FromXml(terminalLists);
      // The element type int is cast unchecked to EXPLOIT_ELEMENT_TYPE; the request factory
      // supplies it as a constant.
      return GroupsService.IsTerminalIncluded(list, (EXPLOIT_ELEMENT_TYPE)elementType, fieldName, fieldId);
    }

    public static long GetCurrentOrLastPlaySessionId(long currentPlaySession, long accountId)
    {
      // A positive current session id is returned as is; zero or a negative value falls back to
      // the account's last play session read from the database. For example, (0, 42) queries
      // account 42, while (7, 42) returns 7 with no query.
      return currentPlaySession > 0 ? currentPlaySession : CardData.DB_GetLastPlaysessionId(accountId);
    }

    public static long GetCurrentOrLastGamingSessionId(long accountId)
    {
      // Ignores any current session and always asks the database for the account's last gaming
      // session.
      return CardData.DB_GetLastGamingSessionId(accountId);
    }

    public static GetLastGameSessionIdByAccountResponseDto GetCurrentOrLastGameSessionId(long accountId, long sessionId, DRAW_OFFER_SOURCE origin)
    {
      // Both arguments are by-value copies here, so the lookup can update them through ref without
      // touching the caller's variables; the possibly updated values are what the DTO reports.
      CardData.DB_GetLastGameSessionId(accountId, ref sessionId, ref origin);

      return new GetLastGameSessionIdByAccountResponseDto
      {
        Origin = origin,
        PlaySessionId = sessionId
      };
    }

    public static bool MiscIsGenderAllowed(int accountGenderFilter, DrawGenderFilter drawGenderFilter)
    {
      return WELVOLIA.CommonA.Misc.IsGenderAllowed(accountGenderFilter, drawGenderFilter);
    }

    public static bool JunketsBusinessLogicSpendFlags(long accountId, long flagId, int numOfFlags, IDbTransaction sqlTrx)
    {
      // A null transaction casts to null; any other non-SqlTransaction throws before the flags are
      // spent.
      return JunketsBusinessLogic.SpendFlags(accountId, flagId, numOfFlags, (SqlTransaction)sqlTrx);
    }

    public static bool ScheduleDayIsTimeInRange(TimeSpan timeToTest, int intervalStart, int intervalEnd)
    {
      return ScheduleDay.IsTimeInRange(timeToTest, intervalStart, intervalEnd);
    }

    public static bool ScheduleDayWeekDayIsInSchedule(DayOfWeek weekDay, int scheduleDays)
    {
      return ScheduleDay.WeekDayIsInSchedule(weekDay, scheduleDays);
    }

    public static DateTime MiscOpening(DateTime date)
    {
      return WELVOLIA.CommonA.Misc.Opening(date);

    }

    public static bool MiscIsVip(bool isVIPAccount, bool vipPMask)
    {
      return WELVOLIA.CommonA.Misc.IsVIP(isVIPAccount, vipPMask);
    }

    public static bool MiscIsLevelAllowed(int acctLevel, int levelMask)
    {
      return WELVOLIA.CommonA.Misc.IsLevelAllowed(acctLevel, levelMask);
    }

    /// <summary>
    /// Records a PROMOTION_NOT_REDEEMABLE operation for the account with every amount zero and an
    /// empty text, inside the caller's transaction, and returns the long DataOut of the insert
    /// response.
    /// </summary>
    public static long OperationsDBInsertOperationDrawings(long accountId, long sessionId, IDbTransaction transaction)
    {

      var insertOperationFactory = CommonOperationsFactory.Create(sessionId);
      Bralavia.Operations.Application.BusinessLayer.Operations.Dtos.InsertOperationRequestDto requestDto = insertOperationFactory.Create(OperationCode.PROMOTION_NOT_REDEEMABLE, accountId, sessionId, 0, 0, 0, 0, 0, 0, String.Empty);
      return operationsController.OperationsBusinessLogic.InsertOperation(requestDto, transaction).DataOut;
    }
    /// <summary>
    /// Built once when the class is initialised, which happens before any static method runs, so
    /// its position below its first use does not matter; every call shares this controller.
    /// </summary>
    private static IOperationsController operationsController = InsertOperationFactory.GetOperationsController(Log.GetLogger());

    public static bool AccountsAddAccountFlag(long flagId, long accountId, IDbTransaction sqlTrx, long promoId = 0, long userId = 0, long drawId = 0)
    {
      // The optional promotion, user and draw ids default to 0 when the caller omits them.
      return Accounts.AddAccountFlag(flagId, accountId, (SqlTransaction)sqlTrx, promoId, userId, drawId);
    }

    public static ResponseDto<IList<AccountFlagsDto>> PromotionGetActiveFlags(long accountId, System.Data.IDbTransaction sqlTrx)
    {
      // The response starts out failed with an empty list, so a caller that checks only DataOut
      // sees no flags on error.
      var response = new ResponseDto<IList<AccountFlagsDto>>()
      {
        Success = false,
        DataOut = new List<AccountFlagsDto>()
      };

      try
      {
        DataTable aFlags;
        Promotion.GetActiveFlags(accountId, (SqlTransaction)sqlTrx, out aFlags);

        // AF_COUNT must be stored as int and AF_FLAG_ID as long; any other column type throws
        // InvalidCastException, which the catch below turns into a failed response.
        foreach (DataRow aRow in aFlags.Rows)
        {
          response.DataOut.Add(new AccountFlagsDto()
          {
            FlagCount = (int)aRow["AF_COUNT"],
            FlagId = (long)aRow["AF_FLAG_ID"]
          });
        }
        response.Success = true;
      }
      catch (Exception ex)
      {
        // Rows already added before the exception stay in DataOut, but Success remains false.
        response.Message = ex.Message;
        return response;
      }
      return response;
    }

    /// <summary>
    /// Builds the card-draw voucher for one ticket, fills its placeholders from the ticket, card
    /// data and cashier settings, and saves it under operationId in the given transaction. Success
    /// is false when the number block cannot be added or the save fails; the voucher object is
    /// returned either way.
    /// </summary>
    public static ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw> VoucherGenerationAndSave(DrawTicketDto drawTicket, long operationId, IDbTransaction transaction)
    {
      bool operationVoucherSaved;
      // When borders are hidden the style placeholder gets an empty string; otherwise it gets a
      // 2px black border rule.
      bool _hide_borders = GeneralParam.GetBoolean("Cashier.DrawTicket", "BingoFormat.HideBorders", false);
      bool _show_document_id = GeneralParam.GetBoolean("Cashier.DrawTicket", "ShowDocumentId");
      CardData _card_data = new CardData();

      // Full card data is loaded only to produce the account info block further down.
      CardData.DB_CardGetAllData(drawTicket.AccountId, _card_data);

      Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw _voucher;
      _voucher = new Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw(new VoucherCardDrawFactory().Create(operationId, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Print,(SqlTransaction)transaction), (SqlTransaction)transaction);

      _voucher.AddString("VOUCHER_CARD_DRAW_HIDE_BORDERS", _hide_borders ? "" : "border: solid 2px black;");
      _voucher.AddString("VOUCHER_CARD_ACCOUNT_ID", drawTicket.AccountId.ToString());
      _voucher.AddString("VOUCHER_CARD_CARD_ID", drawTicket.TrackData);
      // With barcode display on, the track data placeholder holds the account id; with it off, the
      // barcode is marked hidden and the placeholder is emptied.
      if (GeneralParam.GetBoolean("Raffle", "Barcode.Display"))
      {
        _voucher.AddString("VOUCHER_ACCOUNT_TRACK_DATA", drawTicket.AccountId.ToString());
      }
      else
      {
        _voucher.AddString("STR_HIDDEN_BARCODE", "hidden");
        _voucher.AddString("VOUCHER_ACCOUNT_TRACK_DATA", "");
      }
      _voucher.AddString("VOUCHER_CARD_ACCOUNT_NAME", drawTicket.HolderName);
      _voucher.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _card_data.VoucherAccountInfo(_show_document_id, drawTicket, false, -1));
      _voucher.AddString("VOUCHER_CARD_DRAW_TICKET_NUMBER", drawTicket.TicketNumber.ToString());
      // Its result decides whether the voucher is saved at all.
      operationVoucherSaved = _voucher.AddStringNumbers("VOUCHER_CARD_DRAW_NUMBERS", drawTicket.FirstDrawNum, drawTicket.LastDrawNum, drawTicket.MaxNumber, drawTicket.HasBingoFormat);
      // Only the "<br>" and "<BR>" spellings become the @BR@ marker before the header is added as
      // multi-line text; other casings such as "<Br>" stay as they are. The caller's ticket object
      // is changed in place.
      drawTicket.Header = drawTicket.Header.Replace("<br>", "@BR@");
      drawTicket.Header = drawTicket.Header.Replace("<BR>", "@BR@");

      _voucher.AddMultipleLineString("VOUCHER_DRAW_HEADER", drawTicket.Header);
      _voucher.AddMultipleLineString("VOUCHER_DRAW_FOOTER", drawTicket.Footer);
      _voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_1", drawTicket.Detail1);
      _voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_2", drawTicket.Detail2);
      _voucher.AddMultipleLineString("VOUCHER_CARD_DRAW_DETAIL_3", drawTicket.Detail3);

      if (operationVoucherSaved)
      {
        //Save the voucher
        operationVoucherSaved = _voucher.Save(operationId, (SqlTransaction)transaction);
      }

      ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw> response = new ResponseDto<Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardDraw>(){Success = operationVoucherSaved, DataOut = _voucher};
      
      return response;
    }

    public static bool GroupServiceRefreshTerminals(bool refreshTerminals)
    {
      GroupsService.RefreshTerminals = refreshTerminals;
      // Sets the shared static flag and returns the value read back, which affects every later
      // GroupsService caller.
      return GroupsService.RefreshTerminals;
    }

    /// <summary>
    /// Maps each cash-in row to a DTO. An empty table gives an empty list, and errors are not
    /// caught, so they reach the caller.
    /// </summary>
    public static IList<AllCashInDto> AccountsGetCashInFromDate(long accountId, DateTime lowerLimiteDateTime, IDbTransaction transaction)
    {
      System.Data.DataTable _table;      

      Accounts.GetCashInFromDate(accountId, lowerLimiteDateTime, out _table, (SqlTransaction)transaction);

      var list = new List<AllCashInDto>();

      foreach (DataRow _row in _table.Rows)
      {
        list.Add(new AllCashInDto
        {
          Amount = (decimal)_row["AMOUNT"],
          DateTime = (DateTime)_row["DATETIME"],
          Offer = (decimal)_row["OFFER"]
        });
      }
      return list;
    }
  }
}
