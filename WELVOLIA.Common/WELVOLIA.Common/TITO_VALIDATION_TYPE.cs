namespace WELVOLIA.Common
{
  // TITO_VALIDATION_TYPE: how a ticket's validation number was made (TICKETS.TI_VALIDATION_TYPE).
  public enum TITO_VALIDATION_TYPE
  {
    NONE = 0,
    STANDARD = 1,
    ONLINE = 2,
    OFFLINE = 3
  } // TITO_VALIDATION_TYPE
}
