// TITOSessionMeters: the ticket (TITO) meters of a play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  /// <summary>
  /// Holds a play session's ticket meters as public decimal fields that callers fill in; CashIn and
  /// CashOut are created with each instance, so they are never null.
  /// </summary>
  public class TITOSessionMeters
  {
    public Decimal RedeemableCashIn;
    public Decimal PromoReCashIn;
    public Decimal PromoNrCashIn;
    public Decimal RedeemableCashOut;
    public Decimal PromoNrCashOut;
    public Decimal TicketInCashable;
    public Decimal TicketInPromoRe;
    public Decimal TicketInPromoNr;
    public Decimal TicketOutCashable;
    public Decimal TicketOutPromoNr;
    public Decimal PaidFromHopper;
    public Decimal BillsDispensed;
    public Decimal TotalDrop;
    public Decimal TotalCancelled;
    public TITOCashInMeters CashIn = new TITOCashInMeters();
    public TITOCashOutMeters CashOut = new TITOCashOutMeters();

    /// <summary>
    /// Sums only the three cash-in fields, e.g. 10 + 5 + 2 = 17; the ticket-in meters are not
    /// included.
    /// </summary>
    public Decimal TotalCashIn
    {
      get { return RedeemableCashIn + PromoReCashIn + PromoNrCashIn; }
    } // TotalCashIn

    /// <summary>
    /// Adds just the two cash-out fields; the ticket-out meters are not included.
    /// </summary>
    public Decimal TotalCashOut
    {
      get { return RedeemableCashOut + PromoNrCashOut; }
    } // TotalCashOut
  } // TITOSessionMeters
}
