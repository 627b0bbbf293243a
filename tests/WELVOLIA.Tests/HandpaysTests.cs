using System;
using System.Collections.Generic;
using System.Reflection;
using WELVOLIA.Common;
using WELVOLIA.Common.Jackpot;
using Xunit;

namespace WELVOLIA.Tests
{
  // Jackpots and the TITO printer (issue 24): the award filter flags a jackpot saves, the order of a jackpot
  // viewer's jackpots, and a TITO ticket's printout.
  [Collection("Core")]
  public class HandpaysTests
  {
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
    public void TitoTicketIsPrintedWithItsValidationNumberAndItsAmountInTheGivenCurrency()
    {
      Type _printer;
      BindingFlags _private;
      WELVOLIA.Common.CurrencyExchange _currency;
      TicketInfo _ticket;
      DateTime _now;

      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String> { { "TITO.Encrypt.Enabled", "0" } });

      // The printer as Init leaves it, without Init's endless status thread: a printer that prints nothing
      _printer = typeof(WELVOLIA.Common.TitoPrinter);
      _private = BindingFlags.NonPublic | BindingFlags.Static;
      _printer.GetField("m_printer_device", _private).SetValue(null, new TitoPrinter_Null());
      _printer.GetField("m_ticket_template", _private).SetValue(null, new TitoTicketDefault("CASHIER-1"));
      WELVOLIA.Common.TitoPrinter.TitoPrinterGetStatus(false);

      _currency = new WELVOLIA.Common.CurrencyExchange();
      _currency.CurrencyCode = "MXN";
      _now = new DateTime(2026, 3, 1, 10, 0, 0);

      // The cashier's mode prints and waits for the printer's answer
      Assert.True(WELVOLIA.Common.TitoPrinter.PrintTicket(123L, 7, TITO_TICKET_TYPE.CASHABLE, 25m, _now, _now.AddDays(30),
                                                          WELVOLIA.Common.TitoPrinter.TITO_PRINTER_PRINT_MODE.ThreadAndWaitResult,
                                                          "Main street 1", "Cashier 1", 0, _currency));

      _ticket = (TicketInfo)_printer.GetField("m_ticket_info", _private).GetValue(null);
      Assert.Equal("000000000000000123", _ticket.StrBarcodeNumber);
      Assert.Equal("00-0000-0000-0000-0123", _ticket.StrValidationNumber);
      Assert.Equal("0007", _ticket.StrSequence);
      Assert.Equal("Cashier 1", _ticket.StrAddress2);
      Assert.EndsWith(" MXN", _ticket.StrAmount);

      // A ticket without an expiration date is not printed
      Assert.False(WELVOLIA.Common.TitoPrinter.PrintTicket(124L, 8, TITO_TICKET_TYPE.CASHABLE, 25m, _now, DateTime.MinValue, "Main street 1", "Cashier 1"));
    }
  } // HandpaysTests
}
