using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common;
using WELVOLIA.Common.Jackpot;
using Xunit;

namespace WELVOLIA.Tests
{
  // Handpays, jackpots, play sessions, TITO tickets and gifts: a handpay's authorization, payment
  // and cancellation, its payment ticket and the undo of a cancelled one, a jackpot's award flags, viewer and
  // award without a handpay, the start and end of a TITO play session, a TITO ticket split by the limit and
  // printed, the machine's create-ticket message, and a gift's points turned into units and credits.
  [Collection("Core")]
  public class HandpaysTests
  {
    [Fact]
    public void HandpayIsAuthorizedWhilePendingPaidUnlessDeniedAndVoidedOnce()
    {
      Int32 _status;

      // Outside TITO the cashier's payment limit is not read: any handpay not denied by AML is payable
      TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", ((Int32)SYSTEM_MODE.CASHLESS).ToString() } });
      try
      {
        // Registered: pending, so it can be authorized and voided
        _status = (Int32)HANDPAY_STATUS.PENDING;
        Assert.True(Handpays.IsAuthorizable(_status, 500m));
        Assert.True(Handpays.IsVoidable(_status));

        _status = Handpays.ChangeStatus(_status, HANDPAY_STATUS.AUTHORIZED);
        Assert.True(Handpays.IsPayable(1, _status, 500m, "MXN", null));

        // Paid: no more authorization, but it can still be voided, once
        _status = Handpays.ChangeStatus(_status, HANDPAY_STATUS.PAID);
        Assert.False(Handpays.IsAuthorizable(_status, 500m));
        Assert.True(Handpays.IsVoidable(_status));
        _status = Handpays.ChangeStatus(_status, HANDPAY_STATUS.VOIDED);
        Assert.False(Handpays.IsVoidable(_status));
        Assert.False(Handpays.IsAuthorizable(_status, 500m));

        // Timed out: not authorized any more
        Assert.False(Handpays.IsAuthorizable((Int32)HANDPAY_STATUS.TIMEOUT, 500m));

        // Denied by anti money laundering: neither paid nor voided
        Assert.False(Handpays.IsPayable(1, (Int32)HANDPAY_STATUS.DENIED_AML, 500m, "MXN", null));
        Assert.False(Handpays.IsVoidable((Int32)HANDPAY_STATUS.DENIED_AML));
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Site.SystemMode", null } });
      }
    }

    [Fact]
    public void HandpayTicketPaysTheNetAmountUnlessTheTypeIsPaidGross()
    {
      WELVOLIA.Common.VoucherValidationNumber _ticket;

      try
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Jackpots.GrossAmount", "0" }, { "TITO.CanceledCredits.GrossAmount", "1" } });

        // A jackpot pays its amount less the tax withheld
        _ticket = HandPayCommon.GetTicketAmountFromHandpay(1000m, 150m, HANDPAY_TYPE.MACHINE_JACKPOT);
        Assert.False(_ticket.IsGrossAmount);
        Assert.Equal(850m, (Decimal)_ticket.Amount);

        // Cancelled credits are paid gross when their parameter says so
        _ticket = HandPayCommon.GetTicketAmountFromHandpay(1000m, 150m, HANDPAY_TYPE.TITO_CANCELED_CREDIT);
        Assert.True(_ticket.IsGrossAmount);
        Assert.Equal(1000m, (Decimal)_ticket.Amount);

        // A manual handpay is never paid gross
        TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Jackpots.GrossAmount", "1" } });
        _ticket = HandPayCommon.GetTicketAmountFromHandpay(1000m, 150m, HANDPAY_TYPE.MANUAL);
        Assert.False(_ticket.IsGrossAmount);
        Assert.Equal(850m, (Decimal)_ticket.Amount);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Jackpots.GrossAmount", null }, { "TITO.CanceledCredits.GrossAmount", null } });
      }
    }

