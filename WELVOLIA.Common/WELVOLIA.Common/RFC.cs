// RFC: the Mexican tax id (RFC) of a person, as ValidateFormat expects it from the holder's surnames, name
// and birth date: four letters, the birth date (yyMMdd), the two characters of the homoclave and the check digit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WELVOLIA.Common
{
  public static class RFC
  {
    private const String HOMOCLAVE_CHARS = "123456789ABCDEFGHIJKLMNPQRSTUVWXYZ";
    private const String CHECK_DIGIT_CHARS = "0123456789ABCDEFGHIJKLMN&OPQRSTUVWXYZ Ñ";

    // Words left out of the surnames and names before the letters are taken
    private static readonly String[] m_particles = { "DA", "DAS", "DE", "DEL", "DER", "DI", "DIE", "DD", "EL", "LA", "LOS", "LAS",
                                                     "LE", "LES", "MAC", "MC", "VAN", "VON", "Y" };

    // First names passed over when the person has a second one
    private static readonly String[] m_common_names = { "JOSE", "J", "MARIA", "MA", "M" };

    // Four letters that are never given: their last letter becomes X
    private static readonly String[] m_forbidden_words = { "BUEI", "BUEY", "CACA", "CACO", "CAGA", "CAGO", "CAKA", "CAKO", "COGE", "COJA",
                                                           "COJE", "COJI", "COJO", "CULO", "FETO", "GUEY", "JOTO", "KACA", "KACO", "KAGA",
                                                           "KAGO", "KAKA", "KOGE", "KOJO", "KULO", "MAME", "MAMO", "MEAR", "MEAS", "MEON",
                                                           "MION", "MOCO", "MULA", "PEDA", "PEDO", "PENE", "PUTA", "PUTO", "QULO", "RATA",
                                                           "RUIN" };

    /// <summary>
    /// The 13 characters of the RFC of a person
    /// </summary>
    public static String RFC13(String Surname1, String Surname2, String Name, DateTime BirthDate)
    {
      String _rfc;

      _rfc = Letters(Surname1, Surname2, Name) + BirthDate.ToString("yyMMdd", CultureInfo.InvariantCulture);
      _rfc += Homoclave(Surname1, Surname2, Name);

      return _rfc + CheckDigit(_rfc);
    } // RFC13

    //------------------------------------------------------------------------------
    // PURPOSE: The four letters: first letter and first inner vowel of the first surname, first letter of the
    //          second surname and first letter of the name; one surname only, or a first surname of one or two
    //          letters, take two letters of the name.
    //
    private static String Letters(String Surname1, String Surname2, String Name)
    {
      String _surname1;
      String _surname2;
      String _name;
      String _letters;

      _surname1 = Clean(Surname1, true);
      _surname2 = Clean(Surname2, true);
      _name = FirstName(Clean(Name, true));

      if (_name.Length == 0)
      {
        throw new ArgumentException("RFC13: name required");
      }

      if (_surname1.Length == 0)
      {
        _surname1 = _surname2;
        _surname2 = String.Empty;
      }

      if (_surname1.Length == 0)
      {
        throw new ArgumentException("RFC13: surname required");
      }

      if (_surname2.Length == 0)
      {
        _letters = TwoLetters(_surname1) + TwoLetters(_name);
      }
      else if (_surname1.Length <= 2)
      {
        _letters = _surname1.Substring(0, 1) + _surname2.Substring(0, 1) + TwoLetters(_name);
      }
      else
      {
        _letters = _surname1.Substring(0, 1) + FirstInnerVowel(_surname1) + _surname2.Substring(0, 1) + _name.Substring(0, 1);
      }

      _letters = _letters.Replace('Ñ', 'X');

      if (Array.IndexOf(m_forbidden_words, _letters) >= 0)
      {
        _letters = _letters.Substring(0, 3) + "X";
      }

      return _letters;
    } // Letters

    //------------------------------------------------------------------------------
    // PURPOSE: The two homoclave characters from the whole name: each character as two digits, a leading 0,
    //          the sum of each pair of digits by the second digit of the pair; its last three digits, divided
    //          by 34, give the two characters.
    //
    private static String Homoclave(String Surname1, String Surname2, String Name)
    {
      StringBuilder _digits;
      String _full_name;
      Int32 _sum;
      Int32 _idx;

      _full_name = (Clean(Surname1, false) + " " + Clean(Surname2, false) + " " + Clean(Name, false)).Trim();

      _digits = new StringBuilder("0");
      foreach (Char _char in _full_name)
      {
        _digits.Append(HomoclaveValue(_char).ToString("00"));
      }

      _sum = 0;
      for (_idx = 0; _idx < _digits.Length - 1; _idx++)
      {
        _sum += Int32.Parse(_digits.ToString(_idx, 2)) * (_digits[_idx + 1] - '0');
      }

      _sum = _sum % 1000;

      return HOMOCLAVE_CHARS.Substring(_sum / 34, 1) + HOMOCLAVE_CHARS.Substring(_sum % 34, 1);
    } // Homoclave

    private static Int32 HomoclaveValue(Char Char)
    {
      if (Char >= '0' && Char <= '9')
      {
        return Char - '0';
      }
      if (Char == '&')
      {
        return 10;
      }
      if (Char >= 'A' && Char <= 'I')
      {
        return 11 + (Char - 'A');
      }
      if (Char >= 'J' && Char <= 'R')
      {
        return 21 + (Char - 'J');
      }
      if (Char >= 'S' && Char <= 'Z')
      {
        return 32 + (Char - 'S');
      }
      if (Char == 'Ñ')
      {
        return 40;
      }

      return 0;
    } // HomoclaveValue

    //------------------------------------------------------------------------------
    // PURPOSE: The check digit of the first 12 characters: each one's value by its weight (13 down to 2),
    //          modulo 11; 0 stays 0, otherwise 11 less the remainder, 10 written as A.
    //
    private static String CheckDigit(String Rfc12)
    {
      Int32 _sum;
      Int32 _idx;
      Int32 _value;
      Int32 _remainder;

      _sum = 0;
      for (_idx = 0; _idx < Rfc12.Length; _idx++)
      {
        _value = CHECK_DIGIT_CHARS.IndexOf(Rfc12[_idx]);
        _sum += Math.Max(0, _value) * (13 - _idx);
      }

      _remainder = _sum % 11;
      if (_remainder == 0)
      {
        return "0";
      }

      return (11 - _remainder) == 10 ? "A" : (11 - _remainder).ToString();
    } // CheckDigit

    //------------------------------------------------------------------------------
    // PURPOSE: Upper case letters without accents, dots or other signs; with DropParticles, the particles
    //          (DE, LA, DEL, ...) left out.
    //
    private static String Clean(String Value, Boolean DropParticles)
    {
      StringBuilder _sb;
      List<String> _words;
      String _upper;

      if (String.IsNullOrEmpty(Value))
      {
        return String.Empty;
      }

      _upper = Value.Trim().ToUpperInvariant();
      _sb = new StringBuilder();
      foreach (Char _char in _upper)
      {
        switch (_char)
        {
          case 'Á': case 'À': case 'Ä': case 'Â': _sb.Append('A'); break;
          case 'É': case 'È': case 'Ë': case 'Ê': _sb.Append('E'); break;
          case 'Í': case 'Ì': case 'Ï': case 'Î': _sb.Append('I'); break;
          case 'Ó': case 'Ò': case 'Ö': case 'Ô': _sb.Append('O'); break;
          case 'Ú': case 'Ù': case 'Ü': case 'Û': _sb.Append('U'); break;
          default:
            if ((_char >= 'A' && _char <= 'Z') || (_char >= '0' && _char <= '9') || _char == 'Ñ' || _char == '&' || _char == ' ')
            {
              _sb.Append(_char);
            }
            break;
        }
      }

      _words = new List<String>(_sb.ToString().Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
      if (DropParticles)
      {
        _words.RemoveAll(_word => Array.IndexOf(m_particles, _word) >= 0);
      }

      return String.Join(" ", _words.ToArray());
    } // Clean

    // The name the letters are taken from: the second one when the first is JOSE or MARIA (or their short forms)
    private static String FirstName(String Name)
    {
      String[] _names;

      _names = Name.Split(' ');
      if (_names.Length > 1 && Array.IndexOf(m_common_names, _names[0]) >= 0)
      {
        return _names[1];
      }

      return _names[0];
    } // FirstName

    private static String FirstWord(String Value)
    {
      Int32 _space;

      _space = Value.IndexOf(' ');

      return _space < 0 ? Value : Value.Substring(0, _space);
    } // FirstWord

    private static String TwoLetters(String Value)
    {
      String _word;

      _word = FirstWord(Value);

      return _word.Length >= 2 ? _word.Substring(0, 2) : (_word + "X").Substring(0, 2);
    } // TwoLetters

    private static String FirstInnerVowel(String Value)
    {
      String _word;
      Int32 _idx;

      _word = FirstWord(Value);
      for (_idx = 1; _idx < _word.Length; _idx++)
      {
        if ("AEIOU".IndexOf(_word[_idx]) >= 0)
        {
          return _word.Substring(_idx, 1);
        }
      }

      return "X";
    } // FirstInnerVowel
  } // RFC
}
