using System;
using System.Data.SqlClient;
using Bralavia.Logger;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.CommonA.GamingHall
{
  // GamingHallLocalCollectionBL: the local collection of gaming hall terminals: the amount a terminal is
  // expected to hold and the audit line of a finished collection.
  public static class GamingHallLocalCollectionBL
  {
    // MeterReadingStatus: how the meters of a collected terminal were read (MONEY_COLLECTIONS final meters).
    public enum MeterReadingStatus
    {
    } // MeterReadingStatus

    //------------------------------------------------------------------------------
    // PURPOSE: The amount the terminal is expected to hold: read from its open money collection (bills and
    //          coins plus refills and deposits, minus withdrawals) or, when FromDatabase is false and the
    //          collection is loaded, its expected bills and coins.
    //
    public static Decimal GetRealExpectedAmountForTerminal(GamingHallTerminalCollect Terminal, Boolean FromDatabase)
    {
      GamingHallTerminalWithdrawMoney _terminal;

      if (!FromDatabase && Terminal.MoneyCollectionInfoCollect != null)
      {
        return Terminal.MoneyCollectionInfoCollect.ExpectedBillAmount + Terminal.MoneyCollectionInfoCollect.ExpectedCoinAmount;
      }

      _terminal = new GamingHallTerminalWithdrawMoney(Terminal.TerminalId);
      if (!GamingHallWithdrawMoneyBL.GetRealExpectedAmountForTerminal(_terminal))
      {
        return 0;
      }

      return (Decimal)_terminal.TotalExpected;
    } // GetRealExpectedAmountForTerminal

    //------------------------------------------------------------------------------
    // PURPOSE: Writes the audit line of a terminal whose collection ended in the cashier session.
    //
    public static void AuditEndCollection(Int32 TerminalId, String TerminalName, CashierSessionInfo CashierSession, SqlTransaction Trx)
    {
      Log.Message(String.Format("GamingHall collection ended: TerminalId: {0}, Terminal: {1}, CashierSessionId: {2}, User: {3}",
                                TerminalId, TerminalName,
                                CashierSession == null ? 0 : CashierSession.CashierSessionId,
                                CashierSession == null ? "" : CashierSession.UserName));
    } // AuditEndCollection
  } // GamingHallLocalCollectionBL
}
