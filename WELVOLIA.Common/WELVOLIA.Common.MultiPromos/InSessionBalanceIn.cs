// InSessionBalanceIn: what went into an account during a play session: cash in and the
// promotional tickets in (AC_IN_SESSION_CASH_IN and the promo ticket in amounts).
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class InSessionBalanceIn
  {
    public Decimal CashIn;
    public Decimal PromoReTicketIn;
    public Decimal PromoNrTicketIn;

    public InSessionBalanceIn(Decimal CashIn, Decimal PromoReTicketIn, Decimal PromoNrTicketIn)
    {
      this.CashIn = CashIn;
      this.PromoReTicketIn = PromoReTicketIn;
      this.PromoNrTicketIn = PromoNrTicketIn;
    } // InSessionBalanceIn

    public static InSessionBalanceIn Zero
    {
      get { return new InSessionBalanceIn(0, 0, 0); }
    } // Zero
  } // InSessionBalanceIn
}
