using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // WELVOLIA.Common.Number: a whole number shown with group separators.
  public struct Number
  {
    Int64 m_value;

    public static implicit operator Number(Int64 rhs)
    {
      Number _number;

      _number.m_value = rhs;

      return _number;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Return a new instance of the Number class with a 
    //          value equal to Zero.
    //
    //    - INPUT:
    //
    //    - OUTPUT:
    //
    // RETURNS: A value equal to Zero.
    // 
    public static Number Zero()
    {
      return (Number) 0;
    }

    public Int32 Int32
    {
      get
      {
        // An unchecked cast, so values outside the Int32 range wrap silently.
        return (Int32)m_value;
      }
    }

    public static implicit operator Int64(Number rhs)
    {
      return rhs.m_value;
    }

    public override string ToString()
    {
      return m_value.ToString( "N0" );
    }
  } // Number
}
