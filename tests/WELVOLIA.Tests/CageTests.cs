using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Bralavia.Enums;
using Bralavia.Constants.Legacy.Cages;
using Bralavia.Vouchers.Application.Builders.Helpers;
using WELVOLIA.Common;
using WELVOLIA.Common.Domain;
using WELVOLIA.Common.ReopenSessions;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cage, reopened sessions, the CountR kiosk and the undo of an operation, through the
  // library's own code where it runs without SQL Server: the labels of a cage movement's amounts, the totals
  // of the cage's closing day report, and the rules by which a reopen, a kiosk close and an undo are refused.
  [Collection("Core")]
  public class CageTests
  {
    [Fact]
    public void CageMovementAmountsAreLabelledByTheirSpecialDenomination()
    {
      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cage.ShowDenominations", ((Int32)ShowDenominationsMode.ShowAllDenominations).ToString() } });

      // A positive denomination is its amount; the negative ones name what the row holds.
      Assert.Equal(Currency.Format(50m, ""), Cage.GetDenomination(50m, "EUR"));
      Assert.Equal(Resource.String("STR_CAGE_COINS"), Cage.GetDenomination((Decimal)CageDenominations.COINS, "EUR"));
      Assert.Equal(Resource.String("STR_CAGE_TIPS"), Cage.GetDenomination((Decimal)CageDenominations.COINS, "X01"));
      Assert.Equal(Resource.String("STR_CAGE_TICKETS"), Cage.GetDenomination((Decimal)CageDenominations.TITO_VALIDATION_NUMBER, "EUR"));
      Assert.Equal(Resource.String("STR_CAGE_CHECK", ""), Cage.GetDenomination((Decimal)CageDenominations.CHECK, "EUR"));
      Assert.Equal("", Cage.GetDenomination(-7m, "EUR"));

      // The coins of a cage that counts amounts only are its amount; a chips sale's -50 row is its subtotal.
      Cage_gui _gui = new Cage_gui();
      Assert.Equal(Resource.String("STR_CAGE_COINS"), _gui.GetCurrencyDescription("EUR", -100m));
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cage.ShowDenominations", ((Int32)ShowDenominationsMode.AmountsOnly).ToString() } });
      Assert.Equal(Resource.String("STR_CAGE_AMOUNT"), Cage.GetDenomination((Decimal)CageDenominations.COINS, "EUR"));
      Assert.Equal("Bank movements summary amounts", _gui.GetCurrencyDescription("EUR", -100m));
      Assert.Equal(Resource.String("STR_SUBTOTALS_COINS"), _gui.GetCurrencyDescription("EUR", -50m, CageCurrencyType.ChipsSaleTotal));
      Assert.Equal(Resource.String("STR_VOUCHER_TITO_TICKETS_TITLE"), _gui.GetCurrencyDescription("EUR", -200m));

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cage.ShowDenominations", null } });
    }

    // A movement's detail row, whose CMD_QUANTITY is an int column, fills the counted quantity and total of its
    // denomination in the cage's grid.
    [Fact]
    public void MovementDetailRowFillsTheCountOfItsDenomination()
    {
      System.Reflection.BindingFlags _flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
      Cage_gui _gui = new Cage_gui();
      DataTable _grid = new DataTable();
      DataTable _details = new DataTable();
      Object[] _args;

      // The grid as InitCurrencyData builds it: QUANTITY and CASHIER_QUANTITY are Int32.
      _grid.Columns.Add("ISO_CODE", typeof(String));
      _grid.Columns.Add("DENOMINATION", typeof(Decimal));
      _grid.Columns.Add("TYPE", typeof(Int32));
      foreach (String _column in new[] { "CHIP_COLOR", "CHIP_SET_NAME", "CHIP_NAME", "CHIP_DRAWING", "CHIP_ID", "CHIP_SET_ID", "DENOMINATION_WITH_SIMBOL" })
      {
        _grid.Columns.Add(_column, typeof(String));
      }
      _grid.Columns.Add("QUANTITY", typeof(Int32));
      _grid.Columns.Add("TOTAL", typeof(Decimal));
      _grid.Columns.Add("TOTAL_WITH_SIMBOL", typeof(String));
      _grid.Columns.Add("CASHIER_QUANTITY", typeof(Int32));
      _grid.Columns.Add("CASHIER_TOTAL", typeof(Decimal));
      _grid.Columns.Add("QUANTITY_DIFFERENCE", typeof(String));
      _grid.Columns.Add("TOTAL_DIFFERENCE", typeof(Decimal));
      _grid.Rows.Add("EUR", 20m, (Int32)CageCurrencyType.Bill);
      typeof(Cage_gui).GetField("TableCurrencies", _flags).SetValue(_gui, _grid);

      // The columns of the detail query of ReadMovementDetail: three notes of 20.
      _details.Columns.Add("ISO_CODE", typeof(String));
      _details.Columns.Add("DENOMINATION", typeof(Decimal));
      _details.Columns.Add("QUANTITY", typeof(Int32));
      _details.Columns.Add("TYPE", typeof(Int32));
      _details.Columns.Add("CMD_CHIP_ID", typeof(Int64));
      _details.Columns.Add("CMD_CAGE_CURRENCY_TYPE", typeof(Int32));
      _args = new Object[] { _details.Rows.Add("EUR", 20m, 3, (Int32)CageCurrencyType.Bill, DBNull.Value, (Int32)CageCurrencyType.Bill), false };
      typeof(Cage_gui).GetMethod("SetRowMoneyValue", _flags).Invoke(_gui, _args);

      Assert.Equal(3, _grid.Rows[0]["QUANTITY"]);
      Assert.Equal(60m, _grid.Rows[0]["TOTAL"]);
    }

    [Fact]
    public void ClosingDayReportTotalsStocksMovementsAndCustomConcepts()
    {
      CageClosingDayReport.TYPE_CAGE_CLOSINGDAY_REPORT _report = new CageClosingDayReport.TYPE_CAGE_CLOSINGDAY_REPORT();

      _report.Data_initial = Table(new[] { "CASH_AMOUNT", "CHIPS_AMOUNT", "CHECKS_AMOUNT" }, 1000m, 400m, 100m);
      _report.Data_final = Table(new[] { "CASH_AMOUNT", "CHIPS_AMOUNT", "CHECKS_AMOUNT" }, 1200m, 500m, 0m);
      _report.Data_summary = Table(new[] { "SAFE_KEEPING_AMOUNT", "GAMING_TABLES_AMOUNT", "RECEPTION_AMOUNT", "TITO_CASHIO_IN", "TITO_CASHIO_OUT",
                                           "JACKPOT_AMOUNT", "TITOS_CASHIER_PAID", "TITOS_CASHIER_PRINTED", "STACKER_CASH_COLLECTED",
                                           "STACKER_TITOS_COLLECTED", "COLLECTED_IN", "COLLECTED_OUT", "COLLECTED" },
                                   0m, -50m, 20m, 30m, 10m, DBNull.Value, 40m, 60m, 70m, 80m, 0m, 0m, 12m);
      _report.Data_adyen = Table(new[] { "ADYEN_BANK_CARD_UNDO_AMOUNT", "ADYEN_BANK_CARD_SALES", "BANK_CARD_UNDO_COMMISSION" }, 5m, DBNull.Value, 2m);
      _report.Data_custom = new DataTable();
      _report.Data_custom.Columns.Add("FIELD_ID", typeof(Int32));
      _report.Data_custom.Columns.Add("AMOUNT", typeof(Decimal));
      _report.Data_custom.Rows.Add(62, 15m);  // Miscellaneous_in
      _report.Data_custom.Rows.Add(63, 25m);  // Miscellaneous_out
      _report.Data_custom.Rows.Add(11, 3m);   // Cashio_issued_titos_in, added to the cash-io tickets
      _report.Data_custom.Rows.Add(73, 99m);  // Total_orphans_in: shown, never totalled

      Assert.True(_report.Populate());

      // In: the initial stocks, reception, tickets, stackers and card undos (1765), the custom inputs (18) and the
      // collected amount over the cashiers' balance (12). Out: the final stocks, the tables' loss (50), tickets,
      // stackers and card commissions (1882) and the custom outputs (25).
      Assert.Equal(((Currency)1795m).ToString(false), _report.Data_values.Total_in);
      Assert.Equal(((Currency)1907m).ToString(false), _report.Data_values.Total_out);
      Assert.Equal(((Currency)(-112m)).ToString(false), _report.Data_values.Result_out);
      Assert.Equal("", _report.Data_values.Gaming_positive_result_in);
      Assert.Equal(((Currency)50m).ToString(false), _report.Data_values.Gaming_table_negative_result_out);
      Assert.Equal(((Currency)33m).ToString(false), _report.Data_values.Cashio_issued_titos_in);
      Assert.Equal(((Currency)100m).ToString(false), _report.Data_values.Customer_held_chips_out);
      Assert.Equal(((Currency)99m).ToString(false), _report.Data_values.Total_orphans_in);

      // Without a summary row nothing can be totalled.
      Assert.False(new CageClosingDayReport.TYPE_CAGE_CLOSINGDAY_REPORT().Populate());
    }

    [Fact]
    public void ReopenIsRefusedToAnotherUserAndOutsideItsGamingDay()
    {
      Int64 _session_id = CommonCashierInformation.SessionId;
      Int32 _user_id = CommonCashierInformation.UserId;
      String _user_name = CommonCashierInformation.UserName;
      Int32 _terminal_id = CommonCashierInformation.TerminalId;
      String _terminal_name = CommonCashierInformation.TerminalName;
      ReopenCashierSession _reopen = new ReopenCashierSession();
      OperationUndo.InputUndoOperation _input = new OperationUndo.InputUndoOperation();
      CashierSessionInfo _closed = new CashierSessionInfo();
      String _message;

      Resource.WGDBInitialized = false;
      Resource.Init("en-US");
      // No cage to check and no time limit: the reopen rules that remain are the user's and the gaming day's.
      TestGeneralParams.Set(new Dictionary<String, String> { { "Cage.Enabled", "0" }, { "Cage.AutoMode", "1" }, { "GamingDay.Enabled", "1" },
                                                             { "Cashier.ReopenSession.MaxAllowedMinutes", "0" } });
      CommonCashierInformation.SetCashierInformation(0, 41, "cashier", 3, "CASHIER-3");
      try
      {
        _closed.CashierSessionId = 900;
        _closed.GamingDay = WELVOLIA.CommonA.Misc.TodayOpening().AddDays(-1);
        _input.CashierSessionInfo = _closed;
        _input.OperationIdForUndo = 77;

        // Only the user who closed it reopens a session.
        _closed.UserId = 42;
        Assert.False(_reopen.CheckIfCanReopenCashierSession(_closed, _input, null, out _message));
        Assert.Equal("Reopen session error current user did not close the session: Reopen session type cashier session", _message);

        // Its user can't reopen it once its gaming day is over.
        _closed.UserId = 41;
        Assert.False(_reopen.CheckIfCanReopenCashierSession(_closed, _input, null, out _message));
        Assert.Equal("Reopen session error not in gaming day: Reopen session type cashier session", _message);
      }
      finally
      {
        CommonCashierInformation.SetCashierInformation(_session_id, _user_id, _user_name, _terminal_id, _terminal_name);
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cage.Enabled", null }, { "Cage.AutoMode", null }, { "GamingDay.Enabled", null },
                                                               { "Cashier.ReopenSession.MaxAllowedMinutes", null } });
      }
    }

    [Fact]
    public void KioskSessionsCloseOnlyForAnEnabledKiosk()
    {
      WELVOLIA.Common.CountR.CountR _kiosk = new WELVOLIA.Common.CountR.CountR();

      // No kiosk: nothing to close.
      Assert.Equal(CLOSE_SESSION_RC.ERROR_CLOSING_SESSION, WELVOLIA.Common.CountR.CountRBusinessLogic.CloseCountRSessions(5, _kiosk, 1, "admin", null));

      _kiosk.Id = 3;
      _kiosk.Enabled = false;
      Assert.Equal(CLOSE_SESSION_RC.DISABLED, WELVOLIA.Common.CountR.CountRBusinessLogic.CloseCountRSessions(5, _kiosk, 1, "admin", null));
    }

    [Fact]
    public void UndoOfAnOperationWithoutAReversibilityCheckIsRefused()
    {
      OperationUndo.InputUndoOperation _input;
      OperationUndo.UndoError _error;
      ArrayList _vouchers;
      Int64 _undo_operation_id;

      TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.BankTransRefund.Enabled", "1" } });
      try
      {
        // An operation that has no reversibility check is never undone (bank refund mode without an account reads
        // no balance first).
        _input = UndoInput(OperationCode.GIFT_REQUEST);
        Assert.False(OperationUndo.UndoOperation(_input, false, out _vouchers, out _error, out _undo_operation_id, null));
        Assert.Equal(OperationUndo.UndoError.Unknown, _error);
        Assert.Equal(0, _input.OperationIdOfUndo);
        Assert.Empty(_vouchers);
      }
      finally
      {
        TestGeneralParams.Set(new Dictionary<String, String> { { "Cashier.BankTransRefund.Enabled", null } });
      }
    }

    private static OperationUndo.InputUndoOperation UndoInput(OperationCode Code)
    {
      OperationUndo.InputUndoOperation _input = new OperationUndo.InputUndoOperation();

      _input.CodeOperation = Code;
      _input.CardData = new CardData();
      _input.CashierSessionInfo = new CashierSessionInfo();
      _input.CashierSessionInfo.CashierSessionId = 900;
      _input.OperationIdForUndo = 0;

      return _input;
    }

    // One row of the given columns and values.
    private static DataTable Table(String[] Columns, params Object[] Values)
    {
      DataTable _table = new DataTable();

      foreach (String _column in Columns)
      {
        _table.Columns.Add(_column, typeof(Decimal));
      }
      _table.Rows.Add(Values);

      return _table;
    }
  } // CageTests
}