    [Fact]
    public void HandpayCancellationIsUndoneOnlyWhileItsTicketCanStillBePaid()
    {
      Handpays.HandpayRegisterOrCancelParameters _cancel;
      String _error;

      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.PendingPrint.AllowToRedeem", "0" } });

      _cancel = new Handpays.HandpayRegisterOrCancelParameters();
      _cancel.CancelHandpay = true;
      _cancel.TicketId = 77;
      _cancel.HandpayAmount = 250m;
      _cancel.HandpayType = HANDPAY_TYPE.MANUAL;
      _cancel.TerminalName = "EGM-12";
      _cancel.TerminalProvider = "PROV";

      _cancel.TicketStatus = TITO_TICKET_STATUS.VALID;
      Assert.True(Handpays.CheckUndoByTicketStatus(_cancel, out _error));
      Assert.Equal(String.Empty, _error);

      // A ticket still to print counts only where such tickets may be redeemed
      _cancel.TicketStatus = TITO_TICKET_STATUS.PENDING_PRINT;
      Assert.False(Handpays.CheckUndoByTicketStatus(_cancel, out _error));
      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.PendingPrint.AllowToRedeem", null } });
      Assert.True(Handpays.CheckUndoByTicketStatus(_cancel, out _error));

      // A redeemed ticket: no undo, and the message tells the handpay's terminal
      _cancel.TicketStatus = TITO_TICKET_STATUS.REDEEMED;
      Assert.False(Handpays.CheckUndoByTicketStatus(_cancel, out _error));
      Assert.Contains("EGM-12", _error);
      Assert.Contains("PROV", _error);
    }

    // The previous status cannot be saved (here no transaction reaches the database): failure, not a status
    [Fact]
    public void HandpayPreviousStatusThatCannotBeSavedIsAFailure()
    {
      Int32 _previous_status;

      Assert.False(Handpays.UpdatePreviousStatus(1, null, out _previous_status));
      Assert.Equal(-1, _previous_status);
    }

    // A partial ticket that cannot be undone (ticket 31 here) fails the whole undo, even when a later one needs nothing
    [Fact]
    public void HandpayPartialTicketsUndoFailsWhenAnEarlierTicketFails()
    {
      Assert.False(Handpays.NullifyHandpayPartialsTIcket(new List<Int64> { 31, 0 }, null));
    }

    [Fact]
    public void JackpotSavesTheFlagsItCountsAndThoseMarkedDeleted()
    {
      JackpotAwardFilterFlagList _flags;

      _flags = new JackpotAwardFilterFlagList();
      _flags.Items.Add(new JackpotAwardFilterFlag { FlagId = 1, FlagCount = 2 });
      _flags.Items.Add(new JackpotAwardFilterFlag { FlagId = 2, FlagCount = 0 });
      _flags.Items.Add(new JackpotAwardFilterFlag { FlagId = 3, FlagCount = 0, IsDeleted = true });

      Assert.Equal(new Int64[] { 1, 3 }, _flags.FlagsToSave().ConvertAll(_flag => _flag.FlagId).ToArray());

      // Marked deleted, every flag is saved (its deletion), whatever its count was
      _flags.MarkAllToDeleted();

      Assert.Equal(3, _flags.RelatedFlags.Count);
      Assert.True(_flags.Items.TrueForAll(_flag => _flag.IsDeleted && _flag.FlagCount == 0));
    }

    [Fact]
    public void JackpotViewerShowsItsJackpotsInListOrder()
    {
      JackpotViewerItemList _viewer;
      JackpotViewerItemList _copy;

      _viewer = new JackpotViewerItemList();
      _viewer.Items.Add(new JackpotViewerItem { JackpotId = 30, Order = 5 });
      _viewer.Items.Add(new JackpotViewerItem { JackpotId = 10, Order = 2 });
      _viewer.Items.Add(new JackpotViewerItem { JackpotId = 20, Order = 9 });

      _copy = _viewer.Clone();
      _viewer.ReorderItems();

      Assert.Equal(new Int32[] { 1, 2, 3 }, _viewer.Items.ConvertAll(_item => _item.Order).ToArray());
      Assert.Equal(new Int32[] { 30, 10, 20 }, _viewer.Items.ConvertAll(_item => _item.JackpotId).ToArray());
      // The copy has items of its own: the orders it was made with stay
      Assert.Equal(new Int32[] { 5, 2, 9 }, _copy.Items.ConvertAll(_item => _item.Order).ToArray());
    }

