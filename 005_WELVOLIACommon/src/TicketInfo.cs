/*
 * Holds what is printed for one ticket: its type, dates, amount, and paired label (Lbl) and value
 * (Str) strings. The constructor taking a TitoTicketDefault copies only the location, both
 * addresses and the machine from it, and leaves every other field at its default.
 * GetNameTicketType turns TicketType into a title read from the general parameters under the
 * "TITO" group.
 */
using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// This class contains all the data that a printer should print from an incoming ticket
  /// </summary>
  public class TicketInfo
  {
    /// <summary>
    /// GetNameTicketType switches on this field, so set it before asking for the title.
    /// </summary>
    public TITO_TICKET_TYPE TicketType;

    // Date and amount
    public DateTime Date;
    public DateTime Expiration;
    public Decimal Amount;

    // Printer data
    public String LblLocation;
    public String LblAddress1;
    public String LblAddress2;
    public String LblMachine;
    public String LblSequence;
    public String LblTitle;
    public String LblValidationNumber;
    public String LblBarcodeNumber;
    public String LblAmount;
    public String LblAmountLetter;
    public String LblDate;
    public String LblTime;
    public String LblExpiration;

    public String StrLocation;
    public String StrAddress1;
    public String StrAddress2;
    public String StrMachine;
    public String StrSequence;
    public String StrTitle;
    public String StrValidationNumber;
    public String StrBarcodeNumber;
    public String StrAmount;
    public String StrAmountLetter;
    public String StrDate;
    public String StrTime;
    public String StrExpiration;

    public TicketInfo()
    {
    }

    public TicketInfo (TitoTicketDefault TicketDefault)
    {
      StrLocation = TicketDefault.Location;
      StrAddress1 = TicketDefault.Address1;
      StrAddress2 = TicketDefault.Address2;
      StrMachine  = TicketDefault.Machine;
    }

    /// <summary>
    /// JACKPOT and any type not listed both return an empty string, so the printed title is blank
    /// for them.
    /// </summary>
    public String GetNameTicketType()
    {
      switch (TicketType)
      {
        case TITO_TICKET_TYPE.CASHABLE:
          return GeneralParam.GetString("TITO", "CashableTickets.Title");
        case TITO_TICKET_TYPE.PROMO_REDEEM:
          return GeneralParam.GetString("TITO", "PromotionalTickets.Redeemable.Title");
        case TITO_TICKET_TYPE.PROMO_NONREDEEM:
          return GeneralParam.GetString("TITO", "PromotionalTickets.NonRedeemable.Title");
        case TITO_TICKET_TYPE.JACKPOT:
          return "";
        default:
          return "";
      }
    }
  } // TicketInfo Class
} // WCP_Common
