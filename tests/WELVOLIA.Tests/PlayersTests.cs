using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.CustomerNotices;
using Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos;
using WELVOLIA.Common;
using WELVOLIA.Common.CustomerNotices;
using WELVOLIA.Common.IFS;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.Jackpot;
using WELVOLIA.Common.OCL;
using WELVOLIA.Common.OCL.Definitions;
using WELVOLIA.Common.OCL.Implementation;
using WELVOLIA.Common.SmibRemoteControl;
using WELVOLIA.Common.TITO;
using Xunit;

namespace WELVOLIA.Tests
{
  // Players: handpay states, jackpot contribution and winners, TITO validation numbers, the
  // terminal's remote control and kiosk requests, ELP01 rows, the OCL, IFS, SCLM and PlaySafe messages and
  // software validations.
  [Collection("Core")]
  public class PlayersTests
  {
    // A handpay's status (HandPayCommon): a change replaces the bits of its own group (paid, voided, pending) and
    // keeps the authorization; read while pending, whatever its authorization, its tax base is the amount.
    [Fact]
    public void HandpayStatusChangesKeepTheOtherGroupsOfBits()
    {
      HandPayCommon _handpay;

      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String>());

      _handpay = new HandPayCommon(new CardData(), null, new HandpayDto { Status = (Int32)HANDPAY_STATUS.AUTHORIZED, Amount = 800m, TaxBaseAmount = 500m });
      Assert.Equal(800m, _handpay.TaxBaseAmount);

      _handpay.SetPaidStatus();
      Assert.Equal((Int32)(HANDPAY_STATUS.AUTHORIZED | HANDPAY_STATUS.PAID), _handpay.Status);
      _handpay.SetVoidedStatus();
      Assert.Equal((Int32)(HANDPAY_STATUS.AUTHORIZED | HANDPAY_STATUS.VOIDED), _handpay.Status);
      _handpay.SetPendingStatus();
      Assert.Equal((Int32)HANDPAY_STATUS.AUTHORIZED, _handpay.Status);

      // Paid: the stored tax base stays.
      _handpay = new HandPayCommon(new CardData(), null, new HandpayDto { Status = (Int32)(HANDPAY_STATUS.AUTHORIZED | HANDPAY_STATUS.PAID), Amount = 800m, TaxBaseAmount = 500m });
      Assert.Equal(500m, _handpay.TaxBaseAmount);
    }

