// Mode of a CountR kiosk event (who acts, and begin/end/result) (see CountRBusinessLogic.SendEvent).
namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  public enum Mode
  {
    AS_CASHIER = 0,
    AS_SERVICE = 1,
    AS_TECNICIAN = 2,
    AS_USER = 3,
    BEGIN = 4,
    END = 5,
    FAIL = 6,
    OK = 7,
    TIMEOUT = 8
  } // Mode
}
