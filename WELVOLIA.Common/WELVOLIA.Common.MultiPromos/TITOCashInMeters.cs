// TITOCashInMeters: the cash in meters (coins and bills) of a TITO play session.
using System;

namespace WELVOLIA.Common.MultiPromos
{
  public class TITOCashInMeters
  {
    public Decimal CashInCoins;
    public Decimal CashInBills;

    public Decimal CashInTotal
    {
      get { return CashInCoins + CashInBills; }
    } // CashInTotal
  } // TITOCashInMeters
}
