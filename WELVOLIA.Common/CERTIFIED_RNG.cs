/*
 * Draws uniform random numbers from a cryptographic generator by rejection sampling; Hit caps the
 * range at a configured maximum and succeeds when one draw equals half the range, about one chance
 * in Range.
 */
using System.Security.Cryptography;
using System;

namespace WELVOLIA.Common
{
  public static class CERTIFIED_RNG
  {
    public static Boolean Hit(UInt64 Range)
    {
      try
      {
        if (Range > MAX_RANGE) Range = MAX_RANGE;
        if (GetRandomNumber(Range) == Range / 2) return true;
      }
      catch { }

      return false;
    }

    #region "Members"
    // Secure Random generator to be used on Cashless operations
    static RNGCryptoServiceProvider m_rng_csp = new RNGCryptoServiceProvider();
    static Byte[] m_raw_bytes = new Byte[8];
    static UInt64 MAX_RANGE = GeneralParam.GetUInt64("RNG", "CertifiedRange", 0x80000000);
    const UInt64 RANGE_31_BITS = 0x80000000; //= 2^31
    #endregion

    public static UInt64 GetRandomNumber(UInt64 Range)
    {
      UInt64 _max_random;
      UInt64 _value;

      // Largest multiple of Range that fits in UInt64. Rejecting draws at or above it keeps the
      // remainder uniform. A Range of zero throws here, and Hit turns that into false.
      _max_random = UInt64.MaxValue / Range;
      _max_random = _max_random * Range;    // AdjustedMaxNumber
      lock(m_rng_csp)
      {


      do
      {
        m_rng_csp.GetBytes(m_raw_bytes);
        _value = BitConverter.ToUInt64(m_raw_bytes, 0);

      } while (_value >= _max_random);
      }
      _value = _value % Range;

      return _value;
    }

    public static UInt64 GetRandomNumber(Int64 Range)
    {
      return GetRandomNumber((UInt64)Range);
    }
  }
}
