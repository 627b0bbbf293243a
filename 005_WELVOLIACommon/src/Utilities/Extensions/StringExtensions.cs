/*
 * Two checks on values: whether a string is null or holds only characters that Trim removes, and
 * whether an object is a boxed built-in numeric type.
 */
using System;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class StringExtensions
  {
    public static Boolean IsNullOrWhiteSpace(this String value)
    {
      if (value == null)
      {
        return true;
      } // if

      return String.IsNullOrEmpty(value.Trim());
    } // IsNullOrWhiteSpace

    public static Boolean IsNumber(this Object value)
    {
      // Tests the runtime type only, so the string "12", a char or null all give false.
      return value is sbyte
             || value is byte
             || value is short
             || value is ushort
             || value is int
             || value is uint
             || value is long
             || value is ulong
             || value is float
             || value is double
             || value is decimal;
    } // IsNumber
  }
}
