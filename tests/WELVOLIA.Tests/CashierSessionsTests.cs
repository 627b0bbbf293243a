using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;
using WELVOLIA.Common.CSReports;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cashier sessions: the session stats the reports and the close build from the session's grouped
  // movements (its deposits, withdraws, balance per currency and final balance); the renewal of a mobile bank's
  // sales limit by a deposit.
  [Collection("Core")]
  public class CashierSessionsTests
  {
    // The grouped movements of a session as CashierMovementsGrouped_Read gives them (the columns the stats read).
    internal static DataTable NewMovements()
    {
      DataTable _dt;

      _dt = new DataTable("CASHIER_MOVEMENTS_GROUPED");
      _dt.Columns.Add("CM_SESSION_ID", typeof(Int64));
      _dt.Columns.Add("CM_SUB_TYPE", typeof(Int32));
      _dt.Columns.Add("CM_TYPE", typeof(Int32));
      _dt.Columns.Add("CM_TYPE_COUNT", typeof(Int32));
      _dt.Columns.Add("CM_CURRENCY_ISO_CODE", typeof(String));
      _dt.Columns.Add("CM_CURRENCY_DENOMINATION", typeof(Decimal));
      _dt.Columns.Add("CM_CAGE_CURRENCY_TYPE", typeof(Int32));
      _dt.Columns.Add("CM_SUB_AMOUNT", typeof(Decimal));
      _dt.Columns.Add("CM_ADD_AMOUNT", typeof(Decimal));
      _dt.Columns.Add("CM_AUX_AMOUNT", typeof(Decimal));
      _dt.Columns.Add("CM_INITIAL_BALANCE", typeof(Decimal));
      _dt.Columns.Add("CM_FINAL_BALANCE", typeof(Decimal));

      return _dt;
    }

    internal static void AddMovement(DataTable Movements, Int64 SessionId, Int32 SubType, Int32 Type, String IsoCode, Decimal SubAmount, Decimal AddAmount)
    {
      Movements.Rows.Add(SessionId, SubType, Type, 1, IsoCode, 0m, (Int32)CageCurrencyType.Bill, SubAmount, AddAmount, DBNull.Value, 0m, 0m);
    }

    [Fact]
    public void SessionStatsCountTheOpeningInTheFloorCurrencyAsTheSessionsOwnCash()
    {
      DataTable _movements;
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;

      TestGeneralParams.Set(new Dictionary<String, String> { { "RegionalOptions.CurrencyISOCode", "MXN" } });

      // Session 5 opens with 1000 USD and 500 MXN, hands 200 USD back to the cage and takes in 300 USD.
      _movements = NewMovements();
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.OPEN_SESSION, "USD", 0m, 1000m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.OPEN_SESSION, "MXN", 0m, 500m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.FILLER_OUT, "USD", 200m, 0m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.CASH_IN_SPLIT1, "USD", 0m, 300m);
      AddMovement(_movements, 6, 0, (Int32)CASHIER_MOVEMENT.OPEN_SESSION, "USD", 0m, 9999m);

      // On a floor in USD the USD are the session's own cash: deposited, withdrawn and in its final balance; the
      // national MXN opening is one more currency in the drawer.
      CashierSessionsReports.BuildGroupByConcept(5, _movements, null, out _stats, "USD");
      Assert.Equal(1000m, (Decimal)_stats.deposits);
      Assert.Equal(200m, (Decimal)_stats.withdraws);
      Assert.Equal(300m, (Decimal)_stats.a_total_in);
      Assert.Equal(1100m, (Decimal)_stats.final_balance);
      Assert.Equal(500m, _stats.currencies_balance[new CurrencyIsoType("MXN", CurrencyExchangeType.CURRENCY)]);
      Assert.Equal(500m, _stats.fill_in_balance[new CurrencyIsoType("MXN", CurrencyExchangeType.CURRENCY)]);

      // Without a floor currency the national MXN are the session's own cash, and the USD are kept apart. It then
      // pays a handpay of 60, charges a card replacement of 30, grants a non-redeemable promotion of 40 and cancels
      // 15 of it: movements the stats count, none of them one that counts in no total.
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.HANDPAY, "MXN", 60m, 0m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.CARD_REPLACEMENT, "MXN", 0m, 30m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.PROMOTION_NOT_REDEEMABLE, "MXN", 0m, 40m);
      AddMovement(_movements, 5, 0, (Int32)CASHIER_MOVEMENT.PROMO_CANCEL, "MXN", 15m, 0m);
      CashierSessionsReports.BuildGroupByConcept(5, _movements, null, out _stats);
      Assert.Equal(500m, (Decimal)_stats.deposits);
      Assert.Equal(0m, (Decimal)_stats.withdraws);
      Assert.Equal(200m, _stats.fill_out_balance[new CurrencyIsoType("USD", CurrencyExchangeType.CURRENCY)]);
      Assert.Equal(800m, _stats.currencies_balance[new CurrencyIsoType("USD", CurrencyExchangeType.CURRENCY)]);
      Assert.Equal(60m, (Decimal)_stats.handpay_payment);
      Assert.Equal(40m, (Decimal)_stats.promo_nr);
      Assert.Equal(15m, (Decimal)_stats.cancel_promo_nr);
      Assert.Equal(30m, (Decimal)_stats.cards_usage);

      // A session without movements gets no stats.
      CashierSessionsReports.BuildGroupByConcept(7, _movements, null, out _stats);
      Assert.Null(_stats);
    }

    [Fact]
    public void SessionFinalBalanceLeavesOutWhatItsMobileBanksStillOweAndLost()
    {
      DataTable _movements;
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "RegionalOptions.CurrencyISOCode", "MXN" },
        { "MobileBank.RegisterShortfallOnDeposit", "0" },
      });

      // The cashier takes in 1000 and pays a prize of 100; a mobile bank in the session sold 400, deposited 250,
      // lost 50 and handed in 20 over.
      _movements = NewMovements();
      AddMovement(_movements, 9, 0, (Int32)CASHIER_MOVEMENT.CASH_IN_SPLIT1, "MXN", 0m, 1000m);
      AddMovement(_movements, 9, 0, (Int32)CASHIER_MOVEMENT.PRIZES, "MXN", 100m, 0m);
      AddMovement(_movements, 9, 1, (Int32)MBMovementType.TransferCredit, "MXN", 0m, 400m);
      AddMovement(_movements, 9, 1, (Int32)MBMovementType.DepositCash, "MXN", 0m, 250m);
      AddMovement(_movements, 9, 1, (Int32)MBMovementType.CloseSessionWithCashLost, "MXN", 0m, 50m);
      AddMovement(_movements, 9, 1, (Int32)MBMovementType.CashExcess, "MXN", 0m, 20m);

      CashierSessionsReports.BuildGroupByConcept(9, _movements, null, out _stats);

      // Pending: sold 400 + over 20 - deposited 250 - lost 50 = 120, which the desk does not hold yet.
      Assert.Equal(120m, (Decimal)_stats.mb_pending);
      Assert.Equal(250m, (Decimal)_stats.mb_deposit_amount);
      Assert.Equal(50m, (Decimal)_stats.mb_total_balance_lost);
      Assert.Equal(20m, (Decimal)_stats.total_cash_over);
      Assert.Equal(100m, (Decimal)_stats.prize_payment);
      // 1000 - 100 prize - 120 pending - 50 lost + 20 over.
      Assert.Equal(750m, (Decimal)_stats.final_balance);
    }

    [Fact]
    public void MobileBankDepositRenewsItsSalesLimitOnlyWhenRenewalIsOn()
    {
      Currency _increment;

      // Renewal off: a deposit gives the limit nothing back.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "MobileBank.AutomaticRenewLimitAfterDeposit", "0" },
        { "MobileBank.SalesLimit.Enabled", "1" },
      });
      Assert.True(Cashier.GetSalesLimitAutoIncrement(3, 11, 500m, out _increment));
      Assert.Equal(0m, (Decimal)_increment);

      // No sales limit in force: the whole deposit renews it.
      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "MobileBank.AutomaticRenewLimitAfterDeposit", "1" },
        { "MobileBank.SalesLimit.Enabled", "0" },
      });
      Assert.True(Cashier.GetSalesLimitAutoIncrement(3, 11, 500m, out _increment));
      Assert.Equal(500m, (Decimal)_increment);

      TestGeneralParams.Set(new Dictionary<String, String>
      {
        { "MobileBank.AutomaticRenewLimitAfterDeposit", null },
        { "MobileBank.SalesLimit.Enabled", null },
      });
    }
  } // CashierSessionsTests
}
