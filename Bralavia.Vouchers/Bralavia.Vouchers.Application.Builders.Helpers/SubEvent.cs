namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  // Sub event values the voucher code names.
  public enum SubEvent
  {
    CASH = 0,
    TICKET = 1,
    CASHBOX = 2,
    BILLVALIDATOR = 3
  } // SubEvent
}
