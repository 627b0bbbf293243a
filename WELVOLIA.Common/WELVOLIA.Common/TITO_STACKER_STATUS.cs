namespace WELVOLIA.Common
{
  // TITO_STACKER_STATUS: state of a terminal's bill stacker, stored in STACKERS.STK_STATUS (TITO_ChangeStacker
  // assigns only a stacker the terminal reported inserted); no SQL or comment gives the numbers.
  public enum TITO_STACKER_STATUS
  {
    DEACTIVATED = 0,
    AVAILABLE = 1,
    INSERTED_TERMINAL = 2
  } // TITO_STACKER_STATUS
}
