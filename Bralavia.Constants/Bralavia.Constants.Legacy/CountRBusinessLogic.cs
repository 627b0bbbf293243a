// Answers of the kiosk (CountR) business logic to the kiosk (ACKRedeemKiosk.Ack and AckExtended),
// imported with "using static" by WELVOLIA.Common.CountR.CountRBusinessLogic.
namespace Bralavia.Constants.Legacy
{
  public static class CountRBusinessLogic
  {
    public enum Ack
    {
      Ack_OK = 0,
      Ack_ERROR = 1,
      Ack_INVALID = 2,
      Ack_REJECTED = 3
    } // Ack

    public enum AckExtended
    {
      NO_ERROR = 0,
      GENERAL_ERROR = 1,
      GENERAL_ERROR_DB = 2,
      TICTAC_EXPIRED = 3,
      TICTAC_NOTFOUND = 4,
      TICTAC_RCG = 5,
      TICTAC_VALIDATIONNUM = 6,
      TICTAC_WRONGAMOUNT = 7,
      TICTAC_WRONGAMT_LIMIT = 8,
      TICTAC_WRONGSTATUS = 9
    } // AckExtended
  } // CountRBusinessLogic
}