    [Fact]
    public void TitoValidationNumberCarriesTheSystemIdAndChangesWithTheSequence()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "Site.Identifier", "12" }, { "TITO.Tickets.SystemIdFormat", "42" } });

      Int64 _first = SystemValidationNumber.ValidationNumber(true, 1);
      Int64 _second = SystemValidationNumber.ValidationNumber(true, 2);

      // System id (2 digits) and four groups of 4 digits, each between 0001 and 9999.
      String _text = _first.ToString();
      Assert.Equal(SystemValidationNumber.MINIMUN_VALIDATION_NUMBER_SIZE, _text.Length);
      Assert.StartsWith("42", _text);
      for (Int32 _group = 0; _group < 4; _group++)
      {
        Int32 _value = Int32.Parse(_text.Substring(2 + 4 * _group, 4));
        Assert.InRange(_value, 1, 9999);
      }

      // The last two groups come from the sequence number only.
      Assert.NotEqual(_first.ToString().Substring(10), _second.ToString().Substring(10));
    }

    [Fact]
    public void TitoTicketNumberIsEncryptedOnlyWhenItsParamIsOn_AndShownInGroups()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Encrypt.Enabled", "0" } });
      Assert.Equal(123456789L, ValidationNumberManager.Encrypt(123456789L));

      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Encrypt.Enabled", "1" } });
      Int64 _private = ValidationNumberManager.Encrypt(123456789L);

      // The private number carries the encrypted flag (bit 60) and decrypts back to the public one.
      Assert.True(_private >= (1L << 60));
      Assert.Equal(123456789L, ValidationNumberManager.Decrypt(_private));
      Assert.Equal("00-0000-0001-2345-6789", ValidationNumberManager.FormatTicketNumber(_private, (Int32)TITO_TICKET_STATUS.VALID));

      // A voucher (a status below VALID) shows only the last six digits.
      Assert.Equal("  -    -    -  45-6789", ValidationNumberManager.FormatTicketNumber(_private, -1));
    }

    [Fact]
    public void RemoteControlTransferMoneyRequestIsBuiltAndParsed()
    {
      RemoteControlSessionTransferMoney _request = new RemoteControlSessionTransferMoney(77, 901, new WalletApp_Balance(500, 200, 100));
      String _xml = _request.ToXml();

      Assert.StartsWith("<CMD Code=\"2\">", _xml);

      RemoteControlSessionTransferMoney _parsed = RemoteControlSessionCommandFactory.BuildFromXml(_xml) as RemoteControlSessionTransferMoney;
      Assert.NotNull(_parsed);
      Assert.Equal(77, _parsed.PlaySessionId);
      Assert.Equal(901, _parsed.TransactionId);
      Assert.Equal(800, _parsed.Balance.TotalCents);

      // A message of another command is refused by the command that reads it; an unknown code gives nothing.
      Assert.Throws<InvalidCommandCodeException>(() => new RemoteControlSessionInsertCard().LoadXml(_xml));
      Assert.Null(RemoteControlSessionCommandFactory.BuildFromXml("<CMD Code=\"9\"></CMD>"));
    }

    [Fact]
    public void Elp01RowIsWrittenAsXmlWithItsError()
    {
      DataTable _table = new DataTable("REQUESTS");
      _table.Columns.Add("ACCOUNT_ID", typeof(Int64));
      _table.Columns.Add("POINTS", typeof(Decimal));
      DataRow _row = _table.Rows.Add(1001L, 25.5m);
      _row.RowError = "not found";

      String _xml;
      Assert.True(Elp01Requests.ConvertRowToXml(_row, true, out _xml));
      Assert.StartsWith("<Error>", _xml);
      Assert.Contains("<ACCOUNT_ID>1001</ACCOUNT_ID>", _xml);
      Assert.Contains("<RowError>not found</RowError>", _xml);

      Assert.True(Elp01Requests.ConvertRowToXml(_row, false, out _xml));
      Assert.StartsWith("<SPACE>", _xml);
    }

    // Batch update of terminal messages: a session's next message (a new sequence id) and the reply
    // to a message (same sequence, towards the terminal) are queued; the same message again is not.
    [Fact]
    public void BatchMessagesOfOneSessionAreQueuedBySequenceAndDirection()
    {
      WELVOLIA.Common.BatchUpdate.Messages.Init("WCP");
      // No database here: the thread that inserts the queue is stopped.
      ((System.Threading.Thread)typeof(WELVOLIA.Common.BatchUpdate.Messages).GetField("m_thread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Abort();

      Assert.True(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(7, 9001, 1, false, "<a/>"));
      Assert.True(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(7, 9001, 1, true, "<b/>"));
      Assert.True(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(7, 9001, 2, false, "<c/>"));
      Assert.False(WELVOLIA.Common.BatchUpdate.Messages.AddMessage(7, 9001, 2, false, "<c/>"));
    }

    // ELP01 query points reply: the points, status, lines and display time written by ToXml are read back.
    [Fact]
    public void Elp01QueryPointsReplyKeepsItsPoints()
    {
      Elp01OutputData _reply;
      Elp01OutputData _read;

      _reply = new Elp01OutputData();
      _reply.RequestType = ELP01_Requests.ELP01_REQUEST_QUERY_POINTS;
      _reply.ResponseCodes = ELP01_ResponseCodes.ELP01_RESPONSE_CODE_OK;
      _reply.Points = 1250;
      _reply.Line1 = "Hello";
      _reply.Line2 = "Player";
      _reply.TimeDisplay = 2.5m;

      _read = new Elp01OutputData();
      _read.LoadXml(_reply.ToXml());

      Assert.Equal(ELP01_ResponseCodes.ELP01_RESPONSE_CODE_OK, _read.ResponseCodes);
      Assert.Equal(1250L, _read.Points);
      Assert.Equal("Player", _read.Line2);
      Assert.Equal(2.5m, _read.TimeDisplay);
    }

    // OCL site requests read from DATACENTER_SITE_REQUESTS: a PIN update row keeps its account id and its
    // transaction sequence id apart, as the activation row does.
    [Fact]
    public void OclPinUpdateRequestKeepsItsAccountAndSequence()
    {
      DataTable _table;
      IOCLSiteRequests _request;

      _table = new DataTable();
      foreach (String _column in new String[] { "ID", "SEQ", "ACCOUNT", "CREATED", "UPDATED", "TYPE", "STATUS", "DETAILS", "PRIORITY", "TRIES" })
      {
        _table.Columns.Add(_column);
      }
      _table.Rows.Add(1, 500, 77, DateTime.Now, DateTime.Now, (Int32)OCLSiteRequest_Type.ACCOUNT_UPDATE_PIN,
                      (Int32)OCLSiteRequest_Status.PENDING, "", (Int32)OCLSiteRequest_Priority.HIGH, 3);

      _request = OCLSiteRequestsFactory.CreateRequestFromDataRow(_table.Rows[0], null);

      Assert.IsType<OCLSiteRequest_UpdatePin>(_request);
      Assert.Equal(77L, _request.RequestAccountId);
      Assert.Equal(500L, _request.RequestTransactionSequenceId);
    }

    [Fact]
    public void IfsEntrancesAreGroupedByPaymentMethodUpTo3000()
    {
      // The records read their account codes from the general params: open the gate (the defaults apply).
      TestGeneralParams.Set(new Dictionary<String, String>());

      DataTable _entrances = new DataTable();
      _entrances.Columns.Add("cue_payment_method", typeof(Int32));
      _entrances.Columns.Add("cue_invoice_number", typeof(Int32));
      _entrances.Columns.Add("cue_ticket_entry_price_paid", typeof(Decimal));
      _entrances.Columns.Add("cue_accounting_price", typeof(Decimal));
      _entrances.Columns.Add("cue_cancellation_datetime", typeof(DateTime));
      _entrances.Columns.Add("cue_cancellation_invoice_number", typeof(Int64));

      // Two cash receipts of 1000 share a group; the third would pass 3000 with a 1500 one, so it
      // opens a second group; a card payment (method 2) opens a third, cancelled later.
      _entrances.Rows.Add(0, 1, 1000m, 0m, DBNull.Value, DBNull.Value);
      _entrances.Rows.Add(0, 2, 1000m, 0m, DBNull.Value, DBNull.Value);
      _entrances.Rows.Add(0, 3, 1500m, 0m, DBNull.Value, DBNull.Value);
      _entrances.Rows.Add(2, 4, 0m, 80m, DateTime.Today, 17L);

      IList<String> _errors = new List<String>();
      IFSGroupResult _result = new IFSGroupData().GroupData(DateTime.Today, _entrances, ref _errors);

      Assert.NotNull(_result);
      Assert.Empty(_errors);
      // Three groups and one cancellation: 2 charge records and 3 invoice records each.
      Assert.Equal(8, _result.Charges.Count);
      Assert.Equal(12, _result.Invoices.Count);

      // A row that can't be read gives no result and its error.
      DataTable _bad = _entrances.Clone();
      _bad.Columns["cue_payment_method"].DataType = typeof(String);
      _bad.Rows.Add("x", 1, 1m, 1m, DBNull.Value, DBNull.Value);
      Assert.Null(new IFSGroupData().GroupData(DateTime.Today, _bad, ref _errors));
      Assert.Single(_errors);
      Assert.Null(new IFSGroupData().GroupData(DateTime.Today, null, ref _errors));
    }

    [Fact]
    public void SclmReportGoesToJsonAndBack()
    {
      WELVOLIA.Common.SCLM.SCLM _report = new WELVOLIA.Common.SCLM.SCLM();
      _report.numeroContrato = "C-0042";
      _report.codigoSHA = new[] { new WELVOLIA.Common.SCLM.Entities.CodSHA { codigoSHA = "ab12" } };
      _report.f18Data = new WELVOLIA.Common.SCLM.Entities.F18Data { ri = new WELVOLIA.Common.SCLM.Entities.RI { nit = "900123", formato = "F18" } };

      String _json = _report.Serialize();
      Assert.Contains("\"numeroContrato\":\"C-0042\"", _json);

      WELVOLIA.Common.SCLM.SCLM _back = WELVOLIA.Common.SCLM.SCLM.Deserialize(_json);
      Assert.Equal("C-0042", _back.numeroContrato);
      Assert.Equal("ab12", _back.codigoSHA[0].codigoSHA);
      Assert.Equal("900123", _back.f18Data.ri.nit);

      // The bytes are ASCII: a non-ASCII letter becomes '?'.
      _report.numeroContrato = "Ñ";
      Assert.Contains("\"numeroContrato\":\"?\"", System.Text.Encoding.ASCII.GetString(_report.GetBytes()));
    }

    [Fact]
    public void JackpotContributionIsTheFixedOrTodaysWeeklyPercentage()
    {
      TestGeneralParams.Set(new Dictionary<String, String> { { "BralaviaGUI.ClosingTime", "0" }, { "BralaviaGUI.ClosingTimeMinutes", "0" } });

      JackpotContribution _contribution = new JackpotContribution();
      _contribution.FixedContribution = 1.5m;
      _contribution.Monday = 1m;
      _contribution.Tuesday = 2m;
      _contribution.Wednesday = 3m;
      _contribution.Thursday = 4m;
      _contribution.Friday = 5m;
      _contribution.Saturday = 6m;
      _contribution.Sunday = 7m;

      // Fixed: the fixed value, whatever the day.
      Assert.Equal(ContributionType.Fixed, _contribution.Type);
      Assert.Equal(1.5m, _contribution.GetContributionPercentatge());

      // Weekly: the value of the weekday of today's opening (midnight here); Monday is 1 ... Sunday 7.
      _contribution.Type = ContributionType.Weekly;
      DayOfWeek _today = WELVOLIA.CommonA.Misc.TodayOpening().DayOfWeek;
      Decimal _expected = _today == DayOfWeek.Sunday ? 7m : (Decimal)(Int32)_today;
      Assert.Equal(_expected, _contribution.GetContributionPercentatge());

      // A type that is neither gives no contribution.
      _contribution.Type = (ContributionType)9;
      Assert.Equal(0m, _contribution.GetContributionPercentatge());
    }

    [Fact]
    public void TitoValidationNumberKeepsTheSystemIdAboveSixteenDigits()
    {
      // Only the last two digits of the system id are kept.
      Int64 _number = WELVOLIA.CommonA.TITO.ValidationNumberManager.GetCalculatedValidationNumber(112, 345);
      Assert.Equal(120000000000000345L, _number);
      Assert.Equal(345L, WELVOLIA.CommonA.TITO.ValidationNumberManager.GetValidationNumber16(_number));

      // A standard number is at most 8 digits and the same ticket gives the same number.
      Int64 _standard;
      Int64 _again;
      DateTime _time = new DateTime(2026, 5, 4, 13, 45, 30);
      Assert.True(WELVOLIA.CommonA.TITO.ValidationNumberManager.EncryptStandard(new Currency(12.34m), _time, out _standard));
      Assert.InRange(_standard, 0L, 99999999L);
      Assert.True(WELVOLIA.CommonA.TITO.ValidationNumberManager.EncryptStandard(new Currency(12.34m), _time, out _again));
      Assert.Equal(_standard, _again);

      // A number of more than 16 digits can't be decrypted.
      Int32 _machine;
      Int32 _sequence;
      Assert.False(WELVOLIA.CommonA.TITO.ValidationNumberManager.Decrypt(_number, out _machine, out _sequence));
      Assert.Equal(-1, _machine);
      Assert.Equal(-1, _sequence);
    }

    [Fact]
    public void SoftwareValidationSeedIsFourHexDigits()
    {
      for (Int32 _idx = 0; _idx < 200; _idx++)
      {
        String _seed = SoftwareValidations.GenerateRandomSeed();

        Assert.Equal(4, _seed.Length);
        Int32 _value = Int32.Parse(_seed, System.Globalization.NumberStyles.HexNumber);
        Assert.InRange(_value, 0, 0xFFFE);
      }
    }

    [Fact]
    public void JackpotWinnersAreDrawnWithoutRepeatsUpToTheirNumber()
    {
      List<InfoPlaySession> _sessions = new List<InfoPlaySession>();
      for (Int32 _idx = 1; _idx <= 5; _idx++)
      {
        _sessions.Add(new InfoPlaySession { TerminalId = _idx, AccountId = 100 + _idx, PlaySessionId = 1000 + _idx });
      }

      List<InfoPlaySession> _winners;
      Assert.True(PrizeAwards.GetWinners(_sessions, 3, out _winners));
      Assert.Equal(3, _winners.Count);
      Assert.Equal(3, new HashSet<Int64>(_winners.ConvertAll(_w => _w.PlaySessionId)).Count);
      // The winners leave the list of candidates.
      Assert.Equal(2, _sessions.Count);
      Assert.DoesNotContain(_sessions, _s => _winners.Contains(_s));

      // -1: every session left wins; more winners than sessions: as many as there are.
      Assert.True(PrizeAwards.GetWinners(_sessions, -1, out _winners));
      Assert.Equal(2, _winners.Count);
      Assert.Empty(_sessions);
      Assert.True(PrizeAwards.GetWinners(_sessions, 4, out _winners));
      Assert.Empty(_winners);

      // A null list is an error: false and no winners.
      Assert.False(PrizeAwards.GetWinners(null, 1, out _winners));
      Assert.Null(_winners);
    }

    // PlaySafe: a terminal's status reads as the text of its most detailed known part (its nibbles from the top
    // down, the last one known wins), or as its 16-bit value in hexadecimal when no part is known.
    [Fact]
    public void PlaySafeStatusReadsAsItsMostDetailedKnownPart()
    {
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");

      // 0x8021: BLOCKED (0x8000), then BLOCKED_L2 (0x8020); the last nibble is known to none.
      Assert.Equal("Enum play safe status blocked l 2", WELVOLIA.Common.PlaySafe.PlaySafeCommon.TranslateStatusToString((WELVOLIA.Common.PlaySafe.PlaySafeCommon.Status)0x8021));
      Assert.Equal("[0003]", WELVOLIA.Common.PlaySafe.PlaySafeCommon.TranslateStatusToString((WELVOLIA.Common.PlaySafe.PlaySafeCommon.Status)3));
      Assert.Equal("[FFFF]", WELVOLIA.Common.PlaySafe.PlaySafeCommon.TranslateStatusToString(WELVOLIA.Common.PlaySafe.PlaySafeCommon.Status.UNKNOWN));
    }

    [Fact]
    public void KioskRequestScheduleIsReadAsHhmmAndMayCrossMidnight()
    {
      WCPPlayerRequestFuncionalitySchedule _schedule = new WCPPlayerRequestFuncionalitySchedule();

      // "HHMM" gives the seconds of the day; any other text gives 0.
      Assert.Equal(30600, _schedule.GeneralParamToScheduleTime("0830"));
      Assert.Equal(79200, _schedule.GeneralParamToScheduleTime("2200"));
      Assert.Equal(0, _schedule.GeneralParamToScheduleTime("830"));
      Assert.Equal(0, _schedule.GeneralParamToScheduleTime("ab30"));

      // A schedule from 22:00 to 06:00 takes the requests of the night only; equal limits take them all day.
      Int32 _from = _schedule.GeneralParamToScheduleTime("2200");
      Int32 _to = _schedule.GeneralParamToScheduleTime("0600");
      Assert.True(ScheduleDay.IsTimeInRange(new TimeSpan(23, 15, 0), _from, _to));
      Assert.True(ScheduleDay.IsTimeInRange(new TimeSpan(5, 59, 0), _from, _to));
      Assert.False(ScheduleDay.IsTimeInRange(new TimeSpan(12, 0, 0), _from, _to));
      Assert.True(ScheduleDay.IsTimeInRange(new TimeSpan(12, 0, 0), _from, _from));
    }

    [Fact]
    public void HotSeatBirthdayAndAgeFilterIsPackedInOneNumberAndBack()
    {
      // Byte 0 the age filter, 1 the age from, 2 the age to, 3 the birthday filter.
      Int32 _packed = WELVOLIA.Common.HotSeats.HotSeat.EncodeBirthdayFilter(ENUM_BIRTHDAY_FILTER.WHOLE_MONTH, ENUM_BIRTHDAY_FILTER.INCLUDE_INTERVAL, 18, 65);
      Assert.Equal(BitConverter.ToInt32(new Byte[] { 3, 18, 65, 2 }, 0), _packed);

      ENUM_BIRTHDAY_FILTER _age_filter;
      ENUM_BIRTHDAY_FILTER _birthday_filter;
      Int32 _age_from;
      Int32 _age_to;
      WELVOLIA.Common.HotSeats.HotSeat.DecodeBirthdayFilter(_packed, out _age_filter, out _birthday_filter, out _age_from, out _age_to);
      Assert.Equal(ENUM_BIRTHDAY_FILTER.INCLUDE_INTERVAL, _age_filter);
      Assert.Equal(ENUM_BIRTHDAY_FILTER.WHOLE_MONTH, _birthday_filter);
      Assert.Equal(18, _age_from);
      Assert.Equal(65, _age_to);

      // A single digit is a plain birthday filter of an older row: no age filter and no ages.
      WELVOLIA.Common.HotSeats.HotSeat.DecodeBirthdayFilter(1, out _age_filter, out _birthday_filter, out _age_from, out _age_to);
      Assert.Equal(ENUM_BIRTHDAY_FILTER.ALL, _age_filter);
      Assert.Equal(ENUM_BIRTHDAY_FILTER.DAY_ONLY, _birthday_filter);
      Assert.Equal(0, _age_from);
      Assert.Equal(0, _age_to);
    }

    // WCP player requests: a function asks the PIN only when the global and its own switch are on; a login
    // remembered after a good PIN spares asking it again, except for Save and Win, which always asks.
    [Fact]
    public void PlayerRequestPinIsAskedByFunctionAndSparedWhileLoggedIn()
    {
      WCP_ResponseCodes _code;
      String _message;

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "DisplayTouch.RequestPin", "1" },
        { "DisplayTouch.RequestPin.AccountInfo", "0" },
        { "DisplayTouch.RequestPin.TransferCredit", "1" },
        { "DisplayTouch.RequestPin.ValidPinTimeOut", "5" },
      });

      Assert.True(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.AccountInfo, 901, null, out _code, out _message));
      Assert.Equal(WCP_ResponseCodes.WCP_RC_OK, _code);

      Assert.False(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.TransferCredit, 901, "", out _code, out _message));
      Assert.Equal(WCP_ResponseCodes.WCP_RC_PLAYER_REQUESTED_PIN, _code);

      WCPPlayerPinRequest.InsertAccountLogged(901);
      Assert.True(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.TransferCredit, 901, "", out _code, out _message));
      Assert.Equal(WCP_ResponseCodes.WCP_RC_OK, _code);
      Assert.False(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.CashierSaveAndWin, 901, "", out _code, out _message));
      Assert.Equal(WCP_ResponseCodes.WCP_RC_PLAYER_REQUESTED_PIN, _code);

      WCPPlayerPinRequest.RemoveAccountLogged(901);
      Assert.False(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.TransferCredit, 901, "", out _code, out _message));
    }

    // The mobile-bank Save and Win asks the PIN even right after a good login, as the cashier's does.
    // The switches are those of the test above: the PIN settings are read again only every 30 s.
    [Fact]
    public void PlayerRequestPinOfMobileBankSaveAndWinIsAskedWhileLoggedIn()
    {
      WCP_ResponseCodes _code;
      String _message;

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "DisplayTouch.RequestPin", "1" },
        { "DisplayTouch.RequestPin.AccountInfo", "0" },
        { "DisplayTouch.RequestPin.TransferCredit", "1" },
        { "DisplayTouch.RequestPin.ValidPinTimeOut", "5" },
      });

      WCPPlayerPinRequest.InsertAccountLogged(902);
      Assert.False(WCPPlayerPinRequest.ValidatePin(WELVOLIA.Common.Enums.RequestPin.SourceProcess.CashierSaveAndWinMb, 902, "", out _code, out _message));
      Assert.Equal(WCP_ResponseCodes.WCP_RC_PLAYER_REQUESTED_PIN, _code);
      WCPPlayerPinRequest.RemoveAccountLogged(902);
    }

    // The gift catalogue's credit checks (PlayerGiftBusinessLogic.CanRequestCredit): the redeemable one is that of a
    // recharge request gift, the non-redeemable one that of a non-redeemable credit gift, which also needs the
    // account's non-redeemable balance (no database here, so it is refused).
    [Fact]
    public void GiftCreditChecksEachFollowTheirOwnGiftType()
    {
      Object[] _args;

      TestGeneralParams.Set(new Dictionary<String, String> { { "ManualPromotions.OnlyWhenTotalNotRedeemableBalanceIsZero", "1" } });
      try
      {
        _args = new Object[] { new CardData(), null, null };
        typeof(WELVOLIA.CommonA.PlayerGiftBusinessLogic).GetMethod("CanRequestCredit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, _args);

        Assert.True((Boolean)_args[1]);
        Assert.False((Boolean)_args[2]);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "ManualPromotions.OnlyWhenTotalNotRedeemableBalanceIsZero", null } });
      }
    }
  }
}
