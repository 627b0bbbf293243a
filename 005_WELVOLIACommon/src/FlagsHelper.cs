using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Treats an enum as a 32-bit int bit mask.
  /// </summary>
  public static class FlagsHelper
  {
    /// <summary>
    /// Returns True if provided flags Flag enum are set
    /// </summary>
    /// <typeparam name="T">It must be a Flag Enum type</typeparam>
    /// <param name="flags">Flag enum to chek</param>
    /// <param name="flag">Flag to check in Flags</param>
    /// <returns></returns>
    public static Boolean IsSet<T>(T flags, T flag) where T : struct
    {
      // Unboxing to int only works for enums whose underlying type is int; byte- or long-based
      // enums throw InvalidCastException here.
      int flagsValue = (int)(ValueType)flags;
      int flagValue = (int)(ValueType)flag;

      // True when any bit of flag is set, not all of them: 0b0101 with 0b0011 gives true; a zero
      // flag always gives false.
      return (flagsValue & flagValue) != 0;
    }

    /// <summary>
    /// Adds flag to specified Flag enum
    /// </summary>
    /// <typeparam name="T">It must be a Flag enum type</typeparam>
    /// <param name="flags">Flag enum to specify</param>
    /// <param name="flag">Flag to add to Flags</param>
    public static void Set<T>(ref T flags, T flag) where T : struct
    {
      int flagsValue = (int)(ValueType)flags;
      int flagValue = (int)(ValueType)flag;

      flags = (T)(ValueType)(flagsValue | flagValue);
    }

    /// <summary>
    /// Removes flag in specified Flag enum
    /// </summary>
    /// <typeparam name="T">It must be a Flag enum type</typeparam>
    /// <param name="flags">Flag enum to specify</param>
    /// <param name="flag">Flag to remove</param>
    public static void Unset<T>(ref T flags, T flag) where T : struct
    {
      int flagsValue = (int)(ValueType)flags;
      int flagValue = (int)(ValueType)flag;

      // Clears only the bits of flag: 0b0111 & ~0b0010 = 0b0101.
      flags = (T)(ValueType)(flagsValue & (~flagValue));
    }

  }
}