    [Fact]
    public void JackpotAwardWithoutPrizeOrPaidByTheCashierRegistersNothingHere()
    {
      Jackpot _jackpot;

      _jackpot = new Jackpot();
      _jackpot.PayoutMode = JackpotBase.PayoutModeType.EGM;

      // No prize, no award: nothing is registered nor sent (no transaction is needed)
      Assert.True(JackpotNotificationEGM.NotificationAndHandpay(_jackpot, new InfoPlaySession(), 1, 0m, 0, null));

      // Paid by the cashier: no handpay, notification or bonus here
      _jackpot.PayoutMode = JackpotBase.PayoutModeType.Manual;
      Assert.True(JackpotNotificationEGM.NotificationAndHandpay(_jackpot, new InfoPlaySession(), 1, 250m, 0, null));
    }

    [Fact]
    public void TitoPlaySessionTakesTheAccountBeforeItsBucketAndEndsWithTheMachinesMeters()
    {
      Decimal _total;
      Decimal _bucket;
      Decimal _account;
      String _error;
      WELVOLIA.Common.MultiPromos.EndSessionInput _end;
      WELVOLIA.Common.MultiPromos.InSessionParameters _delta;

      // Start: 150 of not redeemable credit to the machine, the account's 100 first, then 50 of the bucket
      Assert.True(WELVOLIA.CommonA.MultiPromos.calculateMaxBalanceToTake(150m, 100m, 80m, out _total, out _bucket, out _account, out _error));
      Assert.Equal(150m, _total);
      Assert.Equal(100m, _account);
      Assert.Equal(50m, _bucket);
      // More than both hold is refused
      Assert.False(WELVOLIA.CommonA.MultiPromos.calculateMaxBalanceToTake(200m, 100m, 80m, out _total, out _bucket, out _account, out _error));
      Assert.Equal(180m, _total);
      Assert.NotEqual(String.Empty, _error);

      // End: the played and won amounts are the machine's meters; what the promotions played is not redeemable
      _end = new WELVOLIA.Common.MultiPromos.EndSessionInput();
      _end.AccountId = 5;
      _end.PlaySessionId = 900;
      _end.Meters = new WELVOLIA.Common.MultiPromos.PlayedWonMeters();
      _end.Meters.PlayedCount = 40;
      _end.Meters.PlayedAmount = 200m;
      _end.Meters.PlayedReedemable = 120m;
      _end.Meters.PlayedNonRestrictedAmount = 30m;
      _end.Meters.PlayedRestrictedAmount = 50m;
      _end.Meters.WonAmount = 90m;

      _delta = WELVOLIA.CommonA.MultiPromos.TITO_GetDeltaPlayedWon(_end);

      Assert.Equal(900L, _delta.PlaySessionId);
      Assert.Equal(40, _delta.DeltaPlayedCount);
      Assert.Equal(200m, _delta.DeltaPlayed);
      Assert.Equal(150m, _delta.Played.Redeemable);
      Assert.Equal(50m, _delta.Played.PromoNotRedeemable);
      Assert.Equal(90m, _delta.Won.Redeemable);
      Assert.Equal(0m, _delta.Won.PromoNotRedeemable);
    }

