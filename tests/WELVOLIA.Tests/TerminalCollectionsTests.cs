/*
 * Exercises terminal collection logic with in-memory objects only. Two helpers build the inputs:
 * MetersXml turns a flat code/value list into the meters XML a terminal stores, and Denominations
 * wraps amounts into a USD box or hopper. Each test then calls one business method and checks
 * either its return and out values or the state it sets on the objects passed in. The "Core"
 * collection keeps these tests from running in parallel with others in that collection, which
 * matters because the meter test changes the process-wide general params.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using WELVOLIA.Common;
using WELVOLIA.Common.CollectionImport;
using WELVOLIA.Common.GamingHall;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.CommonA.GamingHall;
using Xunit;

namespace WELVOLIA.Tests
{
  // Terminal collections, the parts that run without SQL Server: the total a terminal's meters moved
  // during its collection, the collect detail voucher, the check before a hopper refill and the amount rule of a
  // money withdrawal.
  [Collection("Core")]
  public class TerminalCollectionsTests
  {
    /// <summary>
    /// Reads CodesAndValues as pairs: even index is the meter code, the next one its value, so
    /// (160, 1500) is meter 160 holding 1500.
    /// </summary>
    private static String MetersXml(params Int64[] CodesAndValues)
    {
      List<TerminalMeter> _meters;

      _meters = new List<TerminalMeter>();
      for (Int32 _idx = 0; _idx < CodesAndValues.Length; _idx += 2)
      {
        // Callers must pass an even count; the loop reads _idx + 1 unchecked.
        _meters.Add(new TerminalMeter { MeterCode = (Int32)CodesAndValues[_idx], MeterValue = CodesAndValues[_idx + 1] });
      }

      return TerminalMetersInfo.GetMetersXml(_meters);
    }

    /// <summary>
    /// Each amount becomes one USD currency item whose Total is that amount; passing no amounts
    /// leaves an empty Denominations list rather than null.
    /// </summary>
    private static TerminalDenominations Denominations(TerminalBoxType BoxType, params Decimal[] Amounts)
    {
      TerminalDenominations _denominations;
      TerminalCurrencyItem _item;

      _denominations = new TerminalDenominations(BoxType, "USD", CurrencyExchangeType.CURRENCY);
      _denominations.Denominations = new List<TerminalCurrencyItem>();
      foreach (Decimal _amount in Amounts)
      {
        _item = new TerminalCurrencyItem("USD", CurrencyExchangeType.CURRENCY, false);
        _item.Total = _amount;
        _denominations.Denominations.Add(_item);
      }

      return _denominations;
    }

    [Fact]
    public void CollectionMeters_SplitWhatTheTerminalTookInFromWhatItPaidOut()
    {
      GamingHallTerminalCollect _terminal;

      // The gaming hall's out meters (bills, coins, cents); the bill out meters of SAS (111-120) are out too
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "GamingHall.SasMeter.Meter.OutBills", "160" },
        { "GamingHall.SasMeter.Meter.OutCoins", "161" },
        { "GamingHall.SasMeter.Meter.OutCents", "162" },
      });

      _terminal = new GamingHallTerminalCollect(7);
      _terminal.InitialMeters = MetersXml(160, 1500, 161, 300, 112, 10, 8, 1000, 11, 4000);
      // Out: 160 +240, 161 rolled back (nothing), 162 new (+25), 112 +5. In: 8 +200, 11 unread (-1), 70 new (+3).
      _terminal.CurrentMeters = MetersXml(160, 1740, 161, 100, 162, 25, 112, 15, 8, 1200, 11, -1, 70, 3);

      // Outputs trace as 240 (160: 1740 - 1500) + 25 (162, new from zero) + 5 (112: 15 - 10) =
      // 270, with the rolled-back 161 adding nothing.
      Assert.Equal(270m, WELVOLIA.Common.GamingHall.MoneyCollection.CalculateTotalInputsOrOutputsOfMeters(_terminal, false));
      // Inputs trace as 200 (8: 1200 - 1000) + 3 (70, new) = 203, the unread 11 at -1 adding
      // nothing.
      Assert.Equal(203m, WELVOLIA.Common.GamingHall.MoneyCollection.CalculateTotalInputsOrOutputsOfMeters(_terminal, true));

      // The meters the cashier typed in take the place of the read ones
      _terminal.NewMeters = MetersXml(160, 1600);
      // With only meter 160 typed in, the expected total is 1600 - 1500 = 100; the other read
      // meters no longer count.
      Assert.Equal(100m, WELVOLIA.Common.GamingHall.MoneyCollection.CalculateTotalInputsOrOutputsOfMeters(_terminal, false));
    }

    [Fact]
    public void CollectDetailVoucher_PrintsTheTotalsItsFactoryFilled()
    {
      VoucherTerminalsCollectDetail _voucher;

      Resource.Init("en-US");

      // What TerminalCashierCollection.GenerateCollectedVoucher hands it: 800 collected, 150 refilled from 2 terminals, 50 added
      _voucher = new VoucherTerminalsCollectDetail(new VoucherTerminalsCollectDetailFactory().Create(800m, 150m, 30m, 2, (Currency)50m, true));

      // The angle brackets make the terminal count match only as a cell's whole text, not as a
      // digit inside another number.
      Assert.Contains(">2<", _voucher.VoucherHTML);
      Assert.Contains("800", _voucher.VoucherHTML);
      Assert.Contains("150", _voucher.VoucherHTML);
      // The result (collected less refilled) and the total with the cash added
      Assert.Contains("650", _voucher.VoucherHTML);
      Assert.Contains("700", _voucher.VoucherHTML);
      // A leftover marker here would mean a placeholder the voucher never filled.
      Assert.DoesNotContain("@VOUCHER_TERMINAL", _voucher.VoucherHTML);
    }

    [Fact]
    public void RefillCheck_StopsTheRefillWhileAnyTerminalHasNoAmount()
    {
      TerminalCollectRefill _filled;
      TerminalCollectRefill _empty;
      GamingHallBusinessLogic.RefillResult _result;
      VoucherTerminalsRefill _voucher;

      _filled = new TerminalCollectRefill(7);
      _filled.DenominationsRefill = Denominations(TerminalBoxType.Hopper, 200m);
      _empty = new TerminalCollectRefill(8);
      _empty.DenominationsRefill = Denominations(TerminalBoxType.Hopper);

      // The check still returns true; only the out result reports that terminal 8's hopper has no
      // amount.
      Assert.True(new GamingHallRefillBussinessLogic().CheckBeforeRefill(new List<TerminalCollectRefill> { _filled, _empty }, new CashierSessionInfo(), out _result));
      Assert.Equal(GamingHallBusinessLogic.RefillResult.TERMINAL_AMONUT_NOT_POPULATE, _result);

      // An empty refill list fails outright with GENERIC_ERROR and no voucher.
      Assert.False(new GamingHallRefillBussinessLogic().RefillHoppers(new List<TerminalCollectRefill>(), new CashierSessionInfo(), out _voucher, out _result));
      Assert.Equal(GamingHallBusinessLogic.RefillResult.GENERIC_ERROR, _result);
    }

    [Fact]
    public void WithdrawCheck_AllowsOnlyWhatTheTerminalIsExpectedToHold()
    {
      GamingHallTerminalWithdrawMoney _covered;
      GamingHallTerminalWithdrawMoney _short;
      ProcessResult _result;
      List<String> _in_progress;

      _covered = new GamingHallTerminalWithdrawMoney(7);
      // Expected 600 equals the counted 500 + 100, so withdrawal is allowed.
      _covered.TotalExpected = 600m;
      _covered.DenominationsCollect = Denominations(TerminalBoxType.Box, 500m, 100m);
      _short = new GamingHallTerminalWithdrawMoney(8);
      // Expected 500 is less than the counted 600, so this terminal is refused.
      _short.TotalExpected = 500m;
      _short.DenominationsCollect = Denominations(TerminalBoxType.Box, 500m, 100m);

      // The check of terminals still in progress reads the database; the amount rule is set on each terminal first
      new GamingHallWithdrawMoneyBL().CheckBeforeWithdrawMoney(new List<GamingHallTerminalWithdrawMoney> { _covered, _short }, new CashierSessionInfo(), out _result, out _in_progress);

      Assert.True(_covered.CanWithdrawMoney);
      Assert.False(_short.CanWithdrawMoney);
    }

    [Fact]
    public void RemovingTheSoftCountsOfACollectionTakesThemOutOfTheImportTotals()
    {
      ImportedSoftCounts _import;
      SoftCount _count;

      // Collections 7 and 8 each counted two 50 bills and a 20 ticket.
      _import = new ImportedSoftCounts();
      // Each pass adds 2 x 50 of bills and one 20 ticket, so before removal the totals are 200 and
      // 40.
      for (Int64 _collection_id = 7; _collection_id <= 8; _collection_id++)
      {
        _count = new SoftCount();
        _count.m_target_collection_id = _collection_id;
        _count.AddBillDenomination(new DenominationCount { Denomination = 50m, Count = 2 });
        _count.AddTicket(new ImportedTicketNumber { TicketId = _collection_id, Amount = 20m });
        Assert.True(_import.AddSoftCount(_count, _collection_id.ToString()));
      }

      // Removing collection 7 leaves only collection 8's 100 of bills and 20 ticket.
      _import.RemoveSoftCountByCollectionId(new List<Int64> { 7 });

      Assert.Equal(100m, _import.m_total_bills);
      Assert.Equal(20m, _import.m_total_tickets);
    }
  }
}
