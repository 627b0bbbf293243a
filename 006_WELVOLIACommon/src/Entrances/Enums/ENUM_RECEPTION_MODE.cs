namespace WELVOLIA.Common.Entrances.Enums
{
  public enum ENUM_RECEPTION_MODE
  {
    /// <summary>
    /// No explicit values, so the stored numbers are 0, 1 and 2 and depend on this order.
    /// </summary>
    Lite,
    TicketOnly,
    TicketWithPrice,
    // Modes the 006 callers name (Entrance.AllowVoucherReceptionBarcode): no number in the code, in order.
    ALL,
    VOLUNTARY,
    // 006 VoucherCashDeskOverview tests ENTRANCES where the 005 copy tests TicketWithPrice.
    ENTRANCES = TicketWithPrice
  }
}
