using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // WELVOLIA.Common.Points: loyalty points shown without decimals.
  public struct Points : ICloneable
  {
    Decimal m_value;

    public SqlMoney SqlMoney
    {
      get
      {
        return (SqlMoney)m_value;
      }
    }


    public static implicit operator Points(SqlMoney rhs)
    {
      Points _points;

      _points.m_value = (Decimal) rhs;
      
      return _points;
    }

    public static implicit operator Points(Decimal rhs)
    {
      Points _points;

      _points.m_value = rhs;

      return _points;
    }

    public static implicit operator Decimal(Points rhs)
    {
      return rhs.m_value;
    }

    public override String ToString()
    {
      // Points are shown without decimals, and "#,##0" rounds, e.g. 1234.6 prints as "1,235".
      return m_value.ToString("#,##0");
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns a string representation of the Points in this instance.
    //    
    //    - INPUT:
    //    
    //    - OUTPUT:
    //    
    // RETURNS: Points string representation
    // 
    public String ToString(string s)
    {
      return m_value.ToString(s);
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return a new instance of the Points class with a 
    //          value equal to Zero.
    //
    //    - INPUT:
    //
    //    - OUTPUT:
    //
    // RETURNS: A value equal to Zero.
    // 
    public static Points Zero()
    {
      return (Points)decimal.Zero;
    }

    public object Clone()
    {
      Points _points;
      _points.m_value = m_value;
      return (object) _points;
    }
  } // Points
}
