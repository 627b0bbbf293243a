using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common;
using WELVOLIA.Common.GamingHall;

namespace WELVOLIA.CommonA.GamingHall
{
  // GamingHallLocalCollectionBL: the local collection of gaming hall terminals: the amount a terminal is
  // expected to hold and the audit entry of a finished collection.
  public static class GamingHallLocalCollectionBL
  {
    private const Int32 AUDIT_CODE_VENUE_OPERATIONS = 72;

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
    // PURPOSE: Writes the audit entry (GUI_AUDIT, through Auditor, in the caller's transaction) of a terminal
    //          whose collection ended in the cashier session: a venue operation of the cashier, as the route
    //          collections are audited (TerminalCollect: audit code 72, texts 6506 and 6501).
    //
    public static void AuditEndCollection(Int32 TerminalId, String TerminalName, CashierSessionInfo CashierSession, SqlTransaction Trx)
    {
      Auditor _auditor;

      _auditor = new Auditor(AUDIT_CODE_VENUE_OPERATIONS);
      _auditor.SetName(6506, Resource.String("STR_STACKER_COLLECTION", TerminalName), "", "", "", "");
      _auditor.SetField(6501, Resource.String("STR_EGM", TerminalId), TerminalName, "", "", "");
      _auditor.SetField(6501, Resource.String("STR_SESSION_USER"), CashierSession.UserName, CashierSession.CashierSessionId.ToString(), "", "");

      if (!_auditor.Notify(ENUM_GUI.CASHIER, CashierSession.UserId, CashierSession.UserName, Environment.MachineName, Trx, null))
      {
        Log.Error(String.Format("AuditEndCollection: TerminalId {0}, CashierSessionId {1}: not audited.", TerminalId, CashierSession.CashierSessionId));
      }
    } // AuditEndCollection
  } // GamingHallLocalCollectionBL
}
