namespace WELVOLIA.Common.Enums
{
  // RequestPin: the process a player's PIN is asked for (WCPPlayerPinRequest decides by it whether the
  // PIN is required). The lower-case names are the ones the SELLEVAN functions are stored under.
  public static class RequestPin
  {
    public enum SourceProcess
    {
      Undefined = 0,
      None = 1,
      AccountInfo = 2,
      CashierInfo = 3,
      Exchange = 4,
      ExchangePointsForCredit = 5,
      TransferCredit = 6,
      FB = 7,
      MOVIBANK = 8,
      TerminalReserve = 9,
      SelectWay = 10,
      UpdatePin = 11,
      PromoGame = 12,
      BonusingGames = 13,
      RechargeSaveAndWin = 14,
      CashierSaveAndWin = 15,
      CashierSaveAndWinMb = 16,
      movimientobanco = 17,
      terminalreservation = 18,
      serviciofd_r = 19
    } // SourceProcess
  } // RequestPin
}
