/*
 * Checks two things that run without a database: the cash desk overview factory's flag for hiding
 * the short and over of bank cards, and a WCP play report message written with ToXml and parsed
 * again with LoadXml. Each test changes general parameters through TestGeneralParams and sets them
 * back to null in a finally block, so later tests in the same collection start from the defaults.
 * WithPayout rewrites the payout value in the serialized XML, and ReadReportPlay parses the
 * result. Together they feed the reader payout formats that ToXml itself does not produce.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using WELVOLIA.Common;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using Xunit;
using PrintMode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode;

namespace WELVOLIA.Tests
{
  // The short and over of bank cards that the pin pad conciliation hides (the cash desk
  // overview's factory), and the WCP play report message (written to its XML and read back,
  // with the payout forms older terminals send).
  [Collection("Core")]
  public class CashDeskOverviewAndPlayReportTests
  {
    [Fact]
    public void CashDeskOverviewHidesTheShortAndOverOfBankCardsThePinPadConciliates()
    {
      VoucherCashDeskOverviewFactory _factory;

      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "PinPad.Enabled", "1" },
        { "PinPad.Conciliation.Enabled", "1" },
      });
      try
      {
        _factory = new VoucherCashDeskOverviewFactory();
        // Empty session stats and parameters are enough here, because only the returned flag is
        // checked.
        Assert.True(_factory.Create(PrintMode.Preview, new Cashier.TYPE_CASHIER_SESSION_STATS(), new Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.ParametersCashDeskOverview(), false, null).HasToHideShortOrOverOnBankCardWithPinpadAndConciliation);

        // Without the conciliation they show.
        TestGeneralParams.Set(new Dictionary<String, String> { { "PinPad.Conciliation.Enabled", "0" } });
        // PinPad.Enabled is still 1, so this false result comes from the conciliation setting
        // alone.
        Assert.False(_factory.Create(PrintMode.Preview, new Cashier.TYPE_CASHIER_SESSION_STATS(), new Bralavia.Vouchers.Application.Common.VoucherBusinessLogic.ParametersCashDeskOverview(), false, null).HasToHideShortOrOverOnBankCardWithPinpadAndConciliation);
      }
      finally
      {
        // The finally block resets both keys even when an assertion fails.
        TestGeneralParams.Set(new Dictionary<String, String>
        {
          { "PinPad.Enabled", null },
          { "PinPad.Conciliation.Enabled", null },
        });
      }
    }

    private static WCPPlayerRequestMsgReportPlay ReadReportPlay(String Xml)
    {
      WCPPlayerRequestMsgReportPlay _report;

      _report = new WCPPlayerRequestMsgReportPlay();
      using (XmlReader _reader = XmlReader.Create(new StringReader(Xml)))
      {
        // MoveToContent skips any XML declaration and whitespace, so LoadXml starts on the
        // message's root element.
        _reader.MoveToContent();
        _report.LoadXml(_reader);
      }

      return _report;
    }

    [Fact]
    public void PlayReportIsReadBackAndOlderPayoutFormsAreReadInHundredths()
    {
      WCPPlayerRequestMsgReportPlay _sent;
      WCPPlayerRequestMsgReportPlay _read;
      String _xml;

      _sent = new WCPPlayerRequestMsgReportPlay();
      _sent.TransactionId = 71;
      _sent.CardSessionId = 5002;
      _sent.SessionBalanceBeforePlay = 1000;
      _sent.SessionBalanceAfterPlay = 1150;
      _sent.GameId = "G-12";
      _sent.Denomination = 5;
      _sent.PlayedAmount = 50;
      _sent.WonAmount = 200;
      _sent.PayoutPercentage = 96.5;

      _xml = _sent.ToXml();
      _read = ReadReportPlay(_xml);

      Assert.Equal(71L, _read.TransactionId);
      Assert.Equal(5002L, _read.CardSessionId);
      Assert.Equal(1000L, _read.SessionBalanceBeforePlay);
      Assert.Equal(1150L, _read.SessionBalanceAfterPlay);
      Assert.Equal("G-12", _read.GameId);
      Assert.Equal(5, _read.Denomination);
      Assert.Equal(50L, _read.PlayedAmount);
      Assert.Equal(200L, _read.WonAmount);
      // PayoutPercentage is a double, so it is compared to six decimal places instead of exactly.
      Assert.Equal(96.5, _read.PayoutPercentage, 6);

      // Four digits without a point are hundredths (9412 is 94.12); past 100 it is kept at 100.
      Assert.Equal(94.12, ReadReportPlay(WithPayout(_xml, "9412")).PayoutPercentage, 6);
      Assert.Equal(100.0, ReadReportPlay(WithPayout(_xml, "980.7")).PayoutPercentage, 6);

      // Another message in the content area is a format error.
      Assert.Throws<WCPPlayerRequestException>(() => ReadReportPlay("<WCP_MsgEndSession><TransactionId>1</TransactionId></WCP_MsgEndSession>"));
    }

    private static String WithPayout(String Xml, String Payout)
    {
      // The pattern matches the element's whole text, including an empty value; if the element is
      // absent, the XML is returned unchanged.
      return Regex.Replace(Xml, "<PayoutPercentage>[^<]*</PayoutPercentage>", "<PayoutPercentage>" + Payout + "</PayoutPercentage>");
    }
  }
}