    [Fact]
    public void TitoTicketsOverTheLimitAreSplitAndPrinted()
    {
      List<Decimal> _tickets;
      DateTime _now;
      PrinterStatus _status;
      String _status_text;
      Int32 _sequence;

      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Encrypt.Enabled", "0" } });

      // 2500 with a limit of 1000: tickets just under the limit and one with the rest
      _tickets = WELVOLIA.CommonA.Ticket.GetPartialTicketsAmountsByLimit(2500m, 1000m);
      Assert.Equal(new Decimal[] { 999m, 999m, 502m }, _tickets.ToArray());
      // No limit: one ticket
      Assert.Equal(new Decimal[] { 2500m }, WELVOLIA.CommonA.Ticket.GetPartialTicketsAmountsByLimit(2500m, 0m).ToArray());

      // The virtual printer (LKS_VC_DEV) of a machine without one
      Environment.SetEnvironmentVariable("LKS_VC_DEV", "1");
      try
      {
        Assert.True(WELVOLIA.Common.TitoPrinter.Init(new TitoTicketDefault("CASHIER-1")));
      }
      finally
      {
        Environment.SetEnvironmentVariable("LKS_VC_DEV", null);
      }
      WELVOLIA.Common.TitoPrinter.TitoPrinterGetStatus(true);
      WELVOLIA.Common.TitoPrinter.GetStatus(out _status, out _status_text);
      Assert.Equal(PrinterStatus.Ok, _status);

      _now = new DateTime(2026, 3, 1, 10, 0, 0);
      _sequence = 7;
      foreach (Decimal _amount in _tickets)
      {
        Assert.True(WELVOLIA.Common.TitoPrinter.PrintTicket(123L + _sequence, _sequence, TITO_TICKET_TYPE.CASHABLE, _amount, _now, _now.AddDays(30),
                                                            WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult,
                                                            "Main street 1", "Cashier 1"));
        _sequence++;
      }

      // Not printed: a ticket without an expiration date, or a validation number of more than 18 digits
      Assert.False(WELVOLIA.Common.TitoPrinter.PrintTicket(124L, 8, TITO_TICKET_TYPE.CASHABLE, 25m, _now, DateTime.MinValue, "Main street 1", "Cashier 1"));
      Assert.False(WELVOLIA.Common.TitoPrinter.PrintTicket(1000000000000000000L, 9, TITO_TICKET_TYPE.CASHABLE, 25m, _now, _now.AddDays(30), "Main street 1", "Cashier 1"));
    }

