// Cashier NR2: the part of a recharge booked as non-redeemable 2, by the cashier's NR2 percentage
// (m_nr2_pct_random_value). ClearNR2 resets that percentage before a recharge that
// must carry no NR2 (gaming tables tournament payments).
using System;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    public static void ClearNR2()
    {
      m_nr2_pct_random_value = 0.0M;
    } // ClearNR2

    // Splits Amount in its NR2 part (Amount by the NR2 percentage, to the cent) and the rest.
    // False when the percentage is not between 0 and 100 or the amount is negative.
    public static Boolean GetNR2(Int64 AccountId, Currency Amount, out Decimal NR2, out Decimal Remainder)
    {
      Decimal _amount;
      Decimal _pct;

      _amount = Amount;
      _pct = m_nr2_pct_random_value;

      NR2 = 0;
      Remainder = _amount;

      if (_pct < 0 || _pct > 100 || _amount < 0)
      {
        Log.Error(String.Format("GetNR2: can't split. AccountId: {0}, Amount: {1}, NR2 pct: {2}", AccountId, _amount, _pct));

        return false;
      }

      NR2 = Math.Round(_amount * _pct / 100, 2, MidpointRounding.AwayFromZero);
      Remainder = _amount - NR2;

      return true;
    } // GetNR2
  } // Cashier
}
