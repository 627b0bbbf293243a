using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generic bit helpers for flag enums. Every value is unboxed as int, so T must be an enum whose
  /// underlying type is Int32, or the cast throws InvalidCastException.
  /// </summary>
  public static class FlagsHelper
  {
    /// <summary>
    /// Determines whether the specified flag is set.
    /// </summary>
    /// <typeparam name="T">Flags enumeration</typeparam>
    /// <param name="flags">Value of enumeration</param>
    /// <param name="flag">Flag to test</param>
    /// <returns>True if flag is set</returns>
    public static bool IsSet<T>(T flags, T flag) where T : struct
    {
      int flagsValue = (int)(object)flags;
      int flagValue = (int)(object)flag;

      // This is true if any bit of flag is set, not all of them. A zero flag always gives false.
      return (flagsValue & flagValue) != 0;
    }

    /// <summary>
    /// Sets the specified flag.
    /// </summary>
    /// <typeparam name="T">Flags enumeration</typeparam>
    /// <param name="flags">Value of enumeration</param>
    /// <param name="flag">Flag to set</param>
    public static void Set<T>(ref T flags, T flag) where T : struct
    {
      int flagsValue = (int)(object)flags;
      int flagValue = (int)(object)flag;

      // The result is boxed back as int and unboxed as T, which works only because T's underlying
      // type is Int32.
      flags = (T)(object)(flagsValue | flagValue);
    }

    /// <summary>
    /// Unsets the specified flag.
    /// </summary>
    /// <typeparam name="T">Flags enumeration</typeparam>
    /// <param name="flags">Value of enumeration</param>
    /// <param name="flag">Flag to unset</param>
    public static void Unset<T>(ref T flags, T flag) where T : struct
    {
      int flagsValue = (int)(object)flags;
      int flagValue = (int)(object)flag;

      // For example, flags 0b0111 with flag 0b0010 gives 0b0101.
      flags = (T)(object)(flagsValue & (~flagValue));
    }
  }
}
