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
    // Modes Entrance.AllowVoucherReceptionBarcode names; numbered in order, nothing in the code fixes their numbers.
    ALL,
    VOLUNTARY,
    // The name VoucherCashDeskOverview tests for TicketWithPrice.
    ENTRANCES = TicketWithPrice
  }
}
