//------------------------------------------------------------------------------
// 
//   MODULE NAME: ValidateFormat.cs
// 
//   DESCRIPTION: Different checks for field format.
// 
//------------------------------------------------------------------------------

using System;
using System.Text.RegularExpressions;
using System.Net.Mail;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Utilities;
using CardReader_Interface;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Stateless static checks for text fields and identity documents; the RFC and CURP checks read
  /// the Cashier/CheckHolderId general parameter on each call to decide how strict to be (0 off, 1
  /// birth-date check, 2 full comparison).
  /// </summary>
  public class ValidateFormat
  {
    /// <summary>
    /// Same 150-year span that IsValidDate and IsValidDate_MaxToday subtract from today as a
    /// literal.
    /// </summary>
    public const Int32 YEAR_MAX_INTERVAL_ALLOWED = 150; 
    
    public const Int32 MINIMUM_MARRIAGE_AGE      = 13; // 13 years

    /// <summary>
    /// Unanchored pattern; WrongRFC uses it by removing every match and checking whether anything
    /// is left over.
    /// </summary>
    public const String RFC_REGEX      = "[A-Z,Ñ,&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9]?[A-Z,0-9]?[0-9,A-Z]?";
    /// <summary>
    /// MIN_LENGHT_RFC also serves as the length of the prefix that the RFC and CURP must share, and
    /// as the CURP position of the gender letter.
    /// </summary>
    public const Int32 MIN_LENGHT_RFC  = 10;
    public const Int32 MAX_LENGHT_RFC  = 13;

    /// <summary>
    /// Eight digits followed by one check letter.
    /// </summary>
    public const Int32 LENGHT_DNI = 9;

    /// <summary>
    /// Generic values that IsGenericRFC matches exactly; CheckHolderIds treats them as holders who
    /// need no CURP.
    /// </summary>
    public const String RFC_GENERIC_01            = "XAXX010101000";
    public const String RFC_GENERIC_02            = "XEXX010101000";
    public const String CURP_GENERIC_MALE_FOREIGNER   = "XEXX010101HNEXXXA4";
    public const String CURP_GENERIC_FEMALE_FOREIGNER = "XEXX010101MNEXXXA8";

    /// <summary>
    /// Counts characters for which Char.IsDigit is true; PhoneNumber requires at least 4.
    /// </summary>
    private static Int32 CountNumericDigits(String Value)
    {
      Int32 num_digits;

      num_digits = 0;
      foreach (Char c in Value)
      {
        if (Char.IsDigit(c))
        {
          num_digits += 1;
        }
      }

      return num_digits;
    }

    /// <summary>
    /// Returns true as soon as one character fails CheckPhoneNumber, so true means the value is
    /// rejected.
    /// </summary>
    private static Boolean ContainsNoPhoneChars(String Value)
    {
      foreach (Char c in Value)
      {
        if (!CheckPhoneNumber(c))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Enforces three rules in turn: no empty pair "()", the running depth never drops below zero,
    /// and every '(' is closed by the end.
    /// </summary>
    private static Boolean IsParenthesesOK(String Value)
    {
      Int32 num_parenthesis;

      if (Value.IndexOf("()", 0) > -1)
      {
        return false;
      }

      num_parenthesis = 0;
      foreach (Char c in Value)
      {
        if (c == '(')
        {
          num_parenthesis++;
        }
        if (c == ')')
        {
          num_parenthesis--;
        }

        // A ')' before its '(' makes the depth negative, so ")(" fails here even though it is
        // balanced overall.
        if (num_parenthesis < 0)
        {
          return false;
        }
      }

      if (num_parenthesis > 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Empty input returns true because the loop never runs.
    /// </summary>
    private static Boolean CheckText(String Value, Boolean NumbersAllowed)
    {
      foreach (Char c in Value)
      {
        if (!CheckCharacter(c, NumbersAllowed))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Check if DNI has valid format
    ///   - 8 characters with numeric values and 1 character with letter 
    ///   - Last character is corresponding value by calculate Dni module 23  
    /// </summary>
    /// <param name="Dni"></param>
    /// <returns></returns>
    private static Boolean IsValidFormatDNI(String Dni)
    {
      String _valid_letters;
      Int32 _mod;
      Int32 _numero;

      // Length 9 is checked first, so Substring(0, 8) and Dni[8] cannot go out of range.
      if (Dni.Length != LENGHT_DNI)
      {
        return false;
      }

      var _numero_char = Dni.Substring(0, 8);
      var _letra_char  = Dni[8];

      // TryParse also rejects non-digit characters in the first eight positions; a negative result
      // is refused because the modulo would give a negative index.
      if (!Int32.TryParse(_numero_char, out _numero) || _numero < 0)
      {
        return false;
      }

      _valid_letters = "TRWAGMYFPDXBNJZSQVHLCKE";
      // The remainder 0 to 22 indexes the 23-letter table. Example: 12345678 % 23 = 14, so the
      // ninth character must equal the table letter at index 14.
      _mod           = _numero % 23;

      return (_letra_char == _valid_letters[_mod]);
    }

    /// <summary>
    /// Accepts one letter X, Y or Z, seven digits and a check letter, and compares the check letter
    /// with LetraNIE's result. The pattern uses word boundaries instead of anchors, so it can also
    /// match a token inside a longer string.
    /// </summary>
    private static bool ValidarNIE(string nie)
    {
      Regex reg = new Regex(@"\b([XYZ])(\d{7})([A-Z]{1})\b", RegexOptions.IgnoreCase);
      Match match = reg.Match(nie);

      if (match.Success)
      {
        // Group 2 is exactly seven digits, so Convert.ToInt32 cannot overflow here.
        int temp_num = Convert.ToInt32(match.Groups[2].Value);
        char letraCalculada = LetraNIE(Convert.ToChar(match.Groups[1].Value),temp_num);
        char letraProvisto = Convert.ToChar(match.Groups[3].Value);

        Console.WriteLine("NIE correcto");
        return letraCalculada == letraProvisto;
      }
      else
      {
        Console.WriteLine("NIE incorrecto");
        return false;
      }

    }
    /// <summary>
    /// Turns the leading letter into a prefix of 0, 1 or 2 before the eight-digit number, then uses
    /// the same mod 23 table as IsValidFormatDNI; any other letter gives '\0'.
    /// </summary>
    private static char LetraNIE(char letra, int n)
    {
      switch (letra)
      {
        case 'X':
          return "TRWAGMYFPDXBNJZSQVHLCKE"[n % 23];

        case 'Y':
          // Example: Y1234567 is scored as 11234567 % 23.
          return "TRWAGMYFPDXBNJZSQVHLCKE"[(10000000 + n) % 23];

        case 'Z':
          return "TRWAGMYFPDXBNJZSQVHLCKE"[(20000000 + n) % 23];
      }
      return '\0';
    }
    /// <summary>
    /// Checks a nine-character code: a leading letter, seven digits and a control character that
    /// must match a checksum over the seven digits.
    /// </summary>
    public static bool ValidarCIF(string cif)
    {
      if (string.IsNullOrEmpty(cif))
      {
        return false;
      }

      // The regex runs on the raw input, so padded or lowercase values are rejected here, before
      // the Trim and ToUpper below are reached.
      Regex reg = new Regex(@"^([ABCDEFGHJKLMNPQRSUVW])(\d{7})([0-9A-J])$");
      Match match = reg.Match(cif);

      if (!match.Success)
      {
        return false;
      }

      cif = cif.Trim().ToUpper();

      if (cif.Length != 9)
      {
          return false;
      }
  
      string letter = cif.Substring(0, 1);
      // K, L and M pass the regex above but are rejected by this shorter letter list.
      if ("ABCDEFGHJNPQRSUVW".IndexOf(letter) == -1)
      {
          return false;
      }
  
      try
      {
          int sumaImpares = 0;
          int sumaPares = 0;
          // Takes the seven digits between the leading letter and the control character.
          string cifSinLetra = cif.Substring(0, 8).Substring(1, 7);
          // j takes 0, 2, 4 and 6. Digits at odd positions 1, 3 and 5 are added as they are;
          // digits at even positions are doubled and their two decimal digits summed.
          for (int j = 0; j <= cifSinLetra.Length - 1; j += 2)
          {
              if (j < 6)
              {
                  sumaImpares += System.Convert.ToInt32(cifSinLetra[j + 1].ToString());
              }              
              // Example: 7 doubles to 14, which adds 1 + 4 = 5.
              int suma = 2 * System.Convert.ToInt32(cifSinLetra[j].ToString());
              sumaPares += suma % 10 + suma / 10;
          }
          int total = sumaImpares + sumaPares;
  
          // The outer % 10 maps a total that ends in 0 to a control of 0 instead of 10.
          total = (10 - (total % 10)) % 10;
  
          string controlLetra = string.Empty;
  
          // For these leading letters the control is a letter indexed by the checksum; for the
          // others it is the digit itself. Example with digits 1234567: 2+4+6 = 12, doubled parts
          // 2+6+1+5 = 14, total 26, control (10-6)%10 = 4, so "A12345674" passes and an N prefix
          // needs the letter at index 4.
          if(letter == "N" || letter == "P" || letter == "Q" || letter == "R" || letter == "S" || letter == "W")
          {
              controlLetra = "JABCDEFGHI"[total].ToString();
          }
          else
          {
              controlLetra = total.ToString();
          }
  
          return controlLetra.Equals(cif.Substring(8, 1));
      }
      catch
      {
          // Reached only if a conversion throws; the regex already guarantees digits, so this is a
          // fallback.
          return false;
      }
    }

    /// <summary>
    /// Check if date is valid in the range:
    ///   - 150 Years from today
    ///   - 1 Year to today
    /// </summary>
    /// <param name="DateToValidate"></param>
    /// <returns></returns>
    public static Boolean IsValidDate(DateTime DateToValidate)
    {
      DateTime _today;
      DateTime _valid_date_min;
      DateTime _valid_date_max;

      _today = WGDB.Now;
      // Drops the time of day so the bounds fall on midnight.
      _today = new DateTime(_today.Year, _today.Month, _today.Day);

      // The lower bound is inclusive and the upper bound is compared with its time of day, so a
      // date one year ahead at midnight passes but the same day with a later time fails.
      _valid_date_min = _today.AddYears(-150); 
      _valid_date_max = _today.AddYears(1);

      // Separated IF condition for a clear reading.
      if (DateToValidate < _valid_date_min || DateToValidate > _valid_date_max)
      {
        return false;
      }

      return true;
    } // IsValidDate

    /// <summary>
    /// Same 150-year lower bound as IsValidDate, but the upper bound is today at midnight, so a
    /// value later on today with a time of day is rejected.
    /// </summary>
    public static Boolean IsValidDate_MaxToday(DateTime DateToValidate)
    {
      DateTime _today;
      DateTime _valid_date_min;
      DateTime _valid_date_max;

      _today = WGDB.Now;
      _today = new DateTime(_today.Year, _today.Month, _today.Day);

      _valid_date_min = _today.AddYears(-150); 
      _valid_date_max = _today;

      // Separated IF condition for a clear reading.
      if (DateToValidate < _valid_date_min || DateToValidate > _valid_date_max)
      {
        return false;
      }

      return true;
    } // IsValidDateMaxToday

    /// <summary>
    /// Exact, case-sensitive comparison with the two generic constants; a value with surrounding
    /// spaces does not match.
    /// </summary>
    public static Boolean IsGenericRFC(String RFC)
    {
      if (RFC == ValidateFormat.RFC_GENERIC_01 || RFC == ValidateFormat.RFC_GENERIC_02)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Empty input returns true; each character must pass CheckProviderCharacter with digits
    /// allowed.
    /// </summary>
    public static Boolean CheckProviderName (String Value)
    {
      foreach (Char c in Value)
      {
        if (!CheckProviderCharacter(c, true))
        {
          return false;
        }
      }

      return true;
    }
    // PURPOSE: Is raw number?
    //
    //  PARAMS:
    //      - INPUT:
    //          - Value
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      True / False
    //
    public static Boolean RawNumber(String Value)
    {
      // Empty input returns true, and only Char.IsDigit characters are accepted, so signs and
      // separators fail.
      foreach (Char c in Value)
      {
        if (!Char.IsDigit(c))
        {
          return false;
        }
      }

      return true;
    }

    // PURPOSE: Check the valid format through the characters allowed in the phone, as well as its format. 
    //          It has been performed a validation flag coming from a filter search.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Value
    //          - IsFilterSearch
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      True / False
    //
    public static Boolean PhoneNumber(String Value, Boolean IsFilterSearch)
    {
      // Checks run cheapest first; a filter search stops after the character, '+' and "--" checks
      // so partial numbers can be searched.
      Int32 pos;

      // Contains Only Numbers, '(' , ')' , ' ' , '-' , '+'
      if (Value.Trim() == "")
      {
        // Blank input counts as valid, which lets an optional phone field stay empty.
        return true;
      }

      if (ContainsNoPhoneChars(Value))
      {
        return false;
      }

      // + Only as first digit
      pos = Value.IndexOf("+", 0);
      // Any '+' found after position 0 fails, so "+34" passes and "34+1" does not.
      while (pos > -1)
      {
        if (pos > 0)
        {
          return false;
        }

        pos = Value.IndexOf("+", pos + 1);
      }

      // no '--'
      pos = Value.IndexOf("--");
      // A double dash fails in both modes; a single dash is checked in detail only in full mode,
      // below.
      if (pos > -1)
      {
        return false;
      }

      if (IsFilterSearch)
      {
        return true;
      }

     // At least 4 numbers
      if (CountNumericDigits(Value) < 4)
      {
        // Example: "12-3" has three digits and fails here.
        return false;
      }

      // Parentheses correct
      if (!IsParenthesesOK(Value))
      {
        return false;
      }

      // Must have digits before and after '-'
      pos = Value.IndexOf("-", 0);
      // Each dash needs a digit on both sides, so "555-1234" passes while "555 - 1234" and "-555"
      // fail.
      while (pos > -1)
      {
        if (pos == 0) // '-' First digit
        {
          return false;
        }

        if (pos == Value.Length - 1) // '-' Last digit
        {
          return false;
        }

        // The first and last positions were excluded just above, so pos - 1 and pos + 1 are in
        // range here.
        if (!Char.IsDigit(Value[pos - 1]) || !Char.IsDigit(Value[pos + 1])) //'-' not  between digits
        {
          return false;
        }

        pos = Value.IndexOf("-", pos + 1);
      }

      return true;
    }
    // PURPOSE: Check the Format for the mail
    //
    // RETURNS:
    //      True / False
    //
    public static Boolean Email(String Value, Boolean IsFilterSearch)
    {
      // [Exp.RFC]   --> { ([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?) }
      // ([\w-\.]+)  --> { ^[\w-\.]+`}
      // (\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))`  OR (([\w-]+\.)+))` --> { @(\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))` }
      // ([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$ --> { \.([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$ }  
      return Regex.IsMatch(Value, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
    }

    // PURPOSE: Check the Format for the Track data correct
    //
    // RETURNS:
    //      True / False
    public static Boolean TrackData (string Value)
    {
      // Parses the value as external track data and returns that object's IsCorrectTrackData flag.
      return ((CardTrackData)new ExternalTrackData(Value)).IsCorrectTrackData;
    }

    // PURPOSE: Check Character for the name with not numbers. 
    //  
    // RETURNS:
    //      True / False
    //
    public static Boolean TextWithoutNumbers(String Value)
    {

      // Check character
      if (!CheckText(Value, false))
      {
        // Letters and the punctuation allowed by CheckCharacter pass; any digit fails because
        // numbers are disallowed.
        return false;
      }

      return true;
    }

    // PURPOSE: Check Character for the name with numbers. 
    //  
    // RETURNS:
    //      True / False
    //
    public static Boolean TextWithNumbers(String Value)
    {

      // Check character
      if (!CheckText(Value, true))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Two stages: a permissive local@domain regex, then the MailAddress constructor, whose
    /// FormatException is caught and turned into false.
    /// </summary>
    public static Boolean Email(String Value)
    {
      try
      {
        if ( string.IsNullOrEmpty(Value) ) 
        {
          return false;
        }

        // The domain part only needs one or more letters, digits, '_', '-' or '.', so a host
        // without a dot passes this stage.
        Regex regex = new Regex(@"^([a-z0-9_\-\.]+)@([a-z0-9_\-\.]+)$", RegexOptions.IgnoreCase);  

        if ( !regex.IsMatch(Value) )
        {
          return false;
        }
        
        // The parsed address is discarded; only whether the constructor throws matters.
        MailAddress m = new MailAddress(Value);
      }
      catch (Exception)
      {
        return false;
      }


      return true;
    } // Email

    // PURPOSE: Check the Format for the Twitter Account
    //
    // RETURNS:
    //      True / False
    //
    public static Boolean Twitter(String Value)
    {
      Regex regex;

      // An optional leading '@' followed by 1 to 15 word characters, so "@user_1" passes and a
      // 16-character name fails.
      regex = new Regex(@"^@?(\w){1,15}$", RegexOptions.IgnoreCase);

      try
      {
        // The reserved words are matched anywhere in the value, ignoring case, so "MyAdminX" is
        // rejected.
        if (string.IsNullOrEmpty(Value) || 
            Value.ToUpperInvariant().Contains("TWITTER") || 
            Value.ToUpperInvariant().Contains("ADMIN"))
        {
          return false;
        }

        return regex.IsMatch(Value);
      }
      catch (Exception)
      {
        return false;
      }
    } // Twitter

    // PURPOSE: Check the valid format through the characters allowed in the field. 
    //          It has been performed a validation flag for numbers. 
    //
    //  PARAMS:
    //      - INPUT:
    //              - Character
    //              - NumbersAllowed
    //
    //      - OUTPUT:
    //              - none
    //
    // RETURNS:
    //      - True or False.
    //
    public static Boolean CheckCharacter(Char Character, Boolean NumbersAllowed)
    {
      // Letters, backspace, space, the two ordinal indicators and , . - ' & always pass; backspace
      // is included so a key-press character can be checked directly.
      if (!Char.IsLetter(Character)
          && Character != '\b'  // Back space     8
          && Character != ' '   // Space
          && Character != 0x00AA   // Spanish a
          && Character != 0x00BA   // Spanish o
          && Character != ','
          && Character != '.'
          && Character != '-'
          && Character != '\''
          && Character != '&'
          )
      {
        // Only Letters
        if (!NumbersAllowed)
        {
          // Reached only for characters outside the always-allowed set.
          return false;
        }

        // Including Numbers
        if (!Char.IsDigit(Character)
            && Character != '('
            && Character != ')'
            && Character != '/'
            && Character != '#'
            )
        {
          return false;
        }
      }

      // Correct Character.
      return true;
    } // CheckCharacter

    /// <summary>
    /// Has its own always-allowed set, including '_', '#', '/', parentheses and '+', but not ',' or
    /// '&amp;'; with numbers allowed only digits are added.
    /// </summary>
    public static Boolean CheckProviderCharacter(Char Character, Boolean NumbersAllowed)
    {
      if (!Char.IsLetter(Character)
          && Character != '\b'  // Back space     8
          && Character != ' '   // Space
          && Character != '\''
          && Character != '-'
          && Character != '_'
          && Character != '#'
          && Character != '.'
          && Character != '/'
          && Character != '('
          && Character != ')'
          && Character != '+')
      {
        // Only Letters
        if (!NumbersAllowed)
        {
          return false;
        }

        // Including Numbers
        if (!Char.IsDigit(Character))
        {
          return false;
        }
      }

      // Correct Character.
      return true;
    } // CheckProviderCharacter

    // PURPOSE: Check the valid format through the characters allowed in the Phone field. 
    //
    //  PARAMS:
    //      - INPUT:
    //              - Character
    //
    // RETURNS:
    //      - True or False.
    //
    public static Boolean CheckPhoneNumber(Char Character)
    {
      // Backspace is accepted so the check also works on raw key-press characters.
      if (!Char.IsDigit(Character)
          && Character != '+'
          && Character != '-'
          && Character != '('
          && Character != ')'
          && Character != ' '
          && Character != '\b')
      {
        return false;
      }

      return true;
    } // CheckPhoneNumber

    /// <summary>
    /// Rejects any Char.IsWhiteSpace character, including tabs and line breaks, not only the space.
    /// </summary>
    public static Boolean CheckEmail(Char Character)
    {
      // Only Character without blank spaces
      if (Char.IsWhiteSpace(Character))
      {
        return false;
      }

      return true;
    } // CheckEmail

    // PURPOSE: Check String is alphanumeric only
    //
    // RETURNS:
    //      True / False
    //
    //
    public static Boolean AlphaNumeric(String Value)
    {
      // Char.IsLetterOrDigit accepts letters and digits from any script; empty input returns true.
      foreach (Char c in Value)
      {
        if (!Char.IsLetterOrDigit(c))
        {
          return false;
        }
      }

      return true;
    }

    // PURPOSE: Check String is alpha only
    //
    // RETURNS:
    //      True / False
    //
    //
    public static Boolean Alpha(String Value)
    {
      // Empty input returns true.
      foreach (Char c in Value)
      {
        if (!Char.IsLetter(c))
        {
          return false;
        }
      }

      return true;
    }

    // PURPOSE: Check the Holder Name with RFC.
    //
    //  PARAMS:
    //      - INPUT:
    //              - Value
    //              - Holder.Name01
    //              - Holder.Name02
    //              - Holder.Name03
    //              - Birthdate
    //
    //      - OUTPUT:
    //              - none
    //
    // RETURNS:
    //      - True or False.
    //
    public static Boolean CheckRFC(String RFC, String Surname1, String Surname2, String Name, DateTime BirthDate)
    {
      Int32 _holder_id_check;
      String _expected_rfc;
      String _formatted_date;

      // Example: a birth date of 7 March 1985 gives "850307".
      _formatted_date = BirthDate.ToString("yyMMdd");
      
      try
      {
        // Default 1; negative values become 0 and values above 2 become 2, so 0 skips both cases
        // and returns true.
        _holder_id_check = GeneralParam.GetInt32("Cashier", "CheckHolderId", 1);
        _holder_id_check = Math.Max(0, _holder_id_check);

        switch (Math.Min(2, _holder_id_check))
        {
          case 1:
            // Mode 1: the RFC must have at least 13 characters, and characters 4 to 9 must equal
            // the birth date.
            if (RFC.Length < 13 || RFC.Substring(4, 6) != _formatted_date)
            {
              return false;
            }
            break;

          case 2:
            try
            {
              // Mode 2: the RFC built from the names and birth date; if building it throws, the
              // expected value becomes empty.
              _expected_rfc = WELVOLIA.Common.RFC.RFC13(Surname1, Surname2, Name, BirthDate);
            }
            catch
            {
              _expected_rfc = String.Empty;
            }

            // Only the first 10 characters are compared. With an empty expected RFC, Substring
            // throws, and the outer catch lets the method return true.
            if (RFC.Length < 13 || RFC.Substring(0, MIN_LENGHT_RFC) != _expected_rfc.Substring(0, MIN_LENGHT_RFC))
            {
              return false;
            }
            break;
        }
      }
      catch (Exception _ex)
      {
        // Any exception is logged and the method still returns true.
        Log.Exception(_ex);
      }

      return true;
    } // CheckRFC

    /// <summary>
    /// Compares the first 10 characters of CURP and RFC; mode 2 also requires the character at
    /// index 10 to be "H" for male or "M" for female, and other gender values skip that check.
    /// </summary>
    public static Boolean CheckCURP(String CURP, String RFC, Int32 Gender)
    {
      Int32 _holder_id_check;

      // Unlike CheckRFC there is no try/catch here, so a null CURP or RFC throws to the caller.
      _holder_id_check = GeneralParam.GetInt32("Cashier", "CheckHolderId", 1);
      _holder_id_check = Math.Max(0, _holder_id_check);
      _holder_id_check = Math.Min(2, _holder_id_check);

      if (_holder_id_check == 2)
      {
        // The short-circuit order matters: length checks come first, so the Substring calls cannot
        // go out of range.
        if (CURP.Length < 16
            || RFC.Length < MIN_LENGHT_RFC
            || RFC.Substring(0, MIN_LENGHT_RFC) != CURP.Substring(0, MIN_LENGHT_RFC)
            || (Gender == (Int32)GENDER.MALE && CURP.Substring(MIN_LENGHT_RFC, 1) != "H")
            || (Gender == (Int32)GENDER.FEMALE && CURP.Substring(MIN_LENGHT_RFC, 1) != "M"))
        {
          return false;
        }
      }
      else if (_holder_id_check == 1)
      {
        // Mode 1 checks only the shared prefix; mode 0 falls through to true.
        if (CURP.Length < 16
            || RFC.Length < MIN_LENGHT_RFC
            || RFC.Substring(0, MIN_LENGHT_RFC) != CURP.Substring(0, MIN_LENGHT_RFC))
        {
          return false;
        }
      }
      
      return true;
    } // CheckCURP

    /// <summary>
    /// Returns whether the holder's RFC and CURP are consistent; on failure WhichOneIsWrong names
    /// the faulty id and ExpectedID holds a hint, either the full expected RFC or a mask with '-'
    /// where no character is checked.
    /// </summary>
    public static Boolean CheckHolderIds (String Name01, String Name02, String Name03, String RFC, String CURP,
                                          DateTime BirthDate, GENDER Gender,  Boolean RFCCheckRequired,
                                          out ACCOUNT_HOLDER_ID_TYPE WhichOneIsWrong , out string ExpectedID)
    {
      String _formatted_date;
      String _trimmed_rfc;
      String _trimmed_curp;
      Int32 _holder_id_check;

      // Out parameters are set first, so callers get defined values even if an exception is caught
      // below.
      WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.NONE;
      ExpectedID = "";

      try
      {
        // Reads CheckHolderId with 0 and 2 passed as bounds, where the other methods clamp with
        // Math.Max and Math.Min.
        _holder_id_check = GeneralParam.GetInt32("Cashier", "CheckHolderId", 1, 0, 2);

        // The generic RFC is handled before the mode, so it applies even when checking is off
        // (mode 0).
        if (ValidateFormat.IsGenericRFC(RFC))
        {

          WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.NONE;
          ExpectedID = "";

          //The curp NOT required for foreign holders
          if (CURP.Trim() == "")
          {
            // A generic RFC passes only with a blank CURP; any CURP is reported as wrong with no
            // expected value.
            return true;
          } 

          WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.CURP;
          ExpectedID = "";

          return false;
        }
        
        if (_holder_id_check == 0)
        {
          WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.NONE;
          ExpectedID = "";

          return true;
        }

        // A null RFC or CURP throws here, and the catch below turns that into false.
        _trimmed_rfc = RFC.Trim();

        // When the RFC is optional and blank, the computed RFC takes its place, so the mode 2
        // comparison below passes trivially.
        if (_trimmed_rfc == string.Empty && !RFCCheckRequired)
        {
          _trimmed_rfc = ValidateFormat.ExpectedRFC(Name01, Name02, Name03, BirthDate);
        }

        _trimmed_curp = CURP.Trim();

        if (_holder_id_check == 1)
        {
          _formatted_date = BirthDate.ToString("yyMMdd");
          // Example: born 7 March 1985 gives "----850307----", showing that only the date part is
          // checked.
          ExpectedID = "----" + _formatted_date + "----";
        }

        if (_holder_id_check == 2)
        {
          ExpectedID = ValidateFormat.ExpectedRFC(Name01, Name02, Name03, BirthDate);
        }

        // Mode 2 requires the whole trimmed RFC to equal the computed one, not just a prefix.
        if (_holder_id_check == 2 && _trimmed_rfc != ExpectedID)
        {
          WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.RFC;

          return false;
        }

        if (_holder_id_check == 1)
        {
          // The length is checked before Substring(4, 6), which needs at least 10 characters.
          if (_trimmed_rfc.Length < 13)
          {
            WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.RFC;

            return false;
          }

          _formatted_date = BirthDate.ToString("yyMMdd");
          if (_trimmed_rfc.Substring(4, 6) != _formatted_date)
          {
            WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.RFC;

            return false;
          }
        }
        // A blank CURP is accepted; a given CURP must be at least 16 characters, share the first
        // 10 characters of the RFC and carry the gender letter at index 10.
        if (_trimmed_curp != "")
        {
          // The hint becomes the 10-character RFC prefix plus "----"; an RFC shorter than 10
          // characters throws here and ends in false.
          ExpectedID = _trimmed_rfc.Substring(0, MIN_LENGHT_RFC) + "----";
          if (_trimmed_curp.Length < 16)
          {
            WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.CURP;

            return false;
          }

          if (_trimmed_rfc.Substring(0, MIN_LENGHT_RFC) != _trimmed_curp.Substring(0, MIN_LENGHT_RFC))
          {
            WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.CURP;

            return false;
          }

          // Only MALE and FEMALE are checked; any other gender skips the letter check.
          if ((Gender == GENDER.MALE && _trimmed_curp.Substring(MIN_LENGHT_RFC, 1) != "H")
            || (Gender == GENDER.FEMALE && _trimmed_curp.Substring(MIN_LENGHT_RFC, 1) != "M"))
          {
            WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.CURP;

            return false;
          }
        }

        WhichOneIsWrong = ACCOUNT_HOLDER_ID_TYPE.NONE;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after an exception was logged, so a failure while checking counts as invalid.
      return false;

    } // CheckHolderIds

    // PURPOSE: Check if the RFC has a wrong format
    //
    //  PARAMS:
    //      - INPUT:
    //              - String
    //
    //      - OUTPUT:
    //              - none
    //
    // RETURNS:
    //      - True: Wrong RFC
    //      - False: Valid RFC or RFC check disabled
    //
    public static Boolean WrongRFC(String Value)
    {
      // Returns true when the value is wrong; outside mode 2 every value counts as right.
      Regex r;
      Boolean _match_rfc;
      Int32 _holder_id_check;

      // Same clamping to 0..2 as CheckRFC.
      _holder_id_check = GeneralParam.GetInt32("Cashier", "CheckHolderId", 1);
      _holder_id_check = Math.Max(0, _holder_id_check);
      _holder_id_check = Math.Min(2, _holder_id_check);

      if (_holder_id_check == 2)
      {
        r = new Regex(RFC_REGEX);
        // Starts as wrong and is cleared only when the length is 10 to 13 and the pattern matches.
        _match_rfc = true;

        if (Value.Length <= 13 && Value.Length >= MIN_LENGHT_RFC)
        {
          if (r.IsMatch(Value))
          {
            // Because the pattern is unanchored, the value is valid only if removing every match
            // leaves nothing but whitespace; text before or after the match keeps it wrong.
            _match_rfc = !String.IsNullOrEmpty(r.Replace(Value, "").Trim());
          }
        }
      }
      else
      {
        _match_rfc = false;
      }

      return _match_rfc;
    } // WrongRFC

    /// <summary>
    /// Returns the RFC built from the two surnames, name and birth date, or an empty string if
    /// building it throws.
    /// </summary>
    public static String ExpectedRFC(String Paterno, String Materno, String Nombre, DateTime Nacimiento)
    {
      Int32 _holder_id_check;
      String _expected_rfc;

      _expected_rfc = "";

      try
      {
        _holder_id_check = GeneralParam.GetInt32("Cashier", "CheckHolderId", 1);
        _holder_id_check = Math.Max(0, _holder_id_check);
        _holder_id_check = Math.Min(2, _holder_id_check);

        // The mode read just above does not change which RFC is built.
        _expected_rfc = WELVOLIA.Common.RFC.RFC13(Paterno, Materno, Nombre, Nacimiento);
      }
      catch
      {
        _expected_rfc = "";
      }

      return _expected_rfc;

    }

    /// <summary>
    /// Scans character by character, tracking the position, whether the separator was seen and how
    /// many digits follow it; empty input returns true.
    /// </summary>
    public static Boolean Number(String Value, String DecimalSeparator, Int32 NumDecimals, Boolean AreNegativesAllowed)
    {
      Int32 _pos;
      Int32 _num_decimals;
      Boolean _decimal_separator_found;

      _pos = 0;
      _num_decimals = 0;
      _decimal_separator_found = false;

      foreach (Char _c in Value)
      {
        // The separator is compared as a one-character string, so a DecimalSeparator longer than
        // one character never matches and any such character fails as a non-digit.
        if (_c.ToString() != DecimalSeparator)
        {
          if (_c < '0' || _c > '9')
          {
            if (_c != '-')
            {
              return false;
            }
          }
        }

        // A minus sign passes only at position 0 and only if negatives are allowed; a lone "-"
        // passes.
        if (_c == '-')
        {
          if (!AreNegativesAllowed || _pos > 0)
          {
            return false;
          }
        }

        // Counting happens before the separator test, so the separator itself is not counted as a
        // decimal.
        if (_decimal_separator_found)
        {
          _num_decimals++;
        }

        // A second separator fails, so "1.2.3" is rejected.
        if (_c.ToString() == DecimalSeparator)
        {
          if (_decimal_separator_found)
          {
            return false;
          }
          _decimal_separator_found = true;
        }

        // Example with "." and 2 decimals: "12.345" fails at the third decimal, while "12.34"
        // passes.
        if (_num_decimals > NumDecimals)
        {
          return false;
        }

        _pos++;
      }

      // A trailing separator with no digits after it, as in "12.", fails.
      if (_decimal_separator_found && _num_decimals == 0)
      {
        return false;
      }

      return true;
    } // Number

    // PURPOSE: Check the valid format through a regular expression. 
    //
    //  PARAMS:
    //      - INPUT:
    //              - Value
    //              - RegularExpression
    //
    // RETURNS:
    //      - True or False.
    //
    public static Boolean CheckRegularExpression(String Value, String RegularExpression)
    {
      // A null or empty pattern disables the check.
      if (String.IsNullOrEmpty(RegularExpression))
      {
        return true;
      }

      // IsMatch is unanchored, so a pattern without ^ and $ passes any value that contains a
      // match.
      return Regex.IsMatch(Value, RegularExpression, RegexOptions.IgnoreCase);
    } // CheckRegularExpression

    /// <summary>
    /// Sends each document type to its own format check; types without a check pass.
    /// </summary>
    public static Boolean ManagementCheckDocumentIdentifier(ACCOUNT_HOLDER_ID_TYPE DocumentId, String DocumentData)
    {
      switch (DocumentId)
      {
        case ACCOUNT_HOLDER_ID_TYPE.ORDINARY_TAX_IDENTIFIER:
          // The DNI check runs only when that feature is enabled; otherwise any value passes.
          if(!WELVOLIA.CommonA.Misc.IsFeatureValidateDNIEnabled()) 
          {
            return true;
          }
          return IsValidFormatDNI(DocumentData);

        // Unlike the DNI case, this check is not behind a feature flag.
        case ACCOUNT_HOLDER_ID_TYPE.FOREIGN_STUDENT_NUMBER:
          return ValidarNIE(DocumentData);

        // This document type uses the CIF checksum in ValidarCIF.
        case ACCOUNT_HOLDER_ID_TYPE.LIQUIDATION_AGENT_TAX_IDENTIFIER__COMMERCIAL_REGISTER_SHEET:
          return ValidarCIF(DocumentData);

        // Every other document type is accepted without looking at its data.
        default:
          return true;
      }
    }
  } // ValidateFormat
}
