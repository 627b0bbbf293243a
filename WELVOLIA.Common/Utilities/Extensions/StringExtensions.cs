/*
 * Extension helpers that test whether a string is blank and whether an object is a boxed numeric
 * primitive.
 */
namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class StringExtensions
  {
    public static bool IsNullOrWhiteSpace(this string value)
    {
      if (value == null) return true;

      // Trim strips all Unicode whitespace, so a string of only spaces and tabs counts as blank.
      return (string.IsNullOrEmpty(value.Trim()));
    }

    public static bool IsNumber(this object value)
    {
      // Checks only the runtime type: a boxed 5 or 2.5m gives true, while the string "5", a char,
      // a bool or null gives false.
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
    }
  }
}
