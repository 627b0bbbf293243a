namespace Bralavia.Drawings.Application.BusinessLayer.Constants.Promotions.Tickets
{
  // DrawTicketVoucherKeys: the fields of the draw ticket voucher that a generated ticket fills.
  public static class DrawTicketVoucherKeys
  {
    public const string AccountId = "VOUCHER_CARD_ACCOUNT_ID";
    public const string AccountName = "VOUCHER_CARD_ACCOUNT_NAME";
    public const string TicketNumber = "VOUCHER_CARD_DRAW_TICKET_NUMBER";
    public const string Numbers = "VOUCHER_CARD_DRAW_NUMBERS";
    public const string Header = "VOUCHER_DRAW_HEADER";
    public const string Footer = "VOUCHER_DRAW_FOOTER";
  } // DrawTicketVoucherKeys
}