    [Fact]
    public void TitoCreateTicketMessageIsReadBackAsItWasWritten()
    {
      WCPPlayerRequestTITO_MsgCreateTicket _sent;
      WCPPlayerRequestTITO_MsgCreateTicket _read;

      // A machine's request for a ticket: every field it carries has a value of its own
      _sent = new WCPPlayerRequestTITO_MsgCreateTicket();
      _sent.TransactionId = 9001;
      _sent.ValidationType = 2;
      _sent.Date = new DateTime(2026, 3, 1, 10, 20, 30);
      _sent.ValidationNumberSequence = 123456789012L;
      _sent.MachineTicketNumber = 77;
      _sent.AmountCents = 2550;
      _sent.SystemId = 3;
      _sent.ExpirationDate = new DateTime(2026, 3, 31);
      _sent.PoolId = 41;
      _sent.TerminalType = 5;
      _sent.TicketType = 1;
      _sent.PlaySessionId = 888;

      _read = Read(_sent.ToXml());

      Assert.Equal(9001L, _read.TransactionId);
      Assert.Equal(2, _read.ValidationType);
      Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 30), _read.Date);
      Assert.Equal(123456789012L, _read.ValidationNumberSequence);
      Assert.Equal(77, _read.MachineTicketNumber);
      Assert.Equal(2550L, _read.AmountCents);
      Assert.Equal(3, _read.SystemId);
      Assert.Equal(new DateTime(2026, 3, 31), _read.ExpirationDate);
      Assert.Equal(41L, _read.PoolId);
      Assert.Equal(5, _read.TerminalType);
      Assert.Equal(1, _read.TicketType);
      Assert.Equal(888L, _read.PlaySessionId);

      // An expiration before 2010 is read as none
      _sent.ExpirationDate = new DateTime(2009, 12, 31);
      Assert.Equal(DateTime.MinValue, Read(_sent.ToXml()).ExpirationDate);
    }

    // The message is read from its element, where the request's reader stands once it has found the content
    private static WCPPlayerRequestTITO_MsgCreateTicket Read(String Xml)
    {
      WCPPlayerRequestTITO_MsgCreateTicket _message;
      XmlReader _reader;

      _message = new WCPPlayerRequestTITO_MsgCreateTicket();
      _reader = XmlReader.Create(new StringReader(Xml));
      _reader.MoveToContent();
      _message.LoadXml(_reader);

      return _message;
    }

    [Fact]
    public void GiftPointsBuyWholeUnitsAndTheirCredits()
    {
      Gift _gift;
      CardData _card;
      GiftInstance _instance;

      _card = new CardData();
      _card.PlayerTracking.TruncatedPoints = 1000m;

      // Not redeemable credit: 300 points a unit, 25 of credit each
      _gift = new Gift();
      _gift.Source = Gifts.GiftSource.DRAWS;
      _gift.Type = GIFT_TYPE.NOT_REDEEMABLE;
      _gift.Points = 300m;
      _gift.ConversionNRC = 25m;
      _instance = new GiftInstance(_gift, _card);

      Assert.True(_instance.GiftBalance(1000m));
      Assert.Equal(3, _instance.NumUnits);
      Assert.Equal(900m, _instance.SpentPoints);
      Assert.Equal(75m, (Decimal)_instance.NotRedeemableCredits);

      // Not one unit's worth, or more than the player has: no gift
      Assert.False(_instance.GiftBalance(250m));
      Assert.False(_instance.GiftBalance(1200m));

      // At the cashier an object is the units asked, which the player's points must cover
      _gift.Type = GIFT_TYPE.OBJECT;
      _instance.IsCashier = true;
      _instance.NumUnits = 4;
      Assert.False(_instance.GiftBalance(1000m));
      _instance.NumUnits = 3;
      Assert.True(_instance.GiftBalance(1000m));
      Assert.Equal(900m, _instance.SpentPoints);
    }

    // A service bought with points off the cashier costs only the whole units it gives.
    [Fact]
    public void GiftPointsBuyWholeServiceUnitsOnly()
    {
      Gift _gift;
      CardData _card;
      GiftInstance _instance;

      _card = new CardData();
      _card.PlayerTracking.TruncatedPoints = 1000m;
      _gift = new Gift();
      _gift.Source = Gifts.GiftSource.DRAWS;
      _gift.Type = GIFT_TYPE.SERVICES;
      _gift.Points = 300m;
      _instance = new GiftInstance(_gift, _card);

      Assert.True(_instance.GiftBalance(1000m));
      Assert.Equal(3, _instance.NumUnits);
      Assert.Equal(900m, _instance.SpentPoints);
    }

    // A base ticket the cashier discards is copied first: the copy keeps the ticket's transaction and
    // account operation, which the discard writes back to the ticket row.
    [Fact]
    public void DiscardedBaseTicketKeepsItsTransactionAndAccountOperation()
    {
      WELVOLIA.Common.Ticket _ticket;
      WELVOLIA.CommonA.Ticket _copy;

      _ticket = new WELVOLIA.Common.Ticket();
      _ticket.TicketID = 31;
      _ticket.Status = TITO_TICKET_STATUS.VALID;
      _ticket.TransactionId = 4500;
      _ticket.AccountOperationId = 7200;

      _copy = WELVOLIA.CommonA.Ticket.MapTicket(_ticket);

      Assert.Equal(31L, _copy.TicketID);
      Assert.Equal(4500L, _copy.TransactionId);
      Assert.Equal(7200L, _copy.AccountOperationId);
    }
  } // HandpaysTests
}
