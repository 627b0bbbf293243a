namespace WELVOLIA.Common
{
  /// <summary>
  /// Status of money accepted by a machine; the numeric values are stored or exchanged, so existing
  /// numbers must not be renumbered.
  /// </summary>
  public enum ENUM_ACCEPTED_MONEY_STATUS
  {
    ACCEPTED_MONEY_STATUS_NONE = 0,
    ACCEPTED_MONEY_STATUS_ACCEPTED = 1,   // Dinero Aceptado
    ACCEPTED_MONEY_STATUS_TRANSFERRING = 2,   // Transfiriendo Dinero
    ACCEPTED_MONEY_STATUS_TRANSFERRED = 3,   // Dinero Transferido OK
    ACCEPTED_MONEY_STATUS_TRANSFER_FAILED = 4,   // Transferencia falló
    ACCEPTED_MONEY_STATUS_ERROR = 5,   // Aceptando dinero falló
  }
}
