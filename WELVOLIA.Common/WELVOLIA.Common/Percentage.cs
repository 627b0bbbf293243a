using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // WELVOLIA.Common.Percentage: a fraction shown as a percentage.
  public struct Percentage
  {
    Decimal m_value;

    public static implicit operator Percentage(Decimal rhs)
    {
      Percentage _percentage;

      _percentage.m_value = rhs;

      return _percentage;
    }

    public static implicit operator Decimal(Percentage rhs)
    {
      return rhs.m_value;
    }

    // The same value as an amount (AccountsRedeem multiplies a tax percentage by the prize as Currency).
    public static explicit operator Currency(Percentage rhs)
    {
      return (Currency)rhs.m_value;
    }
    
    public override String ToString()
    {
      // The value is a fraction: 0.125 prints as about "12.50 %". The static ToString(Decimal)
      // below divides by 100 instead, for values already in percent.
      return m_value.ToString("P") ;
    }

    public String ToStringSmall()
    {
      return m_value.ToString("0.##%");
    }

    public static String ToString(Decimal Value)
    {
      return ((Percentage)(Value / 100)).ToStringSmall();
    }
  } // Percentage
}
