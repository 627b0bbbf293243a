using System;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;
using Xunit;

namespace WELVOLIA.Tests
{
  // Cage, CountR kiosk and operation undo (issue 22, second half): the rules of the undo's members that run
  // without SQL Server while their first-commit callers (OperationUndo.cs/.3/.4, CountR, Cage_gui) wait on
  // the other halves of the cashier chain.
  public class CageTests
  {
    [Fact]
    public void UndoKeepsTheCurrentRateOfAnExchangeThatIsNoCurrency()
    {
      Decimal _rate;

      // EXCHANGE_RATES holds rates of currencies only: a card exchange finds no historic rate (the undo keeps
      // its current one), and nothing is asked of the database (no transaction is given).
      Assert.False(WELVOLIA.CommonA.CurrencyExchange.GetHistoricChangeRate("USD", CurrencyExchangeType.CARD, new DateTime(2024, 3, 1, 10, 0, 0), out _rate, null));
      Assert.Equal(0m, _rate);
    }

    [Fact]
    public void UndoOfAMobileBankDepositWithoutOverOrShortCashGivesNothingBack()
    {
      MBCardData _card;

      _card = new MBCardData();
      _card.CardId = 7;

      // Only an over cash or a shortfall registered by the deposit is given back to the card; any other
      // movement type leaves the card as it is (no transaction is needed).
      Assert.True(MobileBank.DB_MBUndoDeposit(_card, new CashierSessionInfo(), -25m, (MBMovementType)(-1), null));
      Assert.True(MobileBank.DB_MBUndoDeposit(_card, new CashierSessionInfo(), 25m, MBMovementType.CashIn, null));
      // An over cash must reach the database: without a transaction it fails.
      Assert.False(MobileBank.DB_MBUndoDeposit(_card, new CashierSessionInfo(), 25m, MBMovementType.OverCash, null));
    }
  } // CageTests
}
