/*
 * Reads a bank card from magnetic stripe text and formats card numbers for display. TryParse takes
 * the first track, which must start with 'B', and maps its first three fields to number, holder
 * and expiration. DecorateCardNumber regroups the digits of a number using length-specific
 * patterns from GeneralParam, calling UndecorateCardNumber first to strip existing separators.
 */
using System;
using System.Text;

namespace WELVOLIA.Common
{
  public class MagneticStripeBankCard
  {
    #region Private Members

    private String m_stripe = String.Empty;
    private String[] m_tracks = new String[] { };
    private String m_number = String.Empty;
    private String m_holder = String.Empty;
    private String m_expiration = String.Empty;

    #endregion Private Members

    #region Accessors

    public String CardNumber
    {
      get { return m_number; }
    }

    public String HolderName
    {
      get { return m_holder; }
    }

    public String ExpirationYYMM
    {
      get { return m_expiration; }
    }

    public String Stripe
    {
      get { return m_stripe; }
    }

    /// <summary>
    /// Computed on every read from the stored number.
    /// </summary>
    public String DecoratedCardNumber
    {
      get { return DecorateCardNumber(m_number); }
    }

    #endregion Accessors

    #region Public methods

    /// <summary>
    /// Keeps only characters Char.IsDigit accepts; e.g. "4111-1111 1111 1111" gives
    /// "4111111111111111", and null or empty gives an empty string.
    /// </summary>
    public static String UndecorateCardNumber(String CardNumber)
    {
      String _rc;
      String _und;

      try
      {
        if (String.IsNullOrEmpty(CardNumber)) return String.Empty;

        _und = "";
        foreach (Char _ch in CardNumber)
        {
          if (Char.IsDigit(_ch))
          {
            _und += _ch.ToString();
          }
        }

        _rc = _und;
        
        return _rc;
      }
      catch
      {
      }

      return CardNumber;
    } // UndecorateCardNumber

    /// <summary>
    /// Returns the input unchanged, separators included, when no pattern fits or an error occurs.
    /// </summary>
    public static String DecorateCardNumber(String CardNumber)
    {
      String _plain_text;
      String _decorated_text;
      String _plain_text_field;

      String _original_card_number;

      _original_card_number = CardNumber;

      try
      {
        CardNumber = UndecorateCardNumber(CardNumber);
        if (String.IsNullOrEmpty(CardNumber)) return String.Empty;

        Int32 _filed_len;
        String[] _fields;
        String _pattern;
        Int32 _pattern_colon;
        Int32 _pattern_len;

        // Each pattern is length:group sizes. For the 15 digits "378282246310005", "16:..." is
        // skipped by length, and " 15:4-6-5" gives "3782-822463-10005" because TryParse tolerates
        // the leading space.
        foreach (String _pattern1 in GeneralParam.GetString("BankCard", "Formats", "16:4-4-4-4, 15:4-6-5")
                                                  .Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries))
        {
          _pattern = _pattern1;
          _pattern_colon = _pattern.IndexOf(":");
          if (_pattern_colon <= 0) continue;
          if (!Int32.TryParse(_pattern.Substring(0, _pattern_colon), out _pattern_len)) continue;
          if (_pattern_len != CardNumber.Length) continue;
          
          _pattern = _pattern.Substring(_pattern_colon + 1);
          _pattern = _pattern.Trim();
          if (String.IsNullOrEmpty(_pattern)) continue;
          
          _plain_text = CardNumber;
          _decorated_text = "";
          _fields = _pattern.Split(new String[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
          foreach (String _field in _fields)
          {
            if (!Int32.TryParse(_field, out _filed_len))
            {
              continue;
            }

            if (_decorated_text.Length > 0)
            {
              _decorated_text += "-";
            }
            // Groups summing to more than the length make Substring throw; the catch then returns
            // the original input without trying later patterns.
            _decorated_text += (_plain_text.Substring(0, _filed_len));
            _plain_text = _plain_text.Substring(_filed_len);
          }

          // Accepted only when the groups consumed every digit, i.e. the digits plus one separator
          // between each pair of fields. Groups summing to less, or an unparsable group, fail this
          // test and the next pattern is tried.
          if (_decorated_text.Length == CardNumber.Length + _fields.Length - 1)
          {
            return _decorated_text;
          }
        }
      }
      catch
      {
      }

      return _original_card_number;
    } // DecorateCardNumber

    /// <summary>
    /// MSBank is always a new instance, partly filled even when false is returned, and a null
    /// Stripe throws and returns false. E.g. "%B4111111111111111^DOE/JOHN^2512101?" yields number
    /// "4111111111111111", holder "DOE, JOHN" and expiration "2512".
    /// </summary>
    public static Boolean TryParse(String Stripe, out  MagneticStripeBankCard MSBank)
    {
      String _stripe;
      String[] _tracks;
      String _track;
      String[] _fields;
      String _field;

      MSBank = new MagneticStripeBankCard();

      try
      {
        _stripe = Stripe.ToUpper();

        _tracks = MagneticStripe.SplitTracks(_stripe);
        if (_tracks.Length == 0) return false;

        _track = _tracks[0];
        if (_track.Length <= 0) return false;
        // The leading 'B' is the track's format code; any other first character rejects the
        // stripe.
        if (_track[0] != 'B') return false;

        MSBank.m_stripe = _stripe;
        MSBank.m_tracks = _tracks;
        _track = _track.Substring(1);

        _fields = MagneticStripe.SplitFields(_track);
        for (Int32 _ix = 0; _ix < _fields.Length; _ix++)
        {
          _field = _fields[_ix].Trim();
          if (_ix == 0)
          {
            MSBank.m_number = _field;
          }
          else if (_ix == 1)
          {
            // Both '-' and '/' between name parts become ", ".
            _field = _field.Replace("-", ", ");
            _field = _field.Replace("/", ", ");
            MSBank.m_holder = _field;
          }
          else if (_ix == 2)
          {
            // A shorter expiration field leaves ExpirationYYMM empty without failing the parse.
            if (_field.Length >= 4)
            {
              MSBank.m_expiration = _field.Substring(0, 4);
            }
          }
          else
          {
            break;
          }
        }

        // Only the number is required; holder and expiration may be missing.
        if (String.IsNullOrEmpty(MSBank.m_number)) return false;

        return true;
      }
      catch
      {
      }

      return false;
    } // TryParse

    #endregion Public methods

  } // MagneticStripeBankCard
} // WELVOLIA.Common
