/*
 * Splits raw magnetic stripe text into tracks and fields using fixed sets of begin, end and
 * field-separator marks; KeyboardMessageFilter and MagneticStripeBankCard build their parsing on
 * SplitTracks and SplitFields.
 */
using System;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  public class MagneticStripe
  {
    static String[] TRACK_BEGIN = { "%", ";", "ñ" };
    static String[] TRACK_END = { "?", "_" };
    static String[] TRACK_FIELD = { "&", "^", "=", "¡" };

    public static Boolean StartsWithTrackBeginMark(String Stripe)
    {
      if (String.IsNullOrEmpty(Stripe))
      {
        return false;
      }
      if (Stripe.Length < 1)
      {
        return false;
      }
      foreach (String _ch in TRACK_BEGIN)
      {
        // Each begin mark is uppercased before comparing, so 'ñ' is matched as 'Ñ'; callers pass
        // uppercased text.
        if (Stripe.Substring(0, 1) == _ch.ToUpper())
        {
          return true;
        }
      }

      return false;
    }

    public static Boolean EndsWithTrackEndMark(String Stripe)
    {
      if (String.IsNullOrEmpty(Stripe))
      {
        return false;
      }
      if (Stripe.Length < 1)
      {
        return false;
      }

      return Array.Exists(TRACK_END, _str => Stripe.Substring(Stripe.Length - 1, 1) == _str);
    }

    public static String[] SplitTracks(String Stripe)
    {
      String[] _rc;

      try
      {
        // E.g. "%B123^X?;456?" splits on '?' into "%B123^X" and ";456", then one leading begin
        // mark is removed from each, giving "B123^X" and "456". Null input throws and yields an
        // empty array.
        _rc = Stripe.Split(TRACK_END, StringSplitOptions.RemoveEmptyEntries);
        for (Int32 _ix = 0; _ix < _rc.Length; _ix++)
        {
          if (StartsWithTrackBeginMark(_rc[_ix]))
          {
            _rc[_ix] = _rc[_ix].Substring(1);
          }
        }

        return _rc;
      }
      catch
      {
        _rc = new String[0];

        return _rc;
      }
    }

    public static String[] SplitFields(String StripeTrack)
    {
      String[] _rc;

      try
      {
        // E.g. "123^DOE/JOHN ^2512" gives "123", "DOE/JOHN" and "2512"; empty fields between
        // adjacent separators are dropped, which shifts later positions.
        _rc = StripeTrack.Split(TRACK_FIELD, StringSplitOptions.RemoveEmptyEntries);
        for (Int32 _ix = 0; _ix < _rc.Length; _ix++)
        {
          _rc[_ix] = _rc[_ix].Trim();
        }

        return _rc;
      }
      catch
      {
        _rc = new String[0];

        return _rc;
      }
    }

  }
}
