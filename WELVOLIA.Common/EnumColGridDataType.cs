namespace WELVOLIA.Common
{
  /// <summary>
  /// Specifies the enhanced flex grid data types for a flex grid column
  /// </summary>
  public enum EnumColGridDataType
  {
    //
    // Summary:
    //     The column contains no data.
    FLEX_DT_EMPTY = 0,
    //
    // Summary:
    //     The column contains Null values.
    FLEX_DT_NULL = 1,
    //
    // Summary:
    //     The column contains two-byte integer values.
    FLEX_DT_SHORT = 2,
    //
    // Summary:
    //     The column contains four-byte integer values.
    FLEX_DT_LONG = 3,
    //
    // Summary:
    //     The column contains single-precision floating-point values.
    FLEX_DT_SINGLE = 4,
    //
    // Summary:
    //     The column contains double-precision floating-point values.
    FLEX_DT_DOUBLE = 5,
    //
    // Summary:
    //     The column contains a currency value.
    FLEX_DT_CURRENCY = 6,
    //
    // Summary:
    //     The column contains a date.
    FLEX_DT_DATE = 7,
    //
    // Summary:
    //     The column contains a string.
    FLEX_DT_STRING = 8,
    //
    // Summary:
    //     The column contains IDispatch object pointers.
    FLEX_DT_DISPATCH = 9,
    //
    // Summary:
    //     The column contains 32-bit error codes.
    FLEX_DT_ERROR = 10,
    //
    // Summary:
    //     The column contains boolean values.
    FLEX_DT_BOOLEAN = 11,
    //
    // Summary:
    //     The column contains variant values.
    FLEX_DT_VARIANT = 12,
    //
    // Summary:
    //     The column contains IUknown object pointers.
    FLEX_DT_UNKNOWN = 13,
    //
    // Summary:
    //     The column contains decimal values.
    FLEX_DT_DECIMAL = 14,
    //
    // Summary:
    //     The cell contents are eight-byte signed integer values.
    FLEX_DT_LONG8 = 20,
    //     The cell contents are strings stored as AnsiString.
    FLEX_DT_STRINGC = 30,
    //
    // Summary:
    //     The cell contents are strings stored as WideString.
    FLEX_DT_STRINGW = 31,
  }
}
